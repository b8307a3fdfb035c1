/*
 * Stores a bonus axe count and an axe damage bonus, and GetDescriptionDetails returns both as
 * display strings in that order.
 */
using System;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_CarnageReaver : SO_SkillConfig
    {
        public int IncreasedNumberOfAxes;
        public S_DamageRange AxesDamageIncrease;

        public override string[] GetDescriptionDetails()
        {
            return new String[]{IncreasedNumberOfAxes.ToString(), AxesDamageIncrease.ToStringWithDamageType()};
        }

    }
}
