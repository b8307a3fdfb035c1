/*
 * Config with a damage range and a cooldown.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_ElderArcaneSphere : SO_SkillConfig
    {
        [SerializeField] public S_DamageRange Damage;
        [SerializeField] public float Cooldown;
    }
}
