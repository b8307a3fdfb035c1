using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;

namespace CyroRia
{
    public class S_UI_Hotkey : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _hotkeyLabel;
        [SerializeField] private Image _hotkeyImage;
        [SerializeField] private bool _hotkeyNotAvailableForKeyboardAnMouse;
        [SerializeField] private bool _blockShowOnGamepadSwitch;

        [SerializeField] private Sprite Return;
        [SerializeField] private Sprite Space;
        [SerializeField] private Sprite LeftClick;
        [SerializeField] private Sprite RightClick;
        [SerializeField] private Sprite LeftShift;

        [Space]
        [SerializeField] private Sprite GamepadStart;
        [SerializeField] private Sprite GamepadSelect;
        
        [Space]
        [SerializeField] private Sprite PS_X;
        [SerializeField] private Sprite PS_Circle;
        [SerializeField] private Sprite PS_Square;
        [SerializeField] private Sprite PS_Triangle;

        [SerializeField] private bool _isIngameBinding;

        [Space]
        [Header("Input Data")]
        [SerializeField] private InputActionReference _defaultAction;
        [Range(0, 10)]
        [SerializeField] private int selectedBindingKeyboard;
        [Range(0, 10)]
        [SerializeField] private int selectedBindingGamepad;
        [SerializeField] private InputBinding.DisplayStringOptions keyboardStringOptions;
        [SerializeField] private InputBinding.DisplayStringOptions gamepadStringOptions;

        [Header("Binding info - Do Not edit!")]

        [Header("Keyboard")]
        [SerializeField] private InputBinding inputBindingKeyboard;
        [SerializeField] public int bindingIndexKeyboard;

        [Header("Gamepad")]
        [SerializeField] private InputBinding inputBindingGamepad;
        [SerializeField] public int bindingIndexGamepad;

        private string actionName;


        private const string GAMEPAD                        = "Gamepad";
        private const string XINPUT_CONTROLLER_WINDOWS      = "XInputControllerWindows";
        private const string KEYBOARD                       = "Keyboard";
        private const string MOUSE                          = "Mouse";
        private const string Dual_Shock_4GamepadHID         = "DualShock4GamepadHID";
        private const string Dual_Shock_3GamepadHID         = "DualShock3GamepadHID";
        private const string Dual_Sense                     = "DualSenseGamepadHID";

        private const string GAMEPAD_BUTTON_EAST            = "buttonEast";
        private const string GAMEPAD_BUTTON_WEST            = "buttonWest";
        private const string GAMEPAD_BUTTON_SOUTH           = "buttonSouth";
        private const string GAMEPAD_BUTTON_NORTH           = "buttonNorth";
        private const string GAMEPAD_START                  = "start";
        private const string GAMEPAD_SELECT                 = "select";
        private const string GAMEPAD_LEFT_SHOULDER          = "leftShoulder";
        private const string GAMEPAD_RIGHT_SHOULDER         = "rightShoulder";
        private const string GAMEPAD_LEFT_TRIGGER           = "leftTrigger";
        private const string GAMEPAD_RIGHT_TRIGGER          = "rightTrigger";

        private const string KEYBOARD_DELETE                = "delete";
        private const string KEYBOARD_ENTER                 = "enter";
        private const string KEYBOARD_ESCAPE                = "escape";
        private const string KEYBOARD_SPACE                 = "space";
        private const string KEYBOARD_LEFT_SHIFT            = "shift";
        private const string KEYBOARD_TAB                   = "tab";
        private const string KEYBOARD_LEFT_ALT              = "leftAlt";
        private const string KEYBOARD_E                     = "e";
        private const string KEYBOARD_F                     = "f";
        private const string KEYBOARD_R                     = "r";
        private const string KEYBOARD_C                     = "c";
        private const string KEYBOARD_Q                     = "q";
        private const string KEYBOARD_X                     = "x";
        private const string KEYBOARD_1                     = "1";
        private const string KEYBOARD_2                     = "2";
        private const string KEYBOARD_3                     = "3";
        private const string KEYBOARD_4                     = "4";
        private const string DEL                            = "Del";
        private const string LEFT_BUTTON                    = "lmb";
        private const string RIGHT_BUTTON                   = "rmb";
        private const string E                              = "E";
        private const string F                              = "F";
        private const string R                              = "R";
        private const string C                              = "c";
        private const string Q                              = "Q";
        private const string ESC                            = "Esc";
        private const string TAB                            = "Tab";
        private const string ALT                            = "Alt";
        private const string A                              = "A";
        private const string B                              = "B";
        private const string X                              = "X";
        private const string Y                              = "Y";
        private const string RT                             = "RT";
        private const string LT                             = "LT";
        private const string RB                             = "RB";
        private const string LB                             = "LB";
        private const string ERROR                          = "Err";

