/*
 * Holds the shared settings for Burning Blood (area, visual effect, damage debuff) and a per-level
 * table of fire damage-over-time and fire life steal values. Levels and ScalingPastMaxLevel reach
 * the base class through the SkillLevels and SkillScalingPastMastLevel overrides. Each
 * BurningBloodLevel can absorb another level's values with Add, copy itself with Clone, and turn
 * its values into display strings with GetLevelValues.
 */
using CyroRia.Buffs;
using UnityEngine;


namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Barbarian_BurningBlood", menuName = "Skills/Fixed/Burning Blood Config")]
    public class SO_SkillConfig_BurningBlood : SO_SkillConfig{
        [SerializeField] public float Area;
        [SerializeField] public VFXEffect VFXEffect;
        [SerializeField] public SO_DamageDebuff Debuff;
        [SerializeField] public BurningBloodLevel[] Levels;
        [SerializeField] public BurningBloodLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class BurningBloodLevel : S_SkillLevel{
            [SerializeField] public float MaxHPPercentToDamage;
            [SerializeField] public float FireLifeSteal;
            [SerializeField] public float DotDuration = 4f;

            /// <summary>
            /// Sums MaxHPPercentToDamage and FireLifeSteal, so 0.02 plus 0.01 gives 0.03.
            /// DotDuration is left unchanged. A level that is not a BurningBloodLevel throws
            /// InvalidCastException at the cast.
            /// </summary>
            public override void Add(S_SkillLevel level){
                MaxHPPercentToDamage += ((BurningBloodLevel)level).MaxHPPercentToDamage;
                FireLifeSteal += ((BurningBloodLevel)level).FireLifeSteal;
            }

            public override S_SkillLevel Clone(){
                return new BurningBloodLevel{
                    DotDuration = this.DotDuration,
                    MaxHPPercentToDamage = MaxHPPercentToDamage,
                    FireLifeSteal = FireLifeSteal
                };
            }

            /// <summary>
            /// Returns two strings. The first is the translated damage-over-time template, filled
            /// with the fire icon plus the percentage and then DotDuration. The second is the life
            /// steal as a percentage.
            /// </summary>
            public override string[] GetLevelValues(){
                return new[]{string.Format(Extensions.GetTranslation("UI/SkillDotDamageDisplay"), 
                        DamageType.Fire.GetDamageIconText() + MaxHPPercentToDamage.FormatStringPercentage(), 
                        DotDuration),
                    FireLifeSteal.FormatStringPercentage()
                };
            }
        }
    }
}
