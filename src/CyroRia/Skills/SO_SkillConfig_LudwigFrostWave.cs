/*
 * Holds a cooldown, wave timing, speed, width and duration, and a damage range for a wave skill;
 * the class has no methods.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_LudwigFrostWave : SO_SkillConfig
    {
        [SerializeField] public float Cooldown;
        [SerializeField] public float DelayBetweenWaves;
        [SerializeField] public float WaveSpeed;
        [SerializeField] public float WaveWidth;
        [SerializeField] public float WaveDuration;
        [SerializeField] public S_DamageRange Damage;
    }
}
