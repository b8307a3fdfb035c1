/*
 * Keeps one persistent sound instance for an arcane pebble missile. It is created and attached in
 * Awake, started on launch with Enemy_AttackPhase set to 1, faded out on disable and released on
 * destroy.
 */
using UnityEngine;

public class S_Fmod_Projectile_ArcaneSpherePebble : MonoBehaviour
{
    public FMODUnity.EventReference missileSound;

    private FMOD.Studio.EventInstance missileSoundInstance;


    public CyroRia.Combat.S_Missile thisMissile;

    public bool missileFound;

    void Awake()
    {
        thisMissile.OnLaunch.AddListener(onProjectileLaunch);

        // Not released here, so the same instance can be stopped and started again across launches
        // until OnDestroy.
        missileSoundInstance = FMODUnity.RuntimeManager.CreateInstance(missileSound);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(missileSoundInstance, transform, false);
    }

    public void onProjectileLaunch()
    {
        missileSoundInstance.setParameterByName("Enemy_AttackPhase", 1f, false);
        missileSoundInstance.start();
    }

    public void OnDisable()
    {
        missileSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    public void OnDestroy()
    {
        missileSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        missileSoundInstance.release();
    }
}
