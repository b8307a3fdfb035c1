/*
 * Plays a boulder's throw and impact sounds. Update watches for the S_Projectile on this
 * GameObject. On the frame it first appears, lateStart plays the throw sound immediately and hooks
 * the projectile's launch and hit events for later sounds.
 */
using CyroRia.Combat;
using UnityEngine;

public class S_Fmod_Projectile_Boulder : MonoBehaviour
{
    public FMODUnity.EventReference projectileLaunchSound;
    public FMODUnity.EventReference projectileHitSound;
    public S_Projectile thisProjectile;

    private bool foundProjectile;

    void Update()
    {
        // foundProjectile is tested before the lookup, so after the first success no further
        // GetComponent calls are made.
        if (!foundProjectile && GetComponent<S_Projectile>() != null)
        {
            thisProjectile = GetComponent<S_Projectile>();
            foundProjectile = true;
            lateStart();
        }
    }

    public void lateStart()
    {
        // The throw sound does not wait for OnLaunch, so a later launch event plays it a second
        // time.
        onInitialThrow();
        thisProjectile.OnLaunch.AddListener(onProjectileLaunch);
        thisProjectile.OnHit.AddListener(onProjectileLanded);
    }

    public void onInitialThrow()
    {
        onProjectileLaunch();
    }

    public void onProjectileLaunch()
    {
        // A fresh instance per call, started and then released so FMOD frees it when playback
        // ends.
        FMOD.Studio.EventInstance arrowInstance = FMODUnity.RuntimeManager.CreateInstance(projectileLaunchSound);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(arrowInstance, transform, false);
        arrowInstance.start();
        arrowInstance.release();
    }

    public void onProjectileLanded()
    {
        FMOD.Studio.EventInstance arrowInstance = FMODUnity.RuntimeManager.CreateInstance(projectileHitSound);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(arrowInstance, transform, false);
        arrowInstance.start();
        arrowInstance.release();
    }

    public void OnDestroy()
    {
    }

}
