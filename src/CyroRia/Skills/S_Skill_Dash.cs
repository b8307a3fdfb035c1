/*
 * A stack-based dash. Charges start full, recharge one cooldown at a time while below the stack
 * cap, and the cooldown runs slower or faster out of combat. Pressing the Dash input while
 * grounded spends a charge, applies a damage-absorption buff and sets a fixed-duration dash. The
 * dash can also be handed to a registered override instead. FixedTick then pushes the character
 * along the stored velocity each physics step, bending it up or down along steep surfaces hit
 * ahead. When the time runs out it ends the dash, drops horizontal velocity and removes the buff.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace CyroRia.Skills
{
	public class S_Skill_Dash : S_SkillInstance
	{
		float _range;
		int _maxStacks;
		float _cooldown;
		float _duration;

		/// <summary>
		/// Time left until the next charge is restored; it is counted down only while charges are
		/// below _maxStacks.
		/// </summary>
		float remainingCooldown;
		/// <summary>
		/// Holds the full dash velocity (unit direction times speed), not a unit vector.
		/// </summary>
		Vector3 _desiredDashDirection;
		float _durationRemaining = 0f;

		S_DamageAbsorptionBuffInstance _buffInstance;

		/// <summary>
		/// Checked in registration order on each dash; the first one whose OnDash returns true
		/// replaces the normal dash.
		/// </summary>
		List<IDashOverride> _dashOverrides;

		public int MaxStacks => _maxStacks;

		public S_Skill_Dash(S_Character character, SO_SkillConfig_Dash config, int desiredLevel) : base(character, config, desiredLevel)
		{
			_range = config.Range + character.Stats.GetStatAmount(StatType.DashRange);
			// DashCount is rounded and floored at zero, so a stat of 2.6 gives 3 charges and a
			// negative one gives 0.
			_maxStacks = Mathf.Max(0, Mathf.RoundToInt(character.Stats.GetStatAmount(StatType.DashCount)));
			_cooldown = config.Cooldown + character.Stats.GetStatAmount(StatType.DashCooldown);
			_duration = config.DashDuration;
			remainingCooldown = _cooldown;

			character.Stats.OnStatsChanged.AddListener(OnStatsChanged);

			SetTotalStacks(_maxStacks);

			if (OwnerCharacter)
			{
				_buffInstance = config.DashBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter) as S_DamageAbsorptionBuffInstance;
			}

			_dashOverrides = new List<IDashOverride>();
		}

		/// <summary>
		/// Recomputes on every stat change whatever the type, but leaves _duration, the current
		/// charges and remainingCooldown untouched.
		/// </summary>
		private void OnStatsChanged(StatType type)
		{
			_maxStacks = Mathf.Max(0, Mathf.RoundToInt(OwnerCharacter.Stats.GetStatAmount(StatType.DashCount)));
			_cooldown = (_config as SO_SkillConfig_Dash).Cooldown + OwnerCharacter.Stats.GetStatAmount(StatType.DashCooldown);
			_range = (_config as SO_SkillConfig_Dash).Range + OwnerCharacter.Stats.GetStatAmount(StatType.DashRange);
		}

		public override void SubscribeActions()
		{
			base.SubscribeActions();

			S_InputManager.IngameContext.Dash.performed += Dash;
			S_DarknessArenaController.OnDarknessEnd.AddListener(StopDash);
			S_DarknessArenaController.OnDarknessStart.AddListener(StopDash);
		}

		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();

			S_InputManager.IngameContext.Dash.performed -= Dash;

			if (OwnerCharacter && _buffInstance != null && OwnerCharacter.HasBuff(_buffInstance))
			{
				_buffInstance.RemoveBuff();
			}

			S_DarknessArenaController.OnDarknessEnd.RemoveListener(StopDash);
			S_DarknessArenaController.OnDarknessStart.RemoveListener(StopDash);
		}

		private void StopDash()
		{
			// Zeroing the time makes FixedTick skip the dash branch, so no further dash steps run.
			_durationRemaining = 0;
		}

		public void RegisterOverride(IDashOverride dashOverride)
		{
			_dashOverrides.Add(dashOverride);
		}

		public void UnregisterOverride(IDashOverride dashOverride)
		{
			_dashOverrides.Remove(dashOverride);
		}

		public override void FixedTick(float fixedTimeDelta)
		{
			// A zero step means the game is paused, so neither recharge nor dash movement advance.
			if (fixedTimeDelta < Mathf.Epsilon) // paused, skip
			{
				return;
			}

			base.Tick(fixedTimeDelta);

			// count down cooldown every tick until we reach max stacks
			if (TotalStacks < _maxStacks)
			{
				var timeDelta = CalculateTimeDelta(fixedTimeDelta);
				// Example: with a multiplier of 2, a 0.02 s step removes 0.04 s of cooldown while
				// out of combat.
				var cooldownTimeDelta = OwnerCharacter.InCombat ? timeDelta : timeDelta * (_config as SO_SkillConfig_Dash).OutOfCombatCooldownMultiplier;

				remainingCooldown -= cooldownTimeDelta;

				if (remainingCooldown <= 0)
				{
					remainingCooldown = _cooldown;
					AddStack(_maxStacks);
				}

				// Example: cooldown 4 with 1 s remaining gives a fill of 0.75.
				SetFillAmount(1 - remainingCooldown / _cooldown);
			}
			else
			{
				SetFillAmount(1);
			}

			SetIsReady(TotalStacks > 0);

			// if we are doing a dash
			if (_durationRemaining > 0f)
			{
				_durationRemaining -= fixedTimeDelta;
				if (_durationRemaining <= 0)
				{
					_durationRemaining = 0;
					OwnerCharacter.DashEnd();

					var body = OwnerCharacter.GetComponent<Rigidbody>();
					// Keeps only the vertical part of the velocity so the character stops sliding
					// once the dash ends.
					body.linearVelocity = Vector3.Project(body.linearVelocity, Vector3.up);

					_buffInstance.RemoveBuff();
				}
				else
				{
					var direction = _desiredDashDirection;
					// Starts the ray slightly above the feet, and it only reaches as far as this
					// tick's travel.
					var start = OwnerCharacter.transform.position + Vector3.up * 0.01f;
					var step = start + direction * fixedTimeDelta;
					if (Physics.Raycast(start, direction.normalized, out var hit, (step - start).magnitude, S_CombatManager.WalkingLayerMask, QueryTriggerInteraction.Ignore))
					{
						var normal = -hit.normal; // face towards hit
						var angle = Vector3.Angle(direction, normal);
						// Only surfaces more than 40 degrees off the dash direction get a vertical
						// correction.
						if (angle > 40)
						{
							// tan(x)=opposite/adjacent
							// find up vector that will point us along the hit surface normal
							var adjacent = _range / _duration * fixedTimeDelta - hit.distance;
							var opposite = Mathf.Tan(angle * Mathf.Deg2Rad) * adjacent;
							opposite = Math.Clamp(opposite, -0.5f, 0.5f) / fixedTimeDelta;
							if (opposite > 25)
							{
								opposite = 25;
							}

							// A hit normal pointing upward (ramp-like) lifts the dash; otherwise
							// it is pushed down.
							if (normal.y < 0f)
							{
								direction += Vector3.up * opposite;
							}
							else
							{
								direction -= Vector3.up * opposite;
							}
						}
					}

					OwnerCharacter.AddInput(direction, overrideSpeed: true);

					if (OwnerCharacter.CharacterVisuals.DashVFX)
					{
						OwnerCharacter.CharacterVisuals.DashVFX.transform.forward = _desiredDashDirection.normalized;
					}
				}
			}
		}

		public Vector3 CalculateDashDirection()
		{
			// attempt to dash matching velocity direction (special exception when walking quickly we will use that direction)
			var dashDir = Vector3.ProjectOnPlane(OwnerCharacter.Velocity, Vector3.up);
			// Moving faster than about 0.32 units/s horizontally makes the dash follow movement;
			// slower uses the facing direction.
			if (dashDir.sqrMagnitude > 0.1f)
			{
				dashDir = dashDir.normalized;
			}
			else // otherwise use forward
			{
				dashDir = OwnerCharacter.ForwardDirection;
			}
			return dashDir;
		}

		public void Dash(InputAction.CallbackContext context)
		{
			if (!OwnerCharacter.isGrounded)
			{
				return;
			}

			if (TotalStacks > 0)
			{
				// The cooldown restarts only if it had already run out; a partial recharge is
				// kept.
				if (remainingCooldown <= 0)
				{
					remainingCooldown = _cooldown;
				}

				// The charge is spent before overrides run, so an overriding dash still costs one.
				SetTotalStacks(TotalStacks - 1);

				for (int i = 0; i < _dashOverrides.Count; ++i)
				{
					if (_dashOverrides[i].OnDash())
					{
						SetInUse(true);
						return;
					}
				}

				// Example: range 6 over 0.3 s gives a speed of 20 units/s.
				var speed = _range / _duration;

				var dashDir = CalculateDashDirection();

				var dashVel = dashDir * speed;

				_desiredDashDirection = dashVel;
				_durationRemaining = _duration;

				OwnerCharacter.DashStart(true);

				SetInUse(true);

				_buffInstance.ApplyBuff();
			}
		}

		public float GetRange() => _range;

		protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
		{
			// Without bonuses or an owner the raw cooldown is shown; otherwise it goes through
			// CalculateCooldown.
			if (!includeBonuses || !OwnerCharacter)
			{
				string[] result =
				[
					.. base.FormatCurrentLevelLocalization(includeBonuses),
				.. new string[]
				{
					_maxStacks.ToString().ColorToNewLevel(),
					string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _cooldown.FormatDecimalValue()).ColorToNewLevel()
				}
				];

				return result;
			}
			else
			{
				string[] result =
				[
					.. base.FormatCurrentLevelLocalization(includeBonuses),
				.. new string[]
				{
					_maxStacks.ToString().ColorToNewLevel(),
					string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), CalculateCooldown(_cooldown).FormatDecimalValue()).ColorToNewLevel()
				}
				];

				return result;
			}
		}
	}
}
