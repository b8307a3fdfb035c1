/*
 * Plays a looping ambient event at a well of stars while the player is within distanceThreshold,
 * and marks the well as used through the WellOfStars parameter. CheckDistance creates an instance
 * each time the player comes into range and releases it when they leave. Alongside it,
 * UpdateDistanceToPlayer sends the distance every 0.05 s. hasBeenUsed starts from the world
 * manager's completion record and is set by interaction, so each new instance starts in the
 * matching state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Stars;
using CyroRia.World;
using UnityEngine.Events;

public class S_Fmod_WellOfStars : MonoBehaviour
{
    public EventReference wellSound;
    public FMOD.Studio.EventInstance wellSoundInstance;

    public EventReference wellUseSound;

    public S_WellOfStars well;

    public S_Player_Character playerCharacter;

    private bool isPlayingSound;

    /// <summary>
    /// Carries the used state across instances: startSound applies it to each new instance, and
    /// onInteract sets it on the current one.
    /// </summary>
    private bool hasBeenUsed;

    public float distanceToPlayer;

    public float updateTick = 2f;

    public float distanceThreshold = 45f;

    private Coroutine updateDistanceCoroutine;

    void Start()
    {
        well.OnFirstInteraction.AddListener(onFirstInteraction);
        well.OnHealUsed.AddListener(onInteract);
        hasBeenUsed = S_WorldManager.IsCompleted("WellOfStars");

        playerCharacter = S_Player_Character.instance;

        StartCoroutine(CheckDistance());
    }

    public IEnumerator CheckDistance()
    {
        while (true)
        {
            // Also written here every updateTick, so the field stays roughly current while the
            // player is out of range.
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            if (distanceToPlayer < distanceThreshold)
            {
                if (isPlayingSound == false)
                {
                    startSound();
                    updateDistanceCoroutine = StartCoroutine(UpdateDistanceToPlayer());
                }
            }
            else if (isPlayingSound == true)
            {
                // releaseSound clears isPlayingSound, so the next in-range check creates a new
                // instance.
                releaseSound();
                if (updateDistanceCoroutine != null)
                    StopCoroutine(updateDistanceCoroutine);
            }
            
            yield return new WaitForSeconds(updateTick);
        }
    }

    public IEnumerator UpdateDistanceToPlayer()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            wellSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            yield return new WaitForSeconds(0.05f);
        }
    }

    public void startSound()
    {
        wellSoundInstance = RuntimeManager.CreateInstance(wellSound);
        RuntimeManager.AttachInstanceToGameObject(wellSoundInstance, transform);    
        // If the well was used while the player was out of range, the flag was still set, and this
        // applies the value 2 to the new instance.
        if (hasBeenUsed == true)
        {
            wellSoundInstance.setParameterByName("WellOfStars", 2f);
        }
        wellSoundInstance.start();
    
        isPlayingSound = true;
    }

    public void releaseSound()
    {
        wellSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        wellSoundInstance.release();

        isPlayingSound = false;
    }

    public void onFirstInteraction()
    {
        // The use sound plays once here, then onInteract updates the looping event; once
        // hasBeenUsed is true, further onInteract calls change nothing.
        RuntimeManager.PlayOneShotAttached(wellUseSound, gameObject);
        onInteract();
    }

    public void onInteract()
    {
        if (hasBeenUsed == false)
        {
            wellSoundInstance.setParameterByName("WellOfStars", 2f);
            hasBeenUsed = true;
        }
    }

    private void OnDestroy()
    {
        releaseSound();
        StopAllCoroutines();
    }
}
