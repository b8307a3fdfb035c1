/*
 * Drives the main menu's settings screen through console commands and clicks, then checks what it
 * writes to PlayerPrefs, the engine, the audio mixer and the input binding file. Each test opens
 * the screen with Open, which starts scene 0 again, initialises the screen if needed, enters it
 * and switches to a tab. A second Open in a test therefore shows what a new screen reads back from
 * the stored values. Reflection helpers reach private toggles, sliders and labels by field name.
 * Saved reads the binding file directly, and Dispose leaves any screen still entered after each
 * test.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CyroRia;
using CyroRia.Enviroment;
using CyroRia.MainMenu;
using CyroRia.PlayerInput;
using CyroRia.UI;
using FMOD.Studio;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so the cleanup runs
    /// once per test.
    /// </summary>
    public class SettingsTests : System.IDisposable
    {
        /// <summary>Leaves an entered settings screen, so that its input handlers do not outlive the test's scene.</summary>
        public void Dispose()
        {
            // A screen counts as entered when its _holder fade object is active. LeaveState is
            // called only then; screens with a null or hidden holder are skipped.
            foreach (var s in Object.FindObjectsOfType<S_MM_Settings>())
                if (Field<S_UI_FadeInOut>(s, "_holder") is var h && h != null && h.gameObject.activeSelf) s.LeaveState();
        }

        /// <summary>
        /// Walks from the object's runtime type up through its base types, asking each for a field
        /// it declares itself. This finds private fields of base classes as well. The first match,
        /// the most derived one, wins.
        /// </summary>
        static FieldInfo FieldOf(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            // Throwing rather than returning null makes a renamed field fail the test at once,
            // with its name in the message.
            throw new System.MissingFieldException(name);
        }

        /// <summary>
        /// Casts the field's value to T, so a wrong T throws InvalidCastException. A null reference
        /// value passes through, which the null checks in Dispose and Open rely on.
        /// </summary>
        static T Field<T>(object o, string name) => (T)FieldOf(o, name).GetValue(o);

        /// <summary>A start of the menu scene, then the settings screen entered on a tab as the manager enters it.</summary>
        static S_MM_Settings Open(SettingsCategory tab)
        {
            // Every Open starts scene 0 again. This is how the tests check a value that must be
            // read back on the next start.
            Booted.Scene(0);
            // With the time scale back at 1, the frame and second waits used below advance fades
            // and timers at their normal pace, whatever an earlier test left it at.
            Time.timeScale = 1;
            var s = Object.FindObjectOfType<S_MM_Settings>();
            // A null _graphicsButtons list marks a screen that has not been initialised, so Init
            // runs only for such a screen.
            if (Field<List<S_MM_Button>>(s, "_graphicsButtons") == null) s.Init(); // the manager inits every screen 1 s in
            s.EnterState();
            // The tab's enum value is used directly as the panel index.
            s.SwitchPanel((int)tab);
            // One frame lets the panel switch take effect before a test clicks inside it.
            Host.Program.Frames(1);
            return s;
        }

        static void Run(string line) => Host.Program.Run(line);

        /// <summary>
        /// Reads a toggle's state from whether its checkbox indicator is active, which is what the
        /// screen shows rather than the stored preference.
        /// </summary>
        static bool Checked(S_MM_Settings s, string toggle) => Field<GameObject>(Field<S_MM_ToggleButton>(s, toggle), "checkboxIndicator").activeSelf;

        /// <summary>
        /// Looks the action up in the Player map of the shared input asset by its "Map/Action"
        /// path.
        /// </summary>
        static InputAction Player(string action) => S_InputManager.InputActions.asset.FindAction("Player/" + action);

        /// <summary>
        /// Finds a binding entry by its GameObject name and returns the text of its label, such as
        /// "G" after a rebind to &lt;Keyboard&gt;/g.
        /// </summary>
        static string BindingLabel(string entry) =>
            Field<TextMeshProUGUI>(GameObject.Find(entry).GetComponent<S_InputBindings_Keyboard>(), "bindingText").text;

        /// <summary>The entries of input_data.idat as "Action:index:path".</summary>
        static List<string> Saved()
        {
            var list = new List<string>();
            // The file is read from the booted game's data folder. It must exist when this is
            // called, because File.OpenRead throws if it does not.
            using var reader = new BinaryReader(File.OpenRead(Path.Combine(Booted.Data, "input_data.idat")));
            // The file starts with an Int32 entry count. A count of zero or less gives an empty
            // list.
            for (int n = reader.ReadInt32(); n > 0; n--)
            {
                // Each entry stores the action name, then the override path, then the binding
                // index as an Int32. The order of these reads must match that layout.
                string action = reader.ReadString(), path = reader.ReadString();
                // The fields are reordered into "Action:index:path" to match the strings the tests
                // assert, e.g. "Dash:0:<Keyboard>/g".
                list.Add(action + ":" + reader.ReadInt32() + ":" + path);
            }
            return list;
        }

        [Fact]
        public void ASettingIsSavedAppliedAndReadBackOnTheNextStart()
        {
            // Each change below goes to the opposite of the current value, so the test holds
            // whatever preferences an earlier run left behind.
            var s = Open(SettingsCategory.Graphics);
            bool vsync = PlayerPrefs.GetInt("VSync") == 1;
            Run("/click VSync");
            Assert.Equal(vsync ? 0 : 1, PlayerPrefs.GetInt("VSync"));
            Assert.Equal(vsync ? 0 : 1, QualitySettings.vSyncCount);
            // Capping is turned on first if it is off, so the cap click is checked with limiting
            // active.
            if (PlayerPrefs.GetInt("FPSCapped") == 0) Run("/click LimitFPS");
            // The cap alternates between 144 and 120, so the click always changes it: a stored 144
            // gives 120, and anything else gives 144.
            int cap = PlayerPrefs.GetInt("FPSCap") == 144 ? 120 : 144;
            Run("/click FPS" + cap);
            Assert.Equal(cap, PlayerPrefs.GetInt("FPSCap"));
            Assert.Equal(cap, Application.targetFrameRate);

            s.SwitchPanel((int)SettingsCategory.Sound);
            Host.Program.Wait(1);
            var slider = Field<S_MM_Slider>(s, "_masterSlider").Slider;
            // The slider moves to 3, or to 4 if it is already at 3. Volume is step / 10, so 3
            // gives 0.3 both in PlayerPrefs and on the master VCA.
            int step = slider.value == 3 ? 4 : 3;
            slider.value = step;
            Assert.Equal(step / 10f, PlayerPrefs.GetFloat("Sound_Volume_Master"));
            RuntimeManager.GetVCA("vca:/Master").getVolume(out float volume);
            Assert.Equal(step / 10f, volume);
            bool music = PlayerPrefs.GetInt("Sound_Music") == 1;
            Run("/click sound_Music");
            Assert.Equal(music ? 0 : 1, PlayerPrefs.GetInt("Sound_Music"));
            Object.FindObjectOfType<S_FMOD_MM_AudioSettings>().musicOffSnapshotInstance.getPlaybackState(out var state);
            // With music on before the click, the click turns it off and the music-off snapshot is
            // expected to play. With music off before, the snapshot must be stopped.
            Assert.Equal(music ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED, state);

            // A new start and a new screen check that every value changed above is read back from
            // PlayerPrefs.
            s = Open(SettingsCategory.Graphics);
            Assert.Equal(!vsync, Checked(s, "_vsyncEnabled"));
            // Index 6 of the FPS limit toggles is the one checked for a 144 cap, and index 5 the
            // one for 120.
            Assert.True(Field<GameObject>(Field<S_MM_ToggleButton[]>(s, "_fpsLimits")[cap == 144 ? 6 : 5], "checkboxIndicator").activeSelf);
            Assert.Equal(cap, Application.targetFrameRate);
            Assert.Equal(step, Field<S_MM_Slider>(s, "_masterSlider").Slider.value);
            Assert.Equal(!music, Checked(s, "_sound_Music"));
        }

        [Fact]
        public void ConsoleCommandsToggleTheEnemyOverlays()
        {
            Open(SettingsCategory.Gameplay);
            // The static flags are recorded first, so each command is checked against the opposite
            // of its starting value.
            bool bars = S_MM_Settings.EnemyHPBarsEnabled, tags = S_MM_Settings.EnemyNameTagsEnabled, circles = S_MM_Settings.EnemySelectionCirclesEnabled;
            Run("toggleenemyhealthbars");
            Run("toggleenemynametags");
            Run("toggleenemyselectioncircles");
            Assert.Equal(!bars, S_MM_Settings.EnemyHPBarsEnabled);
            Assert.Equal(!tags, S_MM_Settings.EnemyNameTagsEnabled);
            Assert.Equal(!circles, S_MM_Settings.EnemySelectionCirclesEnabled);
            Assert.Equal(bars ? 0 : 1, PlayerPrefs.GetInt("EnemyHPBars"));
            // The console's last line reports the last command run; the text is matched as the
            // game prints it.
            Assert.EndsWith("Enemy selection cricles enabled: " + (circles ? "OFF" : "ON"), Booted.ConsoleText().TrimEnd());
        }

        [Fact]
        public void ARebindIsSavedShownAndLoadedBack()
        {
            Open(SettingsCategory.Controls);
            // Resetting first clears overrides from earlier tests, so Dash starts from its default
            // keyboard binding.
            Run("/click ResetBindings");
            Run("/click Key_Dash");
            Assert.Equal("Waiting on input...", BindingLabel("Key_Dash"));
            // The rebind is applied at index 0, the keyboard binding, and written to
            // input_data.idat at once.
            Run("/rebind <Keyboard>/g");
            Assert.Equal("<Keyboard>/g", Player("Dash").bindings[0].effectivePath);
            Assert.Equal("G", BindingLabel("Key_Dash"));
            Assert.Contains("Dash:0:<Keyboard>/g", Saved());

            // Dropping the in-memory override before reopening shows that the g binding comes back
            // from the file on the next start.
            Player("Dash").RemoveBindingOverride(0);
            Open(SettingsCategory.Controls);
            Assert.Equal("<Keyboard>/g", Player("Dash").bindings[0].effectivePath);
            Assert.Equal("G", BindingLabel("Key_Dash"));

            // On the gamepad's tab, its east button cancels a rebind.
            var gamepad = InputSystem.AddDevice<Gamepad>();
            try
            {
                Run("/press MainMenu/Toggle");                      // the pad's press makes it the device
                // The last Dash binding is the gamepad one. Its path before the attempt must be
                // unchanged after the east button cancels.
                string pad = Player("Dash").bindings[^1].effectivePath;
                Run("/click Pad_Dash");
                Run("/rebind <Gamepad>/buttonEast");
                Assert.Equal(pad, Player("Dash").bindings[^1].effectivePath);
            }
            finally { InputSystem.RemoveDevice(gamepad); }
        }

        [Fact]
        public void DefaultsAreWrittenOnceAndMissingGroupsMigrate()
        {
            // Deleting SettingsInitialized makes the next start write every default. That
            // overwrites the stored volume of 0.2 and the cap of 30, giving full volume, a 60
            // frame target and borderless full screen.
            Booted.Start();
            PlayerPrefs.DeleteKey("SettingsInitialized");
            PlayerPrefs.SetFloat("Sound_Volume_Master", 0.2f);
            PlayerPrefs.SetInt("FPSCap", 30);
            var s = Open(SettingsCategory.Sound);
            Assert.Equal(1f, PlayerPrefs.GetFloat("Sound_Volume_Master"));
            Assert.Equal(10f, Field<S_MM_Slider>(s, "_masterSlider").Slider.value);
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Equal((int)FullScreenMode.FullScreenWindow, PlayerPrefs.GetInt("DisplayMode"));

            // With the flag set again, only groups whose keys are missing get defaults. The
            // deleted damage numbers key brings DamageNumbers_XP back to 1, the deleted VSync key
            // restores a vSyncCount of 1, and the volume of 0.4 is kept.
            PlayerPrefs.DeleteKey("DamageNumbersEnabled");
            PlayerPrefs.SetInt("DamageNumbers_XP", 0);
            PlayerPrefs.SetFloat("Sound_Volume_Master", 0.4f);
            PlayerPrefs.DeleteKey("VSync");
            PlayerPrefs.DeleteKey("EnemyNameTags");
            QualitySettings.vSyncCount = 0;
            s = Open(SettingsCategory.Gameplay);
            Assert.Equal(1, PlayerPrefs.GetInt("DamageNumbers_XP"));
            Assert.True(Checked(s, "_damageNumbers_XP"));
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("Sound_Volume_Master"));
            Assert.Equal(4f, Field<S_MM_Slider>(s, "_masterSlider").Slider.value);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.True(S_MM_Settings.EnemyNameTagsEnabled);
        }

        [Fact]
        public void AnUnconfirmedDisplayModeChangeRevertsAfterItsWait()
        {
            var s = Open(SettingsCategory.Graphics);
            // Screen and prefs are put into borderless full screen at 1920x1080, a known state for
            // the revert to return to.
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            PlayerPrefs.SetInt("DisplayMode", (int)FullScreenMode.FullScreenWindow);
            PlayerPrefs.SetString("ScreenResolution", "1920x1080");
            Run("/click DisplayMode");
            Run("/click Mode_Windowed");
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal((int)FullScreenMode.Windowed, PlayerPrefs.GetInt("DisplayMode"));
            // A change of mode shows the confirmation popup.
            Assert.NotNull(GameObject.Find("DisplaySettingsChanged"));
            // 10.5 s passes the popup's wait. Without a confirmation, the mode, the stored mode,
            // the resolution, the label and the popup all go back.
            Host.Program.Wait(10.5f);
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
            Assert.Equal((int)FullScreenMode.FullScreenWindow, PlayerPrefs.GetInt("DisplayMode"));
            Assert.Equal("1920x1080", PlayerPrefs.GetString("ScreenResolution"));
            Assert.Equal("MainMenu/Graphics_ScreenMode_FullScreenWindow", Field<I2.Loc.Localize>(s, "_displayModeLabel").Term);
            Assert.Null(GameObject.Find("DisplaySettingsChanged"));

            Run("/click DisplayMode");
            Run("/click Mode_MaximizedWindow");
            // Confirming keeps the change past the same wait.
            Run("/click ConfirmDisplaySettings");
            Host.Program.Wait(10.5f);
            Assert.Equal(FullScreenMode.MaximizedWindow, Screen.fullScreenMode);
            Assert.Equal((int)FullScreenMode.MaximizedWindow, PlayerPrefs.GetInt("DisplayMode"));

            // Borderless windowed takes no wait and is shown again on the next start.
            Run("/click DisplayMode");
            Run("/click Mode_FullScreenWindow");
            // The label is checked on a new screen, after a new start.
            s = Open(SettingsCategory.Graphics);
            Assert.Equal("MainMenu/Graphics_ScreenMode_FullScreenWindow", Field<I2.Loc.Localize>(s, "_displayModeLabel").Term);
        }

        [Fact]
        public void ARebindThatClashesInThePlayerMapSwapsTheOldKey()
        {
            Open(SettingsCategory.Controls);
            Run("/click ResetBindings");
            Run("/click Key_Dash");
            // Dash's new key clashes with Interract, which takes Dash's old key, space.
            Run("/rebind <Keyboard>/e");
            Assert.Equal("<Keyboard>/e", Player("Dash").bindings[0].effectivePath);
            Assert.Equal("<Keyboard>/space", Player("Interract").bindings[0].effectivePath);
            Run("/click Key_Swap");
            // The same rule moves Movement's binding 1 off w and onto Swap's old q, and its label
            // follows.
            Run("/rebind <Keyboard>/w");
            Assert.Equal("<Keyboard>/w", Player("Swap").bindings[0].effectivePath);
            Assert.Equal("<Keyboard>/q", Player("Movement").bindings[1].effectivePath);
            Assert.Equal("Q", BindingLabel("Key_Movement_1"));
            // The key an action received in a swap is saved as an override too, so it also
            // survives a restart.
            Assert.Contains("Interract:0:<Keyboard>/space", Saved());
            Assert.Contains("Movement:1:<Keyboard>/q", Saved());
        }

        [Fact]
        public void ResettingOneBindingKeepsTheOtherSavedBindings()
        {
            Open(SettingsCategory.Controls);
            Run("/click ResetBindings");
            Run("/click Key_Dash");
            Run("/rebind <Keyboard>/g");
            Run("/click Key_Swap");
            Run("/rebind <Keyboard>/v");
            // Resetting only the Swap entry drops its override and its saved line, while the Dash
            // line stays in the file.
            GameObject.Find("Key_Swap").GetComponent<S_InputBindings_Keyboard>().RemoveBindingOverride();
            Assert.Equal("<Keyboard>/q", Player("Swap").bindings[0].effectivePath);
            Assert.Contains("Dash:0:<Keyboard>/g", Saved());
            Assert.DoesNotContain("Swap:0:<Keyboard>/v", Saved());

            // Clearing Dash's in-memory override and starting again shows that the file still
            // restores g, and that Swap stays on its default q.
            Player("Dash").RemoveBindingOverride(0);
            Open(SettingsCategory.Controls);
            Assert.Equal("<Keyboard>/g", Player("Dash").bindings[0].effectivePath);
            Assert.Equal("<Keyboard>/q", Player("Swap").bindings[0].effectivePath);
        }

        [Fact]
        public void ThePauseMenuSettingsFollowThePauseMenuInput()
        {
            Booted.Scene(0);
            // The in-game settings prefab is instantiated in the menu scene and set up by hand.
            var display = Object.Instantiate(Host.Scenes.IngameSettingsPrefab()).GetComponent<S_UI_IngameSettingsDisplay>();
            display.Init();
            Field<S_UI_FadeInOut>(display, "_holder").FadeIn(); // as Show does, without the run's audio
            display.Settings.EnterState();
            // The pause menu context routes the PauseMenu map's actions to the embedded settings
            // screen.
            S_InputManager.SwitchContext(InputContext.PauseMenu);
            Run("/press PauseMenu/NextSubTab");
            // NextSubTab then Confirm opens a popup on the selected entry.
            Run("/press PauseMenu/Confirm");
            Assert.True(display.AnyPopupActive);
            // The first Resume closes only the popup. After the second Resume, Confirm opens
            // nothing.
            Run("/press PauseMenu/Resume");
            Assert.False(display.AnyPopupActive);
            Run("/press PauseMenu/Resume");
            Run("/press PauseMenu/Confirm");
            Assert.False(display.AnyPopupActive);
            // Switching back to the main menu context keeps the next test's input on the menu.
            S_InputManager.SwitchContext(InputContext.MainMenu);
        }

        [Fact]
        public void ThePauseMenusBloomToggleTurnsTheRunsBloomOffAndOn()
        {
            WorldTests.NewRun("SettingsBloom");
            // The run's post-processing volume profile holds the Bloom override whose intensity is
            // watched.
            Field<UnityEngine.Rendering.Volume>(Object.FindObjectOfType<S_PostProcessingVolumeController>(), "_volume").profile.TryGet(out Bloom bloom);
            // Pause, then the next tab and sub tab, reaches the bloom toggle.
            Run("/press Player/Pause");
            Run("/press PauseMenu/NextTab");
            Run("/press PauseMenu/NextSubTab");
            Run("/click postProcessing_Bloom");
            // Turning bloom off sets its intensity to exactly 0; turning it back on restores a
            // positive value.
            Assert.Equal(0, bloom.intensity.value);
            Run("/click postProcessing_Bloom");
            Assert.True(bloom.intensity.value > 0);
            Run("/press PauseMenu/Resume");
        }
    }
}
