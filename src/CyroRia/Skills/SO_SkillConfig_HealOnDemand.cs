/*
 * Holds a cooldown, a visual effect and a heal amount range for a heal skill, and defines no
 * behavior of its own.
 */
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_HealOnDemand : SO_SkillConfig
    {
        [SerializeField] public float Cooldown;
        [SerializeField] public VFXEffect VFXEffect;
        [SerializeField] public FloatRange HealAmountRange;
    }
}
