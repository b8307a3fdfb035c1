/*
 * Checks audio and HUD behaviour on the one booted game: the saved music volume on the menu's VCA,
 * pooled effects, the status bar, the pause menu, region music, torch distance, damage-number
 * settings, the character sheet and end-of-run cues. Most tests start a run with
 * WorldTests.NewRun, move the hero or press input actions, then advance time with
 * Host.Program.Wait or Frames before reading state. FMOD state is read from the recorded event
 * instances in RuntimeManager. PlayerPrefs are global to the process, so tests that change them
 * set them back afterwards.
 */
using System;
using System.Linq;
using CyroRia.Audio;
using CyroRia.VFX;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AudioHudTests
    {
        /// <summary>
        /// Takes the newest recorded instance for the path, so a check sees the latest start rather
        /// than an earlier one; with no instance for the path it returns null and the following
        /// .State access throws.
        /// </summary>
        static StandInEvent Last(string path) => RuntimeManager.Events.LastOrDefault(e => e.Path == path);

        [Fact]
        public void SavedVolumeReachesTheMenusVca()
        {
            // The pref is written before the menu scene loads, so it is already in place when the
            // audio settings start up and the first assertion can expect it on the VCA.
            PlayerPrefs.SetFloat("Sound_Volume_Music", 0.3f);
            try
            {
                // Loads scene 0, the main menu, and lets one second run instead of the default
                // two.
                Booted.Scene(0, 1);
                RuntimeManager.GetVCA(S_FMOD_MM_AudioSettings.instance.musicVCA).getVolume(out float volume);
                // Precision 3 compares after rounding to three decimals, so float noise such as
                // 0.30000001 still passes.
                Assert.Equal(0.3f, volume, 3);
                // Calls the slider's handler directly, with no UI input; the same VCA must then
                // carry the new value.
                S_FMOD_MM_AudioSettings.instance.onMusicVolumeChanged(0.8f);
                RuntimeManager.GetVCA(S_FMOD_MM_AudioSettings.instance.musicVCA).getVolume(out volume);
                Assert.Equal(0.8f, volume, 3);
            }
            finally { PlayerPrefs.DeleteKey("Sound_Volume_Music"); }
        }

        [Fact]
        public void AnEffectPlaysFromItsPoolAndReturnsWhenItEnds()
        {
            WorldTests.NewRun("VfxPool");
            // While it plays, the pooled instance is marked unavailable and has been moved to the
            // requested point (1, 0, 2).
            var first = S_VFXManager.PlayEffect(VFXEffect.AreaStrike, new Vector3(1, 0, 2));
            Assert.False(first.Available);
            Assert.Equal(new Vector3(1, 0, 2), first.Transform.position);
            // Because the first instance is still busy, the pool has to hand out a different one.
            var second = S_VFXManager.PlayEffect(VFXEffect.AreaStrike, Vector3.zero);
            Assert.NotSame(first, second);
            // Three seconds are enough for the first effect to end and return itself to the pool.
            Host.Program.Wait(3f);
            Assert.True(first.Available);
            // The next request must reuse one of the two instances already made.
            Assert.Contains(S_VFXManager.PlayEffect(VFXEffect.AreaStrike, Vector3.zero), new[] { first, second });
            // VFXEffect.None is expected to yield no instance at all.
            Assert.Null(S_VFXManager.PlayEffect(VFXEffect.None, Vector3.zero));
        }

        [Fact]
        public void TheStatusBarFollowsTheHerosHpXpLevelAndCoins()
        {
            var hero = WorldTests.NewRun("HudStatus");
            var bar = UnityEngine.Object.FindObjectOfType<CyroRia.UI.S_UI_StatusBar>();
            // The lookup includes inactive children, and First throws when no text carries that
            // name.
            string Text(string name) => bar.GetComponentsInChildren<TMPro.TMP_Text>(true).First(t => t.name == name).text;
            Assert.Equal("100/100", Text("HPText"));
            // One frame lets the bar refresh: 40 of a maximum of 100 reads "40/100".
            hero.Stats.SetCurrentHp(40);
            Host.Program.Frames(1);
            Assert.Equal("40/100", Text("HPText"));
            // Four XP against the ten needed for the next level reads "4/10".
            CyroRia.Characters.S_Player_Character.AddXP(4);
            Host.Program.Frames(1);
            Assert.Equal("4/10", Text("ExpText"));
            // Ten more brings the total to 14, which passes the threshold of ten, so the level
            // text becomes 2.
            CyroRia.Characters.S_Player_Character.AddXP(10);
            Host.Program.Frames(1);
            Assert.Equal("2", Text("LevelText"));
            // The bar shows a coin gain as a signed amount, here "+25".
            CyroRia.World.S_WorldManager.WorldData.AddCoin(25);
            Host.Program.Frames(1);
            Assert.Equal("+25", Text("goldAddedText"));
        }

        [Fact]
        public void PausingOpensTheMenuPausesTheSfxBusAndTheTabsMove()
        {
            WorldTests.NewRun("HudPause");
            var menu = UnityEngine.Object.FindObjectOfType<CyroRia.UI.S_UI_NavigationBar>();
            // One press is expected to do four things: show the menu, pause the run, pause the SFX
            // bus and start the pause snapshot.
            WorldTests.Press("Player/Pause");
            Assert.True(menu.Visible);
            Assert.True(CyroRia.S_RunManager.IsPaused);
            RuntimeManager.GetBus("bus:/Bravalix/Bravalix_SFX").getPaused(out bool paused);
            Assert.True(paused);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("snapshot:/Pause").State);
            var first = menu.CurrentState;
            // Only a change of tab is checked here, since the tab the menu opens on is read from
            // the menu itself.
            WorldTests.Press("PauseMenu/NextTab");
            Assert.NotEqual(first, menu.CurrentState);

            // Two presses from the opening tab are expected to reach Compendium.
            WorldTests.Press("PauseMenu/NextTab");
            Assert.Equal(CyroRia.UI.S_UI_NavigationBar.IngameUIState.Compendium, menu.CurrentState);
            Host.Program.Wait(0.5f);
            // Resume has to undo all three: the run, the bus pause and the snapshot.
            WorldTests.Press("PauseMenu/Resume");
            Assert.False(CyroRia.S_RunManager.IsPaused);
            RuntimeManager.GetBus("bus:/Bravalix/Bravalix_SFX").getPaused(out paused);
            Assert.False(paused);
            Assert.Equal(PLAYBACK_STATE.STOPPED, Last("snapshot:/Pause").State);
        }
    
        [Fact]
        public void WalkingIntoTheSanctuaryStartsItsMusicAndTheSettlementTriggerStartsItsOwn()
        {
            WorldTests.NewRun("AudioRegions");
            // The first move places the hero at x 20. The loop then steps one unit at a time, so
            // region checks run at each of the 13 positions up to x 32.
            WorldTests.MoveTo(20);
            for (float x = 20; x <= 32; x += 1) WorldTests.MoveTo(x);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/Music/Sanctuary").State);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/Ambience/Sanctuary").State);
            // The snapshot started only once, even though the hero stood inside the region for
            // many of those steps.
            Assert.Equal(1, Last("snapshot:/Sanctuary").Starts);
            // Walking back the same way to x 20 leaves the sanctuary, so its music stops.
            for (float x = 32; x >= 20; x -= 1) WorldTests.MoveTo(x);
            Assert.Equal(PLAYBACK_STATE.STOPPED, Last("event:/Music/Sanctuary").State);

            // Steps of 0.5 from -18 to -22 visit nine positions and cross into the settlement.
            for (float x = -18; x >= -22; x -= 0.5f) WorldTests.MoveTo(x);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/Music/Settlement").State);
            // dryWet is a global Studio parameter, so it is read from the studio system and not
            // from an event.
            RuntimeManager.StudioSystem.getParameterByName("dryWet", out float wet);
            Assert.Equal(1f, wet);
        }
    
        [Fact]
        public void ATorchPlaysOnlyWithinItsDistanceAndTheBridgeIsFoundByXAndZ()
        {
            WorldTests.NewRun("AudioRules");
            // No torch may be playing before the hero comes near.
            Assert.DoesNotContain(RuntimeManager.Events, e => e.Path == "event:/World/Torch" && e.State == PLAYBACK_STATE.PLAYING);
            WorldTests.MoveTo(-35);
            Host.Program.Wait(0.3f);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/World/Torch").State);
            // The torch event carries the hero's distance as a parameter, which is 5 at x -35
            // (checked to one decimal).
            Assert.Equal(5f, Last("event:/World/Torch").Parameters["distanceToPlayer"], 1);
            // At x -28 the hero is out of the torch's range, so after the next 0.3 s check it
            // stops.
            WorldTests.MoveTo(-28);
            Host.Program.Wait(0.3f);
            Assert.Equal(PLAYBACK_STATE.STOPPED, Last("event:/World/Torch").State);

            // A run that starts on the bridge (x 30 to 80, z above 20) starts the settlement from there.
            WorldTests.MoveTo(50, 30);
            // Clearing the current region makes the starting-location check treat the hero as just
            // arrived at (50, 30).
            CyroRia.World.S_WorldManager.SetCurrentRegion(WorldRegions.None);
            S_FMOD_AudioSettings.instance.checkPlayerStartingLocation();
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/Music/Settlement").State);
            // A start on the bridge counts as in the settlement but not as having entered the
            // city.
            Assert.True(S_FMOD_FS_AudioManager.instance.isInSettlement);
            Assert.False(S_FMOD_FS_AudioManager.instance.enteredCity);
        }

        [Fact]
        public void HealAndXpNumbersShowOnlyWhileTheSettingsAllowThem()
        {
            // All three switches are set before the run starts, so the displays read them when
            // they are created.
            PlayerPrefs.SetInt("DamageNumbersEnabled", 1);
            PlayerPrefs.SetInt("DamageNumbers_Heals", 1);
            PlayerPrefs.SetInt("DamageNumbers_XP", 1);
            var hero = WorldTests.NewRun("HudNumbers");
            // Joins the texts of every in-game text display with "|", so Contains matches a number
            // anywhere among those shown.
            string Shown() => string.Join("|", UnityEngine.Object.FindObjectsOfType<CyroRia.UI.S_UI_IngameTextDisplay>().SelectMany(d => d.GetComponentsInChildren<TMPro.TMP_Text>()).Select(t => t.text));
            // HP is lowered to 50 first, so the heal of 20 is not made on a full bar.
            hero.Stats.SetCurrentHp(50);
            hero.Stats.Heal(20);
            CyroRia.Characters.S_Player_Character.AddXP(3);
            Host.Program.Frames(1);
            Assert.Contains("+20", Shown());
            Assert.Contains("+3xp", Shown());
            // The wait lets the earlier numbers go, so the later "xp" check cannot match the old
            // "+3xp".
            Host.Program.Wait(3f);

            // Only the XP switch is turned off, and the settings event tells the displays to read
            // the prefs again.
            PlayerPrefs.SetInt("DamageNumbers_XP", 0);
            CyroRia.MainMenu.S_MM_Settings.OnDamageNumbersSettingsChanged.Invoke();
            hero.Stats.Heal(7);
            CyroRia.Characters.S_Player_Character.AddXP(4);
            Host.Program.Frames(1);
            Assert.Contains("+7", Shown());
            Assert.DoesNotContain("xp", Shown());
            // Turns the XP switch back on, because PlayerPrefs outlive this test.
            PlayerPrefs.SetInt("DamageNumbers_XP", 1);
        }
    
        [Fact]
        public void TheCharacterSheetShowsTheHerosStatsAndItems()
        {
            var hero = WorldTests.NewRun("HudSheet");
            // Twelve XP passes the first threshold of ten, leaving 2 toward the next threshold of
            // 20: "Level 2" and "2 / 20 xp".
            CyroRia.Characters.S_Player_Character.AddXP(12);
            // Pausing is expected to open the menu on the Character tab.
            WorldTests.Press("Player/Pause");
            var sheet = UnityEngine.Object.FindObjectOfType<CyroRia.UI.S_UI_CharacterDisplayController>();
            Assert.Equal(CyroRia.UI.S_UI_NavigationBar.IngameUIState.Character, UnityEngine.Object.FindObjectOfType<CyroRia.UI.S_UI_NavigationBar>().CurrentState);
            var texts = sheet.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).ToList();
            Assert.Contains("Level 2", texts);
            Assert.Contains("2 / 20 xp", texts);
            Assert.Contains("Items/ItemName_Sword", texts);
            // Some icon on the sheet must hold the very item the hero has equipped, compared by
            // reference.
            Assert.Contains(sheet.GetComponentsInChildren<CyroRia.UI.S_UI_ItemIcon>(true), i => i.AssignedItem == hero.Inventory.EquippedWeapon);
            // A second Pause press closes the menu again.
            WorldTests.Press("Player/Pause");
        }
    
        [Fact]
        public void AnEndedRunPlaysOneEndCueAndCountsOneAttempt()
        {
            // Counts every end-screen instance ever recorded, not just the newest, so each run's
            // end shows up as a rise of one.
            int Cues() => RuntimeManager.Events.Count(e => e.Path == "event:/Music/EndScreen");
            WorldTests.NewRun("AudioVictory");
            // The count is taken after the new run starts, as the baseline for both runs.
            int cues = Cues();
            for (float x = -58; x >= -62; x -= 0.5f) WorldTests.MoveTo(x);    // the end trigger's flash, then the run's end
            // Moving to (0, 60) comes after the end trigger has been passed.
            WorldTests.MoveTo(0, 60);
            Assert.Equal(cues + 1, Cues());

            // The second run ends by death through the console command. Three seconds later the
            // count is two above the baseline.
            WorldTests.NewRun("AudioDeath");
            // Read after the run has started, so only the death's effect on the attempt counter is
            // measured.
            long attempts = S_AccountManager.TotalAttempts;
            Host.Program.Run("die");
            Host.Program.Wait(3);
            Assert.Equal(cues + 2, Cues());
            Assert.Equal(attempts + 1, S_AccountManager.TotalAttempts);
        }

        [Fact]
        public void WalkingWestFromTheSettlementsEdgeIntoTheCollegeChangesTheMusicAndSetsTheArea()
        {
            WorldTests.NewRun("AudioWorldRegions");
            for (float x = -8; x >= -17; x -= 1) WorldTests.MoveTo(x);     // across the settlement's outer band into its inner one
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/Music/Settlement").State);
            // At x -17 the gate at x -20 is 20 − 17 = 3 units away, which is the value the
            // parameter should hold.
            RuntimeManager.StudioSystem.getParameterByName("settlementThresholdDistance", out float toGate);
            Assert.Equal(3f, toGate, 1);                                      // still outside the city gate at x -20
            for (float x = -17; x >= -32; x -= 1) WorldTests.MoveTo(x);    // the gate, the bridge, the college's border at x -30
            Assert.Equal(PLAYBACK_STATE.STOPPED, Last("event:/Music/Settlement").State);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/Music/College").State);
            Assert.Equal(PLAYBACK_STATE.PLAYING, Last("event:/Ambience/College").State);
            // Region tracking in the world data must agree with the music that is playing.
            Assert.Equal(WorldRegions.College, CyroRia.World.S_WorldManager.WorldData.CurrentRegion);
            RuntimeManager.StudioSystem.getParameterByName("CollegeArea", out float area);
            Assert.Equal(1f, area);
        }
    }
}
