/*
 * Two buff assets built on SO_BaseBuff. The attack modifier asset holds tables that swap one
 * attack effect or missile type for another. The damage absorption asset holds an absorption cap,
 * whether damage-over-time ticks may be absorbed, and whether an absorbed hit counts as blocked or
 * dodged. Each asset overrides GetBuffInstance to build its matching runtime instance, which reads
 * these fields in its constructor.
 */
using UnityEngine;
using CyroRia.Characters;

namespace CyroRia.Buffs
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "New Attack Modifier Buff", menuName = "Buffs/Attack Modifier Buff Config", order = 4)]
    public class SO_AttackModifierBuff : SO_BaseBuff
    {
        [SerializeField] public AttackVFXOverride[] AttackVFXOverrides;
        [SerializeField] public MissileVFXOverride[] MissileVFXOverrides;

        public override S_BaseBuffInstance GetBuffInstance(SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget)
        {
            return new S_AttackModifierBuffInstance(this, OwnerSkill, BuffCaster, BuffTarget);
        }
    }

    [System.Serializable]
    [CreateAssetMenu(fileName = "Damage Absorption", menuName = "Buffs/Damage Absorption Buff", order = 4)]
    public class SO_DamageAbsorptionBuff : SO_BaseBuff
    {
        /// <summary>
        /// Copied into the runtime instance's CountsAs; a new asset starts at None, the first
        /// value.
        /// </summary>
        public enum DamageAbsorptionType
        {
            None,
            Blocked,
            Dodged
        }

        [Tooltip("Leaving this at 0 means that it can absorb any amount of damage.")]
        public float MaxAbsorbtionAmount;
        [Tooltip("If true, this buff can absorb damage over time ticks.")]
        public bool CanAbsorbDamageOverTime;
        public DamageAbsorptionType CountsAs;

        public override S_BaseBuffInstance GetBuffInstance(SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget)
        {
            return new S_DamageAbsorptionBuffInstance(this, OwnerSkill, BuffCaster, BuffTarget);
        }
    }
}
