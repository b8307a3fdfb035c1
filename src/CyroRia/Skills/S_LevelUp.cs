/*
 * A serializable reward whose level-up skill offers come from
 * S_SkillsGenerator.GetLevelUpSkills(true).
 */
using System;
using UnityEngine;

namespace CyroRia.Skills
{
    [Serializable]
    public class S_LevelUp : IReward
    {
        public S_LevelUp()
        {
        }

        public S_SkillInstance[] GetLevelUpSkills()
        {
            return S_SkillsGenerator.GetLevelUpSkills(true);
        }
    }
}
