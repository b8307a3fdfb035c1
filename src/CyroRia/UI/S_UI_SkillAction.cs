/*
 * Shows a skill action offered in the shop and keeps its availability in step with the player's
 * skills. Init looks up the action's config and fills in the card. For the Remove and Random
 * actions, it also subscribes to the player's skill-change event, so OnSkillsChanged can recompute
 * availability and the matching warning object. OnDestroy removes that listener. Bought cards are
 * hidden and made non-interactable.
 */
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Shop;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_SkillAction : MonoBehaviour, ISelectable, IShopItem
    {
        [SerializeField] public Image Icon;
        [SerializeField] public TextMeshProUGUI ActionName;
        [SerializeField] public TextMeshProUGUI Price;
        [SerializeField] public Button BuyButton;
        [SerializeField] public SO_SkillActionShopConfig[] Definitions;

        [SerializeField] GameObject _glow;
        [SerializeField] CanvasGroup _canvasGroup;
        [SerializeField] Color _outpricedColor;
        [SerializeField] Localize _descriptionHoverText;
        [SerializeField] GameObject _descriptionHolder;

        [SerializeField] GameObject noFreeSlotsAvailable;
        [SerializeField] GameObject noRemoveableSkillsAvailable;

        public bool Bought => _bought;
        public bool Available => _available;

        bool _available;
        bool _bought;

        /// <summary>
        /// Stored before subscribing so OnSkillsChanged knows which rule to recheck.
        /// </summary>
        SkillAction _action;

        public void Init(SkillAction action, int price, bool bought)
        {
            _action = action;
            SO_SkillActionShopConfig conf = Definitions.FirstOrDefault(x => x.Action == action);
            Icon.sprite = conf.Icon;
            ActionName.text = LocalizationManager.GetTranslation(conf.NamePath);
            Price.text = price.ToPriceString();
            // Every action starts available; only Remove and Random can turn it off below.
            _available = true;

            // Both warnings are hidden first so a reused card does not keep an old warning.
            if (noFreeSlotsAvailable != null)
            {
                noFreeSlotsAvailable.SetActive(false);
            }

            if (noRemoveableSkillsAvailable)
            {
                noRemoveableSkillsAvailable.SetActive(false);
            }

            if (action == SkillAction.Remove)
            {
                // Remove is only available while HasNonChracterSkills reports at least one such
                // skill.
                if (!S_Player_Character.instance.Skills.HasNonChracterSkills())
                {
                    _available = false;
                }

                S_Player_Character.instance.Skills.OnSkillsChanged.AddListener(OnSkillsChanged);
                noRemoveableSkillsAvailable.SetActive(_available == false);
            }
            else if (action == SkillAction.Random)
            {
                // Random needs a free skill slot; for example, 0 remaining slots makes it
                // unavailable.
                _available = S_Player_Character.instance.Skills.RemainingSkillSlots > 0;
                S_Player_Character.instance.Skills.OnSkillsChanged.AddListener(OnSkillsChanged);
                noFreeSlotsAvailable.SetActive(_available == false);
            }

            _bought = bought;
            if (_bought)
            {
                _canvasGroup.alpha = 0;
                _canvasGroup.interactable = false;
            }
            // The description term is built from the action's name, e.g. Remove gives
            // UI/Shop_SkillActionDescription_Remove.
            _descriptionHoverText.SetTerm("UI/Shop_SkillActionDescription_" + action.ToString());
        }

        /// <summary>
        /// Runs on every skill change once Init has subscribed. A bought card is re-hidden, and its
        /// availability is not recomputed.
        /// </summary>
        void OnSkillsChanged(bool addToData)
        {
            if(_bought)
            {
                _canvasGroup.alpha = 0;
                _canvasGroup.interactable = false;
                return;
            }

            // Same rules as in Init, so the warning follows the player's skills while the card is
            // shown.
            if(_action == SkillAction.Remove)
            {
                _available = S_Player_Character.instance.Skills.HasNonChracterSkills();
                noRemoveableSkillsAvailable.SetActive(_available == false);
            }
            else if(_action == SkillAction.Random)
            {
                _available = S_Player_Character.instance.Skills.RemainingSkillSlots > 0;
                noFreeSlotsAvailable.SetActive(_available == false);
            }
        }

        public void SetTooExpensive()
        {
            Price.color = _outpricedColor;
        }

        /// <summary>
        /// Undoes SetTooExpensive by resetting the price text to white.
        /// </summary>
        public void SetNormalPrice()
        {
            Price.color = Color.white;
        }

        #region ISelectable

        public void Select()
        {
            SetGlowEnabled(true);
            OnHovered();
        }

        public void Deselect()
        {
            SetGlowEnabled(false);
            OnLostFocus();
        }

        public void OnHovered()
        {
            _descriptionHolder.SetActive(true);
        }

        public void OnLostFocus()
        {
            _descriptionHolder.SetActive(false);
        }

        public RectTransform Transform => transform as RectTransform;

        void SetGlowEnabled(bool show)
        {
            _glow.SetActive(show);
        }

        #endregion

        void OnDestroy()
        {
            // The player is checked first because it may no longer exist when this card is
            // destroyed.
            if(S_Player_Character.instance != null)
            {
                S_Player_Character.instance.Skills.OnSkillsChanged.RemoveListener(OnSkillsChanged);
            }
        }
    }
}
