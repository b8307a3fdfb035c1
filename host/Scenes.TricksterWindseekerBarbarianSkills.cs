// Scene 1's skill pool, the trickster's, windseeker's and barbarian's skills and the swirling arcana: their configs, and the traps, missiles and
// effects they spawn, with the sound scripts of the bolt and the windfury gust.
using System.Collections.Generic;
using System.Linq;
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static SO_SkillConfig[] SkillPool1()
        {
            S_DotInstance OverTime(DamageType type, float amount, float duration) => new S_DotInstance { Damage = new S_DamageInstance { Type = type, Amount = amount }, DotDuration = duration };

            // On dash: a poison trap where the owner stood, armed after half a second, poisoning and exposing the first to step in.
            var toxic = Skill<SO_SkillConfig_ToxicTrap>(SkillType.ToxicTrap, SkillGroup.Trickster);
            toxic.TrapType = TrapType.ToxicTrap;
            toxic.Area = 2;
            toxic.TrapDuration = 10;
            toxic.BuffToApply = Buff(BuffType.Exposed);
            SO_SkillConfig_ToxicTrap.ToxicTrapLevel Toxic(float damage, float resistances) => new SO_SkillConfig_ToxicTrap.ToxicTrapLevel
                { DamageOverTime = OverTime(DamageType.Decay, damage, 3), DebuffStats = new[] { new S_Stat(StatType.AllResistances) { Amount = resistances } } };
            toxic.Levels = new[] { Toxic(6, -10), Toxic(9, -15) };
            toxic.ScalingPastMaxLevel = Toxic(2, -2);

            // On hit: a chance to poison what the owner strikes.
            var venom = Skill<SO_SkillConfig_VenomousCoating>(SkillType.VenomousCoating, SkillGroup.Trickster);
            venom.Debuff = (SO_DamageDebuff)Buff(BuffType.DotPoison);
            SO_SkillConfig_VenomousCoating.VenomousCoatingLevel Venom(float chance, float damage) => new SO_SkillConfig_VenomousCoating.VenomousCoatingLevel
                { ChanceToApplyOnHit = chance, DamageOverTime = OverTime(DamageType.Decay, damage, 3) };
            venom.Levels = new[] { Venom(50, 4), Venom(60, 6) };
            venom.ScalingPastMaxLevel = Venom(5, 1);

            // On movement in combat: every 5 m a bomb thrown at an enemy near the owner, leaving a poison cloud (the rat king's bomb and cloud).
            var caustic = Skill<SO_SkillConfig_CausticBomb>(SkillType.CausticBomb, SkillGroup.Trickster);
            SO_SkillConfig_CausticBomb.CausticBombLevel Caustic(float damage, float heal) => new SO_SkillConfig_CausticBomb.CausticBombLevel
                { CloudDamage = OverTime(DamageType.Decay, damage, 3), HealPercentage = heal };
            caustic.Levels = new[] { Caustic(6, 0), Caustic(8, 2) };
            caustic.ScalingPastMaxLevel = Caustic(2, 1);

            // A wisp circling the owner, chaining lightning from the nearest enemy in its area to the next ones.
            var wrath = Skill<SO_SkillConfig_ThundergodsWrath>(SkillType.ThundergodsWrath, SkillGroup.Windseeker);
            SO_SkillConfig_ThundergodsWrath.ThundergodsLevel Wrath(float cooldown, float damage, int jumps) => new SO_SkillConfig_ThundergodsWrath.ThundergodsLevel
                { Cooldown = cooldown, DamageRange = new S_DamageRange(DamageType.Lightning, damage), Jumps = jumps };
            wrath.Levels = new[] { Wrath(3, 8, 2), Wrath(3, 10, 3) };
            wrath.ScalingPastMaxLevel = Wrath(0, 2, 1);

            // Each hit of the owner's skills: a stack of attack speed for a while.
            var cyclone = Skill<SO_SkillConfig_CycloneStrike>(SkillType.CycloneStrike, SkillGroup.Windseeker);
            cyclone.Duration = 4;
            SO_SkillConfig_CycloneStrike.CycloneStrikeLevel Cyclone(int stacks, float speed) => new SO_SkillConfig_CycloneStrike.CycloneStrikeLevel
                { MaxStacks = stacks, AttackSpeedPerStack = speed };
            cyclone.Levels = new[] { Cyclone(5, 4), Cyclone(6, 5) };
            cyclone.ScalingPastMaxLevel = Cyclone(1, 1);

            // On hit: a chance of a gust beside the struck enemy a quarter second later, hurting all in its area.
            var windfury = Skill<SO_SkillConfig_Windfury>(SkillType.Windfury, SkillGroup.Windseeker);
            SO_SkillConfig_Windfury.WindfuryLevel Windfury(float chance, float damage) => new SO_SkillConfig_Windfury.WindfuryLevel
                { ChanceToApplyOnHit = chance, DamageRange = new S_DamageRange(DamageType.Physical, damage) };
            windfury.Levels = new[] { Windfury(30, 6), Windfury(35, 8) };
            windfury.ScalingPastMaxLevel = Windfury(5, 2);

            // On its own timer in combat: a bolt at the enemy the owner faces.
            var spark = Skill<SO_SkillConfig_Spark>(SkillType.Spark, SkillGroup.Windseeker);
            spark.MissileType = MissileType.Lightningbolt;
            spark.Range = 12;
            SO_SkillConfig_Spark.SparkLevel Spark(float damage, float cooldown) => new SO_SkillConfig_Spark.SparkLevel
                { Damage = new S_DamageRange(DamageType.Lightning, damage), Cooldown = cooldown };
            spark.Levels = new[] { Spark(6, 2), Spark(8, 2) };
            spark.ScalingPastMaxLevel = Spark(2, 0);

            // On movement in combat: every 6 m a tornado that drifts to the nearest enemy, striking its area each second.
            var tornado = Skill<SO_SkillConfig_Tornado>(SkillType.Tornado, SkillGroup.Windseeker);
            SO_SkillConfig_Tornado.TornadoLevel Tornado(float distance, float damage) => new SO_SkillConfig_Tornado.TornadoLevel
                { DistanceTraveled = distance, DamageRange = new S_DamageRange(DamageType.Physical, damage) };
            tornado.Levels = new[] { Tornado(6, 5), Tornado(6, 7) };
            tornado.ScalingPastMaxLevel = Tornado(0, 2);

            // When the owner is hurt by other than a swing, a skill or over time: enemies around it burn for a share of its max HP,
            // and the owner heals by a share of that burning.
            var blood = Skill<SO_SkillConfig_BurningBlood>(SkillType.BurningBlood, SkillGroup.Barbarian);
            blood.Area = 4;
            blood.VFXEffect = VFXEffect.FireNova;
            blood.Debuff = (SO_DamageDebuff)Buff(BuffType.Burning);
            SO_SkillConfig_BurningBlood.BurningBloodLevel Blood(float percent, float steal) => new SO_SkillConfig_BurningBlood.BurningBloodLevel
                { MaxHPPercentToDamage = percent, FireLifeSteal = steal, DotDuration = 4 };
            blood.Levels = new[] { Blood(10, 20), Blood(12, 25) };
            blood.ScalingPastMaxLevel = Blood(2, 5);

            // Every third wind-up: the swing gains damage and speed, shown by an attack-modifier buff that the swing uses up, its blows the skill's.
            var execute = Skill<SO_SkillConfig_Execute>(SkillType.Execute, SkillGroup.Barbarian);
            execute.VisualBuff = BuffConfig(ScriptableObject.CreateInstance<SO_AttackModifierBuff>(), BuffType.Shrouded, StatusEffect.None, BuffBehaviour.RefreshDuration, 10);
            SO_SkillConfig_Execute.ExecuteLevel Execute(float damage, float speed) => new SO_SkillConfig_Execute.ExecuteLevel
                { AdditionalStats = new[] { new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = damage }, new S_Stat(StatType.AttackSpeed) { Amount = speed } } };
            execute.Levels = new[] { Execute(50, 30), Execute(60, 35) };
            execute.ScalingPastMaxLevel = Execute(10, 5);

            // The dash turned into a charge at the enemy ahead: a blow on arrival that stuns what it strikes.
            var charge = Skill<SO_SkillConfig_Charge>(SkillType.Charge, SkillGroup.Barbarian);
            charge.ChargeSpeed = 20;
            charge.Area = 3;
            var charging = ScriptableObject.CreateInstance<SO_DamageAbsorptionBuff>();
            BuffConfig(charging, BuffType.Charge, StatusEffect.None, BuffBehaviour.RefreshDuration, 2);
            charging.CountsAs = SO_DamageAbsorptionBuff.DamageAbsorptionType.Dodged;
            charge.DashBuff = charging;
            charge.StunBuff = Buff(BuffType.Stunned);
            SO_SkillConfig_Charge.ChargeLevel Charge(float damage, float range, float stun) => new SO_SkillConfig_Charge.ChargeLevel
                { Damage = new S_DamageRange(DamageType.Physical, damage), ChargeRange = range, StunDuration = stun };
            charge.Levels = new[] { Charge(10, 8, 1), Charge(14, 9, 1.2f) };
            charge.ScalingPastMaxLevel = Charge(4, 0.5f, 0.1f);

            // Damage and attack speed for each percent of the owner's HP missing.
            var berserk = Skill<SO_SkillConfig_Berserk>(SkillType.Berserk, SkillGroup.Barbarian);
            SO_SkillConfig_Berserk.BerserkLevel Berserk(float damage, float speed) => new SO_SkillConfig_Berserk.BerserkLevel
                { BonusPerMissingHP = new[] { new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = damage }, new S_Stat(StatType.AttackSpeed) { Amount = speed } } };
            berserk.Levels = new[] { Berserk(1, 0.5f), Berserk(1.5f, 0.75f) };
            berserk.ScalingPastMaxLevel = Berserk(0.25f, 0.1f);

            // On its own timer in combat: axes (or arcane blades) that swirl out round the owner and back, striking what they pass.
            SO_SkillConfig_SwirlingCarnage Swirling(SkillType type, SkillGroup group, VFXEffect effect, DamageType damage)
            {
                var c = Skill<SO_SkillConfig_SwirlingCarnage>(type, group);
                c.VfxEffect = effect;
                c.Range = 3;
                c.AxesMovementSpeed = 180;
                c.Duration = 2;
                c.NumberOfProjectiles = 3;
                c.Cooldown = 5;
                c.DamageBonusPerKill = 0.01f;
                c.FireOnlyInCombat = true;
                c.Levels = new[] { new SO_SkillConfig_SwirlingCarnage.SwirlingCarnageLevel { DamageRange = new S_DamageRange(damage, 6) },
                    new SO_SkillConfig_SwirlingCarnage.SwirlingCarnageLevel { DamageRange = new S_DamageRange(damage, 8) } };
                c.ScalingPastMaxLevel = new SO_SkillConfig_SwirlingCarnage.SwirlingCarnageLevel { DamageRange = new S_DamageRange(damage, 2) };
                return c;
            }
            var carnage = Swirling(SkillType.SwirlingCarnage, SkillGroup.Barbarian, VFXEffect.SwirlingCarnage, DamageType.Physical);
            var arcana = Swirling(SkillType.SwirlingArcana, SkillGroup.Astromancer, VFXEffect.SwirlingArcana, DamageType.Magic);

            return new SO_SkillConfig[]
                { toxic, venom, caustic, wrath, cyclone, windfury, spark, tornado, blood, execute, charge, berserk, carnage, arcana };
        }

        static partial void SkillPoolContent1(Transform root)
        {
            var cm = CombatManagerPrefab;
            Set(cm, "TrapPrefabs", ((GameObject[])FieldOf(cm.GetType(), "TrapPrefabs").GetValue(cm)).Append(Trap("ToxicTrap", TrapType.ToxicTrap)).ToArray());
            var bolt = Missile<S_Missile>(MissileType.Lightningbolt);
            var boltSound = bolt.AddComponent<S_Fmod_LightningBolt>();
            (boltSound.missileLaunchSound, boltSound.missileHitSound, boltSound.thisMissile) = (Ev("event:/Projectiles/LightningBoltFlight"), Ev("event:/Projectiles/LightningBoltHit"), bolt.GetComponent<S_Missile>());
            Missiles(bolt);

            var vfx = VfxManagerPrefab;
            var effects = new List<GameObject>((GameObject[])FieldOf(vfx.GetType(), "VFXPrefabs").GetValue(vfx));
            var wisp = StandInEngine.NewPrefab("ThundergodsWrath").AddComponent<S_Skill_ThundergodsWrath_Effect>();
            Wire(wisp);
            var chain = StandInEngine.NewPrefab("ChainLightning").AddComponent<S_Skill_ChainLightning_Effect>();
            Wire(chain);
            effects.AddRange(new[] { wisp.gameObject, chain.gameObject });
            // The gust is an area strike, which Istwan's windfury plays too.
            var gust = Effect<S_VFX_AreaStrike>(VFXEffect.Windfury, effects);
            var gustSound = gust.gameObject.AddComponent<S_FMOD_Windfury>();
            (gustSound.windfuryScript, gustSound.windfuryVfx, gustSound.windfurySoundCue) = (gust, gust.Effect, Ev("event:/Skills/Windfury"));
            var twister = Effect<S_VFX_TimedEffect>(VFXEffect.Tornado, effects);
            Set(twister, "lifetime", 6f);   // outlives the tornado's five ticks
            Wire(twister.gameObject.AddComponent<S_Skill_Tornado_Effect>());
            Effect<S_VFX_AreaStrike>(VFXEffect.Trample, effects);
            foreach (var type in new[] { VFXEffect.SwirlingCarnage, VFXEffect.SwirlingArcana })
            {
                var axe = StandInEngine.NewPrefab(type.ToString()).AddComponent<S_Skill_SwirlingCarnage_Effect>();
                axe.Effect = type;
                Set(axe, "rends", new Renderer[] { axe.gameObject.AddComponent<MeshRenderer>() });
                Set(axe, "RadialSpeedOverLifetime", Line(0, 1, 1, 1));
                Set(axe, "RadiusOverLifetime", Line(0, 0, 1, 1));   // out to its range half-way, then back
                var edge = axe.gameObject.AddComponent<SphereCollider>();
                edge.isTrigger = true;
                edge.radius = 0.75f;
                Set(axe, "mainCollider", edge);
                Wire(axe);
                effects.Add(axe.gameObject);
            }
            Set(vfx, "VFXPrefabs", effects.ToArray());
        }
    }
}
