/*
 * Shows the "press any key" screen and waits for the first real input. Input comes from two
 * sources: the main-menu AnyInput action, subscribed in Init, and a per-frame poll of every
 * gamepad and mouse button in Update. Both call KeyPressed, which accepts input only after
 * EnterState has set _awaitingInput and once the prompt text is past its alpha threshold. The
 * first accepted press clears the flag, so later presses are ignored. It then raises
 * OnAnyKeyPressed, fades the prompt and starts the menu music. LeaveState raises OnFinished.
 */
using System.Linq;
using FMODUnity;
using I2.Loc;
using CyroRia.Audio;
using CyroRia.PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;


namespace CyroRia.MainMenu
{
    public class S_MM_PressAnyKeyToStart : MonoBehaviour, IMMState
    {
        [SerializeField] private S_UI_FadeInOut _holder;
        [SerializeField] private S_UI_FadeInOut _pressAnyKeyToStartText;
       
        public UnityEvent OnFinished;
        public UnityEvent OnAnyKeyPressed;

        private bool _awaitingInput;
        
        public S_MM_Manager.State ScreenState()
        {
            return S_MM_Manager.State.PressAnyKeyToStart;
        }

        public void Init()
        {
            // Creates the event only when the serialized field is null.
            OnFinished ??= new UnityEvent();
            S_InputManager.MainMenuContext.AnyInput.performed += KeyPressed;
        }

        /// <summary>
        /// Polling runs every frame, even outside this state; the guard in KeyPressed discards
        /// presses that come at the wrong time.
        /// </summary>
        private void Update()
        {
            if (Gamepad.current != null)
            {
                bool anyButtonPressed = Gamepad.current.allControls.Any(x =>
                {
                    // Synthetic controls are skipped, so only physical buttons count.
                    return x is ButtonControl button && button.isPressed && !x.synthetic;
                });
                
                if (anyButtonPressed)
                {
                    // A default context is passed because KeyPressed never reads its argument.
                    KeyPressed(new InputAction.CallbackContext());
                }
            }

            if (Mouse.current != null)
            {
                bool anyButtonPressed = Mouse.current.allControls.Any(x =>
                {
                    return x is ButtonControl button && button.isPressed && !x.synthetic;
                });
                
                if (anyButtonPressed)
                {
                    KeyPressed(new InputAction.CallbackContext());
                }
            }
        }

        private void KeyPressed(InputAction.CallbackContext obj)
        {
            // Input is ignored until the prompt has faded in far enough to be seen.
            if (_awaitingInput == false || _pressAnyKeyToStartText.AlphaAboveThreshold == false)
                return;
            
            _awaitingInput = false;
            
            OnAnyKeyPressed.Invoke();
            _pressAnyKeyToStartText.FadeOut();

            // Music starts only if a menu audio manager exists.
            if (S_FMOD_MM_AudioManager.instance != null)
            {
                S_FMOD_MM_AudioManager.instance.PlayMusic();
            }
            
        }

        public void EnterState()
        {
            _awaitingInput = true;
            _holder.FadeIn();
        }

        public void LeaveState()
        {
            OnFinished.Invoke();
        }

        public UnityEvent OnStateFinished()
        {
            return OnFinished;
        }
    }
}
