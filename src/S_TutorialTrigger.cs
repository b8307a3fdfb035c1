using CyroRia;
using CyroRia.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Video;

public class S_TutorialTrigger : MonoBehaviour
{
    [SerializeField] 
    private TutorialTypes _tutorialType;
    
    [SerializeField]
    private VideoClip[] _videoClips;
    [SerializeField] 
    private string[] _descriptionLocalizationKeys;

    [Space, Header("Input Data")] 
    [SerializeField] private InputActionReference _inputAction;
    
    [Range(0,10)]
    [SerializeField]
    private int selectedBindingKeyboard;
    
    [Range(0,10)]
    [SerializeField]
    private int selectedBindingGamepad;
    
    [SerializeField]
    private InputBinding.DisplayStringOptions keyboardStringOptions;
    
    [SerializeField]
    private InputBinding.DisplayStringOptions gamepadStringOptions;
    
    [Header("Binding info - Do Not edit!")]
    [Header("Keyboard")]
    [SerializeField]
    private InputBinding inputBindingKeyboard;
    [SerializeField]
    public int bindingIndexKeyboard;
    
    [Header("Gamepad")]
    [SerializeField]
    private InputBinding inputBindingGamepad;
    [SerializeField]
    public int bindingIndexGamepad;
    
    private string actionName;

    [Space]
    [SerializeField] 
    private string _consequenceOnCompletion;

    private void OnValidate()
    {
        if (_inputAction == null)
        {
            return;
        }
        
        GetBindingInfo();
    }
    
    private void Start()
    {
        GetBindingInfo();
    }

    private void GetBindingInfo()
    {
        if (_inputAction == null)
        {
            return;
        }
        
        if (_inputAction.asset != null)
        {
            actionName = _inputAction.action.name;
        }

        if (_inputAction.action.bindings.Count > selectedBindingKeyboard)
        {
            inputBindingKeyboard = _inputAction.action.bindings[selectedBindingKeyboard];

            bindingIndexKeyboard = selectedBindingKeyboard;
        }

        if (_inputAction.action.bindings.Count > selectedBindingGamepad)
        {
            inputBindingGamepad = _inputAction.action.bindings[selectedBindingGamepad];

            bindingIndexGamepad = selectedBindingGamepad;
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        if (!other.isTrigger && other.CompareTag("Player"))
        {
            var hasHotkey = true;

            if (_inputAction == null)
            {
                hasHotkey = false;
            }
            
            if (_tutorialType == TutorialTypes.TargetSelection)
            {
                S_UI_Tutorial.SetupTutorialDeviceDependent(_videoClips, _descriptionLocalizationKeys, actionName,
                    bindingIndexGamepad, bindingIndexKeyboard, hasHotkey);
            }
            else
            {
                S_UI_Tutorial.SetupTutorial(_videoClips[0], _descriptionLocalizationKeys[0], actionName,
                    bindingIndexGamepad, bindingIndexKeyboard, hasHotkey);
            }

            S_UI_IngameUI.OpenTutorial();

            S_AccountManager.AddConsequence(_consequenceOnCompletion);

            gameObject.SetActive(false);
        }
    }
}
