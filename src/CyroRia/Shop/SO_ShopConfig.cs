/*
 * Holds the shop's tunable counts and price tables as an editor-created asset and computes item
 * and skill prices from them. S_ShopManager reads the counts to size each offer and calls both
 * price methods while building it.
 */
using System.Linq;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Skills;
using UnityEngine;
using UnityEngine.Serialization;

namespace CyroRia.Shop
{
    [CreateAssetMenu(fileName = "Shop Config", menuName = "Config/Shop/Shop Config", order = 0)]
    public class SO_ShopConfig : ScriptableObject
    {
        /// <summary>
        /// Searched by rarity in CalculatePriceOfAnItem, so every rarity a sold item can have needs
        /// an entry, or First throws.
        /// </summary>
        public ItemRarityPrices[] ItemPrices;
        public SkillPrices SkillPrices;
        public SO_ItemStatsTable[] AvailableEnchants;
        public int ItemsCount = 6;
        public int UpgradableItemsCount = 3;
        public int SkillActionsCount = 4;
        public int ConsumablesCount = 3;
        public int SkillsUpgadedOnUpgrade = 2;
        public int NumberOfSkillsToOffer = 1;

        /// <summary>
        /// Adds the item's own CoinWorth to its rarity's Price.ValueInRange; the manager adds the
        /// offer's NewItemBasePrice on top.
        /// </summary>
        public int CalculatePriceOfAnItem(S_InventoryItem item)
        {
            int basePrice = item.CoinWorth;
            ItemRarityPrices rarityPrices = ItemPrices.First(x => x.Rarity == item.Rarity);

            return basePrice + rarityPrices.Price.ValueInRange;
        }

        /// <summary>
        /// Prices grow with the level the player already has: if BasePrice.ValueInRange gives 50,
        /// PricePerLevel is 20 and the player's skill is at level 3, the price is 50 + 60 = 110. A
        /// skill the player lacks, for which GetSkillOfType returns null, costs only the base
        /// value.
        /// </summary>
        public int CalculatePriceOfASkill(SkillType skillType)
        {
            S_SkillInstance skill = S_Player_Character.instance.Skills.GetSkillOfType(skillType,false);

            if (skill != null)
            {
                return SkillPrices.BasePrice.ValueInRange + (skill.BaseSkillLevel*SkillPrices.PricePerLevel);
            }
            return SkillPrices.BasePrice.ValueInRange;
        }
    }
}
