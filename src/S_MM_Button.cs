/*
 * Main-menu button that shows a hover visual while selected and plays menu sounds on hover and
 * click. It also hides its hotkey hint when the keyboard is the current input device. Selecting a
 * button deselects every other button in its group, so at most one button in a group is
 * highlighted at a time. Start subscribes to device changes from the input manager, and OnDestroy
 * removes that listener.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using CyroRia;
using CyroRia.Audio;
using CyroRia.PlayerInput;
using CyroRia.UI;
public class S_MM_Button : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISelectable
{
    [SerializeField] protected GameObject _hoveredVisuals = default;
    [SerializeField] protected bool _initiallyHovered;

    [SerializeField] protected bool _isActive = true;
    [SerializeField] protected S_MM_Button[] _buttonsGroup;

    [SerializeField] protected Button _button;

    [SerializeField] protected bool _dontSelectOnHover;

    [SerializeField] protected S_UI_Hotkey _hotkey;

    private bool _selected;

    /// <summary>
    /// Set by Select and Deselect, so Start does not overwrite a hover state set before this
    /// component's Start ran.
    /// </summary>
    private bool _hoveredSetAlready;

    protected virtual void Start()
    {
        if (!_hoveredSetAlready)
        {
            _hoveredVisuals.SetActive(_initiallyHovered);
        }

        // This handler only ever hides the hotkey. ShowControllerInput is the only method here
        // that shows it again.
        UpdateDisplayBasedOnInputDevice(S_InputManager.CurrentDevice);
        S_InputManager.OnDeviceChanged.AddListener(UpdateDisplayBasedOnInputDevice);
    }

    private void OnDestroy()
    {
        S_InputManager.OnDeviceChanged.RemoveListener(UpdateDisplayBasedOnInputDevice);
    }

    public void OverrideButtonGroup(S_MM_Button[] newGroup)
    {
        _buttonsGroup = newGroup;
    }

    public void InitHotkey(InputAction action)
    {
        if (_hotkey != null)
        {
            _hotkey.ShowHotkey(action);
        }
    }

    /// <summary>
    /// Keeps IsActive in step with the GameObject's own active state.
    /// </summary>
    public void SetActive(bool active)
    {
        _isActive = active;
        gameObject.SetActive(active);
    }

    private void UpdateDisplayBasedOnInputDevice(Device current)
    {
        if (current == Device.Keyboard)
        {
            HideControllerInput();
        }
    }

    public void HideControllerInput()
    {
        if (_hotkey != null)
        {
            _hotkey.gameObject.SetActive(false);
        }
    }

    public void ShowControllerInput()
    {
        if (_hotkey != null)
        {
            _hotkey.gameObject.SetActive(true);
        }
    }

    #region IPointerHandler

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        // With this flag set, pointer hover and exit do nothing, and selection changes only
        // through direct Select or Deselect calls.
        if (_dontSelectOnHover)
        {
            return;
        }

        Select();

        if (S_FMOD_MM_AudioManager.instance != null)
        {
            S_FMOD_MM_AudioManager.instance.PlayHover();
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (_dontSelectOnHover)
        {
            return;
        }

        Deselect();
    }

    /// <summary>
    /// A click here only plays a sound.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (S_FMOD_MM_AudioManager.instance != null)
        {
            S_FMOD_MM_AudioManager.instance.PlayButtonNormal();
        }
    }

    #endregion
    #region Setters

    public virtual void Select()
    {
        // A null or empty group means no other button is deselected.
        if (_buttonsGroup != null && _buttonsGroup.Length > 0)
        {
            foreach (S_MM_Button button in _buttonsGroup)
            {
                if (button != null)
                {
                    // Skips this button so that its own state is not reset during its own
                    // selection.
                    if (button != this)
                    {
                        button.Deselect();
                    }
                }
            }
        }

        // Hides the hotkey again when selected while the keyboard is active.
        UpdateDisplayBasedOnInputDevice(S_InputManager.CurrentDevice);

        _hoveredSetAlready = true;
        _hoveredVisuals.SetActive(true);
        _selected = true;
    }

    public virtual void Deselect()
    {
        // Deselect always hides the hotkey, whatever the current device.
        if (_hotkey != null)
        {
            _hotkey.gameObject.SetActive(false);
        }

        _hoveredSetAlready = true;
        _hoveredVisuals.SetActive(false);
        _selected = false;
    }

    #endregion
    #region Getters

    public Button Button => _button;

    public bool InitialyHovered => _initiallyHovered;

    public virtual bool IsActive => _isActive;

    public virtual bool Selected => _selected;

    /// <summary>
    /// The as cast yields null if this object has no RectTransform.
    /// </summary>
    public RectTransform Transform => transform as RectTransform;

    #endregion
}
