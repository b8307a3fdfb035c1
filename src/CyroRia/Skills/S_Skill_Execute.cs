/*
 * Turns every Nth windup of the owner into an empowered attack. Each OnWindup adds a stack, and
 * when the count reaches AttacksToTrigger the skill adds the level's stats and a visual buff. The
 * next OnAttack removes them and resets the stacks. If the owner also has an active Executioner
 * skill, that skill's BonusStatsOnExecuteHit is added and removed alongside, so both skills depend
 * on the same buff state.
 */
using UnityEngine;
using UnityEngine.Events;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Stats;

namespace CyroRia.Skills
{
	public class S_Skill_Execute : S_SkillInstance
	{
		int _attacksThreshold;
		/// <summary>
		/// Visual buff whose presence on the owner marks the empowered state; it is only created
		/// when the skill has an owner.
		/// </summary>
		S_BaseBuffInstance _executeInstance;

		private S_Stat[] _statsOnAttack;

		public S_Skill_Execute(S_Character character, SO_SkillConfig_Execute config, int desiredLevel) : base(character, config, desiredLevel)
		{
			_attacksThreshold = config.AttacksToTrigger;

			if(OwnerCharacter != null)
				_executeInstance = config.VisualBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
		}


		public override void SubscribeActions()
		{
			base.SubscribeActions();
			OwnerCharacter.OnWindup.AddListener(OnWindup);
			OwnerCharacter.OnAttack.AddListener(OnAttack);
		}


		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();
			OwnerCharacter.OnWindup.RemoveListener(OnWindup);
			OwnerCharacter.OnAttack.RemoveListener(OnAttack);
		}


		public override void SetCurrentSkillLevel(int level)
		{
			base.SetCurrentSkillLevel(level);

			var skillLevel = (SO_SkillConfig_Execute.ExecuteLevel) _currentLevel;
			_statsOnAttack = skillLevel.AdditionalStats;
		}


		/// <summary>
		/// Fill is stacks divided by the threshold and clamped to 0–1, so 2 of 4 stacks shows a
		/// half-filled icon.
		/// </summary>
		private void UpdateIconVisuals()
		{
			SetIsReady(TotalStacks >= _attacksThreshold);
			SetFillAmount(Mathf.Clamp01((float) TotalStacks / _attacksThreshold));
		}


		/// <summary>
		/// With a threshold of 4, windups 1–3 leave the bonus off, and the 4th windup makes
		/// TotalStacks equal 4 and adds it. Any windup with a different count strips a bonus that
		/// is still active.
		/// </summary>
		private void OnWindup()
		{
			AddStack(0);

			if(TotalStacks != _attacksThreshold)
			{
				//reset attack speed and damage
				if(OwnerCharacter.HasBuff(_executeInstance))
				{
					RemoveBonus();
				}
			}
			else
			{
				//increase attack speed and damage
				AddBonus();
			}

			UpdateIconVisuals();
		}


		/// <summary>
		/// The empowered attack consumes the bonus, and RemoveBonus also resets the stacks so
		/// counting starts again.
		/// </summary>
		private void OnAttack()
		{
			//reset attack speed and damage
			if(OwnerCharacter.HasBuff(_executeInstance))
			{
				RemoveBonus();
			}

			UpdateIconVisuals();
		}


		/// <summary>
		/// The HasBuff guard keeps stats from being removed twice when both OnWindup and OnAttack
		/// try to clear the bonus.
		/// </summary>
		void RemoveBonus()
		{
			if(OwnerCharacter.HasBuff(_executeInstance))
			{
				ResetStacks();
				_executeInstance.RemoveBuff();
				OwnerCharacter.Stats.RemoveStats(_statsOnAttack);

				if(OwnerCharacter.Skills.HasSkillOfType(SkillType.Executioner, true))
				{
					var skill = OwnerCharacter.Skills.GetSkillOfType(SkillType.Executioner, true) as S_Skill_Executioner;
					OwnerCharacter.Stats.RemoveStats(skill.BonusStatsOnExecuteHit);
				}
			}
		}


		/// <summary>
		/// The guard stops the stats from stacking if AddBonus is reached again while the buff is
		/// already active.
		/// </summary>
		void AddBonus()
		{
			if(!OwnerCharacter.HasBuff(_executeInstance))
			{
				OwnerCharacter.Stats.AddStats(_statsOnAttack);
				OwnerCharacter.AddBuff(_executeInstance);
				SetInUse(true);
				
				if(OwnerCharacter.Skills.HasSkillOfType(SkillType.Executioner, true))
				{
					var skill = OwnerCharacter.Skills.GetSkillOfType(SkillType.Executioner, true) as S_Skill_Executioner;
					OwnerCharacter.Stats.AddStats(skill.BonusStatsOnExecuteHit);
				}
			}
		}
	}
}
