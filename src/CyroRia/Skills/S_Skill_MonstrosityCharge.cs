/*
 * A charge skill: when ready, DemandExecution applies a movement-speed buff to the owner and
 * casts. While any Trample-type buff is on the owner, the distance it moves is accumulated, and
 * each full step of the minimum distance triggers a stomp that grows a damage area at its feet.
 * When a Trample buff is removed, the owner stuns itself for a configured time. Tick manages
 * readiness and does nothing while the owner is stunned. The buff instance exists only if the
 * owner was set at construction.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Stats;
using CyroRia.Combat;
using CyroRia.VFX;
using CyroRia.Buffs;

namespace CyroRia.Skills
{
    public class S_Skill_MonstrosityCharge : S_SkillInstance
    {
        VFXEffect _vfxEffect;
        float _area;
        float _duration;
        float _cooldown;
        S_DamageRange _damageRange;

        S_BaseBuffInstance _buffInstance;
        float _movementSpeed;

        float _minimumTriggerDistance;
        /// <summary>
        /// Distance moved since the last stomp. It accumulates even while no charge is active, but
        /// DemandExecution zeroes it when a charge starts.
        /// </summary>
        float _distanceSinceLastTrigger;

        float _cooldownTimer;

        float _stunDuration;
        SO_BaseBuff _stunBuff;

        public S_Skill_MonstrosityCharge(
            S_Character character,
            SO_SkillConfig_MonstrosityCharge config,
            int desiredLevel
        ) : base(character, config, desiredLevel)
        {
            _vfxEffect = config.VFXEffect;
            _area = config.Area;
            _duration = config.Duration;
            _cooldown = config.Cooldown;
            _minimumTriggerDistance = config.MinimumDistanceBetweenStomps;
            _damageRange = config.DamageRange;
            _movementSpeed = config.MovementSpeedBonus;

            _stunDuration = config.StunDuration;
            _stunBuff = config.StunBuff;

            if(OwnerCharacter != null)
            {
                // The buff is built once, with its stats and duration overridden by config values.
                // DemandExecution then reapplies this same instance each time.
                _buffInstance = config.Buff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
                _buffInstance.OverrideStats(new[] { new S_Stat(StatType.MovementSpeed) {Amount = _movementSpeed } });
                _buffInstance.OverrideDuration(_duration, true);
            }
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnMovement.AddListener(OnMovement);
            OwnerCharacter.OnBuffRemoved.AddListener(OnTrampleStopped);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnMovement.RemoveListener(OnMovement);
            OwnerCharacter.OnBuffRemoved.RemoveListener(OnTrampleStopped);

            // Leaving the skill strips the charge buff if it is still present. That removal also
            // raises OnBuffRemoved, but the handler has already been detached above, so no stun
            // follows.
            if(OwnerCharacter != null && _buffInstance != null && OwnerCharacter.HasBuff(_buffInstance))
            {
                _buffInstance.RemoveBuff();
            }
        }

        void OnTrampleStopped(S_BaseBuffInstance buff)
        {
            // Any Trample buff removal triggers the stun, whatever its source.
            if(buff.BuffType == BuffType.Trample)
            {
                S_BaseBuffInstance stunBuffInstance = _stunBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
                stunBuffInstance.OverrideDuration(_stunDuration, false);
                stunBuffInstance.ApplyBuff();
            }
        }

        void OnMovement(float distance)
        {
            _distanceSinceLastTrigger += distance;

            if(AlreadyActive())
            {
                if(_distanceSinceLastTrigger < _minimumTriggerDistance)
                {
                    return;
                }

                // Subtracting keeps the remainder: with a minimum of 4 and 5 accumulated, one
                // stomp fires and 1 carries over. A single movement event fires at most one stomp,
                // even if it covers several steps.
                _distanceSinceLastTrigger -= _minimumTriggerDistance;

                var tr = OwnerCharacter.transform;
                S_VFXManager.PlayEffect(_vfxEffect, tr.position + Vector3.up * 0.1f, _area, OwnerCharacter.IsPlayer);

                S_AreaGrow areaGrow = S_CombatManager.GetAreaGrow();

                DamageFlag flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
                S_DamageRange[] scaledDamage = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, flags);
                S_Damage dmgInst = new S_Damage(OwnerCharacter, scaledDamage, 0, tr.position, false, flags, SkillType);

                areaGrow.Init(OwnerCharacter.transform.position, 0, _area, 0.1f, OwnerCharacter, dmgInst);
            }
        }

        public override void DemandExecution()
        {
            // An active charge blocks a new one before readiness is even checked.
            if (AlreadyActive())
            {
                return;
            }

            if (!IsReady)
            {
                return;
            }

            base.DemandExecution();

            OwnerCharacter.CastSpell(0);

            _distanceSinceLastTrigger = 0;
            _cooldownTimer = 0;

            // The buff's time is refreshed before it is applied, so each charge gets its full
            // duration.
            _buffInstance.RefreshTimeLeft();
            _buffInstance.ApplyBuff();

            SetInUse(true);
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            // While stunned, the cooldown timer and the ready flag are both frozen.
            if (OwnerCharacter.IsStunned)
            {
                return;
            }

            // The timer does not advance during a charge or the stun that follows it. The cooldown
            // therefore effectively counts from when the owner can act again.
            if (AlreadyActive())
            {
                SetInUse(true);
                SetIsReady(false);
                return;
            }

            // _cooldownTimer is reset when a charge starts, so the cooldown runs again after every
            // charge.
            float cooldown = CalculateCooldown(_cooldown);
            _cooldownTimer += timeDelta;

            if (_cooldownTimer >= cooldown)
            {
                SetIsReady(true);
            }
            else
            {
                SetIsReady(false);
            }
        }

        bool AlreadyActive()
        {
            return OwnerCharacter.HasBuffOfType(BuffType.Trample);
        }
    }
}
