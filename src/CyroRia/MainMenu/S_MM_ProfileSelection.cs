/*
 * Runs the main-menu profile screen: it lists stored accounts as selectable buttons, lets the user
 * pick, delete or create a profile, and sends keyboard or gamepad input to the right place. Init
 * wires device-change and name-field listeners once; EnterState then rebuilds the list from
 * S_AccountManager and subscribes the menu actions, and LeaveState unsubscribes them and fades
 * out. _availableButtons holds one button per profile followed by the new-profile button, and the
 * up, down, confirm and return handlers find the current entry by scanning it for the first
 * selected button. _creatingNewProfile switches between list navigation and the name-entry view.
 * Together with the current device, it decides the active input context and whether the virtual
 * keyboard shows.
 */
using System.Collections.Generic;
using CyroRia.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Events;
using CyroRia.PlayerInput;

namespace CyroRia.MainMenu
{
    /// <summary>
    /// Implements IMMState, so it is driven through Init, EnterState, LeaveState and
    /// OnStateFinished, and ScreenState reports it as S_MM_Manager.State.ProfileSelection.
    /// </summary>
    public class S_MM_ProfileSelection : MonoBehaviour, IMMState
    {
        [SerializeField] private S_UI_FadeInOut _holder;
        /// <summary>
        /// Confirm button of the profile list, shown once a profile is selected; not the same
        /// object as confirmButton in the new-profile group below.
        /// </summary>
        [SerializeField] private GameObject _confirmButton;
        /// <summary>
        /// Parent of the instantiated profile buttons and, after each rebuild, of _newProfileButton
        /// as its last child.
        /// </summary>
        [SerializeField] private Transform _profilesHolder;
        [SerializeField] private GameObject _profilesPrefab;
        [SerializeField] private RectTransform _newProfileButton;
        [SerializeField] private S_UI_Hotkey _confirmHotkey;
        [SerializeField] private GameObject _profilesListHolder;
        [SerializeField] private GameObject _createNewProfileHolder;
        [SerializeField] private GameObject cancelProfileButton;
        /// <summary>
        /// Key hints for cancelling or confirming a new profile; UpdateUI hides them on keyboard
        /// and shows them on gamepad.
        /// </summary>
        [SerializeField] private GameObject cancelProfileKeyGO;
        [SerializeField] private GameObject confirmProfileKeyGO;
        [SerializeField] private GameObject cancelProfileCreation;
        [SerializeField] private GameObject _gamepadControlsHolder;
        [SerializeField] private Animator _invalidNameIndicatorAnim;
        [SerializeField] private TMP_InputField _profileNameInput;
        [SerializeField] private S_VirtualKeyboard _virtualKeyboard;

        [Header("New profile")]
        [SerializeField] private GameObject invalidNameIndicatorGO;
        /// <summary>
        /// On-screen confirm and cancel buttons of the name-entry view, shown for keyboard and
        /// hidden for gamepad, where the virtual keyboard takes over.
        /// </summary>
        [SerializeField] private GameObject confirmButton;
        [SerializeField] private GameObject cancelButton;

        /// <summary>
        /// Navigation order of the list: each profile button in account order, then the new-profile
        /// button. At most one entry should be selected, because GetSelectedIndex returns only the
        /// first it finds.
        /// </summary>
        private List<S_MM_Button> _availableButtons;


        public UnityEvent OnConfirmPressed;
        public UnityEvent OnFinished;
        /// <summary>
        /// True while the name-entry view is open; the move handlers ignore input and onConfirm
        /// submits the name instead of choosing a profile.
        /// </summary>
        private bool _creatingNewProfile;
        /// <summary>
        /// Profile button whose delete is pending confirmation, or null; onConfirm confirms it,
        /// onReturn cancels it, and any list rebuild or UpdateDeleteButtons call clears it.
        /// </summary>
        private S_MM_ProfileButton _buttonSelectedToDelete;

        public S_MM_Manager.State ScreenState() => S_MM_Manager.State.ProfileSelection;

        public void Init()
        {
            // The list is created here, and UpdateUI below already reads it through
            // UpdateDeleteButtons, so Init must run before EnterState or any input handler.
            _availableButtons = new List<S_MM_Button>();
            _virtualKeyboard.Init(this);

            UpdateUI(S_InputManager.CurrentDevice);
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);



