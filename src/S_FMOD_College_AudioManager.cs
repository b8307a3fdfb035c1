/*
 * Starts and stops the college music and ambience FMOD events as the player moves between the
 * college and the areas next to it. A static instance set in Awake lets sound players and other
 * managers reach it. Start wires four camera triggers: the college-side ones at the matron gate
 * and the estate stairs call OnStartCollege, and the settlement-side and estate-side ones call
 * OnStopCollege. OnStartCollege starts the events, raises collegeTriggered for the per-object
 * sound players and stops the S_FMOD_FS manager's events. The inner and outer trigger callbacks
 * give a second way to start and stop, based on which volume the player leaves.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Audio;
using UnityEngine.Events;

public class S_FMOD_College_AudioManager : MonoBehaviour
{
    //  ----------   AUDIO OBJECTS  ----------   //

    [Header("College")]
    [Header("")]
    [Header("Music")]
    [SerializeField]
    public EventReference collegeMusic;
    public EventInstance collegeMusicInstance;
    [Header("Ambience")]
    [SerializeField]
    public EventReference collegeAmbience;
    public EventInstance collegeAmbienceInstance;
    //  ----------   AUDIO LISTENER REFERENCE  ----------   //
    [Header("Audio Listener Reference")]
    [SerializeField]
    public GameObject audioListener;
    public Transform fmodListenerPosition;

    //  ----------   PUBLIC VARIABLES  ----------   //
    [Header("Miscelaneous")]
    public bool isInCollege;
    S_Player_Character playerCharacter;
    bool isInInnerTrigger;
    bool isInOuterTrigger;
    public bool isPlayingSound;
    public string previousArea;

    public UnityEvent collegeTriggered;
    public UnityEvent collegeStopped;

    //  ----------   AREA TRANSITIONS / CAMERA TRIGGERS  ----------   //
    [Header("Area Transitions / CameraTriggers")]
    [Header("")]

    [Header("Matron Gate Entrance")]
    public GameObject collegeCameraTriggerObject_matronGate;
    public S_CameraTrigger collegeCameraTrigger_matronGate;
    public GameObject settlementCameraTriggerObject_matronGate;
    public S_CameraTrigger settlementCameraTrigger_matronGate;

    [Header("Estate Entrance")]
    public GameObject collegeCameraTriggerObject_estateStairs;
    public S_CameraTrigger collegeCameraTrigger_estateStairs;
    public GameObject estateCameraTriggerObject_estateStairs;
    public S_CameraTrigger estateCameraTrigger_estateStairs;

    [Header("College Area")]
    public int collegeArea;

    /// <summary>
    /// Scene-wide handle. A second manager logs an error but still replaces the first, so the last
    /// Awake wins.
    /// </summary>
    public static S_FMOD_College_AudioManager instance { get; private set; }

    public void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Found more than one Fmod Audio Manager in the scene.");
        }
        instance = this;
    }

    /// <summary>
    /// Runs after every Awake, so S_Player_Character.instance is expected to be set. The
    /// GetComponent results replace any trigger references assigned in the inspector.
    /// </summary>
    void Start()
    {
        playerCharacter = S_Player_Character.instance;

        collegeCameraTrigger_matronGate = collegeCameraTriggerObject_matronGate.GetComponent<S_CameraTrigger>();
        collegeCameraTrigger_matronGate.triggerEvent.AddListener(OnStartCollege);
        settlementCameraTrigger_matronGate = settlementCameraTriggerObject_matronGate.GetComponent<S_CameraTrigger>();
        settlementCameraTrigger_matronGate.triggerEvent.AddListener(OnStopCollege);

        collegeCameraTrigger_estateStairs = collegeCameraTriggerObject_estateStairs.GetComponent<S_CameraTrigger>();
        collegeCameraTrigger_estateStairs.triggerEvent.AddListener(OnStartCollege);
        estateCameraTrigger_estateStairs = estateCameraTriggerObject_estateStairs.GetComponent<S_CameraTrigger>();
        estateCameraTrigger_estateStairs.triggerEvent.AddListener(OnStopCollege);
    }

    public void OnStartCollege()
    {
        // The isInCollege guard stops a repeated entry from raising collegeTriggered again, which
        // would make each sound player create a second instance.
        if (!isInCollege)
        {
            startEvents();
            collegeTriggered.Invoke();
            isInCollege = true;
            S_FMOD_FS_AudioManager.instance.stopEvents();

        }
    }

    /// <summary>
    /// Unlike OnStartCollege this has no guard, so every stop trigger stops the events and raises
    /// collegeStopped, even when the player is already outside.
    /// </summary>
    public void OnStopCollege()
    {
        stopEvents();
        collegeStopped.Invoke();
        isInCollege = false;
    }

    public void startEvents()
    {
        // isPlayingSound keeps repeated calls, including the one from onOuterTriggerExit, from
        // creating duplicate music and ambience instances.
        if (!isPlayingSound)
        {
            //get area
            Invoke("CheckCollegeArea", 2f);

            //create listener position reference
            fmodListenerPosition = audioListener.transform;

            //create ambience instances
            collegeAmbienceInstance = RuntimeManager.CreateInstance(collegeAmbience);
            // Only the ambience follows the listener object; the music instance is left
            // unattached.
            RuntimeManager.AttachInstanceToGameObject(collegeAmbienceInstance, fmodListenerPosition);

            //create music instances
            collegeMusicInstance = RuntimeManager.CreateInstance(collegeMusic);

            //start ambience
            collegeAmbienceInstance.start();
            collegeAmbienceInstance.release();

            //start music
            collegeMusicInstance.start();
            collegeMusicInstance.release();

            // The global dryWet parameter goes to 0 on college entry, while the estate manager
            // sets it to 1 on estate entry.
            RuntimeManager.StudioSystem.setParameterByName("dryWet", 0);

            //update misc variables
            isPlayingSound = true;
            isInCollege = true;
        }
    }

    public void CheckCollegeArea() {
    }

        public void onRunStopped()
    {
        OnStopCollege();
        Debug.Log("S_FMOD_College_AudioManager / onRunStopped");
    }

    public void stopEvents()
    {
        //stop ambience
        collegeAmbienceInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        //stop music
        collegeMusicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        //update misc variables
        isPlayingSound = false;
        isInCollege = false;
    }

    public void onInnerTriggerEnter()
    {
        isInInnerTrigger = true;
    }

    /// <summary>
    /// Leaving the inner volume while still inside the outer one counts as leaving the college. The
    /// reverse order, leaving the outer volume while inside the inner one, starts the college audio
    /// again in onOuterTriggerExit.
    /// </summary>
    public void onInnerTriggerExit()
    {
        if (isInOuterTrigger)
        {
            isInCollege = false;
            OnStopCollege();
        }
        isInInnerTrigger = false;
    }

    public void onOuterTriggerEnter()
    {
        isInOuterTrigger = true;
    }

    public void onOuterTriggerExit()
    {
        if (isInInnerTrigger)
        {
            isInCollege = true;
            startEvents();
        }
        isInOuterTrigger = false;
    }
}
