// Scene 0's settings screen as the scene file holds it: S_MM_Settings, its controls, the Controls tab's binding entries,
// and the UnityEvent wiring that the code leaves to the scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using CyroRia;
using CyroRia.MainMenu;
using CyroRia.PlayerInput;
using CyroRia.UI;
using I2.Loc;
using PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The project's input actions asset, which the binding entries' action references point into.
        static S_PlayerInputActions _actionsAsset;
        /// <summary>
        /// Each entry names an action in the "Player" map. A number after the colon is the keyboard
        /// binding index, so "Movement:3" picks binding 3 of Movement; entries without one use
        /// index 0. The order of these 13 entries sets rows 0 to 12.
        /// </summary>
        static readonly string[] RebindActions = { "Movement:1", "Movement:2", "Movement:3", "Movement:4", "Attack", "UseOffhand", "Swap",
            "Interract", "Dash", "TargetNearest", "ShowItemRewards", "ShowSkillRewards", "UseActiveSkill" };

        static partial void SettingsScreen(Transform root)
        {
            var settings = Add<S_MM_Settings>("Settings", root);
            // The holder starts inactive at row 0 and is the screen's _holder; all controls are
            // built under it.
            var holder = Node("Holder", settings.transform, 0, false).AddComponent<S_UI_FadeInOut>();
            Set(settings, "_holder", holder);
            SettingsControls(settings, holder.transform);
            var manager = (S_MM_Manager)_shared[typeof(S_MM_Manager)];
            holder.AddOnHideListener(manager.GoToMainMenu); // scene: the settings holder's hide event returns to the main menu
            var audio = Add<S_FMOD_MM_AudioSettings>("MenuAudioSettings", root);
            // The audio settings keep the settings screen's GameObject. The VCA and snapshot paths
            // are FMOD path strings, each group set in one tuple assignment.
            audio.settingsGameObject = settings.gameObject;
            (audio.masterVCA, audio.musicVCA, audio.sfxVCA, audio.ambienceVCA) = ("vca:/Master", "vca:/Music", "vca:/SFX", "vca:/Ambience");
            (audio.allSoundOffSnapshot, audio.musicOffSnapshot, audio.sfxOffSnapshot, audio.ambiencesOffSnapshot) =
                (Ev("snapshot:/AllSoundOff"), Ev("snapshot:/MusicOff"), Ev("snapshot:/SFXOff"), Ev("snapshot:/AmbiencesOff"));
        }

        /// <summary>The pause menu's settings canvas, the prefab that S_UI_IngameUI.IngameSettingsCanvasPrefab names: its
        /// S_MM_Settings has no _holder of its own (the pause menu's input then drives it).</summary>
        public static GameObject IngameSettingsPrefab()
        {
            // The canvas root carries the display, while its inactive holder carries both the
            // settings object and the controls.
            var prefab = StandInEngine.NewPrefab("IngameSettingsCanvas");
            var holder = Node("Holder", prefab.transform, 0, false);
            var settings = Node("Settings", holder.transform).AddComponent<S_MM_Settings>();
            SettingsControls(settings, holder.transform);
            // _holder is cleared after SettingsControls, whose last step is Wire(settings), so the
            // null set here is what the prefab keeps.
            Set(settings, "_holder", null);
            var display = prefab.AddComponent<S_UI_IngameSettingsDisplay>();
            // The fade component is added to the holder only after the controls exist under it,
            // and it belongs to the display, not to the settings.
            Set(display, "_holder", holder.AddComponent<S_UI_FadeInOut>());
            Set(display, "_settings", settings);
            return prefab;
        }

        /// <summary>The screen's controls under holder, for the main menu and the pause menu.</summary>
        internal static void SettingsControls(S_MM_Settings settings, Transform holder)
        {
            // The main content and the nav bar sit side by side under holder, both at row 0.
            var main = Node("Main", holder).AddComponent<S_UI_FadeInOut>();
            Set(settings, "_mainHolder", main);
            var nav = Node("NavBar", holder).AddComponent<S_UI_SettingsNavBar>();
            Set(settings, "_navBar", nav);
            var panels = new Transform[4];
            var categories = new SettingsElement[4];
            // One panel and one tab per SettingsCategory value 0 to 3. Tabs are spaced 200 apart
            // along x (0, 200, 400, 600), so they form a row.
            for (int i = 0; i < 4; i++)
            {
                var category = (SettingsCategory)i;
                panels[i] = Node(category.ToString(), main.transform).transform;
                var tab = Node(category + "Tab", nav.transform, 0, true, 200 * i).AddComponent<S_UI_SettingsNavButton>();
                tab.Button = tab.gameObject.AddComponent<Button>();
                Wire(tab);
                categories[i] = new SettingsElement { element = panels[i].gameObject, button = tab, category = category };
            }
            Set(settings, "_settingsCategories", categories);

            // Panels 0 to 2 are taken as gameplay, graphics and sound by position, and panel 3
            // gets the controls, so this follows SettingsCategory's order.
            Transform gameplay = panels[0], graphics = panels[1], sound = panels[2];
            string[] gameplayToggles = { "_showHealthBarEnabled", "_controllerVibration", "_damageNumbersEnabled", "_damageNumbers_DamageDealt",
                "_damageNumbers_DamageTaken", "_damageNumbers_Heals", "_damageNumbers_XP", "_autoAttack" };
            // Each gameplay toggle is named after its field, which Node trims: "_autoAttack"
            // becomes "autoAttack" at row 7, y = -420.
            for (int i = 0; i < gameplayToggles.Length; i++)
                Set(settings, gameplayToggles[i], Toggle(gameplay, gameplayToggles[i], i));

            Set(settings, "_resolutionButton", MenuButton<S_MM_Button>(graphics, "Resolution", 0));
            Set(settings, "_displayModeButton", MenuButton<S_MM_Button>(graphics, "DisplayMode", 1));
            Set(settings, "_limitFPS", Toggle(graphics, "LimitFPS", 2));
            // Graphics rows: resolution 0, display mode 1, limit FPS 2, the seven caps 3 to 9,
            // VSync 10, post-processing 11 to 15. FPS144 is index 6, so it lands on row 9.
            int[] caps = { 30, 40, 50, 60, 100, 120, 144 };
            // Array.IndexOf gives each cap's position, which works because the caps are distinct.
            Set(settings, "_fpsLimits", Array.ConvertAll(caps, c => Toggle(graphics, "FPS" + c, 3 + Array.IndexOf(caps, c))));
            Set(settings, "_vsyncEnabled", Toggle(graphics, "VSync", 10));
            string[] ppToggles = { "_postProcessingEnabled", "_postProcessing_Bloom", "_postProcessing_AmbientOcclusion", "_postProcessing_Vignette",
                "_postProcessing_ColorGrading" };
            for (int i = 0; i < ppToggles.Length; i++)
                Set(settings, ppToggles[i], Toggle(graphics, ppToggles[i], 11 + i));
            Set(settings, "_resolutionLabel", Node("ResolutionLabel", graphics).AddComponent<TextMeshProUGUI>());
            // The display mode label carries both a text and a Localize, and the Localize is what
            // the screen stores.
            var modeLabel = Node("DisplayModeLabel", graphics);
            modeLabel.AddComponent<TextMeshProUGUI>();
            Set(settings, "_displayModeLabel", modeLabel.AddComponent<Localize>());

            var resolutions = Node("Resolutions", holder);
            Set(settings, "_resolutionsHolder", resolutions);
            Set(settings, "_resolutionsContentHolder", Node("Content", resolutions.transform).transform);
            // The resolution option prefab has a text child and an S_MM_Button whose _button is
            // its own Button, set before Wire.
            var option = StandInEngine.NewPrefab("ResolutionOption");
            Node("Label", option.transform).AddComponent<TextMeshProUGUI>();
            var optionButton = option.AddComponent<S_MM_Button>();
            Set(optionButton, "_button", option.AddComponent<Button>());
            Wire(optionButton);
            Set(settings, "_resolutionsOptionsPrefab", option);

            var modes = Node("DisplayModes", holder);
            Set(settings, "_displayModeHolder", modes);
            string[] modeTerms = { "FullScreen", "FullScreenWindow", "MaximizedWindow", "Windowed" };
            Set(settings, "_displayModeButtons", Array.ConvertAll(modeTerms, term =>
            {
                // Four mode buttons at rows 0 to 3 in term order. Each label's term is built from
                // its term, such as "MainMenu/Graphics_ScreenMode_Windowed".
                var b = MenuButton<S_MM_Button>(modes.transform, "Mode_" + term, Array.IndexOf(modeTerms, term));
                var label = Node("Label", b.transform);
                label.AddComponent<TextMeshProUGUI>();
                label.AddComponent<Localize>().mTerm = "MainMenu/Graphics_ScreenMode_" + term;
                return b;
            }));

            // The changed-settings box starts inactive; confirm and revert are rows 0 and 1 inside
            // it.
            var changed = Node("DisplaySettingsChanged", holder, 0, false);
            Set(settings, "_displaySettingsChangedHolder", changed);
            Set(settings, "_displaySettingsConfirmButton", MenuButton<S_MM_Button>(changed.transform, "ConfirmDisplaySettings", 0));
            Set(settings, "_displaySettingsRevertButton", MenuButton<S_MM_Button>(changed.transform, "RevertDisplaySettings", 1));
            Set(settings, "_displaySettingsChangedBGButton", Node("DisplaySettingsChangedBG", changed.transform).AddComponent<Button>());
            Set(settings, "_displaySettingsChangedTimerLabel", Node("Timer", changed.transform).AddComponent<TextMeshProUGUI>());

            string[] soundToggles = { "_soundEnabled", "_sound_Music", "_sound_Ambience", "_sound_Effects" };
            // Sound toggles take rows 0 to 3, and the four sliders follow at rows 4 to 7.
            for (int i = 0; i < soundToggles.Length; i++)
                Set(settings, soundToggles[i], Toggle(sound, soundToggles[i], i));
            string[] sliders = { "_masterSlider", "_musicSlider", "_ambienceSlider", "_sfxSlider" };
            for (int i = 0; i < sliders.Length; i++)
                Set(settings, sliders[i], Slider(sound, sliders[i], 4 + i));

            // The Controls tab is built in panel 3, and Wire(settings) runs last, after every
            // field above is set.
            Set(settings, "inputBinding", InputBindings(panels[3]));
            Wire(settings);
        }

        static S_MM_InputBinding InputBindings(Transform panel)
        {
            // The actions asset is made once and reused by later calls, so the entries of both
            // menus refer into the same asset.
            _actionsAsset ??= new S_PlayerInputActions();
            var binding = Node("InputBinding", panel).AddComponent<S_MM_InputBinding>();
            var nav = Node("KeybindingNavBar", panel).AddComponent<S_UI_KeybindingNavBar>();
            Set(binding, "_bindingNavBar", nav);
            var holders = new GameObject[2];
            var lists = new List<S_InputBindings_Keyboard>[2];
            var elements = new KeyBindingElement[2];
            // d = 0 builds the keyboard list and d = 1 the gamepad list. Each gets a holder, a tab
            // offset 200 in x, and one entry per RebindActions item.
            for (int d = 0; d < 2; d++)
            {
                var category = (KeybindingCategory)d;
                holders[d] = Node(category + "Bindings", panel);
                var tab = Node(category + "BindingsTab", nav.transform, 0, true, 200 * d).AddComponent<S_UI_InputBindingNavButton>();
                tab.Button = tab.gameObject.AddComponent<Button>();
                Wire(tab);
                elements[d] = new KeyBindingElement { element = holders[d], button = tab, category = category };
                lists[d] = new List<S_InputBindings_Keyboard>();
                for (int i = 0; i < RebindActions.Length; i++)
                {
                    var parts = RebindActions[i].Split(':');
                    // The action is looked up by "Player/" plus the part before the colon, so
                    // "Movement:2" finds "Player/Movement".
                    var action = _actionsAsset.asset.FindAction("Player/" + parts[0]);
                    // Entry names get a per-device prefix and ":" becomes "_", giving for example
                    // "Key_Movement_1" or "Pad_Attack"; rows follow the list order.
                    var entry = MenuButton<S_MM_Button>(holders[d].transform, (d == 0 ? "Key_" : "Pad_") + RebindActions[i].Replace(':', '_'), i);
                    var element = entry.gameObject.AddComponent<S_InputBindings_Keyboard>();
                    Set(element, "actionReference", InputActionReference.Create(action));
                    // The mouse is left allowed only for Attack and UseOffhand.
                    Set(element, "excludeMouse", parts[0] != "Attack" && parts[0] != "UseOffhand");
                    // Gamepad entries take the action's last binding (Count - 1). Keyboard entries
                    // take the index after the colon, or 0, so "Dash" gives 0.
                    Set(element, "selectedBinding", d == 1 ? action.bindings.Count - 1 : parts.Length > 1 ? int.Parse(parts[1]) : 0);
                    Set(element, "requiredDevice", d == 0 ? Device.Keyboard : Device.GamePad);
                    Set(element, "rebindButton", entry);
                    Wire(element);
                    lists[d].Add(element);
                }
            }
            Set(binding, "keyboardHolder", holders[0]);
            Set(binding, "gamepadHolder", holders[1]);
            Set(binding, "keyboardInputBindings", lists[0]);
            Set(binding, "gamepadInputBindings", lists[1]);
            Set(binding, "_keybindingCategories", elements);
            // The reset button sits under the panel at row 13, one past the last entry row, 12, so
            // its y is -780.
            var reset = MenuButton<S_MM_Button>(panel, "ResetBindings", RebindActions.Length);
            Set(binding, "resetBindingsButton", reset);
            reset.Button.onClick.AddListener(binding.ResetBindings); // scene: the reset button's onClick calls S_MM_InputBinding.ResetBindings
            return binding;
        }

        /// <summary>A UI object laid out in a column (rows 60 apart) so that the screen's nearest-button navigation finds its neighbours.</summary>
        static GameObject Node(string name, Transform parent, int row = 0, bool active = true, float x = 0)
        {
            // The object is created with a RectTransform, and leading underscores are trimmed from
            // its name.
            var go = new GameObject(name.TrimStart('_'), typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // Local y is -60 per row and x is as given, so row 3 with x 200 sits at (200, -180).
            go.transform.localPosition = new Vector3(x, -60 * row, 0);
            go.SetActive(active);
            return go;
        }

        static T MenuButton<T>(Transform parent, string name, int row) where T : S_MM_Button
        {
            var go = Node(name, parent, row);
            // The Button is added before T and stored in _button before Wire, so Wire finds it
            // set.
            var button = go.AddComponent<Button>();
            var b = go.AddComponent<T>();
            Set(b, "_button", button);
            if (b is S_MM_ToggleButton) Set(b, "cg", go.AddComponent<CanvasGroup>()); // scene: a toggle greys through the canvas group on its button
            Wire(b);
            return b;
        }

        static S_MM_ToggleButton Toggle(Transform parent, string name, int row)
        {
            var toggle = MenuButton<S_MM_ToggleButton>(parent, name, row);
            toggle.Button.onClick.AddListener(toggle.Toggle); // scene: the toggle's Button.onClick calls S_MM_ToggleButton.Toggle
            return toggle;
        }

        static S_MM_Slider Slider(Transform parent, string name, int row)
        {
            var s = MenuButton<S_MM_Slider>(parent, name, row);
            // Range 0 to 10 in whole steps gives eleven positions.
            s.Slider.minValue = 0;
            s.Slider.maxValue = 10;
            s.Slider.wholeNumbers = true;
            // scene: Slider.onValueChanged calls S_MM_Slider.OnSliderValueChanged (bound to the slider, so a clone calls its own)
            s.Slider.onValueChanged.AddListener((UnityEngine.Events.UnityAction<float>)Delegate.CreateDelegate(
                typeof(UnityEngine.Events.UnityAction<float>), s, typeof(Scenes).GetMethod(nameof(SliderMoved), BindingFlags.NonPublic | BindingFlags.Static)));
            return s;
        }

        /// <summary>
        /// CreateDelegate binds this static method to its first argument, the slider, so the
        /// listener's target is that slider and only the float comes from the event. The value is
        /// dropped, since OnSliderValueChanged takes none.
        /// </summary>
        static void SliderMoved(S_MM_Slider slider, float value) => slider.OnSliderValueChanged();
    }
}
