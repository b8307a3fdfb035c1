/*
 * Holds numeric tuning values for a boulder skill; only BoulderLingerDuration reaches the
 * description, formatted as its single detail string.
 */
using I2.Loc;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_BoulderBreaker : SO_SkillConfig
    {
        public float Cooldown;
        public float Area;
        public float Range;
        public float BoulderLingerDuration;

        public override string[] GetDescriptionDetails()
        {
            return new string[] 
            {
                BoulderLingerDuration.FormatDecimalValue()
            };
        }
    }
}
