/*
 * Item definition for consumables: Reset sets ItemType to Consumable, and OnValidate sets it back
 * after the base check, so any other value is overwritten.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    public class SO_ConsumableBaseDefinition : SO_ItemBaseDefinition
    {
        [HideInInspector] public ConsumableType ConsumableType;

        private void Reset()
        {
            ItemType = ItemType.Consumable;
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
