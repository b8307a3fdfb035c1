/*
 * Runs the tab bar of the in-game pause menu. Init picks the available tabs from account progress,
 * subscribes so the Stars and Prophecies tabs appear once unlocked, and wires the pause menu input
 * actions, which OnDestroy unwires. Tabs cycle by enum value, skipping unavailable ones, and each
 * switch refreshes the buttons before OnStateSwitched announces it. The bar also fades itself, the
 * back-to-menu prompt and the gamepad-disconnected popup, and fires OnReturnToMenu once when
 * leaving is confirmed while the prompt is visible.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine;
using CyroRia.PlayerInput;
using CyroRia.Stats;

namespace CyroRia.UI
{
    public class S_UI_NavigationBar : MonoBehaviour
    {
        /// <summary>
        /// Each value's number is also the index of its button in _navigationButtons;
        /// UpdateAvailableButtons, the tab cycling and GetCompendiumButton all rely on this.
        /// </summary>
        public enum IngameUIState { Compendium, Stars, Character, Prophecies, Settings };

        [SerializeField] private S_UI_FadeInOut _holder = null;
        [SerializeField] private S_UI_NavigationButton[] _navigationButtons = null;
        [SerializeField] private S_UI_FadeInOut _backToMenuPrompt = null;

        [SerializeField] private S_UI_FadeInOut _gamepadDisconnectedPopup = null;
        [SerializeField] private GameObject _gamepadDisconnectedButton = null;

        [HideInInspector] public UnityEvent OnReturnToMenu;
        [HideInInspector] public UnityEvent OnResume;
        [HideInInspector] public UnityEvent<IngameUIState> OnStateSwitched;

        private bool _returningToMenu = false;

        public IngameUIState CurrentState { get { return _state; } }
        private IngameUIState _state;

        /// <summary>
        /// Init always adds Compendium, Character and Settings, while Stars and Prophecies may be
        /// added later. List order does not matter because the list is only searched with Contains.
        /// </summary>
        private List<IngameUIState> _availableStates;

        private UnityAction<CurrencyType, int, bool> _onCurrencyAcquired;
        private UnityAction _onPropheciesDiscovered;
        private UnityAction<Device> _onDeviceChanged;

        private bool _visible;
        public bool Visible { get { return _visible; } }

        public bool QuitPopupActive { get { return _backToMenuPrompt.AlphaAboveThreshold || _returningToMenu; } }

        public void Init()
        {
            OnStateSwitched = new UnityEvent<IngameUIState>();

            _state = IngameUIState.Character;
            _availableStates = new List<IngameUIState>();
            _availableStates.Add(IngameUIState.Compendium);

            if (S_AccountManager.GetCurrencyAmount(CurrencyType.StrayStar) > 0)
            {
                _availableStates.Add(IngameUIState.Stars);
            }

            // The listener is registered only when Stars is missing at start. It rechecks the
            // list, so a repeated currency event adds the tab only once, and it stays subscribed
            // until OnDestroy.
            if (!_availableStates.Contains(IngameUIState.Stars))
            {
                _onCurrencyAcquired = (CurrencyType c, int a, bool first) =>
                {
                    if (c == CurrencyType.StrayStar && !_availableStates.Contains(IngameUIState.Stars))
                    {
                        _availableStates.Add(IngameUIState.Stars);
                        UpdateAvailableButtons();
                    }
                };
                S_AccountManager.OnCurrencyAcquired.AddListener(_onCurrencyAcquired);
            }

            _availableStates.Add(IngameUIState.Character);

            if (S_AccountManager.GetPropheciesDiscovered())
            {
                _availableStates.Add(IngameUIState.Prophecies);
            }
            if (!_availableStates.Contains(IngameUIState.Prophecies))
            {
                _onPropheciesDiscovered = () =>
                {
                    if (!_availableStates.Contains(IngameUIState.Prophecies))
                    {
                        _availableStates.Add(IngameUIState.Prophecies);
                        UpdateAvailableButtons();
                    }
                };
                ProphecyCards.S_PropheciesManager.OnPropheciesDiscovered.AddListener(_onPropheciesDiscovered);
            }

            _availableStates.Add(IngameUIState.Settings);

            UpdateAvailableButtons();
            InitializeButtons();

            // Method groups are subscribed here and the same method groups are removed in
            // OnDestroy. That removal works because delegates for the same method on the same
            // instance compare equal.
            S_InputManager.PauseMenuContext.PreviousTab.performed += PreviousTabButton;
            S_InputManager.PauseMenuContext.NextTab.performed += NextTabButton;
            S_InputManager.PauseMenuContext.Confirm.performed += ConfirmBackToMenu;
            S_InputManager.PauseMenuContext.Resume.performed += CancelBackToMenu;
            S_InputManager.PauseMenuContext.Quit.performed += OnShowBackToMenuPrompt;


            // A gamepad hides the disconnected-popup button and a keyboard shows it; any other
            // device leaves it unchanged.
            _onDeviceChanged = (Device device) =>
            {
                if (device == Device.GamePad)
                {
                    _gamepadDisconnectedButton.SetActive(false);
                }
                else if (device == Device.Keyboard)
                {
                    _gamepadDisconnectedButton.SetActive(true);
                }
            };
            S_InputManager.OnDeviceChanged.AddListener(_onDeviceChanged);

            // Only the flag is set here; the holder is not faded.
            _visible = false;
        }

        private void OnDestroy()
        {
            S_InputManager.PauseMenuContext.PreviousTab.performed -= PreviousTabButton;
            S_InputManager.PauseMenuContext.NextTab.performed -= NextTabButton;
            S_InputManager.PauseMenuContext.Confirm.performed -= ConfirmBackToMenu;
            S_InputManager.PauseMenuContext.Resume.performed -= CancelBackToMenu;
            S_InputManager.PauseMenuContext.Quit.performed -= OnShowBackToMenuPrompt;

            if (_onCurrencyAcquired != null)
                S_AccountManager.OnCurrencyAcquired.RemoveListener(_onCurrencyAcquired);
            if (_onPropheciesDiscovered != null)
                ProphecyCards.S_PropheciesManager.OnPropheciesDiscovered.RemoveListener(_onPropheciesDiscovered);
            if (_onDeviceChanged != null)
                S_InputManager.OnDeviceChanged.RemoveListener(_onDeviceChanged);

        }

        private void OnShowBackToMenuPrompt(InputAction.CallbackContext obj)
        {
            // dont re-show the prompt while waiting for next scene
            // or while prompt is still fading out to avoid flickering
            if (_returningToMenu || _backToMenuPrompt.AlphaAboveThreshold)
                return;

            ShowBackToMenuPrompt();
        }

        private void CancelBackToMenu(InputAction.CallbackContext obj)
        {
            HideBackToMenuPrompt();
        }

        public void ShowGamepadDisconnectedPopup()
        {
            _gamepadDisconnectedPopup.FadeIn();
        }

        public void HideGamepadDisconnectedPopup()
        {
            _gamepadDisconnectedPopup.FadeOut();
        }

        private void ConfirmBackToMenu(InputAction.CallbackContext obj)
        {
            BackToMenu();
        }

        public void Show()
        {
            if (_visible)
                return;

            _holder.FadeIn();
            _visible = true;

            // Compendium indicators refresh each time the bar goes from hidden to visible, but not
            // on repeated Show calls while it is already visible.
            S_UI_CompendiumScreen.SetIndicators();
        }

        /// <summary>
        /// Returns true only when the tab is available and differs from the current one. It neither
        /// refreshes the buttons nor fires OnStateSwitched. Example: while on Character,
        /// ShowAtTab(Character) returns false and does not show a hidden bar.
        /// </summary>
        public bool ShowAtTab(IngameUIState newState)
        {
            if (!_availableStates.Contains(newState))
            {
                return false;
            }
            if (_state != newState)
            {
                _state = newState;
                Show();
                return true;
            }
            return false;
        }


        public void Hide()
        {
            if (!_visible)
                return;

            _holder.FadeOut();
            _visible = false;
        }

        private void UpdateAvailableButtons()
        {
            // Button b stands for tab b: it is shown only if that tab is available and highlighted
            // only if it is the current tab.
            for (int b = 0; b < _navigationButtons.Length; b++)
            {
                var state = (IngameUIState)b;

                _navigationButtons[b].gameObject.SetActive(_availableStates.Contains(state));
                _navigationButtons[b].SetHighlighted(state == _state);
            }
        }

        /// <summary>
        /// Input cycles tabs only while the bar is visible; the public PreviousTab and NextTab do
        /// not check this.
        /// </summary>
        private void PreviousTabButton(InputAction.CallbackContext context)
        {
            if (!_visible)
                return;

            PreviousTab();
        }

        private void NextTabButton(InputAction.CallbackContext context)
        {
            if (!_visible)
                return;

            NextTab();
        }

        public void PreviousTab()
        {
            // Example: from Compendium (0) with five buttons the value wraps to 4, Settings. From
            // Character (2) with Stars missing, it steps to 1, then 0. The skipping loop does not
            // wrap and ends because Compendium is always available.
            int state = (int)_state;
            state--;
            if (state < 0)
                state = _navigationButtons.Length - 1;

            _state = (IngameUIState)state;
            while (!_availableStates.Contains(_state))
            {
                state--;
                _state = (IngameUIState)state;
            }

            UpdateAvailableButtons();
            OnStateSwitched.Invoke(_state);
        }

        public void NextTab()
        {
            // Example: from Settings (4) with five buttons the value wraps to 0, Compendium. From
            // Compendium with Stars missing, it goes to 1, then 2, Character. The loop does not
            // wrap and stops at Settings at the latest, which is always available.
            int state = (int)_state;
            state++;

            if (state >= _navigationButtons.Length)
                state = 0;

            _state = (IngameUIState)state;

            while (!_availableStates.Contains(_state))
            {
                state++;
                _state = (IngameUIState)state;
            }

            UpdateAvailableButtons();
            OnStateSwitched.Invoke(_state);
        }



        /// <summary>
        /// Unlike the tab cycling, this does not check that the tab is available.
        /// </summary>
        public void OpenState(int state)
        {
            _state = (IngameUIState)state;
            UpdateAvailableButtons();
            OnStateSwitched.Invoke(_state);
        }

        public void ShowBackToMenuPrompt()
        {
            _backToMenuPrompt.FadeIn();
        }

        public void HideBackToMenuPrompt()
        {
            if (_backToMenuPrompt.Visible)
            {
                _backToMenuPrompt.FadeOut();
            }
        }

        /// <summary>
        /// A confirm counts only while the prompt is visible. The flag is set before OnReturnToMenu
        /// fires, so a second confirm, even one from a listener, returns early; nothing in this
        /// class sets it back to false.
        /// </summary>
        public void BackToMenu()
        {
            if (!_backToMenuPrompt.Visible)
                return;

            if (_returningToMenu)
                return;

            _returningToMenu = true;

            OnReturnToMenu.Invoke();

            HideBackToMenuPrompt();
        }

        /// <summary>
        /// Resumed only hides the prompt, while ResumeGame only fires OnResume.
        /// </summary>
        public void Resumed()
        {
            HideBackToMenuPrompt();
        }

        public void ResumeGame()
        {
            OnResume.Invoke();
        }

        private void InitializeButtons()
        {
            for (int b = 0; b < _navigationButtons.Length; b++)
            {
                _navigationButtons[b].Init();
            }
        }

        /// <summary>
        /// The cast throws if the button at index 0, the Compendium tab, is not an
        /// S_UI_NavigationButton_Compendium.
        /// </summary>
        public S_UI_NavigationButton_Compendium GetCompendiumButton()
        {
            return (S_UI_NavigationButton_Compendium)_navigationButtons[0];
        }
    }
}
