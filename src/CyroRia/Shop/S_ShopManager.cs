/*
 * Builds a merchant's shop stock and opens the shop UI. GenerateOffer opens an existing stock if
 * one is stored; otherwise it fills, in order, new items, enchant upgrades for the player's
 * equipped gear, skill actions, consumables and skill offers. It saves them as S_ShopData in the
 * world data and then opens the shop. Static fields remember the last merchant and offer so
 * RegenerateOffer can rebuild that same shop, and the static _instance, set by Init, supplies the
 * config asset, so Init must run before any offer is generated.
 */
using System.Collections.Generic;
using System.Linq;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;

namespace CyroRia.Shop
{
    public class S_ShopManager : MonoBehaviour
    {
        public static S_ShopManager _instance;

        /// <summary>
        /// Recorded by every GenerateOffer call, even one that only reopens stored data, and read
        /// back by RegenerateOffer.
        /// </summary>
        private static string _lastMerchant;
        private static SO_ShopOffer _lastOffer;

        [SerializeField] private SO_ShopConfig config;

        public void Init()
        {
            _instance = this;
        }

        /// <summary>
        /// Reads the refresh count before clearing the stored offer, because the clear replaces
        /// that data. The new stock carries one more refresh bought; GenerateOffer itself returns
        /// early whenever GetShopData finds data for the merchant.
        /// </summary>
        public static void RegenerateOffer()
        {
            S_ShopData shopData = S_WorldManager.WorldData.GetShopData(_lastMerchant);
            S_WorldManager.WorldData.PopulateOffer(_lastMerchant, null);
            GenerateOffer(_lastMerchant, _lastOffer, shopData.GetNumberOfRefreshesBought() + 1);
        }
        
