/*
 * Holds the state of one shop as a serializable object. That state covers the item and enchant
 * offers, skill-action and skill tables with int values, consumables, the refresh count bought,
 * and the indices of bought entries. Every Buy method appends its index to one shared list, and
 * ItemIsBought searches that list whatever the category. FillOutMissingData replaces null
 * collections with empty ones.
 */
using System.Collections.Generic;
using UnityEngine;
using CyroRia.Inventory;
using CyroRia.Stats;

[System.Serializable]
public class S_ShopData
{
    private int _refreshesBought;
    private List<ShopItemOffer> _shopItems;
    private List<ShopEnchantOffer> _upgradeableItems;
    private Dictionary<SkillAction, int> _skillActions;
    private List<ShopItemOffer> _consumables;
    private Dictionary<SkillType, int> _availableSkills;

    private List<int> _boughtItems;

    /// <summary>
    /// Stores the caller's collections by reference, so later changes to them on either side are
    /// shared. The bought list always starts empty.
    /// </summary>
    public S_ShopData(List<ShopItemOffer> shopItems, List<ShopEnchantOffer> upgradeableItems, int refreshesBought, Dictionary<SkillAction, int> skillActions, Dictionary<SkillType, int> availableSkills, List<ShopItemOffer> consumables)
    {
        _shopItems = shopItems;
        _upgradeableItems = upgradeableItems;
        _refreshesBought = refreshesBought;
        _skillActions = skillActions;
        _consumables = consumables;
        _availableSkills = availableSkills;
        _boughtItems = new List<int>();
    }

    /// <summary>
    /// Covers every collection except _consumables, so GetShopConsumables can still return null.
    /// </summary>
    public void FillOutMissingData()
    {
        if (_shopItems == null)
        {
            _shopItems = new List<ShopItemOffer>();
        }
        if (_upgradeableItems == null)
        {
            _upgradeableItems = new List<ShopEnchantOffer>();
        }
        if (_skillActions == null)
        {
            _skillActions = new Dictionary<SkillAction, int>();
        }
        if (_availableSkills == null)
        {
            _availableSkills = new Dictionary<SkillType, int>();
        }
        if (_boughtItems == null)
        {
            _boughtItems = new List<int>();
        }
    }

    public List<ShopItemOffer> GetShopItems() { return _shopItems; }
    public List<ShopEnchantOffer> GetUpgradeableItems() { return _upgradeableItems; }
    public int GetNumberOfRefreshesBought() { return _refreshesBought; }
    public Dictionary<SkillAction, int> GetShopSkillActions() { return _skillActions; }
    public List<ShopItemOffer> GetShopConsumables() { return _consumables; }
    public Dictionary<SkillType, int> GetShopSkills() { return _availableSkills; }

    public void BuyItem(S_InventoryItem item, int index)
    {
        // Only the index is recorded, and the item argument is not used. Buying the same index
        // twice stores it twice.
        _boughtItems.Add(index);
    }

    public void BuySkillAction(int index)
    {
        _boughtItems.Add(index);
    }

    public void BuyConsumable(int index)
    {
        _boughtItems.Add(index);
    }

    public void BuySkill(SkillType skill, int index)
    {
        _boughtItems.Add(index);
    }

    public bool ItemIsBought(int index)
    {
        // A linear search, true if the index was recorded by any Buy method.
        return _boughtItems.Contains(index);
    }

    [System.Serializable]
    public class ShopItemOffer
    {
        public S_InventoryItem Item;
        public int Price;

        public ShopItemOffer(S_InventoryItem item, int price)
        {
            Item = item;
            Price = price;
        }
    }

    [System.Serializable]
    public class ShopEnchantOffer
    {
        public InventorySlots Slot;
        public S_Stat Enchant;
        public int Price;

        public ShopEnchantOffer(InventorySlots slot, S_Stat enchant, int price)
        {
            Slot = slot;
            Enchant = enchant;
            Price = price;
        }
    }
}
