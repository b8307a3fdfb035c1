/*
 * Runs a skill that, while the owner is in combat, picks the furthest enemy within 40 units and
 * walks a NavMesh path toward it, dropping a damage trap roughly every unit travelled. Tick drives
 * the cycle: FindPath sets up the path and the first trap, then TickPathing advances a virtual
 * distance each frame until the path or MaxRange runs out. The placed traps are tracked in
 * _placedTraps through their OnExpired events, and the skill only reports ready and starts a new
 * trail once every trap has expired. SetCurrentSkillLevel must run before a trail starts, because
 * PlantTrap reads the damage, duration and buff instance it sets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using static Extensions;
using static CyroRia.VFX.S_VFXManager;

namespace CyroRia.Skills
{
	public class S_Skill_EmberTrail : S_SkillInstance
	{
		float _area;
		TrapType _trapType;
		float _tickRate;
		float _maxRange;
		S_DamageInstance _dotDamage;
		float _trapDuration;
		float _movementSpeed;
		float _distanceTraveled;
		/// <summary>
		/// Whole-unit mark along the path at which the last trap was planted; it advances by one
		/// per trap.
		/// </summary>
		int _lastCheckpoint;
		SO_BaseBuff _debuffToApply;
		/// <summary>
		/// Buff instance built once per level with no target and handed to every trap, which may be
		/// null if no debuff is configured.
		/// </summary>
		S_BaseBuffInstance _buffInst;
		float _tickTimer;
		List<S_Trap> _placedTraps;
		/// <summary>
		/// Path to the chosen enemy and its summed corner-to-corner length; both are valid only
		/// while _hasPath is true.
		/// </summary>
		NavMeshPath _path;
		float _pathLength;
		bool _hasPath;


		public S_Skill_EmberTrail(S_Character character, SO_SkillConfig_EmberTrail config, int desiredLevel) : base(character, config, desiredLevel)
		{
			_area = config.TrapArea;
			_maxRange = config.MaxRange;
			_trapType = config.TrapType;
			_tickRate = config.TickRate;
			_debuffToApply = config.BuffToApply;
			_movementSpeed = config.MovementSpeed;

			_placedTraps = new List<S_Trap>();
		}


		/// <summary>
		/// Reads the per-level damage, duration and debuff stats; traps planted after this call use
		/// the new values.
		/// </summary>
		public override void SetCurrentSkillLevel(int level)
		{
			base.SetCurrentSkillLevel(level);

			var skillLevel = (SO_SkillConfig_EmberTrail.EmberTrailLevel) _currentLevel;
			_dotDamage = skillLevel.Damage.Clone();
			_trapDuration = skillLevel.TrapDuration;

			if(_debuffToApply != null)
			{
				// The instance is created without a target because each trap receives it through
				// OverrideBuffInstances and applies it to whoever it hits.
				_buffInst = _debuffToApply.GetBuffInstance(SkillType, OwnerCharacter, null);
				_buffInst.OverrideStats(skillLevel.DebuffStats);
			}
		}


		/// <summary>
		/// Re-attaches the expiry listener to traps already on the ground, so traps keep clearing
		/// themselves from the list after a resubscribe.
		/// </summary>
		public override void SubscribeActions()
		{
			base.SubscribeActions();

			foreach(var trap in _placedTraps)
				trap.OnExpired.AddListener(TrapExpired);
		}


		public override void UnsubscribeActions()
		{
			base.UnsubscribeActions();

			foreach(var trap in _placedTraps)
				trap.OnExpired.RemoveListener(TrapExpired);
		}


		public override void Tick(float timeDelta)
		{
			base.Tick(timeDelta);

			// While a trail is being laid, the search timer does not advance and readiness is left
			// to TickPathing.
			if(_hasPath)
			{
				TickPathing(timeDelta);
				return;
			}

			SetIsReady(_placedTraps.Count == 0);

			// A new search needs combat, an elapsed TickRate interval and no live traps; the timer
			// resets even when FindPath finds no enemy.
			if(OwnerCharacter.InCombat && _tickTimer > _tickRate && _placedTraps.Count == 0)
			{
				FindPath();
				_tickTimer = 0;
			}

			_tickTimer += timeDelta;
		}


		/// <summary>
		/// Picks the furthest registered enemy within 40 units, so with enemies at 10, 35 and 50
		/// the one at 35 is chosen. If CalculatePath succeeds, it sums the path length, resets the
		/// travel state and plants the first trap at the start corner.
		/// </summary>
		void FindPath()
		{
			List<S_Character> enemies = OwnerCharacter.RegisteredEnemies;

			//find the furthest enemy
			if(enemies.Count > 0)
			{
				S_Character enemy = null;
				float distance = 0;

				for(int i = 0; i < enemies.Count; i++)
				{
					float thisDistance = (enemies[i].transform.position - OwnerCharacter.transform.position).magnitude;

					//do not consider any enemies that are too far
					if(thisDistance > 40)
						continue;

					if(thisDistance > distance)
					{
						enemy = enemies[i];
						distance = thisDistance;
					}
				}

				//if no viable enemies were found
				if(enemy == null)
					return;

				_distanceTraveled = 0;
				_hasPath = false;
				_path = new NavMeshPath();

				if(NavMesh.CalculatePath(OwnerCharacter.transform.position, enemy.transform.position, -1, _path))
				{
					_pathLength = 0;

					for(int i = 1; i < _path.corners.Length; i++)
					{
						_pathLength += (_path.corners[i-1] - _path.corners[i]).magnitude;
					}

					_lastCheckpoint = 0;
					_hasPath = true;
					SetInUse(true);
					//plant first trap
					PlantTrap(_path.corners[0]);
				}
			}
		}


		/// <summary>
		/// Advances the trail by speed × delta and plants at most one trap per call. At distance
		/// 2.3 with the checkpoint at 1, 2.3 − 1 &gt; 1, so the checkpoint becomes 2 and a trap is
		/// placed 2.3 units along the path.
		/// </summary>
		void TickPathing(float timeDelta)
		{
			SetInUse(true);
			SetIsReady(false);

			_distanceTraveled += timeDelta * _movementSpeed;

			//if at the end of the path or exceeds distance range, stop
			if(_distanceTraveled > _maxRange || _distanceTraveled > _pathLength)
			{
				_hasPath = false;
				_path = null;

				return;
			}

			//place a trap
			if(_distanceTraveled - _lastCheckpoint > 1)
			{
				_lastCheckpoint++;

				//interpolate position for floating points
				Vector3 pos = _path.corners[0];
				float dist = _distanceTraveled;

				// Walks the corners and subtracts each full segment's length until the remaining
				// distance falls inside a segment, then steps that far along it.
				for(int i = 1; i < _path.corners.Length; i++)
				{
					Vector3 end = _path.corners[i];
					float segmentLength = (end - pos).magnitude;

					if(dist < segmentLength)
					{
						pos += (end - pos).normalized * dist;
						break;
					}
					else
					{
						dist -= segmentLength;
						pos = end;
					}
				}

				PlantTrap(pos);
			}
		}


		void PlantTrap(Vector3 position)
		{
			// Traps apply their effect every TickRate seconds, and the total DoT damage is the
			// per-level damage scaled by the trap's lifetime.
			float applicationTime = _tickRate;
			S_DotInstance dotInst = new()
			{
				Damage = _dotDamage * _trapDuration,
				DotDuration = _trapDuration
			};

			S_Trap trap = S_CombatManager.PlantTrap(position, dotInst, _area, applicationTime, _trapDuration, true, _trapType, OwnerCharacter, SkillType) as S_Trap;
			trap.OverrideBuffInstances(new S_BaseBuffInstance[] { _buffInst });
			_placedTraps.Add(trap);

			trap.OnExpired.AddListener(TrapExpired);
		}


		/// <summary>
		/// Drops an expired trap so that Tick can report ready again once the list is empty.
		/// </summary>
		void TrapExpired(S_Trap trap)
		{
			if(_placedTraps.Contains(trap))
				_placedTraps.Remove(trap);
		}


		/// <summary>
		/// With bonuses shown, replaces the second localized value with a copy of the DoT damage
		/// scaled by the owner's skill DoT stats, leaving _dotDamage unscaled.
		/// </summary>
		protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
		{
			if(!includeBonuses || OwnerCharacter == null)
				return base.FormatCurrentLevelLocalization(includeBonuses);

			string[] localizations = base.FormatCurrentLevelLocalization(includeBonuses);
			S_DamageInstance baseDotDamage = _dotDamage.Clone();

			OwnerCharacter.Stats.ScaleDotDamageInstance(ref baseDotDamage, DamageFlag.Skill);

			localizations[1] = baseDotDamage.ToStringWithDamageType();

			return localizations;
		}
	}
}
