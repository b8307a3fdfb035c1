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

        private static readonly string[] CompositeParts = { "Up", "Down", "Left", "Right" };

        public InputActionAsset asset { get; }

        public S_PlayerInputActions()
        {
            asset = Build(Maps);
        }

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
                    var type = nameAndType.Length > 1 ? nameAndType[1] : "Button";
                    var action = map.AddAction(nameAndType[0], type == "Button" ? InputActionType.Button : InputActionType.Value, type);
                    for (int t = 1; t < tokens.Length; t++)
                    {
                        var parts = tokens[t].Split(',');
                        if (parts.Length == 1)
                        {
                            action.AddBinding(Path(parts[0]), Group(parts[0]));
                            continue;
                        }
                        var composite = action.AddCompositeBinding("2DVector");
                        for (int p = 0; p < parts.Length; p++)
                            composite = composite.With(CompositeParts[p], Path(parts[p]), Group(parts[p]));
                    }
                }
            }
            return asset;
        }

        private static string Path(string b) =>
            (b[0] == 'K' ? "<Keyboard>" : b[0] == 'M' ? "<Mouse>" : "<Gamepad>") + b.Substring(1);

        private static string Group(string b) => b[0] == 'G' ? "Gamepad" : "Keyboard";

        public PlayerActions Player => new PlayerActions(asset.FindActionMap("Player"));
        public MainMenuActions MainMenu => new MainMenuActions(asset.FindActionMap("MainMenu"));
        public PauseMenuActions PauseMenu => new PauseMenuActions(asset.FindActionMap("PauseMenu"));
        public IngameRewardsActions IngameRewards => new IngameRewardsActions(asset.FindActionMap("IngameRewards"));
        public IngameDialogsActions IngameDialogs => new IngameDialogsActions(asset.FindActionMap("IngameDialogs"));
        public IngamePopupActions IngamePopup => new IngamePopupActions(asset.FindActionMap("IngamePopup"));
        public ShopActions Shop => new ShopActions(asset.FindActionMap("Shop"));
        public VirtualKeyboardActions VirtualKeyboard => new VirtualKeyboardActions(asset.FindActionMap("VirtualKeyboard"));
        public RuinActions Ruin => new RuinActions(asset.FindActionMap("Ruin"));

        public struct PlayerActions
        {
            private readonly InputActionMap m;
            public PlayerActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction Movement => A(); public InputAction Attack => A(); public InputAction UseOffhand => A();
            public InputAction Swap => A(); public InputAction Interract => A(); public InputAction MouseDeltaX => A();
            public InputAction MouseDeltaY => A(); public InputAction Pause => A(); public InputAction Zoom => A();
            public InputAction Dash => A(); public InputAction TargetSelect => A(); public InputAction TargetNearest => A();
            public InputAction ShowItemRewards => A(); public InputAction ShowSkillRewards => A(); public InputAction UseActiveSkill => A();
            public static implicit operator InputActionMap(PlayerActions set) => set.m;
        }

        public struct MainMenuActions
        {
            private readonly InputActionMap m;
            public MainMenuActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction AnyInput => A(); public InputAction Return => A(); public InputAction Confirm => A();
            public InputAction RotateCharacter => A(); public InputAction Prophecies => A(); public InputAction DownButton => A();
            public InputAction UpButton => A(); public InputAction LeftButton => A(); public InputAction RightButton => A();
            public InputAction Toggle => A(); public InputAction Details => A(); public InputAction Delete => A();
            public InputAction ScrollView => A(); public InputAction PreviousSubTab => A(); public InputAction NextSubTab => A();
            public static implicit operator InputActionMap(MainMenuActions set) => set.m;
        }

        public struct PauseMenuActions
        {
            private readonly InputActionMap m;
            public PauseMenuActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction PreviousTab => A(); public InputAction NextTab => A(); public InputAction PreviousSubTab => A();
            public InputAction NextSubTab => A(); public InputAction SnapNavigate => A(); public InputAction ScrollMenus => A();
            public InputAction Confirm => A(); public InputAction Quit => A(); public InputAction Toggle => A();
            public InputAction Details => A(); public InputAction RightButton => A(); public InputAction LeftButton => A();
            public InputAction UpButton => A(); public InputAction DownButton => A(); public InputAction Resume => A();
            public static implicit operator InputActionMap(PauseMenuActions set) => set.m;
        }

        public struct IngameRewardsActions
        {
            private readonly InputActionMap m;
            public IngameRewardsActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction Selection1 => A(); public InputAction Selection2 => A(); public InputAction Selection3 => A();
            public InputAction Selection4 => A(); public InputAction Confirm => A(); public InputAction Banish => A();
            public InputAction Reroll => A(); public InputAction SelectNext => A(); public InputAction SelectPrevious => A();
            public InputAction StatsAndSkills => A(); public InputAction SnapNavigate => A(); public InputAction ScrollMenus => A();
            public InputAction Cancel => A();
            public static implicit operator InputActionMap(IngameRewardsActions set) => set.m;
        }

        public struct IngameDialogsActions
        {
            private readonly InputActionMap m;
            public IngameDialogsActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction Selection1 => A(); public InputAction Selection2 => A(); public InputAction Selection3 => A();
            public InputAction Selection4 => A(); public InputAction Continue => A();
            public static implicit operator InputActionMap(IngameDialogsActions set) => set.m;
        }

        public struct IngamePopupActions
        {
            private readonly InputActionMap m;
            public IngamePopupActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction Confirm => A(); public InputAction Cancel => A();
            public static implicit operator InputActionMap(IngamePopupActions set) => set.m;
        }

        public struct ShopActions
        {
            private readonly InputActionMap m;
            public ShopActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction Close => A(); public InputAction Confirm => A(); public InputAction LeftButton => A();
            public InputAction RightButton => A(); public InputAction UpButton => A(); public InputAction DownButton => A();
            public static implicit operator InputActionMap(ShopActions set) => set.m;
        }

        public struct VirtualKeyboardActions
        {
            private readonly InputActionMap m;
            public VirtualKeyboardActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction Up => A(); public InputAction Down => A(); public InputAction Left => A();
            public InputAction Right => A(); public InputAction Submit => A(); public InputAction Clear => A();
            public InputAction Caps => A(); public InputAction Close => A(); public InputAction Backspace => A();
            public static implicit operator InputActionMap(VirtualKeyboardActions set) => set.m;
        }

        public struct RuinActions
        {
            private readonly InputActionMap m;
            public RuinActions(InputActionMap map) { m = map; }
            private InputAction A([CallerMemberName] string name = null) => m.FindAction(name);
            public InputAction Close => A(); public InputAction UpButton => A(); public InputAction DownButton => A();
            public static implicit operator InputActionMap(RuinActions set) => set.m;
        }
    }
}
