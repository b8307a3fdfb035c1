/*
 * Configures a leveled skill whose level type holds a cooldown, a damage range and a jump count,
 * which add together, clone, and render as display strings. The asset adds an effect, a jump
 * damage multiplier (default 0.7), a movement speed and an area. It also holds the level array and
 * a past-max scaling level, exposed through the SkillLevels overrides.
 */
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills {

    [CreateAssetMenu(fileName = "Skill_Windseeker_ThundergodsWrath", menuName = "Skills/Fixed/Thundergods Wrath Config")]
    public class SO_SkillConfig_ThundergodsWrath : SO_SkillConfig {
        [System.Serializable]
        public class ThundergodsLevel : S_SkillLevel {
            public float Cooldown;
            public S_DamageRange DamageRange;
            public int Jumps;

            /// <summary>
            /// Sums all three fields from the argument, which must be a ThundergodsLevel. Jumps is
            /// an int, so levels add whole jumps, for example 3 + 1 = 4.
            /// </summary>
            public override void Add(S_SkillLevel level) {
                Cooldown += ((ThundergodsLevel)level).Cooldown;
                DamageRange += ((ThundergodsLevel)level).DamageRange;
                Jumps += ((ThundergodsLevel)level).Jumps;
            }

            public override S_SkillLevel Clone() {
                return new ThundergodsLevel() {
                    Cooldown = Cooldown,
                    DamageRange = DamageRange,
                    Jumps = Jumps
                };
            }

            /// <summary>
            /// Display order differs from field order: the translated cooldown comes first, then
            /// the jump count, then the damage with its type.
            /// </summary>
            public override string[] GetLevelValues() {
                return new string[] { string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(Cooldown)), Jumps.ToString(), DamageRange.ToStringWithDamageType() };
            }
        }

        public VFXEffect VfxEffect = VFXEffect.ThundergodsWrath;
        public float JumpDamageMultiplier = 0.7f;
        public float MovementSpeed = 5f;
        public float Area = 5f;
        [SerializeField] public ThundergodsLevel[] Levels;

        [SerializeField] public ThundergodsLevel ScalingPastMaxLevel;
        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
