/*
 * Config holding stat entries, a slow debuff, the chance to apply that slow, and a cooldown.
 */
using CyroRia.Buffs;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_Deadeye : SO_SkillConfig
    {
        [SerializeField] public S_Stat[] Stats;
        [SerializeField] public SO_BaseBuff SlowDebuff;
        [SerializeField] public float ChanceToSlow;
        [SerializeField] public float Cooldown;
    }
}
