/*
 * Lists, as an editor asset, what one merchant offer can contain: the drop table, the skill
 * actions, the consumables, the refresh action and the price ranges that
 * S_ShopManager.GenerateOffer draws from.
 */
using CyroRia.Inventory;
using UnityEngine;

namespace CyroRia.Shop
{
    [CreateAssetMenu(fileName = "Shop Config", menuName = "Config/Shop/Shop Offer", order = 2)]
    public class SO_ShopOffer : ScriptableObject
    {
        public string ConsequenceRequired;
        public ProphecyCardType CardRequired;
        /// <summary>
        /// Percent, not a fraction: GenerateOffer divides it by 100, so 25 gives a 0.25 chance.
        /// </summary>
        public float ChanceToSpawnUniqueItemOffer;
        public int NewItemBasePrice;
        public IntRange ItemUpgradePrice;
        public IntRange ElixirPrice;
        public SO_DropTable ShopDropTable;
        public SO_SkillActionShopConfig RefreshShop;
        public SO_SkillActionShopConfig[] AvailableSkillActions;
        public SO_ConsumableBaseDefinition[] AvailableConsumableItems;
    }
}
