/*
 * Describes one skill action a shop can sell, or the shop refresh, as an editor asset with its
 * icon, name path and price range.
 */
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Serialization;

namespace CyroRia.Shop
{
    [CreateAssetMenu(fileName = "Skill Action Shop Config", menuName = "Config/Shop/Skill Action Shop Config", order = 1)]
    public class SO_SkillActionShopConfig : ScriptableObject
    {
        public SkillAction Action;
        public Sprite Icon;
        public string NamePath;
        public IntRange Price;
        public int PriceIncreasePerAction;

        /// <summary>
        /// The price comes only from Price.ValueInRange; the merchant's looked-up shop data does
        /// not change it.
        /// </summary>
        public int CalculateCurrentPrice(string merchant)
        {
            S_ShopData ShopData = S_WorldManager.WorldData.GetShopData(merchant);
            return Price.ValueInRange;
        }
    }
}
