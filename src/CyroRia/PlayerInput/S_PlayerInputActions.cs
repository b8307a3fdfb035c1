using System.Runtime.CompilerServices;
using UnityEngine.InputSystem;

namespace PlayerInput
{
    /// <summary>
    /// The game's input actions, as the Input System generates them from the actions asset. The
    /// asset is built from the table below: one line per map, "|" between actions, each action as
    /// "Name[:ControlType] binding...". A binding is "K/key", "M/control" or "G/control" (keyboard,
    /// mouse, gamepad; keyboard and mouse in the "Keyboard" group, gamepad in "Gamepad"), or four
    /// comma-separated parts of an up/down/left/right composite. Every action lists its keyboard
    /// binding first and its gamepad binding last.
    /// </summary>
    public class S_PlayerInputActions
    {
        /// <summary>
        /// One entry per map: the first field is the map name and each later field is an action.
        /// Tokens are split on spaces, ':' and ',', so no name or binding may contain a space, '|',
        /// ':' or ','. Action names must match the wrapper properties below exactly, since those
        /// look actions up by their own names. For example, "Movement:Vector2 K/w,K/s,K/a,K/d
        /// G/leftStick" gives a Value action with a W/S/A/D composite and a
        /// "&lt;Gamepad&gt;/leftStick" binding.
        /// </summary>
        private static readonly string[] Maps =
        {
            "Player|Movement:Vector2 K/w,K/s,K/a,K/d G/leftStick|Attack M/leftButton G/rightTrigger|UseOffhand M/rightButton G/leftTrigger" +
                "|Swap K/q G/buttonNorth|Interract K/e G/buttonWest|MouseDeltaX:Axis M/delta/x|MouseDeltaY:Axis M/delta/y|Pause K/escape G/start" +
                "|Zoom:Axis M/scroll/y G/dpad/y|Dash K/space G/buttonSouth|TargetSelect:Vector2 G/rightStick|TargetNearest K/tab G/rightShoulder" +
                "|ShowItemRewards K/c G/leftShoulder|ShowSkillRewards K/x G/select|UseActiveSkill K/f G/buttonEast",
            "MainMenu|AnyInput K/anyKey G/start|Return K/escape G/buttonEast|Confirm K/enter G/buttonSouth|RotateCharacter:Axis G/rightStick/x" +
                "|Prophecies K/c G/select|DownButton K/downArrow G/dpad/down|UpButton K/upArrow G/dpad/up|LeftButton K/leftArrow G/dpad/left" +
                "|RightButton K/rightArrow G/dpad/right|Toggle K/tab G/buttonNorth|Details K/leftAlt G/rightTrigger|Delete K/delete G/buttonWest" +
                "|ScrollView:Vector2 M/scroll G/rightStick|PreviousSubTab K/q G/leftShoulder|NextSubTab K/e G/rightShoulder",
            "PauseMenu|PreviousTab K/q G/leftShoulder|NextTab K/e G/rightShoulder|PreviousSubTab K/z G/leftTrigger|NextSubTab K/c G/rightTrigger" +
                "|SnapNavigate:Vector2 G/leftStick|ScrollMenus:Vector2 M/scroll G/rightStick|Confirm K/enter G/buttonSouth|Quit K/x G/select" +
                "|Toggle K/tab G/buttonNorth|Details K/leftAlt G/buttonWest|RightButton K/rightArrow G/dpad/right|LeftButton K/leftArrow G/dpad/left" +
                "|UpButton K/upArrow G/dpad/up|DownButton K/downArrow G/dpad/down|Resume K/escape G/buttonEast",
            "IngameRewards|Selection1 K/1 G/buttonWest|Selection2 K/2 G/buttonNorth|Selection3 K/3 G/leftTrigger|Selection4 K/4 G/rightTrigger" +
                "|Confirm K/enter G/buttonSouth|Banish K/x G/select|Reroll K/r G/start|SelectNext K/e G/rightShoulder|SelectPrevious K/q G/leftShoulder" +
                "|StatsAndSkills K/c G/rightStickPress|SnapNavigate:Vector2 G/leftStick|ScrollMenus:Vector2 M/scroll G/rightStick|Cancel K/escape G/buttonEast",
            "IngameDialogs|Selection1 K/1 G/buttonWest|Selection2 K/2 G/buttonNorth|Selection3 K/3 G/buttonEast|Selection4 K/4 G/rightShoulder" +
                "|Continue K/space G/buttonSouth",
            "IngamePopup|Confirm K/enter G/buttonSouth|Cancel K/escape G/buttonEast",
            "Shop|Close K/escape G/buttonEast|Confirm K/enter G/buttonSouth|LeftButton K/leftArrow G/dpad/left|RightButton K/rightArrow G/dpad/right" +
                "|UpButton K/upArrow G/dpad/up|DownButton K/downArrow G/dpad/down",
            "VirtualKeyboard|Up K/upArrow G/dpad/up|Down K/downArrow G/dpad/down|Left K/leftArrow G/dpad/left|Right K/rightArrow G/dpad/right" +
                "|Submit K/enter G/buttonSouth|Clear K/delete G/buttonNorth|Caps K/capsLock G/leftShoulder|Close K/escape G/buttonEast|Backspace K/backspace G/buttonWest",
            "Ruin|Close K/escape G/buttonEast|UpButton K/upArrow G/dpad/up|DownButton K/downArrow G/dpad/down",
        };

