/*
 * Runs the key-binding settings panel. Init must be called first: it builds one button list for
 * the keyboard entries and one for the gamepad entries, adds the shared reset button to both, and
 * hands SwitchPanel to the nav bar as its tab callback. SwitchPanel shows one category element and
 * picks the matching button list, which the settings panel then reads through GetActiveButtons.
 * The Toggle action cycles tabs while IsActive is true. Device changes deselect every active
 * button and reselect the tracked one when a gamepad is in use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CyroRia.Audio;
using CyroRia.MainMenu;
using static UnityEngine.InputSystem.InputAction;
using UnityEngine.Events;
using CyroRia.PlayerInput;

public class S_MM_InputBinding : MonoBehaviour
{
    /// <summary>
    /// Both lists hold S_InputBindings_Keyboard entries; the second list is treated as the gamepad
    /// set.
    /// </summary>
    [SerializeField] List<S_InputBindings_Keyboard> keyboardInputBindings;
    [SerializeField] List<S_InputBindings_Keyboard> gamepadInputBindings;

    [Header("NavBar")]
    [SerializeField] private S_UI_KeybindingNavBar _bindingNavBar;
    /// <summary>
    /// Indices into this array are the category indices used by the nav bar, SwitchPanel and
    /// NextTabButton.
    /// </summary>
    [SerializeField] private KeyBindingElement[] _keybindingCategories;

    [SerializeField] private GameObject keyboardHolder;
    [SerializeField] private GameObject gamepadHolder;

    public bool IsActive { get; set; }

    private int _currentCategoryIndex;
    private KeybindingCategory selectedCategory;

    private S_MM_Button _currentlySellectedButton;
    private List<S_MM_Button> availableButtons;
    private List<S_MM_Button> keyboardButtons;
    private List<S_MM_Button> gamepadButtons;


    [SerializeField] private S_MM_Button resetBindingsButton;
    private S_MM_Settings settingsPanel;
    public void Init(S_MM_Settings settingsPanel)
    {
        // This list is replaced by the copy made below.
        availableButtons = new List<S_MM_Button>();
        keyboardButtons = new List<S_MM_Button>();
        gamepadButtons = new List<S_MM_Button>();

        this.settingsPanel = settingsPanel;

        _bindingNavBar.Init(SwitchPanel, _keybindingCategories);

        foreach (var keyboardBinding in keyboardInputBindings)
        {
            keyboardBinding.InitButton(this);
            keyboardButtons.Add(keyboardBinding.Button);
        }

        foreach (var gamepadBinding in gamepadInputBindings)
        {
            gamepadBinding.InitButton(this);
            gamepadButtons.Add(gamepadBinding.Button);
        }

        // The reset button is added to both lists, so it is reachable on either tab.
        keyboardButtons.Add(resetBindingsButton);
        gamepadButtons.Add(resetBindingsButton);

        // This starts as a separate copy. After the first SwitchPanel, it becomes the same list
        // object as keyboardButtons or gamepadButtons.
        availableButtons = new List<S_MM_Button>(keyboardButtons);
        S_InputManager.OnDeviceChanged.AddListener(UpdateUI);

        _bindingNavBar.SetHighlights(_currentCategoryIndex);

        keyboardHolder.SetActive(true);
        gamepadHolder.SetActive(false);
    }

    private void OnDestroy()
    {
        S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
    }

    /// <summary>
    /// Pick the main-menu or pause-menu Toggle action. DisableBindingUIInput must receive the same
    /// flag, or the handler stays attached to the other context.
    /// </summary>
    public void EnableBindingUIInput(bool isMainMenu)
    {
        if (isMainMenu)
        {
            S_InputManager.MainMenuContext.Toggle.performed += NextTabButton;
        }
        else
        {

            S_InputManager.PauseMenuContext.Toggle.performed += NextTabButton;
        }
    }

    public void DisableBindingUIInput(bool isMainMenu)
    {
        if (isMainMenu)
        {
            S_InputManager.MainMenuContext.Toggle.performed -= NextTabButton;
        }
        else
        {
            S_InputManager.PauseMenuContext.Toggle.performed -= NextTabButton;
        }
    }

    void NextTabButton(CallbackContext context)
    {
        if (!IsActive)
        {
            return;
        }

        // Wraps around. With three categories, index 2 becomes 3, which resets to 0.
        _currentCategoryIndex++;
        if (_currentCategoryIndex >= _keybindingCategories.Length)
        {
            _currentCategoryIndex = 0;
        }
        SwitchPanel(_currentCategoryIndex);

        if (S_FMOD_MM_AudioManager.instance != null)
        {
            S_FMOD_MM_AudioManager.instance.PlayHover();
        }
    }

    public void SwitchPanel(int index)
    {
        _currentCategoryIndex = index;
        _bindingNavBar.SetHighlights(index);

        for (int i = 0; i < _keybindingCategories.Length; i++)
        {
            if (i == _currentCategoryIndex)
            {
                _keybindingCategories[i].element.gameObject.SetActive(true);
            }
            else
            {
                _keybindingCategories[i].element.gameObject.SetActive(false);
            }
        }

        selectedCategory = _keybindingCategories[index].category;
        // Any other category leaves the current button list unchanged.
        if (selectedCategory == KeybindingCategory.Keyboard)
        {
            availableButtons = keyboardButtons;
        }
        else if (selectedCategory == KeybindingCategory.GamePad)
        {
            availableButtons = gamepadButtons;
        }

        // Called after the list is swapped, so a call to GetActiveButtons during the refresh
        // returns the new tab's buttons.
        settingsPanel.RefreshActiveButtons(SettingsCategory.Controls);

        // A rebind in progress is cancelled whenever the tab changes.
        S_InputManager.InputData.CancelRebind();
        if (S_FMOD_MM_AudioManager.instance != null)
        {
            S_FMOD_MM_AudioManager.instance.PlayHover();
        }
    }

    public List<S_MM_Button> GetActiveButtons()
    {
        // Returns the live list rather than a copy, so changes made by the caller affect this
        // panel.
        return availableButtons;
    }

    /// <summary>
    /// Every button is deselected and its hint hidden. On a gamepad, only the button equal to
    /// _currentlySellectedButton is selected again.
    /// </summary>
    public void UpdateUI(Device currentDevice)
    {
        for (int i = 0; i < availableButtons.Count; i++)
        {
            availableButtons[i].Deselect();
            availableButtons[i].HideControllerInput();

            if (currentDevice == Device.GamePad)
            {
                if (_currentlySellectedButton == availableButtons[i])
                {
                    availableButtons[i].Select();
                }
            }
        }
    }

    /// <summary>
    /// Clears the overrides for every entry in both lists and refreshes each entry's display. The
    /// reset button itself is not touched.
    /// </summary>
    public void ResetBindings()
    {
        foreach (var keyboardBinding in keyboardInputBindings)
        {
            keyboardBinding.RemoveBindingOverride();
            keyboardBinding.UpdateUI();
        }

        foreach (var gamepadBinding in gamepadInputBindings)
        {
            gamepadBinding.RemoveBindingOverride();
            gamepadBinding.UpdateUI();
        }
    }
}
