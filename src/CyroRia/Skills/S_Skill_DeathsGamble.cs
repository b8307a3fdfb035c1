/*
 * A passive that grows critical chance and critical damage with each direct hit until a critical
 * strike lands. On that strike, the bonus resets to zero and a buff is applied. The two stats are
 * added to the owner while subscribed. Whenever their amounts change, they are removed and
 * re-added so the owner's totals pick up the new values.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
	public class S_Skill_DeathsGamble : S_SkillInstance, IDurable
	{
		float _critChancePerStack;
		float _critDamagePerStack;

		SO_BaseBuff _buffToApply;
		float _buffStatsAmount;

		float _baseBuffDuration;
		float _buffDuration;

		S_Stat[] _stats;

		public S_Skill_DeathsGamble(S_Character character, SO_SkillConfig_DeathsGamble config, int desiredLevel) : base(character, config, desiredLevel)
		{
			_buffToApply = config.BuffToApply;
			// The buff's base duration is scaled later by CalculateDurability for display.
			_baseBuffDuration = _buffToApply.Duration;

			// make stats
			_stats = new S_Stat[]
			{
				new S_Stat(StatType.CriticalStrikeChance),
				new S_Stat(StatType.CriticalStrikeDamage),
			};
		}

		public override void SubscribeActions()
		{
			base.SubscribeActions();

			OwnerCharacter.OnDamageDealt.AddListener(OnDamage);
			OwnerCharacter.OnCritScored.AddListener(OnCrit);
			OwnerCharacter.OnCritScored.AddListener(AddBuffOnCrit);
			OwnerCharacter.Stats.AddStats(_stats);
		}

		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();

			OwnerCharacter.OnDamageDealt.RemoveListener(OnDamage);
			OwnerCharacter.OnCritScored.RemoveListener(OnCrit);
			OwnerCharacter.OnCritScored.RemoveListener(AddBuffOnCrit);
			OwnerCharacter.Stats.RemoveStats(_stats);
		}

		public override void SetCurrentSkillLevel(int level)
		{
			base.SetCurrentSkillLevel(level);

			// Per-stack values come from the level data, so they follow level changes.
			var specificSkillLevel = _currentLevel as SO_SkillConfig_DeathsGamble.DeathsGambleLevel;

			_critChancePerStack = specificSkillLevel.CritChancePerStack;
			_critDamagePerStack = specificSkillLevel.CritDamagePerStack;
			_buffStatsAmount = specificSkillLevel.BuffStatsAmount;
		}

		private void OnDamage(S_Damage instance, S_Character target, float amount)
		{
			// Damage over time and reflected damage do not build stacks.
			if ((instance.Flags & (DamageFlag.Dot | DamageFlag.Reflected)) > 0)
			{
				return;
			}

			AddStack(0);

			OwnerCharacter.Stats.RemoveStats(_stats);

			// Example: at 2% per stack, three qualifying hits give +6% crit chance.
			_stats[0].Amount += _critChancePerStack;
			_stats[1].Amount += _critDamagePerStack;

			OwnerCharacter.Stats.AddStats(_stats);
		}

		private void OnCrit()
		{
			ResetStacks();

			OwnerCharacter.Stats.RemoveStats(_stats);

			_stats[0].Amount = 0f;
			_stats[1].Amount = 0f;

			OwnerCharacter.Stats.AddStats(_stats);

			SetInUse(true);
		}

		private void AddBuffOnCrit()
		{
			var buffInstance = _buffToApply.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
			// Every stat on a cloned copy of the buff's stats is set to the level's
			// BuffStatsAmount before applying.
			var stats = buffInstance.AppliedStats.CloneStats();
			for (int i = 0; i < stats.Length; ++i)
			{
				stats[i].Amount = _buffStatsAmount;
			}
			buffInstance.OverrideStats(stats);
			buffInstance.ApplyBuff();
		}

		protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
		{
			if (!includeBonuses || !OwnerCharacter)
			{
				return base.FormatCurrentLevelLocalization(includeBonuses);
			}

			var result = base.FormatCurrentLevelLocalization(includeBonuses);

			CalculateDurability();
			// Entry 3 of the base text is replaced with the buff duration scaled by
			// IncreasedSkillDuration.
			result[3] = string.Format(Extensions.GetTranslation("UI/SkillDurationDisplay"), _buffDuration.FormatDecimalValue()).ColorToNewLevel();

			return result;
		}

		public void CalculateDurability()
		{
			if (!OwnerCharacter)
			{
				_buffDuration = _baseBuffDuration;
				return;
			}
			_buffDuration = _baseBuffDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
		}
	}
}
