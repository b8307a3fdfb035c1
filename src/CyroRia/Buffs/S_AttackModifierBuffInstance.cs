/*
 * Runtime instance of the attack modifier buff that keeps the asset's override tables and answers
 * lookups from attack code: given a base effect or missile type, it returns the replacement for
 * it.
 */
using CyroRia.VFX;
using CyroRia.Characters;
using CyroRia.Skills;

namespace CyroRia.Buffs
{
    public class S_AttackModifierBuffInstance : S_BaseBuffInstance
    {
        private AttackVFXOverride[] _attackVFXOverrides;
        private MissileVFXOverride[] _missileVFXOverrides;

        public S_AttackModifierBuffInstance(SO_AttackModifierBuff config, SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget) : base(config, OwnerSkill, BuffCaster, BuffTarget)
        {
            _attackVFXOverrides = config.AttackVFXOverrides;
            _missileVFXOverrides = config.MissileVFXOverrides;
        }
        
        /// <summary>
        /// Linear scan where the first matching entry wins; with no match the input comes back
        /// unchanged, so an empty table leaves every attack as it is.
        /// </summary>
        public VFXEffect ModifyAttackEffect(VFXEffect baseEffect)
        {
            for (int i = 0; i < _attackVFXOverrides.Length; i++)
            {
                if (_attackVFXOverrides[i].BaseEffect == baseEffect)
                    return _attackVFXOverrides[i].OverrideEffect;
            }
            return baseEffect;
        }

        public MissileType ModifyMissile(MissileType baseType)
        {
            for (int i = 0; i < _missileVFXOverrides.Length; i++)
            {
                if (_missileVFXOverrides[i].BaseMissile == baseType)
                    return _missileVFXOverrides[i].OverrideMissile;
            }
            return baseType;
        }
    }
}
