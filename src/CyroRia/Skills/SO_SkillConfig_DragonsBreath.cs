/*
 * Holds the Dragon's Breath effect, cone range and angle, the attack count that triggers it
 * (default 5) and the buffs applied on hit, plus per-level direct damage and damage over time. The
 * overrides expose the level table to the base class. Each level adds, clones and formats its
 * values.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills{
    [CreateAssetMenu(fileName = "Skill_FireSage_DragonsBreath", menuName = "Skills/Fixed/Dragons Breath Config")]
    public class SO_SkillConfig_DragonsBreath : SO_SkillConfig{
        [SerializeField] public VFXEffect VfxEffect;
        [SerializeField] public float Range;
        [SerializeField] public float Angle;
        [SerializeField] public int AttacksToTrigger = 5;
        [SerializeField] public SO_BaseBuff[] BuffsAppliedOnHit;
        [SerializeField] public DragonsBreathLevel[] Levels;
        [SerializeField] public DragonsBreathLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels {
            get{ return Levels; }
        }

        public override S_SkillLevel SkillScalingPastMastLevel {
            get{ return ScalingPastMaxLevel; }
        }

        [System.Serializable]
        public class DragonsBreathLevel : S_SkillLevel{
            [SerializeField] public S_DamageRange DamageRange;
            [SerializeField] public S_DotInstance DamageOverTime;

            /// <summary>
            /// Both members accumulate through their types' + operators. The argument must be a
            /// DragonsBreathLevel, or the cast throws InvalidCastException.
            /// </summary>
            public override void Add(S_SkillLevel level){
                DamageRange += ((DragonsBreathLevel)level).DamageRange;
                DamageOverTime += ((DragonsBreathLevel)level).DamageOverTime;
            }

            /// <summary>
            /// Both members go through their own Clone calls.
            /// </summary>
            public override S_SkillLevel Clone(){
                return new DragonsBreathLevel{
                    DamageRange = DamageRange.Clone(),
                    DamageOverTime = DamageOverTime.Clone()
                };
            }

            /// <summary>
            /// Returns two strings: the direct damage with its type, then the damage over time with
            /// its type.
            /// </summary>
            public override string[] GetLevelValues(){
                return new[]{
                    DamageRange.ToStringWithDamageType(),
                    DamageOverTime.ToStringWithDamageType()
                };
            }
                
        }
    }
}
