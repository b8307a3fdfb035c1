/*
 * Configures a leveled skill whose nested level type holds base damage, damage per armor point and
 * armor per enemy hit. Levels add together, clone, and render as display strings. The asset keeps
 * the level array and a past-max scaling level, which the two overrides hand to SO_SkillConfig,
 * plus an effect, a buff and an area (default 5).
 */
namespace CyroRia.Skills {
    using CyroRia.Buffs;
    using CyroRia.Combat;
    using CyroRia.Stats;
    using UnityEngine;


    [CreateAssetMenu(fileName = "Skill_Juggernaut_Retribution", menuName = "Skills/Fixed/Retribution Config")]
    public class SO_SkillConfig_Retribution : SO_SkillConfig {
        [System.Serializable]
        public class RetributionLevel : S_SkillLevel {
            public S_DamageRange BaseDamage;
            public float DamagePerPointOfArmor;
            public float ArmorPerEnemyHit;

            /// <summary>
            /// Sums the given level into this one in place. The argument must be a
            /// RetributionLevel, or the cast throws InvalidCastException.
            /// </summary>
            public override void Add(S_SkillLevel level) {
                BaseDamage += ((RetributionLevel)level).BaseDamage;
                DamagePerPointOfArmor += ((RetributionLevel)level).DamagePerPointOfArmor;
                ArmorPerEnemyHit += ((RetributionLevel)level).ArmorPerEnemyHit;
            }

            public override S_SkillLevel Clone() {
                return new RetributionLevel() {
                    BaseDamage = BaseDamage.Clone(),
                    DamagePerPointOfArmor = DamagePerPointOfArmor,
                    ArmorPerEnemyHit = ArmorPerEnemyHit
                };
            }

            /// <summary>
            /// Returns three strings in this order: base damage with its type, the per-armor value
            /// behind the physical damage icon, and the armor gained per hit.
            /// </summary>
            public override string[] GetLevelValues() {
                return new string[] { BaseDamage.ToStringWithDamageType(), Extensions.GetDamageIconText(DamageType.Physical) + Extensions.FormatDecimalValuePrecize(DamagePerPointOfArmor), Extensions.FormatDecimalValue(ArmorPerEnemyHit) };
            }
        }

        public VFXEffect VfxEffect = VFXEffect.TectonicStrike;

        public SO_BaseBuff RetributionBuff;

        public float Area = 5f;

        [SerializeField] public RetributionLevel[] Levels;

        [SerializeField] public RetributionLevel ScalingPastMaxLevel;
        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
