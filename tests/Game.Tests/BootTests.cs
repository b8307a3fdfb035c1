/*
 * Checks start-up on the shared boot. The console answers "help". The game-flow object carries
 * each manager, Steam is not initialized, the run-data file is written to the data folder and
 * analytics collection has started. The last test goes through the run-data manager's four load
 * paths on a folder of its own: create, load, replace a corrupt file, and drop an invalid entry.
 * It points Application.persistentDataPath at a temp folder and restores it in finally, so the
 * shared boot's data folder is left as it was.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using CyroRia;
using CyroRia.Console;
using CyroRia.PlayerInput;
using Unity.Services.Analytics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootsAndAnswersAConsoleCommand()
        {
            Booted.Start();
            Host.Program.Run("help");
            // Booted.ConsoleText reads the console's private text field by reflection, so the help
            // listing is checked as it was printed.
            Assert.Contains("createnewprofile - Creates new profile and switches to it.", Booted.ConsoleText());
        }

        [Fact]
        public void GameFlowStartsEveryManagerWithoutSteam()
        {
            Booted.Start();
            var flow = Object.FindObjectOfType<S_GameFlow>();
            Assert.NotNull(flow);
            Assert.False(S_GameFlow.SteamInitialized);
            Assert.False(StandInEngine.HasQuit);
            Assert.NotNull(flow.GetComponentInChildren<S_Console>(true));
            Assert.NotNull(flow.GetComponent<S_InputManager>());
            Assert.NotNull(flow.GetComponent<S_AccountManager>());
            // The static accessor must return this same component, not a second manager.
            Assert.Same(flow.GetComponent<S_RunDataManager>(), S_GameFlow.RunDataManager);
            Assert.NotNull(S_GameFlow.RunDataManager.RunData);
            // Booted.Data is the temp folder that the host was started on.
            Assert.True(File.Exists(Path.Combine(Booted.Data, "smplrpg_rundata.gd")));
            Assert.True(AnalyticsService.Instance.DataCollectionStarted);
        }

        [Fact]
        public void RunDataIsCreatedThenLoadedAndACorruptFileIsReplaced()
        {
            Booted.Start();
            string data = Application.persistentDataPath;
            string other = Path.Combine(Path.GetTempPath(), "game-tests-rundata-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(other);
            var go = new GameObject("RunDataCheck");
            try
            {
                // The path is redirected before any Init here, so every file below is created in
                // the temp folder.
                Application.persistentDataPath = other;
                string file = Path.Combine(other, "smplrpg_rundata.gd");
                // With no file there yet, the first Init creates one. Its size is kept as the size
                // of an empty history.
                go.AddComponent<S_RunDataManager>().Init();
                Assert.True(File.Exists(file));
                long created = new FileInfo(file).Length;

                // Each AddComponent makes a new manager on the same object, and each Init reads
                // the file afresh. This one must load the file without rewriting it.
                var loaded = go.AddComponent<S_RunDataManager>();
                loaded.Init();
                Assert.Empty(loaded.RunData.Cache);
                Assert.Equal(created, new FileInfo(file).Length);

                // The text is not a serialized history. Init must report no history and write a
                // fresh file of the empty size in its place.
                File.WriteAllText(file, "not a run history");
                var replaced = go.AddComponent<S_RunDataManager>();
                replaced.Init();
                Assert.False(replaced.RunHistoryExists);
                Assert.Equal(created, new FileInfo(file).Length);

                // An entry missing its texts is dropped on load and the shorter history written in place of the file.
                var valid = new S_RunData { RunDate = "", CharacterName = "", CharacterClass = "", CharacterLevel = "", CharacterXP = "", TotalXP = "",
                    XPToLevelUp = "", RunTime = "", EnemiesSlain = "", TotalCrossings = "", LastEquippedWeapon = "", AttackDamageDone = "", AttackKillCount = "",
                    Skills = new List<S_RunSkillData>() };
                // Writes a cache holding the valid entry and a default S_RunData whose texts are
                // unset, using the same BinaryFormatter format.
                using (var stream = File.Create(file))
                    new BinaryFormatter().Serialize(stream, new S_RunDataCache { Cache = new List<S_RunData> { valid, new S_RunData() } });
                long withBroken = new FileInfo(file).Length;
                go.AddComponent<S_RunDataManager>().Init();
                // A smaller file shows that the invalid entry was removed and the history written
                // back.
                Assert.True(new FileInfo(file).Length < withBroken);
                var validated = go.AddComponent<S_RunDataManager>();
                validated.Init();
                // Loading again finds only the valid entry.
                Assert.Single(validated.RunData.Cache);
            }
            finally
            {
                Application.persistentDataPath = data;
                // Destroys the object together with all the managers added to it.
                Object.DestroyImmediate(go);
            }
        }
    }
}
