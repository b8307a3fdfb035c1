/*
 * Snapshot of a player's inventory for saving. Equipped items are kept in a list indexed by
 * InventorySlots value, alongside equipped consumables, the weapon set, and the missile and swing
 * types. The constructor puts one null entry per enum value, so slot lookups work before any
 * update. UpdateInventoryItems copies everything from the live player inventory and marks the
 * snapshot initialized.
 */
using System;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Skills;
using UnityEngine;

namespace CyroRia.World
{
    [Serializable]
    public class S_CharacterInventorySaveData
    {
        List<S_InventoryItem> _equippedItems = null;
        List<S_InventoryItem> _equippedConsumables = null;
        WeaponSet _weaponSet;
        MissileType _missleType;
        SwingType _swingType;
        /// <summary>
        /// Stays false until the first UpdateInventoryItems call, so it tells an empty default
        /// snapshot apart from a captured one.
        /// </summary>
        private bool _isInitialized;

        public S_CharacterInventorySaveData()
        {
            _equippedItems = new List<S_InventoryItem>();
            _equippedConsumables = new List<S_InventoryItem>();
            // Relies on InventorySlots values running from 0 to n-1. For example, with values 0, 1
            // and 2 the list gets three nulls, and slot 2 maps to index 2.
            foreach (InventorySlots slot in Enum.GetValues(typeof(InventorySlots)))
            {
                _equippedItems.Add(null);
            }
        }

        public void UpdateInventoryItems(S_Player_Character player)
        {
            Dictionary<InventorySlots, S_InventoryItem> equippedItems = player.Inventory.EquippedItems;
            _equippedConsumables = player.Inventory.EquippedConsumables;
            foreach (var item in equippedItems)
            {
                // Only slots present in the dictionary are overwritten; slots missing from it keep
                // their previously saved item.
                _equippedItems[(int)item.Key] = item.Value;
            }

            _weaponSet = player.Inventory.CurrentWeaponSet;
            _missleType = player.Inventory.MissileType;
            _swingType = player.Inventory.SwingType;
            _isInitialized = true;
        }

        public void SetEquippedItem(InventorySlots slot, S_InventoryItem item)
        {
            // Indexes by the enum's numeric value, so the slot value must be below the number of
            // entries created in the constructor.
            _equippedItems[(int)slot] = item;
        }

        public List<S_InventoryItem> EquippedItems
        {
            get { return _equippedItems; }
        }
        
        public List<S_InventoryItem> EquippedConsumables
        {
            get { return _equippedConsumables; }
        }

        public S_InventoryItem GetEquippedItem(InventorySlots slot)
        {
            return _equippedItems[(int)slot];
        }

        public WeaponSet WeaponSet
        {
            get { return _weaponSet; }
        }

        public MissileType MissileType
        {
            get { return _missleType; }
        }

        public SwingType SwingType
        {
            get { return _swingType; }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }
    }
}
