/*
 * Drives the developer console through typed lines and checks what it prints and what it changes:
 * parsing, argument checks, context filtering and key bindings. Each test boots the game with
 * Booted.Start, and most create a profile first so that currency changes have an account to land
 * in. Typed compares the console text before and after a line and returns only what that line
 * added, and Stars reads the StrayStar balance back. The bindings test presses keys and advances
 * frames, with Toggle opening or closing the console between presses.
 */
using System;
using System.Reflection;
using CyroRia.Console;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Returns only the text the line appended. If the earlier text is no longer a prefix of
        /// the later text, the whole later text is returned instead, which is why callers check the
        /// result with Contains or EndsWith rather than equality.
        /// </summary>
        static string Typed(string line)
        {
            string before = Booted.ConsoleText();
            Host.Program.Run(line);
            string after = Booted.ConsoleText();
            return after.StartsWith(before) ? after.Substring(before.Length) : after;
        }

        static int Stars => S_AccountManager.GetCurrencyAmount(CurrencyType.StrayStar);

        [Fact]
        public void TypedCommandIsParsedAndRunAndItsErrorsShown()
        {
            Booted.Start();
            Host.Program.Run("createnewprofile");
            // A command that succeeds prints nothing of its own, so the output ends with the echo
            // of the typed line after its '>' prompt.
            Assert.EndsWith("\n>addcurrency StrayStar 3", Typed("addcurrency StrayStar 3"));
            Assert.Equal(3, Stars);
            // A non-integer argument is reported and the balance stays at 3, so the parse fails
            // before the command's action runs.
            Assert.Contains("Invalid argument 'abc'", Typed("addcurrency StrayStar abc"));
            Assert.Equal(3, Stars);
            Assert.EndsWith(">Command: nosuchcommand - not recognized...", Typed("nosuchcommand 1"));
            // An unknown command only prints its message and does not make the engine quit.
            Assert.False(StandInEngine.HasQuit);
        }

        [Fact]
        public void ArgumentCountAndFirstArgumentWhitelistAreChecked()
        {
            Booted.Start();
            Host.Program.Run("createnewprofile");
            Assert.Contains("Not enough arguments to execute command", Typed("addcurrency StrayStar"));
            // The whitelist is case-sensitive: 'straystar' is refused although 'StrayStar' is
            // accepted.
            Assert.Contains("only accepts certain arguments", Typed("addcurrency straystar 1"));
            // The same whitelist check refuses Random as the argument of unlockcharacter.
            Assert.Contains("only accepts certain arguments", Typed("unlockcharacter Random"));
            // None of the refused lines added any currency.
            Assert.Equal(0, Stars);

            // Commands sharing a first word: the one whose argument count fits runs.
            string ran = "";
            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.None, "tcount", "", "", () => ran += "0"));
            S_Console.RegisterCommand(new ConsoleCommand<int>(S_Console.ConsoleContext.None, "tcount X", "", "", x => ran += "1:" + x));
            Host.Program.Run("tcount");
            Host.Program.Run("tcount 4");
            // The bare line ran the command with no arguments ('0'), and the line with 4 ran the
            // int command ('1:4').
            Assert.Equal("01:4", ran);
        }

        [Fact]
        public void CommandOfAnotherContextIsIgnoredSilently()
        {
            Booted.Start();
            bool ran = false;
            // Picks whichever context the console is not in now, so the command is registered for
            // a context where it cannot run.
            var other = S_Console.Ingame ? S_Console.ConsoleContext.MainMenu : S_Console.ConsoleContext.InGame;
            S_Console.RegisterCommand(new ConsoleCommand(other, "totherplace", "", "", () => ran = true));
            // The line is only echoed: there is no 'not recognized' message, and the action does
            // not run.
            Assert.EndsWith("\n>totherplace", Typed("totherplace"));
            Assert.False(ran);
        }

        [Fact]
        public void DebugBindingsRunTheirCommandOnlyWhenEnabledAndTheConsoleIsClosed()
        {
            Booted.Start();
            Host.Program.Run("createnewprofile");
            // listbindings lists the T key as bound to adding one StrayStar.
            Assert.Contains(" addcurrency StrayStar 1 - T", Typed("listbindings"));
            // The private flag is read through reflection so that the test can start from a known
            // state.
            var enabled = typeof(S_Console).GetField("_enableBindings", BindingFlags.NonPublic | BindingFlags.Instance);
            var console = UnityEngine.Object.FindObjectOfType<S_Console>();
            bool was = (bool)enabled.GetValue(console);
            Assert.Contains("Devcommands bindings enabled: " + (was ? "OFF" : "ON"), Typed("debugbindings"));
            // debugbindings flips the flag and reports the new state. If bindings were on, the
            // call above turned them off and this second call turns them on again, so both paths
            // leave bindings ON.
            if (was) Host.Program.Run("debugbindings");

            // The console is still open after the typed commands, so the bound key adds nothing
            // yet.
            Input.PressKey(KeyCode.T);
            Host.Program.Frames(1);
            Assert.Equal(0, Stars);
            // Closing the console lets the same key press run the bound command, adding one star.
            Toggle();
            Input.PressKey(KeyCode.T);
            Host.Program.Frames(1);
            Assert.Equal(1, Stars);

            // Bindings are turned off again, so the key adds nothing even with the console closed.
            Host.Program.Run("debugbindings");
            Toggle();
            Input.PressKey(KeyCode.T);
            Host.Program.Frames(1);
            Assert.Equal(1, Stars);
        }

        /// <summary>
        /// Presses and releases the console toggle, advancing one frame after each so that the
        /// press and the release land on separate frames.
        /// </summary>
        static void Toggle()
        {
            InputSystem.Press("Console/Toggle");
            Host.Program.Frames(1);
            InputSystem.Release("Console/Toggle");
            Host.Program.Frames(1);
        }
    }
}
