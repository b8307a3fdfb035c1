/*
 * Drives combat through the booted game: hero movement, the dash and camera, enemy brains and
 * their decorators, the damage formula, traps, sweeps, buffs, darkness arenas and lair enemies.
 * Run starts each test on a new profile with no run save, loads scene 1 and returns the hero.
 * Spawn uses the spawnenemy console command and returns the one enemy that was not there before.
 * Taken measures the HP lost from one direct TakeDamage call. Input arrives through
 * InputSystem.Press or "/press" console commands, and time moves only with Host.Program.Wait and
 * Frames. Booted turns off test parallelization, so these tests run one at a time on the one
 * engine.
 */
using System.Linq;
using System.Reflection;
using CyroRia;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Console;
using CyroRia.Controllers;
using CyroRia.Controllers.AI;
using CyroRia.Inventory;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    public class CombatTests
    {
        /// <summary>
        /// Lets Field read private, static and public fields alike.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Counts up so each Run creates a differently named profile: combat1, combat2 and so on.
        /// </summary>
        static int _profiles;

        /// <summary>A fresh run in scene 1 on a fresh profile (no account progress carried over), its hero returned.</summary>
        internal static S_Player_Character Run(PlayerCharacter character = PlayerCharacter.Warrior)
        {
            Booted.Start();
            // Resets the time scale, so waits in this run advance game time at normal speed
            // whatever an earlier test left behind.
            Time.timeScale = 1;
            // The character is chosen on the new profile before the scene loads, because loading
            // reads it.
            S_AccountManager.CreateNewProfile("combat" + ++_profiles).SelectedCharacter = character;
            S_Console.ClearIngameCommands();                                   // as the game does before loading a run
            // With the save deleted, scene 1 starts a new run instead of resuming one.
            S_WorldManager.DeleteRunSaveSilently();
            Booted.Scene(1);
            return S_Player_Character.instance;
        }

        /// <summary>An enemy spawned by the console command, placed and turned as the test needs, its stats ticking.</summary>
        internal static S_Character_EnemyBase Spawn(string type = "Unspecified", Vector3? at = null)
        {
            // A snapshot of the existing enemies, so the new one can be picked out afterwards.
            var before = Object.FindObjectsOfType<S_Character_EnemyBase>();
            Host.Program.Run("spawnenemy " + type);
            // First throws if the command spawned nothing.
            var enemy = Object.FindObjectsOfType<S_Character_EnemyBase>().First(e => !before.Contains(e));
            // Without a position the enemy stays wherever the command put it.
            if (at != null) enemy.Teleport(at.Value);
            Host.Program.Frames(20);
            return enemy;
        }

        /// <summary>
        /// A single-range damage of the given type and amount, starting at the attacker's position.
        /// </summary>
        static S_Damage Hit(S_Character from, DamageType type, float amount, DamageFlag flags = DamageFlag.Attack, bool canCrit = false) =>
            new S_Damage(from, new S_DamageRange(type, amount), 0, from.transform.position, canCrit, flags);

        /// <summary>
        /// The out results are discarded, so damage that a barrier soaks or a dodge avoids reads as
        /// 0.
        /// </summary>
        static float Taken(S_Character from, S_Character to, DamageType type, float amount, DamageFlag flags = DamageFlag.Attack, bool canCrit = false)
        {
            var before = to.Stats.CurrentHP;
            to.Stats.TakeDamage(Hit(from, type, amount, flags, canCrit), out _, out _, out _);
            return before - to.Stats.CurrentHP;
        }

        /// <summary>
        /// Builds a stat of the given type holding the given amount.
        /// </summary>
        static S_Stat St(StatType t, float a) => new S_Stat(t) { Amount = a };

        [Fact]
        public void HeroMovesDashesAndTheCameraFollowsAndZooms()
        {
            var hero = Run();
            var camera = Object.FindObjectOfType<S_CameraController>().transform;
            var start = hero.transform.position;
            var cameraStart = camera.position;
            // Movement is pressed again on each of 60 frames, so the hero walks forward on z the
            // whole time.
            for (int i = 0; i < 60; i++) { InputSystem.Press("Player/Movement", new Vector2(0, 1)); Host.Program.Frames(1); }
            InputSystem.Release("Player/Movement");
            // After the release, 30 frames let the hero stop and the camera catch up.
            Host.Program.Frames(30);
            Assert.True(hero.transform.position.z - start.z > 3, "moved " + hero.transform.position);
            Assert.True(camera.position.z > cameraStart.z, "camera followed " + camera.position);

            float Distance() => (camera.position - hero.transform.position).magnitude;
            // Five seconds let the camera settle at its resting distance before it is measured.
            Host.Program.Wait(5);
            var far = Distance();
            Host.Program.Run("/press Player/Zoom 1");
            Host.Program.Wait(3);
            Assert.True(Distance() < far - 3, $"zoomed in {far} -> {Distance()}");

            var dash = hero.Skills.DashSkill;
            // The stack count is read before the dash so one spent stack can be seen.
            int stacks = dash.TotalStacks;
            var before = hero.transform.position;
            Host.Program.Run("/press Player/Dash");
            // The stack is spent at once, before any frame has passed.
            Assert.Equal(stacks - 1, dash.TotalStacks);
            Host.Program.Wait(0.5f);
            Assert.InRange((hero.transform.position - before).magnitude, 2f, 3f);     // the dash range
        }

        [Fact]
        public void EnemyBrainIdlesThenChasesTheHeroAndStartsItsAttack()
        {
            var hero = Run();
            var enemy = Spawn(at: hero.transform.position + new Vector3(0, 0, 30));  // beyond its view range
            Host.Program.Wait(1);
            Assert.False(enemy.InCombat);
            // An enemy that has not noticed the hero stays exactly where it was put.
            Assert.Equal(hero.transform.position + new Vector3(0, 0, 30), enemy.transform.position);
            // At 8 units ahead the enemy is within view, and half a second later it is in combat
            // with the hero registered as its enemy.
            enemy.Teleport(hero.transform.position + new Vector3(0, 0, 8));
            Host.Program.Wait(0.5f);
            Assert.True(enemy.InCombat);
            Assert.Contains(hero, enemy.RegisteredEnemies);
            Host.Program.Wait(3);
            // After three seconds it has closed to within 2 units and landed a swing.
            Assert.True((enemy.transform.position - hero.transform.position).magnitude < 2, "closed in " + enemy.transform.position);
            Assert.True(hero.Stats.CurrentHP < hero.Stats.MaxHitPoints);     // its swing landed
        }

        [Fact]
        public void HusksSwingHurtsTheHeroAndShakesTheCameraUnlessBlockedOrInGodmode()
        {
            var hero = Run();
            // The shield is generated from its Resources definition and equipped, for the block
            // later in the test.
            hero.Inventory.EquipItem(S_ItemGenerator.GenerateItem(Resources.Load<SO_ItemBaseDefinition>("Items/Shield")));
            // Adds the negative of the current regeneration so the amounts sum to zero. HP lost to
            // the swing then stays lost while it is measured.
            hero.Stats.AddStat(St(StatType.HitPointsRegeneration, -hero.Stats.GetStatAmount(StatType.HitPointsRegeneration)));
            var enemy = Spawn(at: hero.transform.position + new Vector3(0, 0, 1.5f));
            Host.Program.Run("/press Console/Toggle");                         // the console closed, game input reaches the hero
            var hp = hero.Stats.CurrentHP;
            float armor = hero.Stats.CalculateMultiplier(StatType.Armor);       // 1 / (1 + armor / 100)
            // Steps one frame at a time, for at most 180 frames, and stops at the first frame on
            // which HP changed. That is the first hit.
            for (int i = 0; i < 180 && hero.Stats.CurrentHP == hp; i++) Host.Program.Frames(1);
            Assert.Equal(10 * armor, hp - hero.Stats.CurrentHP, 2);             // the swing clip's hit, through the formula
            var cue = FMODUnity.RuntimeManager.Events.Last(e => e.Path == "event:/Enemies/HuskAttack");
            Assert.Equal((1f, 2f, 1), (cue.Parameters["HuskRaider_AttackType"], cue.Parameters["Enemy_AttackPhase"], cue.Starts));   // the hit's event argument, a mace attack's hit
            // Reads the controller's private _shakers list. A non-empty list means the hit queued
            // a camera shake.
            Assert.NotEmpty((System.Collections.IList)Field(Object.FindObjectOfType<S_CameraController>(), "_shakers"));
            Assert.Equal(0, hero.Inventory.TotalWeaponDamage);                 // taken, not dealt by the hero's weapon
            Host.Program.Wait(0.5f);
            Assert.False(enemy.Stats.GetAttack(0).Ready);                      // the clip's end finished the attack: its 1 s cooldown runs
            hp = hero.Stats.CurrentHP;
            Host.Program.Run("/hold Player/UseOffhand 1 3");
            Assert.Equal(hp, hero.Stats.CurrentHP);                            // the shield's block force 10 takes the swings
            Host.Program.Wait(3);
            Assert.True(hero.Stats.CurrentHP < hp);
            ItemTests.Console("godmode");
            ItemTests.Console("heal");
            Assert.Equal(hero.Stats.MaxHitPoints, hero.Stats.CurrentHP);
            Host.Program.Wait(3);
            Assert.Equal(hero.Stats.MaxHitPoints, hero.Stats.CurrentHP);
        }

        [Fact]
        public void TheMonstrosityPaysForEachHitOnTheHeroWithItsOwnHealth()
        {
            var hero = Run();
            // Searches inactive objects too, so the monstrosity is found whether or not it has
            // been activated yet.
            var monstrosity = Object.FindObjectsByType<S_Character_EnemyBase>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(e => e.name.StartsWith("Monstrosity"));
            // Stands 8 units south of it on z.
            WorldTests.MoveTo(monstrosity.transform.position.x, monstrosity.transform.position.z - 8);   // in sight of its lair
            Host.Program.Wait(4);                                              // it charges the hero down, stomping it
            Assert.True(hero.Stats.CurrentHP < hero.Stats.MaxHitPoints);
            Assert.True(monstrosity.Stats.CurrentHP < monstrosity.Stats.MaxHitPoints);   // its venom's price: the hero never struck it
        }

        [Fact]
        public void WarriorsSwordKillsAHuskWhoseXPAndCoinsFlyToTheHero()
        {
            var hero = Run();
            // With the formula of 1 / (1 + armor / 100), 1000 armor gives 1/11, so a swing of 10
            // costs the hero about 0.9.
            hero.Stats.AddStat(St(StatType.Armor, 1000));                      // outlasts the husk's swings
            var stats = (S_StatsController_Player)hero.Stats;
            var world = S_WorldManager.WorldData;
            // Baselines for the kill limit and the coins. Each kill lowers the limit by one.
            int limit = world.GetCurrentKillLimit(), coins = world.CurrentCoins;
            var forced = Spawn(at: hero.transform.position + new Vector3(0, 0, 20));
            Host.Program.Run("killall");                                      // a forced kill counts but drops nothing
            Assert.False(forced.Alive);
            // The forced kill lowers the limit like any kill.
            Assert.Equal(limit - 1, world.GetCurrentKillLimit());
            Host.Program.Run("/press Console/Toggle");
            Host.Program.Wait(1.5f);                                          // past the death clip's drop event
            // No XP either, even after the death clip has had time to play.
            Assert.Equal(0, stats.CurrentXP);

            var enemy = Spawn(at: hero.transform.position + new Vector3(0, 0, 1.5f));
            Host.Program.Run("/press Console/Toggle");
            // Attacks every 0.6 s, for at most 40 swings, until the husk dies.
            for (int swings = 0; enemy.Alive && swings < 40; swings++)
            {
                Host.Program.Run("/press Player/Attack");
                Host.Program.Wait(0.6f);
            }
            Assert.False(enemy.Alive);
            // Two kills in all: the forced one and this one.
            Assert.Equal(limit - 2, world.GetCurrentKillLimit());
            Host.Program.Wait(5);
            // The husk's reward of 5 XP has arrived within five seconds.
            Assert.Equal(5, stats.CurrentXP);
            Assert.InRange(world.CurrentCoins - coins, 2 - (world.LastItemsRewardQueue?.Count ?? 0), int.MaxValue); // the loot's two picks flew to the hero: kept items, or coins
            // Single throws unless exactly one text has that name.
            var shown = Object.FindObjectOfType<S_UI_StatusBar>().GetComponentsInChildren<TMPro.TMP_Text>().Single(t => t.name == "coinAmountText").text;
            // The number follows a closing ">" of rich-text markup, so only the end of the text is
            // compared.
            Assert.EndsWith(">" + world.CurrentCoins, shown);                   // the status bar counted up
        }

        [Fact]
        public void ArchersArrowHitsAHuskAtRangeAndChainsToTheNext()
        {
            var hero = Run(PlayerCharacter.Archer);
            hero.Stats.AddStat(St(StatType.ProjectilesChain, 1));              // as Ricochet adds it
            // The second husk stands at (3, 0, 10), about 3.6 units from the first, where the
            // chain can reach it.
            var first = Spawn(at: hero.transform.position + new Vector3(0, 0, 8));
            var second = Spawn(at: hero.transform.position + new Vector3(3, 0, 10));
            // The count before the shot, so Skip only looks at events made by this attack.
            int events = FMODUnity.RuntimeManager.Events.Count;
            Host.Program.Run("/press Console/Toggle");
            Host.Program.Run("/press Player/Attack");
            Host.Program.Wait(0.3f);
            // After 0.3 s the arrow is still in flight and the first husk is untouched at 100.
            Assert.Equal(100, first.Stats.CurrentHP);
            Host.Program.Wait(0.5f);
            Assert.InRange(100 - first.Stats.CurrentHP, 4, 6);                 // the bow's 4 to 6
            Assert.InRange(100 - second.Stats.CurrentHP, 2.8f, 4.2f);          // chained at 0.7 of it
            Assert.DoesNotContain(FMODUnity.RuntimeManager.Events.Skip(events), e => e.Path == "");   // each sound of the hits has its event
        }

        [Fact]
        public void TargetNearestShowsTheReticleOnTheHusk()
        {
            var hero = Run();
            var pad = InputSystem.AddDevice<Gamepad>();   // TargetNearest is the gamepad's toggle
            try
            {
                var enemy = Spawn(at: hero.transform.position + new Vector3(0, 0, 15));
                Host.Program.Run("/press Console/Toggle");
                Host.Program.Run("/press Player/TargetNearest");
                Host.Program.Frames(2);
                // Exactly one reticle may exist, and it must be on the husk.
                Assert.Same(enemy, Object.FindObjectsOfType<S_UI_SelectionReticle>().Single().Target);
            }
            finally
            {
                // The finally block returns to the main menu before the pad is removed, so the run
                // ends even when an assertion fails.
                Booted.Scene(0);
                InputSystem.RemoveDevice(pad);
                Host.Program.Run("/press MainMenu/DownButton");
            }
        }

        [Fact]
        public void DarknessLimitOpensTheArenaAndTheBossDeathClosesIt()
        {
            var hero = Run();
            var world = S_WorldManager.WorldData;
            var place = hero.transform.position;
            // With one kill left, the next kill reaches the limit.
            Host.Program.Run("setcursekillsremaining 1");
            // 1000 physical damage kills the spawned enemy outright, and that is the last kill.
            Spawn(at: place + new Vector3(0, 0, 5)).TakeDamage(Hit(hero, DamageType.Physical, 1000));
            Host.Program.Wait(1);
            Assert.True(S_DarknessArenaController.PlayerInDarkness);
            var arena = Object.FindObjectOfType<S_DarknessArenaController>();
            // The hero has been taken to within 1 unit of the arena.
            Assert.True((hero.transform.position - arena.transform.position).magnitude < 1);
            var enemies = Object.FindObjectsOfType<S_Character_EnemyBase>().Where(e => e.Alive).ToArray();
            var boss = enemies.Single(e => e.IsBoss);
            Assert.Contains(enemies, e => e.EnemyType == EnemyType.EldritchTentacle);
            Assert.True(boss.InCombat);

            // True damage of 100000 ignores armor and kills the boss in one hit.
            boss.TakeDamage(Hit(hero, DamageType.True, 100000));
            Host.Program.Wait(1);
            Assert.True(S_DarknessArenaController.PlayerIsSafe);
            // The current kill limit is back at its full value and one encounter is counted.
            Assert.Equal(world.GetKillLimit(), world.GetCurrentKillLimit());
            Assert.Equal(1, world.CurrentDarknessEncounters);
            // The hero is back within 1 unit of where it stood before the arena.
            Assert.True((hero.transform.position - place).magnitude < 1);
            Assert.DoesNotContain(Object.FindObjectsOfType<S_Character_EnemyBase>(), e => e.Alive && e.EnemyType == EnemyType.EldritchTentacle);
        }

        [Fact]
        public void LaterDarknessEncountersBringFlameStrikesTheBossSkillAndTheDarknessTick()
        {
            var hero = Run();
            var taken = new System.Collections.Generic.List<S_Damage>();
            // Collects every damage the hero receives, so each encounter can be checked by skill
            // and flags.
            hero.OnDamageReceived.AddListener((d, amount) => taken.Add(d));
            // Four encounters, indices 0 to 3. Each gets its own new boss.
            for (int encounter = 0; encounter < 4; encounter++)
            {
                Host.Program.Run("setcursekillsremaining 1");
                Spawn(at: hero.transform.position + new Vector3(0, 0, 5)).ForceKill();
                Host.Program.Wait(1);
                var boss = Object.FindObjectsOfType<S_Character_EnemyBase>().Single(e => e.IsBoss && e.Alive);
                // The aura is expected on the third and fourth bosses only, indices 2 and 3.
                Assert.Equal(encounter >= 2, boss.Skills.HasSkillOfType(SkillType.NecrosisAura));
                taken.Clear();
                if (encounter == 1)
                {
                    Host.Program.Wait(4.1f);                                  // 3 s cooldown, 1 s wind-up: the blast where the hero stands, then its trap
                    // The blast lands once as a direct hit, without Dot, and its trap adds at
                    // least one Dot tick.
                    Assert.Single(taken, d => d.OwnerSkill == SkillType.FlameStrike && (d.Flags & DamageFlag.Dot) == 0);
                    Assert.Contains(taken, d => d.OwnerSkill == SkillType.FlameStrike && (d.Flags & DamageFlag.Dot) != 0);
                    hero.Teleport(hero.transform.position + new Vector3(0, 0, -20));
                    // Damage already on its way in the first 0.1 s after the teleport is cleared
                    // and not counted.
                    Host.Program.Wait(0.1f);
                    taken.Clear();
                    Host.Program.Wait(1.5f);
                    // Twenty units back, no Flame Strike damage reaches the hero for 1.5 s.
                    Assert.DoesNotContain(taken, d => d.OwnerSkill == SkillType.FlameStrike);
                }
                if (encounter == 3)
                {
                    hero.Teleport(hero.transform.position + new Vector3(0, 0, -20));  // out of the safe area
                    Host.Program.Wait(1.2f);
                    Assert.Equal(2, Assert.Single(taken, d => (d.Flags & DamageFlag.Environment) != 0).Ranges[0].MaxValue);  // 1, grown by 1 a tick
                }
                // Ends the encounter, waits for the rewards, then picks the first offer so the
                // next loop can start.
                Host.Program.Run("killall");
                Host.Program.Wait(3);
                Host.Program.Run("/press IngameRewards/Selection1");              // one of the corrupted variants offered
                Host.Program.Wait(1);
            }
        }

        /// <summary>A husk standing idle far from the hero (a full update every 0.25 s), at the HP and with the stats the test gives it.</summary>
        static S_Character Far(float x, float hp, params S_Stat[] stats)
        {
            // Forty units ahead, with x spreading the targets side by side, e.g. 0, 5 and 10.
            var c = Spawn(at: S_Player_Character.instance.transform.position + new Vector3(x, 0, 40));
            // Stats go on before HP is set, so a changed maximum does not undo the chosen HP.
            c.Stats.AddStats(stats);
            c.Stats.SetCurrentHp(hp);
            return c;
        }

        [Fact]
        public void DamageFormulaAppliesArmorResistancesPenetrationCritAndScaling()
        {
            Run();
            var a = Far(0, 100);
            // HP of 10000 keeps the target alive through every hit in the test.
            var t = Far(5, 10000, St(StatType.Armor, 100), St(StatType.FireResistance, -50), St(StatType.FrostResistance, 50), St(StatType.AllResistances, 50));
            // Armor 100 gives 1 / (1 + 100 / 100) = 0.5, so 100 physical becomes 50.
            Assert.Equal(50, Taken(a, t, DamageType.Physical, 100), 2);
            Assert.Equal(100, Taken(a, t, DamageType.Fire, 100), 2);           // -50 + 50 all resistances
            Assert.Equal(50, Taken(a, t, DamageType.Frost, 100), 2);           // 50 + 50
            Assert.Equal(100, Taken(a, t, DamageType.True, 100), 2);

            // Penetration of 100 cancels the target's armor of 100, so the full 100 lands.
            a.Stats.AddStat(St(StatType.ArmorPenetration, 100));
            Assert.Equal(100, Taken(a, t, DamageType.Physical, 100), 2);
            Assert.Equal(100, t.Stats.GetStatAmount(StatType.Armor));          // the hit's modifier is taken back

            a.Stats.AddStat(St(StatType.CriticalStrikeChance, 100));
            a.Stats.AddStat(St(StatType.CriticalStrikeDamage, 50));
            t.Stats.AddStat(St(StatType.IncreasedDamageTaken, 25));
            Assert.Equal(250, Taken(a, t, DamageType.True, 100, canCrit: true), 2);  // x2 crit, x1.25 taken

            // Fire 20 plus elemental 10 gives ×1.3 and over-time 100 gives ×2 on the Dot-flagged
            // range below: 10 becomes 26.
            a.Stats.AddStat(St(StatType.IncreasedFireDamage, 20));
            a.Stats.AddStat(St(StatType.IncreasedElementalDamage, 10));
            a.Stats.AddStat(St(StatType.IncreasedDamageOverTime, 100));
            Assert.Equal(26, a.Stats.ScaleDamageWithStats(new S_DamageRange(DamageType.Fire, 10), false, DamageFlag.Dot)[0].MaxValue, 2);  // 10 x 1.3 x 2
        }

        [Fact]
        public void DodgeIsCappedAndSparesOverTimeDamageBarrierSoaksAllButTrue()
        {
            Run();
            var a = Far(0, 100);
            var t = Far(5, 1000000, St(StatType.DodgeChance, 100));
            Random.InitState(5);
            int dodged = 0;
            // 200 hits of 1 against a dodge chance of 100. The 60 percent cap gives about 120
            // dodges, and the 90 to 150 range allows for the rolls seeded above.
            for (int i = 0; i < 200; i++)
            {
                t.Stats.TakeDamage(Hit(a, DamageType.Physical, 1), out _, out _, out bool d);
                if (d) dodged++;
            }
            Assert.InRange(dodged, 90, 150);                                   // capped at 60 percent
            // Hits flagged as over time are never dodged, so each of the 20 lands in full.
            for (int i = 0; i < 20; i++)
                Assert.Equal(1, Taken(a, t, DamageType.Physical, 1, DamageFlag.Dot | DamageFlag.Skill), 3);

            var b = Far(10, 100);
            // A barrier of 20 takes the first 20 of a 50 hit: 30 reaches HP and the barrier ends
            // at 0.
            b.Stats.AddBarrier(20);
            Assert.Equal(30, Taken(a, b, DamageType.Physical, 50), 2);
            Assert.Equal(0, b.Stats.CurrentBarrier);
            b.Stats.AddBarrier(1000);
            // 1000 is clamped to 25, which is 25 percent of the target's 100 HP.
            Assert.Equal(25, b.Stats.CurrentBarrier);                          // 25 percent of max HP
            // True damage goes around the barrier: HP loses 10 and the barrier stays at 25.
            Assert.Equal(10, Taken(a, b, DamageType.True, 10), 2);
            Assert.Equal(25, b.Stats.CurrentBarrier);
        }

        [Fact]
        public void DirectHitsHealTheAttackerAndThornsReflectOnce()
        {
            var hero = Run();
            var enemy = Spawn(at: hero.transform.position + new Vector3(0, 0, 8));
            // Thorns of 3 on the enemy and life gain of 5 on the hero, starting from 50 HP.
            enemy.Stats.AddStat(St(StatType.Thorns, 3));
            hero.Stats.AddStat(St(StatType.LifeGainPerHit, 5));
            hero.Stats.SetCurrentHp(50);
            float thorns = 3 * hero.Stats.CalculateMultiplier(StatType.Armor);    // reflected as physical damage
            enemy.TakeDamage(Hit(hero, DamageType.Physical, 10, DamageFlag.Attack | DamageFlag.Melee));
            // 50 + 5 from the hit − thorns after armor = 55 − thorns.
            Assert.Equal(55 - thorns, hero.Stats.CurrentHP, 2);
            // The same hit flagged as over time.
            enemy.TakeDamage(Hit(hero, DamageType.Physical, 10, DamageFlag.Dot));
            Assert.Equal(55 - thorns, hero.Stats.CurrentHP, 2);                   // over time: no life gain, no thorns
            // The enemy lost 10 from each hit: 100 − 20 = 80.
            Assert.Equal(80, enemy.Stats.CurrentHP, 2);
            Assert.Equal(20, hero.Inventory.TotalWeaponDamage, 2);             // the hero's hits count for its weapon, thorns it took do not
        }

        [Fact]
        public void PoiseGainedLaterBreaksOnceIntoAStunAndGrows()
        {
            Run();
            var a = Far(0, 100);
            var t = Far(5, 1000);
            t.Stats.AddStat(St(StatType.Poise, 100));                          // e.g. from an item, after the stats were made
            // The wait lets the stats take up the poise added after they were made.
            Host.Program.Wait(0.3f);
            Assert.False(t.IsStunned);
            Assert.Equal(100, t.Stats.MaxPoise);
            Assert.Equal(0, Taken(a, t, DamageType.Poise, 100), 2);            // poise damage lowers poise, not HP
            Host.Program.Wait(0.3f);
            Assert.True(t.IsStunned);
            // The break raised the maximum by a fifth: 100 becomes 120.
            Assert.Equal(120, t.Stats.MaxPoise, 2);
            Assert.Equal(50, Taken(a, t, DamageType.Poise, 50), 2);            // stunned: poise damage goes to HP
        }

        [Fact]
        public void ForceStoppedAttackWaitsForItsCooldown()
        {
            var hero = Run();
            var enemy = Spawn(at: hero.transform.position + new Vector3(0, 0, 20));
            var attack = enemy.Stats.GetAttack(0);
            // Starts the attack and stops it at once, outside the brain, so only its cooldown is
            // left to run.
            attack.StartAttack(false);
            attack.ForceStop();
            Assert.False(attack.Ongoing);
            Assert.False(attack.Ready);
            // Ticks of 0.6, 0.6 and 0.01 s advance the attack's own timers by 1.21 s in all, with
            // no frame loop.
            attack.Tick(0.6f);
            attack.Tick(0.6f);
            attack.Tick(0.01f);
            Assert.True(attack.Ready);
        }

        [Fact]
        public void ArcSweepReachesHalfItsWidthEachSide()
        {
            var hero = Run();
            var target = Far(0, 100);
            void Sweep(float angle)
            {
                target.Teleport(hero.transform.position + Quaternion.Euler(0, 40, 0) * hero.transform.forward * 2);  // 40 degrees off the hero's front
                // Sweeps a radius of 3 out from the hero's front, angle wide, over the target 2
                // units away and 40 degrees to the side.
                S_CombatManager.GetAreaSweep().Init(hero.transform, Direction.Forward, 3, angle, 0.1f, hero, Hit(hero, DamageType.True, 1));
                Host.Program.Wait(0.2f);
            }
            // A width of 50 reaches 25 degrees each side. The target at 40 is outside it and keeps
            // its 100.
            Sweep(50);
            Assert.Equal(100, target.Stats.CurrentHP);
            // A width of 100 reaches 50 each side, so the target takes the 1 true damage and drops
            // to 99.
            Sweep(100);
            Assert.Equal(99, target.Stats.CurrentHP, 2);
        }

        [Fact]
        public void TrapTicksDamageOnTheHeroAndDisablingEndsItWithinHalfASecond()
        {
            var hero = Run();
            // The owner stands 40 units away, so only the trap can hurt the hero.
            var owner = Spawn(at: hero.transform.position + new Vector3(0, 0, 40));
            var trap = (S_Trap)S_CombatManager.PlantTrap(hero.transform.position, Hit(owner, DamageType.True, 2, DamageFlag.Skill | DamageFlag.TrapDamage),
                2, 0.5f, 3, 3, false, TrapType.FlameStrike, owner, SkillType.None);
            float hp = hero.Stats.CurrentHP;
            Host.Program.Wait(1.1f);
            Assert.Equal(hp - 4, hero.Stats.CurrentHP, 2);                    // stepped in at once, two ticks of 2
            // By now 2.9 s have passed and the trap is still active.
            Host.Program.Wait(1.8f);
            Assert.True(trap.gameObject.activeSelf);
            trap.DisableTrap();                                                // 0.1 s of its 3 left
            // Within 0.3 s of being disabled the trap has switched its object off.
            Host.Program.Wait(0.3f);
            Assert.False(trap.gameObject.activeSelf);
        }

        /// <summary>
        /// GetField on the runtime type does not return private fields declared in base classes.
        /// The name must be one declared on the object's own class, or the null result throws on
        /// GetValue.
        /// </summary>
        static object Field(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);

        [Fact]
        public void BrainRunsTheFirstNodeWhoseDecoratorsPassAndWalksUntilInRange()
        {
            var hero = Run();
            var enemy = Spawn(at: hero.transform.position + new Vector3(0, 0, 10));
            var controller = enemy.GetComponent<S_EnemyController>();
            Host.Program.Wait(0.6f);
            // Reads the private in-combat brain, then the state it is running.
            var running = (S_AI_BrainState)Field(Field(controller, "aiBrainInCombat"), "currentlyRunningState");
            Assert.IsType<S_AI_Action_MoveToEnemy>(running.Actions[0]);
            Assert.Equal(AIActionState.Executing, running.Actions[0].CurrentState);   // still walking, not done at once
            Host.Program.Wait(2.5f);
            // After 2.5 s more it has reached range and is attacking.
            Assert.True(enemy.Stats.IsAttacking);

            // A tree of its own: the first child needs HP at or below half (an unticked HP-above decorator), the second needs nothing.
            var tree = ScriptableObject.CreateInstance<SO_BehaviorTree>();
            // An interval of 0.1 s, so the Tick of 0.2 below is due and returns true.
            tree.TickInterval = 0.1f;
            // Node 0 is the root, with children 1 and 2 tried in that order. Node 1's decorator is
            // unticked, so it passes only at or below half HP.
            tree.Nodes = new[]
            {
                new S_BehaviorNode { ChildNodes = new[] { 1, 2 } },
                new S_BehaviorNode { Decorators = new[] { new S_BehaviorDecorator(AIDecoratorType.HPAboveThreshold) { Values = new[] { 0.5f }, Ticked = false } },
                    Actions = new[] { new S_BehaviorAction(AIActionType.Wait) { Values = new[] { 5f } } } },
                new S_BehaviorNode { Actions = new[] { new S_BehaviorAction(AIActionType.Wait) { Values = new[] { 5f } } } },
            };
            // The brain is built from the tree for this enemy's controller. At full HP node 1
            // fails and node 2 runs.
            var brain = new S_AI_Brain(tree, controller);
            var states = (S_AI_BrainState[])Field(brain, "states");
            Assert.True(brain.Tick(0.2f));
            Assert.Same(states[2], Field(brain, "currentlyRunningState"));
            // 0.3 of maximum is below 0.5, so the inverted check now lets node 1 pass.
            enemy.Stats.SetCurrentHp(enemy.Stats.MaxHitPoints * 0.3f);
            // A fresh brain makes the choice again instead of continuing the 5 s wait already
            // running on the old one.
            brain = new S_AI_Brain(tree, controller);
            states = (S_AI_BrainState[])Field(brain, "states");
            brain.Tick(0.2f);
            Assert.Same(states[1], Field(brain, "currentlyRunningState"));
        }

        [Fact]
        public void IdleEnemyTimeRunsAtTheFrameRateWithSelectionCirclesOff()
        {
            var hero = Run();
            // The command toggles the circles, so it runs only when they are on.
            if (CyroRia.MainMenu.S_MM_Settings.EnemySelectionCirclesEnabled) Host.Program.Run("toggleenemyselectioncircles");
            Assert.False(CyroRia.MainMenu.S_MM_Settings.EnemySelectionCirclesEnabled);
            var enemy = Spawn(at: hero.transform.position + new Vector3(0, 0, 30));    // idle and standing
            S_CombatManager.GetBuffOfType(BuffType.Blind).GetBuffInstance(SkillType.None, hero, enemy).ApplyBuff();   // 3 s
            Host.Program.Wait(2);
            // Still blind after 2 s and clear by 3.5, which fits the buff's 3 s.
            Assert.True(enemy.IsBlind);
            Host.Program.Wait(1.5f);
            Assert.False(enemy.IsBlind);
        }

        // The other enemy kinds: the champion's special, the occultist's cast, the decorators their trees use.

        [Fact]
        public void ChampionEnragesBelowHalfThenMeteorsStrikeTheHeroAndLeaveBoulders()
        {
            var hero = Run();
            var champion = Spawn("UndyingChampion", hero.transform.position + new Vector3(0, 0, 30));   // idle, beyond its view
            // HP is put at 40 percent, below half, before the champion sees the hero.
            champion.Stats.SetCurrentHp(champion.Stats.MaxHitPoints * 0.4f);
            // Moved to 8 units ahead, inside its view, so it engages.
            champion.Teleport(hero.transform.position + new Vector3(0, 0, 8));
            Host.Program.Wait(2);
            Assert.True(champion.HasBuffOfType(BuffType.ChampionEnrage));
            var hp = hero.Stats.CurrentHP;
            Host.Program.Wait(9);                                                   // a meteor every 4 to 7 s, 1.5 s to its impact
            Assert.True(hero.Stats.CurrentHP < hp, "meteor hit " + hero.Stats.CurrentHP);
            // A destructible rock left by the meteors must exist.
            Assert.NotNull(Object.FindObjectOfType<CyroRia.Enviroment.S_DestructibleRock>());
        }

        [Fact]
        public void OccultistSacrificesTheHuskBesideItWhichRisesAgainAsItFalls()
        {
            var hero = Run();
            hero.Teleport(new Vector3(0, 0, -78));                   // within sight of the occultist's preset, 90 m south
            Host.Program.Wait(3);
            var occultist = Object.FindObjectOfType<S_Character_Enemy_HuskOccultist>();
            // The husk the occultist has chosen to drain.
            var husk = occultist.SacrificeTarget;
            Assert.True(husk.Stats.CurrentHP < husk.Stats.MaxHitPoints, "drained " + husk.Stats.CurrentHP);   // 20 true damage a second
            // The enemy count before the deaths, to find the one risen husk.
            var before = Object.FindObjectsOfType<S_Character_EnemyBase>().Length;
            Host.Program.Wait(4);
            Assert.False(husk.Alive);
            Assert.False(occultist.Alive);
            Assert.Equal(before + 1, Object.FindObjectsOfType<S_Character_EnemyBase>().Length);          // a husk risen in its place
        }

        [Fact]
        public void IstwanRaisesHisFallenInquisitorsWithOneCastBelowHisThreshold()
        {
            var hero = Run();
            // Rotating (0, 0, 37) by 60 degrees about y gives about (32.0, 0, 18.5).
            hero.Teleport(Quaternion.Euler(0, 60, 0) * new Vector3(0, 0, 37));   // within sight of Istwan's lair, 45 m north-east
            Host.Program.Wait(2);
            var istwan = Object.FindObjectsOfType<S_Character_EnemyBase>().First(e => e.name.StartsWith("Istwan"));
            int casts = 0;
            // Counts Istwan's spell casts from here on.
            istwan.OnSpellCast.AddListener(() => casts++);
            // Loops over a copy of Allies, so killing them does not disturb the loop.
            foreach (var inquisitor in istwan.Allies.ToArray()) inquisitor.Stats.Die(SkillType.None, DamageType.Physical);
            istwan.Stats.SetCurrentHp(istwan.Stats.MaxHitPoints * 0.7f);           // below his 75% threshold
            Host.Program.Wait(3);
            Assert.Equal(1, casts);                                                  // its cast clip plays once
            // After the single cast, every ally is alive again.
            Assert.All(istwan.Allies, a => Assert.True(a.Alive));
        }

        [Fact]
        public void DecoratorsReadTheirRuleAndAnUntickedOneInvertsIt()
        {
            var hero = Run();
            var champion = Spawn("UndyingChampion", hero.transform.position + new Vector3(0, 0, 30));   // idle, beyond its view
            var controller = champion.GetComponent<S_EnemyController>();
            // Builds a one-node tree holding a single decorator and evaluates it directly, without
            // ticking any brain.
            bool Is(AIDecoratorType type, bool ticked, params float[] values)
            {
                var tree = ScriptableObject.CreateInstance<SO_BehaviorTree>();
                tree.Nodes = new[] { new S_BehaviorNode { Decorators = new[] { new S_BehaviorDecorator(type) { Values = values, Ticked = ticked } } } };
                return ((S_AI_BrainState[])Field(new S_AI_Brain(tree, controller), "states"))[0].Decorators[0].Evaluate();
            }
            // With no hero in focus the ticked rule fails, and unticked the same rule passes.
            Assert.False(Is(AIDecoratorType.DistanceToEnemyLessThan, true, 100));     // no hero in focus yet
            Assert.True(Is(AIDecoratorType.DistanceToEnemyLessThan, false, 100));
            Assert.True(Is(AIDecoratorType.SkillCooldownReady, true, 0));
            Assert.False(Is(AIDecoratorType.SkillCooldownReady, false, 5));          // no such skill: false, ticked or not
            Assert.True(Is(AIDecoratorType.IndexedAttackReady, true, 3));
            // A random value in the draw is always below 1 and never below 0.
            Assert.True(Is(AIDecoratorType.RandomValueLessThan, true, 1));
            Assert.False(Is(AIDecoratorType.RandomValueLessThan, true, 0));
            Assert.True(Is(AIDecoratorType.HPAboveThreshold, true, 0.5f));
            // At 40 percent HP the above-half rule fails.
            champion.Stats.SetCurrentHp(champion.Stats.MaxHitPoints * 0.4f);
            Assert.False(Is(AIDecoratorType.HPAboveThreshold, true, 0.5f));
            // The buff type goes in as a float decorator value.
            Assert.False(Is(AIDecoratorType.HasBuffOfType, true, (float)BuffType.ChampionEnrage));

            champion.Teleport(hero.transform.position + new Vector3(0, 0, 8));
            Host.Program.Wait(2);                                                    // in combat: it enrages, leaps, swings
            Assert.True(Is(AIDecoratorType.HasBuffOfType, true, (float)BuffType.ChampionEnrage));
            Assert.True(Is(AIDecoratorType.DistanceToEnemyLessThan, true, 10));
            Assert.False(Is(AIDecoratorType.DistanceToEnemyLessThan, true, 0.1f));
            Assert.True(Is(AIDecoratorType.InLineOfSight, true));
            Assert.False(Is(AIDecoratorType.EnemyBehindBack, true));
            Assert.False(Is(AIDecoratorType.HasAllies, true));                       // the hero fights it alone
            Assert.True(Is(AIDecoratorType.HasInjuredAllies, true));                 // the hero's foes below 3/4 HP count, itself among them
        }

        [Fact]
        public void AlphaRatFrenziesItsPackInCombatUntilItDiesAndTheClericHealsItsMostWoundedAlly()
        {
            Run();
            // Godmode keeps the hero alive among the lair packs.
            Host.Program.Run("godmode");
            Host.Program.Run("teleporttolocation AlphaRatLair");                  // 10 m short of the pack, within its sight
            Host.Program.Wait(1.5f);
            var alpha = Object.FindObjectsOfType<S_Character_EnemyBase>().First(e => e.CharacterID == "Lair_AlphaRat");
            Assert.True(alpha.InCombat);
            var rats = alpha.Allies.ToArray();
            // The alpha has exactly two rats as allies.
            Assert.Equal(2, rats.Length);
            Assert.All(rats, rat => Assert.True(rat.HasBuffOfType(BuffType.Trample)));   // the aura's frenzy on the rats round it
            Assert.False(alpha.HasBuffOfType(BuffType.Trample));                    // not on itself
            // Two frames after the alpha dies the frenzy is gone from both rats.
            alpha.Stats.Die(SkillType.None, DamageType.Physical);
            Host.Program.Frames(2);
            Assert.All(rats, rat => Assert.False(rat.HasBuffOfType(BuffType.Trample)));

            Host.Program.Run("teleporttolocation DeprivedClericLair");
            Host.Program.Wait(1.5f);
            var cleric = Object.FindObjectsOfType<S_Character_EnemyBase>().First(e => e.CharacterID == "Lair_DeprivedCleric");
            // Single fails unless the herald is the cleric's only ally.
            var herald = Assert.Single(cleric.Allies);
            Assert.True(cleric.InCombat);
            herald.Stats.SetCurrentHp(herald.Stats.MaxHitPoints * 0.5f);
            Host.Program.Wait(2.5f);                                                // once its throw is done
            // Half of maximum plus the heal of 30, checked to one decimal.
            Assert.Equal(herald.Stats.MaxHitPoints * 0.5f + 30, herald.Stats.CurrentHP, 1);   // its heal of 30 on the wounded herald
            herald.Stats.SetCurrentHp(herald.Stats.MaxHitPoints * 0.5f);
            Host.Program.Wait(1);
            // Wounded again, the herald gets no second heal within one second.
            Assert.Equal(herald.Stats.MaxHitPoints * 0.5f, herald.Stats.CurrentHP, 1);        // not again within its 8 s cooldown
        }

        /// <summary>A run's hero and an undying champion 8 m before it, about to leap.</summary>
        static (S_Player_Character, S_Character_EnemyBase) LeapingChampion()
        {
            var hero = Run();
            Random.InitState(1);                                                     // its leap's roll taken
            var champion = Spawn("UndyingChampion", hero.transform.position + new Vector3(0, 0, 30));   // idle, beyond its view
            // Moved to 8 units ahead, inside the champion's view, so it engages with a leap.
            champion.Teleport(hero.transform.position + new Vector3(0, 0, 8));
            return (hero, champion);
        }

        [Fact]
        public void ChampionSwingsAgainAfterTheSlamOfItsLeap()
        {
            var (hero, champion) = LeapingChampion();
            Host.Program.Wait(1.5f);
            float slammed = hero.Stats.CurrentHP;
            // The hero starts at 100, so any lower HP means the slam hit it.
            Assert.True(slammed < 100, "slammed to " + slammed);                    // it leapt and landed beside the hero
            Host.Program.Wait(2);
            // A further HP loss after the slam comes from a swing.
            Assert.True(hero.Stats.CurrentHP < slammed, "then " + hero.Stats.CurrentHP);   // the landing's attack over, it swings again
        }

        [Fact]
        public void ChampionWhoseLeapEndsAgainstTheHeroFallsToTheGroundAndWalksAfterIt()
        {
            var (hero, champion) = LeapingChampion();
            Host.Program.Run("/press Console/Toggle");                              // the console gives the keyboard back
            float ended = 0;                                                         // its height when its flight ended
            // Walks at half speed toward the champion, for 90 frames, pressing each frame.
            for (int i = 0; i < 90; i++)
            {
                // The state is read before the frame, so a flight that ends during the frame can
                // be caught.
                bool jumping = champion.Jumping;
                InputSystem.Press("Player/Movement", new Vector2(0, 0.5f));          // the hero walks out to it
                Host.Program.Frames(1);
                // Records the height on the frame in which the jump ended.
                if (jumping && !champion.Jumping) ended = champion.transform.position.y;
            }
            InputSystem.Release("Player/Movement");
            Assert.True(ended > 0.3f, "ended at " + ended);                          // the hero met it in the air
            Host.Program.Wait(1);
            // A second later the champion is back at exactly ground height.
            Assert.Equal(0f, champion.transform.position.y);
            var at = champion.transform.position;
            // With the hero 14 units south, the champion has to walk more than 3 units after it.
            hero.Teleport(at + new Vector3(0, 0, -14));
            Host.Program.Wait(2);
            Assert.True((champion.transform.position - at).magnitude > 3, "walked to " + champion.transform.position);
        }
    }
}
