/*
 * Gives a chance to chill a target whenever the owner deals non-DoT damage to someone else, and
 * adds the current level's stats to the owner while the skill is subscribed. The stat array starts
 * empty, so subscribing before a level is set adds nothing.
 */
using UnityEngine;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using static Extensions;

namespace CyroRia.Skills
{
	public class S_Skill_Frostbite : S_SkillInstance
	{
		S_Stat[] _stats;
		float _procChance;


		public S_Skill_Frostbite(S_Character character, SO_SkillConfig_Frostbite config, int desiredLevel) : base(character, config, desiredLevel)
		{
			_stats = System.Array.Empty<S_Stat>();
		}


		/// <summary>
		/// Adds and removes whichever _stats array is current, so the same array must still be in
		/// place when UnsubscribeActions runs.
		/// </summary>
		public override void SubscribeActions()
		{
			base.SubscribeActions();
			OwnerCharacter.OnDamageDealt.AddListener(OnDamageDealt);
			OwnerCharacter.Stats.AddStats(_stats);
		}


		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();
			OwnerCharacter.OnDamageDealt.RemoveListener(OnDamageDealt);
			OwnerCharacter.Stats.RemoveStats(_stats);
		}


		public override void SetCurrentSkillLevel(int level)
		{
			base.SetCurrentSkillLevel(level);
			var skillLevel = _currentLevel as SO_SkillConfig_Frostbite.FrostbiteLevel;
			_stats = skillLevel.Stats.CloneStats();
			_procChance = skillLevel.ChanceToChill;
		}


		void OnDamageDealt(S_Damage damageInstance, S_Character target, float amount)
		{
			// Self-damage and damage-over-time ticks never roll the chill chance.
			if(target == OwnerCharacter) return;
			if(damageInstance.Flags.HasFlag(DamageFlag.Dot))
				return;

			if(OwnerCharacter.Stats.ShouldProc(_procChance))
			{
				S_CombatManager.GetBuffOfType(BuffType.Chilled).GetBuffInstance(SkillType, OwnerCharacter, target).ApplyBuff();
				SetInUse(true);
			}
		}
	}
}
