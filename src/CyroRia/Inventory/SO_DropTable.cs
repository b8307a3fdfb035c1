/*
 * Drop table asset whose BiasPoints adds up each entry's bias. Entries may hold item definitions
 * or nested tables, which recurse through S_DropTableDefinition.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Drop Table", menuName = "Items/Drop Table", order = 10)]
    public class SO_DropTable : ScriptableObject
    {
        public int Picks;
        public Rarity MinimumRarity;
        [HideInInspector] public S_DropTableDefinition[] Drops;

        public int BiasPoints(S_ProficiencyBase[] proficiencies)
        {
            int bias = 0;
            // Frequency plays no part in the bias, and an empty Drops array gives 0.
            for (var i = 0; i < Drops.Length; i++)
            {
                 bias += Drops[i].BiasPoints(proficiencies);
            }

            return bias;
        }
    }
}