            // The same onClick is invoked by onConfirm when the new-profile entry is selected, so
            // mouse and key paths open the same view.
            _newProfileButton.GetComponent<Button>().onClick.AddListener(ShowNewProfilePopup);

            _confirmHotkey.ShowHotkey(S_InputManager.MainMenuContext.Confirm, false);

            // Focusing the name field moves keyboard users to InputContext.None and gamepad users
            // to InputContext.VirtualKeyboard, leaving the menu context while a name is entered.
            _profileNameInput.onSelect.AddListener(s =>
            {
                if (S_InputManager.CurrentDevice == Device.Keyboard)
                {
                    S_InputManager.SwitchContext(InputContext.None);
                }
                else if (S_InputManager.CurrentDevice == Device.GamePad)
                {
                    S_InputManager.SwitchContext(InputContext.VirtualKeyboard);
                }
            });

            // Losing focus returns to the menu context unless the virtual keyboard context is
            // active, so the on-screen keyboard keeps control when focus leaves the field.
            _profileNameInput.onDeselect.AddListener(s =>
            {
                if (S_InputManager.CurrentContext != InputContext.VirtualKeyboard)
                {
                    S_InputManager.SwitchContext(InputContext.MainMenu);
                }
            });

            // Submitting from the field creates the profile only outside the VirtualKeyboard
            // context.
            _profileNameInput.onSubmit.AddListener(s =>
            {
                if (S_InputManager.CurrentContext != InputContext.VirtualKeyboard)
                {
                    ConfirmNewProfile();
                }
            });

            // Runs on each device change alongside UpdateUI: it re-enters the virtual keyboard
            // context if the name field is visible and swaps the on-screen confirm and cancel
            // buttons for the new device.
            S_InputManager.OnDeviceChanged.AddListener(device =>
            {
                EnableVirtualKeyboard(device);
                HandleNewProfileButtons(device);
            });
        }

        /// <summary>
        /// Removes UpdateUI from the static S_InputManager event so it no longer calls into this
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        /// <summary>
        /// Subscriptions are symmetric with RemoveInput; EnterState, UpdateUI and the virtual
        /// keyboard all call this, so it removes first and each handler fires once per press.
        /// </summary>
        public void AddInput()
        {
            RemoveInput();
            S_InputManager.MainMenuContext.Return.performed += onReturn;
            S_InputManager.MainMenuContext.Confirm.performed += onConfirm;
            S_InputManager.MainMenuContext.DownButton.performed += MoveDown;
            S_InputManager.MainMenuContext.UpButton.performed += MoveUp;
        }
        public void RemoveInput()
        {
            S_InputManager.MainMenuContext.Return.performed -= onReturn;
            S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
            S_InputManager.MainMenuContext.DownButton.performed -= MoveDown;
            S_InputManager.MainMenuContext.UpButton.performed -= MoveUp;
        }

        /// <summary>
        /// The list is rebuilt before AddInput and UpdateUI because UpdateUI's delete-button pass
        /// reads the selected index from the fresh _availableButtons.
        /// </summary>
        public void EnterState()
        {
            _holder.FadeIn();

            UpdateProfilesList();

            AddInput();

            UpdateUI(S_InputManager.CurrentDevice);

            // Both UpdateProfilesList and UpdateUI set this from the current profile earlier in
            // this method, so this later false is the state the screen opens with;
            // OnProfileSelected shows it again.
            _confirmButton.SetActive(false);

            // With no stored profile the screen goes straight to name entry, and the cancel button
            // there stays hidden.
            if (!S_AccountManager.AnyProfileExists())
            {
                ShowNewProfilePopup();
            }
            else
            {
                _profilesListHolder.gameObject.SetActive(true);
                _createNewProfileHolder.gameObject.SetActive(false);
            }

            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayButtonNormal();
        }

        public void LeaveState()
        {
            RemoveInput();
            _holder.FadeOut();

            // Restores the menu context even when leaving from the name field or virtual keyboard,
            // where UpdateUI or the field listeners had set None or VirtualKeyboard.
            S_InputManager.SwitchContext(InputContext.MainMenu);

            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayButtonLarge();
        }

