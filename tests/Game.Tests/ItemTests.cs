/*
 * Plays items, loot and the merchant's shop through a booted game: spawning and equipping items,
 * reward popups, drop tables, rarity rolls, corruption, set bonuses and shop offers. NewRun gives
 * each test a fresh profile and run in scene 1 and returns the hero. Most tests then act through
 * console lines or simulated presses and clicks, and read the results from the world data, the
 * hero's inventory and stats, or private fields fetched with Field. OpenShop builds on NewRun and
 * opens the merchant's shop with 500 coins in hand. Random.InitState is called before the seeded
 * rolls so that the generated items and offers repeat from run to run.
 */
using System.Collections.Generic;
using System.Linq;
using CyroRia;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.NPC;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ItemTests
    {
        /// <summary>A fresh run in scene 1 on a new profile, after its start-up waits.</summary>
        internal static S_Player_Character NewRun(string profile)
        {
            // Tests share the booted engine, so each run begins from this same sequence on its own
            // profile.
            Booted.Start();
            S_AccountManager.SelectProfile(S_AccountManager.CreateNewProfile(profile));
            CyroRia.Console.S_Console.ClearIngameCommands(); // as the game does before loading a run
            // Deleting the run save keeps a run left by an earlier test from being loaded into
            // this one.
            S_WorldManager.DeleteRunSaveSilently();
            // Time scale is shared engine state, so it is set back to 1 in case an earlier test
            // left it at another value.
            Time.timeScale = 1;
            Booted.Scene(1, 5);
            // If the run starts paused, it is resumed so that waits advance game time.
            if (S_RunManager.IsPaused) S_RunManager.Resume();
            // The Ingame input context lets the Player actions pressed by the tests reach the
            // hero.
            CyroRia.PlayerInput.S_InputManager.SwitchContext(CyroRia.PlayerInput.InputContext.Ingame);
            return S_Player_Character.instance;
        }

        /// <summary>
        /// Walks from the object's runtime type up through its base types, because GetField on a
        /// derived type does not return private fields declared on a base class. The first match is
        /// cast to T, which throws if the type does not fit. If no type in the chain declares the
        /// field, MissingFieldException is thrown.
        /// </summary>
        internal static T Field<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new System.MissingFieldException(name);
        }

        /// <summary>A console line, then the console closed so that game input reaches the game again.</summary>
        internal static void Console(string line)
        {
            Host.Program.Run(line);
            Host.Program.Run("/press Console/Toggle");
        }

        /// <summary>A new run whose hero, with 500 coins, has met the merchant before and opens its shop: the shop's data.</summary>
        static S_ShopData OpenShop(string profile)
        {
            var hero = NewRun(profile);
            var merchant = Object.FindObjectOfType<S_MerchantNPC>();
            // Recording MerchantMet skips the first-talk dialogue, so the interact press opens the
            // shop straight away, unlike in the merchant test below.
            S_AccountManager.AddConsequence("MerchantMet");
            S_WorldManager.WorldData.AddCoin(500);
            hero.transform.position = merchant.transform.position;
            // The short wait lets the move take effect before the interact press.
            Host.Program.Wait(0.2f);
            // Seeding just before the interact makes the rolled offer repeat.
            Random.InitState(12);
            Host.Program.Run("/press Player/Interract");
            // Shop data is looked up by the merchant object's name.
            return S_WorldManager.WorldData.GetShopData(merchant.name);
        }

        /// <summary>
        /// Builds a drop table in memory. Each entry gets frequency 1, so all entries are equally
        /// likely; picks is the number of draws and minimum the lowest rarity allowed. An entry can
        /// be an item definition, another table, or null.
        /// </summary>
        static SO_DropTable Table(int picks, Rarity minimum, params ScriptableObject[] items)
        {
            var t = ScriptableObject.CreateInstance<SO_DropTable>();
            t.Picks = picks;
            t.MinimumRarity = minimum;
            t.Drops = items.Select(i => new S_DropTableDefinition { Frequency = 1, Item = i }).ToArray();
            return t;
        }

        /// <summary>
        /// Counts an item's affixes as its enchanted stats plus its enchanted base stats.
        /// </summary>
        static int Affixes(S_InventoryItem item) => item.EnchantedStats.Length + item.EnchantedBaseStats.Length;

        [Fact]
        public void SpawnedItemIsShownAgainstTheWornOneAndKeptWithItsRefund()
        {
            var hero = NewRun("items-spawn");
            var inv = hero.Inventory;
            // The new run starts with a sword in the main hand.
            var worn = inv.EquippedItems[InventorySlots.MainHand];
            Assert.Equal("Items/ItemName_Sword", worn.ItemTermName);
            int coins = S_WorldManager.WorldData.GetCoinAmount();

            Random.InitState(5);
            Console("spawnitem Sword Rare");
            Host.Program.Run("/press Player/ShowItemRewards");
            var popup = Object.FindObjectOfType<S_UI_ItemRewardsController>();
            Assert.True(popup.Visible);
            // The popup compares the spawned item with the item worn in the same slot.
            Assert.Same(worn, Field<S_InventoryItem>(popup, "_doubleItemOldShown"));
            var shown = Field<S_InventoryItem>(popup, "_doubleItemNewShown");
            Assert.Equal(Rarity.Rare, shown.Rarity);
            // A Rare item carries 2 to 6 affixes.
            Assert.InRange(Affixes(shown), 2, 6);
            var stat = shown.EnchantedStats[0];
            // The stat is taken with the old sword worn; equipping the new one must raise it by
            // the first affix's amount.
            float before = hero.Stats.GetStatAmount(stat.Type);

            Host.Program.Run("/press IngameRewards/Selection1");
            Host.Program.Wait(1);
            Assert.Same(shown, inv.EquippedItems[InventorySlots.MainHand]);
            Assert.Equal(before + stat.Amount, hero.Stats.GetStatAmount(stat.Type), 3);
            // The replaced sword is refunded at its coin worth.
            Assert.Equal(coins + worn.CoinWorth, S_WorldManager.WorldData.GetCoinAmount());
            Assert.False(popup.Visible);

            // A stray star is only taken, with Confirm; a later compare view takes no Confirm.
            Console("spawnitem StrayStar Normal");
            Host.Program.Run("/press Player/ShowItemRewards");
            Host.Program.Run("/press IngameRewards/Confirm");
            Host.Program.Wait(1);
            Assert.False(popup.Visible);
            Console("spawnitem Sword Rare");
            Host.Program.Run("/press Player/ShowItemRewards");
            Host.Program.Run("/press IngameRewards/Confirm");
            Host.Program.Wait(1);
            Assert.True(popup.Visible);
        }

        [Fact]
        public void MerchantOpensItsShopAfterTheFirstTalkAndSellsAnItem()
        {
            var hero = NewRun("items-shop");
            var merchant = Object.FindObjectOfType<S_MerchantNPC>();
            S_WorldManager.WorldData.AddCoin(500);
            hero.transform.position = merchant.transform.position;
            Host.Program.Wait(0.2f);
            Random.InitState(11);
            Host.Program.Run("/press Player/Interract");
            // Without MerchantMet, the first interact starts a dialogue; two Continue presses end
            // it, and after the wait the shop is open.
            Assert.True(S_UI_DialogueController.DialogueRunning);
            Host.Program.Run("/press IngameDialogs/Continue");
            Host.Program.Run("/press IngameDialogs/Continue");
            Host.Program.Wait(1);
            var shop = Object.FindObjectOfType<S_UI_Shop>();
            Assert.True(shop.Visible);

            var data = S_WorldManager.WorldData.GetShopData(merchant.name);
            // The click on the first item prefab buys this offer: its price is taken, and the item
            // is worn at once in its own slot.
            var offer = data.GetShopItems()[0];
            int coins = S_WorldManager.WorldData.GetCoinAmount();
            Host.Program.Run("/click ShopItemPrefab(Clone)");
            Assert.Equal(coins - offer.Price, S_WorldManager.WorldData.GetCoinAmount());
            Assert.Same(offer.Item, hero.Inventory.EquippedItems[offer.Item.GetSlot()]);
            // The purchase is marked in the shop data by the offer's index.
            Assert.True(data.ItemIsBought(0));

            // The elixir applies its attribute.
            int Attributes() => System.Enum.GetValues<BaseStatType>().Sum(hero.StatsController.TotalBaseStatValue);
            // Attributes sums the hero's total value over every base stat type, so a rise in any
            // single attribute shows up in the total.
            int attributes = Attributes();
            coins = S_WorldManager.WorldData.GetCoinAmount();
            Host.Program.Run("/click ConsumablePrefab(Clone)");
            // The consumable costs 15 and raises the attribute total by 2.
            Assert.Equal(coins - 15, S_WorldManager.WorldData.GetCoinAmount());
            Assert.Equal(attributes + 2, Attributes());
            Host.Program.Run("/press Shop/Close");
            Host.Program.Wait(1);
            Assert.False(shop.Visible);
            // Closing the shop also unpauses the run.
            Assert.False(S_RunManager.IsPaused);
        }

        [Fact]
        public void ShopSellsASkillAndASkillActionForTheirPrices()
        {
            var data = OpenShop("items-skills");
            var hero = S_Player_Character.instance;
            // Each shop skill is a pair of skill type (Key) and price (Value).
            var skill = data.GetShopSkills().First();
            int coins = S_WorldManager.WorldData.GetCoinAmount();
            Host.Program.Run("/click SkillPrefab(Clone)");
            Assert.Equal(coins - skill.Value, S_WorldManager.WorldData.GetCoinAmount());
            // The bought skill is given to the hero.
            Assert.True(hero.Skills.HasSkillOfType(skill.Key));

            // The first action offered is the reroll: it is counted for the level-up screen.
            coins = S_WorldManager.WorldData.GetCoinAmount();
            Host.Program.Run("/click SkillActionPrefab(Clone)");
            Assert.Equal(coins - 10, S_WorldManager.WorldData.GetCoinAmount());
            Assert.Equal(1, S_WorldManager.WorldData.PlayerSaveData.RerollsBought);
            Host.Program.Run("/press Shop/Close");
        }

        [Fact]
        public void GamepadConfirmLeavesABoughtEntryBought()
        {
            var data = OpenShop("items-pad");
            // The gamepad is added for this test only and removed in finally, so later tests do
            // not see an extra device.
            var pad = UnityEngine.InputSystem.InputSystem.AddDevice<UnityEngine.InputSystem.Gamepad>();
            try
            {
                Host.Program.Run("/press Shop/RightButton");   // the pad's first press makes it the device
                // The second press moves the selection from the first entry to the second, which
                // Confirm then buys.
                Host.Program.Run("/press Shop/RightButton");
                Host.Program.Run("/press Shop/Confirm");
                Assert.True(data.ItemIsBought(1));
                int coins = S_WorldManager.WorldData.GetCoinAmount();
                // Confirming an entry that is already bought takes no coins.
                Host.Program.Run("/press Shop/Confirm");
                Assert.Equal(coins, S_WorldManager.WorldData.GetCoinAmount());
            }
            finally
            {
                UnityEngine.InputSystem.InputSystem.RemoveDevice(pad);
                Host.Program.Run("/press Shop/Close");
            }
        }

        [Fact]
        public void DropLootMakesTheLivingEnemyDropItsXPAndCoinsToTheHero()
        {
            var hero = NewRun("items-loot");
            int coins = S_WorldManager.WorldData.GetCoinAmount();
            // Spawns an enemy five units ahead of the hero on z.
            var enemy = CombatTests.Spawn(at: hero.transform.position + new Vector3(0, 0, 5));
            Console("droploot");
            Host.Program.Wait(5);
            // droploot leaves the enemy alive while still paying out its rewards.
            Assert.True(enemy.Alive);
            Assert.Equal(5, ((CyroRia.Stats.S_StatsController_Player)hero.Stats).CurrentXP);
            // Each of the loot table's two picks reached the hero: an item kept in the reward queue, or coins (a stray star, a recycled item).
            int kept = S_WorldManager.WorldData.LastItemsRewardQueue?.Count ?? 0;
            // Each pick that was not kept in the queue added at least one coin, so the gain is at
            // least 2 minus the kept count. For example, with one item kept, the gain must be at
            // least 1.
            Assert.InRange(S_WorldManager.WorldData.GetCoinAmount() - coins, 2 - kept, int.MaxValue);
        }

        [Fact]
        public void RarityRollsReachEveryRarityTheItemAllowsWithTheirAffixCounts()
        {
            NewRun("items-rarity");
            var sword = Resources.Load<SO_ItemBaseDefinition>("Items/Sword");
            Random.InitState(3);
            // The sword's unique variant is locked until its prophecy card is claimed.
            Assert.DoesNotContain(Enumerable.Range(0, 300).Select(_ => S_ItemGenerator._instance.GenerateRandomizedItem(sword)), i => i.Rarity == Rarity.Unique);
            Console("propheciescomplete QuickAsTheWind");
            // 400 rolls are made after the prophecy card is claimed, which unlocks the unique
            // variant.
            var items = Enumerable.Range(0, 400).Select(_ => S_ItemGenerator._instance.GenerateRandomizedItem(sword)).ToList();

            // Affix counts by rarity: Normal has none, Magic 1 to 2, Rare 2 to 6.
            Assert.All(items.Where(i => i.Rarity == Rarity.Normal), i => Assert.Equal(0, Affixes(i)));
            Assert.All(items.Where(i => i.Rarity == Rarity.Magic), i => Assert.InRange(Affixes(i), 1, 2));
            Assert.All(items.Where(i => i.Rarity == Rarity.Rare), i => Assert.InRange(Affixes(i), 2, 6));
            Assert.Contains(items, i => i.Rarity == Rarity.Magic);
            Assert.Contains(items, i => i.Rarity == Rarity.Rare);
            // The sword has no set variant, and its one unique variant drops once per run, with its bonus affix.
            Assert.DoesNotContain(items, i => i.Rarity == Rarity.Set);
            var unique = Assert.Single(items, i => i.Rarity == Rarity.Unique);
            Assert.Equal("Items/ItemName_Cinderblade", unique.ItemTermName);
            // The unique's bonus affix brings it to 2 affixes.
            Assert.Equal(2, Affixes(unique));
            Assert.NotEqual("Items/ItemName_Cinderblade", S_ItemGenerator.GenerateRandomUnique().ItemTermName);   // only a unique not dropped yet
        }

        [Fact]
        public void DropTablesPickTheirEntriesAndHandOnTheStricterMinimum()
        {
            NewRun("items-drops");
            var gen = S_ItemGenerator._instance;
            var helmet = Resources.Load<SO_ItemBaseDefinition>("Items/Helmet");
            Random.InitState(4);

            // Three picks from a table with one entry give three helmets.
            Assert.Equal(3, gen.GenerateDropFromTable(Table(3, Rarity.None, helmet)).Count(i => i.ItemTermName == "Items/ItemName_Helmet"));
            // A null entry yields no item, so three picks give an empty result.
            Assert.Empty(gen.GenerateDropFromTable(Table(3, Rarity.None, new ScriptableObject[] { null })));
            // The outer table has no minimum and draws the nested table five times. The nested
            // table's Rare minimum is the stricter one and applies, so all five items are Rare or
            // better.
            var nested = gen.GenerateDropFromTable(Table(5, Rarity.None, Table(1, Rarity.Rare, helmet)));
            Assert.Equal(5, nested.Count);
            Assert.All(nested, i => Assert.True(i.Rarity >= Rarity.Rare));
        }

        [Fact]
        public void EquippingRefundsTheReplacedItemAndRingsFillRing1ThenRing2()
        {
            var hero = NewRun("items-equip");
            var inv = hero.Inventory;
            var world = S_WorldManager.WorldData;
            float hp = hero.Stats.GetStatAmount(StatType.HitPoints);
            var chest = S_ItemGenerator.GenerateItem(Resources.Load<SO_ItemBaseDefinition>("Items/Chestplate"));
            inv.EquipItem(chest);
            // The chestplate adds 10 hit points.
            Assert.Equal(hp + 10, hero.Stats.GetStatAmount(StatType.HitPoints), 3);
            int coins = world.GetCoinAmount();
            inv.EquipItem(S_ItemGenerator.GenerateItem(Resources.Load<SO_ItemBaseDefinition>("Items/Helmet")));
            // Replacing the worn helmet refunds 2 coins.
            Assert.Equal(coins + 2, world.GetCoinAmount());

            var rings = new List<S_InventoryItem>();
            // Three rings are spawned and shown one at a time. The first two are kept and fill
            // Ring1, then Ring2. The third is left open in the popup.
            for (int i = 0; i < 3; i++)
            {
                Console("spawnitem Ring Normal");
                Host.Program.Run("/press Player/ShowItemRewards");
                // The spawned ring is read from the head of the private reward queue before it is
                // taken.
                rings.Add(Field<List<IReward>>(Object.FindObjectOfType<S_UI_IngameUI>(), "_itemsRewardsQueue")[0] as S_InventoryItem);
                if (i < 2) Host.Program.Run("/press IngameRewards/Selection1");
                Host.Program.Wait(1);
            }
            Assert.Same(rings[0], inv.EquippedItems[InventorySlots.Ring1]);
            Assert.Same(rings[1], inv.EquippedItems[InventorySlots.Ring2]);
            // With both rings worn the popup offers the three: keeping the new one and the first old one swaps out the second.
            Assert.Equal(3, Field<int>(Object.FindObjectOfType<S_UI_ItemRewardsController>(), "itemsLength"));
            Host.Program.Run("/press IngameRewards/Selection1");
            Host.Program.Run("/press IngameRewards/Selection2");
            Host.Program.Wait(1);
            Assert.Same(rings[0], inv.EquippedItems[InventorySlots.Ring1]);
            Assert.Same(rings[2], inv.EquippedItems[InventorySlots.Ring2]);
        }

        [Fact]
        public void SwapChangesTheActiveWeaponSetAndItsStats()
        {
            var hero = NewRun("items-swap");
            var inv = hero.Inventory;
            var sword = inv.EquippedItems[InventorySlots.MainHand];
            var axe = S_ItemGenerator.GenerateItem(Resources.Load<SO_ItemBaseDefinition>("Items/Greataxe"));
            // Equipping the two-handed axe does not switch the active set, so the sword stays the
            // current weapon.
            inv.EquipItem(axe);
            Assert.Equal(WeaponSet.OneHanded, inv.CurrentWeaponSet);
            Assert.Same(sword, inv.CurrentlyEquipedWeapon);

            Host.Program.Run("/press Player/Swap");
            Assert.Equal(WeaponSet.TwoHanded, inv.CurrentWeaponSet);
            Assert.Same(axe, inv.CurrentlyEquipedWeapon);
            // After a one-second wait, a second swap returns to the one-handed set.
            Host.Program.Wait(1);
            Host.Program.Run("/press Player/Swap");
            Assert.Equal(WeaponSet.OneHanded, inv.CurrentWeaponSet);
        }

        [Fact]
        public void AutoRecycleTurnsDropsForCorruptedSlotsIntoCoinsAndKeepsNewRings()
        {
            var hero = NewRun("items-recycle");
            var inv = hero.Inventory;
            var helmet = Resources.Load<SO_ItemBaseDefinition>("Items/Helmet");
            var ring = Resources.Load<SO_ItemBaseDefinition>("Items/Ring");
            Random.InitState(8);

            // Once the worn helmet is corrupted, every helmet drop is recycled into coins.
            inv.EquippedItems[InventorySlots.Helmet].CorruptItem();
            var kept = S_ItemGenerator.GenerateDropAndAutoRecycle(Table(3, Rarity.None, helmet), out int coins);
            Assert.Empty(kept);
            // Three recycled helmets at 2 to 8 coins each give between 6 and 24 coins.
            Assert.InRange(coins, 3 * 2, 3 * 8);

            // With a ring worn, all four ring drops are kept and none is recycled.
            inv.EquipItem(S_ItemGenerator.GenerateItem(ring));
            kept = S_ItemGenerator.GenerateDropAndAutoRecycle(Table(4, Rarity.None, ring), out coins);
            Assert.Equal(4, kept.Count);
            Assert.Equal(0, coins);
        }

        [Fact]
        public void ShopPricesFollowTheConfigAndRefreshRerollsTheOffer()
        {
            var data = OpenShop("items-prices");
            var merchant = Object.FindObjectOfType<S_MerchantNPC>();
            // The shop config is read from the shop manager's private field.
            var config = Field<CyroRia.Shop.SO_ShopConfig>(CyroRia.Shop.S_ShopManager._instance, "config");
            var newItems = data.GetShopItems();
            // New items fill the item slots that the upgradable offers do not take.
            Assert.Equal(config.ItemsCount - config.UpgradableItemsCount, newItems.Count);
            // Price is 10 plus coin worth plus 5 per rarity step. For example, an item worth 4
            // coins at rarity value 2 costs 10 + 4 + 10 = 24.
            Assert.All(newItems, o => Assert.Equal(10 + o.Item.CoinWorth + 5 * (int)o.Item.Rarity, o.Price));
            // Every upgrade offer costs 20.
            Assert.All(data.GetUpgradeableItems(), o => Assert.Equal(20, o.Price));

            int coins = S_WorldManager.WorldData.GetCoinAmount();
            Host.Program.Run("/click refreshShopButton");
            var refreshed = S_WorldManager.WorldData.GetShopData(merchant.name);
            // The first refresh costs 25, and the count of refreshes bought goes to 1.
            Assert.Equal(coins - 25, S_WorldManager.WorldData.GetCoinAmount());
            Assert.Equal(1, refreshed.GetNumberOfRefreshesBought());
            // The refreshed offer shares no item with the earlier one.
            Assert.DoesNotContain(refreshed.GetShopItems(), o => newItems.Any(n => n.Item == o.Item));
            Host.Program.Run("/click refreshShopButton");
            // The second refresh costs 50, twice the first.
            Assert.Equal(coins - 25 - 50, S_WorldManager.WorldData.GetCoinAmount());

            Host.Program.Run("/press Shop/Close");
            // The offer is kept in the world save: the run loaded again finds the same one.
            var prices = S_WorldManager.WorldData.GetShopData(merchant.name).GetShopItems().Select(o => o.Price).ToList();
            S_WorldManager.SaveWorld();
            Booted.Scene(1, 5);
            Assert.Equal(prices, S_WorldManager.WorldData.GetShopData(merchant.name).GetShopItems().Select(o => o.Price));
        }

        [Fact]
        public void CorruptionOffersTwoVariantsOfTheBestWornItemAndCleanseLiftsItsDetriment()
        {
            var hero = NewRun("items-corrupt");
            var inv = hero.Inventory;
            inv.EquipItem(S_ItemGenerator.GenerateItem(Resources.Load<SO_ItemBaseDefinition>("Items/Chestplate")));
            // The darkness arena, opened by the last kill of the curse and closed by its boss's death, corrupts the items.
            Host.Program.Run("setcursekillsremaining 1");
            // Killing this spawned enemy is the last kill the curse needs.
            CombatTests.Spawn(at: hero.transform.position + new Vector3(0, 0, 5)).ForceKill();
            Host.Program.Wait(1);
            // Seeding before the boss dies makes the rolled variants repeat.
            Random.InitState(9);
            // The darkness boss is found as the single enemy with IsBoss set.
            Object.FindObjectsOfType<CyroRia.Characters.S_Character_EnemyBase>().Single(e => e.IsBoss).ForceKill();
            Host.Program.Wait(3);
            var popup = Object.FindObjectOfType<S_UI_ItemRewardsController>();
            Assert.True(popup.Visible);
            // offered[0] is the worn item itself. offered[1] and offered[2] are its corrupted
            // variants, each with one detriment and one positive stat, and their two detriments
            // differ.
            var offered = S_WorldManager.WorldData.OfferedCorruptedItems;
            // The chestplate outranks the other Normal items by its level.
            Assert.Equal("Items/ItemName_Chestplate", offered[0].ItemTermName);
            Assert.All(offered.Skip(1), v => { Assert.True(v.IsCorrupted); Assert.Single(v.CorruptedStats); Assert.Single(v.CorruptedPositiveStats); });
            Assert.NotEqual(offered[1].CorruptedStats[0].Type, offered[2].CorruptedStats[0].Type);

            // Selection2 takes the second variant, offered[2], which replaces the chestplate in
            // the armor slot.
            Host.Program.Run("/press IngameRewards/Selection2");
            Host.Program.Wait(1);
            var worn = inv.EquippedItems[InventorySlots.Armor];
            Assert.Same(offered[2], worn);
            // Taking a variant clears the offer from the world data.
            Assert.Null(S_WorldManager.WorldData.OfferedCorruptedItems);

            // A boss other than the darkness's and the champion: the rat king, woken in its lair; its death cleanses a corrupted worn item.
            var king = Object.FindObjectsByType<S_Character_Boss_RatKing>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single();
            // FindObjectsInactive.Include finds the king even while it is inactive. The hero is
            // then moved 15 units short of it on z.
            WorldTests.MoveTo(king.transform.position.x, king.transform.position.z - 15);
            king.ForceKill();
            worn = inv.EquippedItems[InventorySlots.Armor];
            Assert.False(worn.IsCorrupted);
            Assert.Empty(worn.CorruptedStats);
            // Cleansing removes the corrupted flag and the detriment but keeps the positive
            // corrupted stat.
            Assert.Single(worn.CorruptedPositiveStats);
        }

        [Fact]
        public void ShopEnchantsEachWornItemWithAStatItLacks()
        {
            OpenShop("items-enchants");
            var inv = S_Player_Character.instance.Inventory;
            Random.InitState(29); // a rare ring with armor, speed, life and critical chance: only an enchant of another stat fits it
            inv.EquipItem(S_ItemGenerator._instance.GenerateRandomizedItem(Resources.Load<SO_ItemBaseDefinition>("Items/Ring"), Rarity.Rare, Rarity.Rare));
            // The refresh rolls new upgrade offers against the items worn now, including the rare
            // ring.
            Host.Program.Run("/click refreshShopButton");
            var offers = S_WorldManager.WorldData.GetShopData(Object.FindObjectOfType<S_MerchantNPC>().name).GetUpgradeableItems();
            Assert.Equal(3, offers.Count); // three of the sword, the helmet, the boots and the ring
            // Each enchant targets a stat that the item in its slot does not already have.
            Assert.All(offers, o => Assert.DoesNotContain(inv.EquippedItems[o.Slot].EnchantedStats, s => s.Type == o.Enchant.Type));
        }

        [Fact]
        public void TheSetBonusHoldsWhileBothWardenPiecesAreWorn()
        {
            var hero = NewRun("items-set");
            var armor = new List<float>();
            foreach (var piece in new[] { "WardenHelm", "WardenBoots" })
            {
                // Each Warden piece is spawned as a unique and taken at once, and armor is
                // recorded after each one.
                Console("spawnuniqueitem " + piece);
                Host.Program.Run("/press Player/ShowItemRewards");
                Host.Program.Run("/press IngameRewards/Selection1");
                Host.Program.Wait(1);
                armor.Add(hero.Stats.GetStatAmount(StatType.Armor));
            }
            // Both worn pieces are counted as belonging to the Warden set.
            Assert.Equal(2, hero.Inventory.CountItemsFromSet("Items/SetName_Warden"));
            // The boots bring their 2 armor and, as the second piece, the set's 10.
            Assert.Equal(armor[0] + 2 + 10, armor[1], 3);
        }
    }
}
