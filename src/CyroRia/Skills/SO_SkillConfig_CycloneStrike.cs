/*
 * Holds a Cyclone Strike duration and a per-level table of maximum stacks and attack speed per
 * stack. The two overrides expose the table to the base class. Each level can add, clone and
 * format its values.
 */
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Windseeker_CycloneStrike", menuName = "Skills/Fixed/Cyclone Strike Config")]
    public class SO_SkillConfig_CycloneStrike : SO_SkillConfig{
        [SerializeField] public float Duration;
        [SerializeField] public CycloneStrikeLevel[] Levels;
        [SerializeField] public CycloneStrikeLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class CycloneStrikeLevel : S_SkillLevel{
            public int MaxStacks;
            public float AttackSpeedPerStack;

            /// <summary>
            /// Sums both values, so 3 stacks plus 1 gives 4. The argument must be a
            /// CycloneStrikeLevel, or the cast throws.
            /// </summary>
            public override void Add(S_SkillLevel level){
                MaxStacks += ((CycloneStrikeLevel)level).MaxStacks;
                AttackSpeedPerStack += ((CycloneStrikeLevel)level).AttackSpeedPerStack;
            }

            public override S_SkillLevel Clone(){
                return new CycloneStrikeLevel{
                    MaxStacks = MaxStacks,
                    AttackSpeedPerStack = AttackSpeedPerStack
                };
            }

            /// <summary>
            /// The attack speed percentage comes first and the maximum stacks second, the reverse
            /// of the field order.
            /// </summary>
            public override string[] GetLevelValues(){
                return new[]{
                    AttackSpeedPerStack.FormatStringPercentage(),
                    MaxStacks.ToString()
                };
            }

                
        }
    }
}
