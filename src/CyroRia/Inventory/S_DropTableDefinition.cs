/*
 * One drop table entry with a frequency and an item slot, which may hold a nested drop table or an
 * item definition.
 */
using CyroRia.Skills;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Inventory
{
    [System.Serializable]
    public class S_DropTableDefinition
    {
        public int Frequency;
        public ScriptableObject Item;

        /// <summary>
        /// Delegates to whichever type Item holds, so nested tables recurse. An empty slot or any
        /// other asset type scores 0.
        /// </summary>
        public int BiasPoints(S_ProficiencyBase[] proficiencies)
        {
            if (Item == null)
            {
                return 0;
            }
            
            if (Item is SO_DropTable)
            {
                return (Item as SO_DropTable).BiasPoints(proficiencies);
            }
            
            if (Item is SO_ItemBaseDefinition)
            {
                return (Item as SO_ItemBaseDefinition).BiasPoints(proficiencies);
            }
            
            return 0;
        }
    }
}
