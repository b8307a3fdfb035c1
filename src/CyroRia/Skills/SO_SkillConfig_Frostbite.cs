/*
 * Defines Frostbite only through a per-level table of chill chance and stat entries, exposed to
 * the base class by the two overrides. Each FrostbiteLevel merges another level, copies itself,
 * and formats the chance followed by every stat.
 */
using CyroRia.Buffs;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Cryomancer_Frostbite", menuName = "Skills/Fixed/Frostbite Config")]
    public class SO_SkillConfig_Frostbite : SO_SkillConfig{
        [SerializeField] public FrostbiteLevel[] Levels;
        [SerializeField] public FrostbiteLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class FrostbiteLevel : S_SkillLevel{
            [SerializeField] public float ChanceToChill;
            [SerializeField] public S_Stat[] Stats;

            /// <summary>
            /// Adds the chill chance, then each stat amount at the same index of the other level.
            /// The arrays must match in length and order; a shorter other array throws
            /// IndexOutOfRangeException. For example, 0.1 plus 0.05 gives 0.15.
            /// </summary>
            public override void Add(S_SkillLevel level){
                ChanceToChill += ((FrostbiteLevel)level).ChanceToChill;
                for (int i = 0; i < Stats.Length; i++){
                    Stats[i].Amount += ((FrostbiteLevel)level).Stats[i].Amount;
                }
            }

            /// <summary>
            /// A new array is filled with each stat's Clone, and the chance is a plain value copy.
            /// </summary>
            public override S_SkillLevel Clone(){
                S_Stat[] newStats = new S_Stat[Stats.Length];
                for (int i = 0; i < Stats.Length; i++){
                    newStats[i] = Stats[i].Clone();
                }
                return new FrostbiteLevel{
                    ChanceToChill = ChanceToChill,
                    Stats = newStats
                };
            }

            /// <summary>
            /// Slot 0 holds the chill chance as a percentage, and stats follow from index 1. Three
            /// stats give four strings.
            /// </summary>
            public override string[] GetLevelValues(){
                string[] results = new string[Stats.Length + 1];
                results[0] = ChanceToChill.FormatStringPercentage();
                for (int i = 0; i < Stats.Length; i++){
                    results[i+1] = Stats[i].GetNumericalDisplay();
                }

                return results;
            }
                
        }
    }
}
