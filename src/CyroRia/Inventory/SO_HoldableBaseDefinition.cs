/*
 * Definition for holdable items that adds a holdable kind and a movement speed value. ItemType is
 * set to Holdable on Reset and restored to it whenever the asset is validated.
 */
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Holdable", menuName = "Items/Holdable", order = 2)]
    public class SO_HoldableBaseDefinition : SO_ItemBaseDefinition
    {
        [HideInInspector] public HoldableType HoldableType;
        [HideInInspector] public float MovespeedWhileActive;

        private void Reset()
        {
            ItemType = ItemType.Holdable;
        }
        
        protected override void OnValidate()
        {
            base.OnValidate();

            if (ItemType != ItemType.Holdable)
            {
                ItemType = ItemType.Holdable;
            }
        }
    }
}
