/*
 * Config for the astral stomp: cooldown, duration, area, damage range, landing effect, an
 * invisibility animation curve, and the enrage and unstunnable buffs. It has no per-level table.
 */
using CyroRia.Buffs;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "SO_SkillConfig_DeerAstralStomp", menuName = "Scriptable Objects/SO_SkillConfig_DeerAstralStomp")]
    public class SO_SkillConfig_DeerAstralStomp : SO_SkillConfig
    {
        [SerializeField] public float Cooldown;
        [SerializeField] public float Duration;
        [SerializeField] public float Area;
        [SerializeField] public S_DamageRange Damage;
        [SerializeField] public VFXEffect EffectOnLanding;
        [SerializeField] public AnimationCurve InvisibilityCurve;
        [SerializeField] public SO_BaseBuff EnrageBuff;
        [SerializeField] public SO_BaseBuff UnstunnableBuff;
    }
}
