/*
 * Drives a single spear sound instance through its IceSpearPhase parameter: 0 when the object is
 * enabled, 1 on launch and 2 when the missile ends. Disabling fades it out, and destroying fades
 * it and releases it.
 */
using UnityEngine;

public class S_Fmod_Projectile_IceSpear : MonoBehaviour
{
    public FMODUnity.EventReference spearSound;

    public FMOD.Studio.EventInstance spearSoundInstance;


    public CyroRia.Combat.S_Missile thisSpear;
    void Awake()
    {
        thisSpear.OnLaunch.AddListener(onProjectileLaunch);
        thisSpear.OnEnd.AddListener(onProjectileLanded);

        // Awake runs before the first OnEnable, so the instance exists when OnEnable starts it,
        // and each re-enable restarts it at phase 0.
        spearSoundInstance = FMODUnity.RuntimeManager.CreateInstance(spearSound);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(spearSoundInstance, transform, false);
    }

    public void OnEnable()
    {
        spearSoundInstance.setParameterByName("IceSpearPhase", 0f, false);
        spearSoundInstance.start();
    }

    public void onProjectileLaunch()
    {
        spearSoundInstance.setParameterByName("IceSpearPhase", 1f, false);
    }

    public void onProjectileLanded()
    {
        spearSoundInstance.setParameterByName("IceSpearPhase", 2f, false);
    }

    private void OnDisable()
    {
        spearSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    private void OnDestroy()
    {
        spearSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        spearSoundInstance.release();
    }
}
