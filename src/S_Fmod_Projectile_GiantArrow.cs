/*
 * Plays a giant arrow's launch and hit sounds for the missile assigned in the inspector. Start
 * subscribes to its launch and end events and plays the launch sound once right away. Each later
 * launch creates a new launch instance, and the end event plays the hit and fades the newest
 * launch sound.
 */
using UnityEngine;

public class S_Fmod_Projectile_GiantArrow : MonoBehaviour
{
    public FMODUnity.EventReference missileLaunchSound;

    public FMOD.Studio.EventInstance missileLaunchSoundInstance;
    public FMODUnity.EventReference missileHitSound;
    public CyroRia.Combat.S_Missile thisMissile;

    void Start()
    {
        thisMissile.OnLaunch.AddListener(onProjectileLaunch);
        thisMissile.OnEnd.AddListener(onProjectileLanded);

        // Stored in the field, then overwritten by each launch, so landing fades only the newest
        // launch sound.
        missileLaunchSoundInstance = FMODUnity.RuntimeManager.CreateInstance(missileLaunchSound);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(missileLaunchSoundInstance, transform, false);
        missileLaunchSoundInstance.start();
        missileLaunchSoundInstance.release();
    }

    public void onProjectileLaunch()
    {
        missileLaunchSoundInstance = FMODUnity.RuntimeManager.CreateInstance(missileLaunchSound);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(missileLaunchSoundInstance, transform, false);
        missileLaunchSoundInstance.start();
        missileLaunchSoundInstance.release();
    }

    public void onProjectileLanded()
    {
        FMOD.Studio.EventInstance arrowInstance = FMODUnity.RuntimeManager.CreateInstance(missileHitSound);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(arrowInstance, transform, false);
        arrowInstance.start();
        arrowInstance.release();
        // ALLOWFADEOUT lets the launch sound's tail finish rather than cutting it off.
        missileLaunchSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }



    public void OnDestroy()
    {
    }

}