        /// <summary>
        /// Called from Init, EnterState and each device change. On keyboard it keeps
        /// InputContext.None while the name field has focus; on gamepad it picks VirtualKeyboard
        /// during name entry and MainMenu otherwise.
        /// </summary>
        public void UpdateUI(Device currentDevice)
        {
            if(currentDevice == Device.Keyboard)
            {
                if(_profileNameInput.isFocused)
                {
                    S_InputManager.SwitchContext(InputContext.None);
                }

                confirmProfileKeyGO.SetActive(false);
                cancelProfileKeyGO.SetActive(false);
            }
            else if(currentDevice == Device.GamePad)
            {
                if (_creatingNewProfile)
                {
                    S_InputManager.SwitchContext(InputContext.VirtualKeyboard);
                }
                else
                {
                    S_InputManager.SwitchContext(InputContext.MainMenu);
                }

                confirmProfileKeyGO.SetActive(true);
                cancelProfileKeyGO.SetActive(true);
            }

            if(!_virtualKeyboard.IsActive)
            {
                _gamepadControlsHolder.SetActive(S_InputManager.CurrentDevice == Device.GamePad);
            }

            // This assignment comes after the one above, so it decides the result: gamepad
            // controls show only on gamepad and outside name entry.
            _gamepadControlsHolder.SetActive(S_InputManager.CurrentDevice == Device.GamePad && !_creatingNewProfile);

            UpdateDeleteButtons();




            // Gamepad name entry unsubscribes the menu actions and shows the virtual keyboard. On
            // keyboard the actions are resubscribed (AddInput removes first, so there is no double
            // subscription) and the virtual keyboard is hidden. A gamepad outside name entry
            // leaves subscriptions as they are.
            if(S_InputManager.CurrentDevice == Device.GamePad && _creatingNewProfile)
            {
                RemoveInput();
                _virtualKeyboard.ShowKeyboard();
            }
            else if(S_InputManager.CurrentDevice == Device.Keyboard)
            {
                AddInput();
                _virtualKeyboard.HideKeyboard(_creatingNewProfile);
            }
        }

