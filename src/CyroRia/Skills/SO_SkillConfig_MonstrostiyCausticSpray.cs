/*
 * Holds a cloud's damage over time and area, the missile and trap types, and a cooldown. The
 * defaults apply only to newly created assets, because saved values replace them.
 */
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Monstrosity_CausticSpray", menuName = "Skills/Fixed/Monstrosity Caustic Spray Config")]
    public class SO_SkillConfig_MonstrostiyCausticSpray : SO_SkillConfig
    {
        [SerializeField] public S_DotInstance CloudDamage;
        [SerializeField] public float CloudAreaOfEffect = 1.5f;
        [SerializeField] public MissileType MissileType = MissileType.CausticBomb;
        [SerializeField] public TrapType TrapType = TrapType.CausticBomb;
        [SerializeField] public float Cooldown = 10;

    }
}
