/*
 * Supplies one description detail: the numerical display of the first stat in the channel buff's
 * AppliedStats, which must therefore be non-empty.
 */
using I2.Loc;
using CyroRia.Buffs;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_BuffOnChannel : SO_SkillConfig
    {
        [SerializeField]
        public SO_BaseBuff BuffToApplyWhileChanneling;

        public override string[] GetDescriptionDetails()
        {
            return new string[] { BuffToApplyWhileChanneling.AppliedStats[0].GetNumericalDisplay() };
        }
    }
}
