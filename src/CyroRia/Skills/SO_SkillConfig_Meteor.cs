/*
 * Configures a meteor skill. A lingering burn duration, cooldown, area and maximum range apply at
 * every level, while impact damage and damage over time vary by level. Add sums both damage
 * values, Clone copies them, and GetLevelValues lists impact damage before damage over time.
 */
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_FireSage_Meteor", menuName = "Skills/Fixed/Meteor Config")]
    public class SO_SkillConfig_Meteor : SO_SkillConfig
    {
        [SerializeField] public float LingeringBurnDuration;

        [SerializeField] public MeteorLevel[] Levels;
        [SerializeField] public MeteorLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        /// <summary>
        /// These initializers are defaults for new assets only; values saved on an existing asset
        /// replace them when it loads.
        /// </summary>
        [SerializeField] public float Cooldown = 4;
        [SerializeField] public float AreaOfEffect = 2;
        [SerializeField] public float MaxRange = 10;

        [System.Serializable]
        public class MeteorLevel : S_SkillLevel
        {
            [SerializeField] public S_DamageRange ImpactDamage;
            [SerializeField] public S_DotInstance DamageOverTime;

            public override void Add(S_SkillLevel level)
            {
                ImpactDamage += ((MeteorLevel)level).ImpactDamage;
                // The argument must be a MeteorLevel, or the cast throws InvalidCastException.
                DamageOverTime += (((MeteorLevel)level).DamageOverTime);
            }

            public override S_SkillLevel Clone()
            {
                return new MeteorLevel
                {
                    ImpactDamage = ImpactDamage.Clone(),
                    DamageOverTime = DamageOverTime.Clone(),
                };
            }

            public override string[] GetLevelValues()
            {
                return new string[]
                {
                    ImpactDamage.ToStringWithDamageType(),
                    DamageOverTime.ToStringWithDamageType(),
                };
            }
        }
    }
}
