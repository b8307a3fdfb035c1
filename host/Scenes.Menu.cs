// Scene 0's menu screens as the scene file holds them: S_MM_Manager's screens (the settings screen aside), their
// prefabs and entries, and the UnityEvent wiring that the code leaves to the scene. Each screen object is its own
// fade holder, hidden until entered; the intro is shown as the scene opens.
using System;
using System.Collections.Generic;
using System.Linq;
using CyroRia;
using CyroRia.Characters;
using CyroRia.Compendium;
using CyroRia.Inventory;
using CyroRia.MainMenu;
using CyroRia.ProphecyCards;
using CyroRia.Skills;
using CyroRia.Stats;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static GameObject _profilePrefab, _propheciesPrefab, _itemsPrefab, _skillsPrefab, _cardsRowPrefab, _entryPrefab, _previewPrefab;
        static GameObject _worldEntryPrefab, _skillGroupPrefab, _weaponGroupPrefab, _skillPreviewPrefab, _weaponPreviewPrefab;

        static partial void MenuScreens(Transform root)
        {
            var manager = (S_MM_Manager)_shared[typeof(S_MM_Manager)];
            var intro = Screen<S_MM_IntroScreen>("IntroScreen", root, "_holder", true);
            var anyKey = Screen<S_MM_PressAnyKeyToStart>("PressAnyKeyScreen", root, "_holder");
            var controller = Screen<S_MM_ControllerSupport>("ControllerSupportScreen", root, "holder");
            var eula = Screen<S_MM_EULAScreen>("EULAScreen", root, "holder");
            var profiles = Screen<S_MM_ProfileSelection>("ProfileSelectionScreen", root, "_holder");
            var menu = Screen<S_MM_MainMenu>("MainMenuScreen", root, "_holder");
            var chars = Screen<S_MM_CharacterSelection>("CharacterSelectionScreen", root, "_holder");
            var prophecies = Add<S_MM_PropheciesScreen>("PropheciesScreen", root);       // these two set up their content
            var compendium = Add<S_MM_CompendiumScreen>("CompendiumScreen", root);       // before showing: active, holder inside
            Set(prophecies, "_holder", Fade("Holder", prophecies.transform));
            Set(compendium, "_holder", Fade("Holder", compendium.transform));
            var credits = Screen<S_MM_Credits>("CreditsScreen", root, "_holder");
            var starting = Screen<S_MM_GameStarting>("GameStartingScreen", root, "_holder");
            var history = Screen<S_MM_RunHistory>("RunHistoryScreen", root, "_holder");

            // Profile selection: the list, its entry prefab, the New Profile entry and the name entry's buttons.
            var list = New<Transform>("ProfilesList", profiles.transform);
            Set(profiles, "_profilesListHolder", list.gameObject);
            Set(profiles, "_profilesHolder", New<Transform>("Profiles", list));
            Set(profiles, "_profilesPrefab", _profilePrefab ??= Prefab<S_MM_ProfileButton>("ProfileButton"));
            var newProfile = Button<S_MM_Button>("NewProfileButton", profiles.transform);
            Set(profiles, "_newProfileButton", newProfile.transform);
            var entry = New<Transform>("CreateNewProfile", profiles.transform);
            Set(profiles, "_createNewProfileHolder", entry.gameObject);
            var nameInput = New<TMPro.TMP_InputField>("ProfileNameInput", entry);
            Set(profiles, "_profileNameInput", nameInput);
            var profileConfirm = New<Button>("ProfileConfirm", list);
            var nameConfirm = New<Button>("NameConfirm", entry);
            var nameCancel = New<Button>("NameCancel", entry);
            Set(profiles, "_confirmButton", profileConfirm.gameObject);
            Set(profiles, "confirmButton", nameConfirm.gameObject);
            Set(profiles, "cancelButton", nameCancel.gameObject);
            Set(profiles, "_virtualKeyboard", VirtualKeyboard(profiles.transform, nameInput));

            // Main menu: the buttons in a column inside the buttons holder, the prompts and the managers it creates.
            var buttons = Fade("Buttons", menu.transform);
            Set(menu, "_buttonsHolder", buttons);
            string[] names = { "_continueGame", "_abandonRun", "_newRun", "_prophecies", "_compendium", "_runHistory", "_settings", "_credits", "_quit", "_discord", "_website", "_changelog", "_roadmap" };
            for (int i = 0; i < names.Length; i++)
            {
                var b = Button<S_MM_Button>(names[i].TrimStart('_'), buttons.transform);
                b.transform.localPosition = new Vector3(0, -60 * i, 0);
                Set(b, "_initiallyHovered", names[i] == "_continueGame" || names[i] == "_newRun");
                Set(menu, names[i], b);
            }
            Set(menu, "_switchProfile", New<Button>("switchProfile", buttons.transform));
            var abandon = Fade("AbandonRunPrompt", menu.transform);
            Set(menu, "_abandonRunHolder", abandon);
            var abandonConfirm = New<Button>("AbandonConfirm", abandon.transform);
            var abandonCancel = New<Button>("AbandonCancel", abandon.transform);
            var invalid = Fade("InvalidRunPrompt", menu.transform);
            Set(menu, "_invalidRunPrompt", invalid);
            Set(menu, "_invalidRunConfirm", Button<S_MM_Button>("InvalidRunConfirm", invalid.transform));
            Set(menu, "_propheciesManagerPrefab", _propheciesPrefab ??= PropheciesManager());
            Set(menu, "_itemGeneratorPrefab", _itemsPrefab ??= Prefab<S_ItemGenerator>("ItemGenerator"));
            Set(_itemsPrefab.GetComponent<S_ItemGenerator>(), "itemRarityColors", RarityColors());   // the prophecy cards' reward items are shown in them
            Set(menu, "_skillsGeneratorPrefab", _skillsPrefab ??= SkillsGenerator());

            Set(chars, "characterNameLoc", New<TMPro.TextMeshProUGUI>("characterName", chars.transform).gameObject.AddComponent<I2.Loc.Localize>());
            Set(chars, "characterClassLoc", New<TMPro.TextMeshProUGUI>("characterClass", chars.transform).gameObject.AddComponent<I2.Loc.Localize>());
            var cards = New<CyroRia.UI.S_UI_PropheciesController>("PropheciesController", prophecies.transform);
            Set(cards, "_cardsRowPrefab", _cardsRowPrefab ??= CardsRow());
            Wire(cards);
            ((Component)Get(cards, "_cardsListHolder")).gameObject.AddComponent<VerticalLayoutGroup>();   // the list's layout places its rows one under another
            var display = (CyroRia.UI.S_UI_ProphecyCard)Get(cards, "_selectedProphecyCardDisplay");
            display.gameObject.AddComponent<Animator>();
            ItemCardRows(display.gameObject);
            ((Component)Get(display, "_itemDescription")).gameObject.AddComponent<RectTransform>();   // the reward item's card, which the card's hover places
            Set(display, "_skillDescriptionsHoveredDescription", Pool<CyroRia.UI.S_UI_DetailedSkillDescription>("SkillDescription", display.transform, 1));
            Set(prophecies, "_propheciesController", cards);
            var compendiumScreen = Compendium(New<Transform>("Compendium", compendium.transform).gameObject);
            CompendiumEntries(compendiumScreen, _skillsPrefab.GetComponent<S_SkillsGenerator>());
            Set(compendium, "_compendiumController", compendiumScreen);
            var startGame = New<Button>("StartGame", chars.transform);
            var back = New<Button>("Return", chars.transform);
            Set(chars, "_startGame", startGame);
            Set(chars, "_return", back);
            Characters(chars);

            var runs = Pool<S_MM_RunHistoryElement>("RunHistoryElement", history.transform, 3);
            foreach (var run in runs) Kids<CyroRia.UI.S_UI_RunHistorySkillCard>(run, "_skillCards", 6);
            Set(history, "_elementPool", runs);
            var pagination = New<CyroRia.UI.S_UI_Pagination>("Pagination", history.transform);
            Set(pagination, "_pageButtons", Pool<CyroRia.UI.S_UI_PaginationButton>("Page", pagination.transform, 3));
            Set(history, "_pagination", pagination);
            Wire(pagination);

            foreach (var s in new Component[] { intro, anyKey, controller, eula, profiles, menu, chars, prophecies, compendium, credits, starting, history })
                Wire(s);
            eula.GetComponentInChildren<ScrollRect>(true).verticalNormalizedPosition = 1; // the text opens at its top
            // What the screens fade in themselves starts hidden; the press-any-key prompt shows with its screen.
            foreach (var f in root.GetComponentsInChildren<S_UI_FadeInOut>(true))
                if (f.transform.parent != root) f.gameObject.SetActive(false);
            ((S_UI_FadeInOut)Get(anyKey, "_pressAnyKeyToStartText")).gameObject.SetActive(true);
            ((GameObject)Get(profiles, "invalidNameIndicatorGO")).SetActive(false);

            // Scene wiring of the screens' events and buttons:
            Fade(intro, "_logosHolder").AddOnHideListener(intro.LeaveState);            // logos faded out: the intro ends
            anyKey.OnAnyKeyPressed.AddListener(manager.AnyButtonClicked);                // a key pressed: on to the EULA
            anyKey.OnAnyKeyPressed.AddListener(Fade(anyKey, "_holder").FadeOut);          // and the prompt screen goes
            Fade(eula, "holder").AddOnHideListener(manager.EULAConfirmed);               // EULA accepted and faded out
            Fade(profiles, "_holder").AddOnHideListener(manager.GoToMainMenu);           // profile chosen: the main menu
            profileConfirm.onClick.AddListener(profiles.LeaveState);                      // Confirm button of the list
            nameConfirm.onClick.AddListener(profiles.ConfirmNewProfile);                  // Confirm button of name entry
            nameCancel.onClick.AddListener(profiles.CancelNewProfile);                    // Cancel button of name entry
            nameInput.gameObject.AddComponent<Button>().onClick.AddListener(profiles.FocusOnInput); // a click on the name field
            Fade(menu, "_holder").AddOnHideListener(manager.GoToDesiredState);           // a menu button chose the next screen
            abandonConfirm.onClick.AddListener(menu.AbandonConfirm);                      // abandon prompt's Confirm button
            abandonCancel.onClick.AddListener(menu.AbandonCancel);                        // abandon prompt's Cancel button
            startGame.onClick.AddListener(chars.LeaveState);                              // Start: the selection is left
            startGame.onClick.AddListener(chars.StartGame);
            startGame.onClick.AddListener(manager.StartLoadingGameScene);                 // and the game starts loading
            back.onClick.AddListener(chars.Back);                                         // Return: back to the main menu
            back.onClick.AddListener(manager.GoToMainMenu);
            starting.OnFinished.AddListener(manager.StartGame);                           // loading screen shown: load scene 1
            foreach (var s in new MonoBehaviour[] { credits, history, prophecies, compendium })
                Fade(s, "_holder").AddOnHideListener(manager.GoToMainMenu);              // a closed screen returns to the menu
        }

        /// <summary>A screen, inactive until its own fade holder shows it.</summary>
        static T Screen<T>(string name, Transform root, string holderField, bool shown = false) where T : MonoBehaviour
        {
            var screen = Add<T>(name, root, shown);
            Set(screen, holderField, screen.gameObject.AddComponent<S_UI_FadeInOut>());
            return screen;
        }

        /// <summary>An object holding T that other fields of the same type do not take (unlike Add).</summary>
        static T New<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static S_UI_FadeInOut Fade(string name, Transform parent) => New<S_UI_FadeInOut>(name, parent);
        static S_UI_FadeInOut Fade(object screen, string field) => (S_UI_FadeInOut)Get(screen, field);
        static object Get(object target, string field) => FieldOf(target.GetType(), field).GetValue(target);

        /// <summary>A menu button whose Button sits on the same object, so it is clicked by its name.</summary>
        static T Button<T>(string name, Transform parent) where T : S_MM_Button
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>().SetParent(parent, false);
            var visuals = new GameObject("Hovered");
            visuals.transform.SetParent(go.transform, false);
            var b = go.AddComponent<T>();
            Set(b, "_button", go.AddComponent<Button>());
            Set(b, "_hoveredVisuals", visuals);
            return b;
        }

        static GameObject Prefab<T>(string name) where T : Component
        {
            var go = StandInEngine.NewPrefab(name);
            var comp = go.AddComponent<T>();
            if (comp is S_MM_Button b) Set(b, "_button", go.AddComponent<Button>());
            Wire(comp);
            return go;
        }

        /// <summary>The prophecies manager with the run's deck, whose cards the prophecies screen lists.</summary>
        static GameObject PropheciesManager()
        {
            var prefab = Prefab<S_PropheciesManager>("PropheciesManager");
            Set(prefab.GetComponent<S_PropheciesManager>(), "_prophecyCards", Deck());
            return prefab;
        }

        /// <summary>The item rarities' colours, the last one the corrupted items'.</summary>
        static Color[] RarityColors() => new[] { Color.white, Color.blue, new Color(1, 1, 0), new Color(0, 1, 0), new Color(1, 0.5f, 0), Color.red };

        /// <summary>A row of three card thumbnails for the prophecies list, side by side as the row's layout places them.</summary>
        static GameObject CardsRow()
        {
            var row = StandInEngine.NewPrefab("CardsRow");
            row.AddComponent<RectTransform>();
            var cards = Pool<CyroRia.UI.S_UI_ProphecyCardThumbnail>("Card", row.transform, 3);
            for (int i = 0; i < cards.Length; i++)
                cards[i].transform.localPosition = new Vector3(100 * i, 0, 0);
            return row;
        }

        /// <summary>The skills generator with the run's skill pool and unique items' skills, whose configs the compendium and run history read.</summary>
        static GameObject SkillsGenerator()
        {
            var prefab = Prefab<S_SkillsGenerator>("SkillsGenerator");
            var (skills, items) = SkillPool(Buffs());
            Set(prefab.GetComponent<S_SkillsGenerator>(), "skillsPool", FirstSkills().Concat(skills).ToArray());
            Set(prefab.GetComponent<S_SkillsGenerator>(), "itemsSkillsPool", items);
            return prefab;
        }

        /// <summary>The compendium as both scenes hold it: the world, characters (friendly and enemy tabs), skills and weapons
        /// pages under its hidden holder, with the camera and preview root it finds by name.</summary>
        static CyroRia.UI.S_UI_CompendiumScreen Compendium(GameObject go)
        {
            new GameObject("CompendiumCamera", typeof(Camera)).transform.SetParent(go.transform, false);
            New<Transform>("CompendiumSetupRoot", go.transform);
            var holder = Fade("Holder", go.transform);
            holder.gameObject.SetActive(false);
            var element = _entryPrefab ??= UIPrefab<CyroRia.UI.S_UI_CompendiumElement>("CompendiumEntry");
            var world = New<S_UI_CompendiumCategory_World>("WorldPage", holder.transform);
            Set(world, "_categoryType", ECompendiumCategory.World);
            world.Configs = new[] { Entry(ECompendiumConfigType.World, "World_Sanctuary", 1), Entry(ECompendiumConfigType.World, "Aelyndor", 1) };
            Set(world, "_elementPrefab", _worldEntryPrefab ??= UIPrefab<CyroRia.UI.S_UI_CompendiumElement_World>("CompendiumWorldEntry"));
            var chars = New<CyroRia.UI.S_UI_CompendiumCategory_Characters>("CharactersPage", holder.transform);
            Set(chars, "_categoryType", ECompendiumCategory.Characters);
            Set(chars, "_subCategoryNavBar", Tabs("CharacterTabs", chars.transform));
            var merchant = Entry(ECompendiumConfigType.CharacterFriendly, "Merchant", 1, 2, 4);
            (merchant.Title, merchant.ElementPrefab) = ("Compendium/Merchant_Title", _previewPrefab ??= StandInEngine.NewPrefab("MerchantModel"));
            Set(chars, "_subCategories", new CyroRia.UI.S_UI_CompendiumCategory_SubCategory[]
                { Tab("Friendly", chars.transform, element, merchant), Tab("Enemies", chars.transform, element, Entry(ECompendiumConfigType.CharacterEnemy, "Enemy_Husk", 1, 5)) });
            // Skills and weapons are listed in their pages' order: groups by name, then entries (CompendiumEntries fills them).
            var skills = New<S_UI_CompendiumCategory_Skills>("SkillsPage", holder.transform);
            Set(skills, "_categoryType", ECompendiumCategory.Skills);
            Set(skills, "_elementPrefab", element);
            Set(skills, "_skillGroupPrefab", _skillGroupPrefab ??= Prefab<CyroRia.UI.S_UI_CompendiumElement_SkillGroup>("SkillGroup"));
            var weapons = New<S_UI_CompendiumCategory_Weapons>("WeaponsPage", holder.transform);
            Set(weapons, "_categoryType", ECompendiumCategory.Weapons);
            var weaponText = New<CyroRia.UI.S_UI_CompendiumCategory_Description_Weapons>("Description", weapons.transform);
            Set(weapons, "_descriptionPanel", weaponText);
            Set(weapons, "_elementPrefab", element);
            Set(weapons, "_weaponGroupPrefab", _weaponGroupPrefab ??= Prefab<CyroRia.UI.S_UI_CompendiumElement_WeaponGroup>("WeaponGroup"));
            var screen = go.AddComponent<CyroRia.UI.S_UI_CompendiumScreen>();
            Set(screen, "_panels", new[] { world.gameObject, chars.gameObject, skills.gameObject, weapons.gameObject });
            Set(screen, "_navBar", Tabs("PageTabs", holder.transform, 4));
            Set(screen, "_holder", holder);
            foreach (var page in new Component[] { world, chars, skills, weapons, weaponText, screen })
                Wire(page);
            return screen;
        }

        /// <summary>The compendium's skills and weapons pages, once the scene's content is whole: an entry for each skill of the
        /// skills generator's pools (the skills it can make to show) and for each weapon and off-hand among the item definitions.</summary>
        static void CompendiumEntries(CyroRia.UI.S_UI_CompendiumScreen screen, S_SkillsGenerator generator)
        {
            var pages = (GameObject[])Get(screen, "_panels");
            var skills = ((SO_SkillConfig[])Get(generator, "skillsPool")).Concat((SO_SkillConfig[])Get(generator, "itemsSkillsPool") ?? new SO_SkillConfig[0]);
            pages[2].GetComponent<S_UI_CompendiumCategory_Skills>().Configs = skills.GroupBy(c => c.SkillType).Select(g => (SO_CompendiumConfig)SkillEntry(g.Key, g.First().SkillGroup)).ToArray();
            var weapons = new List<SO_CompendiumConfig>();
            foreach (var item in Resources.LoadAll<SO_HoldableBaseDefinition>("Items"))
            {
                string name = item.ItemNameTerm.Replace("Items/ItemName_", "");
                if (item is SO_WeaponBaseDefinition weapon)
                {
                    var proficiency = ((WeaponProficiency[])Enum.GetValues(typeof(WeaponProficiency))).FirstOrDefault(weapon.FitsIntoProficiency);
                    if (proficiency != WeaponProficiency.None) weapons.Add(WeaponEntry(name, Enum.Parse<CompendiumWeaponType>(proficiency.ToString())));
                }
                else weapons.Add(WeaponEntry(name, item.HoldableType == HoldableType.Shield ? CompendiumWeaponType.Shield : CompendiumWeaponType.MagicOffhand));
            }
            pages[3].GetComponent<S_UI_CompendiumCategory_Weapons>().Configs = weapons.ToArray();
        }

        static SO_CompendiumConfig Entry(ECompendiumConfigType type, string name, params int[] tiers) => Entry<SO_CompendiumConfig>(type, name, tiers);

        static T Entry<T>(ECompendiumConfigType type, string name, params int[] tiers) where T : SO_CompendiumConfig
        {
            var entry = ScriptableObject.CreateInstance<T>();
            (entry.Type, entry.Name) = (type, name);
            entry.Description = Array.ConvertAll(tiers, t => new DescriptionTier { Threshold = t, Description = "Compendium/" + name + "_Tier" + t });
            return entry;
        }

        /// <summary>A skill's entry, named as taking the skill counts it, with its group's tiers (counted per group).</summary>
        static SO_CompendiumConfig_Skill SkillEntry(SkillType skill, SkillGroup group)
        {
            var entry = Entry<SO_CompendiumConfig_Skill>(ECompendiumConfigType.Skill, "SkillName_" + skill, 1);
            (entry.SkillType, entry.SkillGroup) = (skill, group);
            entry.ElementPrefab = _skillPreviewPrefab ??= Prefab<CyroRia.UI.S_UI_DetailedSkillDescription>("SkillPreview");
            entry.SkillGroupConfig = ScriptableObject.CreateInstance<SO_CompendiumConfig_SkillGroup>();
            entry.SkillGroupConfig.SkillGroup = group;
            entry.SkillGroupConfig.Description = Array.ConvertAll(new[] { 1, 3 }, t => new DescriptionTier { Threshold = t, Description = "Compendium/SkillGroup_" + group + "_Tier" + t });
            return entry;
        }

        /// <summary>A weapon's entry, named by the item's term as finding the item counts it.</summary>
        static SO_CompendiumConfig_Weapon WeaponEntry(string item, CompendiumWeaponType type)
        {
            var entry = Entry<SO_CompendiumConfig_Weapon>(ECompendiumConfigType.Weapon, "Items/ItemName_" + item, 1, 5);
            entry.WeaponType = type;
            entry.ElementPrefab = _weaponPreviewPrefab ??= StandInEngine.NewPrefab("WeaponModel");
            return entry;
        }

        /// <summary>A UI prefab: its object is a RectTransform, as the compendium's navigation reads entries' positions.</summary>
        static GameObject UIPrefab<T>(string name) where T : Component
        {
            var go = Prefab<T>(name);
            go.AddComponent<RectTransform>();
            return go;
        }

        static CyroRia.UI.S_UI_CompendiumNavBar Tabs(string name, Transform parent, int count = 2)
        {
            var bar = New<CyroRia.UI.S_UI_CompendiumNavBar>(name, parent);
            bar._navigationButtons = Pool<CyroRia.UI.S_UI_CompendiumNavButton>(name, bar.transform, count);
            Wire(bar);
            return bar;
        }

        static CyroRia.UI.S_UI_CompendiumCategory_SubCategory Tab(string name, Transform parent, GameObject element, SO_CompendiumConfig entry)
        {
            var tab = New<CyroRia.UI.S_UI_CompendiumCategory_SubCategory_Characters>(name, parent);
            tab.Configs = new[] { entry };
            Set(tab, "_elementPrefab", element);
            Wire(tab);
            return tab;
        }

        static T[] Pool<T>(string name, Transform parent, int count) where T : Component
        {
            var items = new T[count];
            for (int i = 0; i < count; i++)
            {
                items[i] = New<T>(name + i, parent);
                Wire(items[i]);
            }
            return items;
        }

        /// <summary>The on-screen keyboard: a few keys in a row (letters, confirm, backspace) under its holder.</summary>
        static S_VirtualKeyboard VirtualKeyboard(Transform parent, TMPro.TMP_InputField field)
        {
            var keyboard = New<S_VirtualKeyboard>("VirtualKeyboard", parent);
            Set(keyboard, "inputField", field);
            var holder = Fade("KeyboardHolder", keyboard.transform);
            Set(keyboard, "keyboardHolder", holder);
            var keys = new System.Collections.Generic.List<S_UI_VirtualKeyboardButton>();
            string[] values = { "a", "b", "c", "1", "OK", "<" };
            for (int i = 0; i < values.Length; i++)
            {
                var key = New<S_UI_VirtualKeyboardButton>("Key_" + values[i], holder.transform);
                key.transform.localPosition = new Vector3(50 * i, 0, 0);
                Set(key, "buttonValue", values[i]);
                Set(key, "keyType", values[i] == "OK" ? 1 : values[i] == "<" ? 2 : 0);
                Set(key, "virtualKeyboard", keyboard);
                Wire(key);
                keys.Add(key);
            }
            Set(keyboard, "_availableButtons", keys);
            return keyboard;
        }

        /// <summary>One button, model and stats per playable character, in PlayerCharacter order after Random.</summary>
        static void Characters(S_MM_CharacterSelection chars)
        {
            var heroes = (PlayerCharacter[])Enum.GetValues(typeof(PlayerCharacter));
            int n = heroes.Length - 1;
            var buttons = new S_MM_Button[n];
            var models = new S_MM_Character[n];
            var stats = new SO_CharacterStats[n];
            var holder = New<Transform>("Characters", chars.transform);
            Set(chars, "_charactersHolder", holder);
            for (int i = 0; i < n; i++)
            {
                string hero = heroes[i + 1].ToString();
                buttons[i] = CharacterButton(hero, chars.transform, i);
                int index = i;
                buttons[i].Button.onClick.AddListener(() => chars.SelectCharacter(index)); // each button selects its character
                models[i] = CharacterModel(hero, holder);
                stats[i] = ScriptableObject.CreateInstance<SO_CharacterStats>();
                stats[i].BaseStats = Array.ConvertAll((BaseStatType[])Enum.GetValues(typeof(BaseStatType)), t => new S_BaseStat(t));
                stats[i].BaseStatsPerLevel = Array.ConvertAll(stats[i].BaseStats, b => new S_BaseStat(b.Type));
                Proficiencies(stats[i]);
            }
            Set(chars, "_characterButtons", buttons);
            Set(chars, "_characters", models);
            Set(chars, "_characterStats", stats);
            Set(chars, "_proficiencyIcons", ProficiencyIcons(chars));
            var skill = Button<S_MM_Button>("StartingSkill", chars.transform);            // in the details row after the icons
            skill.transform.localPosition = new Vector3(240, -200, 0);
            Set(chars, "_startingSkillButton", skill);
            var random = CharacterButton("RandomCharacter", chars.transform, n);
            random.Button.onClick.AddListener(chars.SelectRandomCharacter);               // the random button rolls a character
            Set(chars, "_randomCharacterButton", random);
            Set(chars, "_randomCharacter", CharacterModel("Random", holder));
        }

        /// <summary>A hero's proficiencies as its stats asset holds them: the one-handed sword mastered, heavy armour worn.</summary>
        static void Proficiencies(SO_CharacterStats stats)
        {
            stats.WeaponProficiencies = new[] { new S_ProficiencyWeapon { WeaponType = WeaponProficiency.Sword1H, Proficiency = ProficiencyType.HighlyProficient } };
            stats.ArmorProficiencies = new[] { new S_ProficiencyArmor { ArmorType = ArmorType.Heavy, Proficiency = ProficiencyType.Proficient } };
        }

        /// <summary>A screen's proficiency icons (sword, axe, shield, heavy armour), shown for the hero's proficiencies,
        /// and the tooltip they share with its mastery texts.</summary>
        static S_MM_ProficiencyIcon[] ProficiencyIcons(Component screen)
        {
            var tooltip = New<RectTransform>("ProficiencyTooltip", screen.transform);
            Set(screen, "_proficiencyHolder", tooltip.gameObject);
            var (name, description) = (New<TMPro.TextMeshProUGUI>("MasteryName", tooltip), New<TMPro.TextMeshProUGUI>("MasteryDescription", tooltip));
            var icons = new S_MM_ProficiencyIcon[4];
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = Button<S_MM_ProficiencyIcon>("ProficiencyIcon" + i, screen.transform);
                icons[i].transform.localPosition = new Vector3(60 * i, -200, 0);
                Set(icons[i], "_hoveredHolder", tooltip);
                Set(icons[i], "_masteryNameText", name);
                Set(icons[i], "_masteryDescriptionText", description);
                Wire(icons[i]);
            }
            (icons[0].WeaponType, icons[1].WeaponType, icons[2].HoldableType, icons[3].ArmorType) = (WeaponProficiency.Sword1H, WeaponProficiency.Axe2H, HoldableType.Shield, ArmorType.Heavy);
            return icons;
        }

        /// <summary>A character button: hovered visuals, label and the selected marker as children 0, 1 and 2.</summary>
        static S_MM_Button CharacterButton(string name, Transform parent, int column)
        {
            var b = Button<S_MM_Button>(name, parent);
            New<Transform>("Label", b.transform);
            New<Transform>("Selected", b.transform);
            b.transform.localPosition = new Vector3(100 * column, 0, 0);
            return b;
        }

        /// <summary>A character's model: its player component (disabled in the menu) holds the compendium entry and starting skill.</summary>
        static S_MM_Character CharacterModel(string hero, Transform parent)
        {
            var go = new GameObject("Model_" + hero);
            go.transform.SetParent(parent, false);
            var player = go.AddComponent<S_Player_Character>();
            player.enabled = false;
            var config = ScriptableObject.CreateInstance<SO_CompendiumConfig_Character>();
            config.Name = hero;
            config.Description = new[]
            {
                new DescriptionTier { Description = "Characters/Backstory_" + hero + "_1" },
                new DescriptionTier { Threshold = 1, Description = "Characters/Backstory_" + hero + "_2" },
                new DescriptionTier { Threshold = 2, Description = "Characters/Backstory_" + hero + "_3" }
            };
            Set(player, "compendiumConfig", config);
            var skill = ScriptableObject.CreateInstance<SO_SkillConfig_Cinderstrike>();
            skill.SkillType = SkillType.Cinderstrike;
            Set(player, "StartingSkills", new SO_SkillConfig[] { skill });
            Set(player, "visuals", go.AddComponent<S_CharacterVisuals>());
            Set(player, "animationController", New<S_AnimationController_Player>("Animation", go.transform));
            Wire(player);
            var model = go.AddComponent<S_MM_Character>();
            return model;
        }
    }
}
