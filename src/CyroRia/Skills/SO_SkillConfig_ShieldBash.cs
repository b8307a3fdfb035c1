/*
 * Adds settings to SO_SkillConfig: an effect, a damage absorption buff, a range and an angle, a
 * cooldown with a reduction-on-damage amount, and a block force multiplier (default 0.25).
 */
namespace CyroRia.Skills {

    using CyroRia.Buffs;
    using CyroRia.Combat;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_ShieldBash", menuName = "Skills/Fixed/Shield Bash Config")]
    public class SO_SkillConfig_ShieldBash : SO_SkillConfig {
        public VFXEffect VfxEffect = VFXEffect.ShieldBash;

        public SO_DamageAbsorptionBuff ShieldBuff;

        public float Range = 4f;
        public float Angle = 120f;

        public float Cooldown;

        public float CooldownReductionOnDamage;

        public float BlockForceMultiplier = 0.25f;
    }
}
