/*
 * A button in the profile list that stands for one account. Init fills the name and counter
 * labels, replaces all four events and sets the hotkey icons. Selecting the button makes its
 * account the current profile through S_AccountManager and, on a gamepad, shows the delete button.
 * Deleting takes two steps: Delete switches to the confirmation content, DeleteConfirm deletes the
 * account and DeleteCancel goes back without deleting. Both steps restore the default content. The
 * "active" label is refreshed by comparing this account with the current profile using ==.
 */
using CyroRia.PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.MainMenu
{
    public class S_MM_ProfileButton : S_MM_Button
    {
        [SerializeField] private TextMeshProUGUI _profileName;
        [SerializeField] private TextMeshProUGUI _attemptsCounter;
        [SerializeField] private TextMeshProUGUI _propheciesCounter;
        [SerializeField] private TextMeshProUGUI _compendiumCounter;

        [SerializeField] private GameObject _defaultContentHolder;
        [SerializeField] private GameObject _deleteContentHolder;
        [SerializeField] private GameObject _deleteButtonGO;
        [SerializeField] private S_UI_Hotkey _deleteHotkey;
        [SerializeField] private S_UI_Hotkey _deleteCancelHotkey;
        [SerializeField] private S_UI_Hotkey _deleteConfirmHotkey;

        [SerializeField] private GameObject _activeProfileLabel;

        private S_AccountData _accountData;
        public S_AccountData Data => _accountData;

        public UnityEvent OnProfileSelected;
        public UnityEvent OnProfileDeleteStarted;
        public UnityEvent OnProfileDeleteCancelled;
        public UnityEvent OnProfileDeleted;

        private bool _deleteConfirmActive;
        public bool DeleteConfirmationActive => _deleteConfirmActive;

        public void Init(S_AccountData data)
        {
            _accountData = data;
            
            _profileName.text = data.Name;
            _attemptsCounter.text = 
                Extensions.GetTranslation("UI/Crossings") + ": " + data.TotalCrossings;
            _propheciesCounter.text = 
                Extensions.GetTranslation("UI/Prophecies") + ": " + Extensions.FormatStringPercentage(data.PropheciesCompletionPercentage);
            _compendiumCounter.text = 
                Extensions.GetTranslation("UI/WinStreak") + ": " + data.WinStreak;


            // Each Init call adds another Select listener to the button.
            _button.onClick.AddListener(Select);
                        
            // Events are recreated here, so listeners added before Init, including inspector ones,
            // are dropped; subscribers must attach after Init.
            OnProfileSelected = new UnityEvent();
            OnProfileDeleted = new UnityEvent();
            OnProfileDeleteStarted = new UnityEvent();
            OnProfileDeleteCancelled = new UnityEvent();
            
            // Starting and cancelling a delete share the Delete action; confirming uses Confirm.
            _deleteHotkey.ShowHotkey(S_InputManager.MainMenuContext.Delete, false);
            _deleteCancelHotkey.ShowHotkey(S_InputManager.MainMenuContext.Delete, false);
            _deleteConfirmHotkey.ShowHotkey(S_InputManager.MainMenuContext.Confirm, false);
            
            RefreshActiveProfile();
        }

        public void RefreshActiveProfile()
        {
            _activeProfileLabel.SetActive(_accountData == S_AccountManager.GetCurrentProfile());
        }

        public override void Select()
        {
            base.Select();
            
            // Selecting switches the current profile at once instead of only highlighting the
            // button.
            OnAccountSelected();

            // The delete button is shown or hidden only for gamepad input; other devices leave its
            // visibility unchanged.
            if (S_InputManager.CurrentDevice == Device.GamePad)
            {
                ShowDeleteButton();
            }

            RefreshActiveProfile();
        }

        public override void Deselect()
        {
            base.Deselect();

            if (S_InputManager.CurrentDevice == Device.GamePad)
                HideDeleteButton();

            RefreshActiveProfile();
        }

        private void OnAccountSelected()
        {
            // The profile is switched before OnProfileSelected fires, so its listeners already see
            // the new current profile.
            S_AccountManager.SelectProfile(_accountData);
            OnProfileSelected.Invoke();
            RefreshActiveProfile();
        }

        public void ShowDeleteButton()
        {
            _deleteButtonGO.SetActive(true);
        }

        public void HideDeleteButton()
        {
            _deleteButtonGO.SetActive(false);
        }

        /// <summary>
        /// This only opens the confirmation view and deletes nothing.
        /// </summary>
        public void Delete()
        {
            _defaultContentHolder.SetActive(false);
            _deleteContentHolder.SetActive(true);
            OnProfileDeleteStarted.Invoke();

            _deleteConfirmActive = true;
        }

        public void DeleteConfirm()
        {
            S_AccountManager.DeleteProfile(_accountData);
            
            _defaultContentHolder.SetActive(true);
            _deleteContentHolder.SetActive(false);

            // The flag is cleared before OnProfileDeleted fires, so listeners read
            // DeleteConfirmationActive as false.
            _deleteConfirmActive = false;
            OnProfileDeleted.Invoke();
        }

        public void DeleteCancel()
        {
            _defaultContentHolder.SetActive(true);
            _deleteContentHolder.SetActive(false);
            
            // As with confirming, the flag is false before OnProfileDeleteCancelled fires.
            _deleteConfirmActive = false;
            OnProfileDeleteCancelled.Invoke();
        }
    }
}
