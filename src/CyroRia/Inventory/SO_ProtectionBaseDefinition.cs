/*
 * Wearable definition that adds an armor type. Validation keeps ItemType as Wearable and clamps
 * WearableType into the numeric range 1 to 16.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Armor", menuName = "Items/Armor", order = 7)]
    public class SO_ProtectionBaseDefinition : SO_WearableBaseDefinition
    {
        [HideInInspector] public ArmorType ArmorType;

        private void Reset()
        {
            ItemType = ItemType.Wearable;
            WearableType = WearableType.Helmet;
        }

        protected override void OnValidate()
        {
            base.OnValidate();
          
            var subType = WearableType;
            // Out-of-range values are replaced: 0 becomes Helmet and 17 becomes Cape, while values
            // 1 through 16 stay as they are.
            if ((int) subType < 1)
            {
                WearableType = WearableType.Helmet;
                return;
            }
            if ((int) subType > 16)
            {
                WearableType = WearableType.Cape;
                return;
            }
        }
    }
}
