/*
 * Turns item definitions into inventory items and keeps the shared item-generation state for the
 * game. A randomized item gets a rarity from weighted rolls scaled by the player's item-quality
 * stat, may be swapped for a Set or Unique variant, and then receives prefix and suffix stat
 * tables. Drop tables are rolled into item lists, and one entry point can auto-recycle weak drops
 * into coins. It also tracks seen and already-dropped items through world data, caches prefabs,
 * sprites, animators and sets by name term, corrupts or cleanses equipped items, and registers
 * console commands. Init must run first, because the static members go through _instance and the
 * caches are created there; RegisterPlayer must run before any roll reads player stats.
 */
using System.Collections.Generic;
using UnityEngine;
using CyroRia.Characters;
using CyroRia.UI;
using CyroRia.World;

namespace CyroRia.Inventory
{
	/// <summary>
	/// Scene component whose single active instance is published through _instance and used by the
	/// static members.
	/// </summary>
	public class S_ItemGenerator : MonoBehaviour 
	{	
		/// <summary>
		/// Assigned in Init. Most static members dereference it without a null check, so calling
		/// them before Init throws.
		/// </summary>
		public static S_ItemGenerator _instance;

		/// <summary>
		/// Pool of stat tables. AffixType bit flags sort each table into prefixes and suffixes, and
		/// tables with CorruptedItemsOnly are used only by CorruptItem.
		/// </summary>
		[SerializeField] SO_ItemStatsTable[] affixes;
		/// <summary>
		/// Serializable pairing of a name term with the weapon types it may describe.
		/// GetRandomRareSuffix collects every term whose list holds the item's weapon type.
		/// </summary>
		[System.Serializable()]
		public struct WeaponNameMap
		{
			public string WeaponAffixTerm;
			public WeaponType[] WeaponTypes;
		}
		/// <summary>
		/// The Distributions entries are walked from last to first. Each entry's Frequency N gives
		/// a 1-in-N chance per roll.
		/// </summary>
		[Space, SerializeField] SO_ItemRarityDistribution rarityDistribution;

		[Space, SerializeField] Color[] itemRarityColors;//White, Magic, Rare , Set, Unique, Corrupted

		[Space, SerializeField] WeaponNameMap[] weaponNameMaps;

		/// <summary>
		/// Name pools picked by slot type in GetRandomRareSuffix. rarePrefixes is also that
		/// method's fallback.
		/// </summary>
		[SerializeField] string[] armorNames, bootsNames, capeNames, glovesNames, helmetNames, magicOffhandNames, necklaceNames, ringNames, shieldNames, rarePrefixes;

		/// <summary>
		/// These four caches are keyed by ItemNameTerm. GenerateItem fills them, and the Get
		/// lookups fill them on a miss.
		/// </summary>
		public Dictionary<string, GameObject> mappedPrefabs;
		public Dictionary<string, Sprite> mappedSprites;
		public Dictionary<string, RuntimeAnimatorController> mappedAnimationControllers;
		public Dictionary<string, SO_SetDefinition> mappedSets;

		S_Player_Character _player;

		/// <summary>
		/// Definitions excluded from Set and Unique rolls. The list is replaced each time the
		/// prophecies manager raises its change event.
		/// </summary>
		List<SO_ItemBaseDefinition> _itemsLockedByProphecies;
		/// <summary>
		/// Name terms of equipped items, grouped by slot. Taken from world data when it provides
		/// them, otherwise started empty.
		/// </summary>
		Dictionary<InventorySlots, List<string>> _alreadySeenItems;
		/// <summary>
		/// Name terms of every predefined Unique or Set item that GenerateItem has produced;
		/// variants listed here are no longer offered.
		/// </summary>
		List<string> _alreadyDroppedUniques;
		/// <summary>
		/// Every definition found under the Resources "Items" folder, loaded once in Init.
		/// </summary>
		SO_ItemBaseDefinition[] _allItems;

		S_UI_IngameUI _ingameUI;

		/// <summary>
		/// The order matters: the caches and _allItems must exist before RegisterConsoleCommands
		/// builds its argument lists from _allItems.
		/// </summary>
		public void Init(S_UI_IngameUI ingameUIController)
		{
			_instance = this;

			_ingameUI = ingameUIController;

			mappedPrefabs = new Dictionary<string, GameObject>(10);
			mappedSprites = new Dictionary<string, Sprite>(10);
			mappedAnimationControllers = new Dictionary<string, RuntimeAnimatorController>(10);
			mappedSets = new Dictionary<string, SO_SetDefinition>(10);

			_itemsLockedByProphecies = ProphecyCards.S_PropheciesManager.LockedItems;
			// The listener is added only when the event object exists; otherwise the locked list
			// stays the one read here.
			if (ProphecyCards.S_PropheciesManager.OnLockedItemsChanged != null)
					ProphecyCards.S_PropheciesManager.OnLockedItemsChanged.AddListener(() => 
				{
					_itemsLockedByProphecies = ProphecyCards.S_PropheciesManager.LockedItems;
				});

			_allItems = Resources.LoadAll<SO_ItemBaseDefinition>("Items");

			// Without world data, or when it returns null collections, the two null checks below
			// start both collections empty.
			if (S_WorldManager.WorldData != null)
			{
				_alreadyDroppedUniques = S_WorldManager.WorldData.AlreadySeenUniques;
				_alreadySeenItems = S_WorldManager.WorldData.AlreadySeenItems;
			}

			if (_alreadyDroppedUniques == null) _alreadyDroppedUniques = new List<string>();
			if (_alreadySeenItems == null) _alreadySeenItems = new Dictionary<InventorySlots, List<string>>();

			RegisterConsoleCommands();
		}

		public void RegisterPlayer(S_Player_Character player)
		{
			_player = player;
		}

