/*
 * Serialized config for a skill whose per-level data is a single shard damage range. The two
 * overridden properties point the base class at the Levels array and at the past-max entry.
 */
using I2.Loc;
using CyroRia.Stats;
using System;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_AstralShower : SO_SkillConfig
    {
        [SerializeField]
        public float Range;
        [SerializeField]
        public int CritsToTrigger = 3;

        [SerializeField]
        public AstralShowerLevel[] Levels;
        [SerializeField]
        public AstralShowerLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [Serializable]
        public class AstralShowerLevel : S_SkillLevel
        {
            [SerializeField]
            public S_DamageRange ShardDamage;

            /// <summary>
            /// Sums the other level's shard damage into this one in place; the argument must be an
            /// AstralShowerLevel or the cast throws InvalidCastException.
            /// </summary>
            public override void Add(S_SkillLevel level)
            {
                ShardDamage += ((AstralShowerLevel)level).ShardDamage;
            }

            public override S_SkillLevel Clone()
            {
                return new AstralShowerLevel()
                {
                    ShardDamage = ShardDamage.Clone()
                };
            }

            /// <summary>
            /// Yields exactly one display string: the damage range together with its damage type.
            /// </summary>
            public override string[] GetLevelValues()
            {
                return new string[1] { ShardDamage.ToStringWithDamageType() };
            }
        }
    }
}
