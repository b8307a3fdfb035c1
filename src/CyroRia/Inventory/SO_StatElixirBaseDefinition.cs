/*
 * Consumable definition preset as a stat elixir with fixed name and description terms. Its
 * validation runs the consumable check and then applies the same ItemType pin again.
 */
using UnityEngine;

namespace CyroRia.Inventory
{

    [CreateAssetMenu(fileName = "C_ElixirOf", menuName = "Items/Consumable/StatElixir", order = 1)]
    public class SO_StatElixirBaseDefinition : SO_ConsumableBaseDefinition
    {
        /// <summary>
        /// Unity calls Reset on new assets, so each new elixir starts with these terms and kind.
        /// </summary>
        private void Reset()
        {
            ItemType = ItemType.Consumable;
            ConsumableType = ConsumableType.StatElixir;

            ItemNameTerm = "Items/ItemName_ElixirOf";
            ItemDescriptionTerm = "Items/ItemDescription_ElixirOf";
        }
        
        protected override void OnValidate()
        {
            base.OnValidate();

            if (ItemType != ItemType.Consumable)
            {
                ItemType = ItemType.Consumable;
            }
        }
    }
}
