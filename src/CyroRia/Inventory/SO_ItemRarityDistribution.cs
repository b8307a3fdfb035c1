using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Rarity Distribution", menuName = "Items/Item Rarity Distribution", order = 11)]
    public class SO_ItemRarityDistribution : ScriptableObject
    {
        [HideInInspector] public ItemRarityDistribution[] Distributions;

        /// <summary>
        /// Creates one entry per Rarity value, assuming rarities are consecutive single-bit flags
        /// starting at 1.
        /// </summary>
        private void Reset()
        {
            Distributions = new ItemRarityDistribution[System.Enum.GetValues(typeof(Rarity)).Length];
            for (int i = 0; i < Distributions.Length; i++)
            {
                // Entry i gets the flag 1 << i, so the third entry is 4.
                Distributions[i].Rarity = (Rarity)( 1 << i);
            }
        }
    }
}
