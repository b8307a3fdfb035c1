/*
 * Checks the player's progression and skills in a running game: level-ups and their skill offers,
 * reroll and banish counts, skill levels and slots, stat multipliers, buff stacking, and the
 * chill-to-freeze chain. It also covers a range of skills and items that act on hits, kills,
 * dashes and attacks. Each test starts a run with CombatTests.Run, often spawns enemies with
 * CombatTests.Spawn, and drives the game with console commands, pressed input actions and waits in
 * game time. It then reads stats, buffs, health and the level-up screen's children. The console
 * helper Type must close the console before any game input is pressed.
 */
using System.Linq;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SkillTests
    {
        /// <summary>
        /// The cast reaches the player-only parts of the stats: level, XP, reroll and banish
        /// counts.
        /// </summary>
        static S_StatsController_Player Stats(S_Player_Character hero) => (S_StatsController_Player)hero.Stats;

        /// <summary>Console lines as typed, then the console closed again so that game input reaches the game.</summary>
        static void Type(params string[] lines)
        {
            foreach (var l in lines) Host.Program.Run(l);
            // When no lines are given, only the toggle is sent, which is how Type() closes a
            // console that is still open.
            Host.Program.Run("/press Console/Toggle");
        }

        static S_UI_LevelUpController LevelUpScreen => Object.FindObjectOfType<S_UI_LevelUpController>();

        /// <summary>
        /// Skills are listed in the order their cards sit under the level-up screen. Index 0 is the
        /// one Selection1 picks, as the first test asserts.
        /// </summary>
        static SkillType[] Offered() =>
            LevelUpScreen.GetComponentsInChildren<S_UI_DetailedSkillDescription>().Select(d => d.Skill.SkillType).ToArray();

        /// <summary>
        /// A stat object of one type and amount, which can be added and later removed as the same
        /// instance.
        /// </summary>
        static S_Stat St(StatType t, float a) => new S_Stat(t) { Amount = a };

        /// <summary>
        /// The status bar's HPText. The barrier shows there as a coloured number after the HP.
        /// </summary>
        static string StatusBarText => Object.FindObjectOfType<S_UI_StatusBar>().GetComponentsInChildren<TMPro.TMP_Text>().First(x => x.name == "HPText").text;

        [Fact]
        public void LevelUpRaisesStatsHealsAndItsOfferAddsThePickedSkill()
        {
            var hero = CombatTests.Run();
            var stats = Stats(hero);
            // At level 1 the first level costs 10 XP.
            Assert.Equal(10, stats.RequiredExp);
            // HP is set to 50 of 100, so the ratio kept at the level-up is 0.5: 0.5 × 110 = 55,
            // plus 22 healed gives 77.
            hero.Stats.SetCurrentHp(50);
            Type("addxp 25");                                                  // 10 for level 2, 15 of the 20 for level 3
            Assert.Equal(2, stats.Level);
            Assert.Equal(15, stats.CurrentXP);
            Assert.Equal(20, stats.RequiredExp);
            // Two frames let the level-up's stat and heal changes apply.
            Host.Program.Frames(2);
            Assert.Equal(110, hero.Stats.MaxHitPoints);                        // +10 per level
            Assert.Equal(50 / 100f * 110 + 22, hero.Stats.CurrentHP, 1);       // ratio kept, then 20 percent of max healed

            Host.Program.Run("/press Player/ShowSkillRewards");
            // 30 frames give the level-up screen time to open.
            Host.Program.Frames(30);
            Assert.True(LevelUpScreen.Visible);
            var offer = Offered();
            Assert.Equal(3, offer.Length);
            var names = LevelUpScreen.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.name == "skillNameTMP").Select(t => t.text).ToArray();
            // Each card's name text is the localisation key "SkillName_" plus the skill type, in
            // the offer's order.
            Assert.Equal(offer.Select(s => "SkillName_" + s), names);
            Host.Program.Run("/press IngameRewards/Selection1");
            Host.Program.Run("/press IngameRewards/Confirm");
            Host.Program.Frames(60);
            Assert.False(LevelUpScreen.Visible);
            // The confirmed pick becomes the hero's only active skill.
            Assert.Equal(offer[0], hero.Skills.ActiveSkills.Single().SkillType);
            // The single level gained queued a single offer, and the pick used it up.
            Assert.True(S_UI_IngameUI.SkillRewardQueueEmpty);
        }

        [Fact]
        public void RerollAndBanishSpendTheirCounts()
        {
            var hero = CombatTests.Run();
            var stats = Stats(hero);
            // After these commands, the reroll count is 1 and a level-up gives an offer to spend
            // it on.
            Type("addrerolls", "addbanishes", "levelup");
            Assert.Equal(1, stats.RerollsRemaining);
            Host.Program.Run("/press Player/ShowSkillRewards");
            Host.Program.Frames(30);
            Host.Program.Run("/press IngameRewards/Reroll");
            Assert.Equal(0, stats.RerollsRemaining);
            // A reroll replaces the offer with a new one of the same size, three cards.
            Assert.Equal(3, Offered().Length);
            Host.Program.Run("/press IngameRewards/Reroll");                   // none left: the offer stays
            Assert.Equal(0, stats.RerollsRemaining);

            var banished = Offered()[0];
            // Banish acts on the first offered card. That skill joins the generator's banished
            // list and is absent from a new offer from GetLevelUpSkills(false).
            Host.Program.Run("/press IngameRewards/Banish");
            Host.Program.Run("/press IngameRewards/Selection1");
            Host.Program.Run("/press IngameRewards/Confirm");
            Host.Program.Frames(60);
            Assert.Equal(0, stats.BanishesRemaining);
            Assert.Contains(banished, S_SkillsGenerator.BanishedSkills);
            Assert.DoesNotContain(banished, S_SkillsGenerator.GetLevelUpSkills(false).Select(s => s.SkillType));
        }

        [Fact]
        public void SkillLevelsFollowTheirTableThenGrowByTheScalingPastIt()
        {
            var hero = CombatTests.Run();
            // Slot 0 holds the aura, the only skill; level 4 is past its table, so the scaling
            // beyond the max level applies.
            Type("addskill NecrosisAura", "setskilllevel 0 4");
            var skill = hero.Skills.ActiveSkills.Single();
            Assert.Equal(4, skill.CurrentSkillLevel);
            // The enemy is spawned 30 units away so the aura does not touch it before its HP is
            // read. It is then moved to 3 units, inside the aura.
            var enemy = CombatTests.Spawn(at: hero.transform.position + new Vector3(0, 0, 30));
            float hp = enemy.Stats.CurrentHP;
            enemy.Teleport(hero.transform.position + new Vector3(0, 0, 3));
            Host.Program.Wait(0.5f);                                           // in combat: a tick at once, then each second
            Assert.Equal(8, hp - enemy.Stats.CurrentHP, 2);                    // level 2's 6 base, +1 for levels 3 and 4
            hp = enemy.Stats.CurrentHP;
            Host.Program.Wait(1);
            Assert.Equal(10, hp - enemy.Stats.CurrentHP, 2);                   // +2 per earlier tick on the same enemy (1, +0.5 twice)
            var config = (SO_SkillConfig_NecrosisAura)skill.GetConfig();
            Assert.Equal(6, config.Levels[1].BaseDamage);                      // the table itself is left as it was
            Assert.Equal(1, config.ScalingPastMaxLevel.BaseDamage);

            // Removing slot 0 takes away the only skill.
            Type("removeskill 0");
            Assert.Empty(hero.Skills.ActiveSkills);
        }

        [Fact]
        public void SkillSlotsLimitTheOffersAndUnlockingAddsOne()
        {
            var hero = CombatTests.Run();
            // The starting slot count is read so that each expected value is relative to it.
            int max = hero.Skills.CurrentMaxSkills;
            Type("unlockskillslot");
            // One unlock adds one slot, up to six: a start of 3 gives 4, a start of 6 stays 6.
            Assert.Equal(System.Math.Min(6, max + 1), hero.Skills.CurrentMaxSkills);
            Type("unlockskillslot 5");
            Assert.Equal(6, hero.Skills.CurrentMaxSkills);                     // never past six

            Type("addskill NecrosisAura", "addskill Ricochet", "addskill AncientKnowledge");
            // With slots free, new skills can still be offered.
            Assert.True(hero.Skills.CanGainSkillChoices);                      // slots are left
            Type($"unlockskillslot {3 - max - hero.Skills.AdditionalSkillSlots}");   // down to the three taken
            Assert.Equal(0, hero.Skills.RemainingSkillSlots);
            Assert.True(hero.Skills.CanGainSkillChoices);                      // level 1 of 2: they can still level
            // Adding a skill the hero already has raises its level instead of taking a slot; level
            // 2 is the top for each of these three.
            Type("addskill NecrosisAura", "addskill Ricochet", "addskill AncientKnowledge");
            Assert.All(hero.Skills.ActiveSkills, s => Assert.Equal(2, s.BaseSkillLevel));
            Assert.False(hero.Skills.CanGainSkillChoices);                     // no slot and nothing to level
            Type("levelup");
            Assert.True(S_UI_IngameUI.SkillRewardQueueEmpty);                  // so a level-up queues no offer
        }

        [Fact]
        public void XPGrantsCrossSeveralLevelsAlongTheCurve()
        {
            var hero = CombatTests.Run();
            var stats = Stats(hero);
            int levelUps = 0;
            stats.OnLevelUp.AddListener(() => levelUps++);
            // 10, 20 and 30 pay for levels 2, 3 and 4 in one grant. 5 is left over at level 4,
            // where the next level costs 35.
            stats.AddExp(10 + 20 + 30 + 5);
            Assert.Equal(4, stats.Level);
            // One grant that crosses three levels fires the level-up event three times.
            Assert.Equal(3, levelUps);
            Assert.Equal(5, stats.CurrentXP);
            Assert.Equal(35, stats.CalculateRequiredXPToLevelUp());
            // 100 base hit points plus 10 for each of the three levels gained gives 130.
            Assert.Equal(130, hero.Stats.GetStatAmount(StatType.HitPoints));
            // A grant of zero raises no level.
            stats.AddExp(0);
            Assert.Equal(4, stats.Level);
        }

        [Fact]
        public void StatMultipliersFollowTheirRules()
        {
            var hero = CombatTests.Run();
            var s = hero.Stats;
            // Mult adds just enough of the stat to bring its total to the given amount, reads the
            // multiplier, then removes that same stat object. Each check therefore starts from the
            // hero's own values.
            float Mult(StatType t, float amount)
            {
                var stat = St(t, amount - s.GetStatAmount(t));
                s.AddStat(stat);
                float m = s.CalculateMultiplier(t);
                s.RemoveStat(stat);
                return m;
            }
            // +50 movement speed gives 1 + 50 / 100 = 1.5.
            Assert.Equal(1.5f, Mult(StatType.MovementSpeed, 50), 3);
            // -100 gives 1 / (1 + 100 / 100) = 0.5.
            Assert.Equal(0.5f, Mult(StatType.MovementSpeed, -100), 3);        // slowed by division, never to zero
            // 90 is cut to 75, leaving 1 - 0.75 = 0.25.
            Assert.Equal(0.25f, Mult(StatType.CooldownReduction, 90), 3);      // capped at 75
            Assert.Equal(0f, Mult(StatType.BlockForce, 150), 3);
            Assert.Equal(1f, Mult(StatType.Armor, -50), 3);                    // negative armor counts as none
            // -50 resistance gives 1 + 0.5, so hits of that type deal half again as much.
            Assert.Equal(1.5f, Mult(StatType.FireResistance, -50), 3);         // negative resistance adds linearly
        }

        [Fact]
        public void BuffsStackRefreshAndExpireByTheirBehaviour()
        {
            var hero = CombatTests.Run();
            var t = CombatTests.Spawn(at: hero.transform.position + new Vector3(0, 0, 30));
            var shock = S_CombatManager.GetBuffOfType(BuffType.Shocked);        // adds and refreshes, 4 s, at most 5
            // Six applications against a cap of five leave five stacks.
            for (int i = 0; i < 6; i++) shock.GetBuffInstance(SkillType.None, hero, t).ApplyBuff();
            Assert.Equal(5, t.GetBuffOfType(BuffType.Shocked).CurrentStacks);
            Host.Program.Wait(3);
            shock.GetBuffInstance(SkillType.None, hero, t).ApplyBuff();        // refreshes the timer
            // 3 s before the refresh and 3 s after it total 6 s, past the 4 s duration, but only 3
            // s since the refresh, so the buff is still there.
            Host.Program.Wait(3);
            Assert.True(t.HasBuffOfType(BuffType.Shocked));
            // 1.2 s more passes the refreshed 4 s, and the buff is gone.
            Host.Program.Wait(1.2f);
            Assert.False(t.HasBuffOfType(BuffType.Shocked));

            float res = t.Stats.GetStatAmount(StatType.AllResistances);
            var exposed = S_CombatManager.GetBuffOfType(BuffType.Exposed);      // refreshes only
            exposed.GetBuffInstance(SkillType.None, hero, t).ApplyBuff();
            exposed.GetBuffInstance(SkillType.None, hero, t).ApplyBuff();
            // Two applications keep one instance, and the resistance drop of 10 counts only once.
            Assert.Single(t.ActiveBuffs);
            Assert.Equal(res - 10, t.Stats.GetStatAmount(StatType.AllResistances));

            var channel = ((SO_SkillConfig_BuffOnChannel)S_SkillsGenerator.GetConfigForSkill(SkillType.BuffOnChannel)).BuffToApplyWhileChanneling;
            channel.GetBuffInstance(SkillType.None, hero, t).ApplyBuff();      // adds a stack each time, duration 0
            channel.GetBuffInstance(SkillType.None, hero, t).ApplyBuff();
            Assert.Equal(3, t.ActiveBuffs.Count);
            Host.Program.Wait(5);
            // After 5 s only the Exposed debuff has run out; both channel buffs remain.
            Assert.Equal(2, t.ActiveBuffs.Count);                              // duration 0: permanent
        }

        [Fact]
        public void ChillStacksToAFreezeThenThaws()
        {
            var hero = CombatTests.Run();
            var enemy = CombatTests.Spawn(at: hero.transform.position + new Vector3(0, 0, 30));
            var chill = S_CombatManager.GetBuffOfType(BuffType.Chilled);
            // Each chill stack takes 20 movement speed: one stack gives -20, three give -60.
            float speed = enemy.Stats.GetStatAmount(StatType.MovementSpeed);
            chill.GetBuffInstance(SkillType.None, hero, enemy).ApplyBuff();
            Assert.True(enemy.IsChilled);
            Assert.Equal(1, enemy.GetBuffOfType(BuffType.Chilled).CurrentStacks);
            Assert.Equal(speed - 20, enemy.Stats.GetStatAmount(StatType.MovementSpeed), 2);
            chill.GetBuffInstance(SkillType.None, hero, enemy).ApplyBuff();
            chill.GetBuffInstance(SkillType.None, hero, enemy).ApplyBuff();
            Assert.Equal(3, enemy.GetBuffOfType(BuffType.Chilled).CurrentStacks);
            Assert.Equal(speed - 60, enemy.Stats.GetStatAmount(StatType.MovementSpeed), 2);
            chill.GetBuffInstance(SkillType.None, hero, enemy).ApplyBuff();    // one more at the cap freezes
            Assert.False(enemy.IsChilled);
            Assert.True(enemy.IsFrozen);
            // The freeze removes the chill and its slow, so movement speed is back at its start.
            Assert.Equal(speed, enemy.Stats.GetStatAmount(StatType.MovementSpeed), 2);
            chill.GetBuffInstance(SkillType.None, hero, enemy).ApplyBuff();    // frozen: no new chill
            Assert.False(enemy.IsChilled);
            // After 2.5 s the freeze has ended and the enemy carries Thawed.
            Host.Program.Wait(2.5f);
            Assert.False(enemy.IsFrozen);
            Assert.True(enemy.HasBuffOfType(BuffType.Thawed));
            chill.GetBuffInstance(SkillType.None, hero, enemy).ApplyBuff();    // thawed: no new chill
            Assert.False(enemy.IsChilled);
        }

        [Fact]
        public void VerdalChoiceAppearsAtItsLevelAndThePickAddsItsSpirit()
        {
            var hero = CombatTests.Run(PlayerCharacter.Wildheart);
            // The Wildheart starts with Verdal in its first skill slot.
            Assert.Equal(SkillType.Verdal, hero.Skills.ActiveSkills[0].SkillType);
            float armor = hero.Stats.GetStatAmount(StatType.Armor);
            Type("levelup");                                                   // level 2: a skill offer and a spirit's choice
            Host.Program.Run("/press Player/ShowSkillRewards");
            Host.Program.Frames(30);
            Assert.Equal(SkillType.Verdal, Offered()[0]);                      // spirits come as the verdal's bonuses
            var spirit = ((S_Skill_VerdalBonus)LevelUpScreen.GetComponentsInChildren<S_UI_DetailedSkillDescription>()[0].Skill).Spirit;
            Host.Program.Run("/press IngameRewards/Selection1");
            Host.Program.Run("/press IngameRewards/Confirm");
            Host.Program.Frames(60);
            // The pick adds 5 armor plus the spirit's enum value.
            Assert.Equal(armor + 5 + (int)spirit, hero.Stats.GetStatAmount(StatType.Armor));
        }

        [Fact]
        public void OnHitSkillChillsWhatItsOwnerHitsDirectly()
        {
            var hero = CombatTests.Run();
            Type("addskill Frostbite");
            var enemy = CombatTests.Spawn(at: hero.transform.position + new Vector3(0, 0, 30));
            // Both hits deal 1 physical damage from the hero. Only the one flagged as an attack
            // triggers the chill.
            enemy.TakeDamage(new S_Damage(hero, new S_DamageRange(DamageType.Physical, 1), 0, hero.transform.position, false, DamageFlag.Dot));
            Assert.False(enemy.IsChilled);                                     // over time: no trigger
            enemy.TakeDamage(new S_Damage(hero, new S_DamageRange(DamageType.Physical, 1), 0, hero.transform.position, false, DamageFlag.Attack));
            Assert.True(enemy.IsChilled);
            // The chill records Frostbite as the skill that owns it.
            Assert.Equal(SkillType.Frostbite, enemy.GetBuffOfType(BuffType.Chilled).OwnerSkill);
        }

        [Fact]
        public void ActiveSkillLaunchesItsOrbOnlyOnceItsCooldownHasRun()
        {
            var hero = CombatTests.Run();
            Type("addskill PulsarOrb");
            var orb = hero.Skills.ActiveSkills.Single();
            var enemy = CombatTests.Spawn();
            Type();                                                           // the console closed again
            float hp = enemy.Stats.CurrentHP;
            Host.Program.Run("/press Player/UseActiveSkill");                 // its cooldown starts with the skill
            Host.Program.Wait(0.5f);
            Assert.Equal(hp, enemy.Stats.CurrentHP);
            // 0.5 + 4.5 s = 5 s after the first press, the cooldown has run.
            Host.Program.Wait(4.5f);
            Assert.True(orb.IsReady);
            Host.Program.Run("/press Player/UseActiveSkill");
            Host.Program.Wait(0.5f);
            Assert.Equal(6, hp - enemy.Stats.CurrentHP, 2);                    // 5, +1 per hero level
            Assert.False(orb.IsReady);
            hp = enemy.Stats.CurrentHP;
            // 0.5 + 2.5 s = 3 s after the launch, the orb is gone but the skill is not ready yet.
            Host.Program.Wait(2.5f);                                          // the orb has ended, the cooldown has not
            Host.Program.Run("/press Player/UseActiveSkill");
            Host.Program.Wait(0.5f);
            Assert.Equal(hp, enemy.Stats.CurrentHP);
        }

        [Fact]
        public void KillsRaiseServitorsStackTheirBonusAndGiveBarrier()
        {
            var hero = CombatTests.Run();
            Type("destroyer", "addskill NecrosisAura", "addskill Servitor", "addskill SoulHarvest");   // the aura's hits kill
            // Slot 1 holds the Servitor, the second skill added.
            var servitor = hero.Skills.ActiveSkills[1];
            float bonus = hero.Stats.GetStatAmount(StatType.IncreasedSkillDamage);
            CombatTests.Spawn();
            Host.Program.Wait(1);
            // The first kill gives no stack yet, but it gives 10 barrier, which the status bar
            // shows in blue after the HP.
            Assert.Equal(0, servitor.TotalStacks);
            Assert.Equal(10, hero.Stats.CurrentBarrier, 2);
            Assert.EndsWith("<color=#57BFFB>10</color>", StatusBarText);
            CombatTests.Spawn();
            Host.Program.Wait(1);
            Assert.Equal(1, servitor.TotalStacks);                             // one stack per two kills
            Assert.Equal(bonus + 5, hero.Stats.GetStatAmount(StatType.IncreasedSkillDamage));
            // The second kill adds another 10 barrier, for 20 in all.
            Assert.Equal(20, hero.Stats.CurrentBarrier, 2);

            Type("destroyer", "removeskill 0");
            var enemy = CombatTests.Spawn();
            Type();
            // Targeting the nearest enemy sets the servitors on it.
            Host.Program.Run("/press Player/TargetNearest");
            Host.Program.Wait(1);
            Assert.True(enemy.HasBuffOfType(BuffType.DotPoison));             // servitors strike and poison
            Assert.InRange(enemy.Stats.MaxHitPoints - enemy.Stats.CurrentHP, 2 * 6, 2 * (6 + 7));   // 6 decay each, and some of the 7 its poison deals
        }

        [Fact]
        public void ChannelledSkillHoldsItsBuffWhileTheOffhandIsUsed()
        {
            var hero = CombatTests.Run();
            Type("addskill BuffOnChannel");
            hero.Inventory.EquipItem(CyroRia.Inventory.S_ItemGenerator.GenerateItem(Resources.Load<CyroRia.Inventory.SO_ItemBaseDefinition>("Items/Shield")));
            float armor = hero.Stats.GetStatAmount(StatType.Armor);
            // Pressing UseOffhand with the shield equipped starts the channel, and the channelled
            // buff adds 20 armor only while the button is held.
            UnityEngine.InputSystem.InputSystem.Press("Player/UseOffhand", 1f);
            Host.Program.Frames(2);
            Assert.Equal(armor + 20, hero.Stats.GetStatAmount(StatType.Armor));
            UnityEngine.InputSystem.InputSystem.Release("Player/UseOffhand");
            Host.Program.Frames(2);
            Assert.Equal(armor, hero.Stats.GetStatAmount(StatType.Armor));
            Host.Program.Run("/hold Player/UseOffhand 1 0.1");                   // a held button performs once: one buff, gone on release
            Assert.Equal(armor, hero.Stats.GetStatAmount(StatType.Armor));
            Assert.False(hero.HasBuffOfType(BuffType.Shrouded));
        }

        [Fact]
        public void TrailAndSpearsStrikeTheEnemyInCombat()
        {
            var hero = CombatTests.Run();
            Type("addskill EmberTrail", "addskill IceSpears");
            // Four seconds of waiting leaves two spears ready overhead.
            Host.Program.Wait(4);                                              // two spears grow overhead
            Assert.Equal(2, hero.Skills.ActiveSkills[1].TotalStacks);
            var enemy = CombatTests.Spawn();
            Type();
            Host.Program.Run("/press Player/TargetNearest");
            Host.Program.Wait(1);
            Assert.True(enemy.IsChilled);                                      // the spears' hits
            Assert.True(enemy.HasBuffOfType(BuffType.Exposed));                // the trail's traps
            // Both spears were spent on the enemy, so no stacks remain.
            Assert.Equal(0, hero.Skills.ActiveSkills[1].TotalStacks);
        }

        [Fact]
        public void TheEffigysSkillAddsAStackOfItsEnchantedStatPerKill()
        {
            var hero = CombatTests.Run();
            Type("spawnuniqueitem TwistedCrowEffigy");
            // The item offer holds the spawned unique; picking it equips it in the necklace slot.
            Host.Program.Run("/press Player/ShowItemRewards");
            Host.Program.Run("/press IngameRewards/Selection1");
            Host.Program.Wait(1);
            var effigy = hero.Inventory.EquippedItems[InventorySlots.Necklace];
            Assert.Equal(0, hero.Stats.GetStatAmount(StatType.BonusPhysicalDamage));
            CombatTests.Spawn();
            CombatTests.Spawn();
            // killall kills both spawned enemies.
            Type("killall");
            Host.Program.Wait(1);
            Assert.Equal(2, effigy.EnchantedStats[0].Amount);                  // one per kill
            Assert.Equal(2, hero.Stats.GetStatAmount(StatType.BonusPhysicalDamage));
        }

        [Fact]
        public void DashChargesTheEnemyAheadAndLeavesAPoisonTrapWhereItStarted()
        {
            var hero = CombatTests.Run();
            Type("godmode", "addskill ToxicTrap", "addskill Charge");
            var start = hero.transform.position;
            // The enemy 5 units ahead lies in the dash's path.
            var enemy = CombatTests.Spawn(at: start + new Vector3(0, 0, 5));
            Type();
            Host.Program.Run("/press Player/Dash");
            Host.Program.Wait(0.5f);
            Assert.Equal(enemy.Stats.MaxHitPoints - 10, enemy.Stats.CurrentHP, 2);    // the charge's blow on arrival
            Assert.True(enemy.HasBuffOfType(BuffType.Stunned));
            // Exactly one trap exists, and it lies within 0.5 units of where the dash started.
            var trap = Object.FindObjectsOfType<S_Trap>().Single();
            Assert.Equal(TrapType.ToxicTrap, trap.Type);
            Assert.True((trap.transform.position - start).magnitude < 0.5f);
            Assert.False(trap.Activated);                                      // armed by the first enemy to step in
        }

        [Fact]
        public void BerserkGivesItsStatsPerPercentOfHPMissing()
        {
            var hero = CombatTests.Run();
            Type("addskill Berserk");
            float damage = hero.Stats.GetStatAmount(StatType.IncreasedPhysicalDamage), speed = hero.Stats.GetStatAmount(StatType.AttackSpeed);
            // At 60 of 100 HP, 40 percent is missing. That gives +40 increased physical damage and
            // +20 attack speed, i.e. 1 and 0.5 per percent.
            hero.Stats.SetCurrentHp(60);
            Host.Program.Frames(2);
            Assert.Equal(damage + 40, hero.Stats.GetStatAmount(StatType.IncreasedPhysicalDamage), 2);
            Assert.Equal(speed + 20, hero.Stats.GetStatAmount(StatType.AttackSpeed), 2);
        }

        [Fact]
        public void HitsTakenStrikeBackChillTheAttackerAndStackGrudges()
        {
            var hero = CombatTests.Run();
            Type("addskill Retribution", "addskill FrozenArmor", "addskill HoldingGrudges");
            // Slot 2 holds HoldingGrudges, the third skill added.
            var grudges = hero.Skills.ActiveSkills[2];
            float armor = hero.Stats.GetStatAmount(StatType.Armor);            // the items' and the frozen armor's 10
            var husk = CombatTests.Spawn();
            // Waits at most 180 frames for the husk's first hit, stopping as soon as the hero's HP
            // drops.
            for (int i = 0; i < 180 && hero.Stats.CurrentHP == hero.Stats.MaxHitPoints; i++) Host.Program.Frames(1);
            Host.Program.Frames(10);                                           // retribution's area grows over 0.1 s
            Assert.Equal(1, grudges.TotalStacks);
            Assert.True(husk.IsChilled);                                       // the frozen armor's reflected frost
            Assert.Equal(5 + 0.1f * armor + 5, husk.Stats.MaxHitPoints - husk.Stats.CurrentHP, 2);   // retribution's 5 and 0.1 per armor, then 5 frost
            Assert.Equal(armor + 2 + 2, hero.Stats.GetStatAmount(StatType.Armor));   // a grudge's 2, and retribution's 2 for the husk it struck
        }

        [Fact]
        public void TheShieldsWardBlocksAHitAndTheFifthAttackBreathesFire()
        {
            var hero = CombatTests.Run();
            Type("addskill ShieldBash", "addskill DragonsBreath");
            hero.Inventory.EquipItem(CyroRia.Inventory.S_ItemGenerator.GenerateItem(Resources.Load<CyroRia.Inventory.SO_ItemBaseDefinition>("Items/Shield")));
            Host.Program.Frames(2);
            // The ShieldBash and the equipped shield give the hero a damage absorption buff, the
            // ward.
            Assert.Contains(hero.ActiveBuffs, b => b is S_DamageAbsorptionBuffInstance);
            var husk = CombatTests.Spawn();
            Type();                                                            // the console closed again
            // Waits at most 180 frames for the ward to be spent.
            for (int i = 0; i < 180 && hero.ActiveBuffs.Any(b => b is S_DamageAbsorptionBuffInstance); i++) Host.Program.Frames(1);
            Assert.Equal(hero.Stats.MaxHitPoints, hero.Stats.CurrentHP);       // the husk's hit from the front is blocked, the ward spent
            // Slot 0, the ShieldBash, is on cooldown after the block.
            Assert.False(hero.Skills.ActiveSkills[0].IsReady);
            Host.Program.Wait(0.3f);
            Assert.True(husk.Stats.CurrentHP < husk.Stats.MaxHitPoints);       // the bash strikes back at the front

            int attacks = 0;
            hero.OnAttack.AddListener(() => attacks++);
            // Attacks until the husk burns, at most ten times. After each attack it checks that
            // burning has started exactly when five attacks have been counted.
            for (int i = 0; i < 10 && !husk.IsBurning; i++)
            {
                Host.Program.Run("/press Player/Attack");
                Host.Program.Wait(0.6f);
                Assert.Equal(attacks >= 5, husk.IsBurning);                   // the sword's blows are physical: the fifth attack's breath burns
            }
        }

        [Fact]
        public void StepRayKeepsakesBoulderAndCurseStrikeTheEnemiesAround()
        {
            var hero = CombatTests.Run();
            Type("addskill VoidStep", "addskill GoreEye", "addskill SaintsKeepsakes", "addskill BoulderBreaker", "addskill SoulDecay");
            var skills = hero.Skills.ActiveSkills;
            var enemy = CombatTests.Spawn();
            Type();
            // Targeting first sends the dash toward the enemy.
            Host.Program.Run("/press Player/TargetNearest");
            Host.Program.Run("/press Player/Dash");
            Host.Program.Wait(0.5f);
            Assert.True(enemy.IsChilled);                                      // where the dash ends
            Host.Program.Run("/press Player/Attack");
            Host.Program.Wait(1);
            Assert.True(enemy.IsBlind);                                        // the ray while attacking
            Host.Program.Run("/press Player/Attack");
            Host.Program.Wait(1);
            Assert.True(skills[2].DamageDone > 0);                             // the keepsakes' hit on a blind enemy
            Host.Program.Wait(1.5f);                                           // the boulder's cooldown
            Host.Program.Run("/press Player/Attack");
            Host.Program.Wait(1.5f);
            Assert.Contains(Object.FindObjectsOfType<CyroRia.Enviroment.S_DestructibleRock>(), r => r.name.StartsWith("VFX_LodgedBoulder"));
            Assert.True(skills[3].DamageDone > 0);                             // the landing's area hit
            Host.Program.Wait(2);
            Assert.Equal(20, enemy.Stats.GetStatAmount(StatType.IncreasedDamageTaken));   // the curse, once its cooldown is over
        }
    }
}
