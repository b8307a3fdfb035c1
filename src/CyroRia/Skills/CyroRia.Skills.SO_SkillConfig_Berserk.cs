/*
 * Serialized config for a skill whose levels each hold a list of stat bonuses. A level can be
 * summed into another, copied into a new array, and rendered as one localized line per bonus.
 */
using I2.Loc;
using CyroRia.Stats;
using System;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Barbarian_Berserk", menuName = "Skills/Fixed/Berserk Config")]
    public class SO_SkillConfig_Berserk : SO_SkillConfig
    {
        [SerializeField]
        public BerserkLevel[] Levels;
        [SerializeField]
        public BerserkLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [Serializable]
        public class BerserkLevel : S_SkillLevel
        {
            [SerializeField]
            public S_Stat[] BonusPerMissingHP;

            /// <summary>
            /// Adds amounts index by index, so the argument must be a BerserkLevel with at least as
            /// many entries. A shorter array throws IndexOutOfRangeException, and any extra entries
            /// in it are ignored.
            /// </summary>
            public override void Add(S_SkillLevel level)
            {
                for (int i = 0; i < BonusPerMissingHP.Length; i++)
                {
                    BonusPerMissingHP[i].Amount += ((BerserkLevel)level).BonusPerMissingHP[i].Amount;
                }
                
            }

            /// <summary>
            /// Builds a new array filled with each stat's Clone() result, so the copy never shares
            /// this level's array.
            /// </summary>
            public override S_SkillLevel Clone()
            {
                S_Stat[] stats = new S_Stat[BonusPerMissingHP.Length];
                for (int i = 0; i < BonusPerMissingHP.Length; i++)
                {
                    stats[i] = BonusPerMissingHP[i].Clone();
                }
                return new BerserkLevel()
                {
                    BonusPerMissingHP = stats
                };
            }

            /// <summary>
            /// Each string inserts one bonus's numerical display into the translated
            /// UI/SkillPerHPPercentDisplay template, giving one line per array entry.
            /// </summary>
            public override string[] GetLevelValues()
            {
                string[] values = new string[BonusPerMissingHP.Length];
                for (int i = 0; i < BonusPerMissingHP.Length; i++)
                {
                    values[i] = string.Format(LocalizationManager.GetTranslation("UI/SkillPerHPPercentDisplay"), BonusPerMissingHP[i].GetNumericalDisplay());
                }
                return values;
            }
        }
    }
}
