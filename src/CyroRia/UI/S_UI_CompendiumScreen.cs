/*
 * Runs the compendium menu: it owns a set of category panels, shows one at a time, tracks which
 * entries are still new and drives gamepad navigation between entry buttons. Init must run first,
 * because it sets the static instance that the static members use. Init also initializes every
 * category, subscribes to compendium events and finds the compendium camera. Show and Hide fade
 * the holder, toggle that camera and attach or detach input handlers for the current scene's
 * context. Directional input picks the nearest unlocked button in that direction, and Update then
 * eases the active panel's scroll toward it.
 */
using CyroRia.Compendium;
using CyroRia.PlayerInput;
using Steamworks;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_CompendiumScreen : MonoBehaviour, IIngameMenuScreen
    {
        /// <summary>
        /// Set by Init; the static members reach the live screen through it, and
        /// TotalCompendiumUnlocks and SetIndicators return early while it is null.
        /// </summary>
        private static S_UI_CompendiumScreen _instance;
        /// <summary>
        /// Names reported by the new-entry event and not yet seen. Duplicates are kept, so a name
        /// added twice needs two removals.
        /// </summary>
        private List<string> _newEntries = new List<string>();

        [HideInInspector]
        public S_UI_NavigationButton_Compendium CompendiumButton;
        [SerializeField] private S_UI_FadeInOut _holder;
        [SerializeField] private S_UI_CompendiumNavBar _navBar;
        /// <summary>
        /// Each panel must carry an ICompendiumCategory component, and its index matches the
        /// navigation bar button that switches to it.
        /// </summary>
        [SerializeField] private GameObject[] _panels;
        [SerializeField] private GameObject[] _gamepadControls;
        private Camera _compendiumCamera;
        private int _currentPanelIndex;

        /// <summary>
        /// Buttons of the active panel, or of the visible character subcategory, that directional
        /// input moves between; rebuilt on every panel switch.
        /// </summary>
        private List<ISelectable> _selectableButtons;
        private ISelectable _previouslySelected;

        public const float SCROLL_SNAP_TIME = 0.3f;
        /// <summary>
        /// Scroll snap state: Update moves from the start position to the target position while the
        /// timer counts down from SCROLL_SNAP_TIME to zero.
        /// </summary>
        private float _startingScrollPos;
        private float _targetScrollPos;
        private float _scrollTimer;

        public void Init()
        {
            // Clearing first drops handlers left over from an earlier screen; clearing any later
            // would also drop the subscriptions made below.
            S_CompendiumEvents.ClearAllEvents();
            _instance = this;
            InitializeCategories();
            SwitchPanel(_currentPanelIndex);
            _navBar.InitButtons(SwitchPanel);
            S_CompendiumEvents.SubscribeToNewEntry(AddNewEntry);
            S_CompendiumEvents.SubscribeToElementSelected((value) => { SetIndicators(); });
            // Expects a scene object named CompendiumCamera; the camera stays off until Show.
            _compendiumCamera = GameObject.Find("CompendiumCamera").GetComponent<Camera>();
            _compendiumCamera.enabled = false;
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
        }

        /// <summary>
        /// Shows the gamepad control hints only while a gamepad is the current device.
        /// </summary>
        private void UpdateUI(Device currentDevice)
        {
            _gamepadControls.SetActive(currentDevice == Device.GamePad);
        }

        /// <summary>
        /// Opens an external wiki page in the Steam overlay.
        /// </summary>
        public void OpenWiki()
        {
            SteamFriends.ActivateGameOverlayToWebPage("https://heretical.fandom.com/wiki/Heretical_Wiki", EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
        }

        private bool _totalEntriesPrecalculated;
        private int _totalEntries;
        /// <summary>
        /// Sums GetTotalEntries over all panels on the first read and caches the result; the total
        /// is never recomputed afterwards. Before Init it returns a fixed 99.
        /// </summary>
        public static int TotalCompendiumUnlocks { 
            get {
                if (_instance == null) return 99;
                if(!_instance._totalEntriesPrecalculated)
                {
                    _instance._totalEntriesPrecalculated = true;
                    _instance._totalEntries = 0;
                    for (int i = 0; i < _instance._panels.Length; i++)
                    {
                        _instance._totalEntries += _instance._panels[i].GetComponent<ICompendiumCategory>().GetTotalEntries;
                    }
                }
                return _instance._totalEntries;
            }
        }

        private void InitializeCategories()
        {
            for (int i = 0; i < _panels.Length; i++)
            {
                _panels[i].GetComponent<ICompendiumCategory>().Init();
            }
        }

        public void SetCompendiumButton(S_UI_NavigationButton_Compendium button)
        {
            CompendiumButton = button;
        }

        /// <summary>
        /// Refreshes each category's own button marker, then turns the main compendium button's
        /// marker on if any category still has unseen entries. With no button assigned, only the
        /// categories are updated.
        /// </summary>
        public static void SetIndicators()
        {
            if (_instance == null) return;
            bool hasIndicators = false;
            for (int i = 0; i < _instance._panels.Length; i++)
            {
                _instance._panels[i].GetComponent<ICompendiumCategory>().SetIndicatorOfCategoryButton();
                if (_instance._panels[i].GetComponent<ICompendiumCategory>().HasUnseenEntries)
                {
                    hasIndicators = true;
                }
            }

            if (_instance.CompendiumButton != null)
            {
                _instance.CompendiumButton.SetIndicatorState(hasIndicators);
            }
        }

        /// <summary>
        /// Activates only the panel at index, moves the nav bar highlight to it and rebuilds the
        /// selectable list.
        /// </summary>
        public void SwitchPanel(int index)
        {
            _currentPanelIndex = index;
            _navBar.SetHighlights(index);

            for (int i = 0; i < _panels.Length; i++)
            {
                if (i == _currentPanelIndex) _panels[i].SetActive(true);
                else _panels[i].SetActive(false);
            }

            RefreshSelectables();
        }

        /// <summary>
        /// Navigation starts from the first element, so the chosen category or subcategory must
        /// list at least one.
        /// </summary>
        public void RefreshSelectables()
        {
            _selectableButtons = new List<ISelectable>();

            ICompendiumCategory category = _panels[_currentPanelIndex].GetComponent<ICompendiumCategory>();
            // Character panels hold subcategories, so only the visible subcategory's elements can
            // be navigated.
            if (category.CategoryType == ECompendiumCategory.Characters)
            {
                S_UI_CompendiumCategory_SubCategory subCategory = (category as S_UI_CompendiumCategory_Characters).GetCurrentActiveSubCategory();
                _selectableButtons.AddRange(subCategory.GetAllElements());
                _previouslySelected = _selectableButtons[0];
            }

            else
            {
                _selectableButtons.AddRange(category.GetAllElements());
                _previouslySelected = _selectableButtons[0];
            }
        }

        public static void AddNewEntry(string entry)
        {
            _instance._newEntries.Add(entry);
        }

        /// <summary>
        /// Fires EntrySeen even for a name that was not listed, and fires AllEntriesSeen(true)
        /// whenever the list is empty afterwards. Needs Init to have set the instance.
        /// </summary>
        public static void RemoveNewEntry(string entry)
        {
            _instance._newEntries.Remove(entry);
            S_CompendiumEvents.EntrySeen(entry);
            if (_instance._newEntries.Count == 0) S_CompendiumEvents.AllEntriesSeen(true);
        }

        public void Show()
        {
            _holder.FadeIn();
            _compendiumCamera.enabled = true;
            AddInput();
        }

        /// <summary>
        /// Resets navigation to the first button, so the next opening starts there.
        /// </summary>
        public void Hide()
        {
            _holder.FadeOut();
            _compendiumCamera.enabled = false;
            _previouslySelected = _selectableButtons[0];
            RemoveInput();
        }

        /// <summary>
        /// Binds to the main menu context in the scene named MainMenu and to the pause menu context
        /// in every other scene.
        /// </summary>
        private void AddInput()
        {
            if (SceneManager.GetActiveScene().name == "MainMenu")
            {
                S_InputManager.MainMenuContext.PreviousSubTab.performed += PreviousTabButton;
                S_InputManager.MainMenuContext.NextSubTab.performed += NextTabButton;
                S_InputManager.MainMenuContext.Toggle.performed += SubcategoryToggle;
                S_InputManager.MainMenuContext.LeftButton.performed += OnButtonLeft;
                S_InputManager.MainMenuContext.RightButton.performed += OnButtonRight;
                S_InputManager.MainMenuContext.UpButton.performed += OnButtonUp;
                S_InputManager.MainMenuContext.DownButton.performed += OnButtonDown;
            }
            else
            {
                S_InputManager.PauseMenuContext.PreviousSubTab.performed += PreviousTabButton;
                S_InputManager.PauseMenuContext.NextSubTab.performed += NextTabButton;
                S_InputManager.PauseMenuContext.Toggle.performed += SubcategoryToggle;
                S_InputManager.PauseMenuContext.LeftButton.performed += OnButtonLeft;
                S_InputManager.PauseMenuContext.RightButton.performed += OnButtonRight;
                S_InputManager.PauseMenuContext.UpButton.performed += OnButtonUp;
                S_InputManager.PauseMenuContext.DownButton.performed += OnButtonDown;
            }
        }

        /// <summary>
        /// Must run in the same scene as AddInput, because the scene name decides which context's
        /// handlers are removed.
        /// </summary>
        private void RemoveInput()
        {
            if (SceneManager.GetActiveScene().name == "MainMenu")
            {
                S_InputManager.MainMenuContext.PreviousSubTab.performed -= PreviousTabButton;
                S_InputManager.MainMenuContext.NextSubTab.performed -= NextTabButton;
                S_InputManager.MainMenuContext.Toggle.performed -= SubcategoryToggle;
                S_InputManager.MainMenuContext.LeftButton.performed -= OnButtonLeft;
                S_InputManager.MainMenuContext.RightButton.performed -= OnButtonRight;
                S_InputManager.MainMenuContext.UpButton.performed -= OnButtonUp;
                S_InputManager.MainMenuContext.DownButton.performed -= OnButtonDown;
            }
            else
            {
                S_InputManager.PauseMenuContext.PreviousSubTab.performed -= PreviousTabButton;
                S_InputManager.PauseMenuContext.NextSubTab.performed -= NextTabButton;
                S_InputManager.PauseMenuContext.Toggle.performed -= SubcategoryToggle;
                S_InputManager.PauseMenuContext.LeftButton.performed -= OnButtonLeft;
                S_InputManager.PauseMenuContext.RightButton.performed -= OnButtonRight;
                S_InputManager.PauseMenuContext.UpButton.performed -= OnButtonUp;
                S_InputManager.PauseMenuContext.DownButton.performed -= OnButtonDown;
            }
        }

        /// <summary>
        /// On character panels, steps to the next subcategory and wraps around: with three
        /// subcategories, index 2 goes back to 0. Other panels ignore the toggle.
        /// </summary>
        private void SubcategoryToggle(InputAction.CallbackContext context)
        {
            var category = _panels[_currentPanelIndex].GetComponent<ICompendiumCategory>();
            if (category.CategoryType == ECompendiumCategory.Characters)
            {
                S_UI_CompendiumCategory_Characters characterCategory = category as S_UI_CompendiumCategory_Characters;
                int index = characterCategory.GetCurrentActiveSubCategoryIndex();
                if (index + 1 >= characterCategory.GetAllSubCategories().Count)
                {
                    characterCategory.SwitchPanel(0);
                    return;
                }

                characterCategory.SwitchPanel(index + 1);
            }
        }

        private void OnButtonLeft(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.left);
        }

        private void OnButtonRight(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.right);
        }

        private void OnButtonUp(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.up);
        }

        private void OnButtonDown(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.down);
        }

        /// <summary>
        /// Uses unscaled time, so the snap still runs when Time.timeScale is zero. The lerp factor
        /// rises from 0 to 1, and Mathf.Lerp clamps it, so the frame that drops the timer below
        /// zero lands exactly on the target.
        /// </summary>
        private void Update()
        {
            if (_scrollTimer <= 0) return;

            _scrollTimer -= Time.unscaledDeltaTime;
            _panels[_currentPanelIndex].GetComponent<ICompendiumCategory>().SetVerticalScroll(Mathf.Lerp(_startingScrollPos, _targetScrollPos, 1 - _scrollTimer / SCROLL_SNAP_TIME));
        }

        /// <summary>
        /// Ignores input while the screen object is inactive. The search starts from the last
        /// selected button, or from the first button if nothing was selected.
        /// </summary>
        private void SelectClosestButton(Vector2 direction)
        {
            if (!gameObject.activeSelf) return;

            Vector3 currentPosition = _selectableButtons[0].Transform.position;
            if (_previouslySelected != null) currentPosition = _previouslySelected.Transform.position;

            ISelectable closestElement = null;
            float closestDistance = float.PositiveInfinity;

            for (int i = 0; i < _selectableButtons.Count; i++)
            {
                if (_selectableButtons.Equals(null))
                {
                    _selectableButtons.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            // Candidates are active, unlocked buttons other than the current one.
            foreach (ISelectable element in _selectableButtons)
            {
                if (element.Equals(null)) continue;
                if (_previouslySelected == element) continue;
                if (!element.Transform.gameObject.activeSelf) continue;
                if (element is S_UI_CompendiumElement && !(element as S_UI_CompendiumElement).IsUnlocked) continue;

                Vector3 delta = element.Transform.position - currentPosition;
                float dot = Vector3.Dot(delta.normalized, direction);

                // A dot product below 0.5 means more than 60 degrees away from the pressed
                // direction.
                if (dot < 0.5) continue;
                dot *= dot;

                // Dividing by the squared dot favours buttons in line with the direction: 100
                // units straight down scores 100, while 100 down and 100 across (dot about 0.707)
                // scores about 141 / 0.5 = 283.
                float distance = delta.magnitude / dot;
                if (distance >= closestDistance) continue;

                closestDistance = distance;
                closestElement = element;
            }

            // If nothing qualifies, the selection and the scroll stay as they are.
            if (closestElement != null)
            {
                if (_previouslySelected != null) _previouslySelected.Deselect();
                closestElement.Select();
                _previouslySelected = closestElement;

                // Assumes the chosen button is an S_UI_CompendiumElement; the snap runs from the
                // current scroll value to the value that brings that button into view.
                _targetScrollPos = (closestElement as S_UI_CompendiumElement).TargetScrollPosition;
                _startingScrollPos = (closestElement as S_UI_CompendiumElement).GetCurrentScrollRectPos();
                _scrollTimer = SCROLL_SNAP_TIME;
            }
        }

        /// <summary>
        /// Steps to the previous panel and wraps around, so with four panels index 0 goes to 3.
        /// </summary>
        private void PreviousTabButton(InputAction.CallbackContext context)
        {
            _currentPanelIndex--;
            if (_currentPanelIndex < 0)
                _currentPanelIndex = _panels.Length - 1;
            SwitchPanel(_currentPanelIndex);
        }

        /// <summary>
        /// Steps to the next panel and wraps from the last one back to 0.
        /// </summary>
        private void NextTabButton(InputAction.CallbackContext context)
        {
            _currentPanelIndex++;
            if (_currentPanelIndex >= _panels.Length)
                _currentPanelIndex = 0;

            SwitchPanel(_currentPanelIndex);
        }

        /// <summary>
        /// Detaches the device listener and clears every compendium event subscription when the
        /// screen is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
            S_CompendiumEvents.UnsubscribeFromNewEntry(AddNewEntry);
            S_CompendiumEvents.UnsubscribeFromAllEntriesSeen((value) => { SetIndicators(); });
            S_CompendiumEvents.ClearAllEvents();
        }
    }
}
