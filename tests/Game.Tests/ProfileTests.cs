/*
 * Tests the account layer: how profiles are created, named, saved, reloaded and deleted, and the
 * account-wide state kept in them. That state covers consequences, currency, perk stars,
 * compendium tiers and ruin levels. Most tests act through S_AccountManager statics or console
 * commands on the booted game. NewProfile gives each profile a unique name so tests don't collide
 * in the shared data folder, and FileOf builds the path the manager is expected to write.
 * LoadedAgain imitates a second start by reflection: it sets aside the manager's private state and
 * the console's command cache, runs Init on a new component, then restores everything in finally.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using CyroRia.Compendium;
using CyroRia.Console;
using CyroRia.World;
using Unity.Services.Analytics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Covers both the private static fields of S_AccountManager and the console's private
        /// instance field, which is why both Static and Instance are set.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>The profile a second start would select: a fresh S_AccountManager's Init on the same data folder.
        /// The running game's manager, selected profile and console commands are put back afterwards.</summary>
        static S_AccountData LoadedAgain()
        {
            var instance = typeof(S_AccountManager).GetField("_instance", Private);
            var selected = typeof(S_AccountManager).GetField("_selectedAccountData", Private);
            var commands = typeof(S_Console).GetField("commandCache", Private);
            var console = UnityEngine.Object.FindObjectOfType<S_Console>();
            object oldInstance = instance.GetValue(null), oldSelected = selected.GetValue(null), oldCommands = commands.GetValue(console);
            var go = new GameObject("SecondStart");
            try
            {
                // With no selected profile in memory, the new manager's Init has to pick one from
                // what is on disk.
                selected.SetValue(null, null);
                // The new Init gets an empty command cache of the same runtime type; the live
                // cache is put back in finally.
                commands.SetValue(console, Activator.CreateInstance(oldCommands.GetType()));
                go.AddComponent<S_AccountManager>().Init(true);
                // Read before the finally block restores the old selected profile, so the value
                // returned is the fresh manager's own choice.
                return S_AccountManager.GetCurrentProfile();
            }
            finally
            {
                instance.SetValue(null, oldInstance);
                selected.SetValue(null, oldSelected);
                commands.SetValue(console, oldCommands);
                // DestroyImmediate removes the extra GameObject now rather than at the end of the
                // frame, so no second manager lingers into the next step.
                UnityEngine.Object.DestroyImmediate(go);
            }
        }

        /// <summary>
        /// Eight hex characters of a new GUID are appended, so "Stars" becomes "Stars" plus eight
        /// characters and each test run gets a new file.
        /// </summary>
        static S_AccountData NewProfile(string name) => S_AccountManager.CreateNewProfile(name + Guid.NewGuid().ToString("N").Substring(0, 8));

        /// <summary>
        /// Builds the file name the way the naming test below expects: "Sir Bob-abc123!" ends up in
        /// smplrpg_account_sirbob-abc123.gd.
        /// </summary>
        static string FileOf(S_AccountData data) => Path.Combine(Booted.Data, "smplrpg_account_" + data.GetSaveGameReadyName() + ".gd");

        [Fact]
        public void ProfileMadeFromTheConsoleIsSavedAndLoadedBack()
        {
            Booted.Start();
            Host.Program.Run("createnewprofile");
            var kept = S_AccountManager.GetCurrentProfile();
            Host.Program.Run("addcurrency StrayStar 5");
            Host.Program.Run("unlockcharacter Archer");
            Host.Program.Run("switchcharacter Archer");
            // A second createnewprofile makes the new profile the selected one, which the delete
            // attempt below relies on.
            Host.Program.Run("createnewprofile");
            var other = S_AccountManager.GetCurrentProfile();
            Assert.NotSame(kept, other);
            Host.Program.Run("deleteprofile " + other.Name);
            // Deleting the selected profile is refused with this message. Deletion is then retried
            // after switching back to the kept profile.
            Assert.Contains("Cannot delete selected account.", Booted.ConsoleText());
            Host.Program.Run("switchprofile " + kept.Name);
            Host.Program.Run("profileinfo");
            // The tail of the console text confirms that the switch took effect and that the kept
            // profile has no attempts yet.
            Assert.EndsWith("Active profile: " + kept.Name + "\n   Attempts: 0", Booted.ConsoleText());
            Host.Program.Run("deleteprofile " + other.Name);
            // Once the profile is no longer selected, deletion removes its file from the data
            // folder.
            Assert.False(File.Exists(FileOf(other)));

            // The reloaded profile is a new object, but it carries the name, the 5 StrayStar, the
            // Archer unlock with its consequence and the selected character written by the console
            // commands.
            var loaded = LoadedAgain();
            Assert.NotSame(kept, loaded);
            Assert.Equal(kept.Name, loaded.Name);
            Assert.Equal(5, loaded.GetCurrencyAmount(CurrencyType.StrayStar));
            Assert.True(loaded.CharacterUnlocked(PlayerCharacter.Archer));
            Assert.True(loaded.ConsequenceExists("ArcherUnlocked"));
            Assert.Equal(PlayerCharacter.Archer, loaded.SelectedCharacter);
        }

        [Fact]
        public void LoadingSkipsForeignFilesAndDropsUnreadableProfiles()
        {
            Booted.Start();
            string foreign = Path.Combine(Booted.Data, "notes.gd");
            string broken = Path.Combine(Booted.Data, "smplrpg_account_broken.gd");
            // A file without the account prefix is left on disk, while an account-prefixed file
            // that cannot be read is deleted by the load.
            File.WriteAllText(foreign, "kept");
            File.WriteAllText(broken, "not a profile");
            LoadedAgain();
            Assert.True(File.Exists(foreign));
            Assert.False(File.Exists(broken));
            File.Delete(foreign);
        }

        [Fact]
        public void ProfileNamesAreFilteredAndOneFileIsOneName()
        {
            Booted.Start();
            // Thirty letters followed by a '!' still counts as a viable name.
            Assert.True(S_AccountManager.IsProfileNameViable(new string('a', 30) + "!"));

            string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);
            // The space and the '!' are dropped and the name is lowercased for the file, as the
            // expected file name shows.
            var data = S_AccountManager.CreateNewProfile("Sir Bob-" + suffix + "!");
            Assert.True(File.Exists(Path.Combine(Booted.Data, "smplrpg_account_sirbob-" + suffix + ".gd")));
            // Names that reduce to an existing file name are refused, whatever their case or
            // spacing.
            Assert.False(S_AccountManager.IsProfileNameViable("sirbob-" + suffix));
            Assert.False(S_AccountManager.IsProfileNameViable("SIR BOB-" + suffix.ToUpperInvariant()));

            S_AccountManager.DeleteProfile(data);
            Assert.False(File.Exists(FileOf(data)));
            // Once the profile is deleted, its file name and so its name are free again.
            Assert.True(S_AccountManager.IsProfileNameViable("sirbob-" + suffix));
        }

        [Fact]
        public void ConsequencesUnlockTheirCharacterOnceAndShrinkingSavesLeaveNoStaleBytes()
        {
            Booted.Start();
            var data = NewProfile("Unlocks");
            int raised = 0;
            // Counts every consequence event raised from here on.
            S_AccountManager.OnConsequenceAdded.AddListener(_ => raised++);
            // Warrior is unlocked from the start. The MageUnlocked consequence is what unlocks
            // Elementalist.
            Assert.True(S_AccountManager.CharacterUnlocked(PlayerCharacter.Warrior));
            Assert.False(S_AccountManager.CharacterUnlocked(PlayerCharacter.Elementalist));

            S_AccountManager.AddConsequence("MageUnlocked");
            S_AccountManager.AddConsequence("MageUnlocked");
            Assert.True(S_AccountManager.CharacterUnlocked(PlayerCharacter.Elementalist));
            // The duplicate AddConsequence raised no second event, so the counter stays at 1.
            Assert.Equal(1, raised);

            // A flag over 400 characters long makes the saved file clearly larger. The smaller
            // size after removal shows the rewrite leaves no old bytes at the end of the file.
            string flag = "Met" + new string('x', 400);
            S_AccountManager.AddConsequence(flag);
            Assert.True(S_AccountManager.ConsequenceExists(flag));
            // Two characters: Warrior from the start plus Elementalist from MageUnlocked. The long
            // flag unlocks nothing.
            Assert.Equal(2, data.AvailableCharacters.Count);
            long withFlag = new FileInfo(FileOf(data)).Length;
            S_AccountManager.RemoveConsequence(flag);
            Assert.True(new FileInfo(FileOf(data)).Length < withFlag);

            // A second new profile starts locked again, so the console command alone must unlock
            // Elementalist.
            NewProfile("Console");
            Host.Program.Run("unlockcharacter Elementalist");
            Assert.True(S_AccountManager.CharacterUnlocked(PlayerCharacter.Elementalist));
        }

        [Fact]
        public void StarsCapPerkAllocationPerCharacter()
        {
            Booted.Start();
            var data = NewProfile("Stars");
            // Adding 0 returns false. Adding 2 and then 1 both count toward the total, since 0 + 2
            // + 1 gives the 3 maximum stars checked below, even though the two calls return
            // different values.
            Assert.False(S_AccountManager.AddCurrency(CurrencyType.StrayStar, 0));
            Assert.True(S_AccountManager.AddCurrency(CurrencyType.StrayStar, 2));
            Assert.False(S_AccountManager.AddCurrency(CurrencyType.StrayStar, 1));
            Assert.Equal(3, S_AccountManager.GetMaxStars());

            // Four allocations with 3 stars: the fourth has no effect, leaving level 3 and 0 stars
            // remaining.
            for (int i = 0; i < 4; i++)
                S_AccountManager.AllocatePerk(7);
            Assert.Equal(3, S_AccountManager.GetPerkLevel(7));
            Assert.Equal(0, S_AccountManager.GetRemainingStarsForCharacter());
            // One deallocation frees one star.
            S_AccountManager.DeallocatePerk(7);
            Assert.Equal(1, S_AccountManager.GetRemainingStarsForCharacter());

            // Allocations belong to the selected character: Archer sees all 3 stars free and perk
            // 7 at level 0.
            data.SelectedCharacter = PlayerCharacter.Archer;
            Assert.Equal(3, S_AccountManager.GetRemainingStarsForCharacter());
            Assert.Equal(0, S_AccountManager.GetPerkLevel(7));
        }

        [Fact]
        public void CompendiumTierRisesExactlyAtEachThreshold()
        {
            WorldTests.NewRun("CompendiumTiers");    // entries progress during a run, whose world manager the analytics events read
            var config = ScriptableObject.CreateInstance<SO_CompendiumConfig>();
            // A unique entry name lets the event scan below ignore entries raised by other tests.
            config.Name = "Entry" + Guid.NewGuid().ToString("N");
            // Thresholds 0, 2 and 4. Over five increments each threshold is crossed once, so tiers
            // 1, 2 and 3 are recorded in that order and no more.
            config.Description = new[] { new DescriptionTier { Threshold = 0 }, new DescriptionTier { Threshold = 2 }, new DescriptionTier { Threshold = 4 } };
            var events = AnalyticsService.Instance.RecordedEvents;
            // Only events recorded after this index belong to this test.
            int before = events.Count;

            for (int i = 0; i < 5; i++)
                S_AccountManager.IncrementCompendiumEntryProgress(config);

            Assert.Equal(5, S_AccountManager.GetCompendiumEntryProgress(config.Name));
            var tiers = new System.Collections.Generic.List<object>();
            for (int i = before; i < events.Count; i++)
                if (events[i].Name == "CompendiumEntryUnlocked" && (string)events[i].Parameters["CompendiumEntry"] == config.Name)
                    tiers.Add(events[i].Parameters["CompendiumTier"]);
            Assert.Equal(new object[] { 1, 2, 3 }, tiers);
            Assert.True(S_AccountManager.GetCompendiumDiscovered());
        }

        [Fact]
        public void RuinLevelRisesOnlyFromTheTopLevelAndStopsAtTen()
        {
            Booted.Start();
            NewProfile("Ruin");
            // A new profile selects ruin level 0 with a maximum of 1. Setting 2, above the
            // maximum, is ignored.
            Assert.Equal(0, S_AccountManager.GetSelectedRuinLevel());
            Assert.Equal(1, S_AccountManager.GetMaxRuinLevel());
            S_AccountManager.SetRuinLevel(2);
            Assert.Equal(0, S_AccountManager.GetSelectedRuinLevel());
            // With level 0 selected rather than the top level, incrementing leaves the maximum at
            // 1.
            S_AccountManager.IncrementMaxRuinLevel();
            Assert.Equal(1, S_AccountManager.GetMaxRuinLevel());

            // Each round selects the current top level and then increments. Twelve rounds would
            // pass 10, but the maximum and the selection both stop there.
            for (int i = 0; i < 12; i++)
            {
                S_AccountManager.SetRuinLevel(S_AccountManager.GetMaxRuinLevel());
                S_AccountManager.IncrementMaxRuinLevel();
            }
            Assert.Equal(10, S_AccountManager.GetMaxRuinLevel());
            Assert.Equal(10, S_AccountManager.GetSelectedRuinLevel());
        }
    }
}
