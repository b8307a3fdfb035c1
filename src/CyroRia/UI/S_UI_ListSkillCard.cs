/*
 * Drives one skill row used both in lists and in the shop. Init fills the icon, localized name,
 * level, damage and kill count from a skill instance. The shop methods then relabel the name,
 * reuse the level label as a price and hide the row once bought. Select and Deselect toggle the
 * highlight and show or hide a detailed description panel for the skill; bought rows skip the
 * panel. Lock, Unlock and SetBought keep flags that callers read back through Locked and Bought.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace CyroRia.UI
{
    public class S_UI_ListSkillCard : MonoBehaviour, ISelectable, IShopItem
    {
        /// <summary>
        /// Returned by the Transform property, while the separate _rectTransform field backs the
        /// RectTransform property.
        /// </summary>
        [SerializeField] private RectTransform _holder = null;

        [SerializeField] private S_UI_SkillIcon _icon = null;
        [SerializeField] private TextMeshProUGUI _skillName = null;
        [SerializeField] private TextMeshProUGUI _skillLevel = null;
        [SerializeField] private TextMeshProUGUI _skillDamage = null;
        [SerializeField] private TextMeshProUGUI _skillKills = null;
        [SerializeField] private Color normalSkillNameColor;
        [SerializeField] private Color upgradedSkillNameColor;
        [SerializeField] private Color ghostSkillNameColor;
        [SerializeField] private GameObject _ghostSkillBorder = null;

        [SerializeField] private GameObject _selectedHighlight = null;
        [SerializeField] private GameObject _lockHover = null;
        [SerializeField] private CanvasGroup _canvasGroup = null;

        [SerializeField] private Color _outpricedColor = new Color();
        [SerializeField] private RectTransform _rectTransform;

        private CyroRia.Skills.S_SkillInstance _skill;

        private S_UI_DetailedSkillDescription _skillHoveredDescription;
        private bool _bought;
        private bool _locked;

        public RectTransform Transform
        {
            get
            {
                return _holder;
            }
        }

        public bool Bought
        {
            get
            {
                return _bought;
            }
        }

        public void Init(CyroRia.Skills.S_SkillInstance skill, S_UI_DetailedSkillDescription skillHoveredDescription, bool isGhostSkill = false)
        {
            _icon.RegisterSkill(skill);
            _icon.SetCooldown(1f);
            _icon.SetCooldownReady(true);

            _skill = skill;

            _skillHoveredDescription = skillHoveredDescription;

            _skillName.text = LocalizationManager.GetTranslation("SkillName_" + skill.SkillType.ToString() + skill.NameSuffix);

            if (_ghostSkillBorder != null)
                _ghostSkillBorder.SetActive(isGhostSkill);

            // A ghost skill takes the ghost color even when its name suffix is _Plus. The upgraded
            // color is used only for non-ghost skills with exactly that suffix.
            if (isGhostSkill)
                _skillName.color = ghostSkillNameColor;
            else if (skill.NameSuffix == "_Plus")
                _skillName.color = upgradedSkillNameColor;
            else
                _skillName.color = normalSkillNameColor;


            // The level is hidden for skills whose MaxDefinedLevel is 1. Without a level text
            // field, the level goes onto the icon as stacks, with 0 when the level is hidden.
            var visible = true;
            if (skill.MaxDefinedLevel == 1)
            {
                visible = false;
            }

            if (_skillLevel != null)
            {
                _skillLevel.gameObject.SetActive(visible);
                if (visible)
                {
                    _skillLevel.text = string.Format(LocalizationManager.GetTranslation("UI/SkillLevel"), skill.CurrentSkillLevel);
                }
            }
            else
            {
                _icon.SetStacks(visible ? skill.CurrentSkillLevel : 0);
            }


            if (_skillDamage != null)
            {
                // RoundToInt rounds halves to the even integer, so 12.5 damage shows as 12 and
                // 13.5 as 14.
                _skillDamage.text = Mathf.RoundToInt(skill.DamageDone).ToString();
            }
            if (_skillKills != null)
            {
                _skillKills.text = skill.Kills.ToString();

            }

            if (_selectedHighlight != null)
            {
                _selectedHighlight.SetActive(false);
            }
        }

        public void Lock()
        {
            // Unlike the optional fields in Init, _lockHover is not null-checked here, so it must
            // be assigned for Lock and Unlock to work.
            _locked = true;
            _lockHover.SetActive(true);
        }

        public void Unlock()
        {
            _locked = false;
            _lockHover.SetActive(false);
        }

        public bool Locked
        {
            get
            {
                return _locked;
            }
        }

        /// <summary>
        /// Passing true fades the row to invisible and blocks interaction. Passing false only
        /// clears the flag and leaves alpha and interactability as they are.
        /// </summary>
        public void SetBought(bool bought)
        {
            _bought = bought;
            if (_bought)
            {
                _canvasGroup.alpha = 0;
                _canvasGroup.interactable = false;
            }
        }

        public CyroRia.Skills.S_SkillInstance Skill
        {
            get
            {
                return _skill;
            }
        }

        /// <summary>
        /// Puts the current name text into the translated template as its first argument. Each call
        /// wraps the text again, and only Init restores the plain name; the same holds for
        /// MarkAsNewSkill.
        /// </summary>
        public void MarkForUpgrade()
        {
            _skillName.text = string.Format(string.Format(LocalizationManager.GetTranslation("UI/Shop_BuySkill"), _skillName.text));
        }

        public void MarkAsNewSkill()
        {
            _skillName.text = string.Format(string.Format(LocalizationManager.GetTranslation("UI/Shop_BuyNewSkill"), _skillName.text));
        }

        /// <summary>
        /// Reuses the level label to show a price and resets it to white, so SetTooExpensive must
        /// be called after this to keep the outpriced color. Neither method checks the label for
        /// null.
        /// </summary>
        public void OverrideDescriptionAsPrice(string priceText)
        {
            _skillLevel.text = priceText;
            _skillLevel.color = Color.white;
        }

        public void SetTooExpensive()
        {
            _skillLevel.color = _outpricedColor;
        }
        public void OnHovered()
        {

            // Bought rows do not open the description panel. The panel is filled with this row's
            // skill each time before it is activated.
            if (_bought)
                return;

            _skillHoveredDescription?.Init(_skill);
            _skillHoveredDescription?.gameObject.SetActive(true);


        }

        public void OnLostFocus()
        {
            _skillHoveredDescription?.gameObject.SetActive(false);
        }


        public void Select()
        {
            if (_selectedHighlight != null)
            {
                _selectedHighlight.SetActive(true);
            }

            OnHovered();
        }

        /// <summary>
        /// Toggles only the border, without opening or closing the description panel as Select and
        /// Deselect do.
        /// </summary>
        public void ShowSelectedBorder(bool show)
        {
            if (_selectedHighlight != null)
            {
                _selectedHighlight.SetActive(show);
            }
        }

        public void Deselect()
        {
            if (_selectedHighlight != null)
            {
                _selectedHighlight.SetActive(false);
            }

            OnLostFocus();
        }

        public RectTransform RectTransform { get => _rectTransform; }

        /// <summary>
        /// Walks from this object up through its parents and returns the vertical position of the
        /// first ScrollRect found. If there is none, it logs a warning and returns 0, the same
        /// value as a list scrolled to the bottom.
        /// </summary>
        public float GetCurrentScrollRectPos()
        {
            Transform current = transform;

            while (current != null)
            {
                ScrollRect scrollRect = current.GetComponent<ScrollRect>();
                if (scrollRect != null)
                {
                    return scrollRect.verticalNormalizedPosition; // Vertical normalized scroll position (1 = top, 0 = bottom)
                }
                current = current.parent; // Move up the hierarchy
            }

            Debug.LogWarning("No ScrollRect found in parent hierarchy.");
            return 0f;
        }



    }
}
