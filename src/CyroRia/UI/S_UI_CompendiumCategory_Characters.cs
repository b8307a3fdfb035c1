/*
 * Runs the character page of the compendium. Init populates the sub-categories once and subscribes
 * to element selection, wires the nav bar to SwitchPanel, and finds the scene's preview root and
 * camera. Selecting a friendly or enemy character entry fills the name, title and tiered
 * description. It also spawns that character's prefab under the preview root and moves the camera
 * to the pose stored in the config. Every frame the preview turns with mouse or gamepad input.
 * Disabling the page clears the preview root, and enabling it returns to the first sub-category.
 */
using System;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.PlayerInput;
using CyroRia.UI;
using CyroRia.Compendium;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using I2.Loc;

namespace CyroRia.UI
{
    public class S_UI_CompendiumCategory_Characters : MonoBehaviour, ICompendiumCategory
    {
        [SerializeField] ECompendiumCategory _categoryType;
        /// <summary>
        /// Lights up in SetIndicatorOfCategoryButton when any element in this category has its
        /// indicator on.
        /// </summary>
        [SerializeField] S_UI_CompendiumNavButton _navButton;
        public ECompendiumCategory CategoryType { get => _categoryType; }
        public S_UI_CompendiumNavButton NavButton { get => _navButton; }

        [SerializeField] S_UI_CompendiumNavBar _subCategoryNavBar;
        [SerializeField] S_UI_CompendiumCategory_SubCategory[] _subCategories;

        [SerializeField] TextMeshProUGUI _name;
        [SerializeField] TextMeshProUGUI _title;
        [SerializeField] S_UI_CompendiumCategory_Description_Characters _descriptionPanel;
        
        [Header("Render Target Setup")]
        [SerializeField] GameObject _characterSetupRoot;
        [SerializeField] GameObject _characterCamera;
        [SerializeField] RuntimeAnimatorController _cameraAnimator;
        
        /// <summary>
        /// Created by SpawnCharacterPreview; compared by name in OnElementSelected to avoid
        /// respawning the same character.
        /// </summary>
        GameObject _previewCharacter;
        /// <summary>
        /// Gates keyboard and mouse rotation only; gamepad input rotates regardless.
        /// </summary>
        bool _canRotate;
        /// <summary>
        /// Set by InitCategories; also makes SwitchPanel skip RefreshSelectables until population
        /// has happened.
        /// </summary>
        bool _categoriesPopulated;
        /// <summary>
        /// Index into _subCategories, so it must stay below its length or
        /// GetCurrentActiveSubCategory throws.
        /// </summary>
        public int _currentCategoryIndex = 0;
        private bool _hasUnseenEntries = false;
        public bool HasUnseenEntries { get => _hasUnseenEntries;}

        #region Misc Methods
        
        public void SetVerticalScroll(float yPos) => GetCurrentActiveSubCategory().SetScrollRectPosition(yPos);
        /// <summary>
        /// Sums TotalUnlocks over every sub-category; 0 with none.
        /// </summary>
        public int GetTotalEntries
        {
            get
            {
                int totalCount = 0;
                for (int i = 0; i < _subCategories.Length; i++)
                {
                    totalCount += _subCategories[i].TotalUnlocks;
                }
                return totalCount;
            }
        }
        #endregion

        /// <summary>
        /// Every enable resets to sub-category 0, whatever _currentCategoryIndex held before.
        /// </summary>
        private void OnEnable() => SwitchPanel(0);
        private void Update() => RotateCharacter();
        
        #region Init
        /// <summary>
        /// Order matters: the categories are populated before SwitchPanel, so its
        /// RefreshSelectables call runs here.
        /// </summary>
        public void Init()
        {
            InitCategories();
            InitNavBar();
            GetCameraAndCharacterRoot();
            SwitchPanel(_currentCategoryIndex);
        }

