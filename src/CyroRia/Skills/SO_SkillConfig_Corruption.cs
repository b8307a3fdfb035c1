/*
 * Holds the Corruption impact effect and damage debuff, plus per-level apply chance, per-stack
 * damage, damage over time and per-stack stats. Levels reach the base class through the two
 * overrides. Each CorruptionLevel merges another level into itself, copies itself, and builds a
 * display array whose length follows its stat count.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Warlock_Corruption", menuName = "Skills/Fixed/Corruption Config")]
    public class SO_SkillConfig_Corruption : SO_SkillConfig{
        [SerializeField] public VFXEffect ImpactEffect;
        [SerializeField] public SO_DamageDebuff Debuff;
        [SerializeField] public CorruptionLevel[] Levels;
        [SerializeField] public CorruptionLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class CorruptionLevel : S_SkillLevel{
            [SerializeField] public float ChanceToApplyOnHit;
            [SerializeField] public S_DamageRange DamagePerStack;
            [SerializeField] public S_DotInstance DamageOverTime;
            [SerializeField] public S_Stat[] StatsPerStack;

            /// <summary>
            /// The stat loop runs over this level's StatsPerStack length and indexes the other
            /// level by the same index. Both arrays must list matching stats in the same order. If
            /// the other array is shorter, the loop throws IndexOutOfRangeException; if it is
            /// longer, the extra entries are ignored. For example, amounts 5 and 2 give 7.
            /// </summary>
            public override void Add(S_SkillLevel level){
                ChanceToApplyOnHit += ((CorruptionLevel)level).ChanceToApplyOnHit;
                DamagePerStack += ((CorruptionLevel)level).DamagePerStack;
                DamageOverTime += ((CorruptionLevel)level).DamageOverTime;
                for (int i = 0; i < StatsPerStack.Length; i++){
                    StatsPerStack[i].Amount += ((CorruptionLevel)level).StatsPerStack[i].Amount;
                }
            }

            /// <summary>
            /// Each member is copied through its own Clone or CloneStats call, except the float
            /// chance, which is a plain value copy.
            /// </summary>
            public override S_SkillLevel Clone(){
                return new CorruptionLevel{
                    ChanceToApplyOnHit = ChanceToApplyOnHit,
                    DamagePerStack = DamagePerStack.Clone(),
                    DamageOverTime = DamageOverTime.Clone(),
                    StatsPerStack = StatsPerStack.CloneStats()
                };
            }

            /// <summary>
            /// The array holds three fixed slots and then one slot per stat. Slot 0 is the apply
            /// chance, slot 1 is the damage per stack, slot 2 is the damage over time, and stats
            /// start at index 3. With two stats the result has 5 strings.
            /// </summary>
            public override string[] GetLevelValues(){
                string[] result = new string[StatsPerStack.Length+3];
                result[0] = ChanceToApplyOnHit.FormatStringPercentage();
                result[1] = DamagePerStack.ToStringWithDamageType();
                result[2] = DamageOverTime.ToStringWithDamageType();
                for (int i = 0; i < StatsPerStack.Length; i++){
                    result[i+3] = StatsPerStack[i].GetNumericalDisplay();
                }
                return result;
            }
                
        }
    }
}
