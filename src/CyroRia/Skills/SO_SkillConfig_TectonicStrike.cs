/*
 * Adds an effect, a cooldown (default 6), a range, a strike area and an aftershock area, and two
 * damage multipliers (each default 0.5) to SO_SkillConfig. These defaults apply only to newly
 * created assets.
 */
namespace CyroRia.Skills {

    using CyroRia.Buffs;
    using CyroRia.Combat;
    using UnityEngine;

    [CreateAssetMenu(fileName = "Skill_TectonicStrike", menuName = "Skills/Fixed/Tectonic Strike Config")]
    public class SO_SkillConfig_TectonicStrike : SO_SkillConfig {
        public VFXEffect VfxEffect = VFXEffect.TectonicStrike;
        public float Cooldown = 6;
        public float Range = 12f;
        public float Area = 3f;
        public float AftershockArea = 3f;
        public float AttackDamageMultiplier = 0.5f;
        public float AftershockDamageMultiplier = 0.5f;
    }
}
