/*
 * Configures a leveled skill whose level type holds a barrier amount, an array of stats and a buff
 * duration. Levels add into each other stat by stat, clone, and render as display strings. The
 * asset keeps the level array and a past-max scaling level, returned through the SkillLevels
 * overrides, plus a buff reference.
 */
namespace CyroRia.Skills {

    using CyroRia.Buffs;
    using CyroRia.Stats;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_Warlock_SoulHarvest", menuName = "Skills/Fixed/Soul Harvest Config")]
    public class SO_SkillConfig_SoulHarvest : SO_SkillConfig {
        [System.Serializable]
        public class SoulHarvestLevel : S_SkillLevel {
            public float BarrierOnKill;
            public S_Stat[] StatsOnKill;
            public float BuffDuration;

            public override void Add(S_SkillLevel level) {
                BarrierOnKill += ((SoulHarvestLevel)level).BarrierOnKill;
                // Walks this level's stat array and reads the argument's array at the same index,
                // so both must list the same stats in the same order. A shorter argument array
                // throws IndexOutOfRangeException; extra entries in a longer one are ignored.
                for (int i = 0; i < StatsOnKill.Length; i++) {
                    StatsOnKill[i].Amount += ((SoulHarvestLevel)level).StatsOnKill[i].Amount;
                }
                BuffDuration += ((SoulHarvestLevel)level).BuffDuration;
            }

            public override S_SkillLevel Clone() {
                return new SoulHarvestLevel() {
                    BarrierOnKill = BarrierOnKill,
                    StatsOnKill = StatsOnKill.CloneStats(),
                    BuffDuration = BuffDuration
                };
            }

            public override string[] GetLevelValues() {
                // Two slots follow the stats. With 2 stats the array has 4 entries: stats at 0 and
                // 1, the barrier at 2 and the duration at 3.
                string[] values = new string[StatsOnKill.Length+2];

                for (int i=0; i<StatsOnKill.Length; i++) {
                    values[i] = StatsOnKill[i].GetNumericalDisplay();
                }

                values[values.Length - 2] = BarrierOnKill.ToString();
                // The duration goes into the UI/SkillDurationDisplay format string, translated
                // through I2 Localization's manager.
                values[values.Length - 1] = string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(BuffDuration));

                return values;
            }
        }

        public SO_BaseBuff SoulHarvestBuff;

        [SerializeField] public SoulHarvestLevel[] Levels;

        [SerializeField] public SoulHarvestLevel ScalingPastMaxLevel;
        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;
    }
}
