/*
 * Builds and runs the weapon tab of the compendium. PopulateCategory groups weapon configs by
 * weapon type, one group per type that has configs, and creates one element per config, kept in
 * two index-aligned lists of elements and configs. A selection raises the shared element-selected
 * event. OnElementSelected, subscribed once in InitCategories, fills the name, title and
 * description and spawns a 3D preview under a scene root found by name, which Update then spins
 * from mouse or gamepad input. Init must run before a selection needs that root and camera.
 */
using System;
using System.Collections.Generic;
using CyroRia.Compendium;
using CyroRia.MainMenu;
using CyroRia.PlayerInput;
using CyroRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class S_UI_CompendiumCategory_Weapons : MonoBehaviour, ICompendiumCategory
{
    [SerializeField] private ECompendiumCategory _categoryType;
    
    [SerializeField] private S_UI_CompendiumNavButton _navButton;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private S_UI_CompendiumCategory_Description _descriptionPanel;
    
    [HideInInspector] public List<S_UI_CompendiumElement> _elements;
    /// <summary>
    /// Holds one entry per created element, at the same index as in _elements, so SelectFirst can
    /// raise the event with the matching config.
    /// </summary>
    private readonly List<SO_CompendiumConfig> _elementConfigs = new List<SO_CompendiumConfig>();
    [SerializeField] private GameObject _elementPrefab;
    [SerializeField] private GameObject _weaponGroupPrefab;
    [SerializeField] private GameObject _root;
    
    public SO_CompendiumConfig[] Configs;

    [Header("Render Target Setup")] 
    [SerializeField] private GameObject _compendiumSetupRoot;
    [SerializeField] private GameObject _compendiumCamera;
    
    public ECompendiumCategory CategoryType => _categoryType;
    public S_UI_CompendiumNavButton NavButton => _navButton;

    /// <summary>
    /// Sums the Length of each config's Description, so it counts description entries, not configs;
    /// an empty Configs gives 0.
    /// </summary>
    public int GetTotalEntries
    {
        get
        {
            int entries = 0;
            foreach (SO_CompendiumConfig config in Configs)
            {
                entries += config.Description.Length;
            }

            return entries;
        }
    }

    /// <summary>
    /// Set only by SetIndicatorOfCategoryButton.
    /// </summary>
    private bool _hasUnseenEntries;
    /// <summary>
    /// Guards InitCategories so elements are built and the event subscribed only once.
    /// </summary>
    private bool _categoryPopulated;

    public bool HasUnseenEntries => _hasUnseenEntries;

    [SerializeField] private ScrollRect _scrollRect;
    
    public void SetVerticalScroll(float yPos)
    {
        _scrollRect.verticalNormalizedPosition = yPos;
    }

    /// <summary>
    /// Runs each time the tab is shown, selecting the first unlocked entry and rebuilding its
    /// preview; with no unlocked entries nothing is selected.
    /// </summary>
    private void OnEnable()
    {
        SelectFirst();
    }

    public void Init()
    {
        InitCategories();
        // Runs on every Init call, even when the category is already populated.
        GetCameraAndCompendiumRoot();
    }

    public void InitCategories()
    {
        if (_categoryPopulated)
        {
            return;
        }
        
        PopulateCategory();
        
        S_CompendiumEvents.SubscribeToElementSelected(OnElementSelected);
        _categoryPopulated = true;
    }

    /// <summary>
    /// The spawned preview instance; compares equal to null when none exists or after it is
    /// destroyed.
    /// </summary>
    private GameObject _previewWeapon;

    private void Update()
    {
        RotateWeapon();
    }

    private void RotateWeapon()
    {
        if (_previewWeapon != null)
        {
            // Keyboard rotation also needs _canRotate set through CanRotateWeapon; each frame
            // turns by mouse X times -5 degrees around world up, with no delta-time scaling.
            if (S_InputManager.CurrentDevice == Device.Keyboard && _canRotate)
            {
                _previewWeapon.transform.Rotate(Vector3.up,Input.GetAxis("Mouse X") * -5, Space.World);
            }

            if (S_InputManager.CurrentDevice == Device.GamePad)
            {
                // Pause-menu and main-menu scroll inputs are summed, so either context can turn
                // the model.
                var inputScroll = S_InputManager.PauseMenuContext.ScrollMenus.ReadValue<Vector2>();
                inputScroll += S_InputManager.MainMenuContext.ScrollView.ReadValue<Vector2>();
                
                // Uses unscaled time so rotation works while the game is paused: a full right
                // stick (x = 1) turns the model 150 degrees per second in the negative direction.
                _previewWeapon.transform.Rotate(Vector3.up,-inputScroll.x * Time.unscaledDeltaTime * 150, Space.World);
            }
        }        
    }

    private bool _canRotate;
    public void CanRotateWeapon(bool state)
    {
        _canRotate = state;
    }

    private void GetCameraAndCompendiumRoot()
    {
        // Replaces any serialized references with scene objects found by exact name; if none is
        // found the field becomes null.
        _compendiumSetupRoot = GameObject.Find("CompendiumSetupRoot");
        _compendiumCamera = GameObject.Find("CompendiumCamera");
    }


    public virtual void PopulateCategory()
    {
        // Every enum value is listed and sorted by its name string, so groups appear
        // alphabetically rather than in enum order.
        var weaponTypes = new List<CompendiumWeaponType>(Enum.GetValues(typeof(CompendiumWeaponType)) as CompendiumWeaponType[]);
        weaponTypes.Sort(delegate (CompendiumWeaponType x, CompendiumWeaponType y)
        {
            return x.ToString().CompareTo(y.ToString());
        });
        
        foreach (CompendiumWeaponType weaponType in weaponTypes)
        {
            bool weaponTypeExists = false;
            // This first pass only checks whether any weapon config has this type, so no empty
            // group is created.
            foreach (SO_CompendiumConfig compendiumConfig in Configs)
            {
                // Configs that are not weapon configs cast to null and are skipped.
                var weaponConfig = compendiumConfig as SO_CompendiumConfig_Weapon;

                if (weaponConfig != null && weaponConfig.WeaponType == weaponType)
                {
                    weaponTypeExists = true;
                    break;
                }
            }

            if (!weaponTypeExists)
            {
                continue;
            }
            
            S_UI_CompendiumElement_WeaponGroup weaponGroup = Instantiate(_weaponGroupPrefab, _root.transform).GetComponent<S_UI_CompendiumElement_WeaponGroup>();
            weaponGroup.SetTitle(weaponType);
            // Second pass creates this group's elements in Configs order.
            foreach (SO_CompendiumConfig compendiumConfig in Configs)
            {
                var weaponConfig = compendiumConfig as SO_CompendiumConfig_Weapon;

                if (weaponConfig != null && weaponConfig.WeaponType == weaponType)
                {
                    GameObject compendiumElement = Instantiate(_elementPrefab, weaponGroup.Content.transform);
                    S_UI_CompendiumElement element =
                        compendiumElement.GetComponent<S_UI_CompendiumElement>();
                    // Both lists grow together here, keeping their indices aligned.
                    _elements.Add(element);
                    _elementConfigs.Add(weaponConfig);
                    
                    element.Init(weaponConfig);
                    //lock if progress is 0
                    if (S_AccountManager.GetCompendiumEntryProgress(weaponConfig.Name) > 0)
                    {
                        //if not 0 => elements should be unlocked
                        element.SetUnlocked();
                    }
                    else
                    {
                        element.SetLocked();
                        //lock element
                    }
                    // The index is looked up at click time from the element's place in _elements,
                    // the flat order across all groups.
                    element.Button.onClick.AddListener(() => SelectElement(_elements.IndexOf(element)));
                }
            }
        }
        
    }

    public virtual void SelectFirst()
    {
        // Selects by element index and raises the event with the config that element was built from.
        for (int i = 0; i < _elements.Count; i++)
        {
            // Picks the lowest index whose element is unlocked; the event is raised before the
            // visual selection.
            if (_elements[i].IsUnlocked)
            {
                S_CompendiumEvents.ElementSelected(_elementConfigs[i]);
                SelectElement(i);
                break;
            }
        }
    }
    
    public virtual void SelectElement(int index)
    {
        for (int i = 0; i < _elements.Count; i++)
        {
            // Only the element at index is selected and all others deselected; an out-of-range
            // index deselects all.
            if (i == index)
            {
                _elements[i].Select();
                continue;
            }
            _elements[i].Deselect();
        }
    }

    public List<S_UI_CompendiumElement> GetAllElements()
    {
        return _elements;
    }

    public List<S_UI_CompendiumCategory_SubCategory> GetAllSubCategories()
    {
        // Weapons have no subcategories; callers get null, not an empty list.
        return null;
    }

    public void SetIndicatorOfCategoryButton()
    {
        // Ends true when any element's indicator is on, false when none is or the list is empty;
        // the nav button and HasUnseenEntries both take that value.
        bool hasSeenAllCategoryElements = false;

        foreach (S_UI_CompendiumElement element in GetAllElements())
        {
            if (element.GetIndicatorState())
            {
                //category hasn't been seen
                hasSeenAllCategoryElements = true;
                break;
            }
            
            //category has been seen
        }
        
        _navButton.SetIndicatorState(hasSeenAllCategoryElements);
        _hasUnseenEntries = hasSeenAllCategoryElements;
    }

    public void OnElementSelected(SO_CompendiumConfig config)
    {
        // Every category listens to the same event, so each ignores configs of other types.
        if (config.Type != ECompendiumConfigType.Weapon)
        {
            return;
        }
        
        SetupUIFromConfig(config);
        
        // If clicked the same element, don't respawn element.
        if (_previewWeapon != null && _previewWeapon.name == config.ElementPrefab.name + "(Clone)")
        {
            // Instantiate names copies with a "(Clone)" suffix, so a match means this prefab is
            // already shown and only the text was refreshed.
            return;
        }

        SetupWeaponPreview(config);
    }

    public void SetupUIFromConfig(SO_CompendiumConfig config)
    {
        _name.text = I2.Loc.LocalizationManager.GetTranslation(config.Name);
        _title.text = I2.Loc.LocalizationManager.GetTranslation(config.Title);
        
        _descriptionPanel.SetDescription(config);
    }

    private void SpawnWeaponPreview(SO_CompendiumConfig config)
    {
        // Removes everything under the setup root, including a NestedRoot left by an earlier
        // nested preview.
        if (_compendiumSetupRoot.transform.childCount > 0)
        {
            ClearRoot();
        }

        if (_previewWeapon != null)
        {
            Destroy(_previewWeapon);
        }
        // The new copy starts under the setup root; SetupWeaponPreview may re-parent it.
        _previewWeapon = Instantiate(config.ElementPrefab, _compendiumSetupRoot.transform);
    }

    private void SetupWeaponPreview(SO_CompendiumConfig config)
    {
        SpawnWeaponPreview(config);
        
        if (config.ShouldBeNested)
        {
            // Nested configs get a wrapper: the preview sits at zero local offset inside it and
            // the wrapper takes the config's position and rotation, so the preview's pivot lands
            // at the configured point.
            GameObject nestedRoot = new GameObject("NestedRoot");
            nestedRoot.transform.SetParent(_compendiumSetupRoot.transform);
            
            _previewWeapon.transform.SetParent(nestedRoot.transform);
            _previewWeapon.transform.localPosition = Vector3.zero;
            _previewWeapon.transform.localEulerAngles = Vector3.zero;
            
            nestedRoot.transform.localPosition = config.NestedPosition;
            nestedRoot.transform.localEulerAngles = config.NestedRotation;
        }
        else
        {
            _previewWeapon.transform.position = _compendiumSetupRoot.transform.position;
            // Turns the model 90 degrees around its own up axis, since Rotate defaults to local
            // space.
            _previewWeapon.transform.Rotate(Vector3.up, 90);
        }

        if (config.ShouldUsePreviewObjectCustomTransform)
        {            
            // Requires the prefab to have at least one child; the first child gets the config's
            // local offset and rotation.
            GameObject previewObject = _previewWeapon.transform.GetChild(0).gameObject;
            previewObject.transform.localPosition = config.PreviewObjectCustomPosition;
            previewObject.transform.localEulerAngles = config.PreviewObjectCustomRotation;
        }
        
        // The camera is moved for every spawned preview, so each config sets its own framing.
        _compendiumCamera.transform.localPosition = config.CompendiumCameraPosition;
        _compendiumCamera.transform.localEulerAngles = config.CompendiumCameraRotation;
    }

    private void ClearRoot()
    {
        // Destroy takes effect at the end of the frame, so the child list does not change during
        // this loop.
        foreach (Transform child in _compendiumSetupRoot.transform)
        {
            Destroy(child.gameObject);
        }
    }

    private void OnDisable()
    {
        // Once destroyed, the preview compares equal to null, so the clone-name check fails on the
        // next show and OnEnable's selection spawns a fresh one.
        if (_previewWeapon != null)
        {
            Destroy(_previewWeapon);
        }
        
    }

    private void OnDestroy()
    {
        // Pairs with the subscription made in InitCategories.
        S_CompendiumEvents.UnsubscribeFromElementSelected(OnElementSelected);
    }
}