        /// <summary>
        /// Part names are assigned by position, so the comma list in the table must run up, down,
        /// left, right. A fifth part would index past the end of this array and throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] CompositeParts = { "Up", "Down", "Left", "Right" };

        /// <summary>
        /// Each instance builds its own asset, so enabling or disabling actions on one instance
        /// leaves other instances untouched.
        /// </summary>
        public InputActionAsset asset { get; }

        public S_PlayerInputActions()
        {
            asset = Build(Maps);
        }

        /// <summary>
        /// Builds every map, action and binding from the table format described above. Maps and
        /// actions are added in table order.
        /// </summary>
        internal static InputActionAsset Build(string[] maps)
        {
            var asset = new InputActionAsset();
            foreach (var line in maps)
            {
                var actions = line.Split('|');
                var map = asset.AddActionMap(actions[0]);
                for (int a = 1; a < actions.Length; a++)
                {
                    var tokens = actions[a].Split(' ');
                    var nameAndType = tokens[0].Split(':');
                    // Without a ":Type" suffix an action is a Button. Any suffix, such as "Axis"
                    // or "Vector2", makes it a Value action.
                    var type = nameAndType.Length > 1 ? nameAndType[1] : "Button";
                    var action = map.AddAction(nameAndType[0], type == "Button" ? InputActionType.Button : InputActionType.Value, type);
                    // Tokens become bindings in the order written, so binding indices follow the
                    // table: keyboard or mouse first, gamepad last.
                    for (int t = 1; t < tokens.Length; t++)
                    {
                        var parts = tokens[t].Split(',');
                        // A token without a comma is a single binding. One with commas is always
                        // treated as a composite.
                        if (parts.Length == 1)
                        {
                            action.AddBinding(Path(parts[0]), Group(parts[0]));
                            continue;
                        }
                        // Every comma list becomes a 2DVector composite, so comma lists only fit
                        // Vector2 actions.
                        var composite = action.AddCompositeBinding("2DVector");
                        for (int p = 0; p < parts.Length; p++)
                            composite = composite.With(CompositeParts[p], Path(parts[p]), Group(parts[p]));
                    }
                }
            }
            return asset;
        }

