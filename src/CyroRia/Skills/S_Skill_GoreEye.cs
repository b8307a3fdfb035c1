/*
 * Channels a damaging ray from the owner's right hand for as long as the attack animation state
 * lasts. Tick aims and plays the effect, and at each attack-speed-scaled interval DealDamageInLine
 * sweeps a box along the ray and applies the configured buff to every character it hits. Every
 * fourth tick counts as a real attack and fires OnWindup and OnAttack on the owner, which drives
 * listeners such as stack-counting skills.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;

namespace CyroRia.Skills
{
	public class S_Skill_GoreEye : S_SkillInstance
	{
		S_DamageInstance _baseDotDmg;
		S_DamageInstance _dotDmgPerLevel;
		CyroRia.Buffs.SO_BaseBuff _buffToApply;
		float _tickInterval;
		float _tickTimer;
		S_VFX_StoppableEffect _rayEffect;
		bool _shooting;
		/// <summary>
		/// Position within the four-tick cycle; index 0 is the attack tick.
		/// </summary>
		int _tickIndex;
		
		
		public S_Skill_GoreEye(S_Character character, SO_SkillConfig_GoreEye config, int desiredLevel) : base(character, config, desiredLevel)
		{
			_baseDotDmg = config.BaseDamagePerTick;
			_dotDmgPerLevel = config.DamagePerLevel;
			_buffToApply = config.BuffToApply;
			_tickInterval = config.TickInterval;
		}


		public override void Tick(float timeDelta)
		{
			base.Tick(timeDelta);

			if(OwnerCharacter.AnimationController.CurrentlyInAttackState)
			{
				// The ray effect is fetched lazily on the first attack state and reused
				// afterwards.
				if(_rayEffect == null)
					_rayEffect = S_VFXManager.GetFirstAvailable(VFXEffect.BlindingRay) as S_VFX_StoppableEffect;

				_rayEffect.transform.position = OwnerCharacter.CharacterVisuals.RightHand.position;

				if(OwnerCharacter.FacingCharacter != null)
				{
					Vector3 dir = OwnerCharacter.FacingCharacter.transform.position - OwnerCharacter.transform.position;
					// Projecting onto the plane whose normal is the owner's right axis keeps the
					// aim inside the owner's forward and up plane, and the ray turns toward it at
					// 2 radians per second.
					dir = Vector3.ProjectOnPlane(dir, OwnerCharacter.transform.right).normalized;
					_rayEffect.transform.forward = Vector3.RotateTowards(_rayEffect.transform.forward, dir, timeDelta * 2, 0);
				}
				else
				{
					_rayEffect.transform.forward = Vector3.RotateTowards(_rayEffect.transform.forward, OwnerCharacter.transform.forward, timeDelta * 2, 0);
				}

				if(!_shooting)
				{
					// When firing starts, the ray snaps to the owner's rotation and the cycle
					// restarts at an attack tick.
					_rayEffect.transform.rotation = OwnerCharacter.transform.rotation;
					_shooting = true;
					_rayEffect.Play();
					_tickIndex = 0;
				}

				// The timer is scaled by attack speed and only the interval is subtracted, so any
				// overshoot carries over, and at most one damage tick happens per frame.
				_tickTimer += Time.deltaTime * OwnerCharacter.Stats.CalculateAttackSpeed();

				if(_tickTimer >= _tickInterval)
				{
					DealDamageInLine();
					_tickTimer -= _tickInterval;
				}
			}
			else if(_shooting)
			{
				_shooting = false;
				_rayEffect.Stop();
			}
		}


		/// <summary>
		/// Damage per tick is the base plus per-level damage times the owner's level. It is turned
		/// into a per-second rate (amount ÷ interval), scaled as a DoT, and multiplied back by the
		/// interval. For example, 2 damage with a 0.5 s interval becomes 4/s, is scaled, and then
		/// halved.
		/// </summary>
		void DealDamageInLine()
		{
			bool attack = _tickIndex % 4 == 0;

			if(attack)
			{
				OwnerCharacter.OnWindup.Invoke();
			}

			S_BoxSweep sweep = S_CombatManager.GetBoxSweep();
			DamageFlag flags = DamageFlag.Attack | DamageFlag.Dot | DamageFlag.AreaOfEffect;

			S_DamageInstance baseDmg = _baseDotDmg + _dotDmgPerLevel * OwnerCharacter.Stats.Level;
			S_DamageRange baseRange = new(baseDmg.Type)
			{
				MinValue = baseDmg.Amount / _tickInterval,
				MaxValue = baseDmg.Amount / _tickInterval
			};

			S_DamageRange[] dotDamages = OwnerCharacter.Stats.ScaleDamageWithStats(baseRange, true, flags);
			for(int j = 0; j < dotDamages.Length; j++)
				dotDamages[j] *= _tickInterval;

			// Attack ticks drop the Dot flag from the damage and fire OnAttack after OnWindup.
			if(attack)
			{
				flags = DamageFlag.Attack | DamageFlag.AreaOfEffect;
				OwnerCharacter.OnAttack.Invoke();
			}

			S_Damage dmg = new(OwnerCharacter, dotDamages, 0f, _rayEffect.transform.position, attack, flags, SkillType.None);

			// A 1.5 by 1.5 box sweeps from the ray along its forward direction for the owner's
			// attack range over one interval.
			sweep.Init(_rayEffect.transform.position, _rayEffect.transform.forward, 1.5f, 1.5f, 0, OwnerCharacter.Stats.CurrentAttackRange, _tickInterval, OwnerCharacter, dmg);

			sweep.OnCharacterHit.AddListener((target) =>
			{
				_buffToApply.GetBuffInstance(SkillType, OwnerCharacter, target).ApplyBuff();
			});

			_tickIndex++;
			if(_tickIndex >= 4) _tickIndex = 0;
		}


		/// <summary>
		/// Replaces the whole localization array with one value: the scaled per-tick damage, with
		/// ticks per second taken as attack speed ÷ interval. It sums each scaled range's minimum
		/// and labels the total with the dominant damage type.
		/// </summary>
		protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
		{
			string[] localizations = base.FormatCurrentLevelLocalization(includeBonuses);

			if(OwnerCharacter == null)
				return localizations;

			//calculate damages for total time of bleed
			float tickAmount = 1f / _tickInterval * OwnerCharacter.Stats.CalculateAttackSpeed();
			DamageFlag flags = DamageFlag.Attack | DamageFlag.Dot | DamageFlag.AreaOfEffect;

			S_DamageInstance baseDmg = _baseDotDmg + _dotDmgPerLevel * OwnerCharacter.Stats.Level;
			S_DamageRange baseRange = new(baseDmg.Type)
			{
				MinValue = baseDmg.Amount / tickAmount,
				MaxValue = baseDmg.Amount / tickAmount
			};

			S_DamageRange[] dotDamages = OwnerCharacter.Stats.ScaleDamageWithStats(baseRange, true, flags);
			S_Damage dmg = new(OwnerCharacter, dotDamages, 0f, OwnerCharacter.transform.position, false, flags, SkillType.None);

			float avgDmg = 0;

			foreach(var damage in dotDamages)
			{
				avgDmg += damage.MinValue;
			}

			S_DamageInstance dmgInstance = new()
			{
				Type = dmg.GetDominantType(),
				Amount = avgDmg
			};

			localizations = new string[]
			{
				dmgInstance.ToStringWithDamageType(),
			};

			return localizations;
		}
	}
}
