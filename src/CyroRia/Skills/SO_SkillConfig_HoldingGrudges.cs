/*
 * Defines per-level data for a stacking skill: stat bonuses granted per instance and a stack cap.
 * Add sums the bonuses by index and adds the caps, Clone copies the bonus array, and
 * GetLevelValues shows two of the bonuses plus the cap.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Juggernaut_HoldingGrudges", menuName = "Skills/Fixed/Holding Grudges Config")]
    public class SO_SkillConfig_HoldingGrudges : SO_SkillConfig
    {
        [SerializeField] public HoldingGrudgesLevel[] Levels;
        [SerializeField] public HoldingGrudgesLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [System.Serializable]
        public class HoldingGrudgesLevel : S_SkillLevel
        {
            /// <summary>
            /// Add matches bonuses by index across levels, so every level should list the same
            /// stats in the same order.
            /// </summary>
            [SerializeField] public S_Stat[] BonusPerInstance;
            [SerializeField] public int MaxStacks;

            public override void Add(S_SkillLevel level)
            {
                for (int i = 0; i < BonusPerInstance.Length; i++)
                {
                    BonusPerInstance[i].Amount += ((HoldingGrudgesLevel)level).BonusPerInstance[i].Amount;
                }
                // Stack caps add directly, so a cap of 3 plus a level with 2 gives 5.
                MaxStacks += ((HoldingGrudgesLevel)level).MaxStacks;
            }

            public override S_SkillLevel Clone()
            {
                // A fresh array keeps the copy from sharing this level's array; MaxStacks is an
                // int, so it is copied by value.
                S_Stat[] stats = new S_Stat[BonusPerInstance.Length];
                for (int i = 0; i < BonusPerInstance.Length; i++)
                {
                    stats[i] = BonusPerInstance[i].Clone();
                }
                return new HoldingGrudgesLevel
                {
                    BonusPerInstance = stats,
                    MaxStacks = this.MaxStacks,
                };
            }

            public override string[] GetLevelValues()
            {
                // Shows entries 0 and 2 of BonusPerInstance, then the stack cap, so the array
                // needs at least three entries or the indexing throws.
                return new string[3]
                {
                    BonusPerInstance[0].GetNumericalDisplay(),
                    BonusPerInstance[2].GetNumericalDisplay(),
                    MaxStacks.ToString(),
                };
            }
        }
    }
}
