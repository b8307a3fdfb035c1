using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using I2.Loc;
using CyroRia.Audio;
using CyroRia.Console;
using CyroRia.PlayerInput;
using CyroRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace CyroRia.MainMenu
{
    /// <summary>
    /// All widget references are assigned in the Inspector, and the handlers below rely on the
    /// lists and listeners that Init builds, so Init must run before EnterState or any input
    /// arrives.
    /// </summary>
    public class S_MM_Settings : MonoBehaviour, IMMState
    {
        /// <summary>
        /// Marks that the first-run defaults have been written; while this key is absent, Init
        /// takes its full default branch instead of reading saved values.
        /// </summary>
        private const string SETTINGS_INITIALIZED = "SettingsInitialized";

        /// <summary>
        /// Public keys so gameplay code can read the same PlayerPrefs entries; the int keys hold 1
        /// for on and 0 for off, and anything other than 1 reads as off.
        /// </summary>
        public const string POST_PROCESSING_ENABLED = "PostProcessingEnabled";

        public const string POST_PROCESSING_BLOOM = "PostProcessing_Bloom";
        public const string POST_PROCESSING_AO = "PostProcessing_AO";
        public const string POST_PROCESSING_VIGNETTE = "PostProcessing_Vignette";
        public const string POST_PROCESSING_COLOR_GRADING = "PostProcessing_ColorGrading";


        public const string DAMAGE_NUMBERS_ENABLED = "DamageNumbersEnabled";
        public const string DAMAGE_NUMBERS_DAMAGE_DEALT = "DamageNumbers_DamageDealt";
        public const string DAMAGE_NUMBERS_DAMAGE_TAKEN = "DamageNumbers_DamageTaken";
        public const string DAMAGE_NUMBERS_HEALS = "DamageNumbers_Heals";
        public const string DAMAGE_NUMBERS_XP = "DamageNumbers_XP";


        /// <summary>
        /// FPS_CAP stores the frame count itself, for example 60, and FPS_CAPPED is the on/off
        /// flag. VSYNC is assigned straight to QualitySettings.vSyncCount and is written here only
        /// as 0 or 1.
        /// </summary>
        public const string FPS_CAPPED = "FPSCapped";
        public const string FPS_CAP = "FPSCap";
        public const string VSYNC = "VSync";


        /// <summary>
        /// DISPLAY_MODE holds a FullScreenMode cast to int, and SetDisplayMode deletes it for
        /// FullScreenWindow. SCREEN_RESOLUTION holds the "WxH" text of an option, such as
        /// "1920x1080".
        /// </summary>
        public const string DISPLAY_MODE = "DisplayMode";
        public const string SCREEN_RESOLUTION = "ScreenResolution";


        public const string ENEMY_HP_BARS = "EnemyHPBars";
        public const string ENEMY_NAME_TAGS = "EnemyNameTags";
        public const string ENEMY_SELECTION_CIRCLES = "EnemySelectionCircles";
        public const string PLAYER_HP_BAR = "PlayerHPBar";
        public const string CONTROLLER_VIBRATION = "ControllerVibration";


        public const string SOUND_ENABLED = "SoundEnabled";
        public const string SOUND_MUSIC = "Sound_Music";
        public const string SOUND_AMBIENCE = "Sound_Ambience";
        public const string SOUND_EFFECTS = "Sound_Effects";

        /// <summary>
        /// Volumes are stored as floats where one slider step is 0.1, so a stored 1f matches slider
        /// value 10 and slider value 7 is stored as 0.7f.
        /// </summary>
        public const string SOUND_VOLUME_MASTER = "Sound_Volume_Master";
        public const string SOUND_VOLUME_MUSIC = "Sound_Volume_Music";
        public const string SOUND_VOLUME_AMBIENCE = "Sound_Volume_Ambience";
        public const string SOUND_VOLUME_SFX = "Sound_Volume_SFX";

        /// <summary>
        /// Prefixes put in front of _lastChangedValue so RevertDisplaySettings can tell what to
        /// undo: "res_1920x1080" restores a resolution, and "mode_Windowed" restores a screen mode.
        /// </summary>
        private const string RES = "res_";
        private const string MODE = "mode_";

        /// <summary>
        /// When _holder is set, AddInput and RemoveInput use the main-menu input context; when it
        /// is null they use the pause-menu context. EnterState and LeaveState fade it only if it is
        /// present.
        /// </summary>
        [SerializeField]
        private S_UI_FadeInOut _holder;
        [SerializeField]
        private S_UI_FadeInOut _mainHolder;
        [Header("Post Processing")]
        [SerializeField]
        private S_MM_ToggleButton _postProcessingEnabled;
        [SerializeField]
        private S_MM_ToggleButton _postProcessing_Bloom;
        [SerializeField]
        private S_MM_ToggleButton _postProcessing_AmbientOcclusion;
        [SerializeField]
        private S_MM_ToggleButton _postProcessing_Vignette;
        [SerializeField]
        private S_MM_ToggleButton _postProcessing_ColorGrading;
        /// <summary>
        /// Renderer features switched by ToggleAOEnabled and TogglePPEnabled. Ambient occlusion is
        /// applied here directly rather than through OnPPSettingsChanged listeners.
        /// </summary>
        [SerializeField]
        private ScriptableRendererFeature[] _ssao;
        [Header("Gameplay")]
        [SerializeField]
        private S_MM_ToggleButton _showHealthBarEnabled;
        [SerializeField]
        private S_MM_ToggleButton _controllerVibration;
        [SerializeField]
        private S_MM_ToggleButton _damageNumbersEnabled;
        [SerializeField]
        private S_MM_ToggleButton _damageNumbers_DamageDealt;
        [SerializeField]
        private S_MM_ToggleButton _damageNumbers_DamageTaken;
        [SerializeField]
        private S_MM_ToggleButton _damageNumbers_Heals;
        [SerializeField]
        private S_MM_ToggleButton _damageNumbers_XP;
        [SerializeField]
        private S_MM_ToggleButton _autoAttack;
        [Header("Graphics")]
        [SerializeField]
        private S_MM_ToggleButton _limitFPS;
        /// <summary>
        /// Init and SetFPSCap index 0 to 6 as caps 30, 40, 50, 60, 100, 120 and 144, so the array
        /// needs at least seven entries, in that order.
        /// </summary>
        [SerializeField]
        private S_MM_ToggleButton[] _fpsLimits;
        [SerializeField]
        private S_MM_ToggleButton _vsyncEnabled;
        [SerializeField]
        private S_MM_Button _resolutionButton;
        [SerializeField]
        private GameObject _resolutionsHolder;
        [SerializeField]
        private GameObject _resolutionsOptionsPrefab;
        [SerializeField]
        private RectTransform _resolutionsContentHolder;
        [SerializeField]
        private TextMeshProUGUI _resolutionLabel;
        [SerializeField]
        private S_MM_Button _displayModeButton;
        [SerializeField]
        private GameObject _displayModeHolder;
        /// <summary>
        /// Init binds index 0 to ExclusiveFullScreen, 1 to FullScreenWindow, 2 to MaximizedWindow
        /// and 3 to Windowed, so the Inspector order has to match.
        /// </summary>
        [SerializeField]
        private S_MM_Button[] _displayModeButtons;
        [SerializeField]
        private Localize _displayModeLabel;
        [SerializeField]
        private GameObject _displaySettingsChangedHolder;
        [SerializeField]
        private S_MM_Button _displaySettingsConfirmButton;
        [SerializeField]
        private S_MM_Button _displaySettingsRevertButton;
        [SerializeField]
        private Button _displaySettingsChangedBGButton;
        [SerializeField]
        private TextMeshProUGUI _displaySettingsChangedTimerLabel;
        [Header("Sound")]
        [SerializeField]
        private S_MM_ToggleButton _soundEnabled;
        [SerializeField]
        private S_MM_ToggleButton _sound_Music;
        [SerializeField]
        private S_MM_ToggleButton _sound_Ambience;
        [SerializeField]
        private S_MM_ToggleButton _sound_Effects;
        [SerializeField]
        private S_MM_Slider _masterSlider;
        [SerializeField]
        private S_MM_Slider _musicSlider;
        [SerializeField]
        private S_MM_Slider _ambienceSlider;
        [SerializeField]
        private S_MM_Slider _sfxSlider;
        [SerializeField]
        private S_UI_Hotkey _backButtonHotkey;

        [Header("Controls")]
        [SerializeField]
        private GameObject _gamepadControlsHolder;

        [Header("Control buttons")]
        [SerializeField]
        private S_MM_InputBinding inputBinding;
        /// <summary>
        /// Copied into inputBinding.IsActive at the end of each RefreshActiveButtons call. It is
        /// true only when the Controls category contributed at least one active button.
        /// </summary>
        private bool isControlsPanelActive;

        [Header("NavBar")]
        [SerializeField]
        private S_UI_SettingsNavBar _navBar;
        [SerializeField]
        private SettingsElement[] _settingsCategories;
        /// <summary>
        /// Index into _settingsCategories. The tab handlers wrap it at both ends, and SwitchPanel
        /// overwrites it.
        /// </summary>
        private int _currentCategoryIndex = 0;
        /// <summary>
        /// Category last opened by SwitchPanel; the toggle and popup handlers pass it back into
        /// RefreshActiveButtons to rebuild the same page.
        /// </summary>
        private SettingsCategory selectedCategory;

        private List<S_MM_Button> _graphicsButtons;
        private List<S_MM_Button> _gameplayButtons;
        private List<S_MM_Button> _soundButtons;

        private List<S_MM_Button> _controlButtons;
        /// <summary>
        /// Buttons that directional navigation can reach right now. RefreshActiveButtons clears and
        /// refills it, and it holds only buttons whose IsActive is true, or the buttons of an open
        /// popup.
        /// </summary>
        private List<S_MM_Button> _availableButtons;

        /// <summary>
        /// Button currently highlighted for navigation and confirm. onConfirm invokes its onClick,
        /// and the slider branch of the left/right handlers adjusts its value.
        /// </summary>
        private S_MM_Button _currentlySellectedButton;

        public UnityEvent OnFinished;

        /// <summary>
        /// Created on first use by the static properties at the end of the class, so other code can
        /// subscribe before any settings screen has run Init.
        /// </summary>
        private static UnityEvent _onHPBarsToggled;
        private static UnityEvent _onNameTagsToggled;
        private static UnityEvent _onSelectionCirclesToggled;
        private static UnityEvent _onPlayerHPBarToggled;
        private static UnityEvent _onControllerVibrationToggled;
        private static UnityEvent _onSettingsPostProcessingChanged;
        private static UnityEvent _onDamangeNumbersSettingsChanged;
        /// <summary>
        /// Static copies of the stored flags, read through the static properties below. Every
        /// handler that writes one of these keys re-reads it here so the copy matches the stored
        /// value.
        /// </summary>
        private static bool _HPBarsEnabled;
        private static bool _NameTagsEnabled;
        private static bool _SelectionCirclesEnabled;
        private static bool _PlayerHPBarEnabled;
        private static bool _ControllerVibrationEnabled;

        /// <summary>
        /// Undo data for the display-change countdown. _lastChangedValue is a RES- or MODE-prefixed
        /// previous value, and _lastPrefsValue is the previous PlayerPrefs entry, or empty if the
        /// key was absent.
        /// </summary>
        private string _lastPrefsValue;
        private string _lastChangedValue;

        /// <summary>
        /// Seconds left on the confirm popup. StartDisplaySettingsChangedTick sets it to 10, and
        /// each coroutine pass counts it down by one.
        /// </summary>
        private int _displaySettingsTick;

        /// <summary>
        /// Static, so the console commands are registered once per run even if several instances
        /// call Init.
        /// </summary>
        private static bool _consoleCommandsInitialized;

        /// <summary>
        /// Each event carries 1 for on and 0 for off, matching the stored int flag.
        /// </summary>
        public event Action<int> OnSoundToggled;
        public event Action<int> OnMusicToggled;
        public event Action<int> OnAmbienceToggled;
        public event Action<int> OnEffectsToggled;

        /// <summary>
        /// Each event carries the stored volume, which is the slider value divided by 10.
        /// </summary>
        public event Action<float> OnMasterVolumeChanged;
        public event Action<float> OnMusicVolumeChanged;
        public event Action<float> OnAmbienceVolumeChanged;
        public event Action<float> OnSFXVolumeChanged;

        /// <summary>
        /// Handle of the countdown pass now pending. Each pass replaces it with the next one, so
        /// StopCoroutine on it halts the countdown.
        /// </summary>
        private Coroutine _revertC;

        /// <summary>
        /// Uses activeInHierarchy, so a popup counts as active only while its parents are active
        /// too.
        /// </summary>
        public bool AnyPopupActive => _resolutionsHolder.activeInHierarchy || _displayModeHolder.activeInHierarchy || _displaySettingsChangedHolder.activeInHierarchy;


        /// <summary>
        /// Tells the menu manager which state this screen represents.
        /// </summary>
        public S_MM_Manager.State ScreenState()
        {
            return S_MM_Manager.State.Settings;
        }

        /// <summary>
        /// Loads or seeds the settings, applies them to the widgets and the engine, then wires the
        /// listeners and builds the navigation lists. The handlers below rely on all of this.
        /// </summary>
        public void Init()
        {
            // Created first, because the popup closes at the end of this method call
            // RefreshActiveButtons, and that call fills this list.
            _availableButtons = new List<S_MM_Button>();

            inputBinding.Init(this);

            // First run: writes defaults for every group and sets the widgets directly. The shared
            // code after the if/else then re-reads sound and graphics from these same keys.
            if (!PlayerPrefs.HasKey(SETTINGS_INITIALIZED))
            {
                //Post Processing
                PlayerPrefs.SetInt(SETTINGS_INITIALIZED, 1);
                PlayerPrefs.SetInt(POST_PROCESSING_ENABLED, 1);

                PlayerPrefs.SetInt(POST_PROCESSING_BLOOM, 1);
                PlayerPrefs.SetInt(POST_PROCESSING_AO, 1);
                PlayerPrefs.SetInt(POST_PROCESSING_VIGNETTE, 1);
                PlayerPrefs.SetInt(POST_PROCESSING_COLOR_GRADING, 1);

                // On this path the widgets are also set directly, while later runs set them from
                // the values read in the else branch.
                _postProcessingEnabled.SetChecked(true);
                _postProcessing_Bloom.SetChecked(true);
                _postProcessing_AmbientOcclusion.SetChecked(true);
                _postProcessing_Vignette.SetChecked(true);
                _postProcessing_ColorGrading.SetChecked(true);

                _postProcessingEnabled.SetEnabled(true);
                _postProcessing_Bloom.SetEnabled(true);
                _postProcessing_AmbientOcclusion.SetEnabled(true);
                _postProcessing_Vignette.SetEnabled(true);
                _postProcessing_ColorGrading.SetEnabled(true);

                //Gameplay
                PlayerPrefs.SetInt(PLAYER_HP_BAR, 0);
                // The player HP bar defaults to off, while each damage-number category defaults to
                // on.
                PlayerPrefs.SetInt(DAMAGE_NUMBERS_ENABLED, 1);
                PlayerPrefs.SetInt(DAMAGE_NUMBERS_DAMAGE_DEALT, 1);
                PlayerPrefs.SetInt(DAMAGE_NUMBERS_DAMAGE_TAKEN, 1);
                PlayerPrefs.SetInt(DAMAGE_NUMBERS_HEALS, 1);
                PlayerPrefs.SetInt(DAMAGE_NUMBERS_XP, 1);

                _showHealthBarEnabled.SetChecked(false);
                // CONTROLLER_VIBRATION is not written here, so the key stays absent; the later
                // GetInt reads the default 0, and vibration starts off.
                _controllerVibration.SetChecked(false);
                _damageNumbersEnabled.SetChecked(true);
                _damageNumbers_DamageDealt.SetChecked(true);
                _damageNumbers_DamageTaken.SetChecked(true);
                _damageNumbers_Heals.SetChecked(true);
                _damageNumbers_XP.SetChecked(true);

                //Graphics
                PlayerPrefs.SetInt(FPS_CAPPED, 1);
                // The engine frame rate and screen mode are applied immediately as well as stored,
                // so the first session already runs at 60 fps in borderless full screen.
                PlayerPrefs.SetInt(FPS_CAP, 60);
                PlayerPrefs.SetInt(DISPLAY_MODE, (int)FullScreenMode.FullScreenWindow);
                Application.targetFrameRate = 60;
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                _limitFPS.SetChecked(true);

                for (int i = 0; i < _fpsLimits.Length; i++)
                {
                    // Index 3 is the 60 fps entry, matching the FPS_CAP default written above.
                    _fpsLimits[i].SetChecked(i == 3);
                }

                // VSYNC is not written on this path, so the HasKey check further down finds it
                // missing, stores 1 and re-checks this toggle. A first run therefore ends with
                // vsync on.
                _vsyncEnabled.SetChecked(false);

                _damageNumbersEnabled.SetEnabled(true);
                _damageNumbers_DamageDealt.SetEnabled(true);
                _damageNumbers_DamageTaken.SetEnabled(true);
                _damageNumbers_Heals.SetEnabled(true);
                _damageNumbers_XP.SetEnabled(true);

                //Sound
                PlayerPrefs.SetInt(SOUND_ENABLED, 1);
                PlayerPrefs.SetInt(SOUND_MUSIC, 1);
                PlayerPrefs.SetInt(SOUND_AMBIENCE, 1);
                PlayerPrefs.SetInt(SOUND_EFFECTS, 1);

                _soundEnabled.SetChecked(true);
                _sound_Music.SetChecked(true);
                _sound_Ambience.SetChecked(true);
                _sound_Effects.SetChecked(true);

                _soundEnabled.SetEnabled(true);
                _sound_Music.SetEnabled(true);
                _sound_Ambience.SetEnabled(true);
                _sound_Effects.SetEnabled(true);

                // 1f is full volume and matches the slider value 10 set below.
                PlayerPrefs.SetFloat(SOUND_VOLUME_MASTER, 1f);
                PlayerPrefs.SetFloat(SOUND_VOLUME_MUSIC, 1f);
                PlayerPrefs.SetFloat(SOUND_VOLUME_AMBIENCE, 1f);
                PlayerPrefs.SetFloat(SOUND_VOLUME_SFX, 1f);

                _masterSlider.SetEnabled(true);
                _masterSlider.SetValue(10);

                _musicSlider.SetEnabled(true);
                _musicSlider.SetValue(10);

                _ambienceSlider.SetEnabled(true);
                _ambienceSlider.SetValue(10);

                _sfxSlider.SetEnabled(true);
                _sfxSlider.SetValue(10);
            }
            else
            {
                // Later runs: each group is backfilled only when its leading key is missing, so a
                // saved setting is never overwritten here.
                if (!PlayerPrefs.HasKey(POST_PROCESSING_ENABLED))
                {
                    PlayerPrefs.SetInt(POST_PROCESSING_ENABLED, 1);

                    PlayerPrefs.SetInt(POST_PROCESSING_BLOOM, 1);
                    PlayerPrefs.SetInt(POST_PROCESSING_AO, 1);
                    PlayerPrefs.SetInt(POST_PROCESSING_VIGNETTE, 1);
                    PlayerPrefs.SetInt(POST_PROCESSING_COLOR_GRADING, 1);
                }

                // Only the exact value 1 counts as on; any other stored int reads as off.
                bool postProcessingEnabled = PlayerPrefs.GetInt(POST_PROCESSING_ENABLED) == 1;
                _postProcessingEnabled.SetChecked(postProcessingEnabled);

                // Sub-options are enabled only while the master toggle is on, but their checked
                // state is still loaded, so turning the master back on restores them as saved.
                _postProcessing_Bloom.SetEnabled(postProcessingEnabled);
                _postProcessing_AmbientOcclusion.SetEnabled(postProcessingEnabled);
                _postProcessing_Vignette.SetEnabled(postProcessingEnabled);
                _postProcessing_ColorGrading.SetEnabled(postProcessingEnabled);


                bool postProcessing_Bloom = PlayerPrefs.GetInt(POST_PROCESSING_BLOOM) == 1;
                _postProcessing_Bloom.SetChecked(postProcessing_Bloom);

                bool postProcessing_AO = PlayerPrefs.GetInt(POST_PROCESSING_AO) == 1;
                _postProcessing_AmbientOcclusion.SetChecked(postProcessing_AO);

                bool postProcessing_Vignette = PlayerPrefs.GetInt(POST_PROCESSING_VIGNETTE) == 1;
                _postProcessing_Vignette.SetChecked(postProcessing_Vignette);

                bool postProcessing_ColorGrading = PlayerPrefs.GetInt(POST_PROCESSING_COLOR_GRADING) == 1;
                _postProcessing_ColorGrading.SetChecked(postProcessing_ColorGrading);


                //Gameplay
                if (!PlayerPrefs.HasKey(DAMAGE_NUMBERS_ENABLED))
                {
                    PlayerPrefs.SetInt(DAMAGE_NUMBERS_ENABLED, 1);
                    PlayerPrefs.SetInt(DAMAGE_NUMBERS_DAMAGE_DEALT, 1);
                    PlayerPrefs.SetInt(DAMAGE_NUMBERS_DAMAGE_TAKEN, 1);
                    PlayerPrefs.SetInt(DAMAGE_NUMBERS_HEALS, 1);
                    PlayerPrefs.SetInt(DAMAGE_NUMBERS_XP, 1);
                }
                
                // Read only when present; otherwise this toggle keeps its Inspector state until
                // the backfill further down writes 0.
                if (PlayerPrefs.HasKey(PLAYER_HP_BAR))
                {
                    bool showPlayerHealthBarEnabled = PlayerPrefs.GetInt(PLAYER_HP_BAR) == 1;
                    _showHealthBarEnabled.SetChecked(showPlayerHealthBarEnabled);
                }

                // A missing key is shown as unchecked, which agrees with the default 0 that GetInt
                // returns for the static copy.
                if (PlayerPrefs.HasKey(CONTROLLER_VIBRATION))
                {
                    bool controllerVibrationEnabled = PlayerPrefs.GetInt(CONTROLLER_VIBRATION) == 1;
                    _controllerVibration.SetChecked(controllerVibrationEnabled);
                }
                else
                {
                    _controllerVibration.SetChecked(false);
                }
                
                // Same pattern as post-processing: the master flag gates whether the four category
                // toggles can be used.
                bool damageNumbersEnabled = PlayerPrefs.GetInt(DAMAGE_NUMBERS_ENABLED) == 1;
                _damageNumbersEnabled.SetChecked(damageNumbersEnabled);

                _damageNumbers_DamageDealt.SetEnabled(damageNumbersEnabled);
                _damageNumbers_DamageTaken.SetEnabled(damageNumbersEnabled);
                _damageNumbers_Heals.SetEnabled(damageNumbersEnabled);
                _damageNumbers_XP.SetEnabled(damageNumbersEnabled);

                bool damageNumbers_Dealt = PlayerPrefs.GetInt(DAMAGE_NUMBERS_DAMAGE_DEALT) == 1;
                _damageNumbers_DamageDealt.SetChecked(damageNumbers_Dealt);

                bool damageNumbers_Taken = PlayerPrefs.GetInt(DAMAGE_NUMBERS_DAMAGE_TAKEN) == 1;
                _damageNumbers_DamageTaken.SetChecked(damageNumbers_Taken);

                bool damageNumbers_Heals = PlayerPrefs.GetInt(DAMAGE_NUMBERS_HEALS) == 1;
                _damageNumbers_Heals.SetChecked(damageNumbers_Heals);

                bool damageNumbers_XP = PlayerPrefs.GetInt(DAMAGE_NUMBERS_XP) == 1;
                _damageNumbers_XP.SetChecked(damageNumbers_XP);


                //Graphics
                if (!PlayerPrefs.HasKey(FPS_CAPPED))
                {
                    // Backfilled only when FPS_CAPPED is missing. On that path the frame rate and
                    // screen mode are also applied at once, and DISPLAY_MODE is set even if
                    // another value was stored.
                    PlayerPrefs.SetInt(FPS_CAPPED, 1);
                    PlayerPrefs.SetInt(FPS_CAP, 60);
                    PlayerPrefs.SetInt(DISPLAY_MODE, (int) FullScreenMode.FullScreenWindow);
                    Application.targetFrameRate = 60;
                    Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                }

                //Sound
                if (!PlayerPrefs.HasKey(SOUND_ENABLED))
                {
                    PlayerPrefs.SetInt(SOUND_ENABLED, 1);
                    PlayerPrefs.SetInt(SOUND_MUSIC, 1);
                    PlayerPrefs.SetInt(SOUND_AMBIENCE, 1);
                    PlayerPrefs.SetInt(SOUND_EFFECTS, 1);
                }
                
                // Volumes have their own check, so saves that already hold the sound toggles but
                // no volumes still get full volume.
                if (!PlayerPrefs.HasKey(SOUND_VOLUME_MASTER))
                {
                    PlayerPrefs.SetFloat(SOUND_VOLUME_MASTER, 1f);
                    PlayerPrefs.SetFloat(SOUND_VOLUME_MUSIC, 1f);
                    PlayerPrefs.SetFloat(SOUND_VOLUME_AMBIENCE, 1f);
                    PlayerPrefs.SetFloat(SOUND_VOLUME_SFX, 1f);
                }
            }



            //SOUND
            bool soundEnabled = PlayerPrefs.GetInt(SOUND_ENABLED) == 1;
            // The master sound toggle is always usable; the channel toggles and the master slider
            // follow its stored state.
            _soundEnabled.SetEnabled(true);
            _soundEnabled.SetChecked(soundEnabled);

            _masterSlider.SetEnabled(soundEnabled);

            _sound_Music.SetEnabled(soundEnabled);
            _sound_Ambience.SetEnabled(soundEnabled);
            _sound_Effects.SetEnabled(soundEnabled);



            // Scales the stored float back to slider steps. Rounding absorbs float error: a stored
            // 0.3 may read as 0.30000001, times 10 rounds to 3.
            int masterVols = Mathf.RoundToInt(PlayerPrefs.GetFloat(SOUND_VOLUME_MASTER) * 10);
            _masterSlider.SetValue(masterVols);


            bool soundMusicEnabled = PlayerPrefs.GetInt(SOUND_MUSIC) == 1;
            _sound_Music.SetChecked(soundMusicEnabled);

            // Each channel slider is enabled from its own channel flag.
            _musicSlider.SetEnabled(soundMusicEnabled);

            int musicVols = Mathf.RoundToInt(PlayerPrefs.GetFloat(SOUND_VOLUME_MUSIC) * 10);
            _musicSlider.SetValue(musicVols);


            bool soundAmbienceEnabled = PlayerPrefs.GetInt(SOUND_AMBIENCE) == 1;
            _sound_Ambience.SetChecked(soundAmbienceEnabled);

            _ambienceSlider.SetEnabled(soundAmbienceEnabled);

            int ambVols = Mathf.RoundToInt(PlayerPrefs.GetFloat(SOUND_VOLUME_AMBIENCE) * 10);
            _ambienceSlider.SetValue(ambVols);


            bool soundEffectsEnabled = PlayerPrefs.GetInt(SOUND_EFFECTS) == 1;
            _sound_Effects.SetChecked(soundEffectsEnabled);

            _sfxSlider.SetEnabled(soundEffectsEnabled);

            int sfxVols = Mathf.RoundToInt(PlayerPrefs.GetFloat(SOUND_VOLUME_SFX) * 10);
            _sfxSlider.SetValue(sfxVols);

            //GRAPHICS
            bool fpsCapped = PlayerPrefs.GetInt(FPS_CAPPED) == 1;
            // The cap buttons are selectable only while capping is on.
            _limitFPS.SetChecked(fpsCapped);

            for (int i = 0; i < _fpsLimits.Length; i++)
            {
                _fpsLimits[i].SetEnabled(fpsCapped);
            }

            // Only the button whose value equals the stored cap is checked; a stored value outside
            // the seven choices, say 75, leaves none of them checked.
            int fpsCap = PlayerPrefs.GetInt(FPS_CAP);
            _fpsLimits[0].SetChecked(fpsCap == 30);
            _fpsLimits[1].SetChecked(fpsCap == 40);
            _fpsLimits[2].SetChecked(fpsCap == 50);
            _fpsLimits[3].SetChecked(fpsCap == 60);
            _fpsLimits[4].SetChecked(fpsCap == 100);
            _fpsLimits[5].SetChecked(fpsCap == 120);
            _fpsLimits[6].SetChecked(fpsCap == 144);
            // A targetFrameRate of -1 lets the platform choose its default frame rate.
            if (fpsCapped)
                Application.targetFrameRate = fpsCap;
            else
                Application.targetFrameRate = -1;

            if (PlayerPrefs.HasKey(VSYNC))
            {
                // The stored int goes straight into vSyncCount, so 1 syncs to every vertical blank
                // and 0 turns vsync off.
                QualitySettings.vSyncCount = PlayerPrefs.GetInt(VSYNC);
                bool vsyncEnabled = PlayerPrefs.GetInt(VSYNC) == 1;
                _vsyncEnabled.SetChecked(vsyncEnabled);
            }
            else
            {
                // A missing key turns vsync on and stores it, whichever branch ran above.
                PlayerPrefs.SetInt(VSYNC, 1);
                QualitySettings.vSyncCount = 1;
                int vSyncCount = PlayerPrefs.GetInt(VSYNC);
                _vsyncEnabled.SetChecked(true);
            }
        

            // An absent key reads as FullScreenWindow, because SetDisplayMode deletes the key for
            // borderless windowed mode.
            FullScreenMode displayMode = (FullScreenMode) PlayerPrefs.GetInt(DISPLAY_MODE, (int)FullScreenMode.FullScreenWindow);
            // Shows the localized name of the stored mode; a value outside these four cases leaves
            // the label's term unchanged.
            switch (displayMode)
            {
                case FullScreenMode.ExclusiveFullScreen:
                    _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_FullScreen");
                    break;
                case FullScreenMode.FullScreenWindow:
                    _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_FullScreenWindow");
                    break;
                case FullScreenMode.MaximizedWindow:
                    _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_MaximizedWindow");
                    break;
                case FullScreenMode.Windowed:
                    _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_Windowed");
                    break;
            }

            if (PlayerPrefs.HasKey(SCREEN_RESOLUTION))
            {
                // Shows the saved "WxH" text. PopulateResolutionsHolder, called at the end of
                // Init, then replaces it with the current screen resolution.
                _resolutionLabel.text = PlayerPrefs.GetString(SCREEN_RESOLUTION);

            }
            else
            {
                _resolutionLabel.text = Screen.currentResolution.width.ToString() + "x" + Screen.currentResolution.height.ToString();
            }

            // Handlers are attached only after the stored values have been pushed into the widgets
            // above.
            _damageNumbersEnabled.OnChanged.AddListener(ToggleDamageNumbersEnabled);
            _damageNumbers_DamageDealt.OnChanged.AddListener(ToggleDamageNumbersDamageDealt);
            _damageNumbers_DamageTaken.OnChanged.AddListener(ToggleDamageNumbersDamageTaken);
            _damageNumbers_Heals.OnChanged.AddListener(ToggleDamageNumbersHeals);
            _damageNumbers_XP.OnChanged.AddListener(ToggleDamageNumbersXP);
            
            _showHealthBarEnabled.OnChanged.AddListener(ToggleShowHealthBar);
            _controllerVibration.OnChanged.AddListener(ToggleControllerVibration);

            _limitFPS.OnChanged.AddListener(ToggleFPSCapped);
            // Each cap button acts only when it is turned on. SetFPSCap unchecks the other six, so
            // the buttons behave as a radio group.
            _fpsLimits[0].OnChanged.AddListener(delegate (bool toggled) { if (toggled) SetFPSCap(30); });
            _fpsLimits[1].OnChanged.AddListener(delegate (bool toggled) { if (toggled) SetFPSCap(40); });
            _fpsLimits[2].OnChanged.AddListener(delegate (bool toggled) { if (toggled) SetFPSCap(50); });
            _fpsLimits[3].OnChanged.AddListener(delegate (bool toggled) { if (toggled) SetFPSCap(60); });
            _fpsLimits[4].OnChanged.AddListener(delegate (bool toggled) { if (toggled) SetFPSCap(100); });
            _fpsLimits[5].OnChanged.AddListener(delegate (bool toggled) { if (toggled) SetFPSCap(120); });
            _fpsLimits[6].OnChanged.AddListener(delegate (bool toggled) { if (toggled) SetFPSCap(144); });
            _vsyncEnabled.OnChanged.AddListener(ToggleVSyncEnabled);


            _postProcessingEnabled.OnChanged.AddListener(TogglePPEnabled);
            _postProcessing_Bloom.OnChanged.AddListener(ToggleBloomEnabled);
            _postProcessing_AmbientOcclusion.OnChanged.AddListener(ToggleAOEnabled);
            _postProcessing_Vignette.OnChanged.AddListener(ToggleVignetteEnabled);
            _postProcessing_ColorGrading.OnChanged.AddListener(ToggleColorGradingEnabled);

            //Sound

            _soundEnabled.OnChanged.AddListener(ToggleSoundEnabled);
            _sound_Music.OnChanged.AddListener(ToggleSoundMusicEnabled);
            _sound_Ambience.OnChanged.AddListener(ToggleSoundAmbienceEnabled);
            _sound_Effects.OnChanged.AddListener(ToggleSoundEffectsEnabled);

            // The background behind the confirm popup reverts the change, just as the revert
            // button does.
            _displaySettingsConfirmButton.Button.onClick.AddListener(ConfirmDisplaySettings);
            _displaySettingsRevertButton.Button.onClick.AddListener(RevertDisplaySettings);
            _displaySettingsChangedBGButton.onClick.AddListener(RevertDisplaySettings);

            // Navigation chooses buttons by position, not by list order. Order matters only for
            // the first active entry, which RefreshActiveButtons selects when the page opens.
            _graphicsButtons = new List<S_MM_Button>() {
                _resolutionButton,
                _displayModeButton,
                _limitFPS,
                _fpsLimits[0],
                _fpsLimits[1],
                _fpsLimits[2],
                _fpsLimits[3],
                _fpsLimits[4],
                _fpsLimits[5],
                _fpsLimits[6],
                _vsyncEnabled,
                _postProcessingEnabled,
                _postProcessing_Bloom,
                _postProcessing_AmbientOcclusion,
                _postProcessing_Vignette,
            };

            _gameplayButtons = new List<S_MM_Button>()
            {
                _showHealthBarEnabled,
                _controllerVibration,
                _damageNumbersEnabled,
                _damageNumbers_DamageDealt,
                _damageNumbers_DamageTaken,
                _damageNumbers_Heals,
                _damageNumbers_XP,
            };

            _soundButtons = new List<S_MM_Button>()
            {
                _soundEnabled,
                _sound_Music,
                _sound_Ambience,
                _sound_Effects,
                _masterSlider,
                _musicSlider,
                _ambienceSlider,
                _sfxSlider
            };

            // Graphics buttons
            for (int i = 0; i < _graphicsButtons.Count; i++)
            {
                // Only the graphics buttons get the Confirm hotkey shown on them.
                _graphicsButtons[i].InitHotkey(S_InputManager.MainMenuContext.Confirm);
            }

            // Enemy overlays default to visible and the player HP bar defaults to hidden. These
            // keys are filled here on every run, not only the first.
            if (!PlayerPrefs.HasKey(ENEMY_HP_BARS))
            {
                PlayerPrefs.SetInt(ENEMY_HP_BARS, 1);
            }
            if (!PlayerPrefs.HasKey(ENEMY_NAME_TAGS))
            {
                PlayerPrefs.SetInt(ENEMY_NAME_TAGS, 1);
            }
            if (!PlayerPrefs.HasKey(ENEMY_SELECTION_CIRCLES))
            {
                PlayerPrefs.SetInt(ENEMY_SELECTION_CIRCLES, 1);
            }
            if (!PlayerPrefs.HasKey(PLAYER_HP_BAR))
            {
                PlayerPrefs.SetInt(PLAYER_HP_BAR, 0);
            }

            // Caches the flags for the static properties; a missing key reads as 0, which means
            // off.
            _HPBarsEnabled = PlayerPrefs.GetInt(ENEMY_HP_BARS) == 1;
            _NameTagsEnabled = PlayerPrefs.GetInt(ENEMY_NAME_TAGS) == 1;
            _SelectionCirclesEnabled = PlayerPrefs.GetInt(ENEMY_SELECTION_CIRCLES) == 1;
            _PlayerHPBarEnabled = PlayerPrefs.GetInt(PLAYER_HP_BAR) == 1;
            _ControllerVibrationEnabled = PlayerPrefs.GetInt(CONTROLLER_VIBRATION) == 1;

            // Refreshes the highlights when the input device changes. OnDestroy removes this
            // listener.
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            _backButtonHotkey.ShowHotkey(S_InputManager.MainMenuContext.Return, false);

            RegisterConsoleCommands();

            // The nav bar calls SwitchPanel with the index of the tab that was picked.
            _navBar.Init(SwitchPanel, _settingsCategories);

            _resolutionButton.Button.onClick.AddListener(OpenResolutionPopup);
            _displayModeButton.Button.onClick.AddListener(OpenDisplayModePopup);
            // Each lambda captures a fixed mode, so button order in _displayModeButtons decides
            // which mode each button applies.
            _displayModeButtons[0].Button.onClick.AddListener(() => SetDisplayMode(FullScreenMode.ExclusiveFullScreen));
            _displayModeButtons[1].Button.onClick.AddListener(() => SetDisplayMode(FullScreenMode.FullScreenWindow));
            _displayModeButtons[2].Button.onClick.AddListener(() => SetDisplayMode(FullScreenMode.MaximizedWindow));
            _displayModeButtons[3].Button.onClick.AddListener(() => SetDisplayMode(FullScreenMode.Windowed));

            _masterSlider.OnChanged.AddListener(SetMasterVolumeValue);
            _musicSlider.OnChanged.AddListener(SetMusicVolumeValue);
            _ambienceSlider.OnChanged.AddListener(SetAmbienceVolumeValue);
            _sfxSlider.OnChanged.AddListener(SetSFXVolumeValue);

            // Builds the resolution list before the two closes. Each close calls
            // RefreshActiveButtons, which fills the navigation list for the first time.
            PopulateResolutionsHolder();
            CloseResolutionPopup();
            CloseDisplayModePopup();
        }

        /// <summary>
        /// Removes the device listener so a destroyed screen is not called back.
        /// </summary>
        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        /// <summary>
        /// Fills the resolution popup with one button per distinct "WxH" size, replacing the
        /// resolution label with the current screen resolution.
        /// </summary>
        private void PopulateResolutionsHolder()
        {
            Resolution[] resolutions = Screen.resolutions;
            _resolutionsContentHolder.Clear();
            // Reversed so the options appear in the opposite order to Screen.resolutions.
            resolutions = resolutions.Reverse().ToArray();
            List<string> widthHeightList = new List<string>();
            for (int i = 0; i < resolutions.Length; i++)
            {
                string widthHeight = resolutions[i].width.ToString() + "x" + resolutions[i].height.ToString();
                // Screen.resolutions can list the same size several times with different refresh
                // rates; only the first occurrence of each size is kept. For example, two
                // 1920x1080 entries at 60 Hz and 144 Hz give one button.
                if (!widthHeightList.Contains(widthHeight))
                    widthHeightList.Add(widthHeight);
            }

            for (int i = 0; i < widthHeightList.Count; i++)
            {
                GameObject resolutionOption = Instantiate(_resolutionsOptionsPrefab, _resolutionsContentHolder);
                TextMeshProUGUI containingText = resolutionOption.GetComponentInChildren<TextMeshProUGUI>(true);
                containingText.text = widthHeightList[i];
                // The handler reads the option's own label text when clicked, so it passes that
                // row's "WxH" string.
                resolutionOption.GetComponent<Button>().onClick.AddListener(() => SetResolution(containingText.text));
            }

            // Init calls this method last, so this value replaces the label loaded from
            // SCREEN_RESOLUTION earlier in Init.
            _resolutionLabel.text = Screen.currentResolution.width.ToString() + "x" + Screen.currentResolution.height.ToString();
        }

        /// <summary>
        /// Shows only the category at index, rebuilds the navigation set for it and cancels any key
        /// rebind in progress. The index must be valid for _settingsCategories.
        /// </summary>
        public void SwitchPanel(int index)
        {
            _currentCategoryIndex = index;
            _navBar.SetHighlights(index);

            for (int i = 0; i < _settingsCategories.Length; i++)
            {
                if (i == _currentCategoryIndex)
                {
                    _settingsCategories[i].element.gameObject.SetActive(true);
                }
                else
                {
                    _settingsCategories[i].element.gameObject.SetActive(false);
                }
            }

            selectedCategory = _settingsCategories[index].category;
            RefreshActiveButtons(selectedCategory);
            // Cancels any in-progress rebind, so leaving the Controls tab cannot leave a binding
            // waiting for input.
            S_InputManager.InputData.CancelRebind();

            // Audio
            if(S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayHover();
        }

        /// <summary>
        /// Wraps to the last tab: with four categories, moving back from index 0 goes to 3.
        /// </summary>
        private void PreviousTabButton(InputAction.CallbackContext context)
        {
            _currentCategoryIndex--;
            if (_currentCategoryIndex < 0) _currentCategoryIndex = _settingsCategories.Length - 1;

            SwitchPanel(_currentCategoryIndex);
            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayHover();
        }

        private void NextTabButton(InputAction.CallbackContext context)
        {
            // Wraps forward: with four categories, moving on from index 3 goes to 0.
            _currentCategoryIndex++;
            if (_currentCategoryIndex >= _settingsCategories.Length) _currentCategoryIndex = 0;

            SwitchPanel(_currentCategoryIndex);
            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayHover();
        }

        private void RegisterConsoleCommands()
        {
            // Guarded by the static flag, so a second Init does not register the same command
            // names again.
            if (!_consoleCommandsInitialized)
            {
                _consoleCommandsInitialized = true;
                S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.None,
                    "toggleenemyhealthbars",
                    "Toggles the visibility of enemy health bars.",
                    string.Empty,
                    delegate ()
                    {
                        // Flips the stored flag between 1 and 0, re-reads it into the static copy,
                        // prints the new state and notifies listeners. A missing key reads as 0
                        // and flips to 1.
                        PlayerPrefs.SetInt(ENEMY_HP_BARS, PlayerPrefs.GetInt(ENEMY_HP_BARS) == 1 ? 0 : 1);
                        _HPBarsEnabled = PlayerPrefs.GetInt(ENEMY_HP_BARS) == 1;
                        S_Console.PrintLineToConsole("Enemy health bars enabled: " + (_HPBarsEnabled ? "ON" : "OFF"));
                        OnHPBarsToggled.Invoke();
                    }
                    ));

                S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.None,
                    "toggleenemynametags",
                    "Toggles the visibility of enemy name tags.",
                    string.Empty,
                    delegate ()
                    {
                        PlayerPrefs.SetInt(ENEMY_NAME_TAGS, PlayerPrefs.GetInt(ENEMY_NAME_TAGS) == 1 ? 0 : 1);
                        _NameTagsEnabled = PlayerPrefs.GetInt(ENEMY_NAME_TAGS) == 1;
                        S_Console.PrintLineToConsole("Enemy name tags enabled: " + (_NameTagsEnabled ? "ON" : "OFF"));
                        OnNameTagsToggled.Invoke();
                    }
                    ));

                S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.None,
                    "toggleenemyselectioncircles",
                    "Toggles the visibility of enemy name tags.",
                    string.Empty,
                    delegate ()
                    {
                        PlayerPrefs.SetInt(ENEMY_SELECTION_CIRCLES, PlayerPrefs.GetInt(ENEMY_SELECTION_CIRCLES) == 1 ? 0 : 1);
                        _SelectionCirclesEnabled = PlayerPrefs.GetInt(ENEMY_SELECTION_CIRCLES) == 1;
                        S_Console.PrintLineToConsole("Enemy selection cricles enabled: " + (_SelectionCirclesEnabled ? "ON" : "OFF"));
                        OnSelectionCirclesToggled.Invoke();
                    }
                    ));
            }
        }

        /// <summary>
        /// Clears every highlight and controller prompt, then re-highlights the current button only
        /// when a gamepad is in use, so mouse and keyboard users see no highlight.
        /// </summary>
        public void UpdateUI(Device currentDevice)
        {
            for (int i = 0; i < _availableButtons.Count; i++)
            {
                _availableButtons[i].Deselect();
                _availableButtons[i].HideControllerInput();
                if(currentDevice == Device.GamePad && _currentlySellectedButton == _availableButtons[i])
                {
                    _availableButtons[i].Select();
                }
            }

            // Reads S_InputManager.CurrentDevice rather than the currentDevice parameter.
            _gamepadControlsHolder.SetActive(S_InputManager.CurrentDevice == Device.GamePad);
        }

        /// <summary>
        /// Rebuilds _availableButtons for the given category, syncs the binding panel's active
        /// flag, refreshes the highlights and selects the first available button.
        /// </summary>
        public void RefreshActiveButtons(SettingsCategory selectedCategory)
        {
            // The old selection is un-highlighted before the list is rebuilt, because it may not
            // be in the new set.
            if (_currentlySellectedButton != null)
            {
                _currentlySellectedButton.Deselect();
            }

            _availableButtons.Clear();
            switch (selectedCategory)
            {
                case SettingsCategory.Gameplay:
                    for (int i = 0; i < _gameplayButtons.Count; i++)
                    {
                        if (_gameplayButtons[i].IsActive)
                        {
                            _availableButtons.Add(_gameplayButtons[i]);
                            // Set inside the loop, so it changes only when at least one gameplay
                            // button is active.
                            isControlsPanelActive = false;
                        }
                    }
                    break;
                case SettingsCategory.Graphics:
                    // While a popup is open, navigation is limited to that popup's buttons,
                    // including inactive children, so focus cannot leave the popup.
                    if (_resolutionsHolder.activeInHierarchy)
                    {
                        S_MM_Button[] buttons = _resolutionsContentHolder.GetComponentsInChildren<S_MM_Button>(true);
                        _availableButtons.AddRange(buttons);
                    }
                    else if (_displayModeHolder.activeInHierarchy)
                    {
                        S_MM_Button[] buttons = _displayModeHolder.GetComponentsInChildren<S_MM_Button>(true);
                        _availableButtons.AddRange(buttons);
                    }
                    else
                    {
                        for (int i = 0; i < _graphicsButtons.Count; i++)
                        {
                            if (_graphicsButtons[i].IsActive)
                                _availableButtons.Add(_graphicsButtons[i]);
                        }
                    }
                    isControlsPanelActive = false;
                    break;
                case SettingsCategory.Sound:
                    for (int i = 0; i < _soundButtons.Count; i++)
                    {
                        if (_soundButtons[i].IsActive)
                            _availableButtons.Add(_soundButtons[i]);
                    }
                    isControlsPanelActive = false;
                    break;
                case SettingsCategory.Controls:
                    // The Controls buttons come from the binding panel each time, replacing any
                    // list passed to UpdateControlButtons.
                    _controlButtons = inputBinding.GetActiveButtons();
                    for (int i = 0; i < _controlButtons.Count; i++)
                    {
                        if (_controlButtons[i].IsActive)
                        {
                            _availableButtons.Add(_controlButtons[i]);
                            isControlsPanelActive = true;
                        }
                    }
                    break;
            }
            // Tells the binding panel whether the Controls tab now owns navigation.
            inputBinding.IsActive = isControlsPanelActive;

            UpdateUI(S_InputManager.CurrentDevice);

            // The first entry becomes the starting selection, so list order decides where focus
            // lands when a page or popup opens.
            _currentlySellectedButton = _availableButtons[0];
            if (_currentlySellectedButton != null)
            {
                _currentlySellectedButton.Select();
            }
        }

        /// <summary>
        /// Replaces the cached Controls buttons. The next RefreshActiveButtons for the Controls
        /// category reloads them from inputBinding.
        /// </summary>
        public void UpdateControlButtons(List<S_MM_Button> inputBindingButtons)
        {
            _controlButtons = inputBindingButtons;
        }

        /// <summary>
        /// Subscribes the navigation handlers to the main-menu context when _holder is set,
        /// otherwise to the pause-menu context, where Resume plays the role of Return.
        /// </summary>
        private void AddInput()
        {
            if (_holder != null)
            {
                S_InputManager.MainMenuContext.NextSubTab.performed += NextTabButton;
                S_InputManager.MainMenuContext.PreviousSubTab.performed += PreviousTabButton;

                S_InputManager.MainMenuContext.DownButton.performed += OnButtonDown;
                S_InputManager.MainMenuContext.UpButton.performed += OnButtonUp;
                S_InputManager.MainMenuContext.RightButton.performed += OnButtonRight;
                S_InputManager.MainMenuContext.LeftButton.performed += OnButtonLeft;
                S_InputManager.MainMenuContext.Confirm.performed += onConfirm;
                S_InputManager.MainMenuContext.Return.performed += onReturn;
                // The bool tells the binding panel which of the two contexts is in use, matching
                // the branch taken here.
                inputBinding.EnableBindingUIInput(true);
            }
            else
            {
                S_InputManager.PauseMenuContext.PreviousSubTab.performed += PreviousTabButton;
                S_InputManager.PauseMenuContext.NextSubTab.performed += NextTabButton;

                S_InputManager.PauseMenuContext.DownButton.performed += OnButtonDown;
                S_InputManager.PauseMenuContext.UpButton.performed += OnButtonUp;
                S_InputManager.PauseMenuContext.RightButton.performed += OnButtonRight;
                S_InputManager.PauseMenuContext.LeftButton.performed += OnButtonLeft;
                S_InputManager.PauseMenuContext.Confirm.performed += onConfirm;
                S_InputManager.PauseMenuContext.Resume.performed += onReturn;
                inputBinding.EnableBindingUIInput(false);
            }
        }

        /// <summary>
        /// Must mirror AddInput action for action, with the same _holder test; otherwise handlers
        /// stay subscribed after the screen closes.
        /// </summary>
        private void RemoveInput()
        {
            if (_holder != null)
            {
                S_InputManager.MainMenuContext.NextSubTab.performed -= NextTabButton;
                S_InputManager.MainMenuContext.PreviousSubTab.performed -= PreviousTabButton;

                S_InputManager.MainMenuContext.DownButton.performed -= OnButtonDown;
                S_InputManager.MainMenuContext.UpButton.performed -= OnButtonUp;
                S_InputManager.MainMenuContext.RightButton.performed -= OnButtonRight;
                S_InputManager.MainMenuContext.LeftButton.performed -= OnButtonLeft;
                S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
                S_InputManager.MainMenuContext.Return.performed -= onReturn;
                inputBinding.DisableBindingUIInput(true);
            }
            else
            {
                S_InputManager.PauseMenuContext.PreviousSubTab.performed -= PreviousTabButton;
                S_InputManager.PauseMenuContext.NextSubTab.performed -= NextTabButton;

                S_InputManager.PauseMenuContext.DownButton.performed -= OnButtonDown;
                S_InputManager.PauseMenuContext.UpButton.performed -= OnButtonUp;
                S_InputManager.PauseMenuContext.RightButton.performed -= OnButtonRight;
                S_InputManager.PauseMenuContext.LeftButton.performed -= OnButtonLeft;
                S_InputManager.PauseMenuContext.Confirm.performed -= onConfirm;
                S_InputManager.PauseMenuContext.Resume.performed -= onReturn;
                inputBinding.DisableBindingUIInput(false);
            }
            
        }

        private void OnButtonLeft(InputAction.CallbackContext context)
        {
            // On a slider, left and right change its value instead of moving focus.
            if(_currentlySellectedButton is S_MM_Slider)
            {
                (_currentlySellectedButton as S_MM_Slider).LeftClicked();
                return;
            }
            SelectClosestButton(Vector2.left);
        }

        private void OnButtonRight(InputAction.CallbackContext context)
        {
            if (_currentlySellectedButton is S_MM_Slider)
            {
                (_currentlySellectedButton as S_MM_Slider).RightClicked();
                return;
            }
            SelectClosestButton(Vector2.right);
        }

        private void OnButtonUp(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.up);
        }

        private void OnButtonDown(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.down);
        }

        /// <summary>
        /// Moves focus to the nearest available button lying roughly in the given direction from
        /// the current one, and keeps the current one if none qualifies.
        /// </summary>
        private void SelectClosestButton(Vector2 direction)
        {
            // No navigation while the confirm popup is shown or while this object is inactive.
            if (_displaySettingsChangedHolder.activeSelf)   
                return;

            if (!gameObject.activeSelf)
                return;

            // With nothing selected, left and up start on the post-processing toggle and right
            // starts on the damage-numbers toggle.
            if (_currentlySellectedButton == null)
            {
                if (direction == Vector2.left)
                {
                    _currentlySellectedButton = _postProcessingEnabled;
                }
                else if (direction == Vector2.right)
                {
                    _currentlySellectedButton = _damageNumbersEnabled;
                }
                else if (direction == Vector2.up)
                {
                    _currentlySellectedButton = _postProcessingEnabled;
                }
                _currentlySellectedButton.Select();
                return;
            }

            Vector3 currentPosition = _currentlySellectedButton.Transform.position;
            ISelectable closestButton = null;
            float closestDistance = float.PositiveInfinity;

            // Iterate through all buttons to find the closest one in the given direction
            foreach (S_MM_Button button in _availableButtons)
            {
                if (_currentlySellectedButton == button)
                {
                    continue; // Skip the currently selected button
                }

                Vector3 buttonPosition = button.Transform.position;
                Vector3 directionToButton = buttonPosition - currentPosition;
                // A dot product of at least 0.5 keeps only buttons within 60 degrees of the
                // pressed direction.
                float dot = Vector3.Dot(directionToButton.normalized, direction);
                if (dot >= 0.5f)
                {
                    // Dividing by the dot product makes off-axis buttons seem farther: one 100
                    // units straight ahead scores 100, while one 100 units away at 45 degrees (dot
                    // about 0.707) scores about 141, so the straight one wins.
                    float distance = directionToButton.magnitude / dot;
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestButton = button;
                    }
                }
            }

            // Select the closest button if one is found
            if (closestButton != null)
            {
                if (_currentlySellectedButton != null)
                {
                    _currentlySellectedButton.Deselect();
                }

                closestButton.Select();
                // The found button comes from _availableButtons, so this cast gives back that
                // S_MM_Button.
                _currentlySellectedButton = closestButton as S_MM_Button;
            }
        }

        /// <summary>
        /// While the confirm popup is shown, Confirm keeps the new display settings; otherwise it
        /// clicks the selected button through its onClick, the same path a mouse click takes.
        /// </summary>
        private void onConfirm(InputAction.CallbackContext context)
        {
            if (_displaySettingsChangedHolder.activeSelf)
            {
                ConfirmDisplaySettings();
                return;
            }
            _currentlySellectedButton.Button.onClick.Invoke();
        }

        /// <summary>
        /// Return backs out one layer at a time: first it reverts a pending display change, then it
        /// closes the display-mode popup, then the resolution popup, and only then does it leave
        /// the screen.
        /// </summary>
        private void onReturn(InputAction.CallbackContext context)
        {
            if (_displaySettingsChangedHolder.activeSelf)
            {
                RevertDisplaySettings();
                return;
            }
            if (_displayModeHolder.activeSelf)
            {
                CloseDisplayModePopup();
                return;
            }
            if(_resolutionsHolder.activeSelf)
            {
                CloseResolutionPopup();
                return;
            }
            LeaveState();
        }

        /// <summary>
        /// Input is subscribed before SwitchPanel(0), which rebuilds navigation and selects the
        /// first button of the first tab.
        /// </summary>
        public void EnterState()
        {
            _holder?.FadeIn();

            AddInput();
            SwitchPanel(0);
            _mainHolder.FadeInInstantly();
        }

        /// <summary>
        /// Unsubscribes input and fades out the holder if present; callers that leave by other
        /// paths should go through here so the handlers are removed.
        /// </summary>
        public void LeaveState()
        {
            RemoveInput();
            _holder?.FadeOut();

            if (S_FMOD_AudioSettings.instance != null)
                S_FMOD_AudioSettings.instance.PlayButtonNormal();
        }

        /// <summary>
        /// Used by on-screen back buttons; plays the button sound in addition to the one LeaveState
        /// plays.
        /// </summary>
        public void Back()
        {
            LeaveState();

            if (S_FMOD_AudioSettings.instance != null)
                S_FMOD_AudioSettings.instance.PlayButtonNormal();
        }

        /// <summary>
        /// Moves the highlight to newButton except when the keyboard is the current device.
        /// </summary>
        private void ForceSelectButton(S_MM_Button newButton)
        {
            if(S_InputManager.CurrentDevice == Device.Keyboard)
                return;

            if (_currentlySellectedButton != null)
            {
                _currentlySellectedButton.Deselect();
            }

            _currentlySellectedButton = newButton;
            _currentlySellectedButton.Select();
        }

        /// <summary>
        /// Stores the master flag and enables or disables the four sub-toggles. Ambient occlusion
        /// renders only when both the master and the AO flag are on.
        /// </summary>
        private void TogglePPEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(POST_PROCESSING_ENABLED, enabled ? 1 : 0);

            bool postProcessing_Bloom = PlayerPrefs.GetInt(POST_PROCESSING_BLOOM) == 1;
            bool postProcessing_AO = PlayerPrefs.GetInt(POST_PROCESSING_AO) == 1;
            bool postProcessing_Vignette = PlayerPrefs.GetInt(POST_PROCESSING_VIGNETTE) == 1;
            bool postProcessing_ColorGrading = PlayerPrefs.GetInt(POST_PROCESSING_COLOR_GRADING) == 1;

            _postProcessing_Bloom.SetEnabled(enabled);
            _postProcessing_AmbientOcclusion.SetEnabled(enabled);
            _postProcessing_Vignette.SetEnabled(enabled);
            _postProcessing_ColorGrading.SetEnabled(enabled);

            for (int i = 0; i < _ssao.Length; i++)
            {
                // For example, the master on with AO stored as 0 gives true & false, so the SSAO
                // features stay off.
                _ssao[i].SetActive(enabled & postProcessing_AO);
            }

            OnPPSettingsChanged.Invoke();

            // Rebuilds navigation because the sub-toggles changed IsActive, then puts focus back
            // on the master toggle.
            RefreshActiveButtons(selectedCategory);
            ForceSelectButton(_postProcessingEnabled);
        }

        /// <summary>
        /// Switches the SSAO features directly from this toggle.
        /// </summary>
        private void ToggleAOEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(POST_PROCESSING_AO, enabled ? 1 : 0);
            for (int i = 0; i < _ssao.Length; i++)
            {
                _ssao[i].SetActive(enabled);
            }
        }

        /// <summary>
        /// Only stores the flag and notifies listeners; bloom itself is applied by
        /// OnPPSettingsChanged subscribers.
        /// </summary>
        private void ToggleBloomEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(POST_PROCESSING_BLOOM, enabled ? 1 : 0);
            OnPPSettingsChanged.Invoke();
        }

        private void ToggleVignetteEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(POST_PROCESSING_VIGNETTE, enabled ? 1 : 0);
            OnPPSettingsChanged.Invoke();
        }

        private void ToggleColorGradingEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(POST_PROCESSING_COLOR_GRADING, enabled ? 1 : 0);
            OnPPSettingsChanged.Invoke();
        }

        /// <summary>
        /// Writes the flag, re-reads it into the static copy and notifies subscribers, which can
        /// then read PlayerHPBarEnabled.
        /// </summary>
        private void ToggleShowHealthBar(bool enabled)
        {
            PlayerPrefs.SetInt(PLAYER_HP_BAR, enabled ? 1 : 0);
            _PlayerHPBarEnabled = PlayerPrefs.GetInt(PLAYER_HP_BAR) == 1;
            OnPlayerHPBarToggled.Invoke();
        }
        
        private void ToggleControllerVibration(bool enabled)
        {
            PlayerPrefs.SetInt(CONTROLLER_VIBRATION, enabled ? 1 : 0);
            _ControllerVibrationEnabled = PlayerPrefs.GetInt(CONTROLLER_VIBRATION) == 1;
            OnControllerVibrationToggled.Invoke();
        }

        /// <summary>
        /// Gates the four category toggles on the master flag, rebuilds navigation so disabled
        /// toggles drop out, refocuses the master toggle, then notifies subscribers.
        /// </summary>
        private void ToggleDamageNumbersEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(DAMAGE_NUMBERS_ENABLED, enabled ? 1 : 0);
            _damageNumbers_DamageDealt.SetEnabled(enabled);
            _damageNumbers_DamageTaken.SetEnabled(enabled);
            _damageNumbers_Heals.SetEnabled(enabled);
            _damageNumbers_XP.SetEnabled(enabled);

            RefreshActiveButtons(selectedCategory);
            ForceSelectButton(_damageNumbersEnabled);
            OnDamageNumbersSettingsChanged.Invoke();
        } 

        /// <summary>
        /// The category toggles only store their flag; damage-number subscribers read the keys when
        /// notified.
        /// </summary>
        private void ToggleDamageNumbersDamageDealt(bool enabled)
        {
            PlayerPrefs.SetInt(DAMAGE_NUMBERS_DAMAGE_DEALT, enabled ? 1 : 0);
            OnDamageNumbersSettingsChanged.Invoke();
        }

        private void ToggleDamageNumbersDamageTaken(bool enabled)
        {
            PlayerPrefs.SetInt(DAMAGE_NUMBERS_DAMAGE_TAKEN, enabled ? 1 : 0);
            OnDamageNumbersSettingsChanged.Invoke();
        }

        private void ToggleDamageNumbersHeals(bool enabled)
        {
            PlayerPrefs.SetInt(DAMAGE_NUMBERS_HEALS, enabled ? 1 : 0);
            OnDamageNumbersSettingsChanged.Invoke();
        }

        private void ToggleDamageNumbersXP(bool enabled)
        {
            PlayerPrefs.SetInt(DAMAGE_NUMBERS_XP, enabled ? 1 : 0);
            OnDamageNumbersSettingsChanged.Invoke();
        }

        /// <summary>
        /// Stores the flag, enables or disables the cap buttons and applies the stored cap, or -1
        /// for no cap.
        /// </summary>
        private void ToggleFPSCapped(bool enabled)
        {
            PlayerPrefs.SetInt(FPS_CAPPED, enabled ? 1 : 0);
            
            foreach (S_MM_ToggleButton button in _fpsLimits)
            {
                button.SetEnabled(enabled);
            }
            // Run before refocusing, because the cap buttons enter or leave the navigation set
            // with their enabled state.
            RefreshActiveButtons(selectedCategory);
            if (!enabled)
                Application.targetFrameRate = -1;
            else
                Application.targetFrameRate = PlayerPrefs.GetInt(FPS_CAP);

            ForceSelectButton(_limitFPS);
        }

        /// <summary>
        /// Stores and applies newCap and unchecks the other six buttons; the button for newCap is
        /// the one that triggered the call.
        /// </summary>
        private void SetFPSCap(int newCap)
        {
            PlayerPrefs.SetInt(FPS_CAP, newCap);

            if (newCap != 30)
                _fpsLimits[0].SetChecked(false);

            if (newCap != 40)
                _fpsLimits[1].SetChecked(false);

            if (newCap != 50)
                _fpsLimits[2].SetChecked(false);

            if (newCap != 60)
                _fpsLimits[3].SetChecked(false);

            if (newCap != 100)
                _fpsLimits[4].SetChecked(false);

            if (newCap != 120)
                _fpsLimits[5].SetChecked(false);

            if (newCap != 144)
                _fpsLimits[6].SetChecked(false);

            Application.targetFrameRate = newCap;
        }

        /// <summary>
        /// Stores and applies the same 0 or 1 value, so the saved setting and the engine stay in
        /// step.
        /// </summary>
        private void ToggleVSyncEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(VSYNC, enabled ? 1 : 0);
            QualitySettings.vSyncCount =  enabled ? 1 : 0;
        }

        /// <summary>
        /// Opens the display-mode popup with navigation limited to its buttons, and focuses the
        /// button whose localized term matches the current label.
        /// </summary>
        private void OpenDisplayModePopup()
        {
            foreach (S_MM_Button button in _displayModeButtons)
            {
                button.Deselect();
            }
            _displayModeHolder.SetActive(true);
            RefreshActiveButtons(selectedCategory);
            // Matches by localization term rather than displayed text, so the lookup works in any
            // language.
            S_MM_Button button1 = _availableButtons.Find(b => b.GetComponentInChildren<Localize>().Term == _displayModeLabel.Term);
            ForceSelectButton(button1);
        }

        public void CloseDisplayModePopup()
        {
            _displayModeHolder.SetActive(false);
            RefreshActiveButtons(selectedCategory);
            ForceSelectButton(_displayModeButton);
        }

        /// <summary>
        /// Applies the chosen mode, updates the label and records undo data. A switch to
        /// FullScreenWindow deletes the stored key and asks for no confirmation; any other mode
        /// starts the countdown.
        /// </summary>
        private void SetDisplayMode(FullScreenMode newMode)
        {
            CloseDisplayModePopup();
            switch (newMode)
            {
                case FullScreenMode.ExclusiveFullScreen:
                    _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_FullScreen");
                    break;
                case FullScreenMode.FullScreenWindow:
                    _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_FullScreenWindow");
                    break;
                case FullScreenMode.MaximizedWindow:
                    _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_MaximizedWindow");
                    break;
                case FullScreenMode.Windowed:
                    _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_Windowed");
                    break;
            }

            // Like SetResolution, this records the mode in use before the switch, so a revert
            // returns to it.
            _lastChangedValue = MODE + Screen.fullScreenMode.ToString();
            S_GameFlow.ApplyScreenMode(newMode);
            // Saves the previous stored mode as text, or an empty string if there was none, so a
            // revert can put it back.
            if (PlayerPrefs.HasKey(DISPLAY_MODE))
                _lastPrefsValue = PlayerPrefs.GetInt(DISPLAY_MODE).ToString();
            else
                _lastPrefsValue = string.Empty;

            // For FullScreenWindow the key is deleted rather than written, and Init treats an
            // absent key as FullScreenWindow.
            if (newMode == FullScreenMode.FullScreenWindow)
            {
                PlayerPrefs.DeleteKey(DISPLAY_MODE);
            }
            else
            {
                PlayerPrefs.SetInt(DISPLAY_MODE, (int)newMode);
                StartDisplaySettingsChangedTick();
            }
        }

        /// <summary>
        /// Opens the resolution popup and focuses the option whose text equals the resolution
        /// label.
        /// </summary>
        private void OpenResolutionPopup()
        {
            _resolutionsHolder.SetActive(true);
            RefreshActiveButtons(selectedCategory);
            S_MM_Button button1 = _availableButtons.Find(b => b.GetComponentInChildren<TextMeshProUGUI>().text == _resolutionLabel.text);
            ForceSelectButton(button1);
        }

        public void CloseResolutionPopup()
        {
            _resolutionsHolder.SetActive(false);
            RefreshActiveButtons(selectedCategory);
            ForceSelectButton(_resolutionButton);
        }

        /// <summary>
        /// Applies the chosen "WxH" resolution, stores it and starts the countdown, after saving
        /// the current resolution and the previous stored string for a revert.
        /// </summary>
        private void SetResolution(string newResolution)
        {
            // Captured before the new resolution is applied, so it holds the size in use
            // beforehand.
            _lastChangedValue = RES + Screen.currentResolution.width.ToString() + "x" + Screen.currentResolution.height.ToString();
            S_GameFlow.ApplyScreenResolution(newResolution);
            _resolutionLabel.text = newResolution;
            CloseResolutionPopup();
            // Read before the SetString below, so it is the previous stored value, or empty if the
            // key was absent.
            if (PlayerPrefs.HasKey(SCREEN_RESOLUTION))
                _lastPrefsValue = PlayerPrefs.GetString(SCREEN_RESOLUTION);
            else
                _lastPrefsValue = string.Empty;
            PlayerPrefs.SetString(SCREEN_RESOLUTION, newResolution);
            StartDisplaySettingsChangedTick();
        }

        /// <summary>
        /// Stops the countdown and hides the popup, which keeps the new display setting in place.
        /// </summary>
        private void ConfirmDisplaySettings()
        {
            if(_revertC != null)    
                StopCoroutine(_revertC);

            _displaySettingsChangedHolder.SetActive(false);
        }

        /// <summary>
        /// Undoes the last resolution or mode change from the undo data, then clears that data so a
        /// second revert does nothing.
        /// </summary>
        private void RevertDisplaySettings()
        {
            if(_revertC != null)    
                StopCoroutine(_revertC);
            
            if (_lastChangedValue == string.Empty) 
                return;

            // The prefix test decides the kind: "res_1280x720" applies "1280x720", and
            // "mode_Windowed" is parsed below.
            if (_lastChangedValue.Contains(RES))
            {
                string strRes = _lastChangedValue.Substring(RES.Length);
                S_GameFlow.ApplyScreenResolution(strRes);
                // The stored entry is restored only when a previous value was saved; otherwise it
                // is left as it is.
                if (_lastPrefsValue != string.Empty)
                {
                    PlayerPrefs.SetString(SCREEN_RESOLUTION, _lastPrefsValue);
                }
                _resolutionLabel.text = strRes;
            }
            else if (_lastChangedValue.Contains(MODE))
            {
                string strMode = _lastChangedValue.Substring(MODE.Length);
                // The text came from FullScreenMode.ToString in SetDisplayMode, so Enum.Parse
                // turns it back into the same value.
                FullScreenMode fullScreenMode = (FullScreenMode)Enum.Parse(typeof(FullScreenMode), strMode);
                S_GameFlow.ApplyScreenMode(fullScreenMode);
                if (_lastPrefsValue != string.Empty)
                {
                    PlayerPrefs.SetInt(DISPLAY_MODE, int.Parse(_lastPrefsValue));
                }
                switch (fullScreenMode)
                {
                    case FullScreenMode.ExclusiveFullScreen:
                        _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_FullScreen");
                        break;
                    case FullScreenMode.FullScreenWindow:
                        _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_FullScreenWindow");
                        break;
                    case FullScreenMode.MaximizedWindow:
                        _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_MaximizedWindow");
                        break;
                    case FullScreenMode.Windowed:
                        _displayModeLabel.SetTerm("MainMenu/Graphics_ScreenMode_Windowed");
                        break;
                }
            }
            // Cleared so the early return above stops a repeated revert.
            _lastChangedValue = string.Empty;
            _displaySettingsChangedHolder.SetActive(false);
        }

        /// <summary>
        /// Shows the confirm popup and starts a ten-step countdown; RevertDisplaySettings runs when
        /// it ends.
        /// </summary>
        private void StartDisplaySettingsChangedTick()
        {
            _displaySettingsChangedHolder.SetActive(true);
            _displaySettingsTick = 10;
            _revertC = StartCoroutine(DisplaySettingsChangedTickIE());
        }

        /// <summary>
        /// Each pass shows the remaining seconds, counts down by one, waits one real-time second
        /// and then either reverts or starts the next pass.
        /// </summary>
        private IEnumerator DisplaySettingsChangedTickIE()
        {
            _displaySettingsChangedTimerLabel.text = string.Format(LocalizationManager.GetTranslation("MainMenu/Graphics_TimeRemainingToConfirm", 
                true, 0, true, false, null, null, true), _displaySettingsTick);
            // Trace: the label shows 10, the count becomes 9, and so on; after 1 is shown the
            // count hits 0, and one second later the change is reverted, about ten seconds in all.
            _displaySettingsTick--;
            // Real-time waiting keeps the countdown running even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(1);
            if (_displaySettingsTick == 0)
            {
                // Cleared before reverting, because this pass is finishing and there is nothing
                // left to stop.
                _revertC = null;
                RevertDisplaySettings();
            }
            else
            {
                _revertC = StartCoroutine(DisplaySettingsChangedTickIE());
            }
        }

        /// <summary>
        /// Stores the master sound flag, gates the channel toggles and master slider on it, and
        /// enables each channel slider only when both the master and that channel are on.
        /// </summary>
        private void ToggleSoundEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(SOUND_ENABLED, enabled ? 1 : 0);
            _sound_Music.SetEnabled(enabled);
            _sound_Ambience.SetEnabled(enabled);
            _sound_Effects.SetEnabled(enabled);
            _masterSlider.SetEnabled(enabled);

            bool soundMusicEnabled = PlayerPrefs.GetInt(SOUND_MUSIC) == 1;
            bool soundAmbienceEnabled = PlayerPrefs.GetInt(SOUND_AMBIENCE) == 1;
            bool soundEffectsEnabled = PlayerPrefs.GetInt(SOUND_EFFECTS) == 1;
            // For example, sound on with music stored as 0 gives true & false, so the music slider
            // stays disabled.
            _musicSlider.SetEnabled(enabled & soundMusicEnabled);
            _ambienceSlider.SetEnabled(enabled & soundAmbienceEnabled);
            _sfxSlider.SetEnabled(enabled & soundEffectsEnabled);

            OnSoundToggled?.Invoke(enabled ? 1 : 0);
            // Rebuilds navigation for the changed IsActive states, then refocuses the master sound
            // toggle.
            RefreshActiveButtons(selectedCategory);
            ForceSelectButton(_soundEnabled);
        }

        /// <summary>
        /// Stores the channel flag, enables or disables its slider, and broadcasts 1 or 0.
        /// </summary>
        private void ToggleSoundMusicEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(SOUND_MUSIC, enabled ? 1 : 0);

            _musicSlider.SetEnabled(enabled);
            OnMusicToggled?.Invoke(enabled ? 1 : 0);
        }

        private void ToggleSoundAmbienceEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(SOUND_AMBIENCE, enabled ? 1 : 0);

            _ambienceSlider.SetEnabled(enabled);
            OnAmbienceToggled?.Invoke(enabled ? 1 : 0);
        }

        private void ToggleSoundEffectsEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(SOUND_EFFECTS, enabled ? 1 : 0);

            _sfxSlider.SetEnabled(enabled);
            OnEffectsToggled?.Invoke(enabled ? 1 : 0);
        }

        /// <summary>
        /// Converts slider steps to a volume: 7 becomes 0.7f, which is stored and then broadcast.
        /// </summary>
        private void SetMasterVolumeValue(int value)
        {
            float newValue = value / 10f;
            PlayerPrefs.SetFloat(SOUND_VOLUME_MASTER, newValue);
            OnMasterVolumeChanged?.Invoke(newValue);
        }

        private void SetMusicVolumeValue(int value)
        {
            float newValue = value / 10f;
            PlayerPrefs.SetFloat(SOUND_VOLUME_MUSIC, newValue);
            OnMusicVolumeChanged?.Invoke(newValue);
        }

        private void SetAmbienceVolumeValue(int value)
        {
            float newValue = value / 10f;
            PlayerPrefs.SetFloat(SOUND_VOLUME_AMBIENCE, newValue);
            OnAmbienceVolumeChanged?.Invoke(newValue);
        }

        private void SetSFXVolumeValue(int value)
        {
            float newValue = value / 10f;
            PlayerPrefs.SetFloat(SOUND_VOLUME_SFX, newValue);
            OnSFXVolumeChanged?.Invoke(newValue);
        }

        
        #region IMMState

        /// <summary>
        /// Event the screen exposes for its owner through IMMState.
        /// </summary>
        public UnityEvent OnStateFinished()
        {
            return OnFinished;
        }

        #endregion


        #region Static

        /// <summary>
        /// Static readers of the cached flags, kept current by Init, the console commands and the
        /// toggle handlers.
        /// </summary>
        public static bool EnemyNameTagsEnabled => _NameTagsEnabled;

        public static bool EnemyHPBarsEnabled => _HPBarsEnabled;

        public static bool EnemySelectionCirclesEnabled => _SelectionCirclesEnabled;
        
        public static bool PlayerHPBarEnabled => _PlayerHPBarEnabled;
        
        public static bool ControllerVibrationEnabled => _ControllerVibrationEnabled;

        /// <summary>
        /// Each event is created on first access, so subscribers never get null and no instance has
        /// to exist beforehand.
        /// </summary>
        public static UnityEvent OnHPBarsToggled
        {
            get
            {
                if (_onHPBarsToggled == null) _onHPBarsToggled = new UnityEvent();
                return _onHPBarsToggled;
            }
        }

        public static UnityEvent OnNameTagsToggled
        {
            get
            {
                if (_onNameTagsToggled == null) _onNameTagsToggled = new UnityEvent();
                return _onNameTagsToggled;
            }
        }

        public static UnityEvent OnSelectionCirclesToggled
        {
            get
            {
                if (_onSelectionCirclesToggled == null) _onSelectionCirclesToggled = new UnityEvent();
                return _onSelectionCirclesToggled;
            }
        }
        
        public static UnityEvent OnPlayerHPBarToggled
        {
            get
            {
                if (_onPlayerHPBarToggled == null)
                    _onPlayerHPBarToggled = new UnityEvent();
                return _onPlayerHPBarToggled;
            }
        }
        
        public static UnityEvent OnControllerVibrationToggled
        {
            get
            {
                if (_onControllerVibrationToggled == null)
                    _onControllerVibrationToggled = new UnityEvent();
                return _onControllerVibrationToggled;
            }
        }
        
        public static UnityEvent OnPPSettingsChanged
        {
            get
            {
                if (_onSettingsPostProcessingChanged == null)
                    _onSettingsPostProcessingChanged = new UnityEvent();
                return _onSettingsPostProcessingChanged;
            }
        }

        public static UnityEvent OnDamageNumbersSettingsChanged
        {
            get
            {
                if (_onDamangeNumbersSettingsChanged == null)
                    _onDamangeNumbersSettingsChanged = new UnityEvent();
                return _onDamangeNumbersSettingsChanged;
            }
        }
        #endregion
    }
}
