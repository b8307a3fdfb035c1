/*
 * Checks that switching input context enables exactly one action map at a time, and that the
 * console's autocomplete works only while the console is open. Both tests start the booted game
 * with Booted.Start and then drive it either through S_InputManager or through simulated presses.
 * The Press helper holds an action for one frame and releases it for another, so the game's update
 * loop sees both the press and the release. The context test switches back to the context it
 * started in, inside a finally block, so later tests begin from the same input state.
 */
using System;
using System.Linq;
using CyroRia;
using CyroRia.Console;
using CyroRia.PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's own small types (input maps, console controls) as their users use them.</summary>
    public class OwnTypesTests
    {
        [Fact]
        public void EachInputContextEnablesExactlyItsOwnMap()
        {
            Booted.Start();
            var asset = S_InputManager.InputActions.asset;
            // Every action map the loop below visits. The last assertion checks that none of them
            // stays enabled once the walk has ended on None.
            string[] maps = { "Player", "MainMenu", "PauseMenu", "IngameRewards", "IngameDialogs", "IngamePopup", "Shop", "VirtualKeyboard", "Ruin" };
            var before = S_InputManager.CurrentContext;
            try
            {
                // A rebind leaves its action enabled whatever the context; each switch then turns the left map off whole.
                string previous = null;
                // The walk skips the first InputContext value and appends None at the end, so the
                // last switch is the one that should leave every listed map off.
                foreach (InputContext context in Enum.GetValues(typeof(InputContext)).Cast<InputContext>().Skip(1).Append(InputContext.None))
                {
                    S_InputManager.SwitchContext(context);
                    // The Ingame context owns the map named "Player". Every other context owns the
                    // map that carries its own name.
                    string map = context == InputContext.Ingame ? "Player" : context.ToString();
                    // Each action of the previous map is checked, not just the map's state, so a
                    // single action left enabled fails the test.
                    if (previous != null) Assert.DoesNotContain(asset.FindActionMap(previous).actions, a => a.enabled);
                    // None has no map of its own, so on that switch the test only checks that the
                    // previous map went off.
                    if (context != InputContext.None) Assert.All(asset.FindActionMap(map).actions, a => Assert.True(a.enabled));
                    previous = map;
                }
                Assert.DoesNotContain(maps, m => asset.FindActionMap(m).actions.Any(a => a.enabled));
            }
            finally { S_InputManager.SwitchContext(before); }
        }

        [Fact]
        public void TabCompletesACommandOnlyWhileTheConsoleIsOpen()
        {
            Booted.Start();
            var console = UnityEngine.Object.FindObjectOfType<S_Console>();
            var input = console.GetComponentInChildren<TMP_InputField>(true);
            // The console may still be open from an earlier test. It is toggled only when closed,
            // so the first half always starts with it open.
            if (!S_Console.IsOpen) Press("Console/Toggle");
            input.text = "";
            input.TypeText("createnewpro");
            // One frame lets the input field take in the typed text before autocomplete reads it.
            Host.Program.Frames(1);
            Press("Console/AutoComplete");
            Assert.Equal("createnewprofile", input.text);

            Press("Console/Toggle");
            Assert.False(S_Console.IsOpen);
            // With the console closed, the same prefix must come back unchanged from the
            // autocomplete press.
            input.text = "createnewpro";
            Press("Console/AutoComplete");
            Assert.Equal("createnewpro", input.text);
            // The field is cleared so no leftover text reaches later tests that reuse the same
            // console.
            input.text = "";
        }

        static void Press(string action)
        {
            InputSystem.Press(action);
            Host.Program.Frames(1);
            InputSystem.Release(action);
            Host.Program.Frames(1);
        }
    }
}
