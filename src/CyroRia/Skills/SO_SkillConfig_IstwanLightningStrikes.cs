/*
 * Holds tuning for a moving strike skill: two damage ranges, an area curve over time, and default
 * values for cooldown, strike spacing, speed, duration, steering, area and strike delay. No logic
 * lives here.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_IstwanLightningStrikes : SO_SkillConfig
    {
        [SerializeField] public S_DamageRange Damage;
        [SerializeField] public S_DamageRange NovaDamage;
        [SerializeField] public AnimationCurve AreaOverTime;
        [SerializeField] public float Cooldown = 6;
        [SerializeField] public float DistanceBetweenStrikes = 0.3f;
        [SerializeField] public float MovementSpeed = 4;
        [SerializeField] public float Duration = 5;
        [SerializeField] public float Steering = 2;
        [SerializeField] public float AreaOfEffect = 3;
        [SerializeField] public float StrikeDelay = 0.5f;
    }
}
