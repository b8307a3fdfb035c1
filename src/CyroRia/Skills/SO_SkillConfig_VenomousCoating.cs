/*
 * Holds the per-level tuning for a poison-on-hit skill as an editor asset: a debuff reference, an
 * array of level entries, and one extra entry used for scaling beyond the last level. Each level
 * entry can add another entry into itself, produce its own copy, and format its values for
 * display.
 */
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Trickster_VenomousCoating", menuName = "Skills/Fixed/Venomous Coating Config")]
    public class SO_SkillConfig_VenomousCoating : SO_SkillConfig
    {

        [System.Serializable]
        public class VenomousCoatingLevel : S_SkillLevel
        {
            [SerializeField] public float ChanceToApplyOnHit;
            [SerializeField] public Combat.S_DotInstance DamageOverTime;

            /// <summary>
            /// Accumulates another level's values into this one field by field; for example, a
            /// chance of 0.1 plus 0.05 gives 0.15. The cast throws if the argument is a different
            /// level type.
            /// </summary>
            public override void Add(S_SkillLevel level)
            {
                this.ChanceToApplyOnHit += ((VenomousCoatingLevel)level).ChanceToApplyOnHit;
                this.DamageOverTime += ((VenomousCoatingLevel)level).DamageOverTime;
            }

            public override S_SkillLevel Clone()
            {
                return new VenomousCoatingLevel()
                {
                    ChanceToApplyOnHit = this.ChanceToApplyOnHit,
                    DamageOverTime = this.DamageOverTime.Clone(),
                };
            }

            public override string[] GetLevelValues()
            {
                return new string[] { this.ChanceToApplyOnHit.FormatStringPercentage(), this.DamageOverTime.ToStringWithDamageType() };
            }
        }

        [SerializeField] public Buffs.SO_DamageDebuff Debuff;
        [SerializeField] public VenomousCoatingLevel[] Levels;
        [SerializeField] public VenomousCoatingLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

    }
}
