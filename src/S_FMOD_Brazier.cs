/*
 * Plays a looping brazier event only while the player is within distanceThreshold. A fresh
 * instance is created each time the player comes into range, and it is stopped with fade-out and
 * released when they leave. CheckDistance makes those transitions every 2 s, and while the sound
 * plays UpdateDistance sends the current distance every 0.05 s. OnEnable restarts both loops after
 * a reactivation, and OnDestroy releases the instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using CyroRia.Characters;

public class S_FMOD_Brazier : MonoBehaviour
{
    [Header("Sound references")]
    public EventReference brazierSound;
    private FMOD.Studio.EventInstance brazierSoundInstance;

    public float distanceThreshold = 50f;

    private bool isPlayingSound;

    /// <summary>
    /// Becomes true after CheckDistance's first pass; until then OnEnable does nothing, so the
    /// first enable, which comes before Start, starts no second loop.
    /// </summary>
    private bool firstStartedCoroutine;

    private float distanceToPlayer;

    private S_Player_Character playerCharacter;

    public bool printDebug;

    private Coroutine updateDistanceCoroutine;

    void Start()
    {   
        playerCharacter = S_Player_Character.instance;
        StartCoroutine(CheckDistance());
    }

    public IEnumerator CheckDistance()
    {
        while (true)
        {
            // isPlayingSound turns each crossing into one action; for example, a player standing
            // at 30 m is under 50 on every check but starts only one instance.
            if (Vector3.Distance(transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                if (isPlayingSound == false)
                {
                    updateDistanceCoroutine = StartCoroutine(UpdateDistance());
                    startSound();
                    isPlayingSound = true;
                }
            }
            else if (isPlayingSound == true)
            {
                if (updateDistanceCoroutine != null)
                    StopCoroutine(updateDistanceCoroutine);
                releaseSound();
                isPlayingSound = false;
            }

            firstStartedCoroutine = true;

            yield return new WaitForSeconds(2f);
        }
    }

    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            brazierSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Unity stops coroutines when the GameObject is deactivated; this restarts the check loop and,
    /// if the sound was already playing, the distance updates for the existing instance.
    /// </summary>
    void OnEnable()
    {
        if (firstStartedCoroutine == true)
        {
            StopAllCoroutines();
            if (isPlayingSound)
            {
                updateDistanceCoroutine = StartCoroutine(UpdateDistance());
            }
            StartCoroutine(CheckDistance());
        }
    }

    public void startSound()
    {
        brazierSoundInstance = RuntimeManager.CreateInstance(brazierSound);
        RuntimeManager.AttachInstanceToGameObject(brazierSoundInstance, transform);
        brazierSoundInstance.start();
    }

    public void releaseSound()
    {
            brazierSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            brazierSoundInstance.release();
    }

    public void OnDestroy()
    {  
        releaseSound();
    }
}
