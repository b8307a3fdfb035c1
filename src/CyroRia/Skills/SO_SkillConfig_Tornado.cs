/*
 * Configures a leveled skill whose level type holds a travel distance and a damage range, which
 * add together, clone, and render as display strings. The asset adds an effect, tick interval,
 * area, duration and movement speed, plus the level array and a past-max scaling level exposed
 * through the SkillLevels overrides. Setting order = 1 fixes its place in the create menu.
 */
namespace CyroRia.Skills {

    using CyroRia.Stats;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_Windseeker_Tornado", menuName = "Skills/Fixed/Tornado Config", order = 1)]
    public class SO_SkillConfig_Tornado : SO_SkillConfig {

        [System.Serializable]
        public class TornadoLevel : S_SkillLevel {
            public float DistanceTraveled;
            public S_DamageRange DamageRange;

            /// <summary>
            /// Adds the argument's distance and damage into this level in place. The argument must
            /// be a TornadoLevel, or the cast throws InvalidCastException.
            /// </summary>
            public override void Add(S_SkillLevel level) {
                DistanceTraveled += ((TornadoLevel)level).DistanceTraveled;
                DamageRange += ((TornadoLevel)level).DamageRange;
            }

            public override S_SkillLevel Clone() {
                return new TornadoLevel() {
                    DistanceTraveled = DistanceTraveled,
                    DamageRange = DamageRange.Clone(),
                };
            }

            /// <summary>
            /// Returns the distance through the translated UI/SkillDistanceDisplay format string,
            /// then the damage range with its type.
            /// </summary>
            public override string[] GetLevelValues() {
                return new string[] { string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDistanceDisplay"), Extensions.FormatDecimalValue(DistanceTraveled)), DamageRange.ToStringWithDamageType() };
            }
        }

        public VFXEffect VfxEffect = VFXEffect.Tornado;
        public float TicksEvery = 1f;
        public float Area = 3f;
        public float Duration = 5f;
        public float MovementSpeed = 3f;

        [SerializeField] public TornadoLevel[] Levels;

        [SerializeField] public TornadoLevel ScalingPastMaxLevel;
        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