        /// <summary>
        /// The first character picks the device and the rest is kept as the control path. "K/w"
        /// gives "&lt;Keyboard&gt;/w", "M/delta/x" gives "&lt;Mouse&gt;/delta/x", and any letter
        /// other than K or M gives "&lt;Gamepad&gt;". An empty token throws on binding[0].
        /// </summary>
        private static string Path(string binding) =>
            (binding[0] == 'K' ? "<Keyboard>" : binding[0] == 'M' ? "<Mouse>" : "<Gamepad>") + binding.Substring(1);

        /// <summary>
        /// Everything that isn't 'G', mouse included, goes into the "Keyboard" group, so keyboard
        /// and mouse form one binding group.
        /// </summary>
        private static string Group(string binding) => binding[0] == 'G' ? "Gamepad" : "Keyboard";

        /// <summary>
        /// Each access makes a new wrapper and looks the map up by name. The string must match the
        /// first field of a table line; otherwise FindActionMap gives null and every action
        /// property of the wrapper throws NullReferenceException.
        /// </summary>
        public PlayerActions Player => new PlayerActions(asset.FindActionMap("Player"));
        public MainMenuActions MainMenu => new MainMenuActions(asset.FindActionMap("MainMenu"));
        public PauseMenuActions PauseMenu => new PauseMenuActions(asset.FindActionMap("PauseMenu"));
        public IngameRewardsActions IngameRewards => new IngameRewardsActions(asset.FindActionMap("IngameRewards"));
        public IngameDialogsActions IngameDialogs => new IngameDialogsActions(asset.FindActionMap("IngameDialogs"));
        public IngamePopupActions IngamePopup => new IngamePopupActions(asset.FindActionMap("IngamePopup"));
        public ShopActions Shop => new ShopActions(asset.FindActionMap("Shop"));
        public VirtualKeyboardActions VirtualKeyboard => new VirtualKeyboardActions(asset.FindActionMap("VirtualKeyboard"));
        public RuinActions Ruin => new RuinActions(asset.FindActionMap("Ruin"));

        /// <summary>
        /// Thin view over one map that holds nothing but the map reference. default(PlayerActions)
        /// has a null map, so its properties throw. The other wrapper structs below follow the same
        /// pattern for their own table lines.
        /// </summary>
        public struct PlayerActions
        {
            private readonly InputActionMap _map;
            public PlayerActions(InputActionMap map)
            {
                _map = map;
            }

            /// <summary>
            /// CallerMemberName passes in the calling property's name, so renaming a property
            /// without renaming its table entry makes that property return null. Each call runs a
            /// name search in the map, so callers that read an action every frame may prefer to
            /// keep the InputAction.
            /// </summary>
            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction Movement => Action();
            public InputAction Attack => Action();
            public InputAction UseOffhand => Action();
            public InputAction Swap => Action();
            public InputAction Interract => Action();
            public InputAction MouseDeltaX => Action();
            public InputAction MouseDeltaY => Action();
            public InputAction Pause => Action();
            public InputAction Zoom => Action();
            public InputAction Dash => Action();
            public InputAction TargetSelect => Action();
            public InputAction TargetNearest => Action();
            public InputAction ShowItemRewards => Action();
            public InputAction ShowSkillRewards => Action();
            public InputAction UseActiveSkill => Action();
            /// <summary>
            /// Lets the wrapper go wherever an InputActionMap is expected, for example to enable or
            /// disable the whole map.
            /// </summary>
            public static implicit operator InputActionMap(PlayerActions set) => set._map;
        }

        public struct MainMenuActions
        {
            private readonly InputActionMap _map;
            public MainMenuActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction AnyInput => Action();
            public InputAction Return => Action();
            public InputAction Confirm => Action();
            public InputAction RotateCharacter => Action();
            public InputAction Prophecies => Action();
            public InputAction DownButton => Action();
            public InputAction UpButton => Action();
            public InputAction LeftButton => Action();
            public InputAction RightButton => Action();
            public InputAction Toggle => Action();
            public InputAction Details => Action();
            public InputAction Delete => Action();
            public InputAction ScrollView => Action();
            public InputAction PreviousSubTab => Action();
            public InputAction NextSubTab => Action();
            public static implicit operator InputActionMap(MainMenuActions set) => set._map;
        }

