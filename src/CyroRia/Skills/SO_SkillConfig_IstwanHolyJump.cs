/*
 * Holds a cooldown, a buff applied while flying, a flight curve and two damage ranges for a jump
 * skill, and has no logic.
 */
using CyroRia.Buffs;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_IstwanHolyJump : SO_SkillConfig
    {
        [SerializeField] public float Cooldown;
        [SerializeField] public SO_BaseBuff BuffWhenFlying;
        [SerializeField] public AnimationCurve FlyCurve;
        [SerializeField] public S_DamageRange Damage;
        [SerializeField] public S_DamageRange NovaDamage;
    }
}
