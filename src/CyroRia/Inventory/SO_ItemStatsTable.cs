/*
 * Affix definition. ItemCanHaveAffix decides whether a given inventory item may roll this affix,
 * and the asset also holds level-gated value ranges and a drop weight. The checks run in order and
 * reject at the first failure: the corruption requirement, the type masks, stats already present
 * on the item, the first range's level requirement, and the skill group unlock.
 */
using CyroRia.Skills;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Affix", menuName = "Items/Affix", order = 9)]
    public class SO_ItemStatsTable : ScriptableObject
    {
        [HideInInspector] public AffixType AffixType;
        [HideInInspector] public string AffixName;
        [HideInInspector] public ItemType ItemTypeMask;
        [HideInInspector] public WearableType WearableTypeMask;
        [HideInInspector] public HoldableType HoldableTypeMask;
        [HideInInspector] public WeaponType WeaponTypeMask;
        [Space(50)]
        [HideInInspector] public float DropWeight;
        // Stat Related
        [HideInInspector] public StatType StatType;
        [HideInInspector] public int Specifier;
        [HideInInspector] public bool CorruptedItemsOnly;
        [HideInInspector] public ValueRange[] ValueRanges;

        /// <summary>
        /// The mask fields are bit flags combined with AND: an item passes a mask test when its
        /// value shares at least one set bit with the mask.
        /// </summary>
        public bool ItemCanHaveAffix(S_InventoryItem item)
        {
            if (CorruptedItemsOnly && !item.IsCorrupted)
            {
                return false;
            }
            
            // Filter mask
            var type = item.Type;
            if ((this.ItemTypeMask & type) == 0)
            {
                return false;
            }

            if (type == ItemType.Wearable)
            {
                if (((int)this.WearableTypeMask & (long)item.Subtype) == 0)
                {
                    return false;
                }
            }
            else if (type == ItemType.Holdable)
            {
                if ((this.HoldableTypeMask & item.HoldableType) == 0)
                {
                    return false;
                }

                // Maybe we have a weapon
                if (((int)item.HoldableType & 3) > 0 && ((int) this.WeaponTypeMask & (long) item.TypeDescriptor) == 0 )
                {
                    // The two lowest bits of the item's HoldableType are tested; when either is
                    // set, its TypeDescriptor must also share a bit with WeaponTypeMask.
                    return false;
                }
            }

            // The affix is refused when its StatType is already in any of these four lists on the
            // item, so it cannot repeat a stat from them.
            if (item.EnchantedStats.Contains(this.StatType) || // Filter enchanted stats while are at it
                item.ShopStats.Contains(this.StatType) || // No shop stats for you
                item.CorruptedStats.Contains(this.StatType) || // No corrupted stats
                item.CorruptedPositiveStats.Contains(this.StatType))
            {
                return false;
            }

            // Filter the min level required too
            if (item.ItemLevel < this.ValueRanges[0].ItemLevelRequired)
            {
                // Only the first range's ItemLevelRequired gates the affix; for example, an item
                // of level 4 is refused when that value is 5.
                return false;
            }
            
            // Also special skill groups
            if (this.StatType == StatType.SkillGroup && 
                !S_SkillsGenerator.SkillGroupUnlocked((SkillGroup) Specifier))
            {
                // Reached for a skill group affix whose group, read from Specifier, is not yet
                // unlocked.
                return false;
            }
            
            return true;
        }
        
        public float Weight => DropWeight;

        [System.Serializable]
        public struct ValueRange
        {
            public int ItemLevelRequired;
            public float MinValue;
            public float MaxValue;
            /// <summary>
            /// Each read draws a fresh value between MinValue and MaxValue through Unity's
            /// Random.Range, so two reads can differ.
            /// </summary>
            public float ValueInRange => Random.Range(MinValue, MaxValue);
        }
    }
}
