/*
 * Plays the windfury cue attached to this object at Start, and again on each OnSoundPlay from the
 * area strike script. Each instance gets a distanceToPlayer parameter before it starts.
 */
using CyroRia.Characters;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.VFX;
using FMOD.Studio;
using FMODUnity;

public class S_FMOD_Windfury : MonoBehaviour
{
    public VisualEffect windfuryVfx;
    public S_VFX_AreaStrike windfuryScript;
    public EventReference windfurySoundCue;

    public S_Player_Character playerCharacter;

    public float distanceToPlayer;

    private void Start()
    {
        playerCharacter = S_Player_Character.instance;
        windfuryScript.OnSoundPlay.AddListener(OnSoundPlayed);
        OnSoundPlayed();
    }
    public void OnSoundPlayed()
    {
        EventInstance soundCue = RuntimeManager.CreateInstance(windfurySoundCue);
        RuntimeManager.AttachInstanceToGameObject(soundCue, transform);

        // The distance is measured once per cue, just before it starts, and is not updated while
        // the sound plays.
        float distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
        soundCue.setParameterByName("distanceToPlayer", distanceToPlayer);

        soundCue.start();
        soundCue.release();
    }
}