        /// <summary>
        /// Names such as Confirm or PreviousSubTab repeat across maps without clashing, because
        /// each wrapper searches only its own map.
        /// </summary>
        public struct PauseMenuActions
        {
            private readonly InputActionMap _map;
            public PauseMenuActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction PreviousTab => Action();
            public InputAction NextTab => Action();
            public InputAction PreviousSubTab => Action();
            public InputAction NextSubTab => Action();
            public InputAction SnapNavigate => Action();
            public InputAction ScrollMenus => Action();
            public InputAction Confirm => Action();
            public InputAction Quit => Action();
            public InputAction Toggle => Action();
            public InputAction Details => Action();
            public InputAction RightButton => Action();
            public InputAction LeftButton => Action();
            public InputAction UpButton => Action();
            public InputAction DownButton => Action();
            public InputAction Resume => Action();
            public static implicit operator InputActionMap(PauseMenuActions set) => set._map;
        }

        public struct IngameRewardsActions
        {
            private readonly InputActionMap _map;
            public IngameRewardsActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction Selection1 => Action();
            public InputAction Selection2 => Action();
            public InputAction Selection3 => Action();
            public InputAction Selection4 => Action();
            public InputAction Confirm => Action();
            public InputAction Banish => Action();
            public InputAction Reroll => Action();
            public InputAction SelectNext => Action();
            public InputAction SelectPrevious => Action();
            public InputAction StatsAndSkills => Action();
            public InputAction SnapNavigate => Action();
            public InputAction ScrollMenus => Action();
            public InputAction Cancel => Action();
            public static implicit operator InputActionMap(IngameRewardsActions set) => set._map;
        }

        public struct IngameDialogsActions
        {
            private readonly InputActionMap _map;
            public IngameDialogsActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction Selection1 => Action();
            public InputAction Selection2 => Action();
            public InputAction Selection3 => Action();
            public InputAction Selection4 => Action();
            public InputAction Continue => Action();
            public static implicit operator InputActionMap(IngameDialogsActions set) => set._map;
        }

        public struct IngamePopupActions
        {
            private readonly InputActionMap _map;
            public IngamePopupActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction Confirm => Action();
            public InputAction Cancel => Action();
            public static implicit operator InputActionMap(IngamePopupActions set) => set._map;
        }

        public struct ShopActions
        {
            private readonly InputActionMap _map;
            public ShopActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction Close => Action();
            public InputAction Confirm => Action();
            public InputAction LeftButton => Action();
            public InputAction RightButton => Action();
            public InputAction UpButton => Action();
            public InputAction DownButton => Action();
            public static implicit operator InputActionMap(ShopActions set) => set._map;
        }

        public struct VirtualKeyboardActions
        {
            private readonly InputActionMap _map;
            public VirtualKeyboardActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction Up => Action();
            public InputAction Down => Action();
            public InputAction Left => Action();
            public InputAction Right => Action();
            public InputAction Submit => Action();
            public InputAction Clear => Action();
            public InputAction Caps => Action();
            public InputAction Close => Action();
            public InputAction Backspace => Action();
            public static implicit operator InputActionMap(VirtualKeyboardActions set) => set._map;
        }

        public struct RuinActions
        {
            private readonly InputActionMap _map;
            public RuinActions(InputActionMap map)
            {
                _map = map;
            }

            private InputAction Action([CallerMemberName] string name = null) => _map.FindAction(name);

            public InputAction Close => Action();
            public InputAction UpButton => Action();
            public InputAction DownButton => Action();
            public static implicit operator InputActionMap(RuinActions set) => set._map;
        }
    }
}
