/*
 * Plays a new attached instance of the sound at Start, and again each time the sibling
 * S_VFX_TimedEffect raises OnSoundPlay.
 */
using UnityEngine;
using UnityEngine.VFX;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using CyroRia.VFX;

public class S_FMOD_SpellCast_Instant_VFX : MonoBehaviour
{
    public EventReference plagueBreathSound;
    S_VFX_TimedEffect vfxScript;
    // Start is called before the first frame update
    void Start()
    {
        // That component must be on this same GameObject, or the subscription on the next line
        // fails.
        vfxScript = this.GetComponent<S_VFX_TimedEffect>();
        vfxScript.OnSoundPlay.AddListener(onSoundPlay);
        onSoundPlay();
    }

    public void onSoundPlay()
    {
        EventInstance emf = RuntimeManager.CreateInstance(plagueBreathSound);
        RuntimeManager.AttachInstanceToGameObject(emf, transform);
        emf.start();
        emf.release();
    }
}
