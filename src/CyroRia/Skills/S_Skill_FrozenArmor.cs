/*
 * Reflects the current level's damage back at any other character that damages the owner and
 * chills that attacker. It also adds the level's stats to the owner while the skill is subscribed.
 * Subscribing before a level is set adds an empty stat array.
 */
using UnityEngine;
using CyroRia.Combat;
using CyroRia.Stats;
using static Extensions;

namespace CyroRia.Skills
{
	public class S_Skill_FrozenArmor : S_SkillInstance
	{
		S_DamageRange _reflectedDamage;
		S_Stat[] _stats;


		public S_Skill_FrozenArmor(CyroRia.Characters.S_Character character, SO_SkillConfig_FrozenArmor config, int desiredLevel) : base(character, config, desiredLevel)
		{
			_stats = System.Array.Empty<S_Stat>();
		}


		public override void SubscribeActions()
		{
			base.SubscribeActions();
			OwnerCharacter.OnDamageReceived.AddListener(OnDamageReceived);
			OwnerCharacter.Stats.AddStats(_stats);
		}


		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();
			OwnerCharacter.OnDamageReceived.RemoveListener(OnDamageReceived);
			OwnerCharacter.Stats.RemoveStats(_stats);
		}


		public override void SetCurrentSkillLevel(int level)
		{
			base.SetCurrentSkillLevel(level);

			var skillLevel = _currentLevel as SO_SkillConfig_FrozenArmor.FrozenArmorLevel;
			_stats = skillLevel.Stats.CloneStats();
			_reflectedDamage = skillLevel.ReflectedDamage.Clone();
		}


		void OnDamageReceived(S_Damage damageInstance, float amount)
		{
			// Damage with no source, or from the owner, has nobody to reflect to, and damage
			// carrying any flag bit in the mask 76 is also skipped.
			if(damageInstance.Source == null || damageInstance.Source == OwnerCharacter)
				return;
			if(((int)damageInstance.Flags & 76) > 0)
				return;

			// The reflected hit carries the Reflected flag together with Skill and is scaled by
			// the owner's stats before being sent to the attacker.
			var damageFlags = DamageFlag.Skill | DamageFlag.Reflected;
			var skillDamageArray = OwnerCharacter.Stats.ScaleDamageWithStats(_reflectedDamage, false, damageFlags);
			var skillDamage = new S_Damage(OwnerCharacter, skillDamageArray, 0f, Vector3.zero, false, damageFlags, SkillType);

			damageInstance.Source.TakeDamage(skillDamage);

			S_CombatManager.GetBuffOfType(BuffType.Chilled).GetBuffInstance(SkillType.None, OwnerCharacter, damageInstance.Source).ApplyBuff();
			SetInUse(true);
		}


		/// <summary>
		/// With bonuses shown, the first localized value becomes the reflected damage times the
		/// owner's damage multiplier for its type.
		/// </summary>
		protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
		{
			if(!includeBonuses || OwnerCharacter == null)
				return base.FormatCurrentLevelLocalization(includeBonuses);

			string[] localizations = base.FormatCurrentLevelLocalization(includeBonuses);
			S_DamageRange reflectedDamage = _reflectedDamage * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_reflectedDamage.Type);

			localizations[0] = reflectedDamage.ToStringWithDamageType().ColorToNewLevel();

			return localizations;
		}
	}
}
