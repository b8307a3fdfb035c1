/*
 * Holds Execute's trigger count (default 3), a visual buff, and per-level extra stats. The
 * overrides hand the level table to the base class. Each ExecuteLevel merges, copies and formats
 * its stat array.
 */
using CyroRia.Buffs;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Barbarian_Execute", menuName = "Skills/Fixed/Execute Config")]
    public class SO_SkillConfig_Execute : SO_SkillConfig{
        [SerializeField] public int AttacksToTrigger = 3;
        [SerializeField] public SO_BaseBuff VisualBuff;
        [SerializeField] public ExecuteLevel[] Levels;
        [SerializeField] public ExecuteLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class ExecuteLevel : S_SkillLevel{
            [SerializeField] public S_Stat[] AdditionalStats;

            /// <summary>
            /// Adds each stat amount from the matching index of the other level, so 10 plus 5 gives
            /// 15. The other level must have at least as many stats in the same order, or indexing
            /// throws.
            /// </summary>
            public override void Add(S_SkillLevel level){
                for (int i = 0; i < AdditionalStats.Length; i++){
                    AdditionalStats[i].Amount += ((ExecuteLevel)level).AdditionalStats[i].Amount;
                }
            }

            /// <summary>
            /// Builds a new array of the same length and fills it with each stat's Clone.
            /// </summary>
            public override S_SkillLevel Clone(){
                S_Stat[] newStats = new S_Stat[AdditionalStats.Length];
                for (int i = 0; i < AdditionalStats.Length; i++){
                    newStats[i] = AdditionalStats[i].Clone();
                }
                return new ExecuteLevel{
                    AdditionalStats = newStats
                };
            }

            /// <summary>
            /// Produces one display string per stat in array order. An empty stat array yields an
            /// empty result.
            /// </summary>
            public override string[] GetLevelValues(){
                string[] results = new string[AdditionalStats.Length];
                for (int i = 0; i < AdditionalStats.Length; i++){
                    results[i] = AdditionalStats[i].GetNumericalDisplay();
                }

                return results;
            }
                
        }
    }
}
