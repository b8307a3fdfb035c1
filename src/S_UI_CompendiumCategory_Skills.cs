/*
 * Builds and drives the skill page of the compendium: entries grouped under headers, selection
 * highlighting, and a preview with a detailed description of the chosen skill. Population waits
 * until Init and is guarded by a flag, so it runs once and subscribes to the shared
 * element-selected event once. A selection broadcast through that event reaches OnElementSelected,
 * which replaces the preview prefab and fills it from the config. OnEnable selects the first
 * unlocked entry, and OnDestroy removes the event subscription.
 */
using System.Collections.Generic;
using System.Linq;
using CyroRia.Compendium;
using CyroRia.Skills;
using CyroRia.UI;
using UnityEngine;
using UnityEngine.UI;

public class S_UI_CompendiumCategory_Skills : MonoBehaviour, ICompendiumCategory
{
    [SerializeField] ECompendiumCategory _categoryType;
    [SerializeField] S_UI_CompendiumNavButton _navButton;
    [SerializeField] S_UI_CompendiumCategory_Description_Skills _descriptionPanel;
    /// <summary>
    /// Filled in display order by PopulateCategory, and both the button listeners and SelectElement
    /// rely on indices into this list.
    /// </summary>
    [HideInInspector] public List<S_UI_CompendiumElement> _elements;
    [SerializeField] GameObject _elementPrefab;
    [SerializeField] GameObject _skillGroupPrefab;
    [SerializeField] GameObject _root;
    [SerializeField] ScrollRect _scrollRect;
    public SO_CompendiumConfig[] Configs;
    /// <summary>
    /// Maps each spawned element back to its config, so SelectFirst can broadcast the right config.
    /// </summary>
    readonly Dictionary<S_UI_CompendiumElement, SO_CompendiumConfig> _elementConfigs = new Dictionary<S_UI_CompendiumElement, SO_CompendiumConfig>();

    [SerializeField] GameObject _previewRoot;
    /// <summary>
    /// The preview currently shown, replaced on each skill selection and destroyed on disable.
    /// </summary>
    GameObject _previewSkill;

    bool _hasUnseenEntries;
    public ECompendiumCategory CategoryType { get { return _categoryType; } }
    public S_UI_CompendiumNavButton NavButton { get { return _navButton; } }

    bool _categoryPopulated;

    /// <summary>
    /// Sums the Description length of every config plus, once for each distinct skill group, that
    /// group's Description length. For example, two configs in one group with lengths 3 and 2 and a
    /// group length of 4 give 9.
    /// </summary>
    public int GetTotalEntries
    {
        get
        {
            int total = 0;

            List<SkillGroup> skillGroups = new List<SkillGroup>();

            for (int i = 0; i < Configs.Length; i++)
            {
                SO_CompendiumConfig_Skill skillConfig = Configs[i] as SO_CompendiumConfig_Skill;

                if (!skillGroups.Contains(skillConfig.SkillGroup))
                {
                    skillGroups.Add(skillConfig.SkillGroup);
                    total += skillConfig.SkillGroupConfig.Description.Length;
                }
                total += Configs[i].Description.Length;
            }
            return total;
        }
    }

    public bool HasUnseenEntries => _hasUnseenEntries;

    public void SetVerticalScroll(float yPos)
    {
        _scrollRect.verticalNormalizedPosition = yPos;
    }

    /// <summary>
    /// Runs each time the panel is shown, and selects nothing if no element is unlocked.
    /// </summary>
    private void OnEnable()
    {
        SelectFirst();
    }

    public void Init() //this method exists so that the elements are not initialized all at once. rather they are initialized just in time when the category is selected
    {
        InitCategories();
    }

    public void InitCategories()
    {
        // The guard stops repeated calls from duplicating elements or adding a second event
        // subscription.
        if (_categoryPopulated) return;

        PopulateCategory();

        S_CompendiumEvents.SubscribeToElementSelected(OnElementSelected);

        _categoryPopulated = true;
    }

