/*
 * Base definition for wearables that adds a wearable kind. ItemType is set to Wearable on Reset
 * and restored on every validation, which subclasses run through base.OnValidate.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Wearable", menuName = "Items/Wearable", order = 4)]
    public class SO_WearableBaseDefinition : SO_ItemBaseDefinition
    {
        [HideInInspector] public WearableType WearableType;
        
        private void Reset()
        {
            ItemType = ItemType.Wearable;
        }
        
        protected override void OnValidate()
        {
            base.OnValidate();

            if (ItemType != ItemType.Wearable)
            {
                ItemType = ItemType.Wearable;
            }
        }
    }
}
