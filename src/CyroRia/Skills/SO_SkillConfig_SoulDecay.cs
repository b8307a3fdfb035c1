/*
 * Configures a leveled skill whose level type holds a duration and a damage-taken value. Levels
 * add together, clone, and render as display strings. The asset keeps the level array and a
 * past-max scaling level, returned through the SkillLevels overrides, plus an effect, a buff, an
 * area and a cooldown (both default 10).
 */
namespace CyroRia.Skills {

    using CyroRia.Buffs;
    using CyroRia.Combat;
    using CyroRia.Stats;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_Warlock_SoulDecay", menuName = "Skills/Fixed/Soul Decay Config")]
    public class SO_SkillConfig_SoulDecay : SO_SkillConfig {
        [System.Serializable]
        public class SoulDecayLevel : S_SkillLevel {
            public float WeakDuration;
            public float WeakDamageTaken;

            /// <summary>
            /// Adds the other level's values into this one in place. The argument must be a
            /// SoulDecayLevel, or the cast throws InvalidCastException.
            /// </summary>
            public override void Add(S_SkillLevel level) {
                WeakDuration += ((SoulDecayLevel)level).WeakDuration;
                WeakDamageTaken += ((SoulDecayLevel)level).WeakDamageTaken;
            }

            public override S_SkillLevel Clone() {
                return new SoulDecayLevel() {
                    WeakDuration = WeakDuration,
                    WeakDamageTaken = WeakDamageTaken
                };
            }

            /// <summary>
            /// Returns two strings: the duration inserted into the format string fetched for the
            /// key UI/SkillDurationDisplay, then the damage-taken value as a percentage.
            /// </summary>
            public override string[] GetLevelValues() {
                return new string[] { string.Format(Extensions.GetTranslation("UI/SkillDurationDisplay"), WeakDuration.FormatDecimalValue()), WeakDamageTaken.FormatStringPercentage() };
            }
        }

        public VFXEffect VfxEffect;
        public SO_BaseBuff SoulDecayBuff;

        public float Area = 10f;

        public float Cooldown = 10f;

        [SerializeField] public SoulDecayLevel[] Levels;

        [SerializeField] public SoulDecayLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
