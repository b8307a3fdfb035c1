/*
 * Plays a sound attached to an arcane sphere and feeds it the sphere's distance from the player
 * every frame. OnDelayedStart creates, attaches and starts the instance and subscribes to the
 * sphere's lifetime end, which stops the sound immediately.
 */
using CyroRia.Characters;
using CyroRia.Skills;
using CyroRia.VFX;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

public class S_FMOD_ArcaneSphere : MonoBehaviour
{
    public S_ArcaneSphere_Effect arcaneSphereScript;

    public EventReference arcaneSphereSound;
    public FMOD.Studio.EventInstance arcaneSphereSoundInstance;
    private S_Player_Character playerCharacter;


    public void OnDelayedStart()
    {
        playerCharacter = S_Player_Character.instance;

        arcaneSphereSoundInstance = RuntimeManager.CreateInstance(arcaneSphereSound);
        RuntimeManager.AttachInstanceToGameObject(arcaneSphereSoundInstance, transform, false);
        arcaneSphereSoundInstance.start();
        arcaneSphereSoundInstance.release();

        arcaneSphereScript.OnLifetimeEnd.AddListener(OnLifetimeEnd);
    }
    public void OnLifetimeEnd()
    {
        arcaneSphereSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    void Update()
    {
        // Update reads playerCharacter and the instance, both set in OnDelayedStart, so that call
        // has to happen before the first Update that uses them.
        float distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);

        arcaneSphereSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
    }
}
