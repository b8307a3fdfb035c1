/*
 * Damage-over-time buff asset holding a tick interval and per-second damage instances. Its three
 * GetBuffInstance overloads build an S_DamageDebuffInstance from the asset's own damage list, from
 * one supplied damage instance, or from a DoT description whose total damage is spread over its
 * own duration.
 */
using UnityEngine;
using CyroRia.Combat;
using CyroRia.Skills;
using CyroRia.Characters;

namespace CyroRia.Buffs
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "New Damage Debuff", menuName = "Buffs/Damage Debuff Config", order = 3)]
    public class SO_DamageDebuff : SO_BaseBuff
    {
        /// <summary>
        /// Seconds between ticks; it also sets the tick count, which is Duration divided by this
        /// value.
        /// </summary>
        public float DamageTickInterval = 0.5f;
        public S_DamageInstance[] DamageInstances;

        public override S_BaseBuffInstance GetBuffInstance(SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget)
        {
            return new S_DamageDebuffInstance(this, OwnerSkill, BuffCaster, BuffTarget);
        }

        public S_BaseBuffInstance GetBuffInstance(SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget, S_DamageInstance damageInstance)
        {
            return new S_DamageDebuffInstance(this, OwnerSkill, BuffCaster, BuffTarget, damageInstance);
        }

        public S_BaseBuffInstance GetBuffInstance(SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget, S_DotInstance damageInstance)
        {
            return new S_DamageDebuffInstance(this, OwnerSkill, BuffCaster, BuffTarget, damageInstance);
        }
    }
}
