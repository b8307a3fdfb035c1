using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Skills
{
    /// <summary>
    /// Sacrifice tuning. SacrificialDamage is dealt once every TickTime.
    /// </summary>
    [CreateAssetMenu(fileName = "SO_SkillConfig_OccultSacrifice", menuName = "Scriptable Objects/SO_SkillConfig_OccultSacrifice")]
    public class SO_SkillConfig_OccultSacrifice : SO_SkillConfig
    {
        [SerializeField] public S_DamageInstance SacrificialDamage;
        [SerializeField] public float TickTime;
    }
}
