/*
 * Configures a leveled skill whose level type holds an array of damage ranges and a movement speed
 * bonus. Levels add together, clone each damage range, and render as display strings, and only the
 * first damage range takes part in adding and display. The asset adds a buff, duration, effect,
 * distance per trigger, area, a minimum spacing between stomps, and the level array with a
 * past-max scaling level.
 */
namespace CyroRia.Skills {

    using CyroRia.Buffs;
    using CyroRia.Combat;
    using CyroRia.Stats;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_Juggernaut_Trample", menuName = "Skills/Fixed/Trample Config")]
    public class SO_SkillConfig_Trample : SO_SkillConfig {

        [System.Serializable]
        public class TrampleLevel : S_SkillLevel {
            public S_DamageRange[] DamageRanges;
            public float MovementSpeedBonus;

            public override void Add(S_SkillLevel level) {
                // Only index 0 is accumulated, so both levels need at least one damage range.
                // Entries after the first keep this level's values.
                DamageRanges[0] += ((TrampleLevel)level).DamageRanges[0];
                MovementSpeedBonus += ((TrampleLevel)level).MovementSpeedBonus;
            }

            public override S_SkillLevel Clone() {
                // Builds a new array with each entry cloned, so the copy does not share this
                // level's array.
                S_DamageRange[] clonedDamageRanges = new S_DamageRange[DamageRanges.Length];

                for (int i = 0; i < DamageRanges.Length; i++) {
                    clonedDamageRanges[i] = DamageRanges[i].Clone();
                }

                return new TrampleLevel() {
                    DamageRanges = clonedDamageRanges,
                    MovementSpeedBonus = MovementSpeedBonus
                };
            }

            public override string[] GetLevelValues() {
                // The speed bonus comes first, shown as a percentage with a leading plus sign,
                // then the first damage range with its type.
                return new string[] { "+" + MovementSpeedBonus.FormatStringPercentage(), DamageRanges[0].ToStringWithDamageType() };
            }
        }

        [SerializeField] public TrampleLevel[] Levels;

        [SerializeField] public TrampleLevel ScalingPastMaxLevel;
        public SO_BaseBuff Buff;
        public float Duration;
        public VFXEffect VFXEffect = VFXEffect.AreaStrike;
        public float TriggersEveryDistanceTraveled = 5f;
        public float Area = 3f;
        public float MinimumDistanceBetweenStomps = 0.2f;
        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
