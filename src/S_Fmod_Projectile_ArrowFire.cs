/*
 * Plays a fire arrow's launch and impact sounds. A launch sound starts as soon as the component
 * starts. Update polls for the S_Missile on this object and subscribes once, after which launches
 * add new launch sounds and the end event plays the hit and fades the latest launch sound.
 */
using UnityEngine;

public class S_Fmod_Projectile_ArrowFire : MonoBehaviour
{
    public FMODUnity.EventReference missileLaunchSound;

    /// <summary>
    /// Overwritten by Start and by every launch, so it always refers to the newest launch instance.
    /// </summary>
    public FMOD.Studio.EventInstance missileLaunchSoundInstance;
    public FMODUnity.EventReference missileHitSound;
    public CyroRia.Combat.S_Missile thisMissile;

    public bool missileFound;

    void Update()
    {
        // missileFound turns the polling off after the first successful lookup, so listeners are
        // added only once.
        if (!missileFound && GetComponent<CyroRia.Combat.S_Missile>() != null)
        {
            thisMissile = GetComponent<CyroRia.Combat.S_Missile>();
            missileFound = true;

            thisMissile.OnLaunch.AddListener(onProjectileLaunch);
            thisMissile.OnEnd.AddListener(onProjectileLanded);
        }
    }

    void Start()
    {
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
        // The hit sound is started before the launch sound is told to fade out.
        missileLaunchSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public void OnDestroy()
    {
    }

}
