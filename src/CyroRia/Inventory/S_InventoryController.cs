/*
 * Holds the player's equipment per slot, the consumables, and which weapon set is active: main
 * hand plus off hand, or two-handed. Equip methods choose a slot, refund the coin worth of any
 * replaced item, store the item, and update the character and UI visuals and the stats controller.
 * They then raise OnInventoryChanged and register the item with S_ItemGenerator. A weapon for the
 * set that isn't active is shown on the visuals and then holstered, and its stats are not applied.
 * SwapWeapons later moves stats and visuals between the sets and refreshes the cached missile
 * type, swing type and attack availability. It also keeps kill and damage totals per weapon set
 * for the run recap.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Stats;
using CyroRia.World;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

using Random = System.Random;

namespace CyroRia.Inventory
{
    public class S_InventoryController
    {
        /// <summary>
        /// May be null; every call on it uses ?. so equipping still updates visuals without it.
        /// </summary>
        S_StatsController_Player statsController;
        /// <summary>
        /// The constructor gives every InventorySlots value a key, so lookups don't throw; an empty
        /// slot holds null.
        /// </summary>
        private Dictionary<InventorySlots, S_InventoryItem> equippedItems;
        private List<S_InventoryItem> equippedConsumables;
        S_CharacterVisuals characterVisuals;
        /// <summary>
        /// Stays null until RegisterUIVisuals, so every call on it is null-conditional.
        /// </summary>
        S_CharacterVisuals uivisuals;
        S_AnimationController_Player playerAnimController;

        public UnityEvent<bool> OnInventoryChanged;
        public UnityEvent<S_InventoryItem> OnItemAcquired;

        /// <summary>
        /// Keeps the enum's default until a first weapon is equipped; EquipItem uses
        /// firstWeaponEquipped to pick the initial set.
        /// </summary>
        WeaponSet currentWeaponSet;
        MissileType currentMissileType;
		/// <summary>
		/// Cached from the active weapon by the equip methods and SwapWeapons, or set directly
		/// through SetMissileType and SetSwingType.
		/// </summary>
		SwingType currentSwingType;
		AttackAvailability currentAttackAvailability;

        int _oneHandWeaponKills;
        int _twoHandWeaponKills;
        bool firstWeaponEquipped = false;
        /// <summary>
        /// Set by each successful swap and cleared by the first read of RecentlySwapped.
        /// </summary>
        bool _recentlySwapped;

        float _weaponDamageDone;

        public S_InventoryController(S_StatsController_Player statsController, S_CharacterVisuals characterVisuals, S_AnimationController_Player playerAnimController)
        {
            this.statsController = statsController;
            this.characterVisuals = characterVisuals;
            this.playerAnimController = playerAnimController;

            equippedItems = new Dictionary<InventorySlots, S_InventoryItem>();
            equippedConsumables = new List<S_InventoryItem>();

            // The cast (InventorySlots)i needs the enum values to run 0 through Length−1 for every
            // slot to get a key.
            var slots = System.Enum.GetValues(typeof(InventorySlots));
            for (int i = 0; i < slots.Length; i++)
            {
                InventorySlots slot = (InventorySlots)i;
                equippedItems.Add(slot, null);
            }

            OnInventoryChanged = new UnityEvent<bool>();
            OnItemAcquired = new UnityEvent<S_InventoryItem>();
        }

        #region ITEM CURSE
        /// <summary>
        /// Collects every non-null corrupted item across all slots and picks one; returns null when
        /// there is none.
        /// </summary>
        public S_InventoryItem GetRandomCorruptedItem ()
        {
            S_InventoryItem result = null;
            List<S_InventoryItem> corruptedItems = new List<S_InventoryItem>();
            foreach (var pair in equippedItems)
            {
                if (pair.Value == null) continue;
                if (pair.Value.IsCorrupted)
                {
                    corruptedItems.Add(pair.Value);
                }
            }
            if (corruptedItems.Count > 0)
            {
                result = corruptedItems.GetRandomItem();
            }
            return result;
        }
        #endregion

        #region RECAP TRACKING

        public void RegisterUIVisuals (S_CharacterVisuals uivisuals)
        {
            this.uivisuals = uivisuals;
        }

        /// <summary>
        /// Only OneHanded counts as one-handed; any other set value, including the default before a
        /// weapon is equipped, adds to the two-handed tally.
        /// </summary>
        public void EnemyKilledByWeapon()
        {
            if (currentWeaponSet == WeaponSet.OneHanded)
            {
                _oneHandWeaponKills++;
            }
            else
            {
                _twoHandWeaponKills++;
            }
            S_WorldManager.UpdateWeaponData();
        }

        /// <summary>
        /// Accumulates damage totals only; it has no effect on stats.
        /// </summary>
        public void WeaponDidDamage (float damage)
        {
            _weaponDamageDone += damage;
        }

        /// <summary>
        /// Overwrites the counters, so call it before new kills and damage are recorded, or they
        /// are lost.
        /// </summary>
        public void SetDamageData (S_CharacterSaveData data)
        {
            _oneHandWeaponKills = data.OneHandWeaponKills;
            _twoHandWeaponKills = data.TwoHandWeaponKills;
            _weaponDamageDone = data.WeaponDamageDone;
        }

        #endregion
        /// <summary>
        /// The first holdable equipped fixes the starting weapon set: a one-handed weapon, shield
        /// or magic off-hand selects OneHanded, and a two-handed weapon selects TwoHanded.
        /// </summary>
        public void EquipItem(S_InventoryItem item, bool incrementCompendium = true)
        {
            bool equipInVisual = true;
            if (incrementCompendium)
            {
                S_AccountManager.IncrementCompendiumEntryProgress(item.ItemTermName);
            }
            S_InventoryItem oldItem = null;
            InventorySlots slot = InventorySlots.MainHand;

            switch (item.Type)
            {
                case ItemType.Wearable:
                    switch (item.WearableType)
                    {
                        case WearableType.Helmet:
                            slot = InventorySlots.Helmet;
                            break;

                        case WearableType.Armor:
                            slot = InventorySlots.Armor;
                            break;

                        case WearableType.Gloves:
                            slot = InventorySlots.Gloves;
                            break;

                        case WearableType.Boots:
                            slot = InventorySlots.Boots;
                            break;

                        case WearableType.Cape:
                            slot = InventorySlots.Cape;
                            break;

                        case WearableType.Necklace:
                            slot = InventorySlots.Necklace;
                            break;

                        case WearableType.Ring:
                            // A ring goes to Ring1 when it is empty; otherwise it replaces
                            // whatever is in Ring2.
                            if (equippedItems[InventorySlots.Ring1] == null)
                            {
                                slot = InventorySlots.Ring1;
                            }
                            else
                            {
                                slot = InventorySlots.Ring2;
                            }
                            break;
                    }
                    oldItem = equippedItems[slot];
                    break;
                case ItemType.Holdable:
                    switch (item.HoldableType)
                    {
                        case HoldableType.OneHandedWeapon:
                            slot = InventorySlots.MainHand;
                            oldItem = equippedItems[InventorySlots.MainHand];
                            // Only the first weapon ever equipped sets the cached missile or swing
                            // type and the animation weapon set here; later one-handed weapons
                            // leave the missile and swing types and the animation controller as
                            // they are.
                            if (!firstWeaponEquipped)
                            {
                                firstWeaponEquipped = true;
                                currentWeaponSet = WeaponSet.OneHanded;
                                if (item.TypeDescriptor == (int)WeaponType.Wand)
                                {
                                    currentMissileType = item.MissileType;
                                }
                                else if (item.TypeDescriptor == (int)WeaponType.Scythe)
                                {
									currentSwingType = item.SwingType;
								}
                                else
                                {
									currentSwingType = item.SwingType;
								}
                                playerAnimController.SetWeaponSet(item);
							}
                            // If two-handed is active, the new main-hand weapon is shown and
                            // holstered on both visuals, and equipInVisual is cleared so the stats
                            // and visual updates below are skipped.
                            if (currentWeaponSet == WeaponSet.TwoHanded)
                            {
                                equipInVisual = false;
                                characterVisuals.EquipItem(item, slot);
                                characterVisuals.HolsterItem(item, slot);
                                uivisuals?.EquipItem(item, slot);
                                uivisuals?.HolsterItem(item, slot);
							}
                            else
                            {
                                // Attack availability follows the new weapon only when it belongs
                                // to the active set.
                                currentAttackAvailability = item.AttackAvailability;
							}
                            break;

                        case HoldableType.Shield:
                        case HoldableType.MagicOffhand:
                            slot = InventorySlots.OffHand;
                            oldItem = equippedItems[InventorySlots.OffHand];
                            // A shield or magic off-hand that comes first also sets OneHanded, and
                            // it is the item handed to SetWeaponSet.
                            if (!firstWeaponEquipped)
                            {
                                firstWeaponEquipped = true;
                                currentWeaponSet = WeaponSet.OneHanded;
                                playerAnimController.SetWeaponSet(item);
                            }
                            if (currentWeaponSet == WeaponSet.TwoHanded)
                            {
                                equipInVisual = false;
                                characterVisuals.EquipItem(item, slot);
                                characterVisuals.HolsterItem(item, slot);
                                uivisuals?.EquipItem(item, slot);
                                uivisuals?.HolsterItem(item, slot);
                            }
                            break;

                        case HoldableType.TwoHandedWeapon:
                            slot = InventorySlots.TwoHand;
                            oldItem = equippedItems[InventorySlots.TwoHand];
                            if (!firstWeaponEquipped)
                            {
                                firstWeaponEquipped = true;
                                currentWeaponSet = WeaponSet.TwoHanded;
                                if (item.TypeDescriptor == (int)WeaponType.Bow)
                                {
                                    currentMissileType = item.MissileType;
                                }
                                else if (item.TypeDescriptor == (int)WeaponType.Staff)
                                {
                                    currentMissileType = item.MissileType;
                                }
                                else if (item.TypeDescriptor == (int)WeaponType.Scythe)
                                {
									currentSwingType = item.SwingType;
								}
                                else
                                {
									currentSwingType = item.SwingType;
								}
                                playerAnimController.SetWeaponSet(item);
							}
                            // Mirrors the one-handed case: with OneHanded active, the two-handed
                            // weapon is stored but only holstered.
                            if (currentWeaponSet == WeaponSet.OneHanded)
                            {
                                equipInVisual = false;
                                characterVisuals.EquipItem(item, slot);
                                characterVisuals.HolsterItem(item, slot);
                                uivisuals?.EquipItem(item, slot);
                                uivisuals?.HolsterItem(item, slot);
							}
                            else
                            {
                                currentAttackAvailability = item.AttackAvailability;
							}
                            break;
                    }
                    break;
            }

            // An empty slot means nothing is refunded or unequipped; the item is equipped and the
            // method returns early.
            if (oldItem == null)
            {
                equippedItems[slot] = item;
                if (equipInVisual)
                {
                   characterVisuals.EquipItem(item, slot);
                    uivisuals?.EquipItem(item, slot);
                   statsController?.EquipItem(item);
                }
                OnInventoryChanged.Invoke(true);
                S_ItemGenerator.RegisterEquippedItem(item);
				return;
            }
            else
            {
                // Replacing an item pays out the old item's CoinWorth before the new one is
                // stored.
                S_WorldManager.WorldData.AddCoin(oldItem.CoinWorth);
			}

            equippedItems[slot] = item;
            if (equipInVisual)
            {
                characterVisuals.EquipItem(item, slot);
                uivisuals?.EquipItem(item, slot);
                // The old item's stats are removed before the new ones are applied. Both are
                // skipped for an inactive-set item, whose stats were never applied.
                statsController?.UnequipItem(oldItem);
                statsController?.EquipItem(item);
            }
            OnInventoryChanged.Invoke(true);
            S_ItemGenerator.RegisterEquippedItem(item);
        }

		/// <summary>
		/// Consumables are appended, duplicates included, and their stats are applied at once;
		/// nothing here removes them.
		/// </summary>
		public void EquipConsumable(S_InventoryItem consumable)
		{
			statsController?.EquipItem(consumable);
			equippedConsumables.Add(consumable);
			OnInventoryChanged.Invoke(true);
			return;
		}

		/// <summary>
		/// Unlike EquipItem, this always counts compendium progress, has no first-weapon handling,
		/// makes the coin refund optional, and passes addToSaveData to OnInventoryChanged.
		/// </summary>
		public void EquipNewItem(S_InventoryItem item, bool addToSaveData = true, bool refundOldItemCoins = true)
        {
            bool equipInVisual = true;
            S_AccountManager.IncrementCompendiumEntryProgress(item.ItemTermName);
            S_InventoryItem oldItem = null;
            InventorySlots slot = InventorySlots.MainHand;

            switch (item.Type)
            {
                case ItemType.Wearable:
                    switch (item.WearableType)
                    {
                        case WearableType.Helmet:
							slot = InventorySlots.Helmet;
							break;

                        case WearableType.Armor:
                            slot = InventorySlots.Armor;
                            break;

                        case WearableType.Gloves:
                            slot = InventorySlots.Gloves;
                            break;

                        case WearableType.Boots:
                            slot = InventorySlots.Boots;
                            break;

                        case WearableType.Cape:
                            slot = InventorySlots.Cape;
                            break;

                        case WearableType.Necklace:
                            slot = InventorySlots.Necklace;
                            break;

                        case WearableType.Ring:
                            // Ring1 is read through the player singleton's Inventory, not through
                            // this instance's dictionary; the item goes to Ring1 only when
                            // item.Compare(ring1) returns true, otherwise to Ring2.
                            S_InventoryItem ring1 = S_Player_Character.instance.Inventory.EquippedItems[InventorySlots.Ring1];
                            slot = item.Compare(ring1) ? InventorySlots.Ring1 : InventorySlots.Ring2;
                            break;
                    }
                    oldItem = equippedItems[slot];
                    break;
                case ItemType.Holdable:
                    switch (item.HoldableType)
                    {
                        case HoldableType.OneHandedWeapon:
							slot = InventorySlots.MainHand;
							oldItem = equippedItems[InventorySlots.MainHand];
                            // An inactive-set weapon is only shown and holstered. For the active
                            // set, the attack availability, missile or swing type and animation
                            // weapon set are refreshed from the new item.
                            if (currentWeaponSet == WeaponSet.TwoHanded)
                            {
                                equipInVisual = false;
                                characterVisuals.EquipItem(item, slot);
                                characterVisuals.HolsterItem(item, slot);
                                uivisuals?.EquipItem(item, slot);
                                uivisuals?.HolsterItem(item, slot);
                            }
                            else
                            {
                                currentAttackAvailability = item.AttackAvailability;
                                if (item.TypeDescriptor == (int)WeaponType.Wand)
                                {
                                    currentMissileType = item.MissileType;
                                }
                                else if (item.TypeDescriptor == (int)WeaponType.Scythe)
                                {
									currentSwingType = item.SwingType;
								}
                                else
                                {
									currentSwingType = item.SwingType;
								}
                                playerAnimController.SetWeaponSet(item);
                            }
							break;

                        case HoldableType.Shield:
                        case HoldableType.MagicOffhand:
                            slot = InventorySlots.OffHand;
                            oldItem = equippedItems[InventorySlots.OffHand];
                            if (currentWeaponSet == WeaponSet.TwoHanded)
                            {
                                equipInVisual = false;
                                characterVisuals.EquipItem(item, slot);
                                characterVisuals.HolsterItem(item, slot);
                                uivisuals?.EquipItem(item, slot);
                                uivisuals?.HolsterItem(item, slot);
                            }
                            else if (currentWeaponSet == WeaponSet.OneHanded)
                            {
                                S_InventoryItem mainHandWeapon = equippedItems[InventorySlots.MainHand];
                                if (mainHandWeapon != null && mainHandWeapon.TypeDescriptor == (int)WeaponType.Wand)
                                {
                                    currentMissileType = mainHandWeapon.MissileType;
                                }
                                else if (item.TypeDescriptor == (int)WeaponType.Scythe)
                                {
									currentSwingType = item.SwingType;
								}
                                else if (mainHandWeapon != null)
                                {
									currentSwingType = mainHandWeapon.SwingType;
								}
                                // The off-hand item, not the main-hand weapon, is what reaches the
                                // animation controller here.
                                playerAnimController.SetWeaponSet(item);
                            }
							break;

                        case HoldableType.TwoHandedWeapon:
							slot = InventorySlots.TwoHand;
							oldItem = equippedItems[InventorySlots.TwoHand];
                            if (currentWeaponSet == WeaponSet.OneHanded)
                            {
                                equipInVisual = false;
                                characterVisuals.EquipItem(item, slot);
                                characterVisuals.HolsterItem(item, slot);
                                uivisuals?.EquipItem(item, slot);
                                uivisuals?.HolsterItem(item, slot);
                            }
                            else
                            {
                                currentAttackAvailability = item.AttackAvailability;
                                if (item.TypeDescriptor == (int)WeaponType.Bow)
                                {
                                    currentMissileType = item.MissileType;
                                }
                                else if (item.TypeDescriptor == (int)WeaponType.Staff)
                                {
                                    currentMissileType = item.MissileType;
                                }
                                else if (item.TypeDescriptor == (int)WeaponType.Scythe)
                                {
									currentSwingType = item.SwingType;
								}
                                else
                                {
									currentSwingType = item.SwingType;
								}
                                playerAnimController.SetWeaponSet(item);
                            }
							break;
                    }
                    break;
            }
            // Coins are paid only when refunds are requested and the slot actually held an item.
            if (refundOldItemCoins && oldItem != null)
            {
                S_WorldManager.WorldData.AddCoin(oldItem.CoinWorth);
            }
            equippedItems[slot] = item;

            if (equipInVisual)
            {
                characterVisuals.EquipItem(item, slot);
                uivisuals?.EquipItem(item, slot);
                // With an empty slot there is nothing to unequip, so only the new item's stats are
                // applied.
                if (oldItem != null)
                    statsController?.UnequipItem(oldItem);
                statsController?.EquipItem(item);
            }

            // The flag passed to listeners is addToSaveData, so callers can equip without the
            // change being treated as saved.
            OnInventoryChanged.Invoke(addToSaveData);
            S_ItemGenerator.RegisterEquippedItem(item);
        }

        /// <summary>
        /// toRingSlot 0 selects Ring1 and any other value selects Ring2.
        /// </summary>
        public void EquipNewRingToSlot (S_InventoryItem item, int toRingSlot, bool addToSaveData = true)
        {
            S_AccountManager.IncrementCompendiumEntryProgress(item.ItemTermName);
            S_InventoryItem oldItem = null;
            InventorySlots slot = InventorySlots.MainHand;

            if (toRingSlot == 0)
            {
                slot = InventorySlots.Ring1;
                oldItem = equippedItems[InventorySlots.Ring1];
            }
            else
            {
                slot = InventorySlots.Ring2;
                oldItem = equippedItems[InventorySlots.Ring2];
            }

            // The chosen ring slot must already hold an item, since its CoinWorth and stats are
            // used without a null check.
            S_WorldManager.WorldData.AddCoin(oldItem.CoinWorth);

            equippedItems[slot] = item;
            characterVisuals.EquipItem(item, slot);
            uivisuals?.EquipItem(item, slot);
            statsController?.UnequipItem(oldItem);
            statsController?.EquipItem(item);
            OnInventoryChanged.Invoke(addToSaveData);
        }

        public void SwapWeapons()
        {
            // Ignored while the run is paused. Each branch also returns before changing anything
            // when the target set's weapon slot is empty.
            if (S_RunManager.IsPaused) return;
            if (currentWeaponSet == WeaponSet.OneHanded)
            {
                // Going to two-handed needs a two-handed weapon; a missing main-hand weapon is
                // allowed.
                if (equippedItems[InventorySlots.TwoHand] == null) return;
                // unequip one-handed weapon and possible offhand
                if (equippedItems[InventorySlots.MainHand] != null)
                {
                    statsController?.UnequipItem(equippedItems[InventorySlots.MainHand]);
                    characterVisuals.HolsterItem(equippedItems[InventorySlots.MainHand], InventorySlots.MainHand);
                    uivisuals?.HolsterItem(equippedItems[InventorySlots.MainHand], InventorySlots.MainHand);
                }
                // The off hand is unequipped whether or not a main-hand weapon exists.
                if (equippedItems[InventorySlots.OffHand] != null)
                {
                    statsController?.UnequipItem(equippedItems[InventorySlots.OffHand]);
                    characterVisuals.HolsterItem(equippedItems[InventorySlots.OffHand],
                        InventorySlots.OffHand);
                    uivisuals?.HolsterItem(equippedItems[InventorySlots.OffHand], InventorySlots.OffHand);
                }
                // equip two-handed weapon
                statsController?.EquipItem(equippedItems[InventorySlots.TwoHand]);
                characterVisuals.EquipItem(equippedItems[InventorySlots.TwoHand], InventorySlots.TwoHand);
                uivisuals?.EquipItem(equippedItems[InventorySlots.TwoHand], InventorySlots.TwoHand);
                // set current wepaon set to two-handed
                currentWeaponSet = WeaponSet.TwoHanded;
				// Bow and Staff update the missile type; every other descriptor updates the swing
				// type, so the value for the other attack kind is left from earlier.
				if (equippedItems[InventorySlots.TwoHand].TypeDescriptor == (int)WeaponType.Bow)
				{
					currentMissileType = equippedItems[InventorySlots.TwoHand].MissileType;
				}
				else if (equippedItems[InventorySlots.TwoHand].TypeDescriptor == (int)WeaponType.Staff)
				{
					currentMissileType = equippedItems[InventorySlots.TwoHand].MissileType;
				}
				else if (equippedItems[InventorySlots.TwoHand].TypeDescriptor == (int)WeaponType.Scythe)
				{
					currentSwingType = equippedItems[InventorySlots.TwoHand].SwingType;
				}
				else
				{
					currentSwingType = equippedItems[InventorySlots.TwoHand].SwingType;
				}
                playerAnimController.SetWeaponSet(equippedItems[InventorySlots.TwoHand]);
                currentAttackAvailability = equippedItems[InventorySlots.TwoHand].AttackAvailability;

                _recentlySwapped = true;
                OnInventoryChanged.Invoke(true);
            }
            else if (currentWeaponSet == WeaponSet.TwoHanded)
            {
                // Going back needs a main-hand weapon. The stored off-hand is re-applied and shown
                // alongside it, because it was holstered when two-handed became active.
                if (equippedItems[InventorySlots.MainHand] == null) return;
                // unequip two-handed
                if (equippedItems[InventorySlots.TwoHand] != null)
                {
                    statsController?.UnequipItem(equippedItems[InventorySlots.TwoHand]);
                    characterVisuals.HolsterItem(equippedItems[InventorySlots.TwoHand], InventorySlots.TwoHand);
                    uivisuals?.HolsterItem(equippedItems[InventorySlots.TwoHand], InventorySlots.TwoHand);
                }
                if (equippedItems[InventorySlots.OffHand] != null)
                {
                    statsController?.EquipItem(equippedItems[InventorySlots.OffHand]);
                    characterVisuals.EquipItem(equippedItems[InventorySlots.OffHand], InventorySlots.OffHand);
                    uivisuals?.EquipItem(equippedItems[InventorySlots.OffHand], InventorySlots.OffHand);
                }
                // equip one-handed and offhand
                statsController?.EquipItem(equippedItems[InventorySlots.MainHand]);
                characterVisuals.EquipItem(equippedItems[InventorySlots.MainHand], InventorySlots.MainHand);
                uivisuals?.EquipItem(equippedItems[InventorySlots.MainHand], InventorySlots.MainHand);
                // set current weapon set to one-handed
                currentWeaponSet = WeaponSet.OneHanded;
                if (equippedItems[InventorySlots.MainHand].TypeDescriptor == (int)WeaponType.Wand)
                {
                    currentMissileType = equippedItems[InventorySlots.MainHand].MissileType;
                }
                else if (equippedItems[InventorySlots.MainHand].TypeDescriptor == (int)WeaponType.Scythe)
                {
					currentSwingType = equippedItems[InventorySlots.MainHand].SwingType;
				}
                else
                {
					currentSwingType = equippedItems[InventorySlots.MainHand].SwingType;
				}
                playerAnimController.SetWeaponSet(equippedItems[InventorySlots.MainHand]);
                currentAttackAvailability = equippedItems[InventorySlots.MainHand].AttackAvailability;

                _recentlySwapped = true;
                OnInventoryChanged.Invoke(true);
            }
            // Runs after either branch completes; the early returns above skip it. It reads the
            // component from whatever ActiveWeaponVisual now holds.
            S_VFXManager.SwapWeaponVFX(characterVisuals.ActiveWeaponVisual.GetComponent<S_ItemVisual>());
        }

		public void AcquireNewItem(S_InventoryItem item)
		{
            // Currency goes to the account instead of a slot. StrayStar always adds 1, ignoring
            // CurrencyAmount, and OnItemAcquired fires only if AddCurrency reports success.
            if (item.Type == ItemType.Currency)
            {
                bool success = false;
                if (item.CurrencyType == CurrencyType.StrayStar)
                {
                    success = S_AccountManager.AddCurrency(item.CurrencyType, 1);
                }
                else
                {
                    success = S_AccountManager.AddCurrency(item.CurrencyType, item.CurrencyAmount);
                }
                if (success)
                {
                    OnItemAcquired?.Invoke(item);
                }
                return;
            }

            if (item.Type == ItemType.QuestItem)
            {
                // The consequence key is the quest item enum name plus "Found", e.g. a value named
                // Key records "KeyFound".
                S_AccountManager.AddConsequence(item.QuestItemType.ToString() + "Found");
                OnItemAcquired?.Invoke(item);
                return;
            }

            if (item.Type == ItemType.Consumable)
            {
                OnItemAcquired?.Invoke(item);
                return;
            }

            // Every remaining path ends in OnItemAcquired; nothing is equipped here, whether the
            // slot is free or occupied.
            InventorySlots slot = item.GetSlot();

			if (equippedItems[slot] == null)
			{
				OnItemAcquired.Invoke(item);
				return;
			}
			else if (slot == InventorySlots.Ring1)
			{
				S_InventoryItem ring2 = equippedItems[InventorySlots.Ring2];
                OnItemAcquired.Invoke(item);
                return;
			}
            OnItemAcquired.Invoke(item);
		}

        /// <summary>
        /// A swap can still return early, e.g. when paused or when the other slot is empty, so the
        /// set afterwards may not equal the one requested.
        /// </summary>
        public void SetWeaponSet(WeaponSet weaponSet)
        {
            if (currentWeaponSet != weaponSet)
            {
                SwapWeapons();
            }
        }

        /// <summary>
        /// Overrides the cached value directly; it stays until the next equip or swap recomputes
        /// it.
        /// </summary>
        public void SetMissileType (MissileType missileType)
        {
            currentMissileType = missileType;
        }

        public void SetSwingType(SwingType swingType)
        {
            currentSwingType = swingType;
        }

        /// <summary>
        /// Returns null when the active set's slot is empty, or when the set is still the enum
        /// default and matches neither case.
        /// </summary>
        public S_InventoryItem EquippedWeapon
        {
            get { 
                S_InventoryItem equipped = null;
                switch (currentWeaponSet)
                {
                    case WeaponSet.OneHanded:
                        equipped = equippedItems[InventorySlots.MainHand];
                        break;
                    case WeaponSet.TwoHanded:
                        equipped = equippedItems[InventorySlots.TwoHand];
                        break;
                }
                return equipped;
            }
        }
        /// <summary>
        /// Gives the weapon of the set that isn't active, which SwapWeapons would switch to.
        /// </summary>
        public S_InventoryItem StashedWeapon
        {
            get
            {
                S_InventoryItem stashed = null;
                switch (currentWeaponSet)
                {
                    case WeaponSet.OneHanded:
                        stashed = equippedItems[InventorySlots.TwoHand];
                        break;

                    case WeaponSet.TwoHanded:
                        stashed = equippedItems[InventorySlots.MainHand];
                        break;
                }
                return stashed;
            }
        }
        public bool CanSwitchWeapon
        {
            // Matches SwapWeapons' early-return check, so when this is false a swap does nothing.
            get { return StashedWeapon != null; }
        }

        /// <summary>
        /// Returns the live dictionary, so changes by callers bypass the visual, stats and event
        /// updates.
        /// </summary>
        public Dictionary<InventorySlots, S_InventoryItem> GetEquippedItems()
        {
            return equippedItems;
        }

        public S_InventoryItem GetEquippedItem(InventorySlots slot)
        {
            return equippedItems[slot];
        }

        /// <summary>
        /// Either ring slot returns both rings, in Ring1, Ring2 order; other slots give a
        /// one-element array. Entries may be null.
        /// </summary>
        public S_InventoryItem[] GetItemAtSlot(InventorySlots slot)
        {
            if (slot == InventorySlots.Ring1 || slot == InventorySlots.Ring2)
            {
                return new S_InventoryItem[] { equippedItems[InventorySlots.Ring1], equippedItems[InventorySlots.Ring2] };
            }
            return new S_InventoryItem[] { equippedItems[slot] };
        }
        public bool RingSlotsFull()
        {
            return equippedItems[InventorySlots.Ring1] != null && equippedItems[InventorySlots.Ring2] != null;
        }
        public S_InventoryItem[] GetRings()
        {
            return new S_InventoryItem[] { equippedItems[InventorySlots.Ring1], equippedItems[InventorySlots.Ring2] };
        }
        /// <summary>
        /// Scans all slots, so asking for Ring can return two items; the result is empty when
        /// nothing matches.
        /// </summary>
        public List<S_InventoryItem> GetEquippedWearableItems(WearableType wearableType)
        {
            List<S_InventoryItem> equipped = new List<S_InventoryItem>();
            foreach (var pair in equippedItems)
            {
                if (pair.Value == null) continue;
                if (pair.Value.Type == ItemType.Wearable && pair.Value.WearableType == wearableType)
                {
                    equipped.Add(pair.Value);
                }
            }
            return equipped;
        }

        /// <summary>
        /// Counts each occupied slot for which BelongsToASet(setName) is true.
        /// </summary>
        public int CountItemsFromSet(string setName)
        {
            int count = 0;
            foreach (var pair in equippedItems)
            {
                if (pair.Value == null) continue;
                if (pair.Value.BelongsToASet(setName))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The slot must be occupied; the item's TypeDescriptor is cast straight to ArmorType. The
        /// same holds for the boots, gloves and helm getters below.
        /// </summary>
        public ArmorType GetArmorTypeOfChestArmor()
        {
            return (ArmorType)equippedItems[InventorySlots.Armor].TypeDescriptor;
        }

        public ArmorType GetArmorTypeOfBoots()
        {
            return (ArmorType)equippedItems[InventorySlots.Boots].TypeDescriptor;
        }

        public ArmorType GetArmorTypeOfGloves()
        {
            return (ArmorType)equippedItems[InventorySlots.Gloves].TypeDescriptor;
        }

        public ArmorType GetArmorTypeOfHelm()
        {
            return (ArmorType)equippedItems[InventorySlots.Helmet].TypeDescriptor;
        }

        public WeaponSet CurrentWeaponSet => currentWeaponSet;
        public bool IsUsingOneHandedWeapon => currentWeaponSet == WeaponSet.OneHanded;

        /// <summary>
        /// Reads TypeDescriptor of the active weapon, so a weapon must be equipped. Bow, Wand and
        /// Staff count as ranged.
        /// </summary>
        public bool IsUsingRangedWeapon => CurrentlyEquipedWeapon.TypeDescriptor switch
        {
            (int)WeaponType.Bow => true,
            (int)WeaponType.Wand => true,
            (int)WeaponType.Staff => true,
            _ => false,
        };

        public MissileType MissileType => currentMissileType;
        public SwingType SwingType => currentSwingType;
        public AttackAvailability AttackAvailability => currentAttackAvailability;

        public S_CharacterVisuals CharacterVisuals => characterVisuals;
        public bool HasShield => equippedItems[InventorySlots.OffHand] != null && equippedItems[InventorySlots.OffHand].Type == ItemType.Holdable && equippedItems[InventorySlots.OffHand].HoldableType == HoldableType.Shield;

        public Dictionary<InventorySlots, S_InventoryItem> EquippedItems => equippedItems;
        public List<S_InventoryItem> EquippedConsumables => equippedConsumables;

		/// <summary>
		/// Unlike EquippedWeapon, any set other than OneHanded, including the default, reads the
		/// TwoHand slot.
		/// </summary>
		public S_InventoryItem CurrentlyEquipedWeapon
        {
            get
            {
                if (CurrentWeaponSet == WeaponSet.OneHanded)
                {
                    return equippedItems[InventorySlots.MainHand];
                }
                else
                {
                    return equippedItems[InventorySlots.TwoHand];
                }
            }
        }

		/// <summary>
		/// The off hand counts only while OneHanded is active; in two-handed mode it is holstered,
		/// so null is returned.
		/// </summary>
		public S_InventoryItem CurrentlyEquippedOffhand
		{
			get
			{
				if (CurrentWeaponSet == WeaponSet.OneHanded)
				{
                    return equippedItems[InventorySlots.OffHand];
				}
				else
				{
					return null;
				}
			}
		}

        public S_InventoryItem OneHandWeapon
        {
            get
            {
                return equippedItems[InventorySlots.MainHand];
            }
        }

        public S_InventoryItem TwoHandWeapon
        {
            get
            {
                return equippedItems[InventorySlots.TwoHand];
            }
        }

        public S_InventoryItem Offhand
        {
            get
            {
                return equippedItems[InventorySlots.OffHand];
            }
        }

        public WeaponSet GetWeaponSet ()
        {
            return currentWeaponSet;
        }

        /// <summary>
        /// Same slot choice as CurrentlyEquipedWeapon; the chosen slot must be occupied, since its
        /// TypeDescriptor is cast directly.
        /// </summary>
        public WeaponType GetWeaponType()
        {
            if (currentWeaponSet == WeaponSet.OneHanded)
                return (WeaponType)equippedItems[InventorySlots.MainHand].TypeDescriptor;
            else
                return (WeaponType)equippedItems[InventorySlots.TwoHand].TypeDescriptor;
        }

        /// <summary>
        /// Reading clears the flag, so it returns true once per swap; several swaps before a read
        /// report just once.
        /// </summary>
        public bool RecentlySwapped
        {
            get { if (_recentlySwapped)
                {
                    _recentlySwapped = false;
                    return true;
                }
                return false;
                }
        }

        public S_CharacterVisuals UICharacter
        {
            get { return uivisuals; }
        }
        /// <summary>
        /// Includes counts restored by SetDamageData plus kills recorded since.
        /// </summary>
        public int OneHandWeaponKills
        {
            get { return _oneHandWeaponKills; }
        }
        public int TwoHandWeaponKills
        {
            get { return _twoHandWeaponKills; }
        }
        public float TotalWeaponDamage
        {
            get { return _weaponDamageDone; }
        }
    }
}
