/*
 * Drives one reusable missile sound through the missile's phases. Awake creates and attaches it;
 * launch sets Enemy_AttackPhase to 1 and starts it; landing sets the phase to 2 without stopping
 * it. Disabling the object stops the sound, and destroying it also releases the instance.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using FMOD;
using CyroRia.Combat;
using UnityEngine.VFX;

public class S_Fmod_Projectile_MagicPebble : MonoBehaviour
{

    public EventReference missileSound;
    private FMOD.Studio.EventInstance missileSoundInstance;
    public S_Missile thisMissile;
    public bool missileFound;
    void Awake()
    {
        // thisMissile has to be assigned before Awake, since both subscriptions happen here.
        thisMissile.OnLaunch.AddListener(onProjectileLaunch);
        thisMissile.OnEnd.AddListener(onProjectileLanded);
        // The instance is not released after starting, so the same handle can be restarted on
        // every launch until OnDestroy releases it.
        missileSoundInstance = RuntimeManager.CreateInstance(missileSound);
        RuntimeManager.AttachInstanceToGameObject(missileSoundInstance, transform);
    }

    void OnEnable()
    {

    }
    public void onProjectileLaunch()
    {
        missileSoundInstance.setParameterByName("Enemy_AttackPhase",1);
        missileSoundInstance.start();
    }

    public void onProjectileLanded()
    {
        missileSoundInstance.setParameterByName("Enemy_AttackPhase", 2);
    }

    public void OnDisable()
    {
        missileSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    public void OnDestroy()
    {
        missileSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        missileSoundInstance.release();
    }
}
