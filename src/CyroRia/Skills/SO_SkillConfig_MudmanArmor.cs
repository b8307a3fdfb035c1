/*
 * Holds a stack count and an elite stack count, an absorption buff, and a damage cloud with its
 * area, missile type and trap type. No logic is defined, and the defaults apply only to new
 * assets.
 */
using CyroRia.Buffs;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Skills
{
   [CreateAssetMenu(fileName = "Skill_MudmanArmor", menuName = "Skills/Fixed/Mudman Armor Config")]
    public class SO_SkillConfig_MudmanArmor : SO_SkillConfig
   {
      [SerializeField] public int TotalStacks;
      [SerializeField] public int EliteTotalStacks;
      [SerializeField] public SO_DamageAbsorptionBuff ProtectionBuff;
      [SerializeField] public S_DotInstance CloudDamage;
      [SerializeField] public float CloudAreaOfEffect = 3;
      [SerializeField] public MissileType MissileType = MissileType.CausticBomb;
      [SerializeField] public TrapType TrapType = TrapType.CausticBomb;

   }
}
