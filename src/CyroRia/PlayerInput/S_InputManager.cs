/*
 * Decides which input device is active and which action map takes input, and exposes both through
 * static members that mostly read the instance set in Init. Init must run first. It builds one
 * context per InputContext, each wrapping one map of a shared action set, disables them all, and
 * creates the events and the S_InputData helper. It starts in keyboard mode, or gamepad mode when
 * a gamepad is present in the main menu. Tick, called from outside, switches device on gamepad
 * buttons or sticks, keyboard keys or mouse motion, which drives OnDeviceChanged, cursor
 * visibility and cursor warping. SwitchContext disables the previous context's map before enabling
 * the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using PlayerInput;
using CyroRia.MainMenu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.DualShock;

namespace CyroRia.PlayerInput
{
    public class S_InputManager : MonoBehaviour
    {
        /// <summary>
        /// Mouse movement in pixels between two Ticks above which keyboard mode becomes active; a
        /// move from (100,100) to (103,103) is about 4.24 and switches.
        /// </summary>
        private float _movementThreshold = 4;

        public static S_InputManager _instance;
        
        private S_PlayerInputActions inputActions;
        
        public static UnityEvent<Device> OnDeviceChanged { get; private set; }
        
        private Vector3 _lastMousePosition;
        
        /// <summary>
        /// Cursor position last seen in keyboard mode; ActivateKeyboard warps the cursor back here
        /// when leaving gamepad mode.
        /// </summary>
        private Vector3 _lastKeyboardDeviceMousePosition;
        
        /// <summary>
        /// Set when the cursor is warped in gamepad mode, so the next Tick does not read the jump
        /// as mouse use and switch back to keyboard; Tick clears it after one check.
        /// </summary>
        private bool _warpingMouse;
        
        /// <summary>
        /// Shared by every rumble coroutine; only the first of overlapping rumbles sets the motor
        /// speeds.
        /// </summary>
        private bool isRumbling;

        /// <summary>
        /// Channels are 0 to 255 values divided by 255; they are read through the static ColorA to
        /// ColorY accessors.
        /// </summary>
        public Color colorA = new Color(60f/255f, 219f/255f, 78f/255f, 1);
        
        public Color colorB = new Color(208f/255f, 66f/255f, 66f/255f, 1);
        
        public Color colorX = new Color(64f/255f, 204f/255f, 208f/255f, 1);
        
        public Color colorY = new Color(236f/255f, 219f/255f, 51f/255f, 1);

        [SerializeField] private InputContext _currentContext;

        [SerializeField] private Device _currentDevice;
        
        private Dictionary<InputContext, S_InputContext> _contexts;
        
        /// <summary>
        /// Static, so it outlives instances; compared with Gamepad.current.name to notice a
        /// different gamepad.
        /// </summary>
        private static string _gamepadDeviceName;
        
        private S_InputData _inputData;
        
        private UnityEvent onJoystickDisconnected;
        
        private UnityEvent onJoystickReconnected;
        
        /// <summary>
        /// The first DualShock found in Init; it is not updated when pads connect later.
        /// </summary>
        private DualShockGamepad dualShockGamepad;

        public void Init()
        {
            _instance = this;
            
            // One action set is shared by every context and by S_InputData, so rebinds made there
            // affect the maps the contexts enable.
            inputActions = new S_PlayerInputActions();

            _contexts = new Dictionary<InputContext, S_InputContext>();
            _contexts.Add(InputContext.MainMenu, new S_InputContext_MainMenu(inputActions, InputContext.MainMenu));
            _contexts.Add(InputContext.Ingame, new S_InputContext_Ingame(inputActions, InputContext.Ingame));
            _contexts.Add(InputContext.PauseMenu, new S_InputContext_PauseMenu(inputActions, InputContext.PauseMenu));
            _contexts.Add(InputContext.IngameRewards, new S_InputContext_IngameRewards(inputActions, InputContext.IngameRewards));
            _contexts.Add(InputContext.IngameDialogs, new S_InputContext_IngameDialogs(inputActions, InputContext.IngameDialogs));
            _contexts.Add(InputContext.IngamePopup, new S_InputContext_IngamePopup(inputActions, InputContext.IngamePopup));
            _contexts.Add(InputContext.Shop, new S_InputContext_Shop(inputActions, InputContext.Shop));
            _contexts.Add(InputContext.VirtualKeyboard, new S_InputContext_VirtualKeyboard(inputActions, InputContext.VirtualKeyboard));
            _contexts.Add(InputContext.Ruin, new S_InputContext_Ruin(inputActions, InputContext.Ruin));
            
            _inputData = new S_InputData(inputActions);
            
            // Every map starts disabled, so no context takes input until SwitchContext enables
            // one.
            foreach (KeyValuePair<InputContext, S_InputContext> pair in _contexts)
            {
                pair.Value.Disable();
            }
            
            // Created before ActivateKeyboard, which invokes it if the serialized device starts as
            // gamepad.
            OnDeviceChanged = new UnityEvent<Device>();

            ActivateKeyboard();
            
            onJoystickDisconnected = new UnityEvent();
            
            onJoystickReconnected = new UnityEvent();
            
            //test if a gamepad is connected
            if (Gamepad.current != null)
            {
                // A gamepad is only chosen at start-up in the main menu; elsewhere keyboard mode
                // stays until Tick sees gamepad input.
                if (S_GameFlow.InMainMenu)
                {
                    ActivateGamepad();
                }
            }
            
            
            
            // Only disconnects and reconnects of gamepads or joysticks are forwarded; the active
            // device is not changed here.
            InputSystem.onDeviceChange +=
                (device, change) =>
                {
                    if (device is Gamepad or Joystick)
                    {
                        if (change == InputDeviceChange.Disconnected)
                        {

                            // Invoke an event for device disconnection
                            onJoystickDisconnected.Invoke();
                        }
                        else if (change == InputDeviceChange.Reconnected)
                        {
                            onJoystickReconnected.Invoke();
                            
                        }
                    }
                };
            
            if(Gamepad.all.Count > 0)
            {
                foreach (var gamepad in Gamepad.all)
                {
                    if (gamepad is DualShockGamepad)
                    {
                        dualShockGamepad = (DualShockGamepad)gamepad;
                        break;
                    }
                }
            }

            if (dualShockGamepad != null)
            {
                SetDualShockLightBarColor(Color.white);
            }
        }
        
        /// <summary>
        /// Does nothing with no current gamepad or with vibration turned off in settings; otherwise
        /// the coroutine runs on the manager instance.
        /// </summary>
        public static void StartRumble(float lowHz, float highHz, float duration)
        {
            if (Gamepad.current == null)
            {
                return;
            }
            
            if (!S_MM_Settings.ControllerVibrationEnabled)
                return;
            _instance.StartCoroutine(RumbleRoutine(lowHz, highHz, duration));
        }
        
        /// <summary>
        /// Example: a duration of 0.5 at a steady 60 frames per second ends after 30 frames. If a
        /// rumble is already running, the new speeds are ignored and only another timer starts;
        /// whichever timer ends first stops the motors and clears isRumbling.
        /// </summary>
        private static IEnumerator RumbleRoutine(float lowHz, float highHz, float duration)
        {
            if (!_instance.isRumbling)
            {
                Gamepad.current.SetMotorSpeeds(lowHz, highHz);
                Gamepad.current.ResumeHaptics();
                _instance.isRumbling = true;
            }

            while (duration > 0)
            {
                duration -= Time.deltaTime;
                yield return null;
            }

            Gamepad.current.SetMotorSpeeds(0, 0);
            Gamepad.current.PauseHaptics();
            _instance.isRumbling = false; // Ensure rumbling stops
        }
        
        /// <summary>
        /// Stops at once but leaves running coroutines alone; each still zeroes the motors when its
        /// timer ends.
        /// </summary>
        public static void StopRumble()
        {
            if (Gamepad.current == null)
            {
                return;
            }
            
            Gamepad.current.PauseHaptics();
            Gamepad.current.SetMotorSpeeds(0, 0);

            _instance.isRumbling = false;
        }

        public static string GetActionButton(InputAction action)
        {
            return string.Empty;
        }

        public static InputContext CurrentContext => _instance._currentContext;
        
        /// <summary>
        /// Each accessor casts the context stored under its key, so the key and the concrete type
        /// added in Init must match; like most static members here, they need Init to have run.
        /// </summary>
        public static S_InputContext_MainMenu MainMenuContext => (S_InputContext_MainMenu)_instance._contexts[InputContext.MainMenu];
        
        public static S_InputContext_Ingame IngameContext => (S_InputContext_Ingame)_instance._contexts[InputContext.Ingame];
        
        public static S_InputContext_PauseMenu PauseMenuContext => (S_InputContext_PauseMenu)_instance._contexts[InputContext.PauseMenu];
        
        public static S_InputContext_IngameRewards IngameRewardsContext => (S_InputContext_IngameRewards)_instance._contexts[InputContext.IngameRewards];
        
        public static S_InputContext_IngameDialogs IngameDialogsContext => (S_InputContext_IngameDialogs)_instance._contexts[InputContext.IngameDialogs];
        
        public static S_InputContext_IngamePopup IngamePopupContext => (S_InputContext_IngamePopup)_instance._contexts[InputContext.IngamePopup];
        
        public static S_InputContext_Shop ShopContext => (S_InputContext_Shop)_instance._contexts[InputContext.Shop];
        
        public static S_InputContext_VirtualKeyboard VirtualKeyboardContext => (S_InputContext_VirtualKeyboard)_instance._contexts[InputContext.VirtualKeyboard];
        
        public static S_InputContext_Ruin RuinContext => (S_InputContext_Ruin)_instance._contexts[InputContext.Ruin];

        public static void SwitchContext(InputContext newContext)
        {
            _instance.SwitchContextInternal(newContext);
        }
        
        /// <summary>
        /// Unlike the other accessors, falls back to Keyboard when Init has not run.
        /// </summary>
        public static Device CurrentDevice
        {
            get
            {
                if (_instance == null)
                {
                    return Device.Keyboard;
                }

                return _instance._currentDevice;
            }
        }

        public static Color ColorA => _instance.colorA;
        
        public static Color ColorB => _instance.colorB;
        
        public static Color ColorX => _instance.colorX;
        
        public static Color ColorY => _instance.colorY;

        public static S_InputData InputData => _instance._inputData;
        
        public static S_PlayerInputActions InputActions => _instance.inputActions;
        
        public static UnityEvent OnJoystickDisconnected => _instance.onJoystickDisconnected;
        
        public static UnityEvent OnJoystickReconnected => _instance.onJoystickReconnected;
        
        public static void SetDualShockLightBarColor(Color color)
        {
            if (_instance.dualShockGamepad != null)
            {
                _instance.dualShockGamepad.SetLightBarColor(color);
            }
        }

        /// <summary>
        /// Moving from None has no map to disable, and moving to None enables none. Asking for the
        /// current context changes no map but still refreshes the cursor.
        /// </summary>
        private void SwitchContextInternal(InputContext newContext)
        {
            if (newContext != _currentContext)
            {
                if(_currentContext != InputContext.None)
                    _contexts[_currentContext].Disable();
                
                _currentContext = newContext;

                if (_currentContext != InputContext.None)
                    _contexts[_currentContext].Enable();
            }

            UpdateMouseVisibility();
        }

        /// <summary>
        /// Checks gamepad, then keyboard, then mouse, so when several are used in one frame
        /// keyboard mode wins. Synthetic controls, which are derived from other controls, are
        /// skipped. A stick counts when its squared length exceeds 0.01, a deflection above 0.1;
        /// (0.05,0.05) gives 0.005 and is ignored.
        /// </summary>
        public void Tick()
        {
            // Gamepad
            if (Gamepad.current != null)
            {
                //check if gamepad buttons are being pressed
                if (Gamepad.current.allControls.Any(x => x is ButtonControl { isPressed: true } && !x.synthetic))
                {
                    ActivateGamepad();
                }
                
                // Check if any stick is being moved (joystick movement)
                if (Gamepad.current.allControls.Any(x => x is StickControl c && c.value.sqrMagnitude > 0.01f))
                {
                    ActivateGamepad();
                }
                
            }

            if (Keyboard.current != null)
            {
                //if aby keys are being pressed then keyboard is being used
                if (Keyboard.current.allControls.Any(x => x is ButtonControl { isPressed: true } && !x.synthetic))
                {
                    ActivateKeyboard();
                }
            }

            // Mouse motion also counts as keyboard use, unless the last cursor move was a warp.
            Vector3 currMousePosition = Input.mousePosition;
            
            float distance = Vector3.Distance(currMousePosition, _lastMousePosition);
            
            if (distance > _movementThreshold && !_warpingMouse)
            {
                ActivateKeyboard();
            }

            _lastMousePosition = currMousePosition;

            // Remembered only in keyboard mode, so the warp position used in gamepad mode never
            // overwrites it.
            if (_currentDevice == Device.Keyboard)
            {
                _lastKeyboardDeviceMousePosition = currMousePosition;
            }
            
            if (_warpingMouse)
            {
                _warpingMouse = false;
            }
        }
        
        /// <summary>
        /// VirtualKeyboard and Ruin have no case and leave cursor visibility as it was. In gamepad
        /// mode the cursor is warped to the corner on every call, and _warpingMouse keeps the next
        /// Tick from treating that as mouse use.
        /// </summary>
        private void UpdateMouseVisibility()
        {
            switch (_currentContext)
            {
                case InputContext.None:
                    Cursor.visible = _currentDevice == Device.Keyboard;
                    break;
                
                case InputContext.MainMenu:
                    Cursor.visible = _currentDevice == Device.Keyboard;
                    break;

                case InputContext.Ingame:
                    Cursor.visible = _currentDevice == Device.Keyboard;
                    break;
                
                case InputContext.PauseMenu:
                    Cursor.visible = _currentDevice == Device.Keyboard;
                    break;
                
                case InputContext.IngameRewards:
                    Cursor.visible = _currentDevice == Device.Keyboard;
                    break;
                
                case InputContext.IngameDialogs:
                    Cursor.visible = _currentDevice == Device.Keyboard;
                    break;
                
                case InputContext.IngamePopup:
                    Cursor.visible = _currentDevice == Device.Keyboard;
                    break;
                
                case InputContext.Shop:
                    Cursor.visible = _currentDevice == Device.Keyboard;
                    break;
            }

            if (_currentDevice == Device.GamePad)
            {
                _warpingMouse = true;
                UnityEngine.InputSystem.Mouse.current.WarpCursorPosition(new Vector2(0, 0));
            }
        }

        /// <summary>
        /// Only a real change fires OnDeviceChanged and restores the saved cursor position;
        /// visibility is refreshed on every call.
        /// </summary>
        private void ActivateKeyboard()
        {
            if (_currentDevice != Device.Keyboard)
            {
                _currentDevice = Device.Keyboard;
                OnDeviceChanged.Invoke(_currentDevice);
                
                UnityEngine.InputSystem.Mouse.current.WarpCursorPosition(_lastKeyboardDeviceMousePosition);
            }

            UpdateMouseVisibility();
        }

        /// <summary>
        /// Can fire OnDeviceChanged twice in one call: once on leaving keyboard mode and again when
        /// the current gamepad's name differs from the stored one, as on the first gamepad use when
        /// no name is stored yet.
        /// </summary>
        private void ActivateGamepad()
        {
            if (_currentDevice != Device.GamePad)
            {
                _currentDevice = Device.GamePad;
                OnDeviceChanged.Invoke(_currentDevice);
            }
            
            if (_gamepadDeviceName != Gamepad.current.name)
            {
                _gamepadDeviceName = Gamepad.current.name;
                OnDeviceChanged.Invoke(_currentDevice);
            }

            UpdateMouseVisibility();
        }
    }
    
    /// <summary>
    /// Wraps one action map chosen by context; Ingame maps to the Player map, which is the map the
    /// duplicate check in S_InputData searches. The constructor disables the map, so each context
    /// starts off.
    /// </summary>
    [Serializable]
    public class S_InputContext
    {
        public InputActionMap ActionMap { get; protected set; }
        public InputContext Context { get; protected set; }
        public InputAction[] Actions { get; protected set; }

        public S_InputContext(S_PlayerInputActions inputActions, InputContext context)
        {
            Context = context;

            switch (context)
            {
                case InputContext.MainMenu:
                    ActionMap = inputActions.MainMenu;
                    break;
                
                case InputContext.Ingame:
                    ActionMap = inputActions.Player;
                    break;
                
                case InputContext.PauseMenu:
                    ActionMap = inputActions.PauseMenu;
                    break;
                
                case InputContext.IngameRewards:
                    ActionMap = inputActions.IngameRewards;
                    break;
                
                case InputContext.IngameDialogs:
                    ActionMap = inputActions.IngameDialogs;
                    break;
                
                case InputContext.IngamePopup:
                    ActionMap = inputActions.IngamePopup;
                    break;
                
                case InputContext.Shop:
                    ActionMap = inputActions.Shop;
                    break;
                
                case InputContext.VirtualKeyboard:
                    ActionMap = inputActions.VirtualKeyboard;
                    break;
                
                case InputContext.Ruin:
                    ActionMap = inputActions.Ruin;
                    break;
            }
            
            Disable();
        }

        public void Enable()
        {
            ActionMap.Enable();
        }

        public void Disable()
        {
            ActionMap.Disable();
        }
    }
}
