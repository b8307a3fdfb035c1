/*
 * Runs an on-demand heal with a cooldown. DemandExecution spends readiness and heals whichever
 * candidate has the lowest HP ratio, and Tick counts the cooldown back up.
 */
using System.Collections.Generic;
using UnityEngine;

using CyroRia.Characters;
using static CyroRia.VFX.S_VFXManager;

namespace CyroRia.Skills
{
	/// <summary>
	/// Heals the most wounded living ally on demand
	/// </summary>
	public class S_Skill_HealOnDemand : S_SkillInstance
	{
		float _cooldown;
		FloatRange _healAmountRange;
		VFXEffect _effect;
		float _cooldownTimer;


		public S_Skill_HealOnDemand(S_Character character, SO_SkillConfig_HealOnDemand config, int desiredLevel = 1) : base(character, config, desiredLevel)
		{
			_cooldown = config.Cooldown;
			_healAmountRange = config.HealAmountRange;
			_effect = config.VFXEffect;
			// The timer starts full, so the first Tick after the skill becomes unready makes it
			// ready again at once.
			_cooldownTimer = _cooldown;
		}


		public override void Tick(float timeDelta)
		{
			base.Tick(timeDelta);

			if(!IsReady)
			{
				_cooldownTimer += timeDelta;

				if(_cooldownTimer >= _cooldown)
				{
					SetIsReady(true);
				}
			}
		}


		public override void DemandExecution()
		{
			SetIsReady(false);
			List<S_Character> targets = OwnerCharacter.Allies;

			// Dead entries are removed from the list that Allies returns, stepping the index back
			// after each removal so no element is skipped.
			for(int i = 0; i < targets.Count; i++)
			{
				if(!targets[i].Alive)
				{
					targets.RemoveAt(i);
					i--;
				}
			}

			//try targetting enemies if no ally targets
			if(targets.Count == 0 && OwnerCharacter != null && OwnerCharacter.FacingCharacter != null && OwnerCharacter.FacingCharacter.RegisteredEnemies != null)
			{
				targets = OwnerCharacter.FacingCharacter.RegisteredEnemies;
			}

			// When there is no target, the timer is not reset, so a timer still at or above the
			// cooldown restores readiness on the next Tick.
			if(targets.Count == 0)
				return;

			// Sorting ascending by HP ratio puts the most wounded candidate first.
			targets.Sort((x, y) =>
			{
				return x.Stats.HPRatio.CompareTo(y.Stats.HPRatio);
			});

			S_Character target = targets[0];
			float healAmount = _healAmountRange.ValueInRange;

			target.Stats.Heal(healAmount);
			PlayEffect(_effect, target.Chest.position).Transform.SetParent(target.Chest);

			_cooldownTimer = 0;
		}
	}
}
