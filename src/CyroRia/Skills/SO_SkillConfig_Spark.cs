/*
 * Configures a leveled skill whose level type holds a damage range and a cooldown. Levels add
 * together, clone, and render as display strings. The asset adds a missile type, a range, the
 * level array and a past-max scaling level, exposed through the SkillLevels overrides.
 */
namespace CyroRia.Skills {

    using CyroRia.Buffs;
    using CyroRia.Stats;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_Windseeker_Spark", menuName = "Skills/Fixed/Spark Config")]
    public class SO_SkillConfig_Spark : SO_SkillConfig {

        [System.Serializable]
        public class SparkLevel : S_SkillLevel {
            public S_DamageRange Damage;
            public float Cooldown;

            /// <summary>
            /// Sums both fields from the argument, which must be a SparkLevel. Because the cooldown
            /// is summed, a level holding a negative cooldown lowers the total, for example 5 +
            /// (-0.5) = 4.5.
            /// </summary>
            public override void Add(S_SkillLevel level) {
                Damage += ((SparkLevel)level).Damage;
                Cooldown += ((SparkLevel)level).Cooldown;
            }

            public override S_SkillLevel Clone() {
                return new SparkLevel() {
                    Damage = Damage,
                    Cooldown = Cooldown,
                };
            }

            /// <summary>
            /// Returns the damage with its type, then the cooldown shown through the translated
            /// UI/SkillDurationDisplay format.
            /// </summary>
            public override string[] GetLevelValues() {
                return new string[] { Damage.ToStringWithDamageType(), string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(Cooldown)) };
            }
        }

        public MissileType MissileType;

        public float Range;

        [SerializeField] public SparkLevel[] Levels;

        [SerializeField] public SparkLevel ScalingPastMaxLevel;
        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
