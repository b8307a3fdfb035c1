/*
 * Runs the darkness arena audio. onDarknessBegin starts an ambience event attached to the listener
 * object, plays a one-shot start cue and starts a mix snapshot. onDarknessEnd fades both events
 * out and moves the listener reference back to the FmodDarknessOffset object. While inDarkness is
 * set, Update copies the pose of the scene object named DarknessFmodAudioListenerReference onto
 * audioListenerReference every frame. isPlayingSound keeps repeated begin calls from stacking
 * instances, and a static instance set in Awake gives other code access to the manager.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;

public class S_FMOD_DA_AudioManager : MonoBehaviour
{
    //  ----------   AUDIO OBJECTS  ----------   //

    [Header("Darkness Arena")]
    [Header("")]
    [Header("Darkness Arena Ambience")]
    [SerializeField]
    public EventReference ambience;
    public EventInstance ambienceInstance;
    [Header("Darkness Arena Mix Snapshot")]
    [SerializeField]
    public EventReference darknessArenaSnapshot;
    public EventInstance darknessArenaSnapshotInstance;

    //  ----------   AUDIO LISTENER  ----------   //
    [Header("Audio Listener")]
    [SerializeField]
    public GameObject audioListener;
    //  ----------   AUDIO LISTENER REFERENCE  ----------   //
    [Header("Audio Listener Reference")]
    [SerializeField]
    public GameObject audioListenerReference;
    public Transform fmodListenerPosition;
    public Vector3 fmodListenerReferenceDefaultPosition;

    //  ----------   PUBLIC VARIABLES  ----------   //
    public bool isPlayingSound;
    public bool inDarkness;
    S_Player_Character playerCharacter;

    /// <summary>
    /// A second manager logs an error but still replaces the first.
    /// </summary>
    public static S_FMOD_DA_AudioManager instance { get; private set; }

    public void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Found more than one Fmod Audio Manager in the scene.");
        }
        instance = this;
    }

    void Update()
    {
        if (inDarkness)
        {
            // GameObject.Find looks the object up by name every frame. When the object is absent,
            // the reference keeps its last position and rotation.
            if (GameObject.Find("DarknessFmodAudioListenerReference") != null)
            {
                GameObject DarknessFmodAudioListenerReference = GameObject.Find("DarknessFmodAudioListenerReference");
                audioListenerReference.transform.position = DarknessFmodAudioListenerReference.transform.position;
                audioListenerReference.transform.rotation = DarknessFmodAudioListenerReference.transform.rotation;
            }
        }
    }

    public void onDarknessBegin()
    {
        if (!isPlayingSound)
        {
            //create listener position reference
            fmodListenerPosition = audioListener.transform;

            //create ambience instances
            ambienceInstance = RuntimeManager.CreateInstance(ambience);
            RuntimeManager.AttachInstanceToGameObject(ambienceInstance, fmodListenerPosition);

            RuntimeManager.PlayOneShot("event:/01_Aelyndor/DarknessArena/DarknessStart");
            //start ambience
            ambienceInstance.start();
            ambienceInstance.release();

            
            //create darknessArena snapshot instance
            darknessArenaSnapshotInstance = RuntimeManager.CreateInstance(darknessArenaSnapshot);
            // The snapshot is not attached to any object; it is released right after start so FMOD
            // frees it once it stops.
            darknessArenaSnapshotInstance.start();
            darknessArenaSnapshotInstance.release();
            //update misc variables
            isPlayingSound = true;
            inDarkness = true;
        }

    }

    /// <summary>
    /// Stopping uses the handles from the last onDarknessBegin and clears both flags, so the next
    /// begin creates fresh instances.
    /// </summary>
    public void onDarknessEnd()
    {
        //stop ambience
        ambienceInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        //stop darknessArena snapshot
        darknessArenaSnapshotInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        //update misc variables
        isPlayingSound = false;
        inDarkness = false;

        resetListenerReferencePosition();
    }

    /// <summary>
    /// Needs an active object named FmodDarknessOffset, because Find returns null without one and
    /// the transform access then throws.
    /// </summary>
    public void resetListenerReferencePosition()
    {
        audioListenerReference.transform.position = GameObject.Find("FmodDarknessOffset").transform.position;
        audioListenerReference.transform.rotation = GameObject.Find("FmodDarknessOffset").transform.rotation;
    }
}
