/*
 * Runtime absorption buff that copies the asset's cap, damage-over-time permission and
 * block-or-dodge classification, and decides for each incoming hit whether it may be absorbed.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Skills;

namespace CyroRia.Buffs
{
    public class S_DamageAbsorptionBuffInstance : S_BaseBuffInstance
    {
        public float MaxAbsorbtionAmount;
        public bool CanAbsorbDamageOverTime;
        public SO_DamageAbsorptionBuff.DamageAbsorptionType CountsAs;
        public IBlockingSkill BlockingSkill;

        public S_DamageAbsorptionBuffInstance(SO_DamageAbsorptionBuff config, SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget) : base(config, OwnerSkill, BuffCaster, BuffTarget)
        {
            MaxAbsorbtionAmount = config.MaxAbsorbtionAmount;
            CanAbsorbDamageOverTime = config.CanAbsorbDamageOverTime;
            CountsAs = config.CountsAs;
        }

        public bool CanAbsorbInstance(S_Damage damage)
        {
            // A set blocking skill alone decides, even for DoT hits; the Equals(null) test also
            // treats a destroyed Unity object behind the interface as unset. Without a blocking
            // skill, only DoT hits can be refused, and only when CanAbsorbDamageOverTime is false.
            if (BlockingSkill != null && !BlockingSkill.Equals(null))
            {
                return BlockingSkill.CanBlockDamageInstance(damage);
            }
            else if (damage.Flags.HasFlag(DamageFlag.Dot))
            {
                if (!CanAbsorbDamageOverTime)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