        /// <summary>
        /// rerollsBought is passed into the new S_ShopData unchanged; a first visit leaves it at 0.
        /// </summary>
        public static void GenerateOffer(string merchantName, SO_ShopOffer offer, int rerollsBought = 0)
        {
            _lastMerchant = merchantName;
            _lastOffer = offer;

            // A merchant that already has stored data gets the same stock back, so visits keep
            // their offer until it is cleared.
            if(S_WorldManager.WorldData.GetShopData(merchantName) != null)
            {
                S_UI_IngameUI.OpenShop(merchantName);
                return;
            }
            SO_ShopConfig config = _instance.config;
            List<S_ShopData.ShopItemOffer> itemsForSale = new List<S_ShopData.ShopItemOffer>(3);

            // Random.value lies in [0, 1], so a chance of 100 or more always tries a unique item;
            // a null result from the generator just leaves the slot to regular drops.
            if (UnityEngine.Random.value < offer.ChanceToSpawnUniqueItemOffer / 100f)
            {
                S_InventoryItem item = S_ItemGenerator.GenerateRandomUnique();
                if (item != null)
                {
                    itemsForSale.Add(new S_ShopData.ShopItemOffer(item, _lastOffer.NewItemBasePrice + config.CalculatePriceOfAnItem(item)));
                }
            }
            // The unique offer and the upgrade slots come out of ItemsCount. With the defaults 6
            // and 3 this is 6 - 0 - 3 = 3 drops without a unique and 6 - 1 - 3 = 2 with one.
            int itemCount = config.ItemsCount - itemsForSale.Count - config.UpgradableItemsCount;
            for (int i = 0; i < itemCount; i++)
            {
                List<S_InventoryItem> drop = S_ItemGenerator.GenerateDrop(offer.ShopDropTable);
                // Only the first item of each drop is sold, so the drop table must yield at least
                // one item per roll.
                itemsForSale.Add(new S_ShopData.ShopItemOffer(drop[0], _lastOffer.NewItemBasePrice + config.CalculatePriceOfAnItem(drop[0])));
            }

            List<S_ShopData.ShopEnchantOffer> UpgradesForSale = new List<S_ShopData.ShopEnchantOffer>(3);

            List<InventorySlots> allSlots = new List<InventorySlots>();
            // Only slots with an equipped item can be upgraded; shuffling them varies which slots
            // get offers when more qualify than UpgradableItemsCount.
            foreach(InventorySlots slot in System.Enum.GetValues(typeof(InventorySlots)))
            {
                if(S_Player_Character.instance.Inventory.GetEquippedItem(slot) != null)
                    allSlots.Add(slot);
            }
            allSlots.Shuffle();

            foreach (InventorySlots item in allSlots)
            {
                if (UpgradesForSale.Count >= config.UpgradableItemsCount)
                    break;
                S_InventoryItem originalItem = S_Player_Character.instance.Inventory.GetEquippedItem(item);

                // Unique items are skipped and do not count toward the upgrade limit, so the loop
                // moves on to the next slot.
                if (originalItem.Rarity != Rarity.Unique)
                {
                    // The affix is added to newItem, the result of Clone, not to originalItem. The
                    // offer stores only the slot, the affix and the price.
                    S_InventoryItem newItem = originalItem.Clone();
                    List<SO_ItemStatsTable> availableEnchants = new List<SO_ItemStatsTable>();
                    for (int i = 0; i < config.AvailableEnchants.Length; i++)
                    {
                        // Enchant tables are filtered against the equipped item, so the random
                        // pick only draws tables that item can take.
                        if (config.AvailableEnchants[i].ItemCanHaveAffix(originalItem))
                            availableEnchants.Add(config.AvailableEnchants[i]);
                    }
                    S_Stat affix = newItem.AddShopAffix(availableEnchants.GetRandomItem());
                    UpgradesForSale.Add(new S_ShopData.ShopEnchantOffer(item, affix, _lastOffer.ItemUpgradePrice.ValueInRange));
                }
            }

            // Capped by the offer's list, so an offer with 2 actions gives 2 even when the config
            // asks for 4.
            int actionCount = Mathf.Min(config.SkillActionsCount, offer.AvailableSkillActions.Length);
            Dictionary<SkillAction, int> skillActions = new Dictionary<SkillAction, int>(actionCount);
            List<SkillAction> allSkillActions = new List<SkillAction>();
            for (int i = 0; i < offer.AvailableSkillActions.Length; i++)
            {
                allSkillActions.Add(offer.AvailableSkillActions[i].Action);
            }
            for (int i = 0; i < actionCount; i++)
            {
                // Removal from allSkillActions keeps later picks from repeating it. Dictionary.Add
                // throws on a repeated key, so the Action values in AvailableSkillActions must be
                // distinct.
                var action = allSkillActions.GetRandomItemAndRemove();
                // Finds the config for the picked action to price it; with duplicates the first
                // match wins.
                var config1 = offer.AvailableSkillActions.First(x => x.Action == action);
                skillActions.Add(action, config1.CalculateCurrentPrice(merchantName));
            }

            int consumablesCount = Mathf.Min(config.ConsumablesCount, offer.AvailableConsumableItems.Length);
            List<S_ShopData.ShopItemOffer> consumablesForSale = new List<S_ShopData.ShopItemOffer>(3);
            // A copy, so removing picked entries leaves the offer asset's array untouched.
            List<SO_ConsumableBaseDefinition> consumableBase = new List<SO_ConsumableBaseDefinition>(offer.AvailableConsumableItems);
            for (int i = 0; i < consumablesCount; i++)
            {
                var item = S_ItemGenerator.GenerateItem(consumableBase.GetRandomItemAndRemove());
                // Each consumable gets its own ElixirPrice.ValueInRange.
                consumablesForSale.Add(new S_ShopData.ShopItemOffer(item, _lastOffer.ElixirPrice.ValueInRange));
            }

            Dictionary<SkillType, int> skillOffers = new Dictionary<SkillType, int>(config.NumberOfSkillsToOffer);
            // SkillOffers
            S_SkillInstance[] allSkills = S_SkillsGenerator.GetLevelUpSkills(false);
            // Takes the first entries of the level-up list in order; their SkillType values must
            // differ or Add throws.
            int actualOffers = Mathf.Min(config.NumberOfSkillsToOffer, allSkills.Length);

            for (int i = 0; i < actualOffers; i++)
            {
                skillOffers.Add(allSkills[i].SkillType, config.CalculatePriceOfASkill(allSkills[i].SkillType));
            }

            Dictionary<SkillAction, int> refreshShopList = new Dictionary<SkillAction, int>();
            refreshShopList.Add(offer.RefreshShop.Action, offer.RefreshShop.CalculateCurrentPrice(merchantName));
            // The refresh action price built above is not part of the S_ShopData passed here.
            S_ShopData shopData = new S_ShopData(itemsForSale, UpgradesForSale, rerollsBought, skillActions, skillOffers, consumablesForSale);

            S_WorldManager.WorldData.PopulateOffer(merchantName, shopData);
            S_UI_IngameUI.OpenShop(merchantName);
        }
    }
}
