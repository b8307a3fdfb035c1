/*
 * Runs the credits screen as one main-menu state. EnterState fades the panel in and listens for
 * the Return action, and LeaveState stops listening, fades the panel out and plays a button sound.
 * Init must run once first so the gamepad hint follows device changes.
 */
using System;
using CyroRia.Audio;
using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyroRia.MainMenu {
    public class S_MM_Credits : MonoBehaviour, IMMState {
        #region Variables

        [SerializeField] private S_UI_FadeInOut _holder;
        [SerializeField] private ScrollRect     _scrollRect;

        [Header("Controls")]
        [SerializeField] private GameObject _gamepadControlsHolder;

        public UnityEvent OnFinished;

        #endregion

        #region Interface

        public S_MM_Manager.State ScreenState() { return S_MM_Manager.State.Credits; }

        public void Init() {
            // Sets the hint for the device in use now, because the listener added next only fires
            // on later changes.
            UpdateUI(S_InputManager.CurrentDevice);
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
        }

        private void OnDestroy() {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        /// <summary>
        /// Keep AddInput and RemoveInput paired. Event += adds a second copy of the handler, so
        /// entering twice without leaving would make one Return press run LeaveState twice.
        /// </summary>
        private void AddInput() { S_InputManager.MainMenuContext.Return.performed += onReturn; }

        private void RemoveInput() { S_InputManager.MainMenuContext.Return.performed -= onReturn; }

        public void EnterState() {
            _holder.FadeIn();

            AddInput();

            UpdateUI(S_InputManager.CurrentDevice);
        }

        public void LeaveState() {
            RemoveInput();

            _holder.FadeOut();

            if (S_FMOD_MM_AudioManager.instance != null) {
                S_FMOD_MM_AudioManager.instance.PlayButtonNormal();
            }
        }

        private void onReturn(InputAction.CallbackContext context) { LeaveState(); }

        public void Back() {
            LeaveState();

            if (S_FMOD_MM_AudioManager.instance != null) {
                S_FMOD_MM_AudioManager.instance.PlayButtonNormal();
            }
        }

        public UnityEvent OnStateFinished() { return OnFinished; }

        #endregion

        #region UI Updates

        public void UpdateUI(Device currentDevice) {
            _gamepadControlsHolder.SetActive(S_InputManager.CurrentDevice == Device.GamePad);
        }

        #endregion

        private void Update() {
            Single scrollInput = S_InputManager.MainMenuContext.ScrollView.ReadValue<Single>();
            // 0 is the bottom and 1 the top, so positive input scrolls up. An input of 1 at 60
            // frames per second adds about 0.0167 each frame and crosses the whole range in
            // roughly one second.
            _scrollRect.verticalNormalizedPosition += scrollInput * Time.deltaTime;
        }
    }
}
