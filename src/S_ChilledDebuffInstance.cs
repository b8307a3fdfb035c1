/*
 * Chilled debuff that stacks. The first application adds the buff and its stats to the target.
 * Each later one adds its stat amounts onto the existing instance and refreshes its time. At the
 * stack limit it is replaced by a Frozen buff. Thawed or Frozen targets are skipped, and bosses
 * get a separate stat set.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;

public class S_ChilledDebuffInstance : S_BaseBuffInstance
{
    private int _maxStacks;
    private S_Stat[] _statsAppliedToBosses;

    public S_ChilledDebuffInstance(SO_ChilledDebuff config, SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget) : base(config, OwnerSkill, BuffCaster, BuffTarget)
    {
        _statsAppliedToBosses = config.AppliedStatsToBosses.CloneStats();
        _maxStacks = config.MaxStacks;
        CurrentStacks = 1;
    }

    public override void ApplyBuff()
    {
        if(BuffTarget.HasBuffOfType(BuffType.Thawed) || BuffTarget.HasBuffOfType(BuffType.Frozen))
        {
            return;
        }

        base.ApplyBuff();

        if (BuffTarget is S_Character_EnemyBase && (BuffTarget as S_Character_EnemyBase).HasTag(EnemyTags.Boss))
        {
            // Set after base.ApplyBuff, so the boss stats are the ones added or stacked below.
            AppliedStats = _statsAppliedToBosses;
        }

        if (BuffTarget.HasBuffOfType(BuffType))
        {
            S_BaseBuffInstance chilledBuff = BuffTarget.GetBuffOfType(BuffType);

            if (chilledBuff.CurrentStacks < _maxStacks)
            {
                // The old totals are taken off before the sum and put back after it, so the target
                // never keeps the pre-stack values as well.
                BuffTarget.Stats.RemoveStats(chilledBuff.AppliedStats);

                for (int i = 0; i < chilledBuff.AppliedStats.Length; i++)
                {
                    // Matches entries by index, so both arrays need the same stat order; for
                    // example, an existing amount of 10 plus a new 10 leaves 20 on the existing
                    // instance.
                    chilledBuff.AppliedStats[i].Amount += AppliedStats[i].Amount;
                }

                BuffTarget.Stats.AddStats(chilledBuff.AppliedStats);
                chilledBuff.RefreshTimeLeft();

                chilledBuff.CurrentStacks++;
                BuffTarget.UpdateStatusesVisualization();
            }
            else
            {
                chilledBuff.RemoveBuff();

                // At max stacks the chilled buff is removed, and a new Frozen instance from the
                // combat manager is applied with the same skill, caster and target.
                S_CombatManager.GetBuffOfType(BuffType.Frozen).GetBuffInstance(OwnerSkill, BuffCaster, BuffTarget).ApplyBuff();
            }
        }
        else
        {
            BuffTarget.AddBuff(this);
            BuffTarget.Stats.AddStats(AppliedStats);
        }
    }
}
