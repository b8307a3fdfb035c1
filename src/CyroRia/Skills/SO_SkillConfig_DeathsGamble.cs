/*
 * Holds the buff that Death's Gamble applies and a per-level table of crit chance per stack, crit
 * damage per stack and buff stat amount. Levels and ScalingPastMaxLevel reach the base class
 * through the overrides. Each level accumulates, copies and formats its own values.
 */
using CyroRia.Buffs;
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Trickster_DeathsGamble", menuName = "Skills/Fixed/Deaths Gamble Config")]
    public class SO_SkillConfig_DeathsGamble : SO_SkillConfig{
        [SerializeField] public SO_BaseBuff BuffToApply;
        [SerializeField] public DeathsGambleLevel[] Levels;
        [SerializeField] public DeathsGambleLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class DeathsGambleLevel : S_SkillLevel{
            [SerializeField] public float CritChancePerStack;
            [SerializeField] public float CritDamagePerStack;
            [SerializeField] public float BuffStatsAmount;

            /// <summary>
            /// Sums all three fields from the given level, so 0.05 plus 0.05 crit chance gives 0.1.
            /// A non-DeathsGambleLevel argument throws at the cast.
            /// </summary>
            public override void Add(S_SkillLevel level){
                CritChancePerStack += ((DeathsGambleLevel)level).CritChancePerStack;
                CritDamagePerStack += ((DeathsGambleLevel)level).CritDamagePerStack;
                BuffStatsAmount += ((DeathsGambleLevel)level).BuffStatsAmount;
            }

            public override S_SkillLevel Clone(){
                return new DeathsGambleLevel{
                    CritChancePerStack = CritChancePerStack,
                    CritDamagePerStack = CritDamagePerStack,
                    BuffStatsAmount = BuffStatsAmount
                };
            }

            /// <summary>
            /// Returns four strings. The two crit values use FormatStringPercentage.
            /// BuffStatsAmount goes through FormatDecimalValuePrecize with a literal "%" appended.
            /// The last string fills the duration template with the constant 3 rather than a field.
            /// </summary>
            public override string[] GetLevelValues(){
                return new[]{
                    CritChancePerStack.FormatStringPercentage(),
                    CritDamagePerStack.FormatStringPercentage(),
                    BuffStatsAmount.FormatDecimalValuePrecize() + "%",
                    string.Format(Extensions.GetTranslation("UI/SkillDurationDisplay"), 3)
                };
            }
        }
    }
}
