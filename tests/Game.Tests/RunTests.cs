/*
 * Tests a run of scene 1 from start to finish. It covers building the run's managers, spawning the
 * hero, saving and continuing the world, kill limits and starting coins, save validity, death,
 * victory, teleporting and the character sheet. NewRun gives each test a new profile and deletes
 * the world save before loading the scene, so the run starts fresh. WriteWorld and SavedWorld
 * write and read the world file with BinaryFormatter directly, so tests can plant a save or
 * inspect what the game wrote. Shown reads a named TextMeshPro text from a screen, and HostStarted
 * runs the host in its own dotnet process for the test that needs a real second start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using CyroRia;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Inventory;
using CyroRia.ProphecyCards;
using CyroRia.Shop;
using CyroRia.Skills;
using CyroRia.Stars;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.VFX;
using CyroRia.World;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RunTests
    {
        /// <summary>
        /// The world save the game writes and reads, in Unity's persistent data folder.
        /// </summary>
        static string WorldFile => Path.Combine(Application.persistentDataPath, "smplrpg_world.gd");

        /// <summary>A new profile and a new run of scene 1 (no world save), run for the given seconds.</summary>
        static S_Player_Character NewRun(float seconds = 2)
        {
            Booted.Start();
            Time.timeScale = 1;
            Host.Program.Run("createnewprofile");
            // Without a run save, loading scene 1 builds a new run instead of continuing an old
            // one.
            S_WorldManager.DeleteRunSaveSilently();
            Booted.Scene(1, seconds);
            return S_Player_Character.instance;
        }

        static void WriteWorld(object data)
        {
            // File.Create overwrites any existing save, so the planted data is all the file holds.
            using var stream = File.Create(WorldFile);
            new BinaryFormatter().Serialize(stream, data);
        }

        static S_WorldData SavedWorld()
        {
            using var stream = File.OpenRead(WorldFile);
            return (S_WorldData)new BinaryFormatter().Deserialize(stream);
        }

        static string Shown(Component screen, string name)
        {
            // The true flag also searches inactive children. The first text with the given object
            // name wins, and null means none was found.
            foreach (var t in screen.GetComponentsInChildren<TextMeshProUGUI>(true))
                if (t.gameObject.name == name) return t.text;
            return null;
        }

        [Fact]
        public void NewRunBuildsItsManagersInOrderSpawnsTheHeroAndSavesTheWorld()
        {
            var hero = NewRun(4.5f);
            var run = UnityEngine.Object.FindObjectOfType<S_RunManager>();
            // The managers expected under the run manager, in the order the test requires them.
            Type[] order = { typeof(S_WorldManager), typeof(S_PropheciesManager), typeof(S_StarsManager), typeof(S_ShopManager), typeof(S_UI_IngameUI),
                typeof(S_CombatManager), typeof(S_VFXManager), typeof(S_ItemGenerator), typeof(S_SkillsGenerator), typeof(S_DarknessArenaController) };
            int last = -1;
            foreach (var type in order)
            {
                // Each search starts after the child where the previous type was found, so the
                // types must appear in this relative order, while other children may sit between
                // them. For example, if S_WorldManager is child 0 and S_PropheciesManager is child
                // 2, the search for S_StarsManager starts at child 3.
                int i = last + 1;
                while (i < run.transform.childCount && run.transform.GetChild(i).GetComponent(type) == null) i++;
                Assert.True(i < run.transform.childCount, type.Name);
                last = i;
            }
            Assert.NotNull(hero);
            Assert.Equal(GameObject.Find("PlayerStart").transform.position, hero.transform.position);
            Assert.True(hero.Alive);

            var world = S_WorldManager.WorldData;
            Assert.Equal(hero.PlayerCharacter, world.PlayerSaveData.PlayerCharacter);
            // A new run starts with a kill limit of 50, all 50 remaining, and 0 coins.
            Assert.Equal((50, 50, 0), (world.GetKillLimit(), world.GetCurrentKillLimit(), world.GetCoinAmount()));
            var banner = UnityEngine.Object.FindObjectOfType<S_UI_RegionNameCanvas>();
            Assert.Equal("World/RegionName_Church", Shown(banner, "regionNameText"));
            // The file on disk already holds the Church region, so the world is saved during the
            // run's start.
            Assert.Equal(WorldRegions.Church, SavedWorld().CurrentRegion);

            // Quitting saves the run where the hero last stood safely.
            hero.transform.position = new Vector3(3, 0, 4);
            // The six-second wait gives the game time to take in the new position before the quit
            // message is sent.
            Host.Program.Wait(6);
            // SendMessage calls the OnApplicationQuit callback directly, so the save-on-quit runs
            // without ending the process.
            UnityEngine.Object.FindObjectOfType<S_WorldManager>().gameObject.SendMessage("OnApplicationQuit");
            Assert.Equal(new Vector3(3, 0, 4), SavedWorld().PlayerPosition);
        }

        [Fact]
        public void ASecondStartContinuesTheSavedRun()
        {
            var hero = NewRun();
            var stats = (S_StatsController_Player)hero.Stats;
            hero.transform.position = new Vector3(-2, 0, 5);
            Host.Program.Wait(6);
            // Each change below must survive a save followed by a reload of scene 1.
            stats.AddExp(5);
            stats.SetCurrentHp(60);
            hero.Skills.UnlockAdditionalSkillSlot();
            S_WorldManager.WorldData.AddCoin(30);
            S_WorldManager.IncrementDarknessCounter();
            var sword = S_ItemGenerator.GenerateItem(Resources.Load<SO_HoldableBaseDefinition>("Items/Sword"));
            UnityEngine.Object.FindObjectOfType<S_UI_IngameUI>().AddRewardToQueue(sword);
            S_WorldManager.SaveWorld();

            Booted.Scene(1, 2);
            hero = S_Player_Character.instance;
            stats = (S_StatsController_Player)hero.Stats;
            var world = S_WorldManager.WorldData;
            Assert.True(S_WorldManager.LoadedFromData);
            Assert.Equal(new Vector3(-2, 0, 5), hero.transform.position);
            // HP 60, XP 5 and one extra skill slot come back as set before the save.
            Assert.Equal((60f, 5, 1), (stats.CurrentHP, stats.CurrentXP, hero.Skills.AdditionalSkillSlots));
            // 30 coins. The single IncrementDarknessCounter gives 1 kill and lowers the kills left
            // from 50 to 49.
            Assert.Equal((30, 1, 49), (world.GetCoinAmount(), world.CurrentKills, world.GetCurrentKillLimit()));
            Assert.Single(world.LastItemsRewardQueue);
            // The sword queued as a reward comes back, and the status bar shows a count of 1.
            Assert.Equal("1", Shown(UnityEngine.Object.FindObjectOfType<S_UI_StatusBar>(), "itemsRewardCount"));
        }
    
        [Fact]
        public void KillLimitAndStartingCoinsAddTheProphecyBonusesTheHeroStatAndTheHub()
        {
            NewRun(0.5f);
            // The first card of the run that raises the limit and the first that adds starting coins, claimed.
            var cards = S_PropheciesManager.GetAllProphecyCards();
            // Find returns null when the run has no such card. The bonus then counts as 0 through
            // the ?? below.
            var limitCard = cards.Find(c => c.ProphecyRewardType == ProphecyRewardType.DarknessCurseLimitIncrease);
            var coinCard = cards.Find(c => c.ProphecyRewardType == ProphecyRewardType.StartingCoinIncrease);
            foreach (var card in new[] { limitCard, coinCard })
                if (card != null) Host.Program.Run("propheciescomplete " + card.CardID);
            // With a card bonus of 10, for example, the expected limit is 60. The expected coins
            // are likewise 50 plus the coin card's bonus.
            int limit = 50 + (limitCard?.DarknessCurseLimitBonus ?? 0), coins = 50 + (coinCard?.StartingCoinsBonus ?? 0);
            // The run must offer a limit-raising card, or the test proves nothing about the bonus.
            Assert.True(limit > 50);
            // With HubUnlocked, the new run places the hero at HubPlayerStart instead of
            // PlayerStart.
            S_AccountManager.AddConsequence("HubUnlocked");
            // The save is deleted so the next scene load builds a new run that picks up the
            // claimed bonuses.
            S_WorldManager.DeleteRunSaveSilently();
            Booted.Scene(1, 2);
            var hero = S_Player_Character.instance;
            var world = S_WorldManager.WorldData;
            Assert.Equal(GameObject.Find("HubPlayerStart").transform.position, hero.transform.position);
            Assert.Equal((limit, limit, coins), (world.GetKillLimit(), world.GetCurrentKillLimit(), world.GetCoinAmount()));
            // A later DarknessLimitBonus raises the limit; the kills left only ever go down.
            hero.Stats.AddStat(new S_Stat(StatType.DarknessLimitBonus) { Amount = 5 });
            // The stat adds 5 to the limit but leaves the kills remaining where they were.
            Assert.Equal((limit + 5, limit), (world.GetKillLimit(), world.GetCurrentKillLimit()));
            S_WorldManager.IncrementDarknessCounter();
            // One kill lowers only the kills remaining and raises the kill count to 1.
            Assert.Equal((limit + 5, limit - 1, 1), (world.GetKillLimit(), world.GetCurrentKillLimit(), world.CurrentKills));
        }

        [Fact]
        public void OnlySavesFromVersionZeroTwoFiveOnAreValidAndAnUnreadableOneIsDropped()
        {
            NewRun(0.1f);
            // An empty version is invalid, as are 0.2.4 and 0.1.9b. 0.2.5 and 0.2 pass, and 0.10
            // passes too, so the parts compare as numbers rather than as text.
            Assert.False(new S_WorldData("").IsSaveValid());
            Assert.False(new S_WorldData("0.2.4").IsSaveValid());
            Assert.False(new S_WorldData("0.1.9b").IsSaveValid());
            Assert.True(new S_WorldData("0.2.5").IsSaveValid());
            Assert.True(new S_WorldData("0.10").IsSaveValid());
            Assert.True(new S_WorldData("0.2").IsSaveValid());

            // A save from an old version still counts as a save, but not as a valid one.
            WriteWorld(new S_WorldData("0.2.4"));
            Assert.True(S_WorldManager.HasSave());
            Assert.False(S_WorldManager.IsSaveValid());
            // An unreadable file is invalid, and after that check HasSave is false, so the file
            // has been dropped.
            File.WriteAllText(WorldFile, "not a save");
            Assert.False(S_WorldManager.IsSaveValid());
            Assert.False(S_WorldManager.HasSave());
        }

        [Fact]
        public void ASaveWithoutAHeroStartsAfreshAndRestartDropsTheRun()
        {
            NewRun();
            // The planted save sets a position and coins but no hero data. The game loads it, yet
            // places the hero at PlayerStart with a fresh kill limit and 0 coins.
            var data = new S_WorldData(Application.version);
            data.SetPlayerPosition(new Vector3(9, 0, 9));
            data.AddCoin(40);
            WriteWorld(data);
            Booted.Scene(1, 2);
            var world = S_WorldManager.WorldData;
            Assert.True(S_WorldManager.LoadedFromData);
            Assert.Equal(GameObject.Find("PlayerStart").transform.position, S_Player_Character.instance.transform.position);
            Assert.Equal((50, 0), (world.GetCurrentKillLimit(), world.GetCoinAmount()));

            world.AddCoin(25);
            S_WorldManager.SaveWorld();
            // restartrun discards the saved 25 coins: the next world is not loaded from data and
            // starts with 0 coins.
            Host.Program.Run("restartrun");
            Host.Program.Wait(1);
            Assert.False(S_WorldManager.LoadedFromData);
            Assert.Equal(0, S_WorldManager.WorldData.GetCoinAmount());
        }

        /// <summary>The host started as a user starts it, in a process of its own, with the typed lines; what it printed.</summary>
        static string HostStarted(string data, string lines, params string[] args)
        {
            // Both input and output are redirected, so the test can type lines into the host and
            // read everything it prints.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // dotnet runs the host assembly in console mode against the given data folder. Any
            // extra arguments follow.
            foreach (var arg in new[] { typeof(Host.Program).Assembly.Location, "-console", "--data", data })
                start.ArgumentList.Add(arg);
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var host = Process.Start(start);
            // /quit is appended so the host exits after the given lines. Closing input marks the
            // end of what is typed.
            host.StandardInput.Write(lines + "/quit\n");
            host.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full output buffer cannot leave
            // both processes waiting on each other.
            string printed = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return printed;
        }

        [Fact]
        public void ARunStartedInTheRunSceneRestartsWithItsHero()
        {
            // A new temporary folder means the two starts share only what the first one writes
            // there.
            string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            HostStarted(data, "createnewprofile\n");
            // The second start loads scene 1 directly with --scene 1 and restarts the run from
            // there.
            string printed = HostStarted(data, "restartrun\n/wait 1\n/look HPText\n", "--scene", "1");
            Assert.DoesNotContain("Exception", printed);
            // A restarted run shows the hero at full HP, and no exception was printed.
            Assert.Contains("HPText: 100/100", printed);
        }

        [Fact]
        public void DeathShowsItsScreenRecordsTheRunAndReturnsToTheCharacterScreen()
        {
            var hero = NewRun();
            // The win streak is raised first, so the reset caused by death can be seen.
            S_AccountManager.IncreaseWinStreak();
            // The record count before death, so the test can check that exactly one run is added.
            int recorded = S_GameFlow.RunDataManager.RunData.Cache.Count;
            ((S_StatsController_Player)hero.Stats).AddExp(12);
            Host.Program.Run("die");
            // Death deletes the world save and resets the win streak to 0.
            Assert.False(File.Exists(WorldFile));
            Assert.Equal(0, S_AccountManager.WinStreak);
            var messages = UnityEngine.Object.FindObjectOfType<S_UI_OnscreenMessagesCanvas>();
            Host.Program.Wait(1);
            Assert.True(messages.DeathScreen.activeInHierarchy);
            Assert.Equal("UI/YouDied", messages.GetComponentInChildren<I2.Loc.Localize>().Term);

            // After the death screen, the run record appears within this wait.
            Host.Program.Wait(2.5f);
            var runs = S_GameFlow.RunDataManager.RunData.Cache;
            Assert.Equal(recorded + 1, runs.Count);
            var last = runs[runs.Count - 1];
            Assert.False(last.Victory);
            // 12 XP puts the hero at level 2. No enemies were slain, and the sword was the last
            // weapon equipped. The values are stored as text.
            Assert.Equal(("2", "0", "Items/ItemName_Sword"), (last.CharacterLevel, last.EnemiesSlain, last.LastEquippedWeapon));
            Assert.Empty(last.Skills);
            var screen = UnityEngine.Object.FindObjectOfType<S_UI_RunCompletedScreen>();
            Assert.Equal("Level 2", Shown(screen, "characterLevelText"));

            // A later load of the menu in this session: no intro, straight to the character screen.
            typeof(CyroRia.MainMenu.S_MM_Manager).GetField("_alreadyShownIntroScreen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
            UnityEngine.InputSystem.InputSystem.Press("IngamePopup/Confirm");
            Host.Program.Frames(1);
            UnityEngine.InputSystem.InputSystem.Release("IngamePopup/Confirm");
            // Long enough for the menu scene, build index 0, to load after the confirm press.
            Host.Program.Wait(9);
            Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            Assert.True(CyroRia.MainMenu.S_MM_Manager.ReturnToCharacterScreen);
            Assert.True(UnityEngine.Object.FindObjectOfType<CyroRia.MainMenu.S_MM_CharacterSelection>().gameObject.activeInHierarchy);
        }

        [Fact]
        public void CrossingAndReachingTheEndUpdateTheAccountAndRecordAVictory()
        {
            var hero = NewRun();
            // A best time of 3600 seconds is beaten by the few seconds this run takes, so the new
            // time replaces it.
            S_AccountManager.SetBestTime(3600);
            long streak = S_AccountManager.WinStreak;
            Assert.Equal(0, S_AccountManager.TotalCrossings);
            // Placing the hero at z 30 triggers the crossing, and z 60 reaches the end.
            hero.transform.position = new Vector3(0, 0, 30);
            Host.Program.Wait(0.5f);
            Assert.Equal(2, S_AccountManager.TotalCrossings); // the first crossing counts as two, so the next shows "2nd"
            Assert.True(S_AccountManager.ConsequenceExists("FirstCrossing"));

            hero.transform.position = new Vector3(0, 0, 60);
            Host.Program.Wait(0.5f);
            Assert.Equal(streak + 1, S_AccountManager.WinStreak);
            Assert.True(S_AccountManager.ConsequenceExists("FirstVictory"));
            // After the victory the hero is invulnerable, the world save is gone and the last run
            // record is a victory.
            Assert.True(hero.Stats.IsInvulnerable);
            Assert.False(File.Exists(WorldFile));
            Assert.True(S_GameFlow.RunDataManager.RunData.Cache[^1].Victory);
            float best = S_AccountManager.GetCurrentProfile().BestRunTime;
            // The run's time is expected to fall between 2 and 10 seconds, and the failure message
            // prints the actual value.
            Assert.True(best > 2 && best < 10, best.ToString());
        }

        [Fact]
        public void TeleportTakesTheHeroToTheLocationNamedWithoutItsSpaces()
        {
            var hero = NewRun();
            Host.Program.Run("teleporttolocation EnemyPresets");
            // The location name has no spaces, and the hero lands at x 190.
            Assert.Equal(new Vector3(190, 0, 0), hero.transform.position);
        }

        [Fact]
        public void TheSheetShowsTheHerosProficienciesAndOpensTransmogOnceOpulenceIsFulfilled()
        {
            NewRun();
            // A magic helmet is spawned, then the console is closed and Pause opens the character
            // sheet.
            Host.Program.Run("spawnitem Helmet Magic");
            Host.Program.Run("/press Console/Toggle");
            Host.Program.Run("/press Player/Pause");
            var sheet = UnityEngine.Object.FindObjectOfType<S_UI_CharacterDisplayController>();
            var icons = ItemTests.Field<CyroRia.MainMenu.S_MM_ProficiencyIcon[]>(sheet, "_proficiencyIcons");
            // Only the first and fourth proficiency icons are shown for this hero.
            Assert.Equal(new[] { true, false, false, true }, Array.ConvertAll(icons, i => i.gameObject.activeSelf));
            var panel = sheet.GetComponentsInChildren<S_UI_Transmog>(true)[0];
            Host.Program.Run("/click slotIcons0");
            Assert.False(panel.gameObject.activeSelf);                          // locked until Opulence is fulfilled
            Host.Program.Run("propheciescomplete Opulence");
            Host.Program.Run("/press Console/Toggle");
            Host.Program.Run("/click slotIcons0");
            // The helmet is the only item offered for transmog.
            Assert.Equal("Items/ItemName_Helmet", Assert.Single(panel.TransmogElements).ItemTermName);
            Host.Program.Run("/click TransmogElement(Clone)");                  // a choice closes the panel
            Assert.False(panel.gameObject.activeSelf);
            // Pause closes the sheet again.
            Host.Program.Run("/press Player/Pause");
        }
    }
}
