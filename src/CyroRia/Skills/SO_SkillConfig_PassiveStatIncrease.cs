/*
 * Configures a passive skill whose levels are lists of stats. Add sums stat amounts by index,
 * Clone builds a fresh array of cloned stats, and GetLevelValues returns one display string per
 * stat, in list order.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_PassiveStatIncreaseConfig", menuName = "Skills/Passive Stat Increase Config")]
    public class SO_SkillConfig_PassiveStatIncrease : SO_SkillConfig
    {
        [SerializeField] public PassiveStatLevel[] Levels;
        [SerializeField] public PassiveStatLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [System.Serializable]
        public class PassiveStatLevel : S_SkillLevel
        {
            /// <summary>
            /// Every level must list the same stats in the same order, because Add pairs entries by
            /// index.
            /// </summary>
            [SerializeField] public S_Stat[] Stats;
            public override void Add(S_SkillLevel level)
            {
                // The loop runs over this level's count, so extra entries in the other level are
                // ignored, and fewer entries throw IndexOutOfRangeException.
                for (int i = 0; i < this.Stats.Length; i++)
                {
                    this.Stats[i].Amount += ((PassiveStatLevel)level).Stats[i].Amount;
                }
            }

            public override S_SkillLevel Clone()
            {
                S_Stat[] stats = new S_Stat[Stats.Length];
                for (int i = 0; i < Stats.Length; i++)
                {
                    stats[i] = Stats[i].Clone();
                }
                return new PassiveStatLevel
                {
                    Stats = stats
                };
            }

            public override string[] GetLevelValues()
            {
                // An empty Stats array gives an empty result.
                string[] values = new string[Stats.Length];
                for (int i = 0; i < Stats.Length; i++)
                {
                    values[i] = Stats[i].GetNumericalDisplay();
                }
                return values;
            }
        }
    }
}