    void PopulateCategory()
    {
        // Groups are ordered alphabetically by enum name, not by enum value.
        List<SkillGroup> skillGroupsList = new((SkillGroup[])System.Enum.GetValues(typeof(SkillGroup)));
        skillGroupsList.Sort((x, y) => x.ToString().CompareTo(y.ToString()));

        foreach (var skillGroup in skillGroupsList)
        {
            bool groupHasSkill = false;
            foreach (var config in Configs)
            {
                var skillConfig = config as SO_CompendiumConfig_Skill;
                if (skillConfig != null && skillConfig.SkillGroupConfig.SkillGroup == skillGroup)
                {
                    groupHasSkill = true;
                    break;
                }
            }

            // Headers are created only for groups with at least one skill config.
            if (groupHasSkill)
            {
                var skillGroupElement = Instantiate(_skillGroupPrefab, _root.transform).GetComponent<S_UI_CompendiumElement_SkillGroup>();
                skillGroupElement.SetTitle(skillGroup);

                foreach (var config in Configs)
                {
                    var skillConfig = config as SO_CompendiumConfig_Skill;
                    if (skillConfig != null && skillConfig.SkillGroupConfig.SkillGroup == skillGroup)
                    {
                        var elementObject = Instantiate(_elementPrefab, skillGroupElement.Content.transform);
                        var element = elementObject.GetComponent<S_UI_CompendiumElement>();
                        _elements.Add(element);
                        _elementConfigs[element] = skillConfig;
                        element.Init(skillConfig);

                        // Any recorded progress above zero unlocks the entry.
                        if (S_AccountManager.GetCompendiumEntryProgress(skillConfig.Name) > 0)
                        {
                            element.SetUnlocked();
                        }
                        else
                        {
                            element.SetLocked();
                        }
                        // The index is looked up at click time from the captured element, so it
                        // follows the element's current position in _elements.
                        element.Button.onClick.AddListener(() => SelectElement(_elements.IndexOf(element)));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the first unlocked element in list order, broadcasts its config so the preview
    /// updates, then highlights it. With no unlocked element, nothing happens.
    /// </summary>
    public virtual void SelectFirst()
    {
        for (int i = 0; i < _elements.Count; i++)
        {
            var element = _elements[i];

            if (element.IsUnlocked)
            {
                S_CompendiumEvents.ElementSelected(_elementConfigs[element]);
                SelectElement(i);
                return;
            }
        }
    }

    /// <summary>
    /// Highlights only the element at index and deselects the rest, so an index outside the list
    /// deselects all of them.
    /// </summary>
    public virtual void SelectElement(int index)
    {
        for (int i = 0; i < _elements.Count; i++)
        {
            var element = _elements[i];

            if (i == index)
            {
                element.Select();
            }
            else
            {
                element.Deselect();
            }
        }
    }

    public List<S_UI_CompendiumElement> GetAllElements()
    {
        return _elements;
    }

    public List<S_UI_CompendiumCategory_SubCategory> GetAllSubCategories() { return null; }

    /// <summary>
    /// Lights the nav button if any element reports an unseen indicator, and caches the result for
    /// HasUnseenEntries.
    /// </summary>
    public void SetIndicatorOfCategoryButton()
    {
        bool hasUnseenEntries = false;

        foreach (var element in GetAllElements())
        {
            if (element.GetIndicatorState())
            {
                hasUnseenEntries = true;
                break;
            }
        }

        _navButton.SetIndicatorState(hasUnseenEntries);
        _hasUnseenEntries = hasUnseenEntries;
    }

    //when element is selected
    public void OnElementSelected(SO_CompendiumConfig config)
    {
        // Returns early for configs whose type is not Skill.
        if (config.Type != ECompendiumConfigType.Skill) return;

        SpawnSkillPreview(config);
        SetupUIFromConfig(config);
    }
    /// <summary>
    /// Destroys anything left under the preview root and the tracked preview, then spawns the
    /// config's prefab there. Both branches end with a fresh instance.
    /// </summary>
    private void SpawnSkillPreview(SO_CompendiumConfig config)
    {
        if (_previewRoot.transform.childCount > 0)
        {
            ClearRoot();
        }

        if (_previewSkill != null)
        {
            Destroy(_previewSkill);

            _previewSkill = Instantiate(config.ElementPrefab, _previewRoot.transform);
        }
        else
        {
            _previewSkill = Instantiate(config.ElementPrefab, _previewRoot.transform);
        }
    }

    /// <summary>
    /// SpawnSkillPreview must run first, since this reads the component from the new preview. It
    /// builds a skill of the config's type to feed the detailed description.
    /// </summary>
    public void SetupUIFromConfig(SO_CompendiumConfig config)
    {
        var skillConfig = config as SO_CompendiumConfig_Skill;
        var skill = S_SkillsGenerator.GenerateSkillOfType(skillConfig.SkillType);

        _previewSkill.GetComponent<S_UI_DetailedSkillDescription>().Init(skill);
        _descriptionPanel.SetDescription(skillConfig.SkillGroupConfig);
    }

    private void ClearRoot() //remove all potential preview prefabs that may have remained
    {
        foreach (Transform t in _previewRoot.transform)
        {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Drops the preview when the panel is hidden, and the selection in OnEnable spawns a new one.
    /// </summary>
    private void OnDisable()
    {
        if (_previewSkill != null)
            Destroy(_previewSkill);
    }

    /// <summary>
    /// Pairs with the single subscription made in InitCategories.
    /// </summary>
    private void OnDestroy()
    {
        S_CompendiumEvents.UnsubscribeFromElementSelected(OnElementSelected);
    }
}
