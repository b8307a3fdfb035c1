/*
 * Adds serialized settings to SO_SkillConfig: a cooldown, an S_DamageInstance, an S_DotInstance
 * with a cloud area (default 3), and a missile type and a trap type.
 */
using UnityEngine;
using CyroRia.Buffs;
using CyroRia.Combat;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_RatKingErupt : SO_SkillConfig
    {
        public float Cooldown;
        public S_DamageInstance DamageOverTime;
        public S_DotInstance CloudDamage;
        public float CloudAreaOfEffect=3;
        public MissileType MissileType = MissileType.CausticBomb;
        public TrapType TrapType = TrapType.CausticBomb;

    }
}
