/*
 * Plays one FMOD event while the estate audio manager reports the player in the estate. The event
 * is attached to the listener object when it is an ambient sound, or to this object when it is
 * positional. Start subscribes to the manager's estateTriggered and estateStopped events, so the
 * manager's instance must already be set in Awake. Each frame the player's distance and height
 * offset can be fed into event parameters. An optional S_PromptedDialogue on the same object sets
 * hasInteracted while its dialogue runs.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Enviroment;

public class S_FMOD_Estate_AmbientSoundPlayer : MonoBehaviour
{
    public EventReference soundCue;
    public EventInstance soundCueInstance;
    public S_Player_Character playerCharacter;
    public GameObject audioListener;
    public bool isAmbientSound;
    public bool isInteractable;
    S_PromptedDialogue interactableScript;

    public bool shouldCalculateDistance;
    public bool shouldCalculateElevation;

    void Start()
    {
        S_FMOD_Estate_AudioManager.instance.estateTriggered.AddListener(onEstateTriggered);
        S_FMOD_Estate_AudioManager.instance.estateStopped.AddListener(onEstateStopped);
        playerCharacter = S_Player_Character.instance;
        if (isInteractable)
        {
            interactableScript = GetComponent<S_PromptedDialogue>();
            interactableScript.OnDialogueStarted.AddListener(OnInteractionStart);
            interactableScript.OnDialogueCompleted.AddListener(OnInteractionEnd);
        }
    }

    public void onEstateTriggered()
    {
        // A new instance is created on each trigger; release lets FMOD free it once it stops, and
        // the handle can still be used until then.
        soundCueInstance = RuntimeManager.CreateInstance(soundCue);
        if (isAmbientSound)
        {
            RuntimeManager.AttachInstanceToGameObject(soundCueInstance, audioListener.transform);
        }
        else
        {
            RuntimeManager.AttachInstanceToGameObject(soundCueInstance, transform);
        }
        soundCueInstance.start();
        soundCueInstance.release();
    }

    public void onEstateStopped()
    {
        soundCueInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    void Update()
    {
        if (shouldCalculateDistance)
        {
            float distance = Vector3.Distance(transform.position, playerCharacter.transform.position);
            soundCueInstance.setParameterByName("distanceToPlayer", distance);
        }
        if (shouldCalculateElevation)
        {
            // Elevation is player height minus this object's height and is positive when the
            // player is above. Values over 100 are not sent, so the last sent value stays in
            // place.
            float elevation = playerCharacter.transform.position.y - transform.position.y;
            if (elevation <= 100)
            {
                soundCueInstance.setParameterByName("elevationToPlayer", elevation);
            }
        }

    }

    public void OnInteractionStart()
    {
        soundCueInstance.setParameterByName("hasInteracted", 1);
    }

    public void OnInteractionEnd()
    {
        soundCueInstance.setParameterByName("hasInteracted", 0);
    }
}
