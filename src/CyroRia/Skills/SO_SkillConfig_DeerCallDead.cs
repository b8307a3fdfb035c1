/*
 * Config giving damage per rancor, how many rancors spawn (default 3) and an idle time (default
 * 3).
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "SO_SkillConfig_DeerCallDead", menuName = "Scriptable Objects/SO_SkillConfig_DeerCallDead")]
    public class SO_SkillConfig_DeerCallDead : SO_SkillConfig
    {
        [SerializeField] public S_DamageRange DamagePerRancor;
        [SerializeField] public int RancorsToSpawn = 3;
        [SerializeField] public float IdleTime = 3f;
    }
}
