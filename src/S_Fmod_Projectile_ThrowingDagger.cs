/*
 * Plays launch and hit sounds for a throwing dagger. Start plays a launch instance at once. Update
 * polls each frame until an S_Missile appears on this object, then subscribes once to its launch
 * and end events. Each launch plays a new launch instance, and each end plays the hit sound and
 * stops the stored launch instance.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using FMOD;
using CyroRia.Combat;


public class S_Fmod_Projectile_ThrowingDagger : MonoBehaviour
{
    public EventReference missileLaunchSound;
    public FMOD.Studio.EventInstance missileLaunchSoundInstance;
    public EventReference missileHitSound;
    public S_Missile thisMissile;
    public bool missileFound;


    void Update()
    {
        // missileFound ends the polling and keeps the listeners from being added twice; until
        // then, GetComponent runs every frame.
        if (missileFound == false)
        {
            if (this.GetComponent<S_Missile>() != null)
            {
                thisMissile = this.GetComponent<S_Missile>();
                missileFound = true;
                thisMissile.OnLaunch.AddListener(onProjectileLaunch);
                thisMissile.OnEnd.AddListener(onProjectileLanded);
            }
        }
    }
    void Start()
    {
        missileLaunchSoundInstance = RuntimeManager.CreateInstance(missileLaunchSound);
        RuntimeManager.AttachInstanceToGameObject(missileLaunchSoundInstance, transform);
        missileLaunchSoundInstance.start();
        missileLaunchSoundInstance.release();
    }
    public void onProjectileLaunch()
    {
        // Each launch overwrites the handle, so the field tracks only the newest launch instance.
        missileLaunchSoundInstance = RuntimeManager.CreateInstance(missileLaunchSound);
        RuntimeManager.AttachInstanceToGameObject(missileLaunchSoundInstance, transform);
        missileLaunchSoundInstance.start();
        missileLaunchSoundInstance.release();
    }

    public void onProjectileLanded()
    {
        EventInstance missileHitInstance = RuntimeManager.CreateInstance(missileHitSound);
        RuntimeManager.AttachInstanceToGameObject(missileHitInstance, transform);
        missileHitInstance.start();
        missileHitInstance.release();
        // Only the instance in the field is stopped: the one from the latest launch, or the one
        // from Start if no launch has fired yet.
        missileLaunchSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }


    public void OnDestroy()
    {
        
    }
}
