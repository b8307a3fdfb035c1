/*
 * Holds a damage debuff and the minimum and maximum damage-over-time instances for a venom skill,
 * and has no logic.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Skills
{
   [CreateAssetMenu(fileName = "Skill_Monstrosity_Venom", menuName = "Skills/Fixed/Monstrosity Venom Config")]
   public class SO_SkillConfig_MonstrosityVenom : SO_SkillConfig
   {
      [SerializeField] public SO_DamageDebuff Debuff;
      [SerializeField] public S_DamageInstance MinDamageOverTime;
      [SerializeField] public S_DamageInstance MaxDamageOverTime;
   }
}
