/*
 * Configures a skill with an area, a status effect and a buff, and supplies description values
 * taken from the buff.
 */
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "SkillConfig_VoidStep", menuName = "Skills/Fixed/Void Step")]
    public class SO_SkillConfig_VoidStep : SO_SkillConfig
    {
        [SerializeField] public float AreaOfEffect;
        [SerializeField] public StatusEffect StatusEffect;
        [SerializeField] public Buffs.SO_BaseBuff BuffConfig;
        /// <summary>
        /// Reads index 0, so the buff must have at least one applied stat. The amount comes first,
        /// then the duration.
        /// </summary>
        public override string[] GetDescriptionDetails()
        {
            return new string[]
            {
                this.BuffConfig.AppliedStats[0].Amount.FormatDecimalValue(),
                this.BuffConfig.Duration.FormatDecimalValue()
            };
        }
    }
}
