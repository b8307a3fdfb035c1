/*
 * Applies the main menu's audio preferences to FMOD through four "off" snapshots (all sound,
 * music, SFX, ambience) and four VCAs whose paths are set in the inspector. Start registers the
 * component as the static instance and creates the snapshot instances. Half a second later,
 * delayedStart finds the S_MM_Settings component, subscribes to its toggle and volume events and
 * replays the values stored in PlayerPrefs. Toggle handlers start a snapshot on 0 and stop it
 * otherwise, and volume handlers cache the level and push it to the VCA. OnDestroy unsubscribes,
 * then stops and releases all four snapshots.
 */
using FMOD.Studio;
using FMODUnity;
using CyroRia.MainMenu;
using UnityEngine;
using UnityEngine.Events;


public class S_FMOD_MM_AudioSettings : MonoBehaviour
{
    [Header("All Sound Off Snapshot")]
    [SerializeField] public EventReference allSoundOffSnapshot;
    /// <summary>
    /// Created in Start, started whenever the all-sound setting reads 0, and stopped and released
    /// in OnDestroy; the three fields below follow the same pattern.
    /// </summary>
    public EventInstance allSoundOffSnapshotInstance;
    [Header("Music Off Snapshot")]
    [SerializeField] public EventReference musicOffSnapshot;
    public EventInstance musicOffSnapshotInstance;
    [Header("SFX Off Snapshot")]
    [SerializeField] public EventReference sfxOffSnapshot;
    public EventInstance sfxOffSnapshotInstance;
    [Header("Ambiences Off Snapshot")]
    [SerializeField] public EventReference ambiencesOffSnapshot;
    public EventInstance ambiencesOffSnapshotInstance;
    [Header("Main Menu settings reference object")]
    [SerializeField] public GameObject settingsGameObject;
    /// <summary>
    /// Resolved in delayedStart from settingsGameObject or, failing that, from a scene object named
    /// "Settings"; stays null if neither yields the component, and then no events are subscribed.
    /// </summary>
    S_MM_Settings settings;
    /// <summary>
    /// Guards Start against creating the four snapshot instances twice; set true after creation and
    /// false once OnDestroy has released them.
    /// </summary>
    public bool settingsSnapshotsPlaying;
    /// <summary>
    /// The last component to run Start wins: a second one logs an error but still overwrites this
    /// reference.
    /// </summary>
    public static S_FMOD_MM_AudioSettings instance { get; private set; }

    // VCA string declarations
    public string ambienceVCA;
    /// <summary>
    /// Paths passed to RuntimeManager.GetVCA; they must match VCA paths in the loaded FMOD banks.
    /// </summary>
    public string musicVCA;
    public string sfxVCA;
    public string masterVCA;

    // VCA volume declarations
    public float ambienceVCALevel;
    /// <summary>
    /// Levels as last read from PlayerPrefs or received from a settings event, applied to the VCAs
    /// without conversion.
    /// </summary>
    public float musicVCALevel;
    public float sfxVCALevel;
    public float masterVCALevel;

    private void Start()
    {
        if(instance != null)
        {
            Debug.LogError("Found more than one Fmod Audio Settings in the scene.");
        }
        instance = this;

        if (!settingsSnapshotsPlaying)
        {
            allSoundOffSnapshotInstance = RuntimeManager.CreateInstance(allSoundOffSnapshot);
            musicOffSnapshotInstance = RuntimeManager.CreateInstance(musicOffSnapshot);
            sfxOffSnapshotInstance = RuntimeManager.CreateInstance(sfxOffSnapshot);
            ambiencesOffSnapshotInstance = RuntimeManager.CreateInstance(ambiencesOffSnapshot);
            settingsSnapshotsPlaying = true;
        }

        // Lookup and subscription run 0.5 s after Start rather than immediately; Invoke finds the
        // method by its name string, so renaming delayedStart breaks the call without a compile
        // error.
        Invoke("delayedStart", 0.5f);
    }

    public void delayedStart()
    {
        // Get settings from game object.
        if (settingsGameObject != null)
        {
            settings = settingsGameObject.GetComponent<S_MM_Settings>();
        }
        else if (GameObject.Find("Settings") != null)
        {
            // Fallback searches the scene by name; if the object found has no S_MM_Settings,
            // settings stays null and nothing is subscribed below.
            settings = GameObject.Find("Settings").GetComponent<S_MM_Settings>();
        }
        // Subscribe to settings.
        if (settings != null)
        {
            settings.OnSoundToggled += onSoundToggled;
            settings.OnMusicToggled += onMusicToggled;
            settings.OnEffectsToggled += onEffectsToggled;
            settings.OnAmbienceToggled += onAmbienceToggled;
            settings.OnMasterVolumeChanged += onMasterVolumeChanged;
            settings.OnMusicVolumeChanged += onMusicVolumeChanged;
            settings.OnSFXVolumeChanged += onSfxVolumeChanged;
            settings.OnAmbienceVolumeChanged += onAmbienceVolumeChanged;




        }
        // Runs even when no settings component was found, so stored preferences still apply.
        checkPlayerPrefSoundSettings();
    }

