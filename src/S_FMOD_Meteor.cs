/*
 * Plays the meteor fall one-shot attached to this object once at Start, and again whenever
 * vfxScript raises OnSoundPlay.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.VFX;
using FMOD;


public class S_FMOD_Meteor : MonoBehaviour
{

    public EventReference meteorFallSound;
    public S_VFX_TimedEffect vfxScript;
    // Start is called before the first frame update
    void Start()
    {
        vfxScript.OnSoundPlay.AddListener(onSoundPlay);

        onSoundPlay();
    }

    public void onSoundPlay()
    {
        RuntimeManager.PlayOneShotAttached(meteorFallSound,gameObject);
    }
}
