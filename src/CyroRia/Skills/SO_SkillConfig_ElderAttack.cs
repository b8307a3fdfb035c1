/*
 * Config holding a single jump count.
 */
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_ElderAttack : SO_SkillConfig
    {
        [SerializeField] public int Jumps;
    }
}
