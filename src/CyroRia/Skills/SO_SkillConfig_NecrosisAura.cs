/*
 * Configures an aura skill with a fixed impact effect, area and tick interval, plus base damage
 * and bonus damage per tick for each level, stored as plain floats. Add sums both floats, Clone
 * copies them, and GetLevelValues formats each one with FormatDecimalValue.
 */
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Warlock_NecrosisAura", menuName = "Skills/Fixed/Necrosis Aura Config")]
    public class SO_SkillConfig_NecrosisAura : SO_SkillConfig
    {
        [SerializeField] public VFXEffect ImpactEffect;
        [SerializeField] public float Area;
        [SerializeField] public float TickInterval;

        [SerializeField] public NecrosisAuraLevel[] Levels;
        [SerializeField] public NecrosisAuraLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [System.Serializable]
        public class NecrosisAuraLevel : S_SkillLevel
        {
            [SerializeField] public float BaseDamage;
            /// <summary>
            /// Add sums this across levels, so 1.5 plus 0.5 gives 2.
            /// </summary>
            [SerializeField] public float BonusDamagePerTick;

            public override void Add(S_SkillLevel level)
            {
                // The argument must be a NecrosisAuraLevel, or the cast throws before either value
                // changes.
                BaseDamage += ((NecrosisAuraLevel)level).BaseDamage;
                BonusDamagePerTick += ((NecrosisAuraLevel)level).BonusDamagePerTick;
            }

            public override S_SkillLevel Clone()
            {
                // Both fields are floats, so this copy is fully independent of the original.
                return new NecrosisAuraLevel
                {
                    BaseDamage = BaseDamage,
                    BonusDamagePerTick = BonusDamagePerTick,
                };
            }

            public override string[] GetLevelValues()
            {
                return new string[]
                {
                    BaseDamage.FormatDecimalValue(),
                    BonusDamagePerTick.FormatDecimalValue(),
                };
            }
        }
    }
}
