/*
 * Runs the gutters music and ambience as a scene-wide singleton. Camera triggers at three
 * entrances start the events, and two settlement-side triggers stop them. Starting also stops the
 * FS audio manager's events and sets the global dryWet parameter to 1. Two seconds later, it
 * checks the player's position to choose the catacombs snapshot. Inner and outer trigger callbacks
 * also start or stop the events, depending on the order in which the player leaves them.
 * isPlayingSound keeps startEvents from creating a second pair of instances while one is running.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using FMODUnity;
using CyroRia.Audio;
using CyroRia.Characters;

public class S_FMOD_Gutters_AudioManager : MonoBehaviour
{
    [Header("Gutters")]
    [Header("")]
    [Header("Music")]

    [SerializeField]
    public EventReference guttersMusic;
    /// <summary>
    /// Released right after start so FMOD frees it once stopped; stopEvents therefore only needs to
    /// stop it.
    /// </summary>
    public FMOD.Studio.EventInstance guttersMusicInstance;

    [Header("Ambience")]

    [SerializeField]
    public EventReference guttersAmbience;
    public FMOD.Studio.EventInstance guttersAmbienceInstance;
    
    [Header("Audio Listener Reference")]
    [SerializeField]
    public GameObject audioListener;

    public Transform fmodListenerPosition;
    private S_Player_Character playerCharacter;

    /// <summary>
    /// These record whether the player is inside each of the two triggers; leaving one while the
    /// other is set decides whether the audio starts or stops.
    /// </summary>
    private bool isInInnerTrigger = false;
    private bool isInOuterTrigger = false;

    [Header("Miscelaneous")]
    public bool isInGutters;
    public bool isPlayingSound;

    public string previousArea;

    [Header("Area Transitions / CameraTriggers")]
    [Header("")]
    [Header("River Entrance")]

    public GameObject guttersCameraTriggerObject_river;
    public S_CameraTrigger guttersCameraTrigger_river;

    public GameObject settlementCameraTriggerObject_river;
    public S_CameraTrigger settlementCameraTrigger_river;

    [Header("Lower City Entrance")]

    public GameObject guttersCameraTriggerObject_lowerCity;
    public S_CameraTrigger guttersCameraTrigger_lowerCity;

    public GameObject settlementCameraTriggerObject_lowerCity;
    public S_CameraTrigger settlementCameraTrigger_lowerCity;

    [Header("Main Square Drop Entrance")]

    public GameObject guttersCameraTriggerObject_mainSquare;
    public S_CameraTrigger guttersCameraTrigger_mainSquare;

    [Header("Mix Snapshot GameObjects")]

    public GameObject catacombsSnapshotGameObject;
    private S_FMOD_CameraTrigger_SnapshotChange catacombsSnapshotScript;

    [Header("Gutters Area")]

    public int guttersArea;

    public static S_FMOD_Gutters_AudioManager instance
    {
        get; private set;
    }

    /// <summary>
    /// A second manager logs an error but still replaces instance, so the last one to wake wins.
    /// </summary>
    public void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Found more than one Fmod Audio Manager in the scene.");
        }

        instance = this;
    }

    void Start()
    {
        playerCharacter = S_Player_Character.instance;

        // Each trigger component is fetched from its GameObject, which overwrites any set in the
        // inspector. All five trigger objects and the catacombs object must be assigned, or Start
        // throws.
        guttersCameraTrigger_river = guttersCameraTriggerObject_river.GetComponent<S_CameraTrigger>();
        guttersCameraTrigger_river.triggerEvent.AddListener(OnStartGutters);

        settlementCameraTrigger_river = settlementCameraTriggerObject_river.GetComponent<S_CameraTrigger>();
        settlementCameraTrigger_river.triggerEvent.AddListener(OnStopGutters);

        guttersCameraTrigger_lowerCity = guttersCameraTriggerObject_lowerCity.GetComponent<S_CameraTrigger>();
        guttersCameraTrigger_lowerCity.triggerEvent.AddListener(OnStartGutters);

        settlementCameraTrigger_lowerCity = settlementCameraTriggerObject_lowerCity.GetComponent<S_CameraTrigger>();
        settlementCameraTrigger_lowerCity.triggerEvent.AddListener(OnStopGutters);

        guttersCameraTrigger_mainSquare = guttersCameraTriggerObject_mainSquare.GetComponent<S_CameraTrigger>();
        guttersCameraTrigger_mainSquare.triggerEvent.AddListener(OnStartGutters);

        catacombsSnapshotScript = catacombsSnapshotGameObject.GetComponent<S_FMOD_CameraTrigger_SnapshotChange>();
    }

    public void OnStartGutters()
    {
        startEvents();
        isInGutters = true;

        // Runs after startEvents and needs S_FMOD_FS_AudioManager.instance to exist.
        S_FMOD_FS_AudioManager.instance.stopEvents();
    }

    public void OnStopGutters()
    {
        stopEvents();
        isInGutters = false;
    }

    public void startEvents()
    {
        if (isPlayingSound == false)
        {
            // Scheduled before the instances are created; CheckGuttersArea runs 2 s later even if
            // the events have been stopped by then.
            Invoke("CheckGuttersArea", 2f);

            fmodListenerPosition = audioListener.transform;

            guttersAmbienceInstance = RuntimeManager.CreateInstance(guttersAmbience);

            // Only the ambience is attached to the listener's transform and follows it; the music
            // instance is not attached.
            RuntimeManager.AttachInstanceToGameObject(guttersAmbienceInstance, fmodListenerPosition);

            guttersMusicInstance = RuntimeManager.CreateInstance(guttersMusic);

            guttersAmbienceInstance.start();
            guttersAmbienceInstance.release();

            guttersMusicInstance.start();
            guttersMusicInstance.release();

            // dryWet is a global Studio parameter, so it applies to every event that reads it.
            RuntimeManager.StudioSystem.setParameterByName("dryWet", 1f);

            isPlayingSound = true;
            isInGutters = true;   
        }
    }

    public void CheckGuttersArea()
    {
        // Only the x coordinate is tested. At x 90 the area becomes 1 and the catacombs snapshot's
        // first trigger fires. At x 100 nothing happens, and guttersArea keeps its old value.
        if (playerCharacter.transform.position.x <= 97)
        {
            guttersArea = 1;
            catacombsSnapshotScript.OnCameraTrigger_01();
        }
    }

    public void onRunStopped()
    {
        stopEvents();

        Debug.Log("S_FMOD_Gutters_AudioManager / onRunStopped");
    }

    /// <summary>
    /// There is no isPlayingSound guard, so every call runs in full and fires the catacombs
    /// snapshot's second trigger each time.
    /// </summary>
    public void stopEvents()
    {
        guttersAmbienceInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        guttersMusicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        catacombsSnapshotScript.OnCameraTrigger_02();

        isPlayingSound = false;
        isInGutters = false;
        
    }

    public void onInnerTriggerEnter() {
      
        isInInnerTrigger = true;
    }

    /// <summary>
    /// Leaving the inner trigger while still flagged in the outer one stops the audio;
    /// onOuterTriggerExit is the mirror case that starts it. Each flag is cleared only after its
    /// check, so the check sees both states as they were at the moment of leaving.
    /// </summary>
    public void onInnerTriggerExit() {
        
        if (isInOuterTrigger == true) {
            isInGutters = false;
            stopEvents();
        }

        isInInnerTrigger = false;
    }

    public void onOuterTriggerEnter() {
  
        isInOuterTrigger = true;
    }

    public void onOuterTriggerExit() {
        
        if (isInInnerTrigger == true) {
            isInGutters = true;
            startEvents();
        }

        isInOuterTrigger = false;
    }


}
