/*
 * Keeps the FMOD mix in step with the player's audio settings and with the run's lifecycle. Start
 * registers the singleton, creates the four off snapshots and the pause snapshot, and subscribes
 * to player death and run end. Half a second later, delayedStart finds the settings menu,
 * subscribes to its toggle and volume events, restores saved PlayerPrefs and starts the region's
 * audio. Toggle handlers start or stop snapshots, and volume handlers write straight to VCAs.
 * onRunStopped tears down every region manager once per run, and onReturnToMenu re-arms it.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.World;
using CyroRia.MainMenu;
using CyroRia.Audio;
using CyroRia.Characters;

public class S_FMOD_AudioSettings : MonoBehaviour
{
    /// <summary>
    /// Each off snapshot is started while its setting reads 0 and stopped for any other value; it
    /// is created in Start and released in OnDestroy.
    /// </summary>
    [Header("All Sound Off Snapshot")]
    [SerializeField]
    public EventReference allSoundOffSnapshot;
    public FMOD.Studio.EventInstance allSoundOffSnapshotInstance;

    [Header("Music Off Snapshot")]
    [SerializeField]
    public EventReference musicOffSnapshot;
    public FMOD.Studio.EventInstance musicOffSnapshotInstance;

    [Header("SFX Off Snapshot")]
    [SerializeField]
    public EventReference sfxOffSnapshot;
    public FMOD.Studio.EventInstance sfxOffSnapshotInstance;

    [Header("Ambiences Off Snapshot")]
    [SerializeField]
    public EventReference ambiencesOffSnapshot;
    public FMOD.Studio.EventInstance ambiencesOffSnapshotInstance;

    /// <summary>
    /// Started by OnPaused and stopped by OnResumed, together with pausing and unpausing the SFX
    /// bus.
    /// </summary>
    [Header("Pause Menu Snapshot")]
    [SerializeField]
    public EventReference pauseSnapshot;
    public FMOD.Studio.EventInstance pauseSnapshotInstance;

    [Header("Main Menu settings reference object")]
    [SerializeField]
    public GameObject settingsGameObject;
    private S_MM_Settings settings;
    /// <summary>
    /// Every copy sets this in Start, so with duplicates the last one to start wins and the earlier
    /// ones only log an error.
    /// </summary>
    public static S_FMOD_AudioSettings instance { get; private set; }

    [Header("End Run Music Cue (Temp solution)")]
    public EventReference endRunMusic;
    public FMOD.Studio.EventInstance endRunMusicInstance;
    public EventReference endScreenSoundCue;
    /// <summary>
    /// Keeps the end screen cue from the latest onRunStopped so onReturnToMenu can still stop it
    /// after it has been released.
    /// </summary>
    public FMOD.Studio.EventInstance endScreenSoundCueInstance;

    public GameObject fmodAudioListener;
    public Vector3 darknessOffset;
    public bool inDarkness;

    
    [Header("UI")]
    [SerializeField]
    public EventReference flashScreen;
    [SerializeField]
    public EventReference buttonHover;
    [SerializeField]
    public EventReference buttonPress;
    [SerializeField]
    public EventReference pickupXP;
    /// <summary>
    /// Overwritten by every button press call, so it only ever refers to the latest press instance.
    /// </summary>
    public FMOD.Studio.EventInstance buttonPressInstance;


    private bool inMenu;
    /// <summary>
    /// Cleared by onReturnToMenu, which lets the next run's death or run end trigger onRunStopped
    /// again.
    /// </summary>
    public bool runCompleted;
    public S_Player_Character playerCharacter;
    public int playerStartingLocation;
    /// <summary>
    /// True once the snapshot instances exist; Start creates them only while it is false, and
    /// OnDestroy sets it back to false after releasing them. Being true does not mean any snapshot
    /// is currently playing.
    /// </summary>
    public bool settingsSnapshotsPlaying;
    /// <summary>
    /// VCA paths passed to RuntimeManager.GetVCA each time a volume is applied; delayedStart
    /// applies all four, so they must be set before it runs.
    /// </summary>
    public string ambienceVCA;
    public string musicVCA;
    public string sfxVCA;
    public string masterVCA;
    /// <summary>
    /// Last volume applied to each VCA. A level is left unchanged when its PlayerPrefs key is
    /// missing, even though its VCA is then set to 1.
    /// </summary>
    public float ambienceVCALevel;
    public float musicVCALevel;
    public float sfxVCALevel;
    public float masterVCALevel;

    /// <summary>
    /// Raised near the end of onRunStopped, after all region managers have been told the run
    /// stopped.
    /// </summary>
    public UnityEngine.Events.UnityEvent onAllAmbienceStopped;
    public WorldRegions currentRegion;
    void Start()
    {
        // A duplicate only logs here; execution continues and the newer copy replaces the static
        // instance.
        if (instance != null)
        {
            Debug.LogError("Found more than one Fmod Audio Settings in the scene.");
        }

        instance = this;

        // None of these instances are started here; checkPlayerPrefSoundSettings and the toggle
        // handlers start them when a setting reads 0.
        if (settingsSnapshotsPlaying == false)
        {
            allSoundOffSnapshotInstance = RuntimeManager.CreateInstance(allSoundOffSnapshot);
            musicOffSnapshotInstance = RuntimeManager.CreateInstance(musicOffSnapshot);
            sfxOffSnapshotInstance = RuntimeManager.CreateInstance(sfxOffSnapshot);
            ambiencesOffSnapshotInstance = RuntimeManager.CreateInstance(ambiencesOffSnapshot);
            pauseSnapshotInstance = RuntimeManager.CreateInstance(pauseSnapshot);
            settingsSnapshotsPlaying = true;
        }
        // S_Player_Character.instance must already be set by the time this Start runs, because the
        // next line subscribes to its death event.
        playerCharacter = S_Player_Character.instance;
        playerCharacter.OnDeath.AddListener(onRunStopped);
        S_WorldManager.OnRunEnded.AddListener(onRunStopped);

        // Invoke finds the method by its name string, so renaming delayedStart silently stops this
        // deferred setup from running.
        Invoke("delayedStart", 0.5f);
        
    }
    public void delayedStart()
    {
        // GameObject.Find only searches active objects, so an inactive Settings object is not
        // picked up by the fallback.
        if (settingsGameObject != null)
        {
            settings = settingsGameObject.GetComponent<S_MM_Settings>();
        }
        else if (GameObject.Find("Settings") != null)
        {
            settings = GameObject.Find("Settings").GetComponent<S_MM_Settings>();
        }

        // Without a settings component, only the saved preferences and the region start below are
        // applied; later changes reach the mix only through the public volume handlers.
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

        // Resets the global endCutsceneEnded parameter to 0 each time this setup runs.
        RuntimeManager.StudioSystem.setParameterByName("endCutsceneEnded", 0);
        
        // Relies on the snapshot instances created in Start and on the VCA path fields being set.
        checkPlayerPrefSoundSettings();
        checkPlayerStartingLocation();
    }

    /// <summary>
    /// Toggle keys can only start snapshots here: a stored 0 starts the matching one, while a
    /// missing key or any other value leaves it as it is. Volume keys go to their VCA. A missing
    /// key sets that VCA to 1, so a first launch with no saved preferences plays every group at
    /// full volume.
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
            RuntimeManager.GetVCA(masterVCA).setVolume(1);
        }

        if (PlayerPrefs.HasKey("Sound_Volume_Music"))
        {
            musicVCALevel = PlayerPrefs.GetFloat("Sound_Volume_Music");
            RuntimeManager.GetVCA(musicVCA).setVolume(musicVCALevel);
        }
        else
        {
            RuntimeManager.GetVCA(musicVCA).setVolume(1);
        }

        if (PlayerPrefs.HasKey("Sound_Volume_SFX"))
        {
            sfxVCALevel = PlayerPrefs.GetFloat("Sound_Volume_SFX");
            RuntimeManager.GetVCA(sfxVCA).setVolume(sfxVCALevel);
        }
        else
        {
            RuntimeManager.GetVCA(sfxVCA).setVolume(1);
        }

        if (PlayerPrefs.HasKey("Sound_Volume_Ambience"))
        {
            ambienceVCALevel = PlayerPrefs.GetFloat("Sound_Volume_Ambience");
            RuntimeManager.GetVCA(ambienceVCA).setVolume(ambienceVCALevel);
        }
        else
        {
            RuntimeManager.GetVCA(ambienceVCA).setVolume(1);
        }
    }
    /// <summary>
    /// Removes every subscription made in Start and delayedStart. Each snapshot is then stopped
    /// before it is released, because release alone leaves a playing instance running until it
    /// stops.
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
            if (playerCharacter != null)
            {
                playerCharacter.OnDeath.RemoveListener(onRunStopped);
            }
            S_WorldManager.OnRunEnded.RemoveListener(onRunStopped);
            allSoundOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            musicOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            sfxOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            ambiencesOffSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            pauseSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            allSoundOffSnapshotInstance.release();
            musicOffSnapshotInstance.release();
            sfxOffSnapshotInstance.release();
            ambiencesOffSnapshotInstance.release();
            pauseSnapshotInstance.release();
        settingsSnapshotsPlaying = false;
    }
    /// <summary>
    /// 0 starts the all-sound-off snapshot and any other value stops it immediately. The music,
    /// effects and ambience handlers below follow the same rule for their own snapshots.
    /// </summary>
    private void onSoundToggled(int isSoundToggled)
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
    private void onMusicToggled(int isMusicToggled)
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
    private void onEffectsToggled(int areEffectsToggled)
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
    private void onAmbienceToggled(int areAmbiencesToggled)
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
    /// Each volume handler stores the value and applies it to the VCA whose path is in the matching
    /// field. The value is passed through with no clamping or conversion.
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

    public void checkPlayerStartingLocation()
    {
        // On game scene load, this method checks where the player is compared to the Fmod audio managers
        // and fires the appropriate Fmod audio intro for the region, otherwise each audio managers will play
        // the 'start from gameStart' beginning audio for the region

        currentRegion = S_WorldManager.WorldData.CurrentRegion;

        // The position is only used by the fallback bridge check below, which is reached only when
        // the region is none of the five named ones.
        float playerX = playerCharacter.transform.position.x;
        float playerZ = playerCharacter.transform.position.z;

        // The checks run in order and the first matching region wins. Each starter is reached
        // through a static instance that must exist in the scene.
        if(currentRegion == WorldRegions.Church)
        {
            S_COTF_FmodAudioManager.instance.startFromSanctuary();
        } else if(currentRegion == WorldRegions.Settlement)
        {
            S_FMOD_FS_AudioManager.instance.startFromSettlement();
        } else if(currentRegion == WorldRegions.Gutters)
        {
            S_FMOD_Gutters_AudioManager.instance.startEvents();
        } else if(currentRegion == WorldRegions.College)
        {
            S_FMOD_College_AudioManager.instance.OnStartCollege();
        } else if(currentRegion == WorldRegions.Estate)
        {
            S_FMOD_Estate_AudioManager.instance.OnStartEstate();
        }
        else if (playerX > 30 && playerX < 80 && playerZ > 20) // Temp solution; if the player is within the BridgeSection
        {
            // For example, a player at x 50 and z 25 in an unlisted region gets the bridge start.
            // At x exactly 80, or at z 20, nothing starts here.
            S_FMOD_FS_AudioManager.instance.startFromBridge();
        }
    }

    /// <summary>
    /// Passes inMenu as the pause flag, so the SFX bus stays paused until OnResumed. It then starts
    /// the pause snapshot and plays the normal button press cue.
    /// </summary>
    public void OnPaused()
    {
        inMenu = true;
        RuntimeManager.GetBus("bus:/Bravalix/Bravalix_SFX").setPaused(inMenu);
        pauseSnapshotInstance.start();
        PlayButtonNormal();
    }
    /// <summary>
    /// Mirrors OnPaused. It is also called from onRunStopped and onReturnToMenu, so the bus ends up
    /// unpaused and the pause snapshot stopped however the run ended.
    /// </summary>
    public void OnResumed()
    {
        inMenu = false;
        RuntimeManager.GetBus("bus:/Bravalix/Bravalix_SFX").setPaused(inMenu);
        pauseSnapshotInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        PlayButtonNormal();
    }
    /// <summary>
    /// Reuses OnPaused, so the SFX bus stays paused and the pause snapshot stays on until OnResumed
    /// runs.
    /// </summary>
    public void onRunCompleted()
    {
        PlayFlashScreen();
        OnPaused();
    }
    /// <summary>
    /// Clearing runCompleted here is what re-arms onRunStopped for the next run. The end screen cue
    /// is stopped through the handle kept from onRunStopped.
    /// </summary>
    public void onReturnToMenu()
    {
        RuntimeManager.StudioSystem.setParameterByName("endCutsceneStarted", 1);
        OnResumed();
        PlayFlashScreen();
        runCompleted = false;
        endScreenSoundCueInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
    /// <summary>
    /// The first call of a run sets runCompleted, so a player death and the run end that it raises
    /// run this teardown and send the end cue once.
    /// </summary>
    public void onRunStopped()
    {
        if (runCompleted == false)
        {
            runCompleted = true;
            // Every region manager, the transition manager and the darkness manager must have a
            // live static instance here, because each is called without a null check.
            S_COTF_FmodAudioManager.instance.onRunStopped();
            S_FMOD_FS_AudioManager.instance.onRunStopped();
            S_FMOD_Transition_SoTF_FS.instance.onRunStopped();
            S_FMOD_Gutters_AudioManager.instance.onRunStopped();
            S_FMOD_DA_AudioManager.instance.onDarknessEnd();
            S_FMOD_College_AudioManager.instance.onRunStopped();
            S_FMOD_Estate_AudioManager.instance.onRunStopped();
            // The handle stays in the field after release so onReturnToMenu can still stop this
            // cue.
            endScreenSoundCueInstance = RuntimeManager.CreateInstance(endScreenSoundCue);
            endScreenSoundCueInstance.start();
            endScreenSoundCueInstance.release();
            onAllAmbienceStopped.Invoke();
            // Sets the global parameter PlayerDead to 1. endCutsceneStarted is then reset to 0
            // here, and onReturnToMenu later sets it to 1.
            RuntimeManager.StudioSystem.setParameterByName("PlayerDead", 1);
            Debug.Log("S_FMOD_AudioSettings / onRunStopped");
            RuntimeManager.StudioSystem.setParameterByName("endCutsceneStarted", 0);
            // Clears any pause that is still on, for example one left by onRunCompleted.
            OnResumed();
        }
    }

    /// <summary>
    /// inDarkness is only recorded here; the darkness manager does the audio work. onRunStopped
    /// also calls the manager's onDarknessEnd, but it leaves inDarkness unchanged.
    /// </summary>
    public void onDarknessBegin()
    {
        inDarkness = true;
        S_FMOD_DA_AudioManager.instance.onDarknessBegin();
    }

    public void onDarknessEnd()
    {
        inDarkness = false;
        S_FMOD_DA_AudioManager.instance.onDarknessEnd();
    }

    /// <summary>
    /// The hover, flash and XP cues are one-shots played at the world origin, not attached to any
    /// object.
    /// </summary>
    public void PlayHover()
    {
        RuntimeManager.PlayOneShot(buttonHover, new Vector3(0, 0, 0));
    }

    /// <summary>
    /// Both press methods play the same event and differ only in the ButtonScale value set before
    /// starting: 0 here and 2 in PlayButtonLarge.
    /// </summary>
    public void PlayButtonNormal()
    {
        buttonPressInstance = RuntimeManager.CreateInstance(buttonPress);
        buttonPressInstance.setParameterByName("ButtonScale",0);
        buttonPressInstance.start();
        buttonPressInstance.release();
    }

    public void PlayButtonLarge()
    {
        buttonPressInstance = RuntimeManager.CreateInstance(buttonPress);
        buttonPressInstance.setParameterByName("ButtonScale",2);
        buttonPressInstance.start();
        buttonPressInstance.release();
    }

    public void PlayFlashScreen()
    {
        RuntimeManager.PlayOneShot(flashScreen, new Vector3(0, 0, 0));
    }

    public void onPickupXP()
    {
        RuntimeManager.PlayOneShot(pickupXP, new Vector3(0, 0, 0));
    }
}
