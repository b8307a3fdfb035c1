/*
 * Shows a controller support screen that fades in a controller model, particles and text, then
 * waits for one confirmation. Init must run first: it gives all controller renderers one shared
 * copy of the material, so a single opacity value fades them together in Update. EnterState starts
 * the visuals and listens for the gamepad confirm, which is passed to the confirm button; its
 * handler fades the screen out once and unsubscribes. LeaveState raises OnFinished and hides the
 * controller.
 */
using I2.Loc;
using CyroRia.Audio;
using CyroRia.PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyroRia.MainMenu
{
    public class S_MM_ControllerSupport : MonoBehaviour, IMMState
    {
        [SerializeField] private S_UI_FadeInOut holder;

        [SerializeField] private GameObject controller;

        [SerializeField] private MeshRenderer[] controllerRenderers;
        [SerializeField] private Material controllerMat;
        /// <summary>
        /// A single copy of controllerMat used by every renderer, so changing its opacity never
        /// changes the asset itself.
        /// </summary>
        private Material _controllerMatInst;
        private const string OPACITY = "_Opacity";

        [SerializeField] private ParticleSystem system;

        [SerializeField] private S_MM_Button confirmButton;

        [SerializeField] private S_UI_FadeInOut _text;
        [SerializeField] private S_UI_FadeInOut _confirm;

        [SerializeField] S_UI_Hotkey _hotkey;

        public UnityEvent OnFinished;

        private bool _visible;
        private bool _awaitsInput;

        private float _opacity;

        public void Init()
        {
            _opacity = 0f;

            if (OnFinished == null)
            {
                OnFinished = new UnityEvent();
            }

            _controllerMatInst = new Material(controllerMat);

            foreach (MeshRenderer renderer in controllerRenderers)
            {
                renderer.sharedMaterial = _controllerMatInst;
            }

            _controllerMatInst.SetFloat(OPACITY, 0f);

            system.Stop();

            confirmButton.Button.onClick.AddListener(ButtonPressed_Confirm);

            S_InputManager.OnDeviceChanged.AddListener((Device device) =>
            {
                _hotkey.RefreshHotkey();
            });
        }

        private void Confirmed(InputAction.CallbackContext obj)
        {
            // The gamepad press is forwarded to the button; ButtonPressed_Confirm still does
            // nothing until _awaitsInput is set.
            if (!_awaitsInput && !holder.AlphaAboveThreshold) { return; }

            confirmButton.Button.onClick.Invoke();
        }

        public void ButtonPressed_Confirm()
        {
            // Clearing the flag first makes the confirmation run only once per entry into the
            // state.
            if (!_awaitsInput) { return; }
            _awaitsInput = false;

            system.Stop();

            holder.FadeOut();

            S_InputManager.MainMenuContext.Confirm.performed -= Confirmed;

            if (S_FMOD_MM_AudioManager.instance != null) { S_FMOD_MM_AudioManager.instance.PlayButtonLarge(); }
        }

        public S_MM_Manager.State ScreenState() => S_MM_Manager.State.ControllerSupport;

        public void EnterState()
        {
            system.Play();

            controller.SetActive(true);
            holder.FadeIn();

            // The text appears after 0.8 seconds and the confirm prompt after 1.5 seconds; input
            // is only accepted once the prompt has been shown.
            _text.FadeInWithDelay(.8f);
            _confirm.FadeInWithDelay(1.5f);

            confirmButton.Select();

            _confirm.OnShow.AddListener(() =>
            {
                _awaitsInput = true;
            });

            _visible = true;

            S_InputManager.MainMenuContext.Confirm.performed += Confirmed;
        }

        public void LeaveState()
        {
            _visible = false;

            OnFinished.Invoke();

            controller.SetActive(false);
        }

        public UnityEvent OnStateFinished() => OnFinished;

        private void Update()
        {
            if (_visible)
            {
                // Opacity rises at 0.75 per second, reaching 1 after about 1.33 seconds, and falls
                // at 2 per second, reaching 0 after 0.5 seconds; both are clamped to the range 0
                // to 1.
                _opacity += Time.deltaTime * .75f;

                if (_opacity >= 1f)
                {
                    _opacity = 1f;
                }
            }
            else
            {
                _opacity -= Time.deltaTime * 2f;

                if (_opacity <= 0f)
                {
                    _opacity = 0f;
                }
            }

            _controllerMatInst.SetFloat(OPACITY, _opacity);
        }
    }
}
