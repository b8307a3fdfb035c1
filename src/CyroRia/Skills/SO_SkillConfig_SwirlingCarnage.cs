/*
 * Configures a leveled skill whose level type holds only a damage range, which adds, clones and
 * shows as one display string. The asset adds an effect, a range, axe movement speed, duration,
 * projectile count (default 3), cooldown, a per-kill damage bonus and an in-combat-only flag. It
 * also holds the level array and a past-max scaling level, exposed through the SkillLevels
 * overrides.
 */
namespace CyroRia.Skills {

    using CyroRia.Stats;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_Barbarian_SwirlingCarnage", menuName = "Skills/Fixed/Swirling Carnage Config")]
    public class SO_SkillConfig_SwirlingCarnage : SO_SkillConfig {
        [System.Serializable]
        public class SwirlingCarnageLevel : S_SkillLevel {
            public S_DamageRange DamageRange;

            /// <summary>
            /// The argument must be a SwirlingCarnageLevel, or the cast throws
            /// InvalidCastException.
            /// </summary>
            public override void Add(S_SkillLevel level) {
                DamageRange += ((SwirlingCarnageLevel)level).DamageRange;
            }

            public override S_SkillLevel Clone() {
                return new SwirlingCarnageLevel() {
                    DamageRange = DamageRange.Clone(),
                };
            }

            /// <summary>
            /// Returns one entry only: the damage range with its type.
            /// </summary>
            public override string[] GetLevelValues() {
                return new string[] { DamageRange.ToStringWithDamageType() };
            }
        }

        public VFXEffect VfxEffect = VFXEffect.SwirlingCarnage;
        public float Range;
        public float AxesMovementSpeed;
        public float Duration;
        public int NumberOfProjectiles = 3;
        public float Cooldown;
        public float DamageBonusPerKill;
        public bool FireOnlyInCombat;
        [SerializeField] public SwirlingCarnageLevel[] Levels;
        [SerializeField] public SwirlingCarnageLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
