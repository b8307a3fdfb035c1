/*
 * Holds per-level tuning for an on-hit proc skill, where each level has an application chance and
 * a damage range. It also holds a VFX choice, an area, the level array and one entry for scaling
 * past the last level. Level entries can be summed into one another, copied and turned into
 * display strings.
 */
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Windseeker_Windfury", menuName = "Skills/Fixed/Windfury Config",order = 1)]
    public class SO_SkillConfig_Windfury : SO_SkillConfig
    {
        [System.Serializable]
        public class WindfuryLevel : S_SkillLevel
        {
            [SerializeField] public float ChanceToApplyOnHit;
            [SerializeField] public S_DamageRange DamageRange;

            /// <summary>
            /// The cast throws if given a different level type. The damage range is combined
            /// through its own += operator.
            /// </summary>
            public override void Add(S_SkillLevel level)
            {
                this.ChanceToApplyOnHit += ((WindfuryLevel)level).ChanceToApplyOnHit;
                this.DamageRange += ((WindfuryLevel)level).DamageRange;
            }

            public override S_SkillLevel Clone()
            {
                return new WindfuryLevel()
                {
                    ChanceToApplyOnHit = this.ChanceToApplyOnHit,
                    DamageRange = this.DamageRange.Clone(),
                };
            }

            public override string[] GetLevelValues()
            {
                return new string[] { this.ChanceToApplyOnHit.FormatStringPercentage(), this.DamageRange.ToStringWithDamageType() };
            }
        }

        /// <summary>
        /// These initialisers set the values a newly created asset starts with; values saved in the
        /// asset take precedence.
        /// </summary>
        [SerializeField] public VFXEffect VfxEffect = VFXEffect.Windfury;
        [SerializeField] public float Area = 3;
        [SerializeField] public WindfuryLevel[] Levels;
        [SerializeField] public WindfuryLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
