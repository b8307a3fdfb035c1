/*
 * Holds only a heal amount range, and has no logic of its own.
 */
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_HeraldStomp : SO_SkillConfig
    {
        [SerializeField] public FloatRange HealAmountRange;
    }
}
