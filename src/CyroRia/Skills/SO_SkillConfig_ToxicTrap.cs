/*
 * Configures a leveled trap skill whose level type holds a damage-over-time value and an array of
 * debuff stats. Levels add into each other stat by stat, clone, and render as display strings. The
 * asset adds a trap type, an area, a trap duration and a buff to apply. It also holds the level
 * array and a past-max scaling level, exposed through the SkillLevels overrides.
 */
namespace CyroRia.Skills {

    using CyroRia.Buffs;
    using CyroRia.Combat;
    using CyroRia.Stats;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_Trickster_ToxicTrap", menuName = "Skills/Fixed/Toxic Trap Config")]
    public class SO_SkillConfig_ToxicTrap : SO_SkillConfig {

        [System.Serializable]
        public class ToxicTrapLevel : S_SkillLevel {
            public S_DotInstance DamageOverTime;
            public S_Stat[] DebuffStats;

            public override void Add(S_SkillLevel level) {
                // Uses as rather than a cast, so an argument of another level type becomes null,
                // and the next line throws NullReferenceException instead of InvalidCastException.
                ToxicTrapLevel toxicTrapLevel = level as ToxicTrapLevel;
                DamageOverTime += toxicTrapLevel.DamageOverTime;
                // Stats are paired by index, so the argument must carry at least as many debuff
                // stats as this level, in the same order.
                for (int i = 0; i < DebuffStats.Length; i++) {
                    DebuffStats[i].Amount += toxicTrapLevel.DebuffStats[i].Amount;
                }
            }

            public override S_SkillLevel Clone() {
                return new ToxicTrapLevel() {
                    DamageOverTime = DamageOverTime.Clone(),
                    DebuffStats = DebuffStats.CloneStats(),
                };
            }

            public override string[] GetLevelValues() {
                // One slot holds the damage-over-time value, plus one slot per stat. With 3 stats,
                // index 0 is the damage and indices 1 to 3 are the stats.
                string[] levelValues = new string[DebuffStats.Length + 1];

                levelValues[0] = DamageOverTime.ToStringWithDamageType();

                for (int i = 0; i < DebuffStats.Length; i++) {
                    levelValues[i + 1] = DebuffStats[i].GetNumericalDisplay();
                }

                return levelValues;
            }
        }

        public TrapType TrapType;
        public float Area;
        public float TrapDuration;
        [SerializeField] public ToxicTrapLevel[] Levels;

        [SerializeField] public ToxicTrapLevel ScalingPastMaxLevel;

        public SO_BaseBuff BuffToApply;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
