/*
 * Builds and runs the world tab of the compendium. PopulateCategory creates one element per
 * config, in Configs order, locked or unlocked by account progress. OnElementSelected, subscribed
 * once in Init, shows the config's translated name, description and icon. Selections travel
 * through the shared element-selected event, so other categories receive the same calls and filter
 * by type.
 */
using System.Collections.Generic;
using CyroRia.Compendium;
using CyroRia.PlayerInput;
using CyroRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class S_UI_CompendiumCategory_World : MonoBehaviour, ICompendiumCategory
{
    [SerializeField] private ECompendiumCategory _categoryType;

    [SerializeField] private S_UI_CompendiumNavButton _navButton;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private S_UI_CompendiumCategory_Description _descriptionPanel;

    [HideInInspector] public List<S_UI_CompendiumElement> _elements;
    [SerializeField] private GameObject _elementPrefab;
    [SerializeField] private GameObject _root;
    [SerializeField] private ScrollRect _scrollRect;
    
    public SO_CompendiumConfig[] Configs;

    [SerializeField] private Image _worldElementPreview;

    private bool _hasUnseenEntries;
    /// <summary>
    /// Guards Init so elements are created and the event subscribed only once.
    /// </summary>
    private bool _categoryPopulated;
    
    public ECompendiumCategory CategoryType => _categoryType;
    public S_UI_CompendiumNavButton NavButton => _navButton;

    public int GetTotalEntries
    {
        get
        {
            int entries = 0;
            foreach (SO_CompendiumConfig config in Configs)
            {
                // Counts description entries across all configs, not the configs themselves.
                entries += config.Description.Length;
            }

            return entries;
        }
    }

    public bool HasUnseenEntries => _hasUnseenEntries;
    
    public void SetVerticalScroll(float yPos)
    {
        _scrollRect.verticalNormalizedPosition = yPos;
    }

    private void OnEnable()
    {
        // Each show selects the first unlocked entry and raises its event; with none unlocked
        // nothing happens.
        SelectFirst();
    }

    public void Init()
    {
        if (_categoryPopulated)
        {
            return;
        }
        
        PopulateCategory();
        
        S_CompendiumEvents.SubscribeToElementSelected(OnElementSelected);
        _categoryPopulated = true;
    }

    public virtual void PopulateCategory()
    {
        for (int i = 0; i < Configs.Length; i++)
        {
            // Copy of the loop variable so each click listener keeps its own index.
            int index = i;
            S_UI_CompendiumElement element = Instantiate(_elementPrefab, _root.transform).GetComponent<S_UI_CompendiumElement>();
            // Element i is built from Configs[i], which SelectFirst relies on to pair them by
            // index.
            _elements.Add(element);
            element.Init(Configs[i]);
            
            // Progress above zero for the config's Name unlocks the entry; zero or less locks it.
            if (S_AccountManager.GetCompendiumEntryProgress(Configs[i].Name) > 0)
            {
                element.SetUnlocked();
            }
            else
            {
                element.SetLocked();
            }

            element.Button.onClick.AddListener(() => SelectElement(index));
        }
    }

    public virtual void SelectFirst()
    {
        for (int i = 0; i < _elements.Count; i++)
        {
            if (_elements[i].IsUnlocked)
            {
                S_CompendiumEvents.ElementSelected(Configs[i]);
                SelectElement(i);
                break;
            }
        }
    }

    public virtual void SelectElement(int index)
    {
        // Selects only the element at index and deselects the rest; an out-of-range index
        // deselects all.
        for (int i = 0; i < _elements.Count; i++)
        {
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
        // No subcategories here; returns null.
        return null;
    }

    public void SetIndicatorOfCategoryButton()
    {
        // Ends true if any element's indicator is on; the nav button and HasUnseenEntries both
        // take this value, and an empty list gives false.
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
        // Configs of other types belong to other categories listening on the same event.
        if (config.Type != ECompendiumConfigType.World)
        {
            return;
        }
        
        SetupUIFromConfig(config);
        SetupWorldElementPreview(config);
    }

    public void SetupUIFromConfig(SO_CompendiumConfig config)
    {
        _name.text = I2.Loc.LocalizationManager.GetTranslation(config.Name);
        
        _descriptionPanel.SetDescription(config);
    }

    private void SetupWorldElementPreview(SO_CompendiumConfig config)
    {
        // The preview is only the config's Icon sprite, replaced on each selection.
        _worldElementPreview.sprite = config.Icon;
    }
}
