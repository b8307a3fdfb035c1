/*
 * Asset holding one distribution entry per rarity, which Reset rebuilds.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Rarity Distribution", menuName = "Items/Item Rarity Distribution", order = 11)]
    public class SO_ItemRarityDistribution : ScriptableObject
    {
        [HideInInspector] public ItemRarityDistribution[] Distributions;

        /// <summary>
        /// Creates one entry per Rarity value, in the enum's order.
        /// </summary>
        private void Reset()
        {
            // The array length comes from the count of enum values, and the cast gives entry i the
            // Rarity whose underlying value is i.
            Distributions = new ItemRarityDistribution[System.Enum.GetValues(typeof(Rarity)).Length];
            for (int i = 0; i < Distributions.Length; i++)
            {
                Distributions[i].Rarity = (Rarity)i;
            }
        }
    }
}
