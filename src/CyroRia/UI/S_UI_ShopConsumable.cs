/*
 * Shows one consumable offered in the shop. Init looks up the matching config by consumable type,
 * fills in the icon, localized name, price and hover description, and decides from world state
 * whether the offer can be used. Bought items are made invisible and non-interactable, and
 * unavailable ones are drawn at half opacity. For elixirs, SetParametersForElixir runs after Init,
 * because it reads the config Init stored, and rewrites the name, description and icon from the
 * item's first attribute or stat. Selection and hover only toggle the glow and the description
 * panel.
 */
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Shop;
using CyroRia.World;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_ShopConsumable : MonoBehaviour, ISelectable, IShopItem
    {
        [SerializeField] public Image Icon;
        [SerializeField] public TextMeshProUGUI ConsumableName;
        [SerializeField] public TextMeshProUGUI Price;
        [SerializeField] public Button BuyButton;
        [SerializeField] public SO_ShopConsumablesConfig[] Definitions;

        [SerializeField] GameObject _glow;
        [SerializeField] CanvasGroup _canvasGroup;
        [SerializeField] Color _outpricedColor;
        [SerializeField] TextMeshProUGUI _descriptionHoverText;
        [SerializeField] GameObject _descriptionHolder;

        public bool Bought => _bought;
        public bool Available => _available;

        bool _available;
        bool _bought;

        /// <summary>
        /// Set by Init and read again by SetParametersForElixir, so Init must run first.
        /// </summary>
        SO_ShopConsumablesConfig consumableConfig;

        public void Init(ConsumableType consumableType, int price, bool bought)
        {
            // The first config whose consumableType matches is used; any later config with the
            // same type is never reached.
            consumableConfig = Definitions.FirstOrDefault(x => x.consumableType == consumableType);
            Icon.sprite = consumableConfig.Icons[0];
            ConsumableName.text = LocalizationManager.GetTranslation(consumableConfig.NamePath);
            Price.text = price.ToPriceString();
            CheckAvailability(consumableType);
            // Availability only changes opacity here; the item stays interactable unless it was
            // bought.
            _canvasGroup.alpha = _available ? 1 : 0.5f;
            _bought = bought;
            // Checked after the alpha is set, so a bought item ends fully hidden whatever its
            // availability.
            if(_bought)
            {
                _canvasGroup.alpha = 0;
                _canvasGroup.interactable = false;
            }
            _descriptionHoverText.text = LocalizationManager.GetTranslation(consumableConfig.DescriptionPath);
        }

        /// <summary>
        /// Only these two potion types can be unavailable; every other type counts as available.
        /// </summary>
        void CheckAvailability(ConsumableType consumableType)
        {
            // Unavailable while the current kill limit still equals the full kill limit.
            if(consumableType == ConsumableType.DarknessCountPotion && S_WorldManager.WorldData.GetCurrentKillLimit()
                == S_WorldManager.WorldData.GetKillLimit())
            {
                _available = false;
                return;
            } 
            else if(consumableType == ConsumableType.DarknessLevelPotion && S_WorldManager.WorldData.CurrentDarknessEncounters == 0)
            {
                _available = false;
                return;
            }

            _available = true;
        }

        public void SetTooExpensive()
        {
            // Only tints the price; nothing in this class sets the colour back.
            Price.color = _outpricedColor;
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

        /// <summary>
        /// Builds the elixir's name, description and sprite from its first base attribute or, if it
        /// has one, its first base stat.
        /// </summary>
        public void SetParametersForElixir(S_InventoryItem consumable)
        {
            // Get attribute type and value
            string consumableType = "";
            string consumableAmount = "";
            string localizedTypeName = "";
            string localizedDescription = "";
            uint[] flagValues = { 0, 1, 2, 3, 15, 7, 49, 31 };
            int spriteIndex = 0;

            // Attribute names come from the Stats/BaseStatName_ terms; the item's own term is a
            // format string that receives that name as {0}.
            if (consumable.BaseAttributes.Length > 0)
            {
                consumableType = consumable.BaseAttributes[0].Type.ToString();
                consumableAmount = consumable.BaseAttributes[0].Amount.ToString();
                localizedTypeName = string.Format(LocalizationManager.GetTranslation(consumable.ItemTermName),
                    LocalizationManager.GetTranslation("Stats/BaseStatName_" + consumableType));
                localizedDescription = string.Format(LocalizationManager.GetTranslation("StatDescription_" + consumableType), consumableAmount);
                // The icon index is the position of the attribute type's number within flagValues.
                spriteIndex = flagValues.IndexOf((uint)consumable.BaseAttributes[0].Type);
            }

            // Runs after the attribute block, so when an item has both, the stat values win. With
            // neither, the texts stay empty and icon 0 is used.
            if (consumable.BaseStats.Length > 0)
            {
                consumableType = consumable.BaseStats[0].Type.ToString();
                consumableAmount = consumable.BaseStats[0].Amount.ToString();
                localizedTypeName = string.Format(LocalizationManager.GetTranslation(consumable.ItemTermName),
    LocalizationManager.GetTranslation("Stats/StatName_" + consumableType));
                // Stat descriptions get a leading plus sign; attribute descriptions do not.
                localizedDescription = "+" + string.Format(LocalizationManager.GetTranslation("StatDescription_" + consumableType), consumableAmount);
                // Stat type numbers are offset by 4 before the same flagValues lookup.
                spriteIndex = flagValues.IndexOf((uint)consumable.BaseStats[0].Type + 4);
            }

            // The config's name and description terms are outer templates whose {0} receives the
            // text built above.
            ConsumableName.text = string.Format(LocalizationManager.GetTranslation(consumableConfig.NamePath),localizedTypeName);
            _descriptionHoverText.text = string.Format(LocalizationManager.GetTranslation(consumableConfig.DescriptionPath), localizedDescription);
            Icon.sprite = consumableConfig.Icons[spriteIndex];
        }
    }
}