    /// <summary>
    /// Replays saved preferences. For each toggle, a key that exists and equals 0 starts its
    /// snapshot, while a missing or nonzero key does nothing. For each volume, a key that exists is
    /// cached and applied, and a missing key sets the VCA to 1.0 without touching the cached field.
    /// Example: Sound_Music=0 with no Sound_Volume_Music starts musicOffSnapshotInstance and sets
    /// the music VCA to 1.0.
    /// </summary>
    private void checkPlayerPrefSoundSettings()
    {
        if (PlayerPrefs.HasKey("SoundEnabled"))
        {
            if (PlayerPrefs.GetInt("SoundEnabled") == 0)
            {
                allSoundOffSnapshotInstance.start();
            }
        }
        if (PlayerPrefs.HasKey("Sound_Music"))
        {
            if (PlayerPrefs.GetInt("Sound_Music") == 0)
            {
                musicOffSnapshotInstance.start();
            }
        }
        if (PlayerPrefs.HasKey("Sound_Effects"))
        {
            if (PlayerPrefs.GetInt("Sound_Effects") == 0)
            {
                sfxOffSnapshotInstance.start();
            }
        }
        if (PlayerPrefs.HasKey("Sound_Ambience"))
        {
            if (PlayerPrefs.GetInt("Sound_Ambience") == 0)
            {
                ambiencesOffSnapshotInstance.start();
            }
        }

        if (PlayerPrefs.HasKey("Sound_Volume_Master"))
        {
            masterVCALevel = PlayerPrefs.GetFloat("Sound_Volume_Master");
            RuntimeManager.GetVCA(masterVCA).setVolume(masterVCALevel);
        }
        else
        {
            // A missing key means full volume; masterVCALevel keeps whatever value it already had.
            RuntimeManager.GetVCA(masterVCA).setVolume(1.0f);
        }

        if (PlayerPrefs.HasKey("Sound_Volume_Music"))
        {
            musicVCALevel = PlayerPrefs.GetFloat("Sound_Volume_Music");
            RuntimeManager.GetVCA(musicVCA).setVolume(musicVCALevel);
        }
        else
        {
            RuntimeManager.GetVCA(musicVCA).setVolume(1.0f);
        }

        if (PlayerPrefs.HasKey("Sound_Volume_SFX"))
        {
            sfxVCALevel = PlayerPrefs.GetFloat("Sound_Volume_SFX");
            RuntimeManager.GetVCA(sfxVCA).setVolume(sfxVCALevel);
        }
        else
        {
            RuntimeManager.GetVCA(sfxVCA).setVolume(1.0f);
        }

        if (PlayerPrefs.HasKey("Sound_Volume_Ambience"))
        {
            ambienceVCALevel = PlayerPrefs.GetFloat("Sound_Volume_Ambience");
            RuntimeManager.GetVCA(ambienceVCA).setVolume(ambienceVCALevel);
        }
        else
        {
            RuntimeManager.GetVCA(ambienceVCA).setVolume(1.0f);
        }
    }

    /// <summary>
    /// Handlers are removed before the snapshots are released, so a later settings event no longer
    /// reaches this component.
    /// </summary>
    private void OnDestroy()
    {
        if (settings != null)
        {
            settings.OnSoundToggled -= onSoundToggled;
            settings.OnMusicToggled -= onMusicToggled;
            settings.OnEffectsToggled -= onEffectsToggled;
            settings.OnAmbienceToggled -= onAmbienceToggled;
            settings.OnMasterVolumeChanged -= onMasterVolumeChanged;
            settings.OnMusicVolumeChanged -= onMusicVolumeChanged;
            settings.OnSFXVolumeChanged -= onSfxVolumeChanged;
            settings.OnAmbienceVolumeChanged -= onAmbienceVolumeChanged;
        }
        allSoundOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        musicOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        sfxOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        ambiencesOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        // After the immediate stop, release frees each instance, so these handles must not be
        // started again.
        allSoundOffSnapshotInstance.release();
        musicOffSnapshotInstance.release();
        sfxOffSnapshotInstance.release();
        ambiencesOffSnapshotInstance.release();
        settingsSnapshotsPlaying = false;
    }

    /// <summary>
    /// Toggle value 0 starts the all-sound snapshot, and any other value stops it immediately; the
    /// three handlers below apply the same 0/nonzero rule that checkPlayerPrefSoundSettings uses.
    /// </summary>
    void onSoundToggled(int isSoundToggled)
    {
        if (isSoundToggled == 0)
        {
            allSoundOffSnapshotInstance.start();
        }
        else
        {
            allSoundOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }
    void onMusicToggled(int isMusicToggled)
    {
        if (isMusicToggled == 0)
        {
            musicOffSnapshotInstance.start();
        }
        else
        {
            musicOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }
    void onEffectsToggled(int areEffectsToggled)
    {
        if (areEffectsToggled == 0)
        {
            sfxOffSnapshotInstance.start();
        }
        else
        {
            sfxOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }
    void onAmbienceToggled(int areAmbiencesToggled)
    {
        if (areAmbiencesToggled == 0)
        {
            ambiencesOffSnapshotInstance.start();
        }
        else
        {
            ambiencesOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }

    /// <summary>
    /// Stores the incoming value and passes it straight to setVolume as a linear level; for
    /// example, 0.5 sets the master VCA to 0.5.
    /// </summary>
    public void onMasterVolumeChanged(float currentMasterVolume)
    {
        masterVCALevel = currentMasterVolume;
        RuntimeManager.GetVCA(masterVCA).setVolume(masterVCALevel);
    }

    public void onMusicVolumeChanged(float currentMusicVolume)
    {
        musicVCALevel = currentMusicVolume;
        RuntimeManager.GetVCA(musicVCA).setVolume(musicVCALevel);
        Debug.Log(currentMusicVolume);
    }

    public void onSfxVolumeChanged(float currentSfxVolume)
    {
        sfxVCALevel = currentSfxVolume;
        RuntimeManager.GetVCA(sfxVCA).setVolume(sfxVCALevel);
    }

    public void onAmbienceVolumeChanged(float currentAmbienceVolume)
    {
        ambienceVCALevel = currentAmbienceVolume;
        RuntimeManager.GetVCA(ambienceVCA).setVolume(ambienceVCALevel);
    }


}
