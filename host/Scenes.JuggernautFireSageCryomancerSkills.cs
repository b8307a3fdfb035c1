// Scene 1's skill pool, the juggernaut's, fire sage's, cryomancer's and trickster's skills and the skills of no group that strike, block,
// overload and shoot: their configs, and the meteor, magma orb, nova centres, traps and effects they spawn.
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
        static SO_SkillConfig[] SkillPool2()
        {
            S_DotInstance Burn(float amount) => new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Fire, Amount = amount }, DotDuration = 3 };

            // When hit: an area around its owner strikes harder the more armor it has, each enemy struck giving a stack of armor.
            var retribution = Skill<SO_SkillConfig_Retribution>(SkillType.Retribution, SkillGroup.Juggernaut);
            retribution.RetributionBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Charge, StatusEffect.None, BuffBehaviour.AddStack, 5);
            SO_SkillConfig_Retribution.RetributionLevel Retribution(float damage, float perArmor, float armor) => new SO_SkillConfig_Retribution.RetributionLevel
                { BaseDamage = new S_DamageRange(DamageType.Physical, damage), DamagePerPointOfArmor = perArmor, ArmorPerEnemyHit = armor };
            retribution.Levels = new[] { Retribution(5, 0.1f, 2), Retribution(7, 0.15f, 3) };
            retribution.ScalingPastMaxLevel = Retribution(2, 0.05f, 1);

            // A stack of damage and armor per hit taken or darkness enemy killed, up to a cap; the first stat counts the stacks.
            var grudges = Skill<SO_SkillConfig_HoldingGrudges>(SkillType.HoldingGrudges, SkillGroup.Juggernaut);
            SO_SkillConfig_HoldingGrudges.HoldingGrudgesLevel Grudges(float stack, float armor, int max) => new SO_SkillConfig_HoldingGrudges.HoldingGrudgesLevel
            {
                BonusPerInstance = new[] { new S_Stat(StatType.IncreasedPhysicalDamage) { Amount = stack }, new S_Stat(StatType.IncreasedElementalDamage) { Amount = stack },
                    new S_Stat(StatType.Armor) { Amount = armor } },
                MaxStacks = max
            };
            grudges.Levels = new[] { Grudges(1, 2, 10), Grudges(1, 3, 15) };
            grudges.ScalingPastMaxLevel = Grudges(0, 1, 5);

            // Moving in combat fills a gauge; full, a buff of speed under which each step stomps the ground around its owner.
            var trample = Skill<SO_SkillConfig_Trample>(SkillType.Trample, SkillGroup.Juggernaut);
            trample.Buff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Trample, StatusEffect.None, BuffBehaviour.RefreshDuration, 3);
            trample.Duration = 3;
            SO_SkillConfig_Trample.TrampleLevel Trample(float damage, float speed) => new SO_SkillConfig_Trample.TrampleLevel
                { DamageRanges = new[] { new S_DamageRange(DamageType.Physical, damage) }, MovementSpeedBonus = speed };
            trample.Levels = new[] { Trample(4, 20), Trample(6, 25) };
            trample.ScalingPastMaxLevel = Trample(1, 5);

            // The owner's hits now and then thrust a stab of part of its attack's damage at what it hit.
            var impact = Skill<SO_SkillConfig_Impact>(SkillType.Impact, SkillGroup.Juggernaut);
            SO_SkillConfig_Impact.ImpactLevel Impact(float chance, float multiplier) => new SO_SkillConfig_Impact.ImpactLevel { ProcChance = chance, DamageMultiplier = multiplier };
            impact.Levels = new[] { Impact(30, 0.5f), Impact(40, 0.75f) };
            impact.ScalingPastMaxLevel = Impact(5, 0.1f);

            // In combat, every few seconds a meteor falls on an enemy near its owner and leaves a burning trap.
            var meteor = Skill<SO_SkillConfig_Meteor>(SkillType.Meteor, SkillGroup.FireSage);
            meteor.LingeringBurnDuration = 3;
            SO_SkillConfig_Meteor.MeteorLevel Meteor(float damage, float burn) => new SO_SkillConfig_Meteor.MeteorLevel
                { ImpactDamage = new S_DamageRange(DamageType.Fire, damage), DamageOverTime = Burn(burn) };
            meteor.Levels = new[] { Meteor(10, 6), Meteor(14, 9) };
            meteor.ScalingPastMaxLevel = Meteor(3, 2);

            // An attack once its cooldown has run hurls an orb at the faced enemy, bursting into a burning nova; fire hits meanwhile strengthen it.
            var orb = Skill<SO_SkillConfig_MagmaOrb>(SkillType.MagmaOrb, SkillGroup.FireSage);
            orb.Cooldown = 3;
            orb.Area = 3;
            orb.IncreasedDamagePerStack = 5;
            orb.DotDebuff = Buff(BuffType.Burning);
            SO_SkillConfig_MagmaOrb.MagmaOrbLevel Orb(float damage, float burn) => new SO_SkillConfig_MagmaOrb.MagmaOrbLevel
                { DamageRange = new S_DamageRange(DamageType.Fire, damage), DamageOverTime = Burn(burn) };
            orb.Levels = new[] { Orb(8, 4), Orb(11, 6) };
            orb.ScalingPastMaxLevel = Orb(2, 1);

            // Every fifth attack breathes a cone of fire ahead, burning what it reaches.
            var breath = Skill<SO_SkillConfig_DragonsBreath>(SkillType.DragonsBreath, SkillGroup.FireSage);
            breath.VfxEffect = VFXEffect.DragonsBreath;
            breath.Range = 6;
            breath.Angle = 90;
            breath.BuffsAppliedOnHit = new[] { Buff(BuffType.Burning) };
            SO_SkillConfig_DragonsBreath.DragonsBreathLevel Breath(float damage, float burn) => new SO_SkillConfig_DragonsBreath.DragonsBreathLevel
                { DamageRange = new S_DamageRange(DamageType.Fire, damage), DamageOverTime = Burn(burn) };
            breath.Levels = new[] { Breath(10, 5), Breath(14, 7) };
            breath.ScalingPastMaxLevel = Breath(3, 1);

            // Armor and frost resistance; who strikes its owner takes frost back and is chilled.
            var armor = Skill<SO_SkillConfig_FrozenArmor>(SkillType.FrozenArmor, SkillGroup.Cryomancer);
            SO_SkillConfig_FrozenArmor.FrozenArmorLevel Armor(float damage, float stat) => new SO_SkillConfig_FrozenArmor.FrozenArmorLevel
                { ReflectedDamage = new S_DamageRange(DamageType.Frost, damage), Stats = new[] { new S_Stat(StatType.Armor) { Amount = stat }, new S_Stat(StatType.FrostResistance) { Amount = stat } } };
            armor.Levels = new[] { Armor(5, 10), Armor(7, 15) };
            armor.ScalingPastMaxLevel = Armor(2, 5);

            // With a shield held, a ward that blocks a hit from the front, then bashes around its owner with its block force and recharges.
            var bash = Skill<SO_SkillConfig_ShieldBash>(SkillType.ShieldBash, SkillGroup.None);
            var ward = ScriptableObject.CreateInstance<SO_DamageAbsorptionBuff>();
            BuffConfig(ward, BuffType.Charge, StatusEffect.None, BuffBehaviour.AddStack, 0);
            ward.CountsAs = SO_DamageAbsorptionBuff.DamageAbsorptionType.Blocked;
            bash.ShieldBuff = ward;
            bash.Cooldown = 5;
            bash.CooldownReductionOnDamage = 1;

            // Hits of fire, frost or lightning stack; three of a kind burst into a nova of that element, whose hits give barrier.
            var overload = Skill<SO_SkillConfig_ElementalOverload>(SkillType.ElementalOverload, SkillGroup.None);
            overload.FireNovaDamage = new S_DamageRange(DamageType.Fire, 10);
            overload.FrostNovaDamage = new S_DamageRange(DamageType.Frost, 10);
            overload.LightningNovaDamage = new S_DamageRange(DamageType.Lightning, 10);
            overload.FireBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Charge, StatusEffect.None, BuffBehaviour.AddStack, 0);
            overload.FrostBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Charge, StatusEffect.None, BuffBehaviour.AddStack, 0);
            overload.LightningBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Charge, StatusEffect.None, BuffBehaviour.AddStack, 0);

            // Every few seconds a nova centre rises on an enemy and drifts toward its owner, bursting in frost novas that chill.
            var howling = Skill<SO_SkillConfig_HowlingIce>(SkillType.HowlingIce, SkillGroup.Cryomancer);
            howling.Levels = new[] { new SO_SkillConfig_HowlingIce.HowlingIceLevel { FrostNovaDamage = new S_DamageRange(DamageType.Frost, 6) },
                new SO_SkillConfig_HowlingIce.HowlingIceLevel { FrostNovaDamage = new S_DamageRange(DamageType.Frost, 9) } };
            howling.ScalingPastMaxLevel = new SO_SkillConfig_HowlingIce.HowlingIceLevel { FrostNovaDamage = new S_DamageRange(DamageType.Frost, 2) };

            // Each hit adds critical chance and damage until a critical strike spends them for a short buff.
            var gamble = Skill<SO_SkillConfig_DeathsGamble>(SkillType.DeathsGamble, SkillGroup.Trickster);
            gamble.BuffToApply = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Charge, StatusEffect.None, BuffBehaviour.AddStack, 3, 0,
                new S_Stat(StatType.AttackSpeed), new S_Stat(StatType.MovementSpeed));
            SO_SkillConfig_DeathsGamble.DeathsGambleLevel Gamble(float chance, float damage, float buff) => new SO_SkillConfig_DeathsGamble.DeathsGambleLevel
                { CritChancePerStack = chance, CritDamagePerStack = damage, BuffStatsAmount = buff };
            gamble.Levels = new[] { Gamble(2, 5, 10), Gamble(3, 7, 15) };
            gamble.ScalingPastMaxLevel = Gamble(1, 2, 5);

            // An attack once its cooldown has run also strikes the ground ahead, each enemy struck shaking those around it.
            var tectonic = Skill<SO_SkillConfig_TectonicStrike>(SkillType.TectonicStrike, SkillGroup.None);

            // Critical chance; with a ranged weapon, an attack once its cooldown has run shoots every other enemy ahead too, and hits may slow.
            var deadeye = Skill<SO_SkillConfig_Deadeye>(SkillType.Deadeye, SkillGroup.None);
            deadeye.Stats = new[] { new S_Stat(StatType.CriticalStrikeChance) { Amount = 10 } };
            deadeye.SlowDebuff = Buff(BuffType.Chilled);
            deadeye.ChanceToSlow = 25;
            deadeye.Cooldown = 5;

            return new SO_SkillConfig[] { retribution, grudges, trample, impact, meteor, orb, breath, armor, bash, overload,
                howling, gamble, tectonic, deadeye };
        }

        static partial void SkillPoolContent2(Transform root)
        {
            var cm = CombatManagerPrefab;
            Missiles(Missile<S_Missile>(MissileType.MagmaOrb));
            var lingering = Trap("MeteorLingeringBurnTrap", TrapType.MeteorLingeringBurn);
            Set(cm, "TrapPrefabs", ((GameObject[])FieldOf(cm.GetType(), "TrapPrefabs").GetValue(cm)).Append(lingering).ToArray());

            var vfx = VfxManagerPrefab;
            var effects = new List<GameObject>((GameObject[])FieldOf(vfx.GetType(), "VFXPrefabs").GetValue(vfx));
            var fall = Effect<S_VFX_Meteor>(VFXEffect.Meteor, effects);
            Set(fall, "_impactDelay", 1f);
            Set(fall, "lifetime", 1.5f);    // outlives its impact
            Effect<S_VFX_StabAttack>(VFXEffect.TectonicStrike, effects);   // the tectonic strike's, the impact's stab and retribution's burst
            Effect<S_VFX_AreaStrike>(VFXEffect.ShieldBash, effects);
            foreach (var effect in new[] { VFXEffect.DragonsBreath, VFXEffect.FireNova, VFXEffect.FrostNova })
                Effect<S_VFX_TimedEffect>(effect, effects);
            // The nova centre stays until its skill destroys it.
            Effect<S_VFX_StoppableEffect>(VFXEffect.HowlingIce, effects).gameObject.AddComponent<S_HowlingIceNovaCenter>();
            Set(vfx, "VFXPrefabs", effects.ToArray());
        }
    }
}
