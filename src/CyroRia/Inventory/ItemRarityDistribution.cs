/*
 * Serializable pair of a rarity and its integer frequency.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    [System.Serializable]
    public struct ItemRarityDistribution
    {
        public int Frequency;
        public Rarity Rarity;
    }
}