        private bool _subscribedToDeviceChanged;
        private InputAction _action;

        // ************* Lifecycle functions
        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateDevice);
            S_InputManager.InputData.OnActionChanged.RemoveListener(RefreshHotkey);
        }

        private void OnValidate()
        {
            if (_defaultAction == null)
                return;

            if (_isIngameBinding)
                GetBindingInfo();
        }

        private void Start()
        {
            if (_isIngameBinding)
                GetBindingInfo();

            if (!_subscribedToDeviceChanged)
            {
                _subscribedToDeviceChanged = true;
                
                S_InputManager.OnDeviceChanged.AddListener(UpdateDevice);
                S_InputManager.InputData.OnActionChanged.AddListener(RefreshHotkey);
            }
            
            
            if(_defaultAction != null)
                ShowHotkey(_defaultAction, _isIngameBinding);
        }

        private void OnEnable()
        {
            UpdateDevice(S_InputManager.CurrentDevice);
        }

        // *************** Miscalenous function
        private void UpdateDevice(Device newDevice)
        {
            ShowHotkey(_action, _isIngameBinding);
        }

        private void GetBindingInfo()
        {
            if(_defaultAction.asset != null)
                actionName =_defaultAction.action.name;
            
            if (_defaultAction.action.bindings.Count > selectedBindingKeyboard)
            {
                inputBindingKeyboard = _defaultAction.action.bindings[selectedBindingKeyboard];
                bindingIndexKeyboard = selectedBindingKeyboard;
            }
            if (_defaultAction.action.bindings.Count > selectedBindingGamepad)
            {
                inputBindingGamepad = _defaultAction.action.bindings[selectedBindingGamepad];
                bindingIndexGamepad = selectedBindingGamepad;
            }

        }

        public void RefreshHotkey()
        {
            if (_defaultAction != null)
                ShowHotkey(_defaultAction, _isIngameBinding);
        }

        public void ShowHotkey(string actionName, int inputBindingIndexGamepad, int inputBindingIndexKeyboard)
        {
            int index = 0;
            string hotkeyText = string.Empty;

            _hotkeyImage.sprite = null;
            if (S_InputManager.CurrentDevice == Device.Keyboard)
            {
                index = inputBindingIndexKeyboard;

                hotkeyText = S_InputManager.InputData.GetBindingDisplayString(actionName, index);

            }
            else
            {
                index = inputBindingIndexGamepad;

                hotkeyText = S_InputManager.InputData.GetBindingDisplayString(actionName, index);
            }

            _hotkeyLabel.text = hotkeyText;
            if(S_InputManager.CurrentDevice == Device.Keyboard)
                _hotkeyLabel.color = Color.white;
            else if (S_InputManager.CurrentDevice == Device.GamePad)
            {
                if (hotkeyText == "A") _hotkeyLabel.color = S_InputManager.ColorA;
                else if (hotkeyText == "B") _hotkeyLabel.color = S_InputManager.ColorB;
                else if (hotkeyText == "X") _hotkeyLabel.color = S_InputManager.ColorX;
                else if (hotkeyText == "Y") _hotkeyLabel.color = S_InputManager.ColorY;
            }
                

            switch (hotkeyText.ToLower())
            {
                case KEYBOARD_SPACE:
                    _hotkeyImage.sprite = Space;
                    break;
                case LEFT_BUTTON:
                    _hotkeyImage.sprite = LeftClick;
                    break;
                case RIGHT_BUTTON:
                    _hotkeyImage.sprite = RightClick;
                    break;
                case GAMEPAD_START:
                    _hotkeyImage.sprite = GamepadStart;
                    break;
                case GAMEPAD_SELECT:
                    _hotkeyImage.sprite = GamepadSelect;
                    break;
                case KEYBOARD_LEFT_SHIFT:
                    _hotkeyImage.sprite = LeftShift;
                    break;
                case "triangle":
                    _hotkeyImage.sprite = PS_Triangle;
                    break;
                case "cross":
                    _hotkeyImage.sprite = PS_X;
                    break;
                case "circle":
                    _hotkeyImage.sprite = PS_Circle;
                    break;
                case "square":
                    _hotkeyImage.sprite = PS_Square;
                    break;
                default:
                    _hotkeyImage.sprite = null;
                    break;
            }

            if (_hotkeyImage.sprite != null)
            {
                _hotkeyLabel.gameObject.SetActive(false);
                _hotkeyImage.gameObject.SetActive(true);
            }
            else
            {
                _hotkeyLabel.gameObject.SetActive(true);
                _hotkeyImage.gameObject.SetActive(false);
            }
        }

        public void ShowHotkey(InputAction action, bool isIngameBinding = false)
        {
            
            if (isIngameBinding)
            {
                ShowHotkey(_defaultAction.action.name, bindingIndexGamepad, bindingIndexKeyboard);
                return;
            }

            if (action == null)
            {
                Debug.LogWarning("Action is null: " + gameObject.name);
                return;
            }
            
            _action = action;    //Save last action for device change updates

            if (_hotkeyNotAvailableForKeyboardAnMouse)
                gameObject.SetActive(S_InputManager.CurrentDevice == Device.GamePad && !_blockShowOnGamepadSwitch);

            if (!_blockShowOnGamepadSwitch && !gameObject.activeSelf)
                return;

            string keyboardIcon = string.Empty;
            Sprite keyboardSprite = null;

            _hotkeyLabel.color = Color.white;
            

            for (int i = 0; i < action.bindings.Count; i++)
            {
                action.GetBindingDisplayString(i, out string deviceLayoutName, out string controlPath);
                
                switch (deviceLayoutName)
                {
                    case XINPUT_CONTROLLER_WINDOWS:
                    case GAMEPAD:
                        
                        if(S_InputManager.CurrentDevice == Device.Keyboard)
                            continue;
                        
                        switch (controlPath)
                        {
                            case GAMEPAD_BUTTON_EAST:
                                keyboardIcon = B;
                                _hotkeyLabel.color = S_InputManager.ColorB;
                                break;
                            
                            case GAMEPAD_BUTTON_SOUTH:
                                keyboardIcon = A;
                                _hotkeyLabel.color = S_InputManager.ColorA;
                                break;
                            
                            case GAMEPAD_BUTTON_WEST:
                                keyboardIcon = X;
                                _hotkeyLabel.color = S_InputManager.ColorX;
                                break;
                            
                            case GAMEPAD_BUTTON_NORTH:
                                keyboardIcon = Y;
                                _hotkeyLabel.color = S_InputManager.ColorY;
                                break;
                            
                            case GAMEPAD_RIGHT_TRIGGER:
                                keyboardIcon = RT;
                                break;
                            
                            case GAMEPAD_LEFT_TRIGGER:
                                keyboardIcon = LT;
                                break;
                            
                            case GAMEPAD_LEFT_SHOULDER:
                                keyboardIcon = LB;
                                break;
                            
                            case GAMEPAD_RIGHT_SHOULDER:
                                keyboardIcon = RB;
                                break;
                            
                            case GAMEPAD_START:
                                keyboardSprite = GamepadStart;
                                break;
                            
                            case GAMEPAD_SELECT:
                                keyboardSprite = GamepadSelect;
                                break;
                            
                            default:
                                keyboardIcon = ERROR;
                                Debug.LogWarning(action.bindings[i].effectivePath + " not covered by hotkey script");
                                break;
                        }
                        
                        break;
                    
                    case Dual_Shock_4GamepadHID:
                    case Dual_Shock_3GamepadHID:
                    case Dual_Sense:

                        if (S_InputManager.CurrentDevice == Device.Keyboard)
                            continue;
                        
                        switch (controlPath)
                        {
                            case GAMEPAD_BUTTON_EAST:
                                keyboardSprite = PS_Circle;
                                break;
                            
                            case GAMEPAD_BUTTON_SOUTH:
                                keyboardSprite = PS_X;
                                break;
                            
                            case GAMEPAD_BUTTON_WEST:
                                keyboardSprite = PS_Square;
                                break;
                            
                            case GAMEPAD_BUTTON_NORTH:
                                keyboardSprite = PS_Triangle;
                                break;
                            
                            case GAMEPAD_RIGHT_TRIGGER:
                                keyboardIcon = "R2";
                                break;
                            
                            case GAMEPAD_LEFT_TRIGGER:
                                keyboardIcon = "L2";
                                break;
                            
                            case GAMEPAD_LEFT_SHOULDER:
                                keyboardIcon = "L1";
                                break;
                            
                            case GAMEPAD_RIGHT_SHOULDER:
                                keyboardIcon = "R1";
                                break;
                            
                            case "options":
                            case GAMEPAD_START:
                                keyboardIcon = "Opt";
                                break;
                            
                            case GAMEPAD_SELECT:
                                keyboardIcon = "Shr";
                                break;
                            
                            default:
                                keyboardIcon = ERROR;
                                Debug.LogWarning(action.bindings[i].effectivePath + " not covered by hotkey script");
                                break;
                        }

                        break;

                    case KEYBOARD:

                        if (S_InputManager.CurrentDevice == Device.GamePad)
                            continue;
                        
                        switch (controlPath)
                        {
                            case KEYBOARD_DELETE:
                                keyboardIcon = DEL;
                                break;
                            
                            case KEYBOARD_E:
                                keyboardIcon = E;
                                break;
                            
                            case KEYBOARD_F:
                                keyboardIcon = F;
                                break;
                            
                            case KEYBOARD_ENTER:
                                keyboardSprite = Return;
                                break;
                            
                            case KEYBOARD_ESCAPE:
                                keyboardIcon = ESC;
                                break;
                            
                            case KEYBOARD_SPACE:
                                keyboardSprite = Space;
                                break;
                            
                            case KEYBOARD_LEFT_ALT:
                                keyboardIcon = ALT;
                                break;
                            
                            case KEYBOARD_R:
                                keyboardIcon = R;
                                break;
                            
                            case KEYBOARD_C:
                                keyboardIcon = C;
                                break;
                            
                            case KEYBOARD_Q:
                                keyboardIcon = Q;
                                break;
                            
                            case KEYBOARD_TAB:
                                keyboardIcon = TAB;
                                break;
                            
                            case KEYBOARD_X:
                                keyboardIcon = X;
                                break;
                            
                            case KEYBOARD_1:
                                keyboardIcon = "1";
                                break;
                            
                            case KEYBOARD_2:
                                keyboardIcon = "2";
                                break;
                            
                            case KEYBOARD_3:
                                keyboardIcon = "3";
                                break;
                            
                            case KEYBOARD_4:
                                keyboardIcon = "4";
                                break;
                            
                            default:
                                keyboardIcon = ERROR;
                                Debug.LogWarning(action.bindings[i].effectivePath + " not covered by hotkey script");
                                break;
                        }

                        break;

                    case MOUSE:

                        if (S_InputManager.CurrentDevice == Device.GamePad)
                            continue;
                        
                        if (controlPath == "leftButton")
                            keyboardSprite = LeftClick;
                        else
                        {
                            keyboardIcon = ERROR;
                            Debug.LogWarning(action.bindings[i].effectivePath + " not covered by hotkey script");
                        }

                        break;

                    default:
                        keyboardIcon = ERROR;
                        Debug.LogWarning(deviceLayoutName + " not covered by hotkey script");
                        break;

                }
            }

            if (keyboardIcon != string.Empty)
            {
                _hotkeyLabel.text = (keyboardIcon);

                _hotkeyLabel.gameObject.SetActive(true);
                _hotkeyImage.sprite = null;
                _hotkeyImage.gameObject.SetActive(false);
            }
            else if(keyboardSprite != null)
            {
                _hotkeyLabel.text = (string.Empty);

                _hotkeyLabel.gameObject.SetActive(false);
                _hotkeyImage.sprite = keyboardSprite;
                _hotkeyImage.gameObject.SetActive(true);
            }
        }

        public InputAction BoundAction => _action;
    }
}
