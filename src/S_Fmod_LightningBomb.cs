/*
 * Plays launch and hit sounds for a thrown projectile. Each instance is attached to this object's
 * transform and released right after start, so it frees itself when it finishes.
 */
using UnityEngine;

public class S_Fmod_LightningBomb : MonoBehaviour
{
    public FMODUnity.EventReference projectileLaunchSound;
    public FMODUnity.EventReference projectileHitSound;
    public CyroRia.Combat.S_Projectile thisProjectile;

    void Start()
    {
        // The launch sound plays once at Start whatever events follow, and it plays again if the
        // projectile later raises OnLaunch.
        onInitialThrow();
        thisProjectile.OnLaunch.AddListener(onProjectileLaunch);
        // The impact sound is tied to OnHit of the projectile assigned in the inspector.
        thisProjectile.OnHit.AddListener(onProjectileLanded);
    }

    public void onInitialThrow()
    {
        onProjectileLaunch();
    }

    public void onProjectileLaunch()
    {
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
