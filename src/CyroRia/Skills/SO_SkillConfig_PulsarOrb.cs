/*
 * Adds inspector-set values to SO_SkillConfig for an orb skill: a missile type, two visual
 * effects, base and per-level damage ranges for the missile and for contact, two timing values, a
 * cooldown, a chance and a curve. It has no logic of its own.
 */
namespace CyroRia.Skills {
    using CyroRia.Stats;
    using UnityEngine;

    /// <summary>
    /// CreateAssetMenu lets new instances of this config be created from the Unity editor's create
    /// menu.
    /// </summary>
    [CreateAssetMenu(fileName = "SO_SkillConfig_PulsarOrb", menuName = "Scriptable Objects/SO_SkillConfig_PulsarOrb")]
    public class SO_SkillConfig_PulsarOrb : SO_SkillConfig {

        public MissileType MissileType;

        public VFXEffect OrbVFX;
        public VFXEffect PulseVFX;

        public S_DamageRange MissileDamage;
        public S_DamageRange MissileDamagePerLevel;

        public S_DamageRange PulsarContactDamage;
        public S_DamageRange PulsarContactDamagePerLevel;

        public float PulsarDuration;

        public float PulsarTickDuration;

        public float Cooldown;

        public float ProcChance;

        public AnimationCurve ChargeCurve;
    }
}
