/*
 * Holds base and per-level values for both a damage range and a damage-over-time instance. It also
 * holds stats granted per stack, a kill count per stack, and a buff reference, all set in the
 * inspector.
 */
namespace CyroRia.Skills {

    using CyroRia.Buffs;
    using CyroRia.Combat;
    using CyroRia.Stats;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_Warlock_Servitor", menuName = "Skills/Fixed/Servitor Config")]
    public class SO_SkillConfig_Servitor : SO_SkillConfig {

        public S_DamageRange BaseDamage;
        public S_DotInstance BaseDot;
        public S_DamageRange PerLVLDamage;
        public S_DotInstance PerLVLDot;
        public S_Stat[] StatsPerStack;
        public int StackEveryXKills;

        public SO_BaseBuff DotDebuff;
    }
}
