/*
 * Holdable definition for off-hand items that also links a compendium config. Reset defaults it to
 * a shield, and the inherited validation keeps ItemType as Holdable.
 */
using CyroRia.Compendium;
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "OffHand", menuName = "Items/OffHand", order = 3)]
    public class SO_OffHandBaseDefinition : SO_HoldableBaseDefinition
    {
        public SO_CompendiumConfig CompendiumConfig;
        
        private void Reset()
        {
            ItemType = ItemType.Holdable;
            HoldableType = HoldableType.Shield;
        }

        protected override void OnValidate()
        {
            base.OnValidate();
        }
    }
}