        /// <summary>
        /// Flattens the elements of all sub-categories in array order.
        /// </summary>
        public List<S_UI_CompendiumElement> GetAllElements()
        {
            List<S_UI_CompendiumElement> elementList = new List<S_UI_CompendiumElement>();
            foreach (S_UI_CompendiumCategory_SubCategory subCategory in _subCategories)
            {
                foreach (S_UI_CompendiumElement element in subCategory.GetAllElements())
                {
                    elementList.Add(element);
                }
            }
            return elementList;
        }

        public List<S_UI_CompendiumCategory_SubCategory> GetAllSubCategories()
        {
            List<S_UI_CompendiumCategory_SubCategory> subCategoryList = new List<S_UI_CompendiumCategory_SubCategory>();
            for (int i = 0; i < _subCategories.Length; i++)
            {
                subCategoryList.Add(_subCategories[i]);
            }
            return subCategoryList;
        }
        
        public S_UI_CompendiumCategory_SubCategory GetCurrentActiveSubCategory() => _subCategories[_currentCategoryIndex];
        public int GetCurrentActiveSubCategoryIndex() => _currentCategoryIndex;

         /// <summary>
         /// Stops scanning at the first element with an active indicator, then lets each
         /// sub-category set its own button and caches the result for HasUnseenEntries.
         /// </summary>
         public void SetIndicatorOfCategoryButton()
        {
            bool hasUnseenElements = false;
            foreach (S_UI_CompendiumElement element in GetAllElements())
            {
                if (element.GetIndicatorState())
                {
                    hasUnseenElements = true;
                    break;
                }
            }
            _navButton.SetIndicatorState(hasUnseenElements);
            foreach (S_UI_CompendiumCategory_SubCategory subCategory in GetAllSubCategories())
            {
                subCategory.SetIndicatorOfSubCategoryButton();
            }
            _hasUnseenEntries = hasUnseenElements;
        }

        #endregion Init

        #region Character Rotation
        public void RotateCharacter()
        {
            if (_previewCharacter != null)
            {
                if (S_InputManager.CurrentDevice == Device.Keyboard && _canRotate)
                {
                    // Mouse rotation is per frame and not scaled by time: a mouse X axis value of
                    // 2 turns the preview by -10 degrees.
                    _previewCharacter.transform.Rotate(Vector3.up, Input.GetAxis("Mouse X") * -5);    
                }
                if (S_InputManager.CurrentDevice == Device.GamePad)
                {
                    // Both the pause-menu and main-menu scroll inputs are summed, so either
                    // context's stick turns the preview.
                    Vector2 inputVector2 = S_InputManager.PauseMenuContext.ScrollMenus.ReadValue<Vector2>();
                    inputVector2 += S_InputManager.MainMenuContext.ScrollView.ReadValue<Vector2>();
                    // Unscaled time keeps rotation working while the game's time scale is 0; a
                    // full stick at x = 1 turns 150 degrees per second.
                    _previewCharacter.transform.Rotate(Vector3.up, -inputVector2.x * Time.unscaledDeltaTime * 150);
                }
            }     
        }

        public void CanRotateCharacter(bool state) => _canRotate = state;

        #endregion Character Rotation
        
        #region NavBar
        private void GetCameraAndCharacterRoot()
        {
            // GameObject.Find returns only active objects and gives null when none has that name,
            // so both objects must be active in the scene at Init.
            _characterSetupRoot = GameObject.Find("CompendiumSetupRoot");
            _characterCamera = GameObject.Find("CompendiumCamera");
        }

        public void InitNavBar() => _subCategoryNavBar.Init(SwitchPanel);

        /// <summary>
        /// The guard keeps a second Init from repopulating the sub-categories and adding a second
        /// selection subscription.
        /// </summary>
        public void InitCategories()
        {
            if(_categoriesPopulated)
                return;
             
            for (int i = 0; i < _subCategories.Length; i++)
            {
                _subCategories[i].PopulateCategory();
            }
            S_CompendiumEvents.SubscribeToElementSelected(OnElementSelected);
            _categoriesPopulated = true;
        }
        #endregion NavBar

