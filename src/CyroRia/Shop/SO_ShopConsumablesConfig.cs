/*
 * Describes one kind of consumable as an editor asset: its type, icons, localisation paths and
 * price range.
 */
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Serialization;

namespace CyroRia.Shop
{
    [CreateAssetMenu(fileName = "Shop Consumables Config", menuName = "Config/Shop/Shop Consumables Config", order = 3)]
    public class SO_ShopConsumablesConfig : ScriptableObject
    {
        public ConsumableType consumableType;
        public Sprite[] Icons;
        public string NamePath;
        public string DescriptionPath;
        public IntRange Price;
        public int PriceIncreasePerConsumable;

        /// <summary>
        /// Looks up the merchant's shop data, but the price returned comes only from
        /// Price.ValueInRange.
        /// </summary>
        public int CalculateCurrentPrice(string merchant)
        {
            S_ShopData ShopData = S_WorldManager.WorldData.GetShopData(merchant);
            return Price.ValueInRange;
        }
    }
}
