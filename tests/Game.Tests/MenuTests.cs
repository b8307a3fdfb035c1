/*
 * Drives the menu scene end to end through xunit facts. Each fact starts by resetting persistent
 * state (prefs, profiles, run save, static flags) and reloading scene 0 through Menu. It then
 * hands scripted input lines to Host.Program.Run through Do and checks which screens and buttons
 * are active. Private fields of the menu manager and its screens are read by reflection, so the
 * checks depend on those field names. The compendium facts instead start inside a run made by
 * ItemTests.NewRun and reach the menu through the pause menu.
 */
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using CyroRia;
using CyroRia.MainMenu;
using CyroRia.PlayerInput;
using CyroRia.UI;
using CyroRia.World;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Instance and static, public and private together, so one flag set serves both the
        /// screens' instance fields and the static fields written in Menu.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Looked up on every access, so after a scene reload it finds the new manager rather than
        /// the destroyed one.
        /// </summary>
        static S_MM_Manager Manager => Object.FindObjectOfType<S_MM_Manager>();
        /// <summary>
        /// GetField returns null for an unknown name, so a misspelled field ends in a
        /// NullReferenceException here rather than a failed assertion; the cast throws if the field
        /// holds another type.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
        static T Screen<T>(string field) => Field<T>(Manager, field);
        /// <summary>
        /// activeInHierarchy counts a screen as shown only when it and all of its parents are
        /// active.
        /// </summary>
        static bool Shown(string field) => Screen<Component>(field).gameObject.activeInHierarchy;
        /// <summary>
        /// activeSelf checks only whether the button itself was switched on, whatever its parents'
        /// state.
        /// </summary>
        static bool On(string button) => Field<S_MM_Button>(Screen<S_MM_MainMenu>("_mainMenuScreen"), button).gameObject.activeSelf;
        /// <summary>
        /// Lines run one at a time in the given order, and each acts on the state the previous ones
        /// left.
        /// </summary>
        static void Do(params string[] lines) { foreach (var l in lines) Host.Program.Run(l); }

        /// <summary>Scene 0 loaded the way the state asks: a first start of the session (intro) or a later load.</summary>
        static void Menu(bool firstStart, bool eulaAccepted, string profile, bool runSave = false)
        {
            Booted.Start();
            // Restores normal time in case an earlier fact changed it.
            Time.timeScale = 1;
            // The flag is static and survives the reload, so it is cleared here to give the usual
            // opening screen; the return-from-run fact sets it after calling Menu.
            S_MM_Manager.ReturnToCharacterScreen = false;
            // Written with the opposite of firstStart: a first start stores false, so the intro
            // counts as not yet shown.
            typeof(S_MM_Manager).GetField("_alreadyShownIntroScreen", Any).SetValue(null, !firstStart);
            // With eulaAccepted false the key is deleted outright rather than set to 0.
            if (eulaAccepted) PlayerPrefs.SetInt("EulaAccepted", 1); else PlayerPrefs.DeleteKey("EulaAccepted");
            // Cleared so the EULA scroll state starts over; the new-user fact relies on Confirm
            // being refused before scrolling.
            PlayerPrefs.DeleteKey("ScrolledThrough");
            // Every stored profile is deleted before the requested one is made, so a fact begins
            // with zero or one profile; the profile-name fact relies on this with Assert.Single.
            foreach (var p in S_AccountManager.GetAllProfiles()) S_AccountManager.DeleteProfile(p);
            // The static selection is cleared as well, since it would otherwise still point at a
            // deleted profile.
            typeof(S_AccountManager).GetField("_selectedAccountData", Any).SetValue(null, null);
            if (profile != null) S_AccountManager.CreateNewProfile(profile);
            // The run save is removed on every call; only runSave true writes a new one, which the
            // second fact later checks with HasSave before and after abandoning.
            S_WorldManager.DeleteRunSaveSilently();
            if (runSave)
                using (var f = File.Create(Application.persistentDataPath + "/smplrpg_world.gd"))
                    new BinaryFormatter().Serialize(f, new S_WorldData("9.9.9"));
            // Scene 0 is the menu; the new-user fact ends by asserting that build index 1 is
            // active.
            Booted.Scene(0, firstStart ? 5 : 2);
            // Has to follow the load, because only then have the previous scene's screens been
            // destroyed.
            DropHandlersOfDestroyedScreens();
        }

        /// <summary>The game loads scene 0 again only from the run, with every menu screen left; tests reload it from any
        /// screen, so the destroyed screens' input handlers are dropped as if they had been left.</summary>
        static void DropHandlersOfDestroyedScreens()
        {
            // The input asset is read from the input manager's private field; only the two maps
            // named below are pruned.
            var actions = Field<PlayerInput.S_PlayerInputActions>(S_InputManager._instance, "inputActions");
            foreach (var map in new[] { "MainMenu", "VirtualKeyboard" })
            foreach (var action in actions.asset.FindActionMap(map).actions)
                foreach (var name in new[] { "started", "performed", "canceled" })
                {
                    // Reads the InputAction field with the same name as each callback and treats
                    // its value as a multicast delegate.
                    var field = typeof(InputAction).GetField(name, Any);
                    var handlers = (System.Delegate)field.GetValue(action);
                    // An action with no subscribers for this callback is skipped.
                    if (handlers == null) continue;
                    foreach (var h in handlers.GetInvocationList())
                        if (h.Target is Object o && o == null) handlers = System.Delegate.Remove(handlers, h);
                    // Delegate.Remove returns a new delegate, or null once the last handler is
                    // gone, so the result is written back.
                    field.SetValue(action, handlers);
                }
        }

        [Fact]
        public void NewUserGoesFromTheIntroToTheRunScene()
        {
            // No accepted EULA and no profile on a first start is the state that walks through
            // every screen in turn.
            Menu(firstStart: true, eulaAccepted: false, profile: null);
            Assert.True(Shown("_anyKeyScreen"));
            Do("/press MainMenu/AnyInput", "/wait 1");
            Assert.True(Shown("_eulaScreen"));
            Do("/press MainMenu/Confirm", "/wait 1");
            Assert.True(Shown("_eulaScreen"));                      // not scrolled to the end yet
            // The scroll hold has to come before the second Confirm; accepting then stores
            // EulaAccepted as 1.
            Do("/hold MainMenu/ScrollView -1 1.5", "/press MainMenu/Confirm", "/wait 1");
            Assert.Equal(1, PlayerPrefs.GetInt("EulaAccepted"));
            Assert.True(Shown("_profileSelectionScreen"));
            Do("/type Newcomer", "/wait 1");
            // Typing the name both creates the profile and makes it current.
            Assert.Equal("Newcomer", S_AccountManager.GetCurrentProfile().Name);
            Assert.True(Shown("_mainMenuScreen"));
            Do("/click newRun", "/wait 1");
            Assert.True(Shown("_characterSelectionScreen"));
            var chars = Screen<S_MM_CharacterSelection>("_characterSelectionScreen");
            // The label is compared with its key string, so the first character offered is the
            // warrior; Confirm then starts the run with it.
            Assert.Equal("Characters/Name_Warrior", Field<I2.Loc.Localize>(chars, "characterNameLoc").GetComponent<TMP_Text>().text);
            Do("/press MainMenu/Confirm", "/wait 1");
            Assert.True(Shown("_gameStartingScreen"));
            Do("/wait 2");
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        }
    
        [Fact]
        public void MainMenuShowsTheButtonsOfTheAccountState()
        {
            // A profile with no run save: New Run is on and the run-related buttons are off, while
            // Run History follows whatever the run data manager reports.
            Menu(firstStart: false, eulaAccepted: true, profile: "Plain");
            Assert.True(Shown("_mainMenuScreen"));
            Assert.True(On("_newRun"));
            Assert.False(On("_continueGame") || On("_abandonRun") || On("_prophecies") || On("_compendium"));
            Assert.Equal(S_GameFlow.RunDataManager.RunHistoryExists, On("_runHistory"));

            // After Menu loads the scene the prophecy is started, so the scene is loaded again to
            // rebuild the buttons from both the save and the prophecy.
            Menu(firstStart: false, eulaAccepted: true, profile: "Veteran", runSave: true);
            S_AccountManager.StartProphecy(ProphecyCardType.BeginningOfTheEnd, 3);
            Booted.Scene(0);
            Assert.True(On("_continueGame") && On("_abandonRun") && On("_prophecies"));
            Assert.False(On("_newRun"));
            Do("/click prophecies", "/wait 1");
            // The prophecies screen is judged by its fade holder being active, not by Shown.
            Assert.True(Field<S_UI_FadeInOut>(Screen<S_MM_PropheciesScreen>("_propheciesScreen"), "_holder").gameObject.activeSelf);
            Do("/press MainMenu/Return", "/wait 1");
            Assert.True(Shown("_mainMenuScreen"));

            // Return with no prompt open, then Abandon opened and cancelled: Confirm must not abandon the run.
            Do("/press MainMenu/Return", "/press MainMenu/Confirm", "/wait 1", "/press MainMenu/Return", "/wait 1", "/press MainMenu/Confirm", "/wait 1");
            // After the Return and cancelled Abandon the save must still exist; the explicit
            // AbandonConfirm click then deletes it and the menu swaps Continue back for New Run.
            Assert.True(S_WorldManager.HasSave());
            Do("/click AbandonConfirm", "/wait 1");
            Assert.False(S_WorldManager.HasSave());
            Assert.True(On("_newRun"));
            Assert.False(On("_continueGame"));

            // Run history: shown once a run is recorded, newest first.
            var runs = S_GameFlow.RunDataManager.RunData.Cache;
            // Runs go into the shared cache, so its size is kept first and the finally block
            // removes exactly the added runs, even when an assertion fails.
            int before = runs.Count;
            runs.Add(Run("Older"));
            runs.Add(Run("Newer"));
            // Only the run added last gets a skill, which lets the first card and the empty second
            // card be told apart.
            runs[^1].Skills.Add(new S_RunSkillData(CyroRia.Skills.S_SkillsGenerator.GenerateSkillOfType(SkillType.Frostbite)));
            try
            {
                // Reloaded so the menu reads the changed cache.
                Booted.Scene(0);
                Do("/click runHistory", "/wait 1");
                Assert.True(Shown("_runHistoryScreen"));
                var first = Field<S_MM_RunHistoryElement[]>(Screen<S_MM_RunHistory>("_runHistoryScreen"), "_elementPool")[0];
                // "Newer" was added after "Older" but must be shown in the pool's first element.
                Assert.Equal("Newer", Field<TextMeshProUGUI>(first, "_characterNameText").text);
                var cards = Field<S_UI_RunHistorySkillCard[]>(first, "_skillCards");   // the run's one skill on its first card
                Assert.Equal("SkillName_Frostbite", Field<TextMeshProUGUI>(cards[0], "_skillName").text);
                // With one skill, the second card stays inactive.
                Assert.False(cards[1].gameObject.activeSelf);
                Do("/press MainMenu/Return", "/wait 1");
                Assert.True(Shown("_mainMenuScreen"));
            }
            finally { runs.RemoveRange(before, runs.Count - before); }
        }

        /// <summary>A recorded run as the run data file holds it once validated.</summary>
        static S_RunData Run(string name) => new S_RunData
        {
            CharacterName = name, RunDate = "", CharacterClass = "", CharacterLevel = "1", CharacterXP = "0", TotalXP = "0", XPToLevelUp = "10", RunTime = "0",
            EnemiesSlain = "0", TotalCrossings = "1", LastEquippedWeapon = "", AttackDamageDone = "0", AttackKillCount = "0", Skills = new System.Collections.Generic.List<S_RunSkillData>()
        };

        [Fact]
        public void ProfileNamesAreCheckedBeforeAProfileIsMade()
        {
            Menu(firstStart: false, eulaAccepted: true, profile: "Taken");
            // Refused: empty, symbols only, 31 characters, and an existing name in another case;
            // letters with a hyphen, space and digit pass.
            Assert.False(S_AccountManager.IsProfileNameViable(""));
            Assert.False(S_AccountManager.IsProfileNameViable("!?"));
            Assert.False(S_AccountManager.IsProfileNameViable(new string('a', 31)));
            Assert.False(S_AccountManager.IsProfileNameViable("taken"));
            Assert.True(S_AccountManager.IsProfileNameViable("New-one 2"));

            Do("/click switchProfile", "/wait 1", "/click NewProfileButton");
            var profiles = Screen<S_MM_ProfileSelection>("_profileSelectionScreen");
            var indicator = Field<GameObject>(profiles, "invalidNameIndicatorGO");
            Assert.False(indicator.activeSelf);
            // "TAKEN" matches "Taken" but for case, so the indicator lights up and no profile is
            // made.
            Do("/type TAKEN", "/wait 1");
            Assert.True(indicator.activeSelf);
            // Still exactly the one profile Menu created.
            Assert.Single(S_AccountManager.GetAllProfiles());
            Assert.True(Shown("_profileSelectionScreen"));

            // Up moves one entry: from the list's selected profile onto New Profile, which Confirm opens.
            Do("/click NameCancel", "/press MainMenu/UpButton", "/press MainMenu/Confirm");
            // The new-profile holder being active shows that Confirm opened it.
            Assert.True(Field<GameObject>(profiles, "_createNewProfileHolder").activeSelf);
            Do("/click NameCancel");
        }

        [Fact]
        public void EulaAndReturnFromARunOpenTheScreenTheStateAsks()
        {
            // An accepted EULA and an existing profile: AnyInput skips the EULA and profile
            // selection.
            Menu(firstStart: true, eulaAccepted: true, profile: "Known");
            Do("/press MainMenu/AnyInput", "/wait 1");
            Assert.False(Shown("_eulaScreen"));
            Assert.True(Shown("_mainMenuScreen"));

            // EULA accepted but no profile: AnyInput leads to profile selection.
            Menu(firstStart: true, eulaAccepted: true, profile: null);
            Do("/press MainMenu/AnyInput", "/wait 1");
            Assert.True(Shown("_profileSelectionScreen"));
            Do("/type Someone", "/wait 1");

            Menu(firstStart: false, eulaAccepted: true, profile: "Back");
            // Set after Menu, which clears it, then the scene is reloaded to read it; it is
            // cleared again at the end because it is static.
            S_MM_Manager.ReturnToCharacterScreen = true;
            Booted.Scene(0);
            Assert.True(Shown("_characterSelectionScreen"));
            Assert.False(Shown("_mainMenuScreen"));
            S_MM_Manager.ReturnToCharacterScreen = false;
        }

        [Fact]
        public void GamepadTypesTheProfileNameOnTheVirtualKeyboard()
        {
            Menu(firstStart: false, eulaAccepted: true, profile: "Pad");
            // The pad is added here and removed in finally, so later facts do not see a gamepad
            // even when an assertion fails.
            var pad = InputSystem.AddDevice<Gamepad>();
            try
            {
                Do("/press MainMenu/Toggle", "/wait 1", "/press MainMenu/UpButton", "/press MainMenu/Confirm", "/wait 1");
                // The toggle, up and confirm presses must leave input in the virtual keyboard
                // context.
                Assert.Equal(InputContext.VirtualKeyboard, S_InputManager.CurrentContext);
                Do("/press VirtualKeyboard/Submit", "/press VirtualKeyboard/Right", "/press VirtualKeyboard/Submit");
                Do("/press VirtualKeyboard/Right", "/press VirtualKeyboard/Right", "/press VirtualKeyboard/Right", "/press VirtualKeyboard/Submit", "/wait 1");
                // The submit and move presses on the keyboard must produce the name "ab", which
                // becomes the current profile.
                Assert.Equal("ab", S_AccountManager.GetCurrentProfile().Name);
                Assert.True(Shown("_mainMenuScreen"));
            }
            finally
            {
                InputSystem.RemoveDevice(pad);
                Do("/press MainMenu/DownButton");
            }
        }

        /// <summary>The page's entry of that name.</summary>
        static S_UI_CompendiumElement Entry(System.Collections.Generic.List<S_UI_CompendiumElement> entries, string name) =>
            System.Linq.Enumerable.Single(entries, e => Field<CyroRia.Compendium.SO_CompendiumConfig>(e, "_config").Name == name);

        /// <summary>A run on a new profile in which the hero walks onto the sanctuary's compendium trigger.</summary>
        static S_UI_CompendiumCategory_World SanctuaryFound(string profile)
        {
            // Starts a run on a new profile, gives it Frostbite through the console and moves the
            // hero onto the sanctuary trigger object.
            var hero = ItemTests.NewRun(profile);
            ItemTests.Console("addskill Frostbite");
            hero.transform.position = GameObject.Find("Compendium_Sanctuary").transform.position;
            Host.Program.Wait(0.2f);
            // true includes inactive children, so the category is found even when its page is
            // hidden.
            return Object.FindObjectOfType<S_UI_CompendiumScreen>().GetComponentInChildren<S_UI_CompendiumCategory_World>(true);
        }

        [Fact]
        public void MainMenuCompendiumListsTheUnlockedEntriesWithTheirTiers()
        {
            // The Merchant entry is advanced twice, and the characters description must then hold
            // both its Tier1 and Tier2 texts.
            SanctuaryFound("comp-menu");
            S_AccountManager.IncrementCompendiumEntryProgress("Merchant");
            S_AccountManager.IncrementCompendiumEntryProgress("Merchant");
            // Quitting from the pause menu loads the menu from the run without Menu, so the stale
            // handlers are pruned here directly.
            Do("/press Player/Pause", "/press PauseMenu/Quit", "/press PauseMenu/Confirm", "/wait 3");
            DropHandlersOfDestroyedScreens();
            Assert.True(Shown("_mainMenuScreen"));
            Do("/click compendium", "/wait 1");
            var screen = Field<S_UI_CompendiumScreen>(Screen<S_MM_CompendiumScreen>("_compendiumScreen"), "_compendiumController");
            var world = screen.GetComponentInChildren<S_UI_CompendiumCategory_World>();
            Assert.True(world._elements[0].IsUnlocked);                // progressed: listed
            Assert.False(world._elements[1].IsUnlocked);               // never met: locked
            Assert.Equal("Compendium/World_Sanctuary_Tier1", screen.GetComponentInChildren<S_UI_CompendiumCategory_Description>().Description.text);
            Do("/press MainMenu/NextSubTab");
            Assert.False(world.gameObject.activeSelf);
            // Compared exactly, including the blank-line separators between tier texts and the
            // locked-count line.
            Assert.Equal("Compendium/Merchant_Tier1\n\nCompendium/Merchant_Tier2\n\nCompendium/DescriptionLocked_Friendly: 2",
                screen.GetComponentInChildren<S_UI_CompendiumCategory_Description_Characters>().Description.text);
            Do("/press MainMenu/Toggle");                              // the characters' second tab: the enemies
            var enemies = screen.GetComponentInChildren<S_UI_CompendiumCategory_Characters>().GetCurrentActiveSubCategory();
            Assert.True(enemies.gameObject.activeSelf && !enemies._elements[0].IsUnlocked);
            Do("/press MainMenu/NextSubTab", "/press MainMenu/NextSubTab");   // the weapons page: the sword of the run found once
            var weapons = screen.GetComponentInChildren<S_UI_CompendiumCategory_Weapons>();
            // The run's sword is unlocked while the greataxe, never found, stays locked.
            Assert.True(Entry(weapons._elements, "Items/ItemName_Sword").IsUnlocked && !Entry(weapons._elements, "Items/ItemName_Greataxe").IsUnlocked);
            Assert.Equal("Compendium/Items/ItemName_Sword_Tier1\n\nCompendium/DescriptionLocked_Weapon: 4", weapons.GetComponentInChildren<S_UI_CompendiumCategory_Description>().Description.text);
            Do("/press MainMenu/Return", "/wait 1");
            Assert.True(Shown("_mainMenuScreen"));
            Do("/click compendium", "/wait 1", "/press MainMenu/NextSubTab");  // opened again: one press, one page
            Assert.True(world.gameObject.activeSelf);
            Do("/press MainMenu/Return", "/wait 1");
        }

        [Fact]
        public void PauseMenuCompendiumListsAnEntryFoundInTheRun()
        {
            var world = SanctuaryFound("comp-pause");
            // PreviousTab from the pause menu's first tab has to land on the compendium.
            Do("/press Player/Pause", "/press PauseMenu/PreviousTab");
            Assert.Equal(S_UI_NavigationBar.IngameUIState.Compendium, Object.FindObjectOfType<S_UI_NavigationBar>().CurrentState);
            Assert.True(world._elements[0].IsUnlocked);                // found in the run: listed, selected and seen
            // The indicator is off, so the entry counts as seen.
            Assert.False(world._elements[0].GetIndicatorState());
            Assert.Equal("Compendium/World_Sanctuary_Tier1", world.GetComponentInParent<S_UI_CompendiumScreen>().GetComponentInChildren<S_UI_CompendiumCategory_Description>().Description.text);
            var logged = new System.Collections.Generic.List<LogType>();
            // Every log type during the navigation is collected; the handler is removed in finally
            // so later facts do not add to this list.
            Application.LogCallback log = (message, stack, type) => logged.Add(type);
            Application.logMessageReceived += log;
            try { Do("/press PauseMenu/DownButton", "/press PauseMenu/NextSubTab", "/press PauseMenu/NextSubTab", "/press PauseMenu/DownButton"); }
            finally { Application.logMessageReceived -= log; }
            // Only exceptions fail the check; warnings and errors logged by the navigation are
            // allowed.
            Assert.DoesNotContain(LogType.Exception, logged);
            var skills = world.transform.parent.GetComponentInChildren<S_UI_CompendiumCategory_Skills>();   // the skill taken in the run
            // Frostbite, taken in the run, is unlocked; NecrosisAura, never taken, is not.
            Assert.True(Entry(skills._elements, "SkillName_Frostbite").IsUnlocked && !Entry(skills._elements, "SkillName_NecrosisAura").IsUnlocked);
            Assert.Equal("Compendium/SkillGroup_Cryomancer_Tier1\n\nCompendium/DescriptionLocked_Skill: 2", skills.GetComponentInChildren<S_UI_CompendiumCategory_Description>().Description.text);
            // Resume has to unpause the run and give input back to the in-game context.
            Do("/press PauseMenu/Resume");
            Assert.False(S_RunManager.IsPaused);
            Assert.Equal(InputContext.Ingame, S_InputManager.CurrentContext);
        }

        [Fact]
        public void CharacterSelectionShowsTheHerosProficiencies()
        {
            Menu(firstStart: false, eulaAccepted: true, profile: "Proficient");
            Do("/click newRun", "/wait 1");
            var icons = Field<S_MM_ProficiencyIcon[]>(Screen<S_MM_CharacterSelection>("_characterSelectionScreen"), "_proficiencyIcons");
            // One flag per icon in array order, so there must be exactly four icons, with the
            // first and last active.
            Assert.Equal(new[] { true, false, false, true }, System.Array.ConvertAll(icons, i => i.gameObject.activeSelf));
        }
    }
}
