/*
 * Grows chosen stats on the owner's item with each enemy death and zeroes them again when the
 * owner takes real damage. SubscribeActions wires the world enemy-death event and the owner's
 * damage event, but only for the trigger and reset conditions the config selects;
 * UnsubscribeActions removes exactly those. AddStack and Reset both walk the item's enchanted
 * stats and touch only those whose type has a per-stack entry.
 */
using System.Linq;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_StackOnDeath : S_SkillInstance
    {
        /// <summary>
        /// One entry per stat type to grow; a matching enchanted stat gains this entry's Amount for
        /// each stack.
        /// </summary>
        private S_Stat[] _statsToAddPerStack;

        public S_Skill_StackOnDeath(Characters.S_Character character, SO_SkillConfig_StackOnDeath config,
            int desiredLevel = 1) : base(character, config, desiredLevel)
        {
            _statsToAddPerStack = config.StatsToAddPerStack;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            if (OwnerCharacter != null)
            {
                var config = _config as SO_SkillConfig_StackOnDeath;
                if (config.StackTrigger == SO_SkillConfig_StackOnDeath.TriggerCondition.OnEnemySlain)
                {
                    World.S_WorldManager.OnEnemyDeath.AddListener(OnEnemyDied);
                }
                if (config.ResetTrigger == SO_SkillConfig_StackOnDeath.ResetCondition.OnDamageTaken)
                {
                    OwnerCharacter.OnDamageReceived.AddListener(OnDamageTaken);
                }
            }
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            if (OwnerCharacter != null)
            {
                // Same checks as in SubscribeActions, so each listener added there is removed
                // here.
                var config = _config as SO_SkillConfig_StackOnDeath;
                if (config.StackTrigger == SO_SkillConfig_StackOnDeath.TriggerCondition.OnEnemySlain)
                {
                    World.S_WorldManager.OnEnemyDeath.RemoveListener(OnEnemyDied);
                }
                if (config.ResetTrigger == SO_SkillConfig_StackOnDeath.ResetCondition.OnDamageTaken)
                {
                    OwnerCharacter.OnDamageReceived.RemoveListener(OnDamageTaken);
                }
            }
        }

        private void OnDamageTaken(Combat.S_Damage damage, float amount)
        {
            // Hits under 1 point and trap or environmental damage keep the stacks; any other hit
            // wipes them.
            if(amount < 1f || damage.Flags.HasFlag(DamageFlag.TrapDamage) || damage.Flags.HasFlag(DamageFlag.EnvironmentalDamage))
            {
                return;
            }
            Reset();
        }

        private void OnEnemyDied(Combat.EnemyDeathData deathData)
        {
            // deathData is not read, so each raise of the world enemy-death event adds one stack.
            AddStack();   
        }

        private void Reset()
        {
            if (OwnerCharacter != null)
            {
                foreach (S_Stat stat in _ownerItem.EnchantedStats)
                {
                    if (_statsToAddPerStack.FirstOrDefault(x => x.Type == stat.Type) != null)
                    {
                        // The stat is taken out of the character's stats before its amount changes
                        // and put back after, so the change goes through RemoveStat and AddStat.
                        OwnerCharacter.Stats.RemoveStat(stat);
                        stat.Amount = 0;
                        OwnerCharacter.Stats.AddStat(stat);
                    }
                }
            }
        }

        private void AddStack()
        {
            if (OwnerCharacter != null)
            {
                foreach (S_Stat stat in _ownerItem.EnchantedStats)
                {
                    var stackBonus = _statsToAddPerStack.FirstOrDefault(x => x.Type == stat.Type);
                    if (stackBonus != null)
                    {
                        OwnerCharacter.Stats.RemoveStat(stat);
                        // Stacks add up linearly: with a per-stack Amount of 5 and a start of 0,
                        // three deaths give 5, 10 and then 15.
                        stat.Amount += stackBonus.Amount;
                        OwnerCharacter.Stats.AddStat(stat);
                    }
                }
            }
        }

        /// <summary>
        /// Empty override: setting a level runs none of the base logic and leaves the per-stack
        /// values as read in the constructor.
        /// </summary>
        public override void SetCurrentSkillLevel(int level)
        {

        }
    }
}
