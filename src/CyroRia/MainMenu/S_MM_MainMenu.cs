/*
 * Drives the main menu screen as one state of the menu state machine. Init wires button clicks,
 * device-change updates and hotkeys once. EnterState creates the shared generator managers the
 * first time, shows the panel, binds the menu input actions and works out which buttons are
 * visible. Keyboard and gamepad navigation picks the nearest visible button in the pressed
 * direction, and Confirm goes through the selected button's onClick, so it reaches the same
 * handlers as a mouse click. The abandon-run and invalid-save prompts temporarily replace the
 * Confirm handler, and the profile-switch flag chains an abandon confirmation into a profile
 * switch.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CyroRia.Audio;
using CyroRia.Console;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using CyroRia.ProphecyCards;
using CyroRia.Skills;
using CyroRia.World;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static CyroRia.MainMenu.S_MM_Manager;

namespace CyroRia.MainMenu
{
    public class S_MM_MainMenu : MonoBehaviour, IMMState
    {
        /// <summary>
        /// Outer panel that fades in on EnterState and out in Hide; _buttonsHolder is faded
        /// separately so the prompts can replace the button group while the panel stays visible.
        /// </summary>
        [SerializeField] private S_UI_FadeInOut _holder;
        [SerializeField] private S_UI_FadeInOut _buttonsHolder;

        [SerializeField] private S_MM_Button _continueGame;
        [SerializeField] private S_MM_Button _abandonRun;
        [SerializeField] private S_MM_Button _newRun;
        [SerializeField] private S_MM_Button _prophecies;
        [SerializeField] private S_MM_Button _compendium;
        [SerializeField] private S_MM_Button _settings;
        [SerializeField] private S_MM_Button _credits;
        [SerializeField] private S_MM_Button _quit;
        [SerializeField] private S_MM_Button _discord;
        [SerializeField] private S_MM_Button _website;
        [SerializeField] private S_MM_Button _changelog;
        [SerializeField] private S_MM_Button _roadmap;
        [SerializeField] private S_MM_Button _runHistory;
        [SerializeField] private Button _switchProfile;
        [SerializeField] private TextMeshProUGUI _profileName;

        [SerializeField] private TextMeshProUGUI cancelKey;
        [SerializeField] private TextMeshProUGUI confirmKey;

        [SerializeField] private S_UI_Hotkey switchHotkey;
        [SerializeField] private GameObject cancelKeyGO;
        [SerializeField] private GameObject confirmKeyGO;

        [SerializeField] private S_UI_FadeInOut _abandonRunHolder;
        [SerializeField] private S_UI_FadeInOut _invalidRunPrompt;
        [SerializeField] private S_MM_Button _invalidRunConfirm;

        [SerializeField] private GameObject _propheciesManagerPrefab;
        [SerializeField] private GameObject _skillsGeneratorPrefab;
        [SerializeField] private GameObject _itemGeneratorPrefab;

        /// <summary>
        /// Shown when the version stored under LAST_VERSION_SEEN in PlayerPrefs differs from the
        /// first line of the build info file.
        /// </summary>
        [SerializeField] private GameObject _newVersionIndicator;
        private const string LAST_VERSION_SEEN = "LastVersionSeen";

        /// <summary>
        /// All navigable buttons in a fixed order; _availableButtons is rebuilt from it in that
        /// order, keeping only the active ones, by RefreshActiveButtons.
        /// </summary>
        private List<S_MM_Button> _buttons;
        private List<S_MM_Button> _availableButtons;
        /// <summary>
        /// Target of Confirm and the starting point for directional navigation; it can stay null
        /// until a button is marked as initially hovered or a direction is pressed.
        /// </summary>
        private S_MM_Button _currentlySellectedButton;

        public UnityEvent OnFinished;
        public UnityEvent OnNewRunPressed;
        public UnityEvent OnContinueRunPressed;
        public UnityEvent OnAbandonRunPressed;
        public UnityEvent OnPropheciesPressed;
        public UnityEvent OnCompendiumPressed;
        public UnityEvent OnSettingsPressed;
        public UnityEvent OnCreditsPressed;
        public UnityEvent OnSwitchProfilePressed;
        public UnityEvent OnRunHistoryPressed;

        /// <summary>
        /// Raised once, after the prophecies, item and skill managers have been created and
        /// initialized.
        /// </summary>
        [HideInInspector] public UnityEvent OnManagersInitialized;

        /// <summary>
        /// Set by EnterState and cleared by Hide; most button handlers return early while it is
        /// false.
        /// </summary>
        private bool _awaitsInput;
        private bool _initialized;
        private bool _managersInitialized;
        /// <summary>
        /// Set when a profile switch opened the abandon prompt, so that confirming the abandon goes
        /// on into the profile switch. While it is set, further switch-profile presses are ignored.
        /// </summary>
        private bool _abandoningActivatedThroughSwitchingProfiles;
        private bool _invalidRunPromptOpen;
        /// <summary>
        /// Cached first line of the build info file; read lazily by UpdateChangelogIndicator and
        /// written to PlayerPrefs when the changelog is opened.
        /// </summary>
        private string _activeVersionNumber;

        /// <summary>
        /// Identifies this object as the MainMenu state for the state manager.
        /// </summary>
        public State ScreenState() { return State.MainMenu; }

        /// <summary>
        /// Must run before EnterState, because it creates the button lists that
        /// RefreshActiveButtons, UpdateUI and navigation use.
        /// </summary>
        public void Init()
        {
            _buttons = new List<S_MM_Button>();
            _availableButtons = new List<S_MM_Button>();

            _continueGame.Button.onClick.AddListener(() => { ButtonPressed_ContinueGame(); });
            _abandonRun.Button.onClick.AddListener(() => { ButtonPressed_AbandonRun(); });
            _newRun.Button.onClick.AddListener(() => { ButtonPressed_NewRun(); });
            _prophecies.Button.onClick.AddListener(() => { ButtonPressed_Prophecies(); });
            _compendium.Button.onClick.AddListener(() => { ButtonPressed_Compendium(); });
            _runHistory.Button.onClick.AddListener(() => { ButtonPressed_History(); });
            _settings.Button.onClick.AddListener(() => { ButtonPressed_Settings(); });
            _credits.Button.onClick.AddListener(() => { ButtonPressed_Credits(); });
            _quit.Button.onClick.AddListener(() => { ButtonPressed_Quit(); });
            // The profile and invalid-run buttons share handlers with input actions, so they pass
            // an empty callback context that the handlers never read.
            _switchProfile.onClick.AddListener(() => { buttonPressed_SwitchProfile(new InputAction.CallbackContext()); });
            _invalidRunConfirm.Button.onClick.AddListener(() => { InvalidRunConfirm(new InputAction.CallbackContext()); });
            // The link buttons only open a web page in the Steam overlay and do not hide the menu.
            _discord.Button.onClick.AddListener(() => { SteamFriends.ActivateGameOverlayToWebPage("https://discord.gg/example"); });
            _website.Button.onClick.AddListener(() => { SteamFriends.ActivateGameOverlayToWebPage("https://studio.example/heretical/"); });
            _changelog.Button.onClick.AddListener(() =>
            {
                // Marks the current build as seen before the indicator is refreshed, so the
                // new-version marker disappears straight after the changelog is opened.
                if (!string.IsNullOrEmpty(_activeVersionNumber))
                {
                    PlayerPrefs.SetString(LAST_VERSION_SEEN, _activeVersionNumber);
                }
                SteamFriends.ActivateGameOverlayToWebPage("https://studio.example/heretical/latest-changelog/");
                UpdateChangelogIndicator();
            });
            _roadmap.Button.onClick.AddListener(() => { SteamFriends.ActivateGameOverlayToWebPage("https://studio.example/heretical-roadmap/"); });


            // Removed again in OnDestroy, so a destroyed menu no longer receives device changes.
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            switchHotkey.ShowHotkey(S_InputManager.MainMenuContext.Toggle, false);

            _buttons.Add(_continueGame);
            _buttons.Add(_abandonRun);
            _buttons.Add(_newRun);
            _buttons.Add(_prophecies);
            _buttons.Add(_compendium);
            _buttons.Add(_runHistory);
            _buttons.Add(_settings);
            _buttons.Add(_credits);
            _buttons.Add(_quit);
            _buttons.Add(_discord);
            _buttons.Add(_website);
            _buttons.Add(_changelog);
            _buttons.Add(_roadmap);


            // Every button, including the link buttons, shows the Confirm hotkey glyph.
            for (int i = 0; i < _buttons.Count; i++)
            {
                _buttons[i].InitHotkey(S_InputManager.MainMenuContext.Confirm);
            }

            UpdateChangelogIndicator();
        }

        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        /// <summary>
        /// Works out whether the player has seen the current build's changelog. On the first call
        /// with no stored value, the current version is recorded as seen and no marker is shown.
        /// Later the marker shows only when the stored and current strings differ.
        /// </summary>
        private void UpdateChangelogIndicator()
        {
            _newVersionIndicator.SetActive(false);

            // The file is read at most once per instance; after a successful read the cached value
            // skips the disk access.
            if (string.IsNullOrEmpty(_activeVersionNumber))
            {
                if (File.Exists(Application.streamingAssetsPath + "/BuildInfo.txt"))
                {
                    using (StreamReader tr = new StreamReader(Application.streamingAssetsPath + "/BuildInfo.txt"))
                    {
                        _activeVersionNumber = tr.ReadLine();
                    }
                }
            }

            if (!PlayerPrefs.HasKey(LAST_VERSION_SEEN))
            {
                PlayerPrefs.SetString(LAST_VERSION_SEEN, _activeVersionNumber);
                return;
            }

            if (PlayerPrefs.GetString(LAST_VERSION_SEEN) != _activeVersionNumber)
            {
                _newVersionIndicator.SetActive(true);
                return;
            }

            _newVersionIndicator.SetActive(false);
        }

        public void InitializeManagers()
        {
            if (!_managersInitialized)
            {
                // Only the prophecies manager is created without this menu as its parent; the item
                // and skill generators are parented to this transform.
                GameObject propheciesManager = Instantiate(_propheciesManagerPrefab);
                propheciesManager.GetComponent<S_PropheciesManager>().Init();

                GameObject itemGeneratorManager = Instantiate(_itemGeneratorPrefab, transform);
                itemGeneratorManager.GetComponent<S_ItemGenerator>().Init(null);

                GameObject skillGeneratorManager = Instantiate(_skillsGeneratorPrefab, transform);
                skillGeneratorManager.GetComponent<S_SkillsGenerator>().Init(null);

                // Listeners are invoked before the flag is set, so anything they do already sees
                // the managers initialized.
                OnManagersInitialized.Invoke();
                _managersInitialized = true;
            }
        }

        /// <summary>
        /// Managers are created before the panel is shown and before the buttons are refreshed.
        /// Input is bound before _awaitsInput is set, and the save check is deferred to
        /// LateEnterIE.
        /// </summary>
        public void EnterState()
        {
            InitializeManagers();

            _holder.FadeIn();

            // The current profile's name is shown next to the switch-profile button.
            _profileName.text = S_AccountManager.GetCurrentProfile().Name;

            AddInput();
            RefreshActiveButtons();
            _awaitsInput = true;

            S_Console.SetContextMainMenu();

            StartCoroutine(LateEnterIE());
        }

        /// <summary>
        /// When a save exists but fails validation, the invalid-run prompt opens after one second
        /// and the button group stays hidden until OnInvalidRunConfirm fades it in. Otherwise the
        /// buttons fade in one frame later.
        /// </summary>
        private IEnumerator LateEnterIE()
        {
            if (S_WorldManager.HasSave() && !S_WorldManager.IsSaveValid())
            {
                yield return new WaitForSeconds(1);

                OnInvalidRun();
            }
            else
            {
                yield return null;
                _buttonsHolder.FadeIn();
            }
        }

        /// <summary>
        /// With a save, continue and abandon are shown and new run is hidden; without one it is the
        /// other way round. Prophecies, compendium and run history appear only once the account or
        /// run data unlocks them.
        /// </summary>
        private void RefreshActiveButtons()
        {
            if (S_WorldManager.HasSave())
            {
                _continueGame.SetActive(true);
                _abandonRun.SetActive(true);
                _newRun.SetActive(false);
            }
            else
            {
                _continueGame.SetActive(false);
                _abandonRun.SetActive(false);
                _newRun.SetActive(true);
            }

            if (S_AccountManager.GetPropheciesDiscovered())
            {
                _prophecies.SetActive(true);
            }
            else
            {
                _prophecies.SetActive(false);
            }

            if (S_AccountManager.GetCompendiumDiscovered())
            {
                _compendium.SetActive(true);
            }
            else
            {
                _compendium.SetActive(false);
            }


            _runHistory.SetActive(S_GameFlow.RunDataManager.RunHistoryExists);

            _availableButtons.Clear();

            for (int i = 0; i < _buttons.Count; i++)
            {
                if (_buttons[i].IsActive)
                {
                    _availableButtons.Add(_buttons[i]);
                }
            }

            // Because _initialized is never reset, the initially hovered button becomes the
            // selection only on the first refresh; later refreshes keep whatever was selected.
            for (int i = 0; i < _availableButtons.Count; i++)
            {
                if (_availableButtons[i].InitialyHovered && !_initialized)
                {
                    _initialized = true;
                    _currentlySellectedButton = _availableButtons[i];
                }
            }

            // Applies the current device's hint visibility to the new set of available buttons.
            UpdateUI(S_InputManager.CurrentDevice);
        }

        /// <summary>
        /// With a keyboard, every controller prompt and the confirm and cancel hints are hidden.
        /// With a gamepad, only the selected button shows its prompt and both hints are shown. Any
        /// other device value changes nothing.
        /// </summary>
        public void UpdateUI(Device currentDevice)
        {
            for (int i = 0; i < _availableButtons.Count; i++)
            {
                if (currentDevice == Device.Keyboard)
                {
                    _availableButtons[i].HideControllerInput();
                    confirmKeyGO.SetActive(false);
                    cancelKeyGO.SetActive(false);
                }
                else if (currentDevice == Device.GamePad)
                {
                    if (_currentlySellectedButton == _availableButtons[i])
                    {
                        _availableButtons[i].ShowControllerInput();
                    }
                    confirmKeyGO.SetActive(true);
                    cancelKeyGO.SetActive(true);
                }
            }
        }

        /// <summary>
        /// _awaitsInput is cleared first, so clicks that arrive during the fade-out are ignored by
        /// the gated handlers.
        /// </summary>
        private void Hide()
        {
            _awaitsInput = false;
            _availableButtons.Clear();

            // Unbinds exactly the handlers that AddInput bound, which leaves Confirm alone if a
            // prompt has swapped it.
            RemoveInput();

            _availableButtons.Clear();

            _holder.FadeOut();
        }

        private void AddInput()
        {
            cancelKey.color = S_InputManager.ColorB;
            confirmKey.color = S_InputManager.ColorA;

            // Return is bound to both onReturn and AbandonCancelController, so one press leaves
            // the state and also runs the abandon cancel, except while the invalid-run prompt is open.
            S_InputManager.MainMenuContext.DownButton.performed += ButtonDown;
            S_InputManager.MainMenuContext.UpButton.performed += ButtonUp;
            S_InputManager.MainMenuContext.LeftButton.performed += ButtonLeft;
            S_InputManager.MainMenuContext.RightButton.performed += ButtonRight;
            S_InputManager.MainMenuContext.Confirm.performed += onConfirm;
            S_InputManager.MainMenuContext.Return.performed += onReturn;
            S_InputManager.MainMenuContext.Return.performed += AbandonCancelController;
            S_InputManager.MainMenuContext.Toggle.performed += buttonPressed_SwitchProfile;
        }

        private void RemoveInput()
        {
            S_InputManager.MainMenuContext.DownButton.performed -= ButtonDown;
            S_InputManager.MainMenuContext.UpButton.performed -= ButtonUp;
            S_InputManager.MainMenuContext.LeftButton.performed -= ButtonLeft;
            S_InputManager.MainMenuContext.RightButton.performed -= ButtonRight;
            S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
            S_InputManager.MainMenuContext.Return.performed -= onReturn;
            S_InputManager.MainMenuContext.Return.performed -= AbandonCancelController;
            S_InputManager.MainMenuContext.Toggle.performed -= buttonPressed_SwitchProfile;
        }

        /// <summary>
        /// Confirm is routed through the selected button's click event, so it gets the same
        /// _awaitsInput check and side effects as a mouse click.
        /// </summary>
        private void onConfirm(InputAction.CallbackContext context)
        {
            _currentlySellectedButton.Button.onClick.Invoke();
        }

        /// <summary>
        /// Return only raises OnFinished; the listeners of that event decide what leaving the main
        /// menu means.
        /// </summary>
        private void onReturn(InputAction.CallbackContext context)
        {
            LeaveState();
        }

        private void ButtonDown(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.down);
        }

        private void ButtonUp(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.up);
        }

        private void ButtonLeft(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.left);
        }

        private void ButtonRight(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.right);
        }

        /// <summary>
        /// Scores every other active available button by distance divided by the squared alignment
        /// with the pressed direction, and selects the lowest score. Example, pressing down: a
        /// button 100 units straight below scores 100/1 = 100; one 80 units away at 45 degrees has
        /// alignment 0.707, squared 0.5, and scores 160, so the straight one wins. A button at 70
        /// degrees has alignment 0.34 and is skipped.
        /// </summary>
        private void SelectClosestButton(Vector2 direction)
        {
            // Navigation is ignored while this object is inactive, because the input actions stay
            // bound to it.
            if (!gameObject.activeSelf)
            {
                return;
            }

            if (_availableButtons == null || _availableButtons.Count == 0)
            {
                return;
            }

            // Without a current selection, distances are measured from the first available button.
            Vector3 mePosition = _availableButtons[0].Transform.position;

            if (_currentlySellectedButton != null)
            {
                mePosition = _currentlySellectedButton.Transform.position;
            }

            S_MM_Button closestButton = null;
            float closestDistance = Mathf.Infinity;

            for (int i = 0; i < _availableButtons.Count; i++)
            {
                if (_availableButtons == null)
                {
                    _availableButtons.RemoveAt(i);
                    i--;
                }
            }

            foreach (S_MM_Button button in _availableButtons)
            {
                if (button.Equals(null))
                {
                    continue;
                }

                if (_currentlySellectedButton == button)
                {
                    continue;
                }

                if (!button.IsActive)
                {
                    continue;
                }

                Vector3 direction2 = button.Transform.position - mePosition;
                float directionScalar = Vector3.Dot(direction2.normalized, direction);

                // Keeps only buttons whose offset lies within 60 degrees of the pressed direction,
                // because cos 60° = 0.5.
                if (directionScalar < 0.5)
                {
                    continue;
                }

                directionScalar *= directionScalar;

                float distance = direction2.magnitude / directionScalar;


                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestButton = button;
                }
            }

            // If nothing lies in that direction, the selection stays as it is.
            if (closestButton != null)
            {
                if (_currentlySellectedButton != null)
                {
                    _currentlySellectedButton.Deselect();
                }
                else
                {
                    _currentlySellectedButton = _availableButtons[0];
                    _currentlySellectedButton.Deselect();
                }

                closestButton.Select();
                _currentlySellectedButton = closestButton;

                // With a gamepad the new selection shows its controller prompt; the previous
                // button's prompt is assumed to go away through Deselect.
                if (S_InputManager.CurrentDevice == Device.GamePad)
                {
                    _currentlySellectedButton.ShowControllerInput();
                }
            }
        }

        public void LeaveState()
        {
            OnFinished.Invoke();
        }

        public void ButtonPressed_ContinueGame()
        {
            if (!_awaitsInput)
            {
                return;
            }

            OnContinueRunPressed.Invoke();
            Hide();
        }

        /// <summary>
        /// Confirm is switched from onConfirm to AbandonConfirmController, so one press acts only
        /// on the prompt. Return is already bound to AbandonCancelController. The switch-profile
        /// flag is cleared here, which is why buttonPressed_SwitchProfile sets it only after
        /// calling this method.
        /// </summary>
        public void ButtonPressed_AbandonRun()
        {
            if (!_awaitsInput)
            {
                return;
            }

            _abandoningActivatedThroughSwitchingProfiles = false;

            _buttonsHolder.FadeOut();
            _abandonRunHolder.FadeIn();
            S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
            S_InputManager.MainMenuContext.Confirm.performed += AbandonConfirmController;
            if (S_FMOD_MM_AudioManager.instance != null)
            {
                S_FMOD_MM_AudioManager.instance.PlayButtonLarge();
            }
        }

        public void ButtonPressed_NewRun()
        {
            if (!_awaitsInput)
            {
                return;
            }

            OnNewRunPressed.Invoke();
            Hide();
            if (S_FMOD_MM_AudioManager.instance != null)
            {
                S_FMOD_MM_AudioManager.instance.PlayButtonLarge();
            }
        }

        /// <summary>
        /// These two handlers do not check _awaitsInput.
        /// </summary>
        public void ButtonPressed_Prophecies()
        {
            OnPropheciesPressed.Invoke();
            Hide();
        }

        public void ButtonPressed_Compendium()
        {
            OnCompendiumPressed.Invoke();
            Hide();
        }

        public void ButtonPressed_Settings()
        {
            if (!_awaitsInput)
            {
                return;
            }

            OnSettingsPressed.Invoke();
            Hide();
        }

        public void ButtonPressed_Credits()
        {
            if (!_awaitsInput)
            {
                return;
            }

            OnCreditsPressed.Invoke();
            Hide();
        }

        public void ButtonPressed_Quit()
        {
            if (!_awaitsInput)
            {
                return;
            }

            Application.Quit();
        }

        /// <summary>
        /// With a save, the abandon prompt opens first and the switch happens only after the
        /// abandon is confirmed. Without a save, OnSwitchProfilePressed is raised and the menu
        /// hides.
        /// </summary>
        public void buttonPressed_SwitchProfile(InputAction.CallbackContext context)
        {
            // While an abandon started by a profile switch is pending, the Toggle key does
            // nothing.
            if (!_awaitsInput || _abandoningActivatedThroughSwitchingProfiles)
            {
                return;
            }

            if (S_WorldManager.HasSave())
            {
                ButtonPressed_AbandonRun();
                _abandoningActivatedThroughSwitchingProfiles = true;
                return;
            }

            OnSwitchProfilePressed.Invoke();
            Hide();
        }

        public void ButtonPressed_History()
        {
            if (!_awaitsInput)
            {
                return;
            }

            OnRunHistoryPressed.Invoke();
            Hide();
        }

        public UnityEvent OnStateFinished() { return OnFinished; }

        public void AbandonConfirmController(InputAction.CallbackContext context)
        {
            AbandonConfirm();
        }

        /// <summary>
        /// Return does nothing while the invalid-run prompt is open, because that prompt can only
        /// be closed with Confirm.
        /// </summary>
        public void AbandonCancelController(InputAction.CallbackContext context)
        {
            if (_invalidRunPromptOpen)
            {
                return;
            }

            AbandonCancel();
        }

        /// <summary>
        /// This handles Confirm on the abandon prompt.
        /// </summary>
        public void AbandonConfirm()
        {
            // Deletes the save and resets the win streak. The refresh then shows the new-run
            // button, which becomes the selection.
            _buttonsHolder.FadeIn();
            _abandonRunHolder.FadeOut();

            S_WorldManager.DeleteRunSave();
            S_AccountManager.ResetWinStreak();
            RefreshActiveButtons();

            if (_currentlySellectedButton != null)
            {
                _currentlySellectedButton.Deselect();
            }
            _currentlySellectedButton = _newRun;
            _currentlySellectedButton.Select();

            // Puts Confirm back on onConfirm after the abandon prompt closes.
            S_InputManager.MainMenuContext.Confirm.performed -= AbandonConfirmController;
            S_InputManager.MainMenuContext.Confirm.performed += onConfirm;
            if (S_FMOD_MM_AudioManager.instance != null)
            {
                S_FMOD_MM_AudioManager.instance.PlayButtonNormal();
            }

            // The flag is cleared before the re-call, so the guard in buttonPressed_SwitchProfile
            // passes. The save was just deleted, so the call goes straight on to raising
            // OnSwitchProfilePressed.
            if (_abandoningActivatedThroughSwitchingProfiles)
            {
                _abandoningActivatedThroughSwitchingProfiles = false;
                buttonPressed_SwitchProfile(new InputAction.CallbackContext());
            }
        }

        /// <summary>
        /// Also runs on every Return press while no prompt is open, because Return stays bound to
        /// AbandonCancelController. It then refades the holders and sets the abandon button as the
        /// current selection without calling Select on it.
        /// </summary>
        public void AbandonCancel()
        {
            _abandoningActivatedThroughSwitchingProfiles = false;

            _buttonsHolder.FadeIn();
            _abandonRunHolder.FadeOut();

            _currentlySellectedButton = _abandonRun;

            RefreshActiveButtons();

            // Return runs this with no prompt open too, so onConfirm is removed before it is added.
            S_InputManager.MainMenuContext.Confirm.performed -= AbandonConfirmController;
            S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
            S_InputManager.MainMenuContext.Confirm.performed += onConfirm;

            if (S_FMOD_MM_AudioManager.instance != null)
            {
                S_FMOD_MM_AudioManager.instance.PlayHover();
            }
        }

        /// <summary>
        /// Confirm is switched to InvalidRunConfirm, and _invalidRunPromptOpen stops Return from
        /// closing the prompt through AbandonCancel.
        /// </summary>
        private void OnInvalidRun()
        {
            _invalidRunPrompt.FadeIn();
            _invalidRunPromptOpen = true;

            S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
            S_InputManager.MainMenuContext.Confirm.performed += InvalidRunConfirm;

            if (S_FMOD_MM_AudioManager.instance != null)
            {
                S_FMOD_MM_AudioManager.instance.PlayButtonLarge();
            }
        }

        public void InvalidRunConfirm(InputAction.CallbackContext context)
        {
            OnInvalidRunConfirm();
        }

        /// <summary>
        /// Removes the unreadable save without the normal deletion path, clears the prompt flag so
        /// Return cancels again, and restores the buttons with onConfirm as the Confirm handler.
        /// Unlike AbandonConfirm, it does not reset the win streak.
        /// </summary>
        public void OnInvalidRunConfirm()
        {
            if (!_awaitsInput)
            {
                return;
            }

            S_WorldManager.DeleteRunSaveSilently();
            _invalidRunPromptOpen = false;

            _buttonsHolder.FadeIn();
            _invalidRunPrompt.FadeOut();

            RefreshActiveButtons();

            S_InputManager.MainMenuContext.Confirm.performed += onConfirm;
            S_InputManager.MainMenuContext.Confirm.performed -= InvalidRunConfirm;

            if (S_FMOD_MM_AudioManager.instance != null)
            {
                S_FMOD_MM_AudioManager.instance.PlayButtonLarge();
            }
        }
    }
}
