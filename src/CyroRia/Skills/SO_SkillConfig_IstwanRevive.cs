/*
 * Holds a cooldown, a list of threshold values and a buff named for stun immunity; nothing here
 * reads them.
 */
using CyroRia.Buffs;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "SO_SkillConfig_IstwanRevive", menuName = "Scriptable Objects/SO_SkillConfig_IstwanRevive")]
    public class SO_SkillConfig_IstwanRevive : SO_SkillConfig
    {
        [SerializeField] public float Cooldown;
        [SerializeField] public float[] Thresholds;
        [SerializeField] public SO_BaseBuff UnstunnableBuff;
    }
}
