/*
 * Fills a prophecy card's UI from an SO_ProphecyCard asset and animates where the card sits on
 * screen. InitCard (or OnValidate in the editor) stores the asset and calls UpdateCardVisuals.
 * That method sets colours and texts, shows the reward panel that matches the card's reward type,
 * fills it with generated items, skills or stat lines, and reads progress from S_AccountManager
 * for the counter. Complete, Select and SetClaimingEnabled record flags that OnEnable replays, and
 * Claim reports the claim to S_AccountManager. Every frame, Update eases _mainHolder toward a
 * referenced layout transform, or, after TravelToPosition, shrinks it toward a destination and
 * raises OnDisappeared.
 */
namespace CyroRia.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using CyroRia.Inventory;
    using CyroRia.ProphecyCards;
    using CyroRia.Skills;
    using CyroRia.Stats;

    /// <summary>
    /// Represents a prophecy card UI.
    /// </summary>
    public class S_UI_ProphecyCard : MonoBehaviour
    {
        /// <summary>
        /// Items built from the card's ItemsToAddToPool; only the ItemAddedToPool branch of
        /// UpdateCardVisuals assigns it, so other reward types leave whatever value it already
        /// held.
        /// </summary>
        private S_InventoryItem[] rewardItem;

        /// <summary>
        /// Skill configs assigned only by the SkillAddedToPool and UpgradeSkills branches;
        /// OnRewardSkillHovered refuses to act while it is null or empty.
        /// </summary>
        private SO_SkillConfig[] rewardConfig;

        // CONSTANTS
        private const float BG_OVERLAY_MULTIPLIER = 0.1132075f;

        // STORED REFERENCES
        [SerializeField]
        private SO_ProphecyCard _baseInput;

        /// <summary>
        /// Update and the positioning methods move and scale this holder: GoToPosition and
        /// TravelToPosition work in world position, while the follow logic works in
        /// anchoredPosition.
        /// </summary>
        [SerializeField]
        private RectTransform _mainHolder;

        [SerializeField]
        private RectTransform _contentHolder;

        [SerializeField]
        private Image _background;

        [SerializeField]
        private Image _bgOverlay;

        [SerializeField]
        private Image _cardImage;

        [SerializeField]
        private Image _cardNameBorder;

        [SerializeField]
        private TextMeshProUGUI _CardNameText;

        [SerializeField]
        private TextMeshProUGUI _cardRequirementsText;

        [SerializeField]
        private TextMeshProUGUI _cardLoreText;

        [SerializeField]
        private GameObject _counterHolder;

        [SerializeField]
        private TextMeshProUGUI _counterText;

        [SerializeField]
        private RectTransform _progressBar;

        [SerializeField]
        private GameObject _labelCompleted;

        [SerializeField]
        private GameObject _selectedGlow;

        [Header("Animations")]
        [SerializeField]
        private Animator _anim;

        [Header("Rewards")]
        [SerializeField]
        private TextMeshProUGUI _cardRewardText;

        [Space(30)]

        [SerializeField]
        private GameObject _cardRewardItemHolder;

        [SerializeField]
        private GameObject _singleItemReward;

        [SerializeField]
        private GameObject _multipleItemsReward;

        [SerializeField]
        private S_UI_ItemIcon[] _itemIcon;

        [SerializeField]
        private S_UI_ItemDescription _itemDescription;

        [Space(30)]

        [SerializeField]
        private GameObject _cardRewardSkillHolder;

        [SerializeField]
        private GameObject _singleSkillReward;

        [SerializeField]
        private GameObject _multipleSkillReward;

        [SerializeField]
        private GameObject _singleSkillUpgrade;

        [SerializeField]
        private GameObject _multipleSkillUpgrade;

        [SerializeField]
        private S_UI_SkillIcon[] _skillIcons;

        [SerializeField]
        private S_UI_DetailedSkillDescription[] _skillDescriptionsHoveredDescription;

        [SerializeField]
        private GameObject _cardRewardPermanentStatsHolder;

        [SerializeField]
        private GameObject[] _permanentStatBonuses;

        [SerializeField]
        private GameObject _curseLimitReward;

        [SerializeField]
        private TextMeshProUGUI _curseLimitRewardDescription;

        [SerializeField]
        private GameObject _coinIncreaseReward;

        [SerializeField]
        private TextMeshProUGUI _coinIncreaseRewardDescription;

        [SerializeField]
        private Color normalSkillNameColor;

        [SerializeField]
        private Color upgradedSkillNameColor;

        /// <summary>
        /// Reads the ID straight from the assigned asset, so it needs InitCard or an inspector
        /// value first.
        /// </summary>
        public ProphecyCardType Type => _baseInput.CardID;

        #region Internal Machinery

        /// <summary>
        /// Redraws in the editor whenever inspector values change; the null check matters because
        /// UpdateCardVisuals dereferences _baseInput throughout.
        /// </summary>
        private void OnValidate()
        {
            if (_baseInput != null)
            {
                UpdateCardVisuals();
            }
        }

        /// <summary>
        /// Assigns the card and redraws it, then makes sure both events exist, because
        /// ClaimAnimationFinished and Update call Invoke on them without a null check.
        /// </summary>
        public void InitCard(SO_ProphecyCard card)
        {
            _baseInput = card;
            UpdateCardVisuals();

            if (OnClaimedAnimationFinished == null)
            {
                OnClaimedAnimationFinished = new UnityEngine.Events.UnityEvent();
            }

            if (OnDisappeared == null)
            {
                OnDisappeared = new UnityEngine.Events.UnityEvent();
            }

            // Only skill slot 0 is addressed here; the loop in UpdateCardVisuals has already
            // hidden every skill description.
            OnRewardItemLostFocus();
            OnRewardSkillLostFocus(0);
        }

        /// <summary>
        /// Returns the stored array itself, or null if no item reward has been generated on this
        /// card.
        /// </summary>
        public S_InventoryItem[] GetRewardItems()
        {
            return rewardItem;
        }

        public SO_SkillConfig[] GetRewardSkills()
        {
            return rewardConfig;
        }

        /// <summary>
        /// Fills the description panel with the hovered item before showing it; the guard only
        /// rejects an empty reward, so the caller must pass an index below rewardItem.Length.
        /// </summary>
        public void OnRewardItemHovered(int item)
        {
            if (rewardItem == null || rewardItem.Length == 0) return;
            RectTransform rectTransform = _itemDescription.GetComponent<RectTransform>();
            _itemDescription.ShowItem(rewardItem[item]);
            rectTransform.gameObject.SetActive(true);
        }

        public void OnRewardItemLostFocus()
        {
            _itemDescription.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only activates the panel, because UpdateCardVisuals has already initialised each
        /// description with its skill; skillIndex must be valid for
        /// _skillDescriptionsHoveredDescription.
        /// </summary>
        public void OnRewardSkillHovered(int skillIndex)
        {
            if (_skillDescriptionsHoveredDescription == null || _skillDescriptionsHoveredDescription.Length == 0) return;
            if (rewardConfig == null || rewardConfig.Length == 0) return;
            RectTransform rectTransform = _skillDescriptionsHoveredDescription[skillIndex].GetComponent<RectTransform>();
            rectTransform.gameObject.SetActive(true);
        }

        /// <summary>
        /// Has no bounds check; InitCard, DestroyCard and Claim all pass 0, so the description
        /// array needs at least one entry.
        /// </summary>
        public void OnRewardSkillLostFocus(int skillIndex)
        {
            _skillDescriptionsHoveredDescription[skillIndex].gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides the hover panels first, then destroys the card after delay seconds; a delay of
        /// zero or less uses the immediate Destroy overload.
        /// </summary>
        public void DestroyCard(float delay = 0)
        {
            OnRewardItemLostFocus();
            OnRewardSkillLostFocus(0);
            if (delay > 0)
            {
                Destroy(gameObject, delay);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Works in a fixed order: header visuals, reward-panel visibility, hiding hover panels,
        /// filling the panel for the current reward type, and finally the progress counter.
        /// </summary>
        private void UpdateCardVisuals()
        {
            gameObject.name = string.Format("Prophecy Card ({0})", _baseInput.CardID.ToString());
            _cardImage.sprite = _baseInput.CardIcon;
            _background.color = _baseInput.DominantColor;
            // Blends halfway toward white; a dominant colour of (0.2, 0.4, 0.6) gives a border of
            // (0.6, 0.7, 0.8).
            _cardNameBorder.color = Color.Lerp(_baseInput.DominantColor, Color.white, 0.5f);

            Color bgOverlayColor = new Color(_baseInput.DominantColor.r * BG_OVERLAY_MULTIPLIER,
                _baseInput.DominantColor.g * BG_OVERLAY_MULTIPLIER, _baseInput.DominantColor.b * BG_OVERLAY_MULTIPLIER, 1);

            _bgOverlay.color = bgOverlayColor;

            _CardNameText.text = _baseInput.CardName.GetTranslation();
            _cardRequirementsText.text = _baseInput.GetRequirementText();
            _cardLoreText.text = _baseInput.CardDescription.GetTranslation();
            // Each reward type turns on at most one holder: the text line serves BrightnessCharge
            // and MaxSkillSlots, and the skill holder serves both SkillAddedToPool and
            // UpgradeSkills.
            _cardRewardText.gameObject.SetActive(_baseInput.ProphecyRewardType == ProphecyRewardType.BrightnessCharge || _baseInput.ProphecyRewardType == ProphecyRewardType.MaxSkillSlots);
            _cardRewardItemHolder.SetActive(_baseInput.ProphecyRewardType == ProphecyRewardType.ItemAddedToPool);
            _cardRewardSkillHolder.SetActive(_baseInput.ProphecyRewardType == ProphecyRewardType.SkillAddedToPool || _baseInput.ProphecyRewardType == ProphecyRewardType.UpgradeSkills);
            _cardRewardPermanentStatsHolder.SetActive(_baseInput.ProphecyRewardType == ProphecyRewardType.PermanentStatBoost);
            _curseLimitReward.SetActive(_baseInput.ProphecyRewardType == ProphecyRewardType.DarknessCurseLimitIncrease);
            _coinIncreaseReward.SetActive(_baseInput.ProphecyRewardType == ProphecyRewardType.StartingCoinIncrease);

            // Hides every hover description so none stays open from a previous card; foreach
            // requires the array to be assigned.
            foreach (S_UI_DetailedSkillDescription description in _skillDescriptionsHoveredDescription)
            {
                description.gameObject.SetActive(false);
            }

            _itemDescription.gameObject.SetActive(false);

            // For Repentance only, once S_AccountManager reports it completed, the reward key with
            // "_Alternate" appended is translated in place of the normal key.
            if (_baseInput.ProphecyRewardType == ProphecyRewardType.BrightnessCharge)
            {
                bool useAlt = false;
                if (_baseInput.CardID == ProphecyCardType.Repentance)
                {
                    if (S_AccountManager.IsProphecyCardCompleted(ProphecyCardType.Repentance))
                    {
                        useAlt = true;
                    }
                }

                if (!useAlt)
                {
                    _cardRewardText.text = _baseInput.CardReward.GetTranslation();
                }
                else
                {
                    _cardRewardText.text = (_baseInput.CardReward + "_Alternate").GetTranslation();
                }
            }
            else if (_baseInput.ProphecyRewardType == ProphecyRewardType.MaxSkillSlots)
            {
                _cardRewardText.text = "Prophecies/CardReward_MaxSkillSlots".GetTranslation();
            }
            else if (_baseInput.ProphecyRewardType == ProphecyRewardType.ItemAddedToPool)
            {
                // Generates fresh item instances from the definitions on every redraw, so each
                // InitCard or OnValidate replaces the items that GetRewardItems returns.
                System.Collections.Generic.List<S_InventoryItem> generatedItems = new System.Collections.Generic.List<S_InventoryItem>();

                foreach (SO_ItemBaseDefinition definition in _baseInput.ItemsToAddToPool)
                {
                    S_InventoryItem item = S_ItemGenerator.GenerateItem(definition);
                    generatedItems.Add(item);
                }

                rewardItem = generatedItems.ToArray();

                // The single-item layout covers both zero and one item; two or more use the
                // multiple layout.
                _singleItemReward.SetActive(rewardItem.Length <= 1);
                _multipleItemsReward.SetActive(rewardItem.Length > 1);

                // The array was just created by ToArray, so it is non-null here; icon slots beyond
                // the item count are hidden, and items beyond the icon count are not shown.
                if (rewardItem != null)
                {
                    for (int i = 0; i < _itemIcon.Length; i++)
                    {
                        if (i >= rewardItem.Length)
                        {
                            _itemIcon[i].gameObject.SetActive(false);
                            continue;
                        }
                        _itemIcon[i].ShowItem(rewardItem[i]);
                        _itemIcon[i].gameObject.SetActive(true);
                    }
                }
            }
            else if (_baseInput.ProphecyRewardType == ProphecyRewardType.SkillAddedToPool)
            {
                System.Collections.Generic.List<SO_SkillConfig> skills = new System.Collections.Generic.List<SO_SkillConfig>();
                // The empty list created above is replaced by the generator's result.
                skills = S_SkillsGenerator.GetSkillDefinitions(_baseInput.SkillsToAddToPool);
                rewardConfig = skills.ToArray();

                // _skillDescriptionsHoveredDescription must be at least as long as _skillIcons,
                // since both are indexed by the same i.
                for (int i = 0; i < _skillIcons.Length; i++)
                {
                    if (i < rewardConfig.Length)
                    {
                        _skillIcons[i].RegisterSkill(rewardConfig[i]);
                        _skillIcons[i].InitEvents();

                        // The copy matters because all iterations share the for variable i;
                        // without it, every listener would see its final value, which equals
                        // _skillIcons.Length and is out of range.
                        int skillIndex = i;
                        _skillIcons[i].OnHovered.AddListener(s => OnRewardSkillHovered(skillIndex));
                        _skillIcons[i].OnLostFocus.AddListener(() => OnRewardSkillLostFocus(skillIndex));

                        S_SkillInstance skill = S_SkillsGenerator.CreateBaseSkillInstance(rewardConfig[i].SkillType);
                        // When no base instance is produced, this slot's icon and description are
                        // left in whatever active state they already had.
                        if (skill != null)
                        {
                            _skillDescriptionsHoveredDescription[i].Init(skill);
                            _skillDescriptionsHoveredDescription[i].gameObject.SetActive(false);
                            _skillIcons[i].gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        _skillIcons[i].gameObject.SetActive(false);
                        _skillDescriptionsHoveredDescription[i].gameObject.SetActive(false);
                    }
                }

                // Unlike items, zero skills shows neither the single nor the multiple layout; both
                // upgrade layouts are hidden for this reward type.
                _singleSkillReward.SetActive(rewardConfig.Length == 1);
                _multipleSkillReward.SetActive(rewardConfig.Length > 1);
                _singleSkillUpgrade.SetActive(false);
                _multipleSkillUpgrade.SetActive(false);
            }
            else if (_baseInput.ProphecyRewardType == ProphecyRewardType.UpgradeSkills)
            {
                System.Collections.Generic.List<SO_SkillConfig> skills = new System.Collections.Generic.List<SO_SkillConfig>();
                // Same slot wiring as SkillAddedToPool, but it uses upgraded skill instances and
                // the upgrade layouts, and it does not check the instance for null.
                skills = S_SkillsGenerator.GetSkillUpgrades(_baseInput.SkillsToAddToPool);
                rewardConfig = skills.ToArray();

                for (int i = 0; i < _skillIcons.Length; i++)
                {
                    if (i < rewardConfig.Length)
                    {
                        _skillIcons[i].RegisterSkill(rewardConfig[i]);
                        _skillIcons[i].InitEvents();

                        int skillIndex = i;
                        _skillIcons[i].OnHovered.AddListener(s => OnRewardSkillHovered(skillIndex));
                        _skillIcons[i].OnLostFocus.AddListener(() => OnRewardSkillLostFocus(skillIndex));

                        S_SkillInstance skillInstance = S_SkillsGenerator.CreateUpgradedSkillInstance(rewardConfig[i].SkillType);
                        _skillDescriptionsHoveredDescription[i].Init(skillInstance);
                        _skillDescriptionsHoveredDescription[i].gameObject.SetActive(false);
                        _skillIcons[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        _skillIcons[i].gameObject.SetActive(false);
                        _skillDescriptionsHoveredDescription[i].gameObject.SetActive(false);
                    }
                }

                _singleSkillReward.SetActive(false);
                _multipleSkillReward.SetActive(false);
                _singleSkillUpgrade.SetActive(rewardConfig.Length == 1);
                _multipleSkillUpgrade.SetActive(rewardConfig.Length > 1);
            }
            else if (_baseInput.ProphecyRewardType == ProphecyRewardType.PermanentStatBoost)
            {
                // One label per stat: slots beyond the stat count are hidden, and stats beyond the
                // slot count are not shown.
                S_Stat[] stats = _baseInput.BonusPermanentStats;

                for (int i = 0; i < _permanentStatBonuses.Length; i++)
                {
                    _permanentStatBonuses[i].gameObject.SetActive(i < stats.Length);

                    if (i < stats.Length)
                    {
                        var textLabel = _permanentStatBonuses[i].GetComponent<TextMeshProUGUI>();
                        var stat = stats[i];

                        // Skill-bonus stats show a rounded whole number, so an amount of 1.6 is
                        // displayed as 2.
                        if (stat.Type == StatType.AllSkills)
                        {
                            textLabel.text = string.Format("StatDescription_AllSkills".GetTranslation(), Mathf.RoundToInt(stat.Amount));
                        }
                        else if (stat.Type == StatType.SkillGroup)
                        {
                            // Specifier is cast to SkillGroup, and the enum name appended to
                            // "SkillGroupName_" forms the translation key for the group name.
                            textLabel.text = string.Format("StatDescription_SkillGroup".GetTranslation(), Mathf.RoundToInt(stat.Amount), ("SkillGroupName_" + ((SkillGroup)stat.Specifier).ToString()).GetTranslation());
                        }
                        else if (stat.Type == StatType.SpecificSkill)
                        {
                            textLabel.text = string.Format("StatDescription_SpecificSkill".GetTranslation(), Mathf.RoundToInt(stat.Amount), ("SkillName_" + ((SkillType)stat.Specifier).ToString()).GetTranslation());
                        }
                        else
                        {
                            // Any other stat type builds its key from the type name and formats
                            // the amount with FormatDecimalValue instead of rounding it.
                            textLabel.text = string.Format(("StatDescription_" + stat.Type.ToString()).GetTranslation(), stat.Amount.FormatDecimalValue());
                        }
                    }
                }
            }
            else if (_baseInput.ProphecyRewardType == ProphecyRewardType.DarknessCurseLimitIncrease)
            {
                // The translated template receives the bonus as argument {0}.
                _curseLimitRewardDescription.text = string.Format("UI/DarknessCurseLimitIncrease".GetTranslation(), _baseInput.DarknessCurseLimitBonus);
            }
            else if (_baseInput.ProphecyRewardType == ProphecyRewardType.StartingCoinIncrease)
            {
                _coinIncreaseRewardDescription.text = string.Format("UI/StartingCoinIncrease".GetTranslation(), _baseInput.StartingCoinsBonus);
            }

            // All four progress-based card classes share the same counter logic. With current 2
            // and target 5 it shows "2/5" with bar width 0.4; with current 7 it shows "5/5" and
            // the bar clamps to 1. A target of 1 or less hides the counter, which also keeps the
            // division from running with a zero target.
            if (_baseInput is SO_ProphecyCard_KillCount)
            {
                _counterHolder.SetActive(true);
                ProphecyProgress progress = S_AccountManager.GetProphecyProgress(_baseInput.CardID);
                if (progress.TargetCount > 1)
                {
                    _counterText.text = string.Format("{0}/{1}", Mathf.Min(progress.CurrentValue, progress.TargetCount), progress.TargetCount);
                    _progressBar.localScale = new Vector3(Mathf.Clamp01((float)progress.CurrentValue / (float)progress.TargetCount), 1, 1);
                }
                else
                {
                    _counterHolder.SetActive(false);
                }
            }
            else if (_baseInput is SO_ProphecyCard_DamageEvent)
            {
                _counterHolder.SetActive(true);
                ProphecyProgress progress = S_AccountManager.GetProphecyProgress(_baseInput.CardID);
                if (progress.TargetCount > 1)
                {
                    _counterText.text = string.Format("{0}/{1}", Mathf.Min(progress.CurrentValue, progress.TargetCount), progress.TargetCount);
                    _progressBar.localScale = new Vector3(Mathf.Clamp01((float)progress.CurrentValue / (float)progress.TargetCount), 1, 1);
                }
                else
                {
                    _counterHolder.SetActive(false);
                }
            }
            else if (_baseInput is SO_ProphecyCard_SpecificEvent)
            {
                _counterHolder.SetActive(true);
                ProphecyProgress progress = S_AccountManager.GetProphecyProgress(_baseInput.CardID);
                if (progress.TargetCount > 1)
                {
                    _counterText.text = string.Format("{0}/{1}", Mathf.Min(progress.CurrentValue, progress.TargetCount), progress.TargetCount);
                    _progressBar.localScale = new Vector3(Mathf.Clamp01((float)progress.CurrentValue / (float)progress.TargetCount), 1, 1);
                }
                else
                {
                    _counterHolder.SetActive(false);
                }
            }
            else if (_baseInput is SO_ProphecyCard_TimedEvent)
            {
                _counterHolder.SetActive(true);
                ProphecyProgress progress = S_AccountManager.GetProphecyProgress(_baseInput.CardID);
                if (progress.TargetCount > 1)
                {
                    _counterText.text = string.Format("{0}/{1}", Mathf.Min(progress.CurrentValue, progress.TargetCount), progress.TargetCount);
                    _progressBar.localScale = new Vector3(Mathf.Clamp01((float)progress.CurrentValue / (float)progress.TargetCount), 1, 1);
                }
                else
                {
                    _counterHolder.SetActive(false);
                }
            }
            else
            {
                // Cards of any other class never show a counter.
                _counterHolder.SetActive(false);
            }
        }

        private int GetSiblingIndex()
        {
            return 0;
        }

        /// <summary>
        /// Uses the same formatting as UpdateCardVisuals but never toggles _counterHolder; with a
        /// target of 1 or less nothing changes, so visibility stays as the last redraw left it.
        /// </summary>
        public void UpdateProgress(ProphecyProgress newProgressValues)
        {
            if (newProgressValues.TargetCount > 1)
            {
                _counterText.text = string.Format("{0}/{1}", Mathf.Min(newProgressValues.CurrentValue, newProgressValues.TargetCount), newProgressValues.TargetCount);
                _progressBar.localScale = new Vector3(Mathf.Clamp01((float)newProgressValues.CurrentValue / (float)newProgressValues.TargetCount), 1, 1);
            }
        }

        /// <summary>
        /// Replays the completed and selected states each time the object is enabled again; on the
        /// first enable both flags are still false, so nothing happens.
        /// </summary>
        private void OnEnable()
        {
            if (_completed)
            {
                Complete(_canBeClaimedFromScreen);
            }

            if (_selected)
            {
                Select();
            }
        }

        /// <summary>
        /// Fires the Completed trigger, shows the label, and stores both the flag and the claimable
        /// value so OnEnable can repeat this call.
        /// </summary>
        public void Complete(bool claimable)
        {
            _anim.SetTrigger("Completed");
            _labelCompleted.SetActive(true);
            _completed = true;
            SetClaimingEnabled(claimable);
        }

        public void Select()
        {
            _selectedGlow.SetActive(true);
            _selected = true;
        }

        public void Deselect()
        {
            _selectedGlow.SetActive(false);
            _selected = false;
        }

        /// <summary>
        /// Only stores the value; within this class, OnEnable is the only reader, passing it back
        /// to Complete.
        /// </summary>
        public void SetClaimingEnabled(bool canBeClaimed)
        {
            _canBeClaimedFromScreen = canBeClaimed;
        }

        /// <summary>
        /// Only fires the ShowClaimed animator trigger.
        /// </summary>
        public void ShowClaimedShowAnimation()
        {
            _anim.SetTrigger("ShowClaimed");
        }

        /// <summary>
        /// Records the claim with S_AccountManager, starts the Claimed animation and hides the
        /// hover panels. Setting _claimed stops Update from forcing position and scale once the
        /// card is fully drawn.
        /// </summary>
        public void Claim()
        {
            S_AccountManager.ClaimProphecy(_baseInput.CardID);
            _anim.SetTrigger("Claimed");
            OnRewardItemLostFocus();
            OnRewardSkillLostFocus(0);
            _claimed = true;
        }

        /// <summary>
        /// Raises OnClaimedAnimationFinished, which InitCard guarantees is non-null.
        /// </summary>
        public void ClaimAnimationFinished()
        {
            OnClaimedAnimationFinished.Invoke();
        }
        #endregion

        #region World Positioning
        /// <summary>
        /// Layout target that the card follows; while it is null and no travel has started, Update
        /// returns at once.
        /// </summary>
        private RectTransform _referencedTransform;
        /// <summary>
        /// World-space point that the card moves toward after TravelToPosition.
        /// </summary>
        private Vector3 _travelDestination;
        /// <summary>
        /// Timer from 0 to 1 that rises or falls by unscaled frame time, so a full fade-in or
        /// fade-out takes about one second; no graphic reads it in this class.
        /// </summary>
        private float _drawAlpha;
        /// <summary>
        /// Set only by TravelToPosition and never cleared here; it switches Update permanently into
        /// travel-out mode.
        /// </summary>
        private bool _disappear;
        private bool _claimed;

        public UnityEngine.Events.UnityEvent OnClaimedAnimationFinished;
        public UnityEngine.Events.UnityEvent OnDisappeared;

        private bool _completed;
        private bool _selected;

        /// <summary>
        /// Number of upcoming frames in which the card copies the target position exactly instead
        /// of easing toward it.
        /// </summary>
        private int _snapSteps;

        private bool _canBeClaimedFromScreen;

        public bool Completed => _completed;
        public bool Selected => _selected;

        public void SetReferencedTransform(RectTransform reference)
        {
            _referencedTransform = reference;
        }

        /// <summary>
        /// Places the card at the given world position with zero scale and alpha, so Update then
        /// grows it and slides it toward the reference over about a second.
        /// </summary>
        public void GoToPosition(Vector3 position)
        {
            _mainHolder.position = position;
            _mainHolder.localScale = Vector3.zero;
            _drawAlpha = 0;
        }

        /// <summary>
        /// Setting alpha to 1 skips the fade-in branch; the next three Updates copy the reference's
        /// anchoredPosition exactly before smoothing resumes.
        /// </summary>
        public void SnapToPosition()
        {
            _mainHolder.anchoredPosition = Vector2.Lerp(_mainHolder.anchoredPosition, _referencedTransform.anchoredPosition, Time.unscaledDeltaTime * 10);
            _mainHolder.localScale = Vector3.one;
            _drawAlpha = 1;
            _snapSteps = 3;
        }

        /// <summary>
        /// Starts the exit: from full scale and alpha, Update shrinks the card toward the
        /// destination over about a second and raises OnDisappeared when the fade ends.
        /// </summary>
        public void TravelToPosition(Vector3 position)
        {
            _travelDestination = position;
            _mainHolder.localScale = Vector3.one;
            _drawAlpha = 1;
            _disappear = true;
        }

        /// <summary>
        /// Uses unscaled time throughout, so the motion keeps running while Time.timeScale is 0.
        /// </summary>
        public void Update()
        {
            if (_referencedTransform == null && !_disappear)
            {
                return;
            }

            if (!_disappear)
            {
                if (_drawAlpha < 1)
                {
                    // Each frame moves about deltaTime×5 of the remaining distance; at 60 fps that
                    // is roughly 8%.
                    _drawAlpha += Time.unscaledDeltaTime;
                    if (_drawAlpha > 1)
                    {
                        _drawAlpha = 1;
                    }

                    _mainHolder.anchoredPosition = Vector2.Lerp(_mainHolder.anchoredPosition, _referencedTransform.anchoredPosition, Time.unscaledDeltaTime * 5);
                    _mainHolder.localScale = Vector3.Lerp(_mainHolder.localScale, Vector3.one, Time.unscaledDeltaTime * 5);
                }
                else
                {
                    // A claimed card that is fully drawn is left wherever it is, so nothing here
                    // overrides position or scale.
                    if (_claimed)
                    {
                        return;
                    }
                    else
                    {
                        // Hard snapping for the frames counted by _snapSteps, then easing toward
                        // the target with factor deltaTime×10.
                        if (_snapSteps > 0)
                        {
                            _snapSteps--;
                            _mainHolder.anchoredPosition = _referencedTransform.anchoredPosition;
                        }
                        else
                        {
                            _mainHolder.anchoredPosition = Vector2.Lerp(_mainHolder.anchoredPosition, _referencedTransform.anchoredPosition, Time.unscaledDeltaTime * 10);
                        }

                        _mainHolder.localScale = Vector3.one;
                    }
                }
            }
            else
            {
                // The event fires once, in the frame where the timer drops below 0; after that
                // this branch is skipped and the card stays where it ended.
                if (_drawAlpha > 0)
                {
                    _drawAlpha -= Time.unscaledDeltaTime;
                    if (_drawAlpha < 0)
                    {
                        _drawAlpha = 0;
                        OnDisappeared.Invoke();
                    }

                    // Vector2.Lerp drops z from both positions, and assigning the result back to
                    // position sets z to 0.
                    _mainHolder.position = Vector2.Lerp(_mainHolder.position, _travelDestination, Time.unscaledDeltaTime * 5);
                    _mainHolder.localScale = Vector3.Lerp(_mainHolder.localScale, Vector3.zero, Time.unscaledDeltaTime * 5);
                }
            }
        }
        #endregion

    }
}
