// Scene 1's skill pool, third part: the warlock's curses, the rock, thorn, ray and astral skills, the void step, and the unique
// helmet's and boots' skills, with the missiles and effects they spawn.
using System.Collections.Generic;
using System.Linq;
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Enviroment;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static SO_SkillConfig[] SkillPool3()
        {

            // The swirling axes' bonus: more axes, more damage, read by the carnage skill.
            var reaver = Skill<SO_SkillConfig_CarnageReaver>(SkillType.CarnageReaver, SkillGroup.Barbarian);
            reaver.IncreasedNumberOfAxes = 2;
            reaver.AxesDamageIncrease = new S_DamageRange(DamageType.Physical, 3);

            // On attack, a boulder thrown at an enemy nearby; the lodged rock, broken, throws again.
            var boulder = Skill<SO_SkillConfig_BoulderBreaker>(SkillType.BoulderBreaker, SkillGroup.Juggernaut);
            boulder.Cooldown = 4;
            boulder.Area = 2;
            boulder.Range = 10;
            boulder.BoulderLingerDuration = 4;

            // A curse every cooldown on the enemies around its owner in combat: exposed, and taking more damage.
            var decay = Skill<SO_SkillConfig_SoulDecay>(SkillType.SoulDecay, SkillGroup.Warlock);
            decay.VfxEffect = VFXEffect.SoulDecay;
            decay.SoulDecayBuff = Buff(BuffType.Exposed);
            decay.Area = 8;
            decay.Cooldown = 6;
            SO_SkillConfig_SoulDecay.SoulDecayLevel Decay(float duration, float taken) => new SO_SkillConfig_SoulDecay.SoulDecayLevel { WeakDuration = duration, WeakDamageTaken = taken };
            decay.Levels = new[] { Decay(3, 20), Decay(4, 30) };
            decay.ScalingPastMaxLevel = Decay(0.5f, 5);

            // On a hit, now and then a stack of poison on the target, and a hit growing with the stacks.
            var corruption = Skill<SO_SkillConfig_Corruption>(SkillType.Corruption, SkillGroup.Warlock);
            corruption.ImpactEffect = VFXEffect.Corruption;
            corruption.Debuff = (SO_DamageDebuff)Buff(BuffType.DotPoison);
            SO_SkillConfig_Corruption.CorruptionLevel Corrupt(float chance, float damage, float dot, float armor) => new SO_SkillConfig_Corruption.CorruptionLevel
            {
                ChanceToApplyOnHit = chance, DamagePerStack = new S_DamageRange(DamageType.Decay, damage),
                DamageOverTime = new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Decay, Amount = dot }, DotDuration = 3 },
                StatsPerStack = new[] { new S_Stat(StatType.Armor) { Amount = armor } }
            };
            corruption.Levels = new[] { Corrupt(25, 3, 4, -2), Corrupt(30, 4, 6, -3) };
            corruption.ScalingPastMaxLevel = Corrupt(5, 1, 1, -1);

            // While blocking, each blow taken fires a fan of rocks, their damage from the owner's armor.
            var porcupine = Skill<SO_SkillConfig_Porcupine>(SkillType.Porcupine, SkillGroup.Juggernaut);

            // On attack, a hit on each burning or blind enemy around.
            var keepsakes = Skill<SO_SkillConfig_SaintsKeepsakes>(SkillType.SaintsKeepsakes, SkillGroup.FireSage);
            keepsakes.DamageOnAttack = new S_DamageRange(DamageType.Fire, 6);
            keepsakes.AOE = 6;
            keepsakes.EffectOnImpact = VFXEffect.FireImpact;

            // On attack, a fan of thorns at the enemies around, their damage from the owner's thorns.
            var rosethorn = Skill<SO_SkillConfig_Rosethorn>(SkillType.Rosethorn, SkillGroup.Juggernaut);

            // While attacking, a ray toward the faced enemy, hurting and blinding what stands in it.
            var goreEye = Skill<SO_SkillConfig_GoreEye>(SkillType.GoreEye, SkillGroup.Astromancer);
            goreEye.BaseDamagePerTick = new S_DamageInstance { Type = DamageType.Physical, Amount = 2 };
            goreEye.DamagePerLevel = new S_DamageInstance { Type = DamageType.Physical, Amount = 1 };
            goreEye.BuffToApply = Buff(BuffType.Blind);
            goreEye.TickInterval = 0.25f;

            // Every few crits, a shard falls on each enemy around.
            var shower = Skill<SO_SkillConfig_AstralShower>(SkillType.AstralShower, SkillGroup.Astromancer);
            shower.Range = 10;
            shower.CritsToTrigger = 3;
            shower.Levels = new[] { new SO_SkillConfig_AstralShower.AstralShowerLevel { ShardDamage = new S_DamageRange(DamageType.Magic, 8) },
                new SO_SkillConfig_AstralShower.AstralShowerLevel { ShardDamage = new S_DamageRange(DamageType.Magic, 12) } };
            shower.ScalingPastMaxLevel = new SO_SkillConfig_AstralShower.AstralShowerLevel { ShardDamage = new S_DamageRange(DamageType.Magic, 2) };

            // Where a dash ends, the enemies around are chilled.
            var voidStep = Skill<SO_SkillConfig_VoidStep>(SkillType.VoidStep, SkillGroup.Trickster);
            voidStep.AreaOfEffect = 5;
            voidStep.StatusEffect = StatusEffect.Chilled;
            voidStep.BuffConfig = Buff(BuffType.Chilled);

            return new SO_SkillConfig[] { reaver, boulder, decay, corruption, porcupine, keepsakes, rosethorn, goreEye, shower, voidStep };
        }

        static partial void SkillPoolContent3(Transform root)
        {
            Missiles(Missile<S_Missile>(MissileType.Rock));
            Missiles(Missile<S_Missile>(MissileType.Thorn));

            var vfx = VfxManagerPrefab;
            var effects = new List<GameObject>((GameObject[])FieldOf(vfx.GetType(), "VFXPrefabs").GetValue(vfx));
            Effect<S_VFX_AreaStrike>(VFXEffect.SoulDecay, effects);
            Effect<S_VFX_TimedEffect>(VFXEffect.Corruption, effects);
            Effect<S_VFX_TimedEffect>(VFXEffect.FireImpact, effects);
            Effect<S_VFX_StoppableEffect>(VFXEffect.BlindingRay, effects);
            Effect<S_VFX_AstralShower>(VFXEffect.AstralShower, effects);
            // The lodged boulder: a rock that breaks under a hit, hidden with its collider off when it expires.
            var lodged = Effect<S_VFX_StoppableEffect>(VFXEffect.LodgedBoulder, effects);
            var rock = lodged.gameObject.AddComponent<S_DestructibleRock>();
            var body = lodged.gameObject.AddComponent<SphereCollider>();
            body.radius = 1;
            Set(rock, "_colliderToTurnOffOnDestroy", body);
            Set(rock, "_effect", lodged);
            Wire(rock);
            Set(vfx, "VFXPrefabs", effects.ToArray());
        }
    }
}
