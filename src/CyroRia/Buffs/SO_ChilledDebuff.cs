/*
 * Chilled debuff asset that adds a second stat array, AppliedStatsToBosses, beside the inherited
 * AppliedStats, and returns an S_ChilledDebuffInstance when a runtime instance is requested.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Stats;
using CyroRia.Skills;

namespace CyroRia.Buffs
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "Chilled Debuff", menuName = "Buffs/Chilled Debuff Config", order = 3)]
    public class SO_ChilledDebuff : SO_BaseBuff
    {
        [SerializeField] public S_Stat[] AppliedStatsToBosses;

        public override S_BaseBuffInstance GetBuffInstance(SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget)
        {
            return new S_ChilledDebuffInstance(this, OwnerSkill, BuffCaster, BuffTarget);
        }
    }
}