        #region Profiles management
        /// <summary>
        /// Rebuilds the list from S_AccountManager. With two profiles the result is [p0, p1,
        /// new-profile], count 3, with the current profile selected; with none it is [new-profile],
        /// selected.
        /// </summary>
        private void UpdateProfilesList()
        {
            //Detach New Profile Button to not destroy it
            _newProfileButton.SetParent(null);

            S_AccountData[] allProfiles = S_AccountManager.GetAllProfiles();
            _profilesHolder.Clear();
            _availableButtons.Clear();

            bool active = false;

            for(int i = 0; i < allProfiles.Length; i++)
            {
                S_AccountData data = allProfiles[i];
                // Each button's listeners below close over this profileButton, so every handler
                // knows which entry raised it.
                S_MM_ProfileButton profileButton = Instantiate(_profilesPrefab, _profilesHolder).GetComponent<S_MM_ProfileButton>();
                profileButton.Init(data);

                // Selecting a profile deselects every other entry, the new-profile button
                // included, keeping the single-selection rule GetSelectedIndex relies on.
                profileButton.OnProfileSelected.AddListener(() =>
                {
                    for (int z = 0; z < _availableButtons.Count; z++)
                    {
                        var button = _availableButtons[z];
                        if (button != profileButton)
                        {
                            button.Deselect();
                        }
                    }

                    _confirmButton.SetActive(true);
                });

                // After a delete, the list is rebuilt if accounts remain; otherwise the view
                // switches to name entry, whose cancel button is then hidden.
                profileButton.OnProfileDeleted.AddListener(() =>
                {
                    if (S_AccountManager.AnyProfileExists())
                    {
                        UpdateProfilesList();
                        _buttonSelectedToDelete = null;
                    }
                    else
                    {
                        ShowNewProfilePopup();
                    }
                });

                // Starting a delete cancels any pending delete on other profiles, so only one is
                // pending and _buttonSelectedToDelete points at it.
                profileButton.OnProfileDeleteStarted.AddListener(() =>
                {
                    for (int z = 0; z < _availableButtons.Count; z++)
                    {
                        var button = _availableButtons[z];
                        if (button != profileButton && button is S_MM_ProfileButton)
                        {
                            (button as S_MM_ProfileButton).DeleteCancel();
                        }
                    }

                    _buttonSelectedToDelete = profileButton;
                });

                profileButton.OnProfileDeleteCancelled.AddListener(() =>
                {
                    _buttonSelectedToDelete = null;
                });


                // The account matching the current profile starts selected, and active records
                // that so the confirm button shows.
                if (S_AccountManager.GetCurrentProfile() == data)
                {
                    active = true;
                    profileButton.Select();
                }
                else
                {
                    profileButton.Deselect();
                }

                _availableButtons.Add(profileButton);
            }

            //Confirm
            _confirmButton.SetActive(active);

            //Create New Profile
            _newProfileButton.SetParent(_profilesHolder);
            // Re-parented after the loop, so the new-profile button is the last child; added last
            // to the list, so MoveDown from the last profile reaches it and MoveUp from the first
            // wraps to it.
            var newProfileSMButton = _newProfileButton.GetComponent<S_MM_Button>();

            if (_availableButtons.Count == 0)
            {
                newProfileSMButton.Select();
            }
            else
            {
                newProfileSMButton.Deselect();
            }

            _availableButtons.Add(newProfileSMButton);

            UpdateDeleteButtons();
        }
        /// <summary>
        /// Cancels every pending delete and clears _buttonSelectedToDelete. On keyboard every
        /// profile shows its delete button; otherwise only the selected one does. Example on
        /// gamepad: with [p0, p1, new] and p1 selected, p1 shows delete and p0 hides it.
        /// </summary>
        private void UpdateDeleteButtons()
        {
            _buttonSelectedToDelete = null;

            if (S_InputManager.CurrentDevice == Device.Keyboard)
            {
                for(int i = 0; i < _availableButtons.Count; i++)
                {
                    var button = _availableButtons[i];
                    if(button is S_MM_ProfileButton)
                    {
                        (button as S_MM_ProfileButton).DeleteCancel();
                        (button as S_MM_ProfileButton).ShowDeleteButton();
                    }
                }
            }
            else
            {
                int index = GetSelectedIndex();
                for(int i = 0; i < _availableButtons.Count; i++)
                {
                    var button = _availableButtons[i];
                    if (button is S_MM_ProfileButton)
                    {
                        (button as S_MM_ProfileButton).DeleteCancel();
                        if (i == index)
                        {
                            (button as S_MM_ProfileButton).ShowDeleteButton();
                        }
                        else
                        {
                            (button as S_MM_ProfileButton).HideDeleteButton();
                        }
                    }
                }
            }

            // Overrides earlier settings: the list confirm button shows whenever S_AccountManager
            // has a current profile.
            _confirmButton.SetActive(S_AccountManager.GetCurrentProfile() != null);
        }

        #endregion


        #region Keys
        /// <summary>
        /// Moves the selection one entry up and wraps. With 3 entries and index 0, index becomes -1
        /// and wraps to 2, the new-profile button; with nothing selected it starts at 0. A pending
        /// delete on the entry being left is cancelled.
        /// </summary>
        private void MoveUp(InputAction.CallbackContext context)
        {
            if (_availableButtons.Count < 1)
                return;

            if (_creatingNewProfile)
                return;

            int index = GetSelectedIndex();
            if(index != -1)
            {
                if(_availableButtons[index] is S_MM_ProfileButton)
                {
                    (_availableButtons[index] as S_MM_ProfileButton).DeleteCancel();
                }

                _availableButtons[index].Deselect();
                index--;
            }
            else
            {
                index = 0;
            }

            if(index < 0)
            {
                index = _availableButtons.Count - 1;
            }

            _availableButtons[index].Select();

            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayHover();
        }
        /// <summary>
        /// Moves the selection one entry down and wraps. With 3 entries and index 2, index becomes
        /// 3 and wraps to 0; with nothing selected it starts at the last entry.
        /// </summary>
        private void MoveDown(InputAction.CallbackContext context)
        {
            if (_availableButtons.Count < 1)
                return;

            if (_creatingNewProfile)
                return;

            int index = GetSelectedIndex();

            if (index != -1)
            {
                if (_availableButtons[index] is S_MM_ProfileButton)
                {
                    (_availableButtons[index] as S_MM_ProfileButton).DeleteCancel();
                }

                _availableButtons[index].Deselect();
                index++;
            }
            else
            {
                index = _availableButtons.Count - 1;
            }

            if (index >= _availableButtons.Count)
            {
                index = 0;
            }

            _availableButtons[index].Select();

            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayHover();
        }

