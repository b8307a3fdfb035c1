/*
 * Grants its owner a stacking bonus. Each non-periodic hit the owner takes adds a stack, and so
 * does each kill of an enemy flagged as contributing to darkness, up to the current level's
 * maximum. The built-up bonus lives in one stat array, which is added to the owner's stats while
 * the skill is subscribed. Each new stack takes that array off the owner, raises each stat by its
 * per-level increment and adds it back. The stack count is not stored on its own but read as the
 * floored amount of the first stat, and saving and loading go through the first and third amounts.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_HoldingGrudges : S_SkillInstance
    {
        private S_Stat[] _statsPerStack;

        private S_Stat[] _stats;

        private int _maxStacks;

        public S_Skill_HoldingGrudges(S_Character character, SO_SkillConfig_HoldingGrudges config, int desiredLevel) : base(character, config, desiredLevel)
        {
            // Stat types come from level 0, while AddStack pairs _stats[i] with _statsPerStack[i]
            // by index, so each level's BonusPerInstance must list the same types in the same
            // order.
            _stats = new S_Stat[config.Levels[0].BonusPerInstance.Length];
            for (int i = 0; i < _stats.Length; i++)
            {
                _stats[i] = new S_Stat(config.Levels[0].BonusPerInstance[i].Type);
            }

            // Until SetCurrentSkillLevel runs, _maxStacks is 0 and AddStack returns at its first
            // check.
            _statsPerStack = new S_Stat[0];
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnDamageReceived.AddListener(OnDamageReceived);
            OwnerCharacter.OnEnemyKilled.AddListener(OnEnemyKilled);

            OwnerCharacter.Stats.AddStats(_stats);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnDamageReceived.RemoveListener(OnDamageReceived);
            OwnerCharacter.OnEnemyKilled.RemoveListener(OnEnemyKilled);

            OwnerCharacter.Stats.RemoveStats(_stats);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            SO_SkillConfig_HoldingGrudges.HoldingGrudgesLevel holdingGrudgesLevel = _currentLevel as SO_SkillConfig_HoldingGrudges.HoldingGrudgesLevel;
            _statsPerStack = holdingGrudgesLevel.BonusPerInstance.CloneStats();
            _maxStacks = holdingGrudgesLevel.MaxStacks;
        }

        private void OnDamageReceived(S_Damage instance, float amount)
        {
            if (instance.Flags.HasFlag(DamageFlag.Dot))
            {
                return;
            }

            AddStack();
        }

        private void OnEnemyKilled(S_Character enemy)
        {
            if ((enemy as S_Character_EnemyBase).ContributesToDarkness)
            {
                AddStack();
            }
        }

        private void AddStack()
        {
            // Example: with a first-stat increment of 1 and MaxStacks 5, the fifth stack brings
            // the amount to 5 and every later call returns here; with an increment of 0.5 the
            // floored count reaches 5 only after ten stacks.
            if (Mathf.FloorToInt(_stats[0].Amount) >= _maxStacks)
            {
                return;
            }

            // The array leaves the owner's stats before its amounts change and goes back after, so
            // the change passes through the owner's add and remove path instead of altering
            // amounts already registered.
            OwnerCharacter.Stats.RemoveStats(_stats);

            for (int i = 0; i < _statsPerStack.Length; i++)
            {
                _stats[i].Amount += _statsPerStack[i].Amount;
            }

            OwnerCharacter.Stats.AddStats(_stats);
            SetInUse(true);

            SetTotalStacks(Mathf.FloorToInt(_stats[0].Amount));
        }

        public override float[] GetStoredData()
        {
            // Only two values are saved, and LoadStoredData writes the first into both _stats[0]
            // and _stats[1] and the second into _stats[2], so at least three stats are assumed.
            return new float[2] { _stats[0].Amount, _stats[2].Amount };
        }

        public override void LoadStoredData(float[] data)
        {
            _stats[0].Amount = data[0];
            _stats[1].Amount = data[0];
            _stats[2].Amount = data[1];

            SetTotalStacks(Mathf.FloorToInt(_stats[0].Amount));
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                return base.FormatCurrentLevelLocalization(includeBonuses);
            }

            string[] localization = base.FormatCurrentLevelLocalization(includeBonuses);

            // Keeps the first three base strings and puts the current accumulated first-stat
            // amount fourth.
            return new string[4]
            {
                localization[0],
                localization[1],
                localization[2],
                _stats[0].Amount.FormatDecimalValuePrecize().ColorToNewLevel()
            };
        }
    }
}
