/*
 * Switches the controls settings page between keyboard and gamepad panels. ShowControls hooks the
 * two tab buttons, and each handler shows its panel, hides the other and records the current
 * context.
 */
using System;
using CyroRia.MainMenu;
using UnityEngine;

public class S_UI_SettingsControl : MonoBehaviour
{
    [SerializeField] private ControlElements keyboardControlElements;
    [SerializeField] private ControlElements gamepadControlElements;

    [SerializeField] private S_MM_Button keyboardButton;
    [SerializeField] private S_MM_Button gamepadButton;

    private ControlContext currentContext;

    private S_MM_Settings settings;
    
    
    public void Init(S_MM_Settings settings)
    {
        this.settings = settings;
    }

    public void ShowControls()
    {
        // Neither panel is shown or hidden here; that happens only after a tab button is clicked.
        keyboardButton.Button.onClick.AddListener(SetKeyboardContext);
        gamepadButton.Button.onClick.AddListener(SetGamepadContext);
    }

    public void SetKeyboardContext()
    {
        keyboardControlElements.controls.SetActive(true);
        gamepadControlElements.controls.SetActive(false);
        currentContext = ControlContext.Keyboard;
    }

    public void SetGamepadContext()
    {
        gamepadControlElements.controls.SetActive(true);
        keyboardControlElements.controls.SetActive(false);
        currentContext = ControlContext.Gamepad;
    }
}

/// <summary>
/// Serializable so the inspector can assign a context and the root object of its controls panel.
/// </summary>
[Serializable]
public class ControlElements
{
    public ControlContext context;
    public GameObject controls;
}