        /// <summary>
        /// During name entry Confirm submits the name. Otherwise a pending delete is confirmed
        /// first; then, if profiles exist, the selected entry either opens name entry or, for a
        /// profile, leaves the screen.
        /// </summary>
        private void onConfirm(InputAction.CallbackContext context)
        {
            if(_creatingNewProfile)
            {
                ConfirmNewProfile();
                return;
            }

            if (_buttonSelectedToDelete != null)
            {
                _buttonSelectedToDelete.DeleteConfirm();
            }

            if (!S_AccountManager.AnyProfileExists())
                return;

            int index = GetSelectedIndex();
            if (index == -1)
                return;

            // Only profile buttons and the new-profile button are ever added, so a non-profile
            // entry is the new-profile button.
            if(!(_availableButtons[index] is S_MM_ProfileButton))
            {
                _newProfileButton.GetComponent<Button>().onClick.Invoke();
            }
            else
            {
                LeaveState();
            }
        }

        /// <summary>
        /// Return is checked in order: an open name field cancels creation, then a pending delete
        /// is cancelled, and only otherwise does it start deleting the selected profile. The
        /// new-profile entry is not deleted, but the sound still plays.
        /// </summary>
        private void onReturn(InputAction.CallbackContext context)
        {
            if(_profileNameInput.gameObject.activeInHierarchy)
            {
                CancelNewProfile();
            }
            else if (_buttonSelectedToDelete != null)
            {
                _buttonSelectedToDelete.DeleteCancel();
                _buttonSelectedToDelete = null;
            }
            else
            {
                int index = GetSelectedIndex();
                if (index == -1)
                    return;

                if (_availableButtons[index] is S_MM_ProfileButton)
                {
                    (_availableButtons[index] as S_MM_ProfileButton).Delete();
                }

                if (S_FMOD_MM_AudioManager.instance != null)
                    S_FMOD_MM_AudioManager.instance.PlayButtonNormal();
            }
        }
        #endregion


        #region New Profile
        /// <summary>
        /// Clears the name and sets _creatingNewProfile before focusing the field, so the focus
        /// listener and UpdateUI already see name-entry mode.
        /// </summary>
        private void ShowNewProfilePopup()
        {
            _gamepadControlsHolder.SetActive(false);
            _profilesListHolder.SetActive(false);
            _createNewProfileHolder.SetActive(true);

            _profileNameInput.text = string.Empty;
            _creatingNewProfile = true;

            _profileNameInput.ActivateInputField();
            _profileNameInput.Select();

            // Cancel is offered only when a list exists to go back to.
            cancelProfileButton.SetActive(S_AccountManager.AnyProfileExists());

            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayButtonNormal();

            if (S_InputManager.CurrentDevice == Device.GamePad)
            {
                _virtualKeyboard.ShowKeyboard();
                S_InputManager.SwitchContext(InputContext.VirtualKeyboard);
                confirmButton.SetActive(false);
                cancelButton.SetActive(false);
            }
            else if(S_InputManager.CurrentDevice == Device.Keyboard)
            {
                confirmButton.SetActive(true);
                cancelButton.SetActive(true);
            }
        }

        /// <summary>
        /// Runs on each device change even when the name-entry view is closed, using the same rule
        /// as ShowNewProfilePopup.
        /// </summary>
        private void HandleNewProfileButtons(Device device)
        {
            if (device == Device.GamePad)
            {
                confirmButton.SetActive(false);
                cancelButton.SetActive(false);
            }
            else
            {
                confirmButton.SetActive(true);
                cancelButton.SetActive(true);
            }
        }

        /// <summary>
        /// Refocuses the name field only while it is visible. On gamepad it picks VirtualKeyboard
        /// or None by whether the virtual keyboard is showing; the keyboard device's context is not
        /// changed here.
        /// </summary>
        public void FocusOnInput()
        {
            if (_profileNameInput.gameObject.activeInHierarchy)
            {
                _profileNameInput.ActivateInputField();
                _profileNameInput.Select();

                if (S_InputManager.CurrentDevice == Device.GamePad)
                {
                    if (_virtualKeyboard.IsActive)
                    {
                        S_InputManager.SwitchContext(InputContext.VirtualKeyboard);
                    }
                    else
                    {
                        S_InputManager.SwitchContext(InputContext.None);
                    }
                }
            }
        }

