// Scene 1's items and prophecies: stat tables, names and loot, the cleansing boss, the shop and merchant, prophecy cards and prophet, star perks and well, UI leaves they fill.
using System.Collections.Generic;
using System.Linq;
using CyroRia.Dialogue;
using CyroRia.Inventory;
using CyroRia.NPC;
using CyroRia.ProphecyCards;
using CyroRia.Shop;
using CyroRia.Stars;
using CyroRia.Stats;
using CyroRia.UI;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Loads an item asset from the Resources folder under "Items/". For example, "Sword"
        /// becomes the path "Items/Sword". Unity's Resources.Load returns null when no asset of
        /// type T exists at that path.
        /// </summary>
        static T Item<T>(string name) where T : SO_ItemBaseDefinition => Resources.Load<T>("Items/" + name);

        /// <summary>
        /// Builds one affix stat table of type T. Its name key is "AffixName_" plus the name, and
        /// it has a drop weight of 1. It is marked corrupted-only when corrupted is true. By
        /// default it applies to both holdable and wearable items. The wearable, holdable and
        /// weapon masks are cast from fixed integers.
        /// </summary>
        static SO_ItemStatsTable Affix<T>(string name, AffixType type, StatType stat, float min, float max, ItemType items = ItemType.Holdable | ItemType.Wearable,
            bool corrupted = false) where T : SO_ItemStatsTable
        {
            var a = ScriptableObject.CreateInstance<T>();
            a.AffixName = "AffixName_" + name;
            a.AffixType = type;
            a.ItemTypeMask = items;
            a.WearableTypeMask = (WearableType)127;
            a.HoldableTypeMask = (HoldableType)15;
            a.WeaponTypeMask = (WeaponType)1023;
            a.DropWeight = 1;
            a.StatType = stat;
            a.CorruptedItemsOnly = corrupted;
            // The affix has two tiers, and the second doubles both bounds from item level 5. For
            // example, Sturdy's 2..4 becomes 4..8. Frail's -2..-1 becomes -4..-2, because doubling
            // a negative range moves it further below zero.
            a.ValueRanges = new[] { new SO_ItemStatsTable.ValueRange { ItemLevelRequired = 0, MinValue = min, MaxValue = max },
                new SO_ItemStatsTable.ValueRange { ItemLevelRequired = 5, MinValue = min * 2, MaxValue = max * 2 } };
            return a;
        }

        /// <summary>
        /// Each (frequency, item) pair becomes one drop definition, kept in the order given. An
        /// empty params list gives an empty Drops array. MinimumRarity is always None here.
        /// </summary>
        static SO_DropTable DropTable(int picks, params (int frequency, ScriptableObject item)[] drops)
        {
            var t = ScriptableObject.CreateInstance<SO_DropTable>();
            t.Picks = picks;
            t.MinimumRarity = Rarity.None;
            t.Drops = System.Array.ConvertAll(drops, d => new S_DropTableDefinition { Frequency = d.frequency, Item = d.item });
            return t;
        }

        /// <summary>The plain loot table that scene 1's enemies and chests drop from.</summary>
        static SO_DropTable LootTable => _lootTable ??= DropTable(1, (3, Item<SO_ItemBaseDefinition>("Sword")), (2, Item<SO_ItemBaseDefinition>("Greataxe")),
            (2, Item<SO_ItemBaseDefinition>("Shield")), (2, Item<SO_ItemBaseDefinition>("Helmet")), (2, Item<SO_ItemBaseDefinition>("Chestplate")),
            (2, Item<SO_ItemBaseDefinition>("Ring")));
        /// <summary>
        /// Backing field for LootTable. The ??= fills it on first read, so every later reader gets
        /// the same table. That includes the merchant's offer and the well. The Sword has weight 3
        /// against 2 for each of the other five items.
        /// </summary>
        static SO_DropTable _lootTable;

        /// <summary>A prefab field of owner that the code instantiates for its T (a button too for the shop's cards, on a rect that
        /// its row's layout places, its canvas group on the card itself so that hiding a bought card locks its button).</summary>
        static void ButtonPrefab<T>(Component owner, string field, bool button = true) where T : Component
        {
            // A null owner is allowed and skipped. This covers the ?. lookups in ItemsContent,
            // which can hand in null when a UI prefab has no such component.
            if (owner == null) return;
            // The field's current GameObject is kept only if it already carries T. Otherwise a new
            // prefab replaces it, named after the field with leading underscores trimmed. For
            // example, "_ShopItemPrefab" gives "ShopItemPrefab". The button goes on before T is
            // added and wired, and the result is stored back into the field.
            var go = FieldOf(owner.GetType(), field).GetValue(owner) as GameObject;
            if (go == null || go.GetComponent<T>() == null)
            {
                go = StandInEngine.NewPrefab(field.TrimStart('_'));
                if (button) go.AddComponent<UnityEngine.UI.Button>();
                Wire(go.AddComponent<T>());
                Set(owner, field, go);
            }
            // Notification prefabs pass button = false and stop here, so they get no Button,
            // RectTransform or canvas group.
            if (!button) return;
            // A prefab that already had T still gets the missing Button and RectTransform. This
            // puts kept and newly made prefabs in the same shape.
            if (go.GetComponent<UnityEngine.UI.Button>() == null) go.AddComponent<UnityEngine.UI.Button>();
            if (!(go.transform is RectTransform)) go.AddComponent<RectTransform>();
            // Only a private instance field named _canvasGroup declared on T is looked up. An
            // existing CanvasGroup on the prefab is reused before a new one is added.
            if (typeof(T).GetField("_canvasGroup", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
                Set(go.GetComponent<T>(), "_canvasGroup", go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>());
        }

        /// <summary>The stat rows that each item card under these prefabs instantiates: a text line.</summary>
        static void ItemCardRows(params GameObject[] prefabs)
        {
            // One row prefab is made per call and shared by every card field that needs filling in
            // this pass.
            var row = StandInEngine.NewPrefab("StatRow");
            row.AddComponent<TMPro.TextMeshProUGUI>();
            foreach (var prefab in prefabs)
                if (prefab != null)
                    foreach (var card in prefab.GetComponentsInChildren<S_UI_ItemDescription>(true))
                    {
                        // GetComponentsInChildren(true) also reaches inactive cards. A card's
                        // selectedBorder object gets an Image only if it lacks one.
                        if (FieldOf(card.GetType(), "selectedBorder").GetValue(card) is GameObject border && border != null && border.GetComponent<UnityEngine.UI.Image>() == null)
                            border.AddComponent<UnityEngine.UI.Image>();
                        // Each of the three row fields keeps its object when that object already
                        // has a TextMeshProUGUI. A null field, or one holding an object without
                        // that text component, is pointed at the shared row.
                        foreach (var field in new[] { "BaseStatPrefab", "EnchantedBonusPrefab", "CorruptedEnchantedBonusPrefab" })
                            if (!(FieldOf(card.GetType(), field).GetValue(card) is GameObject g && g != null && g.GetComponent<TMPro.TextMeshProUGUI>() != null))
                                Set(card, field, row);
                    }
        }

        /// <summary>Array fields of UI leaves that the scene fills with n entries each: blank children holding the element type.</summary>
        static void Leaves(Component owner, int n, params string[] fields)
        {
            // Runs once per named field. A field whose array already has entries is skipped, so
            // calling this twice on the same owner adds nothing.
            foreach (var name in fields)
            {
                var f = FieldOf(owner.GetType(), name);
                if (f.GetValue(owner) is System.Array a && a.Length > 0) continue;
                // The element type comes from the field's array type. Each entry is made by Make
                // under the owner's transform and named after the field and its index. For
                // example, skillCards with n = 6 gives skillCards0 through skillCards5.
                var et = f.FieldType.GetElementType();
                var arr = System.Array.CreateInstance(et, n);
                // Entries are set into a typed array built with Array.CreateInstance so that
                // FieldInfo.SetValue accepts it for the field's declared array type.
                for (int i = 0; i < n; i++) arr.SetValue(Make(et, name + i, owner.transform, 1), i);
                f.SetValue(owner, arr);
            }
        }

        /// <summary>
        /// A one-node dialogue: node "0" with an anonymous speaker and the given text. It has an
        /// empty choice list, and its next-id, consequence, custom-data and event-name strings are
        /// all empty.
        /// </summary>
        static SO_DialogueDescriptor Dialogue(string text)
        {
            var d = ScriptableObject.CreateInstance<SO_DialogueDescriptor>();
            d.DialogueNodes.Add(new S_DialogueNode { Id = "0", Speaker = NPCCharacter.Anonymous, Text = text, Choices = new List<S_DialogueChoice>(),
                NextDialogueId = "", ConsequenceOnEnd = "", CustomData = "", FireEventByName = "" });
            return d;
        }

        /// <summary>
        /// The asset is named after the card id. The id is also appended to the four text fields
        /// with +=, so CardName for Exterminator ends in "Exterminator". setup runs last, so it can
        /// overwrite anything set before it.
        /// </summary>
        static T Card<T>(ProphecyCardType id, ProphecyRewardType reward, System.Action<T> setup = null) where T : SO_ProphecyCard
        {
            var c = ScriptableObject.CreateInstance<T>();
            c.name = id.ToString();
            c.CardID = id;
            c.ProphecyRewardType = reward;
            c.CardName += id;
            c.CardDescription += id;
            c.CardReward += id;
            c.CardPrerequisite += id;
            setup?.Invoke(c);
            return c;
        }

        /// <summary>The prophecy deck that both scenes' prophecies managers hold: the first card drawn when the prophet is met and what
        /// it unlocks, the cards that claiming the kill card unlocks (a damage card and a stat card), and the cards the world's pieces
        /// start (the toll dialogue's, the ruin popup's and transmog's).</summary>
        static SO_ProphecyCard[] Deck()
        {
            // Kept in a local so that its UnlocksCards can be set after the array exists. The card
            // needs 3 kills and grants 20 starting coins.
            var killCard = Card<SO_ProphecyCard_KillCount>(ProphecyCardType.Exterminator, ProphecyRewardType.StartingCoinIncrease, c => { c.KillCount = 3; c.StartingCoinsBonus = 20; });
            var cards = new SO_ProphecyCard[]
            {
                Card<SO_ProphecyCard_Prerequisite>(ProphecyCardType.BeginningOfTheEnd, ProphecyRewardType.MaxSkillSlots, c => c.PrerequisiteConsequence = "ProphetMet"),
                killCard,
                Card<SO_ProphecyCard_KillCount>(ProphecyCardType.HundredManSlayer, ProphecyRewardType.DarknessCurseLimitIncrease, c => { c.KillCount = 5; c.DarknessCurseLimitBonus = 10; }),
                Card<SO_ProphecyCard_KillCount>(ProphecyCardType.Juggernaut, ProphecyRewardType.PermanentStatBoost, c => { c.KillCount = 2; c.BonusPermanentStats = new[] { new S_Stat(StatType.HitPoints) { Amount = 10 } }; }),
                Card<SO_ProphecyCard_TimedEvent>(ProphecyCardType.QuickAsTheWind, ProphecyRewardType.ItemAddedToPool, c =>
                {
                    // This card's reward adds the Cinderblade to the item pool. The other fields
                    // ask for 2 kills within 10 seconds, twice.
                    c.TimedEventType = TimedProphecyEventType.KillEnemies; c.Amount = 2; c.TimeInSeconds = 10; c.Repetitions = 2;
                    c.ItemsToAddToPool = new SO_ItemBaseDefinition[] { Item<SO_ItemBaseDefinition>("Cinderblade") };
                }),
                Card<SO_ProphecyCard_SpecificEvent>(ProphecyCardType.CollectorOfHearts, ProphecyRewardType.None, c => { c.EventType = SpecificProphecyEventType.AcquireStrayStars; c.Amount = 3; }),
                Card<SO_ProphecyCard_DamageEvent>(ProphecyCardType.Carnage, ProphecyRewardType.None, c => { c.DamageSourceSpecifier = DamageSourceSpecifier.DamageDealt; c.DamageAmount = 1000; }),
                Card<SO_ProphecyCard_StatRequirement>(ProphecyCardType.StandYourGround, ProphecyRewardType.None, c => c.RequiredStats = new[] { new S_Stat(StatType.Armor) { Amount = 50 } }),
                Card<SO_ProphecyCard>(ProphecyCardType.ArrowForHire, default),
                Card<SO_ProphecyCard>(ProphecyCardType.ThreadsOfFate, default),
                Card<SO_ProphecyCard>(ProphecyCardType.Opulence, default),
            };
            // The unlock chains depend on array positions. The first card unlocks Exterminator,
            // HundredManSlayer, Juggernaut, QuickAsTheWind and CollectorOfHearts. The kill card
            // then unlocks Carnage and StandYourGround. Reordering the array changes these chains.
            // The last three cards are unlocked by neither chain here.
            cards[0].UnlocksCards = new[] { cards[1], cards[2], cards[3], cards[4], cards[5] };
            killCard.UnlocksCards = new[] { cards[6], cards[7] };
            return cards;
        }

        /// <summary>
        /// Fills scene 1's shared managers and UI prefabs, then places the merchant, prophet and
        /// well under root. Several pieces are linked by shared strings and objects. The merchant's
        /// greeting sets "MerchantMet", which the shop offer requires. "ProphetMet" is both what
        /// the prophet's greeting sets and the first card's prerequisite. LootTable is shared by
        /// the shop and the well.
        /// </summary>
        static partial void ItemsContent(Transform root)
        {
            // Only index 5 (OfStrength) is a base-stat table, and the cast below relies on that
            // position. Dark, Grim, Cursed and Frail are corrupted-only. Sharp is limited to
            // holdables and Thorned to wearables.
            var affixes = new[]
            {
                Affix<SO_ItemStatsTable>("Sturdy", AffixType.Prefix, StatType.Armor, 2, 4),
                Affix<SO_ItemStatsTable>("Sharp", AffixType.Prefix, StatType.BonusPhysicalDamage, 1, 3, ItemType.Holdable),
                Affix<SO_ItemStatsTable>("Swift", AffixType.Prefix, StatType.MovementSpeed, 2, 5),
                Affix<SO_ItemStatsTable>("OfLife", AffixType.Suffix, StatType.HitPoints, 5, 10),
                Affix<SO_ItemStatsTable>("OfCritique", AffixType.Suffix, StatType.CriticalStrikeChance, 1, 3),
                Affix<SO_ItemBaseStatsTable>("OfStrength", AffixType.Suffix, StatType.HitPoints, 1, 3),
                Affix<SO_ItemStatsTable>("Dark", AffixType.Prefix, StatType.CriticalStrikeDamage, 10, 20, corrupted: true),
                Affix<SO_ItemStatsTable>("Grim", AffixType.Suffix, StatType.AttackSpeed, 5, 10, corrupted: true),
                Affix<SO_ItemStatsTable>("Cursed", AffixType.Corrupted, StatType.IncreasedDamageTaken, 5, 10, corrupted: true),
                Affix<SO_ItemStatsTable>("Frail", AffixType.Corrupted, StatType.HitPointsRegeneration, -2, -1, corrupted: true),
                Affix<SO_ItemStatsTable>("OfEmbers", AffixType.Suffix, StatType.FireResistance, 5, 10),
                Affix<SO_ItemStatsTable>("OfFrost", AffixType.Suffix, StatType.FrostResistance, 5, 10),
                Affix<SO_ItemStatsTable>("Thorned", AffixType.Prefix, StatType.Thorns, 2, 4, ItemType.Wearable),
            };
            ((SO_ItemBaseStatsTable)affixes[5]).BaseStatType = BaseStatType.Strength;

            // The rarity distribution asset as the editor's Reset made it, then its frequencies set (1 in N per roll).
            var rarities = ScriptableObject.CreateInstance<SO_ItemRarityDistribution>();
            // Reset is private, so it is reached through reflection to fill Distributions as the
            // editor would.
            typeof(SO_ItemRarityDistribution).GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(rarities, null);
            // The loop indexes a six-entry frequency array, so Distributions must hold at most six
            // entries. Entry 0 gets 1 and entry 5 gets 40.
            for (int i = 0; i < rarities.Distributions.Length; i++)
                rarities.Distributions[i].Frequency = new[] { 1, 1, 3, 8, 20, 40 }[i];

            // The generator prefab receives the affix pool, the rarity distribution, the rarity
            // colours and the weapon name maps.
            var gen = ItemGeneratorPrefab;
            Set(gen, "affixes", affixes);
            Set(gen, "rarityDistribution", rarities);
            Set(gen, "itemRarityColors", RarityColors());
            // Groups weapon types under three name keys. A Sword, Dagger, Spear, Polearm or Scythe
            // uses "AffixName_Blade", for example.
            Set(gen, "weaponNameMaps", new[]
            {
                new S_ItemGenerator.WeaponNameMap { WeaponAffixTerm = "AffixName_Blade", WeaponTypes = new[] { WeaponType.Sword, WeaponType.Dagger, WeaponType.Spear, WeaponType.Polearm, WeaponType.Scythe } },
                new S_ItemGenerator.WeaponNameMap { WeaponAffixTerm = "AffixName_Cleaver", WeaponTypes = new[] { WeaponType.Axe, WeaponType.Mace } },
                new S_ItemGenerator.WeaponNameMap { WeaponAffixTerm = "AffixName_Focus", WeaponTypes = new[] { WeaponType.Bow, WeaponType.Wand, WeaponType.Staff } },
            });
            // Each name list gets two keys built from its own field name. For example, armorNames
            // holds "AffixName_armorNames1" and "AffixName_armorNames2".
            foreach (var names in new[] { "armorNames", "bootsNames", "capeNames", "glovesNames", "helmetNames", "magicOffhandNames", "necklaceNames", "ringNames", "shieldNames", "rarePrefixes" })
                Set(gen, names, new[] { "AffixName_" + names + "1", "AffixName_" + names + "2" });

            // Null hero prefabs are skipped. An archer starts with a Bow and every other hero with
            // a Sword. All of them start with the Helmet and Boots.
            foreach (var hero in HeroPrefabs)
                if (hero != null)
                {
                    Set(hero, "StartingHoldables", new[] { Item<SO_HoldableBaseDefinition>(hero.PlayerCharacter == PlayerCharacter.Archer ? "Bow" : "Sword") });
                    Set(hero, "StartingWearables", new[] { Item<SO_WearableBaseDefinition>("Helmet"), Item<SO_WearableBaseDefinition>("Boots") });
                }

            // The shop: prices, enchants and the merchant's offer.
            var shopConfig = ScriptableObject.CreateInstance<SO_ShopConfig>();
            // Each rarity's price is five times its underlying enum integer. Min equals Max, so
            // the price does not vary within a rarity.
            shopConfig.ItemPrices = System.Array.ConvertAll(new[] { Rarity.Normal, Rarity.Magic, Rarity.Rare, Rarity.Set, Rarity.Unique },
                r => new ItemRarityPrices { Rarity = r, Price = new IntRange { Min = 5 * (int)r, Max = 5 * (int)r } });
            // Skills cost a flat 40 plus 10 per level.
            shopConfig.SkillPrices = new SkillPrices { BasePrice = new IntRange { Min = 40, Max = 40 }, PricePerLevel = 10 };
            // Enchants: the plain stat tables, more than a rare item's three prefixes and three suffixes can all hold.
            shopConfig.AvailableEnchants = affixes.Where(a => !a.CorruptedItemsOnly && !(a is SO_ItemBaseStatsTable)).ToArray();
            // The same config object goes to the shop manager prefab here and to the shop UI
            // further down, so the two read identical prices and enchants.
            Set(ShopManagerPrefab, "config", shopConfig);

            // The offer requires "MerchantMet", the consequence set when the merchant's first
            // dialogue finishes.
            var offer = ScriptableObject.CreateInstance<SO_ShopOffer>();
            offer.ConsequenceRequired = "MerchantMet";
            offer.NewItemBasePrice = 10;
            offer.ItemUpgradePrice = new IntRange { Min = 20, Max = 20 };
            offer.ElixirPrice = new IntRange { Min = 15, Max = 15 };
            // Uses the cached table, so the shop draws from the same loot as the well.
            offer.ShopDropTable = LootTable;
            // A skill action config with a fixed price. Its name path comes from the enum name, so
            // Reroll gives "UI/SkillAction_Reroll".
            SO_SkillActionShopConfig Action(SkillAction a, int price)
            {
                var c = ScriptableObject.CreateInstance<SO_SkillActionShopConfig>();
                c.Action = a;
                c.NamePath = "UI/SkillAction_" + a;
                c.Price = new IntRange { Min = price, Max = price };
                return c;
            }
            // RefreshShop is kept apart from the four listed actions and is joined to them only
            // for the UI's definitions.
            offer.RefreshShop = Action(SkillAction.RefreshShop, 25);
            offer.AvailableSkillActions = new[] { Action(SkillAction.Reroll, 10), Action(SkillAction.Banish, 10), Action(SkillAction.HealPot, 20), Action(SkillAction.ExperiencePot, 30) };
            offer.AvailableConsumableItems = new[] { "ElixirOfStrength", "ElixirOfDexterity", "ElixirOfIntelligence" }.Select(Item<SO_ConsumableBaseDefinition>).ToArray();   // the shop's three places

            // The shop UI lookup yields null when the prefab field is empty, and the whole shop
            // block is then skipped.
            var shopUI = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "ShopPrefab").GetValue(IngameUIPrefab))?.GetComponent<S_UI_Shop>();
            if (shopUI != null)
            {
                Set(shopUI, "config", shopConfig);
                ButtonPrefab<S_UI_ShopItem>(shopUI, "_ShopItemPrefab");
                // The entry's item card and worn-item card under its cards holder, which the entry shows and hides.
                var entry = ((GameObject)Get(shopUI, "_ShopItemPrefab")).GetComponent<S_UI_ShopItem>();
                // Moves both item cards under the entry's cards holder. The casts expect all three
                // fields to be set on the entry prefab.
                foreach (var card in new[] { "_itemCard", "_currentItemCard" })
                    ((Component)Get(entry, card)).transform.SetParent((RectTransform)Get(entry, "_cardsHolder"), false);
                ButtonPrefab<S_UI_SkillAction>(shopUI, "_SkillActionPrefab");
                ButtonPrefab<S_UI_ShopConsumable>(shopUI, "_ConsumablePrefab");
                ButtonPrefab<S_UI_ListSkillCard>(shopUI, "_SkillPrefab");
                // The refresh button's object gets a skill-action component only when it has none.
                var refresh = (GameObject)FieldOf(typeof(S_UI_Shop), "_refreshShopButton").GetValue(shopUI);
                if (refresh.GetComponent<S_UI_SkillAction>() == null) Wire(refresh.AddComponent<S_UI_SkillAction>());
                // Five definitions: the four available actions, then refresh last. The same array
                // goes to the refresh button and the skill-action prefab.
                var actions = new List<SO_SkillActionShopConfig>(offer.AvailableSkillActions) { offer.RefreshShop }.ToArray();
                refresh.GetComponent<S_UI_SkillAction>().Definitions = actions;
                ((GameObject)FieldOf(typeof(S_UI_Shop), "_SkillActionPrefab").GetValue(shopUI)).GetComponent<S_UI_SkillAction>().Definitions = actions;
                // A single elixir definition with eight empty icon slots. It uses the offer's
                // elixir price of 15.
                var elixir = ScriptableObject.CreateInstance<SO_ShopConsumablesConfig>();
                elixir.consumableType = ConsumableType.StatElixir;
                elixir.Icons = new Sprite[8];
                elixir.NamePath = "Items/ItemName_ElixirOf";
                elixir.DescriptionPath = "Items/ItemDescription_ElixirOf";
                elixir.Price = offer.ElixirPrice;
                ((GameObject)FieldOf(typeof(S_UI_Shop), "_ConsumablePrefab").GetValue(shopUI)).GetComponent<S_UI_ShopConsumable>().Definitions = new[] { elixir };
                // Gives the refresh button the Button and RectTransform that ButtonPrefab gives
                // the row entries.
                if (refresh.GetComponent<UnityEngine.UI.Button>() == null) refresh.AddComponent<UnityEngine.UI.Button>();
                if (!(refresh.transform is RectTransform)) refresh.AddComponent<RectTransform>();
                // The shop's rows one under another, the refresh button below them, all under the window's fade holder, hidden until
                // the shop is shown; each row's layout places its entries side by side.
                var holder = ((Component)Get(shopUI, "_holder")).transform;
                // The row order sets the layout. Rows sit at 0, -150, -300 and -450, and the
                // refresh button below them at -600.
                var rows = new[] { "_itemsHolder", "_skillActionsHolder", "_consumablesHolder", "_skillsHolder" };
                for (int i = 0; i < rows.Length; i++)
                {
                    var row = (RectTransform)Get(shopUI, rows[i]);
                    row.SetParent(holder, false);
                    row.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
                    // Position is set after parenting, so this is a world position.
                    row.position = new Vector3(0, -150 * i, 0);
                }
                refresh.transform.SetParent(holder, false);
                refresh.transform.position = new Vector3(0, -150 * rows.Length, 0);
                // Deactivating the holder hides every row and the refresh button together.
                holder.gameObject.SetActive(false);
            }

            // Messages may be null; ButtonPrefab then returns at once. The prophecy and currency
            // notifications both use the prophecy display component.
            var messages = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "OnscreenMessagesCanvasPrefab").GetValue(IngameUIPrefab))?.GetComponent<S_UI_OnscreenMessagesCanvas>();
            ButtonPrefab<S_UI_ProphecyUnlockedDisplay>(messages, "_prophecyNotificationPrefab", false);
            ButtonPrefab<S_UI_ProphecyUnlockedDisplay>(messages, "_currencyNotificationPrefab", false);
            ButtonPrefab<S_UI_ItemCleansedDisplay>(messages, "_itemCleansedNotificationPrefab", false);

            var claimScreen = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "PropheciesCanvasPrefab").GetValue(IngameUIPrefab))?.GetComponent<S_UI_PropheciesController>();
            // Adds the animator only when the displayed card has none, so a second pass does not
            // stack animators.
            if (claimScreen != null && FieldOf(claimScreen.GetType(), "_selectedProphecyCardDisplay").GetValue(claimScreen) is S_UI_ProphecyCard shownCard && shownCard.GetComponent<Animator>() == null)
            {
                var anim = shownCard.gameObject.AddComponent<Animator>();
                anim.runtimeAnimatorController = new RuntimeAnimatorController { clipEvents = new (string, float, string, object)[] { ("Claimed", 1f, "ClaimAnimationFinished", null) } }; // the card's Claimed clip and its end event
                Set(shownCard, "_anim", anim);
            }
            // Runs only when the cards row is not yet a rect. Its children are then spaced 100
            // units apart at 0, 100, 200 and so on.
            if (claimScreen != null && FieldOf(claimScreen.GetType(), "_cardsRowPrefab").GetValue(claimScreen) is GameObject cardsRow && !(cardsRow.transform is RectTransform))
            {
                cardsRow.AddComponent<RectTransform>();
                for (int i = 0; i < cardsRow.transform.childCount; i++)   // the row's layout: its cards side by side
                    cardsRow.transform.GetChild(i).localPosition = new Vector3(100 * i, 0, 0);
            }
            // Each of the four arrays on the selected card display gets three blank entries,
            // unless it already has some.
            if (claimScreen != null) Leaves((Component)FieldOf(claimScreen.GetType(), "_selectedProphecyCardDisplay").GetValue(claimScreen), 3,
                "_itemIcon", "_skillIcons", "_skillDescriptionsHoveredDescription", "_permanentStatBonuses");

            // Collects every GameObject-typed private instance field of the in-game UI prefab,
            // plus the shop entry prefab. ItemCardRows skips any nulls among them.
            var uiPrefabs = new List<GameObject>();
            foreach (var f in typeof(S_UI_IngameUI).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (f.FieldType == typeof(GameObject)) uiPrefabs.Add((GameObject)f.GetValue(IngameUIPrefab));
            if (shopUI != null) uiPrefabs.Add((GameObject)FieldOf(typeof(S_UI_Shop), "_ShopItemPrefab").GetValue(shopUI));
            ItemCardRows(uiPrefabs.ToArray());
            // The character sheet's skill cards: one per skill slot.
            Leaves(((GameObject)FieldOf(typeof(S_UI_IngameUI), "CharacterDisplayControllerPrefab").GetValue(IngameUIPrefab)).GetComponent<S_UI_CharacterDisplayController>(), 6, "skillCards");
            // The coin displays' "Gained" clip, whose event starts the count-up.
            foreach (var prefab in uiPrefabs)
                foreach (var coins in prefab.GetComponentsInChildren<S_UI_CoinDisplay>(true))
                {
                    // Every coin display under these prefabs, active or not, gets its own
                    // animator. The animator's "Gained" event fires at 0.5.
                    var anim = coins.gameObject.AddComponent<Animator>();
                    anim.runtimeAnimatorController = new RuntimeAnimatorController { clipEvents = new (string, float, string, object)[] { ("Gained", 0.5f, "StartAdding", null) } };
                    Set(coins, "_anim", anim);
                }

            // The merchant: a trigger to walk into, a one-line first dialogue, and its offer.
            var merchant = Add<S_MerchantNPC>("Merchant", root);
            // The merchant, prophet and well stand around the origin: x = 6, x = -6 and z = 8.
            merchant.transform.position = new Vector3(6, 0, 0);
            // A trigger sphere of radius 3 is the zone the hero walks into. The prophet and well
            // get the same kind of zone.
            var zone = merchant.gameObject.AddComponent<SphereCollider>();
            zone.isTrigger = true;
            zone.radius = 3;
            Set(merchant, "_firstDialogue", Dialogue("Dialogue/Merchant_Greeting"));
            // Finishing the greeting sets "MerchantMet", which unlocks the offer.
            Set(merchant, "_firstDialogueFinishedConsequence", "MerchantMet");
            // Same string the prophet's greeting sets and the first prophecy card requires.
            Set(merchant, "_prophetMetConsequence", "ProphetMet");
            Set(merchant, "_shopOffers", new[] { offer });
            // Title is set after Entry builds the config, so it replaces whatever Entry gave.
            var merchantEntry = Entry(CyroRia.Compendium.ECompendiumConfigType.CharacterFriendly, "Merchant", 1, 2, 4);
            merchantEntry.Title = "Compendium/Merchant_Title";
            Set(merchant, "_compendiumConfig", merchantEntry);
            Wire(merchant);

            // A fresh deck is built on each call to Deck, and this one goes to the prophecies
            // manager prefab.
            Set(PropheciesManagerPrefab, "_prophecyCards", Deck());

            var prophet = Add<S_ProphetNPC>("Prophet", root);
            prophet.transform.position = new Vector3(-6, 0, 0);
            var prophetZone = prophet.gameObject.AddComponent<SphereCollider>();
            prophetZone.isTrigger = true;
            prophetZone.radius = 3;
            // Finishing the prophet's greeting sets "ProphetMet", the first card's prerequisite.
            Set(prophet, "_firstDialogue", Dialogue("Dialogue/Prophet_Greeting"));
            Set(prophet, "_firstDialogueFinishedConsequence", "ProphetMet");
            Wire(prophet);

            // Star perks: an anchor and two perks linked to it, shown by the well's screen.
            SO_Star_Perk Perk(int id, PerkType type, int max, StatType stat, float amount)
            {
                // Each perk's asset name and description path come from its id, as in "Perk2" and
                // "Stars/PerkDescription_2". Each perk has one flat stat.
                var p = ScriptableObject.CreateInstance<SO_Star_Perk>();
                p.name = "Perk" + id;
                p.PerkID = id;
                p.Type = type;
                p.MaxPoints = max;
                p.PerkDescription = "Stars/PerkDescription_" + id;
                p.FlatStats = new[] { new S_Stat(stat) { Amount = amount } };
                return p;
            }
            // An anchor giving 10 hit points, a minor giving 5 armor and a major giving 5 critical
            // chance. Each can take 1 point.
            var perks = new[] { Perk(1, PerkType.Anchor, 1, StatType.HitPoints, 10), Perk(2, PerkType.Minor, 1, StatType.Armor, 5), Perk(3, PerkType.Major, 1, StatType.CriticalStrikeChance, 5) };
            // The links form a chain 1–2–3 listed from both ends, so perk 2 links to both others.
            perks[0].LinkedPerks = new[] { perks[1] };
            perks[1].LinkedPerks = new[] { perks[0], perks[2] };
            perks[2].LinkedPerks = new[] { perks[1] };
            Set(StarsManagerPrefab, "_perks", perks);
            var starsUI = ((GameObject)FieldOf(typeof(S_UI_IngameUI), "StarsCanvasPrefab").GetValue(IngameUIPrefab))?.GetComponent<S_UI_WellOfStars>();
            if (starsUI != null)
            {
                // Each perk gets one display under the well screen's perks holder, in the same
                // order as the perks array.
                var holder = (RectTransform)FieldOf(typeof(S_UI_WellOfStars), "_perksHolder").GetValue(starsUI);
                var shown = new S_UI_StarPerk[perks.Length];
                for (int i = 0; i < perks.Length; i++)
                {
                    shown[i] = Add<S_UI_StarPerk>("StarPerk" + perks[i].PerkID, holder);
                    Set(shown[i], "_basePerk", perks[i]);
                    Wire(shown[i]);
                    shown[i].gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(shown[i].OnClicked); // scene wiring: the perk's button
                }
                var resetAll = (GameObject)FieldOf(typeof(S_UI_WellOfStars), "_resetAllButton").GetValue(starsUI);
                resetAll.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(starsUI.ResetAll); // scene wiring: the reset button
                // Joins consecutive displays with perks.Length - 1 links, here two: Link0 between
                // perks 1 and 2, and Link1 between 2 and 3. This matches the data chain. Each link
                // and neighbour is recorded on both ends.
                for (int i = 0; i < perks.Length - 1; i++)
                {
                    var link = Add<S_UI_StarPerk_Link>("Link" + i, holder);
                    Wire(link);
                    link.ConnectPerks(shown[i], shown[i + 1]);
                    shown[i].Links.Add(link);
                    shown[i + 1].Links.Add(link);
                    shown[i].LinkedStars.Add(shown[i + 1]);
                    shown[i + 1].LinkedStars.Add(shown[i]);
                }
            }

            var well = Add<S_WellOfStars>("WellOfStars", root);
            well.transform.position = new Vector3(0, 0, 8);
            var wellZone = well.gameObject.AddComponent<SphereCollider>();
            wellZone.isTrigger = true;
            wellZone.radius = 3;
            // The well's first interaction sets "WellMet", and activating it drops from the same
            // cached loot table the shop uses.
            Set(well, "_firstInterractionConsequence", "WellMet");
            Set(well, "_activationDropTable", LootTable);
            Wire(well);
        }
    }
}