        #region Character Information Panel
        public void OnElementSelected(SO_CompendiumConfig config)
        {
            // Other entry types share the selection event, so they are ignored here.
            if (config.Type != ECompendiumConfigType.CharacterFriendly && config.Type != ECompendiumConfigType.CharacterEnemy) return;
            
            SetupUIFromConfig(config);
            //Setup preview character
            if (_previewCharacter != null && _previewCharacter.name == config.ElementPrefab.name + "(Clone)")
            {
                return;
            }
            else
            {
                SetupCharacterPreview(config);
            }
        }

        public void SetupUIFromConfig(SO_CompendiumConfig config)
        {
            // Name and Title are localisation keys resolved through I2 Localization.
            _name.text = LocalizationManager.GetTranslation(config.Name, true);
            _title.text = LocalizationManager.GetTranslation(config.Title, true);
            _descriptionPanel.SetDescription(config);
        }

        private void SpawnCharacterPreview(SO_CompendiumConfig config)
        {
            // Clears everything under the root, not just the previous preview.
            if (_characterSetupRoot.transform.childCount > 0)
            {
                ClearRoot();
            }
            
            if (_previewCharacter != null)
            {
                // Unity's Destroy takes effect at the end of the frame, so the old and new
                // previews exist together until then.
                Destroy(_previewCharacter);
                _previewCharacter = Instantiate(config.ElementPrefab, _characterSetupRoot.transform);
            }
            else
            {
                _previewCharacter = Instantiate(config.ElementPrefab, _characterSetupRoot.transform);
            }           
        }
        
        private void SetupCharacterPreview(SO_CompendiumConfig config)
        {
            SpawnCharacterPreview(config);
            // Places the preview at the root's world position, while the camera pose from the
            // config is applied in local space.
            _previewCharacter.transform.position = _characterSetupRoot.transform.position;
            _characterCamera.transform.localPosition = config.CompendiumCameraPosition;
            _characterCamera.transform.localEulerAngles = config.CompendiumCameraRotation;
        }
        #endregion Character Information Panel
        
        #region Switch Panels
        /// <summary>
        /// Activates only the chosen sub-category, which selects its first entry, and deactivates
        /// the rest.
        /// </summary>
        public void SwitchPanel(int index)
        {
            _currentCategoryIndex = index;
            _subCategoryNavBar.SetHighlights(index);
            
            for (int i = 0; i < _subCategories.Length; i++)
            {
                if (i == _currentCategoryIndex)
                {
                    _subCategories[i].gameObject.SetActive(true);
                    _subCategories[i].SelectFirst();
                }
                else
                {
                    _subCategories[i].gameObject.SetActive(false);
                }
            }

            if (_categoriesPopulated)
            {
                // The true argument lets the lookup find the screen even when it is inactive.
                GetComponentInParent<S_UI_CompendiumScreen>(true).RefreshSelectables();
            }

            // Assumes the nav bar has at least two buttons; the current tab's own button has its
            // hotkey turned off.
            _subCategoryNavBar._navigationButtons[0].SetHotkeyActive(index != 0);
            _subCategoryNavBar._navigationButtons[1].SetHotkeyActive(index != 1);
        }
        #endregion Switch Panels
        
        #region Cleanup
        private void ClearRoot()
        {
            var children = new List<GameObject>();
            // Children are copied into a list before destroying them, rather than destroyed while
            // the transform is being enumerated.
            foreach (Transform child in _characterSetupRoot.transform) children.Add(child.gameObject);
            children.ForEach(child => Destroy(child));
        }

        private void OnDisable() => ClearRoot();
        /// <summary>
        /// Removes the selection subscription that InitCategories added.
        /// </summary>
        private void OnDestroy()
        {
            for (int i = 0; i < _subCategories.Length; i++)
                S_CompendiumEvents.UnsubscribeFromElementSelected(OnElementSelected);
        }
        #endregion
    }
}