		/// <summary>
		/// Registers spawnitem, spawnuniqueitem and describeitem. Each matches the user's name
		/// against ItemNameTerm with the prefix stripped: "Items/ItemName_" is 15 characters, so
		/// "Items/ItemName_Sword" becomes "Sword", and "ItemName_Sword" loses 9 characters to
		/// become "Sword".
		/// </summary>
		void RegisterConsoleCommands()
		{
			string itemsNamePrefix = "ItemName_";
			string itemsNamePrefixLonger = "Items/" + itemsNamePrefix;
			int startIndex = itemsNamePrefix.Length;
			int startIndexLonger = itemsNamePrefixLonger.Length;

			ConsoleCommand<string, string> spawnItem = new ConsoleCommand<string, string>(
				Console.S_Console.ConsoleContext.InGame,
				"spawnitem X Y", 
				"Spawns item X of rarity Y", 
				string.Empty, 
				(string itemName, string rarity) =>
			{
				SO_ItemBaseDefinition foundItem = null;
				for (int i = 0; i < _allItems.Length; i++)
				{
					// spawnitem searches only non-predefined (randomizable) definitions. The first
					// match ends the search, so with duplicate names the earliest definition wins.
					if (!_allItems[i].IsPredefined)
					{
						string itemNameTerm = _allItems[i].ItemNameTerm;
						// A term that holds the longer prefix is compared after 15 characters. Any
						// other term is compared after 9 characters.
						if (itemNameTerm.Contains(itemsNamePrefixLonger) && itemNameTerm.Substring(startIndexLonger) == itemName)
						{
							foundItem = _allItems[i];
							break;
						}
						else if (itemNameTerm.Substring(startIndex) == itemName)
						{
							foundItem = _allItems[i];
							break;
						}
					}
				}

				if (foundItem == null)
				{
					Console.S_Console.PrintErrorToConsole($"Item {itemName} not found.");
					return;
				}

				Rarity itemRarity = Rarity.None;
				if (!System.Enum.TryParse(rarity, out itemRarity))
				{
					Console.S_Console.PrintErrorToConsole($"Rarity {rarity} undefined.");
					return;
				}
				// None becomes Normal and Unique becomes Rare. The result is always a fixed
				// rarity, which skips the upgrade rolls in GenerateRandomizedItem.
				if (itemRarity == Rarity.Normal || itemRarity == Rarity.None) itemRarity = Rarity.Normal;
				else if (itemRarity == Rarity.Unique) itemRarity = Rarity.Rare;

				// The player gets the item only if generation returned one; _player must already
				// be registered.
				S_InventoryItem item = GenerateRandomizedItem(foundItem, Rarity.Normal, itemRarity);
				if (item != null)
					_player.Inventory.AcquireNewItem(item);
			});

			// Same prefix stripping as the lookup, so the allowed first arguments match exactly
			// what the search accepts.
			List<string> itemNames = new List<string>();
			for (int i = 0; i < _allItems.Length; i++)
			{
				if (!_allItems[i].IsPredefined)
				{
					if (_allItems[i].ItemNameTerm.Contains(itemsNamePrefixLonger))
						itemNames.Add(_allItems[i].ItemNameTerm.Substring(startIndexLonger));
					else
						itemNames.Add(_allItems[i].ItemNameTerm.Substring(startIndex));
				}
			}
			spawnItem.SetAllowedFirstArguments(itemNames.ToArray());
			// Only Normal, Magic and Rare are offered as rarity arguments.
			spawnItem.SetAllowedSecondArguments(new string[] 
			{
				Rarity.Normal.ToString(), 
				Rarity.Magic.ToString(), 
				Rarity.Rare.ToString()
			});

			Console.S_Console.RegisterCommand(spawnItem);

			ConsoleCommand<string> spawnUniqueItem = new ConsoleCommand<string>(
				Console.S_Console.ConsoleContext.InGame,
				"spawnuniqueitem X", 
				"Spawns a unique item X", 
				string.Empty, 
				(string itemName) =>
			{
				SO_ItemBaseDefinition foundItem = null;
				for (int i = 0; i < _allItems.Length; i++)
				{
					// spawnuniqueitem searches predefined definitions only. GenerateRandomizedItem
					// passes these straight to GenerateItem, which records Unique and Set ones as
					// dropped.
					if (_allItems[i].IsPredefined)
					{
						string itemNameTerm = _allItems[i].ItemNameTerm;
						if (itemNameTerm.Contains(itemsNamePrefixLonger) && itemNameTerm.Substring(startIndexLonger) == itemName)
						{
							foundItem = _allItems[i];
							break;
						}
						else if (itemNameTerm.Substring(startIndex) == itemName)
						{
							foundItem = _allItems[i];
							break;
						}
					}
				}

				if (foundItem == null)
				{
					Console.S_Console.PrintErrorToConsole($"Item {itemName} not found.");
					return;
				}

				S_InventoryItem item = GenerateRandomizedItem(foundItem);
				if (item != null)
					_player.Inventory.AcquireNewItem(item);
			});

			List<string> uniqueItemsNames = new List<string>();
			for (int i = 0; i < _allItems.Length; i++)
			{
				if (_allItems[i].IsPredefined)
				{
					if (_allItems[i].ItemNameTerm.Contains(itemsNamePrefixLonger))
						uniqueItemsNames.Add(_allItems[i].ItemNameTerm.Substring(startIndexLonger));
					else
						uniqueItemsNames.Add(_allItems[i].ItemNameTerm.Substring(startIndex));
				}
			}
			spawnUniqueItem.SetAllowedFirstArguments(uniqueItemsNames.ToArray());

			Console.S_Console.RegisterCommand(spawnUniqueItem);

			ConsoleCommand<string> describeItem = new ConsoleCommand<string>(
				Console.S_Console.ConsoleContext.InGame,
				"describeitem X", 
				"Describes item X", 
				string.Empty, 
				(string itemName) =>
			{
				// describeitem searches every definition, predefined or not.
				SO_ItemBaseDefinition foundItem = null;
				for (int i = 0; i < _allItems.Length; i++)
				{
					string itemNameTerm = _allItems[i].ItemNameTerm;
					if (itemNameTerm.Contains(itemsNamePrefixLonger) && itemNameTerm.Substring(startIndexLonger) == itemName)
					{
						foundItem = _allItems[i];
						break;
					}
					else if (itemNameTerm.Substring(startIndex) == itemName)
					{
						foundItem = _allItems[i];
						break;
					}
				}

				if (foundItem == null)
				{
					Console.S_Console.PrintErrorToConsole($"Item {itemName} not found.");
					return;
				}

				Console.S_Console.PrintLineToConsole($"Describing item {itemName}");
				Console.S_Console.PrintLineToConsole(foundItem.ConsoleDescription());
			});

			// One entry per definition, in the same order as _allItems.
			string[] allItemsStringAfterNamePrefix = new string[_allItems.Length];
			for (int i = 0; i < _allItems.Length; i++)
			{
				if (_allItems[i].ItemNameTerm.Contains(itemsNamePrefixLonger))
					allItemsStringAfterNamePrefix[i] = _allItems[i].ItemNameTerm.Substring(startIndexLonger);
				else
					allItemsStringAfterNamePrefix[i] = _allItems[i].ItemNameTerm.Substring(startIndex);
			}
			describeItem.SetAllowedFirstArguments(allItemsStringAfterNamePrefix);

			Console.S_Console.RegisterCommand(describeItem);
		}

