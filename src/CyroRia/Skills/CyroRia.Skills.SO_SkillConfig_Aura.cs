/*
 * Inspector-only data for an enemy aura skill: a visual effect, radius, the buff it carries and an
 * AllowedEnemyTypes list; it has no logic.
 */
using I2.Loc;
using CyroRia.Buffs;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Enemy_Aura", menuName = "Skills/Fixed/Aura")]
    public class SO_SkillConfig_Aura : SO_SkillConfig
    {
        [SerializeField]
        public VFXEffect VFXEffect;
        [SerializeField]
        public float Radius;
        [SerializeField]
        public SO_BaseBuff Buff;
        [SerializeField]
        public EnemyType[] AllowedEnemyTypes;
    }
}
