/*
 * Starts and stops the estate music and ambience FMOD events. It raises estateTriggered and
 * estateStopped for the per-object estate sound players and the main staircase logic. Start
 * connects the settlement entrance camera triggers, where the estate side starts and the
 * settlement side stops, and the main staircase's enter and exit events. Staircase events start or
 * stop estate audio only while the world region is not Estate. isInEstate guards OnStartEstate and
 * isPlayingSound guards instance creation, and each start also stops the S_FMOD_FS manager's
 * events.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Audio;
using CyroRia.World;
using UnityEngine.Events;

public class S_FMOD_Estate_AudioManager : MonoBehaviour
{
    //  ----------   AUDIO OBJECTS  ----------   //

    [Header("Estate")]
    [Header("")]
    [Header("Music")]
    [SerializeField]
    public EventReference estateMusic;
    public EventInstance estateMusicInstance;
    [Header("Ambience")]
    [SerializeField]
    public EventReference estateAmbience;
    public EventInstance estateAmbienceInstance;
    //  ----------   AUDIO LISTENER REFERENCE  ----------   //
    [Header("Audio Listener Reference")]
    [SerializeField]
    public GameObject audioListener;
    public Transform fmodListenerPosition;

    //  ----------   PUBLIC VARIABLES  ----------   //
    [Header("Miscelaneous")]
    public bool isInEstate;
    S_Player_Character playerCharacter;
    bool isInInnerTrigger;
    bool isInOuterTrigger;
    public bool isPlayingSound;
    public string previousArea;

    public GameObject mainStaircaseObject;
    public S_FMOD_Estate_MainStaircaseLogic mainStaircaseScript;

    public UnityEvent estateTriggered;
    public UnityEvent estateStopped;

    //  ----------   AREA TRANSITIONS / CAMERA TRIGGERS  ----------   //
    [Header("Area Transitions / CameraTriggers")]
    [Header("")]

    [Header("College Entrance")]
    public GameObject estateCameraTriggerObject_collegeEntrance;
    public S_CameraTrigger estateCameraTrigger_collegeEntrance;
    public GameObject collegeCameraTriggerObject_collegeEntrance;
    public S_CameraTrigger collegeCameraTrigger_collegeEntrance;

    [Header("Settlement Entrance")]
    public GameObject estateCameraTriggerObject_settlementEntrance;
    public S_CameraTrigger estateCameraTrigger_settlementEntrance;
    public GameObject settlementCameraTriggerObject_settlementEntrance;
    public S_CameraTrigger settlementCameraTrigger_settlementEntrance;

    [Header("Estate Area")]
    public int estateArea;

    /// <summary>
    /// Scene-wide handle. A second manager logs an error but still replaces the first, so the last
    /// Awake wins.
    /// </summary>
    public static S_FMOD_Estate_AudioManager instance { get; private set; }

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

        // The components found here replace any trigger and staircase script references assigned
        // in the inspector.
        estateCameraTrigger_settlementEntrance = estateCameraTriggerObject_settlementEntrance.GetComponent<S_CameraTrigger>();
        estateCameraTrigger_settlementEntrance.triggerEvent.AddListener(OnStartEstate);
        settlementCameraTrigger_settlementEntrance = settlementCameraTriggerObject_settlementEntrance.GetComponent<S_CameraTrigger>();
        settlementCameraTrigger_settlementEntrance.triggerEvent.AddListener(OnStopEstate);

        mainStaircaseScript = mainStaircaseObject.GetComponent<S_FMOD_Estate_MainStaircaseLogic>();
        mainStaircaseScript.OnStairsEntered.AddListener(OnStaircaseEnter);
        mainStaircaseScript.OnStairsExited.AddListener(OnStaircaseExit);
    }

    /// <summary>
    /// Outside the Estate region, stepping onto the main staircase starts the estate audio; inside
    /// that region the call is ignored.
    /// </summary>
    public void OnStaircaseEnter()
    {
        if (S_WorldManager.WorldData.CurrentRegion != WorldRegions.Estate)
        {
            OnStartEstate();
        }
    }

    /// <summary>
    /// The same region check applies on exit, so stepping off the staircase while the region is
    /// Estate leaves the estate audio playing.
    /// </summary>
    public void OnStaircaseExit()
    {
        if (S_WorldManager.WorldData.CurrentRegion != WorldRegions.Estate)
        {
            OnStopEstate();
        }
    }

    /// <summary>
    /// Once started, isInEstate stays true until OnStopEstate or stopEvents clears it, so repeated
    /// triggers do not raise estateTriggered again.
    /// </summary>
    public void OnStartEstate()
    {
        if (!isInEstate)
        {
            startEvents();
            estateTriggered.Invoke();
            isInEstate = true;
            S_FMOD_FS_AudioManager.instance.stopEvents();
        }
    }

    /// <summary>
    /// Unguarded: every call stops the events and raises estateStopped, even when the estate audio
    /// is not playing.
    /// </summary>
    public void OnStopEstate()
    {
        stopEvents();
        estateStopped.Invoke();
        isInEstate = false;
    }

    public void startEvents()
    {
        if (!isPlayingSound)
        {
            //get area
            Invoke("CheckEstateArea", 2f);

            //create listener position reference
            fmodListenerPosition = audioListener.transform;

            //create music instances
            estateMusicInstance = RuntimeManager.CreateInstance(estateMusic);

            //create ambience instances
            estateAmbienceInstance = RuntimeManager.CreateInstance(estateAmbience);
            // Only the ambience follows the listener object; the music instance is left
            // unattached.
            RuntimeManager.AttachInstanceToGameObject(estateAmbienceInstance, fmodListenerPosition);

            //start ambience
            estateAmbienceInstance.start();
            estateAmbienceInstance.release();

            //start music
            estateMusicInstance.start();
            estateMusicInstance.release();

            // dryWet goes to 1 on estate entry, the opposite of the college manager's 0.
            // S_FMOD_Estate_SetArea and S_FMOD_SetWetDry can change it again later.
            RuntimeManager.StudioSystem.setParameterByName("dryWet", 1);

            //update misc variables
            isPlayingSound = true;
            isInEstate = true;
        }
    }

    public void CheckEstateArea()
    {

    }

    public void onRunStopped()
    {
        OnStopEstate();
        Debug.Log("S_FMOD_Estate_AudioManager / onRunStopped");
    }

    public void stopEvents()
    {
        //stop ambience
        estateAmbienceInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        //stop music
        estateMusicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        //update misc variables
        isPlayingSound = false;
        isInEstate = false;
    }

    public void onInnerTriggerEnter()
    {
        isInInnerTrigger = true;
    }

    /// <summary>
    /// Leaving the inner volume while still inside the outer one counts as leaving the estate.
    /// Leaving the outer volume while inside the inner one starts it again.
    /// </summary>
    public void onInnerTriggerExit()
    {
        if (isInOuterTrigger)
        {
            isInEstate = false;
            OnStopEstate();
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
            isInEstate = true;
            startEvents();
        }
        isInOuterTrigger = false;
    }
}
