/*
 * Holds the shared Caustic Bomb settings (trigger distance, enemy pick range, cloud area, missile
 * and trap types) and a per-level table of cloud damage and heal percentage. The overrides expose
 * Levels and ScalingPastMaxLevel to the base class. Each level adds, clones and formats its own
 * values.
 */
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_Trickster_CausticBomb", menuName = "Skills/Fixed/Caustic Bomb Config")]
    public class SO_SkillConfig_CausticBomb : SO_SkillConfig{
        [SerializeField] public float TriggersEveryDistanceTraveled = 5;
        [SerializeField] public float EnemyPickRange = 8;
        [SerializeField] public float CloudAreaOfEffect = 3;
        [SerializeField] public MissileType MissileType = MissileType.CausticBomb;
        [SerializeField] public TrapType TrapType = TrapType.CausticBomb;
        [SerializeField] public CausticBombLevel[] Levels;
        [SerializeField] public CausticBombLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class CausticBombLevel : S_SkillLevel{
            [SerializeField] public S_DotInstance CloudDamage;
            [SerializeField] public float HealPercentage;

            /// <summary>
            /// CloudDamage accumulates through the S_DotInstance + operator and HealPercentage
            /// through plain addition. The argument must be a CausticBombLevel, or the cast throws.
            /// </summary>
            public override void Add(S_SkillLevel level){
                CloudDamage += ((CausticBombLevel)level).CloudDamage;
                HealPercentage += ((CausticBombLevel)level).HealPercentage;
            }

            /// <summary>
            /// CloudDamage is assigned directly here rather than through a Clone call.
            /// </summary>
            public override S_SkillLevel Clone(){
                return new CausticBombLevel{
                    CloudDamage = CloudDamage,
                    HealPercentage = HealPercentage,
                };
            }

            /// <summary>
            /// The array length depends on HealPercentage. A positive value gives two strings:
            /// cloud damage, then the heal percentage. Zero or a negative value gives only the
            /// cloud damage, so callers must handle one or two entries.
            /// </summary>
            public override string[] GetLevelValues(){
                if (HealPercentage > 0) {
                    var results = new[] { CloudDamage.ToStringWithDamageType(), HealPercentage.FormatStringPercentage() };
                    return results;
                }
                else {
                    var results = new[] { CloudDamage.ToStringWithDamageType() };
                    return results;
                }
            }
                
        }
    }
}
