/*
 * Plays launch and hit sounds for an arcane bomb projectile on the same GameObject. Update polls
 * each frame until the S_Projectile component exists. Once it does, lateStart plays the launch
 * sound at once and subscribes to the projectile's launch and hit events.
 */
using UnityEngine;

public class S_Fmod_Projectile_ArcaneBomb : MonoBehaviour
{
    public FMODUnity.EventReference projectileLaunchSound;
    public FMODUnity.EventReference projectileHitSound;
    public CyroRia.Combat.S_Projectile thisProjectile;

    private bool foundProjectile;

    void Update()
    {
        // The flag is checked first, so once the projectile is found the GetComponent lookups
        // stop; any inspector value in thisProjectile is replaced.
        if (!foundProjectile && GetComponent<CyroRia.Combat.S_Projectile>() != null)
        {
            thisProjectile = GetComponent<CyroRia.Combat.S_Projectile>();
            foundProjectile = true;
            lateStart();
        }
    }

    public void lateStart()
    {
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
        // Each call creates, starts and releases a fresh instance, so overlapping launches play
        // independently.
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
