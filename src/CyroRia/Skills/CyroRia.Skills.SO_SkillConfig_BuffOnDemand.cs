/*
 * Inspector data for an on-demand buff skill: a visual effect, the buff and a cooldown.
 */
using CyroRia.Buffs;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_BuffOnDemand : SO_SkillConfig
    {
        [SerializeField]
        public VFXEffect VFXEffect;
        [SerializeField]
        public SO_BaseBuff Buff;
        [SerializeField]
        public float Cooldown;
    }
}
