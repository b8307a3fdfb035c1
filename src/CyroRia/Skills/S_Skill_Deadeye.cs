/*
 * A passive that adds bonus stats while subscribed and may slow targets on direct damage. On a
 * cooldown, it also fires extra ranged shots when the owner attacks. The cooldown fills with time
 * and also by one second per attack made while not ready. Once full, the next attack with a ranged
 * weapon shoots every other enemy in attack range that is within 70 degrees and in line of sight.
 */
using I2.Loc;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
	public class S_Skill_Deadeye : S_SkillInstance
	{
		SO_BaseBuff _slowBuff;
		float _chanceToSlow;
		S_Stat[] _bonusStats;
		float _cooldown;
		float _cooldownTimer;

		S_PerceptionController _perception;

		/// <summary>
		/// True while the extra shots are fired, so any OnAttack raised during them returns at
		/// once.
		/// </summary>
		bool _firing = false;

		public S_Skill_Deadeye(S_Character character, SO_SkillConfig_Deadeye config, int desiredLevel = 1) : base(character, config, desiredLevel)
		{
			_slowBuff = config.SlowDebuff;
			_chanceToSlow = config.ChanceToSlow;
			_bonusStats = config.Stats.CloneStats();
			_cooldown = config.Cooldown;
			_cooldownTimer = _cooldown;
		}

		public override void SubscribeActions()
		{
			base.SubscribeActions();

			OwnerCharacter.Stats.AddStats(_bonusStats);
			OwnerCharacter.OnAttack.AddListener(OnAttack);
			OwnerCharacter.OnDamageDealt.AddListener(OnDamageDealt);
		}

		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();

			OwnerCharacter.Stats.RemoveStats(_bonusStats);
			OwnerCharacter.OnAttack.RemoveListener(OnAttack);
			OwnerCharacter.OnDamageDealt.RemoveListener(OnDamageDealt);
		}

		private void OnDamageDealt(S_Damage damageInstance, S_Character target, float amount)
		{
			if (target == OwnerCharacter)
			{
				return;
			}

			// Damage over time, reflected and on-hit damage never roll the slow chance.
			if ((damageInstance.Flags & (DamageFlag.Dot | DamageFlag.Reflected | DamageFlag.OnHit)) != 0)
			{
				return;
			}

			if (OwnerCharacter.Stats.ShouldProc(_chanceToSlow))
			{
				_slowBuff.GetBuffInstance(SkillType, OwnerCharacter, target).ApplyBuff();
			}
		}

		public override void Tick(float timeDelta)
		{
			base.Tick(timeDelta);

			_cooldownTimer += CalculateTimeDelta(timeDelta);
			SetFillAmount(_cooldownTimer / _cooldown);
			SetIsReady(_cooldownTimer >= _cooldown);
		}

		private void OnAttack()
		{
			if (_firing)
			{
				return;
			}

			if (_cooldownTimer < _cooldown)
			{
				// Each attack while cooling down counts as one second. Example: cooldown 5 and
				// timer 4.5 give 5.5, clamped to 5.
				_cooldownTimer++;
				if (_cooldownTimer > _cooldown)
				{
					_cooldownTimer = _cooldown;
				}
				return;
			}

			if (_perception == null && OwnerCharacter != null)
			{
				// Looked up once on first use and cached.
				_perception = OwnerCharacter.GetComponent<S_PerceptionController>();
			}

			if ((OwnerCharacter as S_Player_Character).Inventory.IsUsingRangedWeapon)
			{
				var type = (OwnerCharacter as S_Player_Character).Inventory.MissileType;

				var origin = OwnerCharacter.transform.position + Vector3.up;
				var visuals = OwnerCharacter.CharacterVisuals;
				switch (type)
				{
					case MissileType.Arrow:
					case MissileType.BrutalArrow:
					case MissileType.FireArrow:
						// Arrow types measure range from the left hand, other missiles from the
						// right; the shots themselves always leave from the right hand.
						origin = visuals.LeftHand.position;
						break;
					default:
						origin = visuals.RightHand.position;
						break;
				}

				var enemies = S_CombatManager.GetEnemiesOfCharacterInRange(OwnerCharacter, origin, OwnerCharacter.Stats.CurrentAttackRange);

				if (enemies != null && enemies.Length > 0)
				{
					var currentTarget = OwnerCharacter.FacingCharacter;
					for (int i = 0; i < enemies.Length; ++i)
					{
						var enemy = enemies[i];
						// The enemy already faced is skipped, since the normal attack handles it.
						if (enemy == currentTarget)
						{
							continue;
						}
						if (_perception.AngleToTarget(enemy.transform) < 70 && _perception.CharacterInLineOfSight(enemy))
						{
							// The cooldown restarts only when at least one extra shot fires;
							// otherwise it stays full for the next attack.
							_cooldownTimer = 0f;
							_firing = true;
							var attack = OwnerCharacter.Stats.CurrentAttack;
							// The target override is cleared after each shot so later normal
							// attacks aim as usual.
							attack.OverrideTarget(enemy);
							attack.OnAttackShoot(OwnerCharacter.CharacterVisuals.RightHand.position, type);
							attack.OverrideTarget(null);
						}
					}
				}

				_firing = false;
			}
		}

		protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
		{
			string[] result =
			[
				.. base.FormatCurrentLevelLocalization(includeBonuses),
				"+" + _bonusStats[0].GetNumericalDisplay(),
				!includeBonuses || !OwnerCharacter ? _chanceToSlow.FormatStringPercentage() : OwnerCharacter.Stats.CalculateProcChance(_chanceToSlow).FormatStringPercentage(),
				string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), (!includeBonuses || !OwnerCharacter ? _cooldown : CalculateCooldown(_cooldown)).FormatDecimalValue())
			];

			return result;
		}
	}
}
