/*
 * Adds serialized settings to SO_SkillConfig: an auto-fire flag, a cooldown, the spacing and delay
 * between strikes, damage, movement speed, duration, steering, an area of effect, and a visual
 * effect with a flag for delaying on it.
 */
namespace CyroRia.Skills {

    using CyroRia.Stats;
    using UnityEngine;

    public class SO_SkillConfig_Stormseeker : SO_SkillConfig {

        public bool AutoFire;

        public float Cooldown = 6;

        public float DistanceBetweenStrikes = 0.3f;

        public S_DamageRange Damage;

        public float MovementSpeed = 4f;

        public float Duration = 5;

        public float Steering = 2;

        public float AreaOfEffect = 3;

        public float StrikeDelay = 0.5f;

        public bool DelayOnVFX;

        public VFXEffect VFXEffect = VFXEffect.Windfury;
    }
}
