/*
 * Drives one tutorial popup that shows a video clip, a localized description and an optional
 * hotkey hint. Init registers the component as the static instance that the static setup methods
 * write into, so Init must run before any setup call. Show pauses the run and moves input to the
 * popup context. Hide, reached through the popup's Confirm action, resumes the run and returns
 * input to the ingame context. The device-dependent setup picks the keyboard entry or the other
 * entry, and keeps re-picking on device changes until Hide removes that listener.
 */
using I2.Loc;
using CyroRia;
using CyroRia.PlayerInput;
using CyroRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.Video;

public class S_UI_Tutorial : MonoBehaviour
{
    [SerializeField] 
    private S_UI_FadeInOut _holder;
    
    [SerializeField] 
    private TextMeshProUGUI _descriptionText;
    
    [SerializeField] 
    private VideoPlayer _videoPlayer;

    [SerializeField] 
    private S_UI_Hotkey _hotkey;

    public bool Visible => _holder.Visible;

    private static S_UI_Tutorial instance;
    
    private string actionName;
    private int inputBindingGamepad;
    private int inputBindingKeyboard;

    private TutorialTypes _currentTutorialType;
    
    private UnityAction<Device> _deviceChangedAction;
    
    public void Init()
    {
        instance = this;
        
        // Confirm in the popup context closes the tutorial, and OnDestroy removes this handler
        // again.
        S_InputManager.IngamePopupContext.Confirm.performed += onConfirmed;
    }

    private void OnDestroy()
    {
        S_InputManager.IngamePopupContext.Confirm.performed -= onConfirmed;
    }
    
    public static void SetupTutorial(VideoClip clip, string descriptionLocalizationKey, string actionName,
        int inputBindingGamepad, int inputBindingKeyboard, bool hasHotkey)
    {
        // With no action the hotkey widget is hidden, and binding data is stored only when it is
        // shown, for UpdateHotkey to redraw later.
        instance._hotkey.gameObject.SetActive(hasHotkey);
        
        if (hasHotkey)
        {
            instance._hotkey.ShowHotkey(actionName, inputBindingGamepad, inputBindingKeyboard);
            
            instance.actionName = actionName;
            instance.inputBindingGamepad = inputBindingGamepad;
            instance.inputBindingKeyboard = inputBindingKeyboard;   
        }
            
        instance.SetDescription(descriptionLocalizationKey);
            
        instance.SetupVideo(clip);
    }
    
    public static void SetupTutorialDeviceDependent(VideoClip[] clips, string[] descriptionLocalizationKeys, string actionName,
        int inputBindingGamepad, int inputBindingKeyboard, bool hasHotkey)
    {
        // This type makes Show skip the hotkey listener, and makes Hide remove the device listener
        // added below instead.
        instance._currentTutorialType = TutorialTypes.TargetSelection;

        instance._hotkey.gameObject.SetActive(hasHotkey);
        
        if (hasHotkey)
        {
            instance._hotkey.ShowHotkey(actionName, inputBindingGamepad, inputBindingKeyboard);
            
            instance.actionName = actionName;
            instance.inputBindingGamepad = inputBindingGamepad;
            instance.inputBindingKeyboard = inputBindingKeyboard;   
        }
        
        UpdateTutorial(S_InputManager.CurrentDevice, descriptionLocalizationKeys, clips);

        // The lambda is kept in a field because RemoveListener needs the same delegate instance,
        // and a fresh lambda in Hide would not match.
        instance._deviceChangedAction = (Device device) => { UpdateTutorial(device, descriptionLocalizationKeys, clips); };
        
        S_InputManager.OnDeviceChanged.AddListener(instance._deviceChangedAction);
    }
    
    private static void UpdateTutorial(Device device, string[] descriptionLocalizationKeys, VideoClip[] clips)
    {
        // Keyboard maps to entry 0 and any other device to entry 1, so both arrays need at least
        // two items; a gamepad reads clips[1] and descriptionLocalizationKeys[1].
        var index = device == Device.Keyboard ? 0 : 1;
        
        instance.SetDescription(descriptionLocalizationKeys[index]);
        instance.SetupVideo(clips[index]);
    }

    public void SetupVideo(VideoClip clip)
    {
        _videoPlayer.clip = clip;
        // Play is started from the prepareCompleted callback because the clip has to finish
        // preparing first.
        _videoPlayer.prepareCompleted += (VideoPlayer source) => { _videoPlayer.Play(); };
        _videoPlayer.Prepare();
    }

    private void onConfirmed(InputAction.CallbackContext callback)
    {
        Hide();
    }

    public void Show()
    {
        S_RunManager.Pause();
        S_InputManager.SwitchContext(InputContext.IngamePopup);

        // Show and Hide both branch on _currentTutorialType, so it has to stay the same between
        // them or the wrong listener is removed.
        if (_currentTutorialType != TutorialTypes.TargetSelection)
        {
            S_InputManager.OnDeviceChanged.AddListener(UpdateHotkey);
        }
        
        _holder.FadeIn();
    }

    public void Hide()
    {
        if (_currentTutorialType == TutorialTypes.TargetSelection)
        {
            S_InputManager.OnDeviceChanged.RemoveListener(_deviceChangedAction);
        }
        else if (_currentTutorialType != TutorialTypes.TargetSelection)
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateHotkey);
        }
        
        S_RunManager.Resume();
        S_InputManager.SwitchContext(InputContext.Ingame);
        
        _videoPlayer.Stop();

        _holder.FadeOut();
    }

    private void UpdateHotkey(Device currentDevice)
    {
        if (currentDevice == Device.Keyboard)
        {
            instance._hotkey.ShowHotkey(actionName, inputBindingGamepad, inputBindingKeyboard);
        }
        else
        {
            instance._hotkey.ShowHotkey(actionName, inputBindingGamepad, inputBindingKeyboard);
        }
    }

    public void SetDescription(string key)
    {
        _descriptionText.text = LocalizationManager.GetTranslation(key);
    }

    private void OnDisable()
    {
        _videoPlayer.Stop();

        _currentTutorialType = TutorialTypes.None;
    }
}