		/// <summary>
		/// Records the item's name term under its slot once; duplicates are ignored. Does nothing
		/// before Init or for a null item, and saves world data after a change.
		/// </summary>
		public static void RegisterEquippedItem(S_InventoryItem item)
		{
			if (_instance != null)
			{
				if (item == null) return;
				InventorySlots slot = item.GetSlot();
				if (!_instance._alreadySeenItems.ContainsKey(slot))
					_instance._alreadySeenItems.Add(slot, new List<string>() {item.ItemTermName});
				else if (!_instance._alreadySeenItems[slot].Contains(item.ItemTermName))
					_instance._alreadySeenItems[slot].Add(item.ItemTermName);

				if (S_WorldManager.WorldData != null)
					S_WorldManager.WorldData.UpdateItems();

			}
		}

		/// <summary>
		/// Returns the stored list itself when the slot is known, so callers that modify it change
		/// the tracked state. Otherwise returns a new empty list.
		/// </summary>
		public static List<string> GetSeenItemForSlot(InventorySlots slot)
		{
			if (_instance == null) return new List<string>();
			if (_instance._alreadySeenItems.ContainsKey(slot))
				return _instance._alreadySeenItems[slot];
			else
				return new List<string>();
		}

		/// <summary>
		/// True as soon as one unique variant is neither prophecy-locked nor already dropped; false
		/// for a null definition or no variants.
		/// </summary>
		bool CanSpawnUniqueVariants(SO_ItemBaseDefinition item)
		{
			if (item == null) return false;
			if (item.SetVariants == null) return false;
			if (item.UniqueVariants.Length == 0) return false;

			for (int i = 0; i < item.UniqueVariants.Length; i++)
			{
				if (_itemsLockedByProphecies.Contains(item.UniqueVariants[i])) continue;
				if (_alreadyDroppedUniques.Contains(item.UniqueVariants[i].ItemNameTerm)) continue;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Applies the same filter as CanSpawnUniqueVariants. Callers check that method first, so
		/// the list they pick from is not empty.
		/// </summary>
		List<SO_ItemBaseDefinition> GetAvailableUniqueVariants(SO_ItemBaseDefinition item)
		{
			if (item.UniqueVariants.Length == 0) return new List<SO_ItemBaseDefinition>();
			List<SO_ItemBaseDefinition> availableVariants = new List<SO_ItemBaseDefinition>();
			for (int i = 0; i < item.UniqueVariants.Length; i++)
			{
				if (_itemsLockedByProphecies.Contains(item.UniqueVariants[i])) continue;
				if (_alreadyDroppedUniques.Contains(item.UniqueVariants[i].ItemNameTerm)) continue;
				availableVariants.Add(item.UniqueVariants[i]);
			}

			return availableVariants;
		}

		/// <summary>
		/// Static counterpart for set variants. It returns false before Init, because the loop runs
		/// only with an instance.
		/// </summary>
		public static bool CanSpawnSetVariants(SO_ItemBaseDefinition item)
		{
			if (item == null) return false;
			if (item.SetVariants == null) return false;
			if (item.SetVariants.Length == 0) return false;

			if (_instance != null)
			{
				for (int i = 0; i < item.SetVariants.Length; i++)
				{
					if (_instance._itemsLockedByProphecies.Contains(item.SetVariants[i])) continue;
					if (_instance._alreadyDroppedUniques.Contains(item.SetVariants[i].ItemNameTerm)) continue;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same filter as CanSpawnSetVariants; returns an empty list before Init.
		/// </summary>
		public static List<SO_ItemBaseDefinition> GetAvailableSetVariants(SO_ItemBaseDefinition item)
		{
			if (item.SetVariants.Length == 0) return new List<SO_ItemBaseDefinition>();
			List<SO_ItemBaseDefinition> availableVariants = new List<SO_ItemBaseDefinition>();
			if (_instance != null)
			{
				for (int i = 0; i < item.SetVariants.Length; i++)
				{
					if (_instance._itemsLockedByProphecies.Contains(item.SetVariants[i])) continue;
					if (_instance._alreadyDroppedUniques.Contains(item.SetVariants[i].ItemNameTerm)) continue;
					availableVariants.Add(item.SetVariants[i]);
				}
			}

			return availableVariants;
		}

		/// <summary>
		/// Predefined definitions bypass randomization. Otherwise the rarity candidates follow the
		/// minimum and fixed rarities. With minimum Magic and no fixed rarity, the candidates are
		/// Magic, Rare, Set (if a set variant is available) and Unique (if a unique variant is
		/// available). With minimum Rare, Magic drops out. Currency only ever gets Normal.
		/// </summary>
		public S_InventoryItem GenerateRandomizedItem(SO_ItemBaseDefinition baseDefinition, Rarity minimumRarity = Rarity.None, Rarity fixedRarity = Rarity.None)
		{
			if (baseDefinition.IsPredefined)
			{
				return GenerateItem(baseDefinition);
			}

			List<Rarity> possibleRarities = new List<Rarity>(5);
			if (baseDefinition.ItemType == ItemType.Currency)
			{
				possibleRarities.Add(Rarity.Normal); //Currency can only be normal for now.
			}
			else if ((minimumRarity == Rarity.None || minimumRarity == Rarity.Normal) && fixedRarity == Rarity.None)
			{
				possibleRarities.Add(Rarity.Normal);
			}

			if (baseDefinition.ItemType != ItemType.Currency)
			{
				// Any fixed rarity is added directly, so for non-currency items the check at 383
				// always keeps it; only currency falls back to Normal.
				if (fixedRarity != Rarity.None) 
					possibleRarities.Add(fixedRarity);
				else
				{
					if (minimumRarity == Rarity.None || minimumRarity == Rarity.Normal || minimumRarity == Rarity.Magic) possibleRarities.Add(Rarity.Magic);
					if (minimumRarity == Rarity.None || minimumRarity == Rarity.Normal || minimumRarity == Rarity.Magic || minimumRarity == Rarity.Rare) possibleRarities.Add(Rarity.Rare);
					if ((minimumRarity == Rarity.None || minimumRarity == Rarity.Normal || minimumRarity == Rarity.Magic || minimumRarity == Rarity.Rare || minimumRarity == Rarity.Set) && CanSpawnSetVariants(baseDefinition)) possibleRarities.Add(Rarity.Set);
					if (CanSpawnUniqueVariants(baseDefinition)) possibleRarities.Add(Rarity.Unique);
				}
			}

			// The base item is built first. A rolled Set or Unique may replace it with a variant
			// below.
			S_InventoryItem createdItem = GenerateItem(baseDefinition);

			List<SO_ItemStatsTable> prefixTables = new List<SO_ItemStatsTable>(affixes.Length / 2);
			List<SO_ItemStatsTable> suffixTables = new List<SO_ItemStatsTable>(affixes.Length / 2);

			// Starting point for the upgrade rolls: a kept fixed rarity, else the minimum rarity
			// if given, else Normal. It stays this value if every roll fails.
			Rarity determinedRarity = Rarity.Normal;
			//Make sure the fixed rarity is available.
			if (fixedRarity != Rarity.None)
			{
				if (possibleRarities.Contains(fixedRarity))
					determinedRarity = fixedRarity;
				else
					determinedRarity = Rarity.Normal;
			}
			else
			{
				if (minimumRarity != Rarity.None)
					determinedRarity = minimumRarity;
			}

			int bonusAffixes = 0;
			//Loops through all the rarities, decreasing the chance to roll the rarity higher. Once rolled / no rarity has been rolled, break out of the loop.
			if (fixedRarity == Rarity.None)
			{
				// Tries the highest distribution entry first and stops at the first success. An
				// entry is eligible only when it is not Normal, is at or above the current rarity
				// in enum order, and is a candidate.
				for (int i = rarityDistribution.Distributions.Length - 1; i >= 0; i--)
				{
					Rarity currentRarity = rarityDistribution.Distributions[i].Rarity;
					if (determinedRarity <= currentRarity && currentRarity != Rarity.Normal)
					{
						if (!possibleRarities.Contains(currentRarity)) continue;

						// Quality multiplier 1.6 gives 1 roll plus a 60% chance of a second. With
						// Frequency 50 each roll hits at 2%, so two rolls give 1 - 0.98² ≈ 3.96%.
						float itemQualityMultiplier = 1f * _player.Stats.CalculateMultiplier(StatType.IncreasedItemQuality);

						int rolls = Mathf.FloorToInt(itemQualityMultiplier);
						rolls += Random.value < itemQualityMultiplier - rolls ? 1 : 0;

						bool hasRolled = false;

						float chance = 1f / rarityDistribution.Distributions[i].Frequency;
						while (rolls > 0)
						{
							rolls--;
							if (Random.value < chance)
							{
								hasRolled = true;
								break;
							}
						}

						if (hasRolled) 
						{
							// Falls back down the chain. A Unique roll with no available variant
							// becomes Set plus one bonus affix, and an unavailable Set becomes
							// Rare plus another. Unique can therefore land on Rare with 2 bonus
							// affixes.
							if (currentRarity == Rarity.Unique)
							{
								if (CanSpawnUniqueVariants(baseDefinition))
								{
									SO_ItemBaseDefinition newItemUnique = GetAvailableUniqueVariants(baseDefinition).GetRandomItem();
									createdItem = GenerateItem(newItemUnique);
									// A variant that allows no bonus affixes is returned at once,
									// without SetRarity or any affix tables.
									if (newItemUnique.AllowedBonusAffixes == 0) return createdItem;
									bonusAffixes += newItemUnique.AllowedBonusAffixes;
								}
								else
								{
									currentRarity = Rarity.Set;
									bonusAffixes++;
								}
							}
							if (currentRarity == Rarity.Set)
							{
								if (CanSpawnSetVariants(baseDefinition))
								{
									SO_ItemBaseDefinition newItemSet = GetAvailableSetVariants(baseDefinition).GetRandomItem();
									createdItem = GenerateItem(newItemSet);
									if (newItemSet.AllowedBonusAffixes == 0) return createdItem;
									bonusAffixes += newItemSet.AllowedBonusAffixes;
								}
								else
								{
									currentRarity = Rarity.Rare;
									bonusAffixes++;
								}
							}

							determinedRarity = currentRarity;
							break;
						}
					}
				}
			}

			//Add available items

			for (int i = 0; i < affixes.Length; i++)
			{
				// Tables are filtered against the final item, which may be the variant. A table
				// flagged both Prefix and Suffix goes into both lists.
				if (affixes[i].ItemCanHaveAffix(createdItem))
				{
					if ((affixes[i].AffixType & AffixType.Prefix) > 0)
						prefixTables.Add(affixes[i]);

					if ((affixes[i].AffixType & AffixType.Suffix) > 0)
						suffixTables.Add(affixes[i]);
				}
			}
			createdItem.SetRarity(determinedRarity);

			// With both lists non-empty and no bonus affixes: 20% both, 40% prefix only, 40%
			// suffix only. With no prefix tables, the suffix branch is taken.
			if (determinedRarity == Rarity.Magic)
			{
				if ((Random.value < 0.2f && prefixTables.Count > 0 && suffixTables.Count > 0) || bonusAffixes > 0)
				{
					createdItem.AddPrefix(prefixTables.GetRandomWeightedItem());
					createdItem.AddSuffix(suffixTables.GetRandomWeightedItem());
				}
				else if (prefixTables.Count > 0 && Random.value < 0.5f)
				{
					createdItem.AddPrefix(prefixTables.GetRandomWeightedItem());
				}
				else if (suffixTables.Count > 0)
				{
					createdItem.AddSuffix(suffixTables.GetRandomWeightedItem());
				}
			}
			else if (determinedRarity >= Rarity.Rare)
			{
				// The int overload of Random.Range excludes its maximum, so Rare starts with 1 to
				// 3 of each. Set and Unique start at 0 and rely only on bonus affixes.
				int prefixes = Random.Range(1,4);
				int suffixes = Random.Range(1,4);

				if (determinedRarity > Rarity.Rare)
				{
					prefixes = 0;
					suffixes = 0;
				}

				// Each bonus affix goes to a random side, or to the other side once one side holds
				// 3. Bonus affixes beyond 6 in total are dropped.
				while (bonusAffixes > 0)
				{
					if (Random.value < 0.5f)
					{
						if (prefixes < 3) prefixes++;
						else if (suffixes < 3) suffixes++;
					}
					else
					{
						if (suffixes < 3) suffixes++;
						else if (prefixes < 3) prefixes++;
					}
					bonusAffixes--;
				}

				// Counts are capped by the available tables. The pick removes each chosen table,
				// so no table is applied twice.
				if (prefixes > prefixTables.Count) prefixes = prefixTables.Count;
				if (suffixes > suffixTables.Count) suffixes = suffixTables.Count;


				for (int i = 0; i < prefixes; i++)
					createdItem.AddAffix(prefixTables.GetRandomWeightedItemAndRemove());

				for (int i = 0; i < suffixes; i++)
					createdItem.AddAffix(suffixTables.GetRandomWeightedItemAndRemove());
			}

			return createdItem;
		}

		/// <summary>
		/// Clones a random corrupted equipped item, cleanses the clone, equips it and plays
		/// feedback; the original object is not modified. Does nothing when no item is corrupted.
		/// </summary>
		public static void CleanseRandomCorruptedItem()
		{
			S_InventoryItem cleanseItem = S_Player_Character.instance.Inventory.GetRandomCorruptedItem();
			if (cleanseItem != null)
			{
				S_InventoryItem cloneItem = cleanseItem.Clone();
				cloneItem.CleanseItem();
				S_Player_Character.instance.Inventory.EquipNewItem(cloneItem, true, false);
				S_Player_Character.instance.CharacterVisuals.PlayDarknessCleanseVFX();
				UI.S_UI_OnscreenMessagesCanvas.ShowItemCleansedNotification(cloneItem);
			}
		}

		/// <summary>
		/// Chooses the best uncorrupted equipped item in the listed slots, which contain no ring
		/// slot, and offers corrupted versions of it through CorruptItem.
		/// </summary>
		public static void CorruptItems()
		{
			InventorySlots[] slotsToCheck = new InventorySlots[]
			{
				InventorySlots.Gloves,
				InventorySlots.Helmet,
				InventorySlots.Boots,
				InventorySlots.Armor,
				InventorySlots.MainHand,
				InventorySlots.OffHand,
				InventorySlots.TwoHand,
				InventorySlots.Cape,
				InventorySlots.Necklace
			};

			List<S_InventoryItem> items = new List<S_InventoryItem>();
			var inv = S_Player_Character.instance.Inventory;
			for (int i = 0; i < slotsToCheck.Length; i++)
			{
				InventorySlots slot = slotsToCheck[i];
				S_InventoryItem item = inv.GetItemAtSlot(slot)[0];

				// Weapon slots that belong to the inactive weapon set are skipped.
				if (inv.CurrentWeaponSet == WeaponSet.OneHanded && item != null && slot == InventorySlots.TwoHand) continue;
				if (inv.CurrentWeaponSet == WeaponSet.TwoHanded && item != null && (slot == InventorySlots.MainHand || slot == InventorySlots.OffHand)) continue;

				if (item != null && !item.IsCorrupted)
				{
					items.Add(item);
				}
			}

			// Sorts descending. The rarity comparison is weighted by 100, so it outweighs the
			// item-level comparison, and item level only breaks ties between equal rarities.
			items.Sort((x, y)=>
			{		
				return -(x.Rarity.CompareTo(y.Rarity) * 100 + x.ItemLevel.CompareTo(y.ItemLevel));
			});

			_instance.CorruptItem(items[0]);
		}

		/// <summary>
		/// Builds two independently corrupted clones of the item and leaves the original unchanged.
		/// The UI shows the three items, and world data stores them.
		/// </summary>
		void CorruptItem(S_InventoryItem item)
		{
			S_InventoryItem corruptedItem0 = item.Clone();
			S_InventoryItem corruptedItem1 = item.Clone();

			corruptedItem0.CorruptItem();
			corruptedItem1.CorruptItem();
			
			List<SO_ItemStatsTable> tables = new List<SO_ItemStatsTable>(10);
			List<SO_ItemStatsTable> negativeTables = new List<SO_ItemStatsTable>(3);

			for (int i = 0; i < affixes.Length; i++)
			{
				SO_ItemStatsTable table = affixes[i];

				// Only tables marked CorruptedItemsOnly that accept the first clone are used. A
				// table whose type is exactly Corrupted is negative; any other type is positive.
				if (!table.CorruptedItemsOnly) continue;
				if (!table.ItemCanHaveAffix(corruptedItem0)) continue;

				if (table.AffixType == AffixType.Corrupted)
				{
					negativeTables.Add(table);
				}
				else
				{
					tables.Add(table);
				}
			}

			// The pick removes each table, so the two clones never share a positive or a negative
			// table.
			for (int i = 0; i < 2; i++)
			{
				var cItem = i == 0 ? corruptedItem0 : corruptedItem1;

				cItem.AddCorruptionPositiveAffix(tables.GetRandomItemAndRemove());
				cItem.AddCorruption(negativeTables.GetRandomItemAndRemove());
			}
			_ingameUI.ShowCorruptedItem(item, corruptedItem0, corruptedItem1);
			S_WorldManager.WorldData.SetCorruptedItems(item, corruptedItem0, corruptedItem1);
		}

		/// <summary>
		/// The pool holds predefined Uniques that are neither dropped nor prophecy-locked.
		/// Generating one records it as dropped, so it leaves the pool for later calls; returns
		/// null when the pool is empty.
		/// </summary>
		public static S_InventoryItem GenerateRandomUnique()
		{
			List<SO_ItemBaseDefinition> uniques = new List<SO_ItemBaseDefinition>();
			SO_ItemBaseDefinition[] allItems = _instance._allItems;
			for (int i = 0; i < allItems.Length; i++)
			{
				SO_ItemBaseDefinition item = allItems[i];
				if (item.IsPredefined && item.Rarity == Rarity.Unique && !_instance._alreadyDroppedUniques.Contains(item.ItemNameTerm) && !_instance._itemsLockedByProphecies.Contains(item))
				{
					uniques.Add(item);
				}
			}
			if (uniques.Count > 0)
				return _instance.GenerateRandomizedItem(uniques.GetRandomItem());
			return null;
		}

		/// <summary>
		/// Uses the table's own minimum rarity, with the pick count boosted by item quantity.
		/// </summary>
		public static List<S_InventoryItem> GenerateDrop(SO_DropTable fromTable)
		{
			return _instance.GenerateDropFromTable(fromTable, fromTable.MinimumRarity, true);
		}

		/// <summary>
		/// Drops the weaker items against what is equipped in the same slot and adds each removed
		/// item's CoinWorth to bonusCoins. After each RemoveAt, i is decremented so the next item
		/// is not skipped.
		/// </summary>
		public static List<S_InventoryItem> GenerateDropAndAutoRecycle(SO_DropTable fromTable, out int bonusCoins)
		{
			bonusCoins = 0;
			List<S_InventoryItem> items = _instance.GenerateDropFromTable(fromTable, fromTable.MinimumRarity, true);
			var player = _instance._player;
			for (int i = 0; i < items.Count; i++)
			{
				S_InventoryItem droppedItem = items[i];
				InventorySlots slot = droppedItem.GetSlot();

				var invItems = _instance._player.Inventory.GetItemAtSlot(slot);
				S_InventoryItem equippedItem = null;

				if (invItems[0] != null)
					equippedItem = invItems[0];
					
				//Automatically recycle items that are not currency, are not rings.
				if (droppedItem.Type != ItemType.Currency && slot != InventorySlots.Ring1 && equippedItem != null)
				{
					if (equippedItem.IsCorrupted)
					{
						items.RemoveAt(i);
						i--;
						bonusCoins += droppedItem.CoinWorth;
						continue;
					}
					else if (droppedItem.Rarity == Rarity.Unique || droppedItem.Rarity == Rarity.Set)
					{
						continue;
					}

					// A higher-level drop is kept, except a Normal drop of the same subtype while
					// a Rare is equipped.
					if (droppedItem.ItemLevel > equippedItem.ItemLevel)
					{
						if (droppedItem.Subtype == equippedItem.Subtype && droppedItem.Rarity == Rarity.Normal && equippedItem.Rarity == Rarity.Rare)
						{
							bonusCoins += droppedItem.CoinWorth;
							items.RemoveAt(i);
							i--;
							continue;
						}
						else continue;
					}
					else if (equippedItem.Rarity == Rarity.Unique && (droppedItem.Rarity == Rarity.Rare || droppedItem.Rarity == Rarity.Set) && droppedItem.Subtype == equippedItem.Subtype)
					{
						continue;
					}
					else if (droppedItem.ItemLevel < equippedItem.ItemLevel)
					{
						bonusCoins += droppedItem.CoinWorth;
						items.RemoveAt(i);
						i--;
						continue;
					}
					else if (droppedItem.Rarity > equippedItem.Rarity)
					{
						continue;
					}

					if (equippedItem.Rarity == Rarity.Rare && droppedItem.Rarity == Rarity.Normal)
					{
						bonusCoins += droppedItem.CoinWorth;
						items.RemoveAt(i);
						i--;
						continue;
					}

					ProficiencyType droppedProf = droppedItem.GetPlayersProficiency(player);
					ProficiencyType equippedProf = equippedItem.GetPlayersProficiency(player);

					// At equal rarity, a drop with lower proficiency is recycled, and so is a
					// Normal drop of the same subtype.
					if (droppedItem.Rarity == equippedItem.Rarity)
					{
						if (droppedProf < equippedProf)
						{
							bonusCoins += droppedItem.CoinWorth;
							items.RemoveAt(i);
							i--;
							continue;
						}
						else if (droppedItem.Rarity == Rarity.Normal && droppedItem.Subtype == equippedItem.Subtype)
						{
							bonusCoins += droppedItem.CoinWorth;
							items.RemoveAt(i);
							i--;
							continue;

						}
					}

					// These last two checks do not continue after removing the item. The equipped
					// rarity can match at most one of them, so an item is never removed twice.
					if (equippedItem.Rarity == Rarity.Magic && droppedItem.Rarity == Rarity.Normal  && droppedItem.Subtype == equippedItem.Subtype && equippedProf >= droppedProf)
					{
						bonusCoins += droppedItem.CoinWorth;
						items.RemoveAt(i);
						i--;

					}

					if (equippedItem.Rarity == Rarity.Rare && droppedItem.Rarity == Rarity.Magic  && droppedItem.Subtype == equippedItem.Subtype && equippedProf >= droppedProf)
					{

						bonusCoins += droppedItem.CoinWorth;
						items.RemoveAt(i);
						i--;
					}
				}
			}
			return items;
		}

		/// <summary>
		/// Example pick count: Picks 3 with multiplier 1.5 gives 4.5, so 4 picks plus a 50% chance
		/// of a fifth. Nested tables are called without the boost.
		/// </summary>
		public List<S_InventoryItem> GenerateDropFromTable(SO_DropTable dropTable, Rarity minimumRarity = Rarity.None, bool increasePickRate = false)
		{
			List<S_InventoryItem> items = new List<S_InventoryItem>();
			int pickRolls = dropTable.Picks;

			if (increasePickRate && _player != null)
			{
				float increasedNumerator = pickRolls * _player.Stats.CalculateMultiplier(StatType.IncreasedItemQuantity);
				pickRolls = Mathf.FloorToInt(increasedNumerator);
				pickRolls += Random.value < increasedNumerator - pickRolls ? 1 : 0;
			}

			int frequencyMax = 0;
			int dropTableLength = dropTable.Drops.Length;
			List<float> normalFrequencies = new List<float>(); //this is here for performance with the bias points
			int normalItemIndex = -1;

			for (int j = 0; j < dropTable.Drops.Length; j++)
			{
				if (dropTable.Drops[j] == null) 
				{
					normalItemIndex = -1; //you have ruined this drop table, don't let it receive any kind of boost anymore
					break;
				}
			}

			for (int	i = 0; i < dropTableLength; i++)
			{
				float biasPt = 0;
				if (_player != null)
					biasPt = (dropTable.Drops[i].BiasPoints(_player.Proficiencies)) * 10;
				int freq = dropTable.Drops[i].Frequency + (int)biasPt;
				// At ruin level 4 or above, empty entries count double, so more picks yield
				// nothing. Frequency 10 becomes 20.
				if (dropTable.Drops[i].Item == null && S_AccountManager.GetCurrentProfile().SelectedRuinLevel >= 4)
					freq *= 2;
				frequencyMax += freq;
				normalFrequencies.Add(freq);
				if (normalItemIndex != -1 && biasPt > 0)
				{
					normalFrequencies[normalItemIndex] += biasPt;
				}
			}

			// Each pick draws an integer in [0, frequencyMax) and walks the cumulative ranges.
			// With weights 5, 3 and 2, a draw of 6 lands in [5, 8), the second entry. The last
			// entry also catches any draw that falls past the end.
			for (int i = 0; i < pickRolls; i++)
			{
				int random = Random.Range(0, frequencyMax);

				float currentFrequency = 0;
				for (int j = 0; j < dropTableLength; j++)
				{
					float frequency = normalFrequencies[j];
					float lowerBound = currentFrequency;
					float upperBound = currentFrequency + frequency;
					if ((lowerBound <= random && upperBound > random) || j == dropTable.Drops.Length - 1)
					{
						UnityEngine.Object dropObject = dropTable.Drops[j].Item;
						// An empty entry means this pick produces nothing.
						if (dropObject == null)
							break;
						if (dropObject is SO_DropTable)
						{
							SO_DropTable dropT = (SO_DropTable)dropObject;
							// A nested table uses the higher of its own minimum rarity and the
							// caller's.
							List<S_InventoryItem> extraItems = GenerateDropFromTable(dropT, (Rarity)Mathf.Max((int)dropT.MinimumRarity, (int)minimumRarity));
							if (extraItems == null) break;
							for (int k = 0, count = extraItems.Count; k < count; k++)
							{
								if (extraItems[k] != null)
									items.Add(extraItems[k]);
							}
						}
						else
						{
							items.Add(GenerateRandomizedItem((SO_ItemBaseDefinition)dropObject, minimumRarity));
						}
						break;
					}
					currentFrequency += frequency;
				}
			}

			return items;
		}

		/// <summary>
		/// Predefined Unique and Set definitions are recorded as dropped on every call, and world
		/// data is saved. Each cache entry is added only once per name term; the sprite is cached
		/// even when the icon is null, the prefab only when one is set.
		/// </summary>
		public static S_InventoryItem GenerateItem(SO_ItemBaseDefinition baseDefinition)
		{
			if (baseDefinition.IsPredefined)
			{
				if (baseDefinition.Rarity == Rarity.Unique || baseDefinition.Rarity == Rarity.Set)
				{
					_instance._alreadyDroppedUniques.Add(baseDefinition.ItemNameTerm);
					if (S_WorldManager.WorldData != null)
						S_WorldManager.WorldData.UpdateItems();
				}
			}

			if (baseDefinition.ItemPrefab != null && !_instance.mappedPrefabs.ContainsKey(baseDefinition.ItemNameTerm))
				_instance.mappedPrefabs.Add(baseDefinition.ItemNameTerm, baseDefinition.ItemPrefab);

			if (!_instance.mappedSprites.ContainsKey(baseDefinition.ItemNameTerm))
				_instance.mappedSprites.Add(baseDefinition.ItemNameTerm, baseDefinition.ItemIcon);

			if (baseDefinition is SO_WeaponBaseDefinition && !_instance.mappedAnimationControllers.ContainsKey(baseDefinition.ItemNameTerm))
				_instance.mappedAnimationControllers.Add(baseDefinition.ItemNameTerm, ((SO_WeaponBaseDefinition)baseDefinition).AnimationController);
			
			if (baseDefinition.BelongingSet != null && !_instance.mappedSets.ContainsKey(baseDefinition.ItemNameTerm))
				_instance.mappedSets.Add(baseDefinition.ItemNameTerm, baseDefinition.BelongingSet);

			// Every call creates a new item from GetVariant().
			return new S_InventoryItem(baseDefinition.GetVariant(), _instance._player);
		}

		/// <summary>
		/// On a cache miss, searches all loaded definitions, caches the first name match and
		/// returns its prefab; returns null if nothing matches. The next three lookups follow the
		/// same pattern.
		/// </summary>
		public static GameObject GetItemPrefab(string itemNameTerm)
		{
			if (_instance.mappedPrefabs.ContainsKey(itemNameTerm))
			{
				return _instance.mappedPrefabs[itemNameTerm];
			}
			else
			{
				SO_ItemBaseDefinition[] items = Resources.FindObjectsOfTypeAll<SO_ItemBaseDefinition>();
				for (int i = 0; i < items.Length; i++)
				{
					if (items[i].ItemNameTerm == itemNameTerm)
					{
						_instance.mappedPrefabs.Add(itemNameTerm, items[i].ItemPrefab);
						return items[i].ItemPrefab;
					}
				}
			}
			return null;
		}
		public static Sprite GetItemSprite(string itemNameTerm)
		{
			if (_instance.mappedSprites.ContainsKey(itemNameTerm))
			{
				return _instance.mappedSprites[itemNameTerm];
			}
			else
			{
				SO_ItemBaseDefinition[] items = Resources.FindObjectsOfTypeAll<SO_ItemBaseDefinition>();
				for (int i = 0; i < items.Length; i++)
				{
					if (items[i].ItemNameTerm == itemNameTerm)
					{
						_instance.mappedSprites.Add(itemNameTerm, items[i].ItemIcon);
						return items[i].ItemIcon;
					}
				}
			}
			return null;
		}
		public static RuntimeAnimatorController GetItemAnimationController(string itemNameTerm)
		{
			if (_instance.mappedAnimationControllers.ContainsKey(itemNameTerm))
			{
				return _instance.mappedAnimationControllers[itemNameTerm];
			}
			else
			{
				// Only weapon definitions are searched, because only they carry animation
				// controllers.
				SO_WeaponBaseDefinition[] items = Resources.FindObjectsOfTypeAll<SO_WeaponBaseDefinition>();
				for (int i = 0; i < items.Length; i++)
				{
					if (items[i].ItemNameTerm == itemNameTerm)
					{
						_instance.mappedAnimationControllers.Add(itemNameTerm, items[i].AnimationController);
						return items[i].AnimationController;
					}
				}
			}
			return null;
		}

		public static SO_SetDefinition GetItemSet(string itemNameTerm)
		{
			if (_instance.mappedSets.ContainsKey(itemNameTerm))
			{
				return _instance.mappedSets[itemNameTerm];
			}
			else
			{
				SO_ItemBaseDefinition[] items = Resources.FindObjectsOfTypeAll<SO_ItemBaseDefinition>();
				for (int i = 0; i < items.Length; i++)
				{
					if (items[i].ItemNameTerm == itemNameTerm)
					{
						_instance.mappedSets.Add(itemNameTerm, items[i].BelongingSet);
						return items[i].BelongingSet;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Corruption overrides the rarity color.
		/// </summary>
		public static Color GetRarityColor(S_InventoryItem item)
		{
			if (item.IsCorrupted) return GetCorruptedColor();
			else return GetRarityColor(item.Rarity);
		}

		/// <summary>
		/// Colors are indexed by the rarity's enum value minus one. None, and any call before Init,
		/// give white.
		/// </summary>
		public static Color GetRarityColor(Rarity rarity)
		{
			if (_instance == null) return Color.white;
			if (rarity == Rarity.None) return Color.white;

			return _instance.itemRarityColors[(int)rarity - 1];
		}

		/// <summary>
		/// The corrupted color is the last entry of the color array.
		/// </summary>
		public static Color GetCorruptedColor()
		{
			return _instance.itemRarityColors[_instance.itemRarityColors.Length - 1];
		}

		public static string GetRandomRarePrefix()
		{
			return _instance.rarePrefixes.GetRandomItem();
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public static List<string> GetSeenUniques()
		{
			return _instance._alreadyDroppedUniques;
		}
		/// <summary>
		/// Returns the live dictionary, not a copy.
		/// </summary>
		public static Dictionary<InventorySlots, List<string>> GetSeenItems()
		{
			return _instance._alreadySeenItems;
		}

		/// <summary>
		/// Picks a name from the pool that matches the item's slot type. A weapon draws from every
		/// mapped term that covers its TypeDescriptor cast to WeaponType. Any unmatched type falls
		/// through to rarePrefixes.
		/// </summary>
		public static string GetRandomRareSuffix(S_InventoryItem item)
		{
			switch (item.Type)
			{
				case ItemType.Wearable:
				{
					switch (item.WearableType)
					{
						case WearableType.Helmet:
							return _instance.helmetNames.GetRandomItem();
						case WearableType.Armor:
							return _instance.armorNames.GetRandomItem();
						case WearableType.Gloves:
							return _instance.glovesNames.GetRandomItem();
						case WearableType.Boots:
							return _instance.bootsNames.GetRandomItem();
						case WearableType.Cape:
							return _instance.capeNames.GetRandomItem();
						case WearableType.Necklace:
							return _instance.necklaceNames.GetRandomItem();
						case WearableType.Ring:
							return _instance.ringNames.GetRandomItem();
					}
				}	break;

				case ItemType.Holdable: 
				{
					switch (item.HoldableType)
					{
						case HoldableType.OneHandedWeapon:
						case HoldableType.TwoHandedWeapon:
						{
							List<string> possibleNames = new List<string>();
							for (int i = 0; i < _instance.weaponNameMaps.Length; i++)
							{
								if (_instance.weaponNameMaps[i].WeaponTypes.Contains((WeaponType)(int)item.TypeDescriptor))
								{
									possibleNames.Add(_instance.weaponNameMaps[i].WeaponAffixTerm);
								}
							}
							return possibleNames.GetRandomItem();
						}
						case HoldableType.Shield:
							return _instance.shieldNames.GetRandomItem();
						case HoldableType.MagicOffhand:
							return _instance.magicOffhandNames.GetRandomItem();
					}
				}	break;
			}
			return _instance.rarePrefixes.GetRandomItem();
		}
	}
}
