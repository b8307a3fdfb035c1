// Scene 1's skill pool beyond its first four: one skill of each kind the skill code runs, with the missiles, traps and effects they spawn,
// and the pool of the unique items' skills.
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
        static partial void SkillsContent(Transform root)
        {
            var cm = CombatManagerPrefab;
            var (skills, items) = SkillPool((SO_BaseBuff[])FieldOf(cm.GetType(), "AvailableBuffs").GetValue(cm));
            var pool = (SO_SkillConfig[])FieldOf(SkillsGeneratorPrefab.GetType(), "skillsPool").GetValue(SkillsGeneratorPrefab);
            Set(SkillsGeneratorPrefab, "skillsPool", pool.Concat(skills).ToArray());
            Set(SkillsGeneratorPrefab, "itemsSkillsPool", items);

            Set(cm, "MisslePrefabs", ((GameObject[])FieldOf(cm.GetType(), "MisslePrefabs").GetValue(cm) ?? new GameObject[0])
                .Concat(new[] { Missile<S_Missile>(MissileType.PulsarMissile), Missile<S_Servitor>(MissileType.Servitor), Missile<S_Missile>(MissileType.IceSpear) }).ToArray());
            Set(cm, "TrapPrefabs", ((GameObject[])FieldOf(cm.GetType(), "TrapPrefabs").GetValue(cm)).Append(Trap("EmberTrailTrap", TrapType.EmberTrail)).ToArray());

            var vfx = VfxManagerPrefab;
            var orb = StandInEngine.NewPrefab("PulsarOrb").AddComponent<S_VFX_StoppableEffect>();
            Set(orb, "type", VFXEffect.PulsarOrb);
            Wire(orb);
            var pulse = StandInEngine.NewPrefab("ArcaneNova").AddComponent<S_VFX_TimedEffect>();
            Set(pulse, "type", VFXEffect.ArcaneNova);
            Wire(pulse);
            var aura = StandInEngine.NewPrefab("NecrosisAura").AddComponent<S_VFX_TimedEffect>();   // where a servitor strikes
            Set(aura, "type", VFXEffect.NecrosisAura);
            Wire(aura);
            Set(vfx, "VFXPrefabs", ((GameObject[])FieldOf(vfx.GetType(), "VFXPrefabs").GetValue(vfx)).Concat(new[] { orb.gameObject, pulse.gameObject, aura.gameObject }).ToArray());
        }

        static SO_BaseBuff[] _buffs;

        /// <summary>The skills of the run's pool beyond its first four and the unique items' skills, as both scenes' skills generators
        /// hold them, their configs naming these buffs (the combat manager's).</summary>
        static (SO_SkillConfig[] skills, SO_SkillConfig[] items) SkillPool(SO_BaseBuff[] buffs)
        {
            _buffs = buffs;

            // The active skill: an orb launched and recalled by Player/UseActiveSkill, firing a missile now and then on the owner's hits.
            var pulsar = Skill<SO_SkillConfig_PulsarOrb>(SkillType.PulsarOrb, SkillGroup.Astromancer);
            pulsar.MissileType = MissileType.PulsarMissile;
            pulsar.OrbVFX = VFXEffect.PulsarOrb;
            pulsar.PulseVFX = VFXEffect.ArcaneNova;
            pulsar.MissileDamage = new S_DamageRange(DamageType.Magic, 5);
            pulsar.MissileDamagePerLevel = new S_DamageRange(DamageType.Magic, 1);
            pulsar.PulsarContactDamage = new S_DamageRange(DamageType.Magic, 5);
            pulsar.PulsarContactDamagePerLevel = new S_DamageRange(DamageType.Magic, 1);
            pulsar.PulsarDuration = 2;
            pulsar.PulsarTickDuration = 1;
            pulsar.Cooldown = 5;
            pulsar.ProcChance = 10;
            pulsar.ChargeCurve = Line(0, 0, 1, 1);

            // On movement: a trail of burning traps run toward the furthest enemy in combat, exposing what stands in them.
            var ember = Skill<SO_SkillConfig_EmberTrail>(SkillType.EmberTrail, SkillGroup.FireSage);
            ember.TrapArea = 1.5f;
            ember.TrapType = TrapType.EmberTrail;
            ember.TickRate = 0.5f;
            ember.BuffToApply = Buff(BuffType.Exposed);
            ember.MaxRange = 10;
            ember.MovementSpeed = 10;
            SO_SkillConfig_EmberTrail.EmberTrailLevel Ember(float damage) => new SO_SkillConfig_EmberTrail.EmberTrailLevel
                { Damage = new S_DamageInstance { Type = DamageType.Fire, Amount = damage }, TrapDuration = 2, DebuffStats = new[] { new S_Stat(StatType.AllResistances) { Amount = -10 } } };
            ember.Levels = new[] { Ember(4), Ember(6) };
            ember.ScalingPastMaxLevel = Ember(1);

            // Channelled: armor while the off-hand is held.
            var channel = Skill<SO_SkillConfig_BuffOnChannel>(SkillType.BuffOnChannel, SkillGroup.None);
            channel.BuffToApplyWhileChanneling = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Shrouded, StatusEffect.None, BuffBehaviour.AddStack, 0, 0,
                new S_Stat(StatType.Armor) { Amount = 20 });

            // The summon: a servitor rises from each enemy its owner kills and poisons what it flies into; every two kills a stack of damage.
            var servitor = Skill<SO_SkillConfig_Servitor>(SkillType.Servitor, SkillGroup.Warlock);
            servitor.BaseDamage = new S_DamageRange(DamageType.Decay, 5);
            servitor.PerLVLDamage = new S_DamageRange(DamageType.Decay, 1);
            servitor.BaseDot = new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Decay, Amount = 6 }, DotDuration = 3 };
            servitor.PerLVLDot = new S_DotInstance { Damage = new S_DamageInstance { Type = DamageType.Decay, Amount = 1 }, DotDuration = 3 };   // sums keep the shorter duration
            servitor.StatsPerStack = new[] { new S_Stat(StatType.IncreasedSkillDamage) { Amount = 5 } };
            servitor.StackEveryXKills = 2;
            servitor.DotDebuff = Buff(BuffType.DotPoison);

            // Missiles: ice spears grow over the owner's head and fly at the enemy it faces, chilling it.
            var spears = Skill<SO_SkillConfig_IceSpears>(SkillType.IceSpears, SkillGroup.Cryomancer);
            spears.MissileType = MissileType.IceSpear;
            spears.Range = 15;
            SO_SkillConfig_IceSpears.IceSpearsLevel Spears(float damage, float cooldown, int count) => new SO_SkillConfig_IceSpears.IceSpearsLevel
                { Damage = new S_DamageRange(DamageType.Frost, damage), Cooldown = cooldown, MaxSpears = count };
            spears.Levels = new[] { Spears(5, 2, 2), Spears(7, 2, 3) };
            spears.ScalingPastMaxLevel = Spears(1, 2, 0);

            // The barrier: each kill gives barrier and a short buff of armor and speed.
            var harvest = Skill<SO_SkillConfig_SoulHarvest>(SkillType.SoulHarvest, SkillGroup.Warlock);
            harvest.SoulHarvestBuff = BuffConfig(ScriptableObject.CreateInstance<SO_BaseBuff>(), BuffType.Charge, StatusEffect.None, BuffBehaviour.AddStack, 5);
            SO_SkillConfig_SoulHarvest.SoulHarvestLevel Harvest(float barrier, float stat) => new SO_SkillConfig_SoulHarvest.SoulHarvestLevel
                { BarrierOnKill = barrier, BuffDuration = 5, StatsOnKill = new[] { new S_Stat(StatType.Armor) { Amount = stat }, new S_Stat(StatType.MovementSpeed) { Amount = stat } } };
            harvest.Levels = new[] { Harvest(10, 5), Harvest(15, 10) };
            harvest.ScalingPastMaxLevel = Harvest(5, 5);

            return (new SO_SkillConfig[] { pulsar, ember, channel, servitor, spears, harvest }.Concat(SkillPool1()).Concat(SkillPool2()).Concat(SkillPool3()).ToArray(),
                // The unique items' skills: the effigy's stacks of its enchanted stats per kill, the executioner's helmet grows with execute
                // kills, the treads' boots with the distance walked.
                new[] { "TwistedCrowEffigy", "Executioner", "TreadsOfVoyage" }.Select(n => Resources.Load<SO_SkillConfig>("Skills/" + n)).ToArray());
        }

        /// <summary>The buff of that type among those the skill pool is built with, as the skills' configs name it.</summary>
        static SO_BaseBuff Buff(BuffType type) => _buffs.First(b => b.BuffType == type);

        /// <summary>A missile of that type: a body flying straight without gravity, whose sweep finds what it hits (its collider a trigger, so the floor stops nothing).</summary>
        static GameObject Missile<T>(MissileType type) where T : S_Missile
        {
            var m = StandInEngine.NewPrefab(type.ToString()).AddComponent<T>();
            var body = m.gameObject.AddComponent<Rigidbody>();
            body.useGravity = false;
            Set(m, "MissileType", type);
            Set(m, "Rigidbody", body);
            var shape = m.gameObject.AddComponent<SphereCollider>();
            shape.isTrigger = true;
            Set(m, "Collider", shape);
            Set(m, "SweepRadius", 0.5f);
            Set(m, "SeekSteering", 360f);
            Wire(m);
            return m.gameObject;
        }
    }
}
