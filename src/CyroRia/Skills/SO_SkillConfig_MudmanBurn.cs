/*
 * Holds a cast effect, a burn debuff with its damage over time and extra stats, and an explosion's
 * damage and area for a burn skill; there are no methods.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_MudmanBurn", menuName = "Skills/Fixed/Mudman Burn Config")]
    public class SO_SkillConfig_MudmanBurn : SO_SkillConfig
    {
        [SerializeField] public VFXEffect EffectOnCast;
        [SerializeField] public SO_DamageDebuff BurnDebuff;
        [SerializeField] public S_DotInstance BurnDamage;
        [SerializeField] public S_Stat[] BurnStats;
        [SerializeField] public S_DamageRange ExplosionDamage;
        [SerializeField] public float ExplosionArea;
    }
}
