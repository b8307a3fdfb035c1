/*
 * Runs the main menu as a set of screens keyed by State. Awake makes sure the game-flow object
 * exists. Start shows the build version and a Steam warning, then one second later switches input
 * to the main-menu context, maps each State to its screen, calls each screen's Init and wires the
 * events. Main-menu buttons only record _nextDesiredState, and GoToDesiredState enters that screen
 * later. A static flag lets the intro play only on the first load of this scene while the
 * application runs; later loads open the main menu, or character selection when
 * ReturnToCharacterScreen is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using CyroRia.Audio;
using CyroRia.PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace CyroRia.MainMenu
{
    public class S_MM_Manager : MonoBehaviour
    {
        public const string BUILD_INFO_LOCATION = "Assets/StreamingAssets/BuildInfo.txt";
        /// <summary>
        /// PlayerPrefs key that ControllerSupportConfirmed sets to 1.
        /// </summary>
        private const string CONTROLLER_SUPPORT = "ControllerSupport";

        public enum State
        {
            Intro,
            PressAnyKeyToStart,
            MainMenu,
            CharacterSelection,
            Settings,
            Credits,
            GameStarting,
            Prophecies,
            ProfileSelection,
            ControllerSupport,
            EULA,
            Compendium,
            History
        }

        [SerializeField] private S_MM_IntroScreen _introScreen;
        [SerializeField] private S_MM_PressAnyKeyToStart _anyKeyScreen;
        [SerializeField] private S_MM_ControllerSupport _controllerSupportScreen;
        [SerializeField] private S_MM_EULAScreen _eulaScreen;
        [SerializeField] private S_MM_ProfileSelection _profileSelectionScreen;
        [SerializeField] private S_MM_MainMenu _mainMenuScreen;
        [SerializeField] private S_MM_CharacterSelection _characterSelectionScreen;
        [SerializeField] private S_MM_PropheciesScreen _propheciesScreen;
        [SerializeField] private S_MM_CompendiumScreen _compendiumScreen;
        [SerializeField] private S_MM_Settings _settingsScreen;
        [SerializeField] private S_MM_Credits _creditsScreen;
        [SerializeField] private S_MM_GameStarting _gameStartingScreen;
        [SerializeField] private S_MM_RunHistory _runHistoryScreen;

        [SerializeField] private TextMeshProUGUI _versionNumberText;
        [SerializeField] private TextMeshProUGUI _steamStatusWarningText;


        /// <summary>
        /// Static, so it keeps its value when the scene is reloaded, which stops the intro from
        /// playing again.
        /// </summary>
        private static bool _alreadyShownIntroScreen;
        public static bool ReturnToCharacterScreen;
        private Dictionary<State, IMMState> _stateDisplays;

        /// <summary>
        /// Target screen for GoToDesiredState; it starts as MainMenu and the main-menu and profile
        /// buttons overwrite it.
        /// </summary>
        private State _nextDesiredState = State.MainMenu;

        private void Awake() 
        {
            S_GameFlow.GetOrCreate();
        }

        private void Start()
        {
            StartCoroutine(LateStartIE());
            PopulateVersionNumber();

            // Clears earlier runtime listeners first so only this callback fills the history
            // entries; UnityEvent.RemoveAllListeners leaves inspector-assigned listeners in place.
            _mainMenuScreen.OnManagersInitialized.RemoveAllListeners();
            _mainMenuScreen.OnManagersInitialized.AddListener(() =>
            {
                _runHistoryScreen.InitHistoryEntries();
            });
           
            // An empty string blanks the warning when Steam started.
            string str = S_GameFlow.SteamInitialized ? "" : "Steam API not initialized!";
            SetSteamStatusText(str);
        }

        private IEnumerator LateStartIE()
        {
            // Input and screen setup run one second after Start, so _stateDisplays stays null
            // until then and any call that reads it before that throws.
            yield return new WaitForSeconds(1f);
            InitInput();
            Init();
        }

        private void InitInput()
        {
            S_InputManager.SwitchContext(InputContext.MainMenu);
        }

        private void Init()
        {
            _stateDisplays = new Dictionary<State, IMMState>
            {
                {State.Intro, _introScreen},
                {State.PressAnyKeyToStart, _anyKeyScreen},
                {State.ControllerSupport, _controllerSupportScreen},
                {State.EULA, _eulaScreen},
                {State.MainMenu, _mainMenuScreen},
                {State.ProfileSelection, _profileSelectionScreen},
                {State.CharacterSelection, _characterSelectionScreen},
                {State.Prophecies, _propheciesScreen},
                {State.Compendium, _compendiumScreen},
                {State.Settings, _settingsScreen},
                {State.Credits, _creditsScreen},
                {State.GameStarting, _gameStartingScreen},
                {State.History, _runHistoryScreen}
            };

            // Every screen is initialised before any listener is added or any state is entered.
            foreach(IMMState screen in _stateDisplays.Values)
            {
                screen.Init();
            }
            
            // When the intro finishes, the press-any-key screen is entered directly.
            _introScreen.OnFinished.AddListener(_anyKeyScreen.EnterState);

            // These handlers only store the target and enter nothing themselves; for example, New
            // Run sets CharacterSelection, and the next GoToDesiredState enters the
            // character-selection screen.
            _mainMenuScreen.OnNewRunPressed.AddListener(() => { _nextDesiredState = State.CharacterSelection; });
            _mainMenuScreen.OnContinueRunPressed.AddListener(() => { _nextDesiredState = State.GameStarting; });
            _mainMenuScreen.OnSettingsPressed.AddListener(() => { _nextDesiredState = State.Settings; });
            _mainMenuScreen.OnCreditsPressed.AddListener(() => { _nextDesiredState = State.Credits; });
            _mainMenuScreen.OnPropheciesPressed.AddListener(() => { _nextDesiredState = State.Prophecies; });
            _mainMenuScreen.OnCompendiumPressed.AddListener(() => { _nextDesiredState = State.Compendium; });
            _mainMenuScreen.OnSwitchProfilePressed.AddListener(() => { _nextDesiredState = State.ProfileSelection; });
            _mainMenuScreen.OnRunHistoryPressed.AddListener(() => {_nextDesiredState = State.History; });
            

            _profileSelectionScreen.OnConfirmPressed.AddListener(() => { _nextDesiredState = State.MainMenu; });

            // Only the first Init while the application runs plays the intro; every later one
            // skips both the intro and the press-any-key screen.
            if (_alreadyShownIntroScreen == false)
            {
                _alreadyShownIntroScreen = true;
                _stateDisplays[State.Intro].EnterState();
            }
            else
            {
                (_stateDisplays[State.Intro] as S_MM_IntroScreen).HideWithoutEvents();
                // The intro is hidden through HideWithoutEvents, so the press-any-key screen wired
                // at OnFinished is not entered.
                ShowMenuAfterFirstRun();
            }
        }

        public void AnyButtonClicked()
        {
            // Only the presence of the key counts; its stored value is never read.
            if (PlayerPrefs.HasKey("EulaAccepted"))
                EULAConfirmed();
            else
                _eulaScreen.EnterState();
        }

        /// <summary>
        /// Unlike AnyButtonClicked, this always opens the EULA screen, even if it was accepted
        /// earlier.
        /// </summary>
        public void ControllerSupportConfirmed()
        {
            PlayerPrefs.SetInt(CONTROLLER_SUPPORT, 1);
            _eulaScreen.EnterState();
        }

        /// <summary>
        /// With no current profile the player must pick one first; otherwise the main menu opens.
        /// </summary>
        public void EULAConfirmed()
        {
            if (S_AccountManager.GetCurrentProfile() == null)
                _profileSelectionScreen.EnterState();
            else
                _mainMenuScreen.EnterState();
        }

        private void ShowMenuAfterFirstRun()
        {
            // The main menu is not entered on this path, so its managers are initialised here
            // before character selection opens.
            if (ReturnToCharacterScreen)
            {
                (_stateDisplays[State.MainMenu] as S_MM_MainMenu).InitializeManagers();
                _stateDisplays[State.CharacterSelection].EnterState();
            }
            else
                _stateDisplays[State.MainMenu].EnterState();
        }

        /// <summary>
        /// All 13 State values have an entry, so the lookup itself cannot miss once Init has run.
        /// </summary>
        public void GoToDesiredState()
        {
            _stateDisplays[_nextDesiredState].EnterState();
        }

        public void GoToMainMenu()
        {
            // Resetting the target stops a later GoToDesiredState from reopening the last chosen
            // screen.
            _nextDesiredState = State.MainMenu;
            _mainMenuScreen.EnterState();
        }

        public void StartLoadingGameScene()
        {
            _gameStartingScreen.EnterState();
        }

        public void StartGame()
        {
            // Loads build index 1 in the default single mode, which replaces this scene when
            // loading finishes.
            SceneManager.LoadSceneAsync(1);
        }

        private void PopulateVersionNumber()
        {
            // Builds the path from Application.streamingAssetsPath at runtime and shows only the
            // file's first line.
            if (File.Exists(Application.streamingAssetsPath + "/BuildInfo.txt"))
            {
                using StreamReader reader = new StreamReader(Application.streamingAssetsPath + "/BuildInfo.txt");
                // For an empty file ReadLine returns null.
                string data = reader.ReadLine();
                _versionNumberText.text = data;
            }
            else
            {
                _versionNumberText.text = "No version provided.";
            }
        }

        private void SetSteamStatusText(string status)
        {
            _steamStatusWarningText.text = status;
        }
    }
}
