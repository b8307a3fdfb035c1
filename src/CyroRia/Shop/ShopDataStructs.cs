/*
 * Serializable shop price settings: a price range for each item rarity, and a skill's base price
 * range plus an integer per level.
 */
using CyroRia.UI;
using UnityEngine;

namespace CyroRia.Shop
{
    [System.Serializable]
    public struct ItemRarityPrices
    {
        public Rarity Rarity;
        public IntRange Price;
    }

    [System.Serializable]
    public struct SkillPrices
    {
        public IntRange BasePrice;
        public int PricePerLevel;
    }
}
