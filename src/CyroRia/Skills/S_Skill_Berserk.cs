/*
 * Converts the owner's missing health into stacks, with one stack per whole percent of missing HP,
 * and scales two stats by that stack count. The same _stats array is added to the owner's stats on
 * subscribe and removed on unsubscribe. Tick swaps it out and back in whenever the stack count
 * changes. SetCurrentSkillLevel supplies the per-stack amounts.
 */
using CyroRia.Characters;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_Berserk : S_SkillInstance
    {
        private S_Stat[] _statsPerStack;
        private S_Stat[] _stats;
            
        public S_Skill_Berserk(S_Character character, SO_SkillConfig_Berserk config, int desiredLevel) 
            : base(character, config, desiredLevel)
        {
            // Only the stat types come from the first two entries of ScalingPastMaxLevel. The
            // amounts stay at their defaults until Tick first sees a change in stacks.
            _stats = new S_Stat[] { new S_Stat(config.ScalingPastMaxLevel.BonusPerMissingHP[0].Type), new S_Stat(config.ScalingPastMaxLevel.BonusPerMissingHP[1].Type) };
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            _statsPerStack = (_currentLevel as SO_SkillConfig_Berserk.BerserkLevel).BonusPerMissingHP.CloneStats();
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.Stats.AddStats(_stats);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.Stats.RemoveStats(_stats);
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            // Example: an HPRatio of 0.634 gives (1 − 0.634) × 100 = 36.6, which rounds to 37
            // stacks. A per-stack bonus of 0.5 then yields 18.5.
            var newAmount = Mathf.RoundToInt((1.0f - OwnerCharacter.Stats.HPRatio) * 100.0f);
            if (newAmount != TotalStacks)
            {
                // The stats are removed before their amounts change and re-added afterwards, so
                // the owner's totals are rebuilt from the new values rather than from the old
                // ones.
                OwnerCharacter.Stats.RemoveStats(_stats);
                SetTotalStacks(newAmount);
                for (int i = 0; i < _stats.Length; i++)
                {
                    _stats[i].Amount = _statsPerStack[i].Amount * TotalStacks;
                }
                OwnerCharacter.Stats.AddStats(_stats);
            }
        }
    }
}
