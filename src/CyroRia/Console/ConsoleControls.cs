using System.Runtime.CompilerServices;
using PlayerInput;
using UnityEngine.InputSystem;

namespace CyroRia.Console
{
    /// <summary>
    /// The console's input actions, as the Input System generates them from its actions asset
    /// (one "Console" map, built with the table format of S_PlayerInputActions).
    /// </summary>
    public class ConsoleControls
    {
        public InputActionAsset asset { get; } = S_PlayerInputActions.Build(new[]
        {
            "Console|Toggle K/backquote|Submit K/enter|AutoComplete K/tab|PreviousCommand K/upArrow|NextCommand K/downArrow"
        });

        /// <summary>Ignores case: "AutoComplete" and "Autocomplete" name the same action.</summary>
        public InputAction FindAction(string actionNameOrId) => asset.FindAction(actionNameOrId);

        public void Enable() => asset.Enable();

        public struct ConsoleActions
        {
            private readonly InputActionMap _map;
            public ConsoleActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction Toggle => Action();
            public InputAction Submit => Action();
            public InputAction AutoComplete => Action();
            public InputAction PreviousCommand => Action();
            public InputAction NextCommand => Action();
        }
    }
}
