/*
 * Currency item definition that keeps ItemType fixed to Currency. Reset also picks a default
 * currency kind and amount, and builds the name and description terms from that kind.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Currency", menuName = "Items/Currency", order = 5)]
    public class SO_CurrencyBaseDefinition : SO_ItemBaseDefinition
    {
        [HideInInspector] public CurrencyType CurrencyType;
        
        public int Amount;
        
        private void Reset()
        {
            ItemType = ItemType.Currency;
            CurrencyType = CurrencyType.PermanentGold;
            Amount = 1;

            // The terms come from the currency kind's enum name at Reset time only, so changing
            // CurrencyType later leaves these terms as they were.
            ItemNameTerm = "Items/ItemName_" + CurrencyType.ToString();
            ItemDescriptionTerm = "Items/ItemDescription_" + CurrencyType.ToString();
        }
        
        protected override void OnValidate()
        {
            base.OnValidate();

            if (ItemType != ItemType.Currency)
            {
                ItemType = ItemType.Currency;
            }
        }
    }
}
