/*
 * Holds the main menu on accepting the EULA. The confirm control appears only after the player has
 * scrolled near the bottom once, and that is saved in PlayerPrefs so later visits show it after
 * half a second. A click and the Confirm action both end in ButtonPressed_Confirm, which fades
 * out, stops listening for Confirm and saves the accepted flag. Init must run before EnterState so
 * the button's click is connected.
 */
using System;
using CyroRia.Audio;
using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyroRia.MainMenu {
    public class S_MM_EULAScreen : MonoBehaviour, IMMState {
        #region Variables

        [SerializeField] private S_UI_FadeInOut holder;
        [SerializeField] private ScrollRect     _scroll;
        [SerializeField] private S_UI_FadeInOut _confirm;

        [SerializeField] private GameObject      _gamepadControlsHolder;
        [SerializeField]         private S_MM_Button confirmButton;

        public UnityEvent OnFinished;


        private const string SCROLLED_THROUGH = "ScrolledThrough";
        /// <summary>
        /// Public so other code can read this PlayerPrefs key to tell whether the EULA was
        /// accepted.
        /// </summary>
        public  const string EULA_ACCEPTED   = "EulaAccepted";

        private Boolean _scrolledThroughEula;
        private Boolean _awaitsInput;

        #endregion

        public void Init() {
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            confirmButton.Button.onClick.AddListener(ButtonPressed_Confirm);
        }

        private void OnDestroy() {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        /// <summary>
        /// Sends the input action through the button's onClick so both paths share the same checks.
        /// It is ignored while the screen is still mostly faded out.
        /// </summary>
        private void Confirmed(InputAction.CallbackContext obj) {
            if (!holder.AlphaAboveThreshold) { return; }

            confirmButton.Button.onClick.Invoke();
        }

        public void ButtonPressed_Confirm() {
            // _awaitsInput turns false after the first acceptance, so further clicks or presses
            // during the fade-out do nothing.
            if (!_scrolledThroughEula || !_awaitsInput) { return; }

            holder.FadeOut();

            _awaitsInput = false;

            S_InputManager.MainMenuContext.Confirm.performed -= Confirmed;

            PlayerPrefs.SetInt(EULA_ACCEPTED, 1);

            if (S_FMOD_MM_AudioManager.instance != null) {
                S_FMOD_MM_AudioManager.instance.PlayButtonLarge();
            }
        }

        public void UpdateUI(Device currentDevice) {
            _gamepadControlsHolder.SetActive(S_InputManager.CurrentDevice == Device.GamePad);
        }

        public void EnterState() {
            holder.FadeIn();

            UpdateUI(S_InputManager.CurrentDevice);

            _awaitsInput = true;

            if (PlayerPrefs.HasKey(SCROLLED_THROUGH)) {
                _scrolledThroughEula = true;

                _confirm.FadeInWithDelay(.5f);
            }

            S_InputManager.MainMenuContext.Confirm.performed += Confirmed;
        }

        public void LeaveState() { OnFinished.Invoke(); }

        public UnityEvent OnStateFinished() { return OnFinished; }

        public S_MM_Manager.State ScreenState() { return S_MM_Manager.State.EULA; }

        private void Update() {
            Single scrollInput = S_InputManager.MainMenuContext.ScrollView.ReadValue<Single>();
            _scroll.verticalNormalizedPosition += scrollInput * Time.deltaTime;

            // Once the EULA has been scrolled through, only the scroll movement above still runs.
            if (_scrolledThroughEula) { return; }

            // Fires within the last 3% of the range near the bottom: at 0.02 it fires, at 0.05 it
            // does not.
            if (_scroll.verticalNormalizedPosition <= .03f) {
                _scrolledThroughEula = true;

                PlayerPrefs.SetInt(SCROLLED_THROUGH, 1);

                _confirm.FadeIn();
            }
        }
    }
}
