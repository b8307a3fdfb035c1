/*
 * Rewards kills made by the Execute skill by growing two enchanted stats on the owning item. It
 * listens to the global enemy-death event and ignores deaths that don't count toward the kill
 * limit or weren't caused by Execute. It also exposes the stats that S_Skill_Execute adds to the
 * owner during its empowered attack.
 */
using System.Linq;
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.World;

namespace CyroRia.Skills
{
	public class S_Skill_Executioner : S_SkillInstance
	{
		S_Stat[] _bonusStatsOnExecuteHit;
		/// <summary>
		/// Read by S_Skill_Execute, which adds and removes these stats together with its own bonus.
		/// </summary>
		public S_Stat[] BonusStatsOnExecuteHit => _bonusStatsOnExecuteHit;
		S_Stat[] _bonusStatsPerExecution;


		public S_Skill_Executioner(S_Character character, SO_SkillConfig_Executioner config, int desiredLevel = 1) : base(character, config, desiredLevel)
		{
			_bonusStatsOnExecuteHit = config.ExecuteHitStats;
			_bonusStatsPerExecution = config.StatsToAddPerExecution;
		}


		public override void SubscribeActions()
		{
			base.SubscribeActions();

			if(OwnerCharacter != null)
				S_WorldManager.OnEnemyDeath.AddListener(EnemyDied);
		}


		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();

			if(OwnerCharacter != null)
				S_WorldManager.OnEnemyDeath.RemoveListener(EnemyDied);
		}


		private void EnemyDied(EnemyDeathData deathData)
		{
			if(OwnerCharacter != null)
			{
				//avoid double executes from Mary's teamwork
				if(!deathData.AffectsKillLimit)
					return;

				if(deathData.KilledBySkill != SkillType.Execute)
					return;

				// First throws if the item has no HitPoints or BonusPhysicalDamage stat, so the
				// item is expected to carry both.
				S_Stat[] headGearStat = _ownerItem.EnchantedStats;
				S_Stat hp = headGearStat.First(x => x.Type == StatType.HitPoints);
				S_Stat damage = headGearStat.First(x => x.Type == StatType.BonusPhysicalDamage);

				// Each stat is removed before its Amount changes and re-added afterwards, so the
				// owner's totals pick up the new value. Element 0 of the per-execution array feeds
				// hit points and element 1 feeds damage.
				OwnerCharacter.Stats.RemoveStat(hp);
				OwnerCharacter.Stats.RemoveStat(damage);

				hp.Amount += _bonusStatsPerExecution[0].Amount;
				damage.Amount += _bonusStatsPerExecution[1].Amount;

				OwnerCharacter.Stats.AddStat(hp);
				OwnerCharacter.Stats.AddStat(damage);
			}
		}


		/// <summary>
		/// Overridden without calling the base, so no per-level data is read.
		/// </summary>
		public override void SetCurrentSkillLevel(int level)
		{
		}
	}
}
