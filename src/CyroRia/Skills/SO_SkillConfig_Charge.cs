/*
 * Holds the shared Charge settings (speed, area, dash buff, stun buff) and per-level damage,
 * charge range and stun duration. The base class reads them through SkillLevels and
 * SkillScalingPastMastLevel. Each ChargeLevel accumulates another level's values, copies itself,
 * and formats its values for display.
 */
using CyroRia.Buffs;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Barbarian_Charge", menuName = "Skills/Fixed/Charge Config")]
    public class SO_SkillConfig_Charge : SO_SkillConfig{
        [SerializeField] public float ChargeSpeed;
        [SerializeField] public float Area;
        [SerializeField] public SO_DamageAbsorptionBuff DashBuff;
        [SerializeField] public SO_BaseBuff StunBuff;
        [SerializeField] public ChargeLevel[] Levels;
        [SerializeField] public ChargeLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class ChargeLevel : S_SkillLevel{
            [SerializeField] public S_DamageRange Damage;
            [SerializeField] public float ChargeRange;
            [SerializeField] public float StunDuration;

            /// <summary>
            /// Adds all three values from the given level. Damage uses the S_DamageRange +
            /// operator, so a range of 10-20 plus 5-5 sums the way that operator defines. A
            /// non-ChargeLevel argument throws at the cast.
            /// </summary>
            public override void Add(S_SkillLevel level){
                Damage += ((ChargeLevel)level).Damage;
                ChargeRange += ((ChargeLevel)level).ChargeRange;
                StunDuration += ((ChargeLevel)level).StunDuration;
            }

            /// <summary>
            /// Damage goes through its own Clone call, while the two floats are plain value copies.
            /// </summary>
            public override S_SkillLevel Clone(){
                return new ChargeLevel{
                    Damage = Damage.Clone(),
                    ChargeRange = ChargeRange,
                    StunDuration = StunDuration
                };
            }

            /// <summary>
            /// Returns three strings in this order: damage with its type, charge range, and stun
            /// duration inserted into the translated duration template.
            /// </summary>
            public override string[] GetLevelValues(){
                return new[]{
                    Damage.ToStringWithDamageType(),
                    ChargeRange.FormatDecimalValue(),
                    string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), StunDuration.FormatDecimalValue())
                };
            }
        }
    }
}
