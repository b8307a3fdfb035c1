/*
 * Holds Ember Trail trap settings (area, type, tick rate, applied buff), travel range and movement
 * speed, plus per-level damage, trap duration and debuff stats. The overrides expose the level
 * table to the base class. Each EmberTrailLevel merges another level, copies itself, and formats a
 * fixed three-value display.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_FireSage_EmberTrail", menuName = "Skills/Fixed/Ember Trail Config")]
    public class SO_SkillConfig_EmberTrail : SO_SkillConfig{
        [SerializeField] public float TrapArea;
        [SerializeField] public TrapType TrapType;
        [SerializeField] public float TickRate;
        [SerializeField] public SO_BaseBuff BuffToApply;
        [SerializeField] public float MaxRange;
        [SerializeField] public float MovementSpeed;
        [SerializeField] public EmberTrailLevel[] Levels;
        [SerializeField] public EmberTrailLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class EmberTrailLevel : S_SkillLevel{
            [SerializeField] public S_DamageInstance Damage;
            [SerializeField] public float TrapDuration;
            [SerializeField] public S_Stat[] DebuffStats;

            /// <summary>
            /// Damage accumulates through the S_DamageInstance + operator and TrapDuration through
            /// plain addition. The debuff loop is bounded by this level's array and indexes the
            /// other level by the same index, so both must hold the same stats in the same order. A
            /// shorter other array throws IndexOutOfRangeException.
            /// </summary>
            public override void Add(S_SkillLevel level){
                Damage += ((EmberTrailLevel)level).Damage;
                TrapDuration += ((EmberTrailLevel)level).TrapDuration;
                for (int i = 0; i < DebuffStats.Length; i++){
                    DebuffStats[i].Amount += ((EmberTrailLevel)level).DebuffStats[i].Amount;
                }
            }

            /// <summary>
            /// Damage and DebuffStats go through their own Clone and CloneStats calls; TrapDuration
            /// is a plain value copy.
            /// </summary>
            public override S_SkillLevel Clone(){
                return new EmberTrailLevel{
                    Damage = Damage.Clone(),
                    TrapDuration = TrapDuration,
                    DebuffStats = DebuffStats.CloneStats()
                };
            }

            /// <summary>
            /// Returns duration, then damage, then only the first debuff stat; any later stats are
            /// not shown. An empty DebuffStats array makes the third entry throw
            /// IndexOutOfRangeException.
            /// </summary>
            public override string[] GetLevelValues(){
                return new[]{
                    string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), TrapDuration.FormatDecimalValue()),
                    Damage.ToStringWithDamageType(),
                    DebuffStats[0].GetNumericalDisplay()
                };
            }
                
        }
    }
}
