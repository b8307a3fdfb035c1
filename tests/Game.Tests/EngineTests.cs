using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CyroRia;
using CyroRia.Console;
using CyroRia.MainMenu;
using CyroRia.UI;
using CyroRia.VFX;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The engine behaviours the game rests on, shown through the game's own results.</summary>
    public class EngineTests
    {
        static FieldInfo FieldOf(System.Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new System.MissingFieldException(name);
        }

        static T Field<T>(object o, string name) => (T)FieldOf(o.GetType(), name).GetValue(o);
        static void Set(object o, string name, object value) => FieldOf(o.GetType(), name).SetValue(o, value);

        [Fact]
        public void SceneStartReadsWhatAwakeMadeAndTheScaledWaitHoldsWhilePaused()
        {
            Booted.Start();
            Time.timeScale = 0;
            try
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);
                var manager = Object.FindObjectOfType<S_MM_Manager>();
                var steam = Field<TMP_Text>(manager, "_steamStatusWarningText");
                // The load ran every Awake (the manager's Awake makes sure S_GameFlow exists); Start waits for the first frame,
                // where it reads S_GameFlow.SteamInitialized.
                Assert.True(string.IsNullOrEmpty(steam.text));
                Host.Program.Frames(1);
                Assert.Equal("Steam API not initialized!", steam.text);
                Host.Program.Wait(2);
                // LateStartIE waits WaitForSeconds(1) on scaled time: two real seconds at time scale 0 do not end it.
                Assert.Null(Field<object>(manager, "_stateDisplays"));
                Time.timeScale = 1;
                Host.Program.Wait(1.1f);
                Assert.NotNull(Field<object>(manager, "_stateDisplays"));
            }
            finally { Time.timeScale = 1; }
        }

        [Fact]
        public void TheInstantiatedConsoleWorksOnItsOwnPartsNotThePrefabs()
        {
            Booted.Start();
            var console = Object.FindObjectOfType<S_Console>();
            var prefab = Resources.Load<GameObject>("Console/Console").GetComponent<S_Console>();
            Assert.Same(Object.FindObjectOfType<S_GameFlow>().transform, console.transform.parent);
            var text = Field<TMP_Text>(console, "consoleText");
            var prefabText = Field<TMP_Text>(prefab, "consoleText");
            Assert.True(text.transform.IsChildOf(console.transform));
            Assert.True(prefabText.transform.IsChildOf(prefab.transform));
            var logs = Field<S_ConsoleLogButton>(console, "logButton");
            Assert.True(Field<Component>(logs, "button").transform.IsChildOf(console.transform));

            Host.Program.Run("help");
            Assert.Contains("createnewprofile - Creates new profile", text.text);
            Assert.DoesNotContain("createnewprofile", prefabText.text);
        }

        [Fact]
        public void DestroyedSingletonsReadAsNullInTheGamesChecks()
        {
            Booted.Scene(0);
            var old = S_FMOD_MM_AudioSettings.instance;
            Assert.True(old != null);
            var logged = new List<string>();
            Application.LogCallback log = (message, stack, type) => logged.Add(message);
            Application.logMessageReceived += log;
            try { Booted.Scene(0); }
            finally { Application.logMessageReceived -= log; }
            // The old scene's instance is destroyed: it compares equal to null, so the new one's Start sees no other copy.
            Assert.True(old == null);
            Assert.False(old is null);
            Assert.True(S_FMOD_MM_AudioSettings.instance != null);
            Assert.DoesNotContain(logged, m => m.StartsWith("Found more than one Fmod Audio Settings"));

            var go = new GameObject("VFXManager");
            var vfx = go.AddComponent<S_VFXManager>();
            Set(vfx, "VFXPrefabs", new GameObject[0]);
            foreach (var prefab in new[] { "XPDropPrefab", "GoldDropPrefab", "ItemDropPrefab", "QuestBubblePrefab" })
                Set(vfx, prefab, StandInEngine.NewPrefab(prefab));
            Set(vfx, "BurningTemplateMaterial", new Material(Shader.Find("Standard")));
            vfx.Init();
            Assert.NotNull(S_VFXManager.GetStatusMaterialInstance(StatusEffect.Burning));
            Object.Destroy(go);
            Host.Program.Frames(1);
            Assert.Null(S_VFXManager.GetStatusMaterialInstance(StatusEffect.Burning));
        }

        [Fact]
        public void ASettingWrittenByTheGameIsReadBackFromTheFileOnTheNextStart()
        {
            var s = OpenGraphics();
            try
            {
                bool vsync = PlayerPrefs.GetInt("VSync") == 1;
                Host.Program.Run("/click VSync");
                s.LeaveState();
                PlayerPrefs.Save(); // as the engine does when the game quits

                // Another data folder reads another file; coming back reads the saved file again.
                string data = Application.persistentDataPath;
                Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + System.Guid.NewGuid().ToString("N"));
                Assert.False(PlayerPrefs.HasKey("VSync"));
                Application.persistentDataPath = data;

                s = OpenGraphics();
                Assert.Equal(!vsync, Field<GameObject>(Field<S_MM_ToggleButton>(s, "_vsyncEnabled"), "checkboxIndicator").activeSelf);
            }
            finally { s.LeaveState(); }
        }

        static S_MM_Settings OpenGraphics()
        {
            Time.timeScale = 1;
            Booted.Scene(0);
            var s = Object.FindObjectOfType<S_MM_Settings>();
            s.EnterState();
            s.SwitchPanel((int)SettingsCategory.Graphics);
            Host.Program.Frames(1);
            return s;
        }
    }
}
