/*
 * Holds tuning for a charge skill: a buff with its duration and movement speed bonus, damage, a
 * cooldown, a stun buff with its duration, and a stomp effect with its area and the minimum
 * distance between stomps. The class has no methods.
 */
using CyroRia.Buffs;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Monstrosity_Charge", menuName = "Skills/Fixed/Monstrosity Charge Config")]
    public class SO_SkillConfig_MonstrosityCharge : SO_SkillConfig
    {
        [SerializeField] public SO_BaseBuff Buff;
        [SerializeField] public float Duration;
        [SerializeField] public S_DamageRange DamageRange;
        [SerializeField] public float MovementSpeedBonus;
        [SerializeField] public float Cooldown;
        [SerializeField] public SO_BaseBuff StunBuff;
        [SerializeField] public float StunDuration;
        [SerializeField] public VFXEffect VFXEffect = VFXEffect.AreaStrike;
        [SerializeField] public float Area = 3;
        [SerializeField] public float MinimumDistanceBetweenStomps = 0.2f;
    }
}