        /// <summary>
        /// Only while the name field is visible does a switch to gamepad move to the
        /// VirtualKeyboard context; a switch to keyboard leaves the context to UpdateUI.
        /// </summary>
        private void EnableVirtualKeyboard(Device device)
        {
            if (!_profileNameInput.gameObject.activeInHierarchy)
            {
                return;
            }

            if (device == Device.GamePad)
            {
                S_InputManager.SwitchContext(InputContext.VirtualKeyboard);
            }
        }

        public void ConfirmNewProfile()
        {
            if (S_AccountManager.IsProfileNameViable(_profileNameInput.text))
            {
                // Read before CreateNewProfile, which makes AnyProfileExists true, so this tells
                // whether the account being created is the first.
                var isCreatingFirstProfile = !S_AccountManager.AnyProfileExists();

                var createdProfile = S_AccountManager.CreateNewProfile(_profileNameInput.text);

                if(isCreatingFirstProfile)
                {
                    _creatingNewProfile = false;

                    //Leave creation state
                    LeaveState();
                }
                else
                {

                    // The rebuild selects the current profile, and the loop then also selects the
                    // button whose Data matches the new account.
                    UpdateProfilesList();
                    for (int i = 0; i < _availableButtons.Count; i++)
                    {
                        if (_availableButtons[i] is S_MM_ProfileButton && (_availableButtons[i] as S_MM_ProfileButton).Data == createdProfile)
                        {
                            _availableButtons[i].Select();
                        }
                    }

                    //Show Profile Selection
                    _profilesListHolder.SetActive(true);
                    _createNewProfileHolder.SetActive(false);
                    _creatingNewProfile = false;

                    //Leave creation state
                    LeaveState();

                    if (S_FMOD_MM_AudioManager.instance != null)
                        S_FMOD_MM_AudioManager.instance.PlayButtonLarge();
                }

            }
            else
            {
                //Invalid
                _invalidNameIndicatorAnim.SetTrigger("Blink");
                invalidNameIndicatorGO.SetActive(true);

                if (S_InputManager.CurrentDevice == Device.Keyboard)
                {
                    S_InputManager.SwitchContext(InputContext.None);
                }
                else if(S_InputManager.CurrentDevice == Device.GamePad)
                {
                    S_InputManager.SwitchContext(InputContext.VirtualKeyboard);
                }

                _profileNameInput.Select();

                if (S_FMOD_MM_AudioManager.instance != null)
                    S_FMOD_MM_AudioManager.instance.PlayHover();
            }
        }
        /// <summary>
        /// With no stored profile, cancel is refused: the view stays open and only the indicator
        /// and sound react. Otherwise the list is shown, and _creatingNewProfile is cleared before
        /// HideKeyboard so it receives false.
        /// </summary>
        public void CancelNewProfile()
        {
            if (!S_AccountManager.AnyProfileExists())
            {
                _invalidNameIndicatorAnim.SetTrigger("Blink");
                invalidNameIndicatorGO.SetActive(false);

                if (S_FMOD_MM_AudioManager.instance != null)
                    S_FMOD_MM_AudioManager.instance.PlayHover();
            }
            else
            {
                _profilesListHolder.SetActive(true);
                _createNewProfileHolder.SetActive(false);
                _creatingNewProfile = false;
                _virtualKeyboard.HideKeyboard(_creatingNewProfile);


                if (S_FMOD_MM_AudioManager.instance != null)
                    S_FMOD_MM_AudioManager.instance.PlayHover();
            }
        }

        #endregion

        public UnityEvent OnStateFinished() => OnFinished;


        #region Get Selection
        /// <summary>
        /// Returns the index of the first selected entry, or -1 when none is selected; every
        /// navigation handler uses it.
        /// </summary>
        private int GetSelectedIndex()
        {
            int index = -1;

            for(int i = 0; i < _availableButtons.Count; i++)
            {
                var button = _availableButtons[i];
                if(button.Selected)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        #endregion
    }
}
