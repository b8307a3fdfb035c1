/*
 * Configures an orb skill with a fixed cooldown, area, per-stack damage increase and
 * damage-over-time debuff, plus per-level hit damage and damage over time. Add sums both damage
 * values, Clone copies both, and GetLevelValues lists hit damage and then damage over time.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_FireSage_MagmaOrb", menuName = "Skills/Fixed/Magma Orb Config")]
    public class SO_SkillConfig_MagmaOrb : SO_SkillConfig
    {
        [SerializeField] public float Cooldown;
        [SerializeField] public float Area;
        /// <summary>
        /// Applies to the whole asset, not to a single level, so Add never changes it.
        /// </summary>
        [SerializeField] public float IncreasedDamagePerStack;

        [SerializeField] public SO_BaseBuff DotDebuff;

        [SerializeField] public MagmaOrbLevel[] Levels;
        [SerializeField] public MagmaOrbLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [System.Serializable]
        public class MagmaOrbLevel : S_SkillLevel
        {
            [SerializeField] public S_DamageRange DamageRange;
            [SerializeField] public S_DotInstance DamageOverTime;

            public override void Add(S_SkillLevel level)
            {
                DamageRange += ((MagmaOrbLevel)level).DamageRange;
                // The argument must be a MagmaOrbLevel. Both values use their types' += operator,
                // so combining levels adds up hit damage and damage over time together.
                DamageOverTime += (((MagmaOrbLevel)level).DamageOverTime);
            }

            public override S_SkillLevel Clone()
            {
                return new MagmaOrbLevel
                {
                    DamageRange = DamageRange.Clone(),
                    DamageOverTime = DamageOverTime.Clone(),
                };
            }

            public override string[] GetLevelValues()
            {
                return new string[]
                {
                    DamageRange.ToStringWithDamageType(),
                    DamageOverTime.ToStringWithDamageType(),
                };
            }
        }
    }
}
