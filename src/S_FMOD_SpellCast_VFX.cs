/*
 * Each OnSoundPlayed call creates, attaches, starts and releases a new instance of the cue on this
 * object.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

public class S_FMOD_SpellCast_VFX : MonoBehaviour
{
    public EventReference vfxSoundCue;

    public void OnSoundPlayed()
    {
        EventInstance soundCue = RuntimeManager.CreateInstance(vfxSoundCue);
        RuntimeManager.AttachInstanceToGameObject(soundCue, transform);

        soundCue.start();
        soundCue.release();
    }
}
