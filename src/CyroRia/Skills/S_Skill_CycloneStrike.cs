/*
 * Builds attack-speed stacks from the owner's non-attack damage to others. Each qualifying hit
 * adds a stack and restarts a duration timer. Below the cap, it rewrites a single attack-speed
 * stat to the per-stack amount times the stacks. When the timer runs out, stacks reset to zero and
 * the stat is removed. The same S_Stat object is added to the owner's stats on subscribe, and
 * every change is made by removing it, editing the amount and adding it again.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;
using static Extensions;

namespace CyroRia.Skills
{
    public class S_Skill_CycloneStrike : S_SkillInstance, IDurable
    {
        /// <summary>
        /// Effective duration after the skill-duration multiplier, refreshed by
        /// CalculateDurability.
        /// </summary>
        private float _duration;
        private float _baseDuration;

        private int _maxStacks;

        private S_Stat _stat;
        private float _attackSpeedPerStack;

        /// <summary>
        /// Seconds left before stacks expire; zero means no active stacks.
        /// </summary>
        private float _durationRemaining;

        public S_Skill_CycloneStrike(S_Character character, SO_SkillConfig_CycloneStrike config, int desiredLevel) : base(character, config, desiredLevel)
        {
            // One stat object is reused for the life of the skill.
            _stat = new S_Stat(StatType.AttackSpeed);
            _baseDuration = config.Duration;
            // Computes the duration at construction; each hit recomputes it to pick up stat
            // changes.
            CalculateDurability();
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            _attackSpeedPerStack = ((SO_SkillConfig_CycloneStrike.CycloneStrikeLevel)_currentLevel).AttackSpeedPerStack;
            _maxStacks = ((SO_SkillConfig_CycloneStrike.CycloneStrikeLevel)_currentLevel).MaxStacks;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnDamageDealt.AddListener(OnDamage);
            OwnerCharacter.Stats.AddStat(_stat);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnDamageDealt.RemoveListener(OnDamage);
            OwnerCharacter.Stats.RemoveStat(_stat);
        }

        private void OnDamage(S_Damage damage, S_Character target, float amount)
        {
            // Check that we do not target ourselves
            if (target == OwnerCharacter)
            {
                return;
            }

            // Exclude autoattack
            if ((damage.Flags & DamageFlag.Attack) > 0)
            {
                return;
            }

            AddStack();

            CalculateDurability();

            // Every qualifying hit restarts the full duration.
            _durationRemaining = _duration;

            if (TotalStacks > _maxStacks)
            {
                // Past the cap, stacks are set back to the maximum and the stat keeps the value
                // from the last hit under the cap.
                SetTotalStacks(_maxStacks);
            }
            else
            {
                OwnerCharacter.Stats.RemoveStat(_stat);
                // For example, 0.05 per stack at 3 stacks gives 0.15 attack speed.
                _stat.Amount = _attackSpeedPerStack * TotalStacks;
                OwnerCharacter.Stats.AddStat(_stat);
                SetInUse(true);
            }
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            if (_durationRemaining > 0f)
            {
                // Decrements by Unity's Time.deltaTime rather than the timeDelta argument.
                _durationRemaining -= Time.deltaTime;

                if (_durationRemaining <= 0f)
                {
                    _durationRemaining = 0f;
                    // On expiry the stat leaves the owner's stats, and its amount is recomputed
                    // from the reset stack count; it returns only on the next qualifying hit.
                    OwnerCharacter.Stats.RemoveStat(_stat);
                    SetTotalStacks(0);
                    _stat.Amount = _attackSpeedPerStack * TotalStacks;
                }

                // The fill shows the fraction of duration left, and the skill reports ready only
                // while stacks are active.
                SetFillAmount(_durationRemaining / _duration);
                SetIsReady(_durationRemaining > 0f);
            }
        }

        public void CalculateDurability()
        {
            if (OwnerCharacter == null)
            {
                _duration = _baseDuration;
                return;
            }

            _duration = _baseDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            var toReturn = new System.Collections.Generic.List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
            // Shows whatever duration the last CalculateDurability produced, inserted before the
            // base lines.
            toReturn.Insert(0, (string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _duration.FormatDecimalValue()).ColorToNewLevel()));
            return toReturn.ToArray();
        }

        protected override string[] FormatPreviousLevelLocalization()
        {
            var toReturn = new System.Collections.Generic.List<string>(base.FormatPreviousLevelLocalization());
            toReturn.Insert(0, (string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _duration.FormatDecimalValue()).ColorToNewLevel()));
            return toReturn.ToArray();
        }
    }
}
