using System;
using System.IO;
using CyroRia.Console;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>The game started once through the host's scene 0 on a fresh data folder; the engine is one per process.</summary>
    public static class Booted
    {
        static bool _started;
        public static string Data { get; private set; }

        public static void Start()
        {
            if (_started) return;
            _started = true;
            Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Host.Program.Start(Data, 0);
            // The test runner's command line has no "-console": allow the console as that argument does.
            var console = UnityEngine.Object.FindObjectOfType<S_Console>();
            typeof(S_Console).GetField("_consoleAllowed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(console, true);
            Host.Program.Wait(2);
        }

        /// <summary>Loads scene N (0 the main menu, 1 the run) the way the game does and runs its first seconds.</summary>
        public static void Scene(int index, float seconds = 2)
        {
            Start();
            UnityEngine.SceneManagement.SceneManager.LoadScene(index);
            Host.Program.Wait(seconds);
        }

        public static string ConsoleText()
        {
            var console = UnityEngine.Object.FindObjectOfType<S_Console>();
            var field = typeof(S_Console).GetField("consoleText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return ((TMP_Text)field.GetValue(console)).text;
        }
    }
}
