/*
 * Makes each area hit that the owner spawns heal every ally it touches, except the owner, by a
 * random amount within the configured range, and plays a heal effect attached to that ally's
 * chest.
 */
using UnityEngine;

using CyroRia.Characters;
using CyroRia.Combat;
using static CyroRia.VFX.S_VFXManager;

namespace CyroRia.Skills
{
	/// <summary>
	/// Heals allies caught in the owner's area hits
	/// </summary>
	public class S_Skill_HeraldStomp : S_SkillInstance
	{
		FloatRange _healAmountRange;


		public S_Skill_HeraldStomp(S_Character character, SO_SkillConfig_HeraldStomp config, int desiredLevel = 1) : base(character, config, desiredLevel)
		{
			SetIsReady(true);
			_healAmountRange = config.HealAmountRange;
		}


		public override void SubscribeActions()
		{
			base.SubscribeActions();
			OwnerCharacter.OnAreaHitSpawned.AddListener(InitAreaHit);
		}


		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();
			OwnerCharacter.OnAreaHitSpawned.RemoveListener(InitAreaHit);
		}


		void InitAreaHit(S_AreaGrow areaHit)
		{
			// A listener is added to each spawned area hit, and the heal amount is rolled
			// separately for every ally hit.
			areaHit.OnAllyHit.AddListener((ally) =>
			{
				if(ally == OwnerCharacter)
					return;

				float healAmount = _healAmountRange.ValueInRange;

				ally.Stats.Heal(healAmount);
				PlayEffect(VFXEffect.ClericHeal, ally.Chest.position).Transform.SetParent(ally.Chest);
			});
		}
	}
}
