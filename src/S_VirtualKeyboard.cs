/*
 * Runs an on-screen keyboard for typing a profile name with directional input. Init stores the
 * profile selection screen, initializes every button and selects the first, so it must run before
 * showing and needs a non-empty button list. ShowKeyboard and HideKeyboard swap the input
 * subscriptions between this keyboard and the profile selection, so only one of them reacts to a
 * press. Directional actions move the selection to the nearest button in that direction. Key
 * buttons report back through AddCharacter to append text, confirm the profile or delete the last
 * character.
 */
using System;
using System.Collections.Generic;
using CyroRia.MainMenu;
using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class S_VirtualKeyboard : MonoBehaviour
{
    [SerializeField] 
    private TMPro.TMP_InputField inputField;
    
    [SerializeField] 
    private S_UI_FadeInOut keyboardHolder;
    
    [SerializeField] 
    private List<S_UI_VirtualKeyboardButton> _availableButtons;
    
    private bool isActive;

    private S_UI_VirtualKeyboardButton _currentlySellectedButton;

    private UnityEvent onHide = new UnityEvent();
    private UnityEvent onShow = new UnityEvent();

    private S_MM_ProfileSelection profileSelection;

    public bool IsActive => isActive;

    public UnityEvent OnHide => onHide;
    public UnityEvent OnShow => onShow;

    public void Init(S_MM_ProfileSelection profileSelection)
    {
        this.profileSelection = profileSelection;
            
        foreach (var button in _availableButtons)
        {
            button.InitButton();
        }

        _currentlySellectedButton = _availableButtons[0];
        _currentlySellectedButton.Select();
    }

    public void ClickKey(InputAction.CallbackContext context)
    {
        _currentlySellectedButton.ClickButton();
    }
    
    public void ShowKeyboard()
    {
        S_InputManager.SwitchContext(InputContext.VirtualKeyboard);

        AddInput();

        isActive = true;
        
        keyboardHolder.FadeIn();

        // Profile selection drops its own bindings while the keyboard is open and gets them back
        // in HideKeyboard.
        profileSelection.RemoveInput();
        
        onShow.Invoke();
    }
    
    public void HideKeyboard(bool _creatingNewProfile)
    {
        // While a new profile is being created, the context goes to None instead of back to the
        // main menu.
        if (_creatingNewProfile)
        {
            S_InputManager.SwitchContext(InputContext.None);
        }
        else
        {
            S_InputManager.SwitchContext(InputContext.MainMenu);
        }
        
        RemoveInput();
        
        isActive = false;
       
        keyboardHolder.FadeOut();

        profileSelection.AddInput();
         
        onHide.Invoke();
    }
    
    /// <summary>
    /// Must be paired with RemoveInput: each extra call adds another subscription, so one press
    /// would run its handler twice.
    /// </summary>
    public void AddInput()
    {
        S_InputManager.VirtualKeyboardContext.Up.performed += ButtonUp;
        S_InputManager.VirtualKeyboardContext.Down.performed += ButtonDown;
        S_InputManager.VirtualKeyboardContext.Left.performed += ButtonLeft;
        S_InputManager.VirtualKeyboardContext.Right.performed += ButtonRight;
        S_InputManager.VirtualKeyboardContext.Submit.performed += ClickKey;
        S_InputManager.VirtualKeyboardContext.Clear.performed += ClearInputField;
        S_InputManager.VirtualKeyboardContext.Caps.performed += CapsLock;
        S_InputManager.VirtualKeyboardContext.Backspace.performed += Backspace;
        S_InputManager.VirtualKeyboardContext.Close.performed += Cancel;
    }

    public void RemoveInput()
    {
        S_InputManager.VirtualKeyboardContext.Up.performed -= ButtonUp;
        S_InputManager.VirtualKeyboardContext.Down.performed -= ButtonDown;
        S_InputManager.VirtualKeyboardContext.Left.performed -= ButtonLeft;
        S_InputManager.VirtualKeyboardContext.Right.performed -= ButtonRight;
        S_InputManager.VirtualKeyboardContext.Submit.performed -= ClickKey;
        S_InputManager.VirtualKeyboardContext.Clear.performed -= ClearInputField;
        S_InputManager.VirtualKeyboardContext.Caps.performed -= CapsLock;
        S_InputManager.VirtualKeyboardContext.Backspace.performed -= Backspace;
        S_InputManager.VirtualKeyboardContext.Close.performed -= Cancel;
    }
    
    private void Backspace(InputAction.CallbackContext context)
    {
        BackspaceInternal();
    }
    
    private void Cancel(InputAction.CallbackContext context)
    {
        // Close leaves the cancelling to the profile selection screen rather than hiding the
        // keyboard here.
        profileSelection.CancelNewProfile();
    }

    private void CapsLock(InputAction.CallbackContext context)
    {
        // CapsLock is sent to every button rather than kept as state in this class.
        foreach (var button in _availableButtons)
        {
            button.CapsLock();
        }
    }

    private void ClearInputField(InputAction.CallbackContext context)
    {
        inputField.text = "";
    }

    public void AddCharacter(string buttonValue, int keyType)
    {
        // keyType 0 appends the key's text, 1 confirms the new profile and 2 deletes one
        // character; other values do nothing.
        if (keyType == 0)
        {
            inputField.text += buttonValue;
            // The caret moves to the end so typing continues after the new character.
            inputField.caretPosition = inputField.text.Length;
        }
        else if (keyType == 1)
        {
            profileSelection.ConfirmNewProfile();
        }
        else if (keyType == 2)
        {
            BackspaceInternal();
        }
    }

    private void BackspaceInternal()
    {
        // An empty field is left alone; otherwise the last character goes, so "Ab" becomes "A"
        // with the caret at the end.
        if (inputField.text.Length > 0)
        {
            inputField.text = inputField.text.Substring(0, inputField.text.Length - 1);

            inputField.caretPosition = inputField.text.Length;
        }
    }

    void ButtonDown(InputAction.CallbackContext context)
    {
        SelectClosestButton(Vector2.down);
    }

    void ButtonUp(InputAction.CallbackContext context)
    {
        SelectClosestButton(Vector2.up);
    }

    void ButtonLeft(InputAction.CallbackContext context)
    {
        SelectClosestButton(Vector2.left);
    }

    void ButtonRight(InputAction.CallbackContext context)
    {
        SelectClosestButton(Vector2.right);
    }

    void SelectClosestButton(Vector2 direction)
    {
        // Navigation is ignored while the keyboard is inactive or its object is disabled, and when
        // there are no buttons.
        if (!isActive)
        {
            return;
        }
        
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (_availableButtons == null || _availableButtons.Count == 0)
        {
            return;
        }

        // start with the current position
        var referencePosition = _availableButtons[0].Transform.position;

        // Distances are measured from the selected button, falling back to the first button when
        // nothing is selected.
        if (_currentlySellectedButton != null)
        {
            referencePosition = _currentlySellectedButton.Transform.position;
        }

        // what we want to get
        S_UI_VirtualKeyboardButton bestButton = null;

        // we will evaluate how good each button is
        var bestScore = Mathf.Infinity;

        for (int i = 0; i < _availableButtons.Count; i++)
        {
            if (_availableButtons == null)
            {
                _availableButtons.RemoveAt(i);
                i--;
            }
        }
        
        // check buttons
        foreach (var button in _availableButtons)
        {
            // skip missing buttons and the current button
            if (button.Equals(null))
            {
                continue;
            }
                
            // The selected button is never a candidate, so a press moves away from it or does
            // nothing.
            if (_currentlySellectedButton == button)
                continue;

            // direction vector from reference to this button
            var vectorToButton = button.Transform.position - referencePosition;

            // normalized projection on the direction we want to go
            var normalizedDot = Vector3.Dot(vectorToButton.normalized, direction);

            // skip anything that is too far off the requested direction
            if (normalizedDot < 0.5f)
                continue;

            // penalize buttons that are more to the sides
            normalizedDot *= normalizedDot;

            // a combination of distance and angle
            var score = vectorToButton.magnitude / normalizedDot;

            // bettter than previous? GOAAAL
            if (score < bestScore)
            {
                // Candidates must lie within 60 degrees of the direction (a dot of at least 0.5),
                // and the score is the distance divided by the squared dot; a button 100 away
                // straight ahead scores 100, while one 80 away at 45 degrees scores 80 / 0.5 =
                // 160, so the straight one wins.
                bestScore = score;
                bestButton = button;
            }
        }

        // do we have a button to select?
        if (bestButton != null)
        {
            //if we have a currently selected button then deselect previous button
            if (_currentlySellectedButton != null)
            {
                // Only reached when a button qualified; with none in that direction the selection
                // stays as it was. The previous choice is deselected before the new one is
                // selected below.
                _currentlySellectedButton.Deselect();
            }
            
            //if we don't have a currently selected button
            else
            {
                // With no current selection, the first button, which Init selected, is deselected
                // instead.
                _currentlySellectedButton = _availableButtons[0];
                _currentlySellectedButton.Deselect();
            }

            bestButton.Select();
            _currentlySellectedButton = bestButton;
        }
    }
}
