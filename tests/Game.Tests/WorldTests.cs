/*
 * Tests scene 1's world objects, each on its own named profile and a new world save. They cover
 * triggers, interactables, dialogue, enemy presets, the ruin popup, the arena, completion kept
 * across continued runs, the archivist, permanent toggles, the lift and destructibles. NewRun
 * deletes the world save before loading the scene. MoveTo places the hero and runs three frames so
 * triggers react, and Press taps an action over two frames. Several tests reload scene 1 with
 * Booted.Scene to check what the save brings back. Texts joins every TMP text in the scene so
 * assertions can look for a localization term.
 */
using System.IO;
using System.Linq;
using CyroRia;
using CyroRia.Characters;
using CyroRia.UI;
using CyroRia.World;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    public class WorldTests
    {
        /// <summary>A new run on a fresh profile and world save: the hero at the start of scene 1.</summary>
        internal static S_Player_Character NewRun(string profile)
        {
            Booted.Start();
            Time.timeScale = 1;
            // File.Delete does not throw when the file is missing, so this also works on the first
            // run.
            File.Delete(Path.Combine(Booted.Data, "smplrpg_world.gd"));
            Host.Program.Run("createnewprofile " + profile);
            Booted.Scene(1, 1.5f);
            return S_Player_Character.instance;
        }

        internal static void MoveTo(float x, float z = 0)
        {
            S_Player_Character.instance.transform.position = new Vector3(x, 0, z);
            // Three frames give trigger and collider callbacks time to run at the new position.
            Host.Program.Frames(3);
        }

        internal static void Press(string action)
        {
            InputSystem.Press(action);
            Host.Program.Frames(1);
            InputSystem.Release(action);
            Host.Program.Frames(1);
        }

        [Fact]
        public void WalkingAcrossTheTriggersDoesWhatEachSays()
        {
            var hero = NewRun("WorldTriggers");
            // Holds rightward movement for one second and then releases it, so the hero walks into
            // the first trigger on its own.
            InputSystem.Press("Player/Movement", new Vector2(1, 0));
            Host.Program.Wait(1f);
            InputSystem.Release("Player/Movement");
            Host.Program.Frames(2);
            Assert.Equal(WorldRegions.Church, S_WorldManager.CurrentWorldRegion);
            // The region banner shows its term only after this further wait.
            Host.Program.Wait(3.5f);
            Assert.Contains("World/RegionName_Church", Object.FindObjectsOfType<TMP_Text>().Select(t => t.text));

            // The trigger at x 10 opens the tutorial, pauses the run and records Tutorial_Attack.
            // Confirm closes it and unpauses.
            MoveTo(10);
            Assert.True(Object.FindObjectOfType<S_UI_Tutorial>().Visible);
            Assert.True(S_RunManager.IsPaused);
            Assert.True(S_AccountManager.ConsequenceExists("Tutorial_Attack"));
            Press("IngamePopup/Confirm");
            Host.Program.Wait(0.5f);
            Assert.False(Object.FindObjectOfType<S_UI_Tutorial>().Visible);
            Assert.False(S_RunManager.IsPaused);

            hero.Stats.SetCurrentHp(10);
            // The trigger at x 13 heals to full once. Leaving to x 11 and coming back leaves HP at
            // 10, so it does not fire a second time.
            MoveTo(13);
            Assert.Equal(hero.Stats.MaxHitPoints, hero.Stats.CurrentHP);
            hero.Stats.SetCurrentHp(10);
            MoveTo(11);
            MoveTo(13);
            Assert.Equal(10, hero.Stats.CurrentHP);

            MoveTo(17);
            // Passing x 17 adds one progress point to the sanctuary's compendium entry.
            Assert.Equal(1, S_AccountManager.GetCompendiumEntryProgress("World_Sanctuary"));
            MoveTo(21);
            // The beggar event at x 21 is completed, and its bark text appears two frames later.
            Assert.True(S_WorldManager.IsCompleted("Event_BeggarBarks"));
            Host.Program.Frames(2);
            Assert.Contains("Barks/Beggar_1", Object.FindObjectsOfType<TMP_Text>().Select(t => t.text));
        }
    
        [Fact]
        public void InteractingPullsTheLeverOpensTheChestPicksUpAndUsesTheStatue()
        {
            var hero = NewRun("WorldInteract");
            MoveTo(50);
            // The lever at x 50 disables the gate's collider, records the consequence and starts
            // the gate sound exactly once.
            Press("Player/Interract");
            Host.Program.Wait(1f);
            Assert.False(GameObject.Find("Gate").GetComponent<BoxCollider>().enabled);
            Assert.True(S_AccountManager.ConsequenceExists("StartGateLeverPulled"));
            Assert.Contains(FMODUnity.RuntimeManager.Events, e => e.Path == "event:/World/GateOpen" && e.Starts == 1);

            MoveTo(40);
            Press("Player/Interract");
            Host.Program.Wait(0.6f);                                      // the opening clip's drop event
            Assert.True(S_WorldManager.IsCompleted("Chest_Start"));
            // The chest's drop lands within 3 units of the chest at x 40.
            Assert.Contains(Object.FindObjectsOfType<S_ItemRewardDrop>(), d => Vector3.Distance(d.transform.position, new Vector3(40, 0, 0)) < 3);

            Assert.True(S_UI_IngameUI.ItemsRewardQueueEmpty);
            MoveTo(60);
            Press("Player/Interract");
            // Interacting at x 60 adds an item to the reward queue.
            Assert.False(S_UI_IngameUI.ItemsRewardQueueEmpty);

            hero.Stats.SetCurrentHp(10);
            MoveTo(70);
            Press("Player/Interract");
            // The statue restores 40% of max HP. With a max of 100, HP goes from 10 to 50, checked
            // to one decimal place.
            Assert.Equal(10 + hero.Stats.MaxHitPoints * 0.4f, hero.Stats.CurrentHP, 1);
            Assert.True(S_WorldManager.IsCompleted("Statue"));
        }
    
        [Fact]
        public void ADialogueAdvancesChecksTheGoldOfAChoiceAndEndsWithItsConsequenceAndProphecy()
        {
            NewRun("WorldDialogue");
            // The card is inactive before the dialogue, so activating it is the dialogue's effect.
            Assert.False(S_AccountManager.ProphecyActive(ProphecyCardType.ArrowForHire));
            MoveTo(80);
            Press("Player/Interract");
            Assert.True(S_UI_DialogueController.DialogueRunning);
            Host.Program.Wait(1f);
            Assert.Contains("Dialogue/Toll/0", Texts());
            Press("IngameDialogs/Continue");
            Host.Program.Wait(1f);
            Assert.Contains("Dialogue/Toll/1", Texts());
            Assert.Contains("Dialogue/Toll/Pay", Texts());

            // With no gold, the paid option is refused and the picked option stays at -1. After 10
            // coins are added, option 0 is accepted.
            Press("IngameDialogs/Selection1");
            Assert.Equal(-1, S_UI_DialogueController.LastOptionPicked);
            S_WorldManager.WorldData.AddCoin(10);
            Press("IngameDialogs/Selection1");
            Assert.Equal(0, S_UI_DialogueController.LastOptionPicked);
            Press("IngameDialogs/Continue");
            Press("IngameDialogs/Continue");
            Host.Program.Wait(0.5f);
            Assert.False(S_UI_DialogueController.DialogueRunning);
            // Only the chosen branch's consequence is recorded, along with its prophecy card.
            Assert.True(S_AccountManager.ConsequenceExists("TollPaid"));
            Assert.False(S_AccountManager.ConsequenceExists("TollRefused"));
            Assert.True(S_AccountManager.ProphecyActive(ProphecyCardType.ArrowForHire));
        }

        [Fact]
        public void ThePresetRegionActivatesItsGroupNearTheHeroAndKeepsThePresetInTheSave()
        {
            NewRun("WorldPresets");
            // Single requires exactly one preset to be active in the new world.
            string chosen = S_WorldManager.WorldData.ActivePresets.Single();
            var preset = Object.FindObjectOfType<S_EnemyPresetGroup>().EnemyPresets.Single(p => p.Name == chosen);
            // Far from x 190, the chosen preset's group stays inactive.
            Host.Program.Wait(2.1f);
            Assert.False(preset.gameObject.activeSelf);
            MoveTo(190);
            Host.Program.Wait(2.1f);
            Assert.True(preset.gameObject.activeSelf);
            var pack = preset.GetPresetEnemies();                                   // the rats or the hound
            Assert.NotEmpty(pack);
            Assert.All(pack, e => Assert.True(e.gameObject.activeInHierarchy && e.Alive));
            ItemTests.Console("killall");
            // Each killed enemy is recorded as dead in the world by its CharacterID.
            Assert.All(pack, e => Assert.True(S_WorldManager.IsEnemyDead(e.CharacterID)));
            MoveTo(0);
            Host.Program.Wait(2.1f);
            // Moving back to x 0 turns the group off again.
            Assert.False(preset.gameObject.activeSelf);

            // The save keeps the preset: a continued run brings back the same one and only that one.
            Host.Program.Wait(2f);
            // The reload continues the saved run, with the same single preset and its dead
            // enemies.
            Booted.Scene(1, 1.5f);
            Assert.Equal(new[] { chosen }, S_WorldManager.WorldData.ActivePresets);
            MoveTo(190);
            Host.Program.Wait(2.1f);
            Assert.Equal(new[] { chosen }, Object.FindObjectsOfType<S_EnemyPreset>().Select(p => p.Name));
            // Enemies killed before the reload do not come back.
            Assert.Empty(Object.FindObjectOfType<S_EnemyPreset>().GetPresetEnemies());
        }

        [Fact]
        public void AbsalomOpensTheRuinPopupWhoseLevelStaysWithinTheUnlockedMaximum()
        {
            NewRun("WorldRuin");
            ItemTests.Console("propheciescomplete ThreadsOfFate");
            // Starting from a maximum of 1, each round selects the top level and then raises it, 1
            // to 2 and then 2 to 3. Level 0 is selected afterwards.
            for (int i = 1; i < 3; i++) { S_AccountManager.SetRuinLevel(i); S_AccountManager.IncrementMaxRuinLevel(); }
            S_AccountManager.SetRuinLevel(0);
            Booted.Scene(1, 1.5f);
            // An enemy far off the way, its HP before and after the ruin level leaves 0.
            var husk = CombatTests.Spawn(at: new Vector3(-300, 0, -300));
            float hp = husk.Stats.MaxHitPoints;
            MoveTo(100);
            Host.Program.Wait(1f);
            Assert.Contains("Dialogue/Absalom/0", Texts());
            Press("IngameDialogs/Continue");
            Host.Program.Wait(0.5f);
            Press("Player/Interract");
            var ruin = Object.FindObjectOfType<S_UI_Ruin>();
            Assert.True(ruin.Visible && S_RunManager.IsPaused);
            // The shrine is absent until the popup is closed with a level above 0.
            Assert.Null(GameObject.Find("RuinShrine"));
            // Five clicks to the right stop at the unlocked maximum of 3, and one click to the
            // left gives 2.
            for (int i = 0; i < 5; i++) Host.Program.Run("/click arrowRight");
            Assert.Equal(3, S_AccountManager.GetSelectedRuinLevel());
            Host.Program.Run("/click arrowLeft");
            Assert.Equal(2, S_AccountManager.GetSelectedRuinLevel());
            Press("Ruin/Close");
            Host.Program.Wait(0.5f);
            Assert.False(ruin.Visible || S_RunManager.IsPaused);
            Assert.NotNull(GameObject.Find("RuinShrine"));
            Assert.Equal(hp * 1.2f, husk.Stats.MaxHitPoints, 3); // from ruin level 1 on: a fifth more
        }

        [Fact]
        public void TheArenaStartsItsNextWaveWhenOneIsKilledAndStaysCompleted()
        {
            NewRun("WorldArena");
            MoveTo(120);
            // The arena near x 130 starts with one enemy. Killing it brings a second wave of two,
            // and killing those completes the arena.
            Assert.Single(ArenaEnemies());
            ItemTests.Console("killall");
            Assert.Equal(2, ArenaEnemies().Length);
            Assert.False(S_WorldManager.IsCompleted("Arena"));
            ItemTests.Console("killall");
            Assert.Empty(ArenaEnemies());
            Assert.True(S_WorldManager.IsCompleted("Arena"));

            // After a continued run, the completed arena spawns nothing.
            Host.Program.Wait(2f);
            Booted.Scene(1, 1.5f);
            MoveTo(120);
            Host.Program.Wait(1f);
            Assert.Empty(ArenaEnemies());
        }

        /// <summary>
        /// Living enemies within 10 units of x 130, the spot the arena test counts from.
        /// </summary>
        static CyroRia.Characters.S_Character_EnemyBase[] ArenaEnemies() => Object.FindObjectsOfType<CyroRia.Characters.S_Character_EnemyBase>()
            .Where(e => e.Alive && Vector3.Distance(e.transform.position, new Vector3(130, 0, 0)) < 10).ToArray();

        [Fact]
        public void CompletedThingsAreKeptByNameAcrossAContinuedRun()
        {
            NewRun("WorldCompleted");
            MoveTo(21);
            MoveTo(40);
            Press("Player/Interract");
            Host.Program.Wait(2.5f);
            Booted.Scene(1, 1.5f);
            // The completed beggar event's object is gone after the reload, and the opened chest
            // can no longer be used.
            Assert.Null(GameObject.Find("Event_BeggarBarks"));
            Assert.False(Object.FindObjectsOfType<CyroRia.Enviroment.S_Chest>().Single().IsInteractable());
        }

        [Fact]
        public void TheArchivistOffersOnlyTheDialoguesItsConsequencesAndCardsAllow()
        {
            NewRun("WorldArchivist");
            var archivist = Object.FindObjectOfType<CyroRia.NPC.S_ArchivistNPC>();
            Assert.True(archivist.IsInteractable());
            // Talk interacts, checks that the given dialogue text is shown, then continues and
            // lets it close.
            void Talk(string text)
            {
                Press("Player/Interract");
                Host.Program.Wait(1f);
                Assert.Contains(text, Texts());
                Press("IngameDialogs/Continue");
                Host.Program.Wait(0.5f);
            }
            MoveTo(90);
            Talk("Dialogue/Archivist/0");
            Assert.True(S_AccountManager.ConsequenceExists("ArchivistMet"));
            // After the first talk the archivist is not interactable until a Porcupine prophecy is
            // started and advanced. It then offers the card dialogue.
            Assert.False(archivist.IsInteractable());

            S_AccountManager.StartProphecy(ProphecyCardType.Porcupine, 1);
            S_AccountManager.IncrementProphecy(ProphecyCardType.Porcupine);
            Assert.True(archivist.IsInteractable());
            Talk("Dialogue/Archivist/Card");
            Assert.True(S_AccountManager.ConsequenceExists("ArchivistUnlocked"));
        }

        static string Texts() => string.Join("|", Object.FindObjectsOfType<TMP_Text>().Select(t => t.text));

        [Fact]
        public void APermanentToggleStaysOnInANewWorldAndKeepsItsBridgeUp()
        {
            NewRun("WorldToggle");
            // The bridge counts as up when its Walkway child is active.
            static bool BridgeUp() => Object.FindObjectOfType<CyroRia.Enviroment.S_MagicBridge>().transform.Find("Walkway").gameObject.activeSelf;
            Assert.False(BridgeUp());
            MoveTo(10, -30);
            Press("Player/Interract");
            Assert.True(S_AccountManager.ConsequenceExists("SideBridgeRaised"));
            Assert.True(BridgeUp());
            Assert.False(Object.FindObjectOfType<CyroRia.Enviroment.S_Interractor>().IsInteractable());

            Host.Program.Wait(2f);
            // With the world save deleted, the switch is not completed in the new world. The
            // account consequence still keeps the bridge up and the switch unusable.
            File.Delete(Path.Combine(Booted.Data, "smplrpg_world.gd"));
            Booted.Scene(1, 1.5f);
            Assert.False(S_WorldManager.IsCompleted("Switch_Bridge"));
            Assert.False(Object.FindObjectOfType<CyroRia.Enviroment.S_Interractor>().IsInteractable());
            Assert.True(BridgeUp());
        }

        [Fact]
        public void TheLiftCarriesTheHeroAndTurnsAtEachBoarding()
        {
            var hero = NewRun("WorldLift");
            var lift = Object.FindObjectOfType<CyroRia.Enviroment.S_Lift>();
            var animator = lift.GetComponentInChildren<Animator>();
            MoveTo(30, -30);
            // Boarding at (30, -30) parents the hero to the lift at height 0.5 and sets
            // ShouldGoDown.
            Assert.Same(lift.transform, hero.transform.parent);
            Assert.Equal(0.5f, hero.transform.position.y, 2);
            Assert.True(animator.GetBool("ShouldGoDown"));
            MoveTo(35, -30);
            // Stepping off clears the parent, and boarding again turns the lift the other way.
            Assert.Null(hero.transform.parent);
            MoveTo(30, -30);
            Assert.False(animator.GetBool("ShouldGoDown"));
        }

        [Fact]
        public void DestructiblesBreakOnceOnTheHitsTheyAllow()
        {
            var hero = NewRun("WorldDestructibles");
            MoveTo(40, -30);
            // Walking onto the crate at (40, -30) replaces the whole crate with its pieces.
            Assert.Null(GameObject.Find("CrateWhole"));
            Assert.NotNull(GameObject.Find("CratePieces"));

            var rock = Object.FindObjectOfType<CyroRia.Enviroment.S_DestructibleRock>();
            int broken = 0;
            rock.OnDestroyed.AddListener(() => broken++);
            // A fire hit does not break the rock.
            rock.OnHit(hero, DamageType.Fire);
            Assert.Equal(0, broken);
            MoveTo(47.7f, -30);
            Host.Program.Run("/hold Player/Movement 1,0 0.05");           // facing the rock
            Press("Player/Attack");                                          // the sword's physical blow breaks it
            Host.Program.Wait(0.7f);
            Assert.Equal(1, broken);
            // A second physical hit raises no second event, and the rock's collider is off.
            rock.OnHit(hero, DamageType.Physical);
            Assert.Equal(1, broken);
            Assert.False(rock.GetComponent<BoxCollider>().enabled);

            var wall = Object.FindObjectOfType<CyroRia.Enviroment.S_DestructibleWall>();
            // A fire hit on the wall shows the TooHard text and leaves it whole. A physical hit
            // breaks it and turns off its collider.
            wall.OnHit(hero, DamageType.Fire);
            Host.Program.Frames(2);
            Assert.Contains("UI/TooHard", Texts());
            Assert.Null(GameObject.Find("WallPieces"));
            wall.OnHit(hero, DamageType.Physical);
            Assert.NotNull(GameObject.Find("WallPieces"));
            Assert.False(wall.GetComponent<BoxCollider>().enabled);
        }
    }
}
