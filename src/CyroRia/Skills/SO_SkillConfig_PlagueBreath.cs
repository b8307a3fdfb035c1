/*
 * Holds tuning for a breath skill: cooldown, range and angle, hit damage and damage over time, a
 * main effect and a windup effect, and a damage debuff. The class has no logic.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_PlagueBreath", menuName = "Skills/Fixed/Plague Breath Config")]
    public class SO_SkillConfig_PlagueBreath : SO_SkillConfig
    {
        [SerializeField] public float Cooldown;
        [SerializeField] public float Range;
        [SerializeField] public float Angle;
        [SerializeField] public S_DamageRange DamageRange;
        [SerializeField] public S_DotInstance DotDamage;
        [SerializeField] public VFXEffect VfxEffect;
        [SerializeField] public VFXEffect WindupVFX;
        [SerializeField] public SO_DamageDebuff DotDebuff;
    }
}
