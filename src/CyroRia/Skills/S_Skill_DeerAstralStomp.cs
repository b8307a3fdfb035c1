/*
 * An enemy's stomp skill driven by the owner's spell events. Cast start makes it unstunnable,
 * restarts the cooldown and fade timeline, and aims it at the player. Windup teleports it just
 * beyond the player onto the navmesh, facing back, enrages it and shows the impact radius. The
 * cast spawns landing effects and an area hit with stat-scaled damage. Tick counts up the cooldown
 * and plays the invisibility curve over the cast's duration.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.AI;

namespace CyroRia.Skills
{
	public class S_Skill_DeerAstralStomp : S_SkillInstance
	{
		S_DamageRange _stompDamage;
		VFXEffect _stompEffect;
		float _cooldown;
		float _cooldownTimer;
		float _area;
		AnimationCurve _invisibilityCurve;

		float _duration;
		float _timeSpent;

		Vector3 _desiredJumpDirection;

		SO_BaseBuff _enrageBuff;
		SO_BaseBuff _unstunnableBuff;

		public S_Skill_DeerAstralStomp(S_Character character, SO_SkillConfig_DeerAstralStomp config, int desiredLevel) : base(character, config, desiredLevel)
		{
			_stompDamage = config.Damage;
			_stompEffect = config.EffectOnLanding;
			_area = config.Area;
			_cooldown = config.Cooldown;
			_cooldownTimer = 0f;
			_invisibilityCurve = config.InvisibilityCurve;

			// _timeSpent starts equal to _duration so no fade runs until the first cast resets it.
			_timeSpent = _duration = config.Duration;

			_enrageBuff = config.EnrageBuff;
			_unstunnableBuff = config.UnstunnableBuff;

			// Not ready at spawn; it becomes ready once _cooldown seconds have passed in Tick.
			SetIsReady(false);
		}

		public override void Tick(float timeDelta)
		{
			base.Tick(timeDelta);

			_cooldownTimer += timeDelta;
			if (_cooldownTimer >= _cooldown)
			{
				SetIsReady(true);
			}

			if (_timeSpent < _duration)
			{
				// While frozen the fade timeline pauses, though the cooldown keeps counting.
				if (OwnerCharacter.IsFrozen)
				{
					return;
				}

				_timeSpent += timeDelta;
				// The curve is sampled by elapsed fraction, from 0 at cast start to 1 at
				// _duration.
				var fadeValue = _invisibilityCurve.Evaluate(_timeSpent / _duration);
				OwnerCharacter.CharacterVisuals.OverrideFadeValue(fadeValue);
			}
		}

		public override void SubscribeActions()
		{
			base.SubscribeActions();

			OwnerCharacter.OnSpellBeginCast.AddListener(OnSpellCastBegin);
			OwnerCharacter.OnSpellWindup.AddListener(Teleport);
			OwnerCharacter.OnSpellCast.AddListener(OnSpellCast);
		}

		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();

			OwnerCharacter.OnSpellBeginCast.RemoveListener(OnSpellCastBegin);
			OwnerCharacter.OnSpellWindup.RemoveListener(Teleport);
			OwnerCharacter.OnSpellCast.RemoveListener(OnSpellCast);
		}

		private void OnSpellCastBegin()
		{
			_unstunnableBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter).ApplyBuff();
			SetIsReady(false);
			_cooldownTimer = 0f;
			_timeSpent = 0f;
			// Horizontal unit direction from this character to the player, stored for the
			// teleport.
			_desiredJumpDirection = Vector3.ProjectOnPlane(S_Player_Character.instance.transform.position - OwnerCharacter.transform.position, Vector3.up).normalized;
		}

		Vector3 _targetPos;
		private void Teleport()
		{
			// Targets 4 units past the player on the far side, then snaps to the nearest navmesh
			// point within 10 units if one exists.
			_targetPos = S_Player_Character.instance.transform.position + _desiredJumpDirection * 4f;
			if (NavMesh.SamplePosition(_targetPos, out var hit, 10f, NavMesh.AllAreas))
			{
				_targetPos = hit.position;
			}

			OwnerCharacter.transform.position = _targetPos;
			// Faces back toward the player.
			OwnerCharacter.transform.forward = -_desiredJumpDirection;
			// Pushes the moved transform to physics right away so queries in the same frame see
			// the new position.
			Physics.SyncTransforms();

			if (!OwnerCharacter.HasBuffOfType(_enrageBuff.BuffType))
			{
				_enrageBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter).ApplyBuff();
			}

			// The unstunnable buff from cast start is removed on landing.
			OwnerCharacter.GetBuffOfType(_unstunnableBuff.BuffType).RemoveBuff();

			var effect = S_VFXManager.GetFirstAvailable(VFXEffect.RadiusIndicator) as S_VFX_AreaStrike;
			effect.transform.position = _targetPos;
			effect.Play(_area, 1f, OwnerCharacter.IsPlayer);
		}

		private void OnSpellCast()
		{
			OwnerCharacter.OnSpellCastAnimEnd.Invoke();

			var trans = OwnerCharacter.transform;
			var spawnPos = trans.position + Vector3.up * 0.2f;

			S_VFXManager.PlayEffect(_stompEffect, spawnPos, _area, OwnerCharacter.IsPlayer);

			var grow = S_CombatManager.GetAreaGrow();
			var flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
			var damageRange = _stompDamage;
			// Base damage is scaled by the owner's stats as skill area damage before the hit area
			// is set up.
			var damageRanges = OwnerCharacter.Stats.ScaleDamageWithStats(damageRange, false, flags);
			var damage = new S_Damage(OwnerCharacter, damageRanges, 0f, trans.position, false, flags, SkillType);
			grow.Init(trans.position, 0f, _area, 0.1f, OwnerCharacter, damage);
			OwnerCharacter.OnAreaHitSpawned.Invoke(grow);
		}
	}
}
