/*
 * Holds the inspector-edited data for a leveled skill whose levels each carry a reflected-damage
 * range and a list of stats. A level can absorb another level through Add, copy itself through
 * Clone, and turn its values into display strings: the damage text first, then one string per
 * stat.
 */
using CyroRia.Stats;
using System;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Cryomancer_FrozenArmor", menuName = "Skills/Fixed/Frozen Armor Config")]
    public class SO_SkillConfig_FrozenArmor : SO_SkillConfig
    {
        /// <summary>
        /// The base class sees this array through SkillLevels, which array covariance lets return
        /// it as S_SkillLevel[].
        /// </summary>
        [SerializeField] public FrozenArmorLevel[] Levels;
        [SerializeField] public FrozenArmorLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [Serializable]
        public class FrozenArmorLevel : S_SkillLevel
        {
            [SerializeField] public S_DamageRange ReflectedDamage;
            [SerializeField] public S_Stat[] Stats;

            /// <summary>
            /// Adds the other level's damage and stat amounts into this one, pairing stats by
            /// index. The argument must be a FrozenArmorLevel with at least as many Stats, or the
            /// cast or the indexing throws.
            /// </summary>
            public override void Add(S_SkillLevel level)
            {
                ReflectedDamage += ((FrozenArmorLevel)level).ReflectedDamage;
                for (int i = 0; i < Stats.Length; i++)
                {
                    Stats[i].Amount += ((FrozenArmorLevel)level).Stats[i].Amount;
                }
            }

            public override S_SkillLevel Clone()
            {
                // A fresh array means the copy does not share this level's Stats array.
                S_Stat[] stats = new S_Stat[Stats.Length];
                for (int i = 0; i < Stats.Length; i++)
                {
                    stats[i] = Stats[i].Clone();
                }
                return new FrozenArmorLevel
                {
                    ReflectedDamage = ReflectedDamage.Clone(),
                    Stats = stats,
                };
            }

            public override string[] GetLevelValues()
            {
                // Slot 0 holds the damage text, so stat i goes to slot i + 1; two stats give a
                // three-element array.
                string[] values = new string[1 + Stats.Length];

                values[0] = ReflectedDamage.ToStringWithDamageType();
                for (int i = 0; i < Stats.Length; i++)
                {
                    values[i + 1] = Stats[i].GetNumericalDisplay();
                }

                return values;
            }
        }
    }
}
