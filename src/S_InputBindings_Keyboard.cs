using System;
using CyroRia.MainMenu;
using CyroRia.PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class S_InputBindings_Keyboard : MonoBehaviour
{
    [SerializeField] private InputActionReference actionReference;
    [SerializeField] private bool excludeMouse;
    [Range(0, 10)] [SerializeField] private int selectedBinding;
    [SerializeField] private InputBinding.DisplayStringOptions displayStringOptions;
    [SerializeField] private Device requiredDevice;
    [Header("Binding info - Do Not edit!")]
    [SerializeField] private InputBinding inputBinding;
    [SerializeField] public int bindingIndex;
    private string actionName;
    [Header("UI")]
    [SerializeField] private TextMeshProUGUI bindingText;
    [SerializeField] private TextMeshProUGUI actionText;
    [SerializeField] private S_MM_Button rebindButton;
    [SerializeField] private string actionNameOverride;

    private S_MM_InputBinding m_inputBinding;
    
    private void OnValidate()
    {
        if (actionReference == null)
        {
            return;
        }

        GetBindingInfo();
        UpdateUI();
    }

    public void InitButton(S_MM_InputBinding m_inputBinding)
    {
        rebindButton.Button.onClick.AddListener(delegate { DoRebind(); });
        this.m_inputBinding = m_inputBinding;
        if (actionReference != null)
        {
            if (actionReference.asset != null)
            {
                actionName = actionReference.action.name;
            }

            S_InputManager.InputData.LoadBindingOverride(actionName);
            GetBindingInfo();
            UpdateUI();
        }

        S_InputManager.InputData.rebindComplete += UpdateUI;
        S_InputManager.InputData.rebindCanceled += UpdateUI;
    }

    // OnDisable drops these listeners, so they are added back (once) each time the entry is shown:
    // a panel hidden once (the settings open on another tab) still follows rebinds when shown again.
    private void OnEnable()
    {
        if (S_InputManager._instance == null)
        {
            return;
        }

        S_InputManager.InputData.rebindComplete -= UpdateUI;
        S_InputManager.InputData.rebindComplete += UpdateUI;
        S_InputManager.InputData.rebindCanceled -= UpdateUI;
        S_InputManager.InputData.rebindCanceled += UpdateUI;
    }

    private void OnDisable()
    {
        if (S_InputManager.InputData != null)
        {
            S_InputManager.InputData.rebindComplete -= UpdateUI;
            S_InputManager.InputData.rebindCanceled -= UpdateUI;
        }
    }

    private void GetBindingInfo()
    {
        if (actionReference.asset != null)
        {
            actionName = actionReference.action.name;
        }

        if (actionReference.action.bindings.Count > selectedBinding)
        {
            inputBinding = actionReference.action.bindings[selectedBinding];
            bindingIndex = selectedBinding;
        }
    }

    private void DoRebind()
    {
        if (requiredDevice == S_InputManager.CurrentDevice)
        {
            S_InputManager.InputData.StartRebind(this, actionName, bindingIndex, bindingText, excludeMouse,
                requiredDevice);
        }
    }

    public void RemoveBindingOverride()
    {
        // Saves the file without this binding, keeping the other saved bindings.
        S_InputManager.InputData.RemoveBindingOverride(actionName, bindingIndex);
    }

    public void UpdateUI()
    {
        if (actionText != null)
        {
            actionText.text = actionNameOverride != string.Empty ? actionNameOverride : actionName;
        }

        if (bindingText != null)
        {
            if (Application.isPlaying)
            {
                if (S_InputManager._instance == null)
                {
                    return;
                }

                bindingText.text =
                    S_InputManager.InputData.GetBindingDisplayString(actionName, bindingIndex);
            }
            else
            {
                bindingText.text = actionReference.action.GetBindingDisplayString(bindingIndex);
            }
        }
    }

    public S_MM_Button Button => rebindButton;
}
