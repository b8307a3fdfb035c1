/*
 * Keeps a looping torch event playing while the player is within distanceThreshold. It checks
 * every 0.25 s and, while in range, updates the instance's distanceToPlayer parameter on each
 * check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using CyroRia.Characters;

public class S_FMOD_Torch : MonoBehaviour
{
    [Header("Sound references")]
    public EventReference torchSound;
    private FMOD.Studio.EventInstance torchSoundInstance;

    public float distanceThreshold = 50f;

    public bool isPlaying;
    
    public S_Player_Character playerCharacter;


    void Start()
    {
        playerCharacter = S_Player_Character.instance;

        StartCoroutine(DistanceCheckIE());
    }

    /// <summary>
    /// Each run does one check, waits 0.25 s, starts a fresh copy of itself and ends, so the loop
    /// continues as a chain of coroutines.
    /// </summary>
    IEnumerator DistanceCheckIE()
    {
        DistanceCheck();

        yield return new WaitForSeconds(0.25f);

        StartCoroutine(DistanceCheckIE());
    }

    void DistanceCheck()
    {
        float distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);

        if (distanceToPlayer <= distanceThreshold)
        {
            if (isPlaying == false)
            {
                playSound();
            }
            
            // Set on every in-range check, including the one that has just created the instance.
            torchSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        }
        else if (isPlaying == true)
        {
            releaseSound();
            isPlaying = false;
        }
    }

    public void playSound()
    {
        torchSoundInstance = RuntimeManager.CreateInstance(torchSound);
        RuntimeManager.AttachInstanceToGameObject(torchSoundInstance, transform);
        torchSoundInstance.start();
        // Released right after start so FMOD frees the instance once stopped; releaseSound
        // therefore only stops it.
        torchSoundInstance.release();

        isPlaying = true;
    }

    public void releaseSound()
    {
        torchSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        isPlaying = false;
    }

    private void OnDestroy()
    {
        releaseSound();
    }

}
