/*
 * Drives a moving storm that drops area strikes along its path for a set duration, then waits out
 * a cooldown. A manual cast goes through DemandExecution, which starts the owner's spell and sets
 * _casting; the owner's OnSpellCast event then places the storm. Auto-fire skips the spell and
 * starts the storm from Tick as soon as the skill is ready. Each Tick moves an active storm, may
 * steer it toward the facing target, and fires a strike every _distanceBetweenStrikes units,
 * either at once or after a radius warning; when the duration runs out the cooldown restarts, and
 * readiness returns when it reaches zero.
 */
using UnityEngine;
using CyroRia.Combat;
using CyroRia.VFX;
using UnityEngine.Events;
using CyroRia.Characters;

namespace CyroRia.Skills
{
    public class S_Skill_Stormseeker : S_SkillInstance
    {
        private float _cooldown;
        private float _distanceBetweenStrikes;
        private float _movementSpeed;
        private float _duration;
        /// <summary>
        /// Maximum turn toward the facing target per second, in radians, as passed to
        /// Vector3.RotateTowards.
        /// </summary>
        private float _steering;
        private float _area;
        private Stats.S_DamageRange _damageRange;
        private float _cooldownTimer;
        private bool _casting;
        private bool _active;

        private Vector3 _moveDir;
        private Vector3 _currentPosition;
        private float _timeRemaining;
        /// <summary>
        /// Distance moved since the last strike; any amount over the spacing carries into the next
        /// strike.
        /// </summary>
        private float _distTraveled;
        /// <summary>
        /// Warning time before a strike lands; at or below Mathf.Epsilon, strikes land immediately.
        /// </summary>
        private float _strikeDelay;
        private VFXEffect _vfxEffect;
        public UnityEvent OnStormseekerBeginCast;
        public UnityEvent OnStormseekerEndCast;

        private bool _autoFire;

        /// <summary>
        /// When true, the strike VFX waits for the radius warning to expire; when false, it plays
        /// as the warning starts.
        /// </summary>
        private bool _delayOnVFX;

        public S_Skill_Stormseeker(Characters.S_Character character, SO_SkillConfig_Stormseeker config, int desiredLevel = 1) : base(character, config, desiredLevel)
        {
            _damageRange = config.Damage;
            _cooldown = config.Cooldown;
            _distanceBetweenStrikes = config.DistanceBetweenStrikes;
            _movementSpeed = config.MovementSpeed;
            _duration = config.Duration;
            _steering = config.Steering;
            _area = config.AreaOfEffect;
            _strikeDelay = config.StrikeDelay;
            _vfxEffect = config.VFXEffect;
            _autoFire = config.AutoFire;
            _delayOnVFX = config.DelayOnVFX;
            // Auto-fire starts on a full cooldown, so the first storm comes only after _cooldown
            // seconds of ticks; manual use is ready at once.
            if (_autoFire)
            {
                SetIsReady(false);
                _cooldownTimer = _cooldown;
            }
            else
            {
                SetIsReady(true);
            }
            OnStormseekerBeginCast = new UnityEvent();
            OnStormseekerEndCast = new UnityEvent();
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnSpellCast.AddListener(OnSpellCast);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnSpellCast.RemoveListener(OnSpellCast);
        }

        public override void DemandExecution()
        {
            // _casting blocks a second request while the owner's spell is still under way;
            // OnSpellCast clears it.
            if (_casting) return;
            if (!IsReady) return;
            OwnerCharacter.CastSpell(0);
            SetIsReady(false);
            _casting = true;
        }

        private void OnSpellCast()
        {
            // The owner's OnSpellCast may fire for other spells; only a cast this skill started,
            // or an auto-fire, has _casting set.
            if (!_casting) return;
            _casting = false;
            // Half the total travel, capped at 8. Duration 4 and speed 3 give 6, so an unsteered
            // storm crosses the target about halfway through its run. Duration 10 at speed 3 gives
            // 15, which is capped to 8.
            float stormOffsetDist = Mathf.Min((_duration * _movementSpeed) / 2, 8f);
            if (OwnerCharacter.FacingTarget != null)
            {
                // Starts beside the target, to its right or left at random, with the offset turned
                // up to 20 degrees either way, then heads straight at the target.
                _currentPosition = OwnerCharacter.FacingTarget.position +
                    Quaternion.Euler(0, Random.Range(-20f, 20f), 0) * 
                    ((Random.value < 0.5f ? 
                        OwnerCharacter.FacingTarget.right : 
                        -OwnerCharacter.FacingTarget.right) * stormOffsetDist);
                _moveDir = (OwnerCharacter.FacingTarget.position - _currentPosition).normalized;
            }
            else
            {
                // With no target, the storm starts 3 units ahead of the owner and sweeps to the
                // owner's right.
                _currentPosition = OwnerCharacter.transform.position + OwnerCharacter.transform.forward * 3f;
                _moveDir = OwnerCharacter.transform.right;
            }
            OnStormseekerBeginCast.Invoke();

            _active = true;
            _timeRemaining = _duration;
            _distTraveled = 0f;
            SetInUse(true);
        }

        private void DelayedStrike(Vector3 impactTarget)
        {
            var radiusIndicator = S_VFXManager.GetFirstAvailable(VFXEffect.RadiusIndicator) as S_VFX_AreaStrike;
            radiusIndicator.transform.position = impactTarget;
            radiusIndicator.Play(_area, _strikeDelay, OwnerCharacter.IsPlayer);
            // Damage, and the strike VFX when it is delayed, wait until the warning indicator
            // expires.
            radiusIndicator.OnExpired.AddListener(() =>
            {
                if (_delayOnVFX)
                {
                    S_VFXManager.PlayEffect(_vfxEffect, impactTarget, _area, OwnerCharacter.IsPlayer);
                }
                Impact(impactTarget);
            });
        }

        private void Impact(Vector3 impactTarget)
        {
            var sphereGrow = S_CombatManager.GetAreaGrow();
            DamageFlag flags = DamageFlag.Attack | DamageFlag.AreaOfEffect;
            var calculatedDamageRange = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, true, flags);
            var damageInstance = new Combat.S_Damage(OwnerCharacter, calculatedDamageRange, 0, impactTarget, false, flags, SkillType.Windfury);
            // The stat-scaled damage is handed to a combat-manager area grow centred on the impact
            // point and sized by _area.
            sphereGrow.Init(impactTarget, 0f, _area, 0.25f, OwnerCharacter, damageInstance);
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            if (_autoFire)
            {
                if (IsReady)
                {
                    SetIsReady(false);
                    _casting = true;
                    // OnSpellCast returns early unless _casting is set, so it is set first.
                    OnSpellCast();
                }
            }

            if (_active)
            {
                if (_timeRemaining > 0f)
                {
                    _timeRemaining -= timeDelta;

                    // Update direction for steering if FacingTarget exists and steering is nonzero
                    if (_steering > Mathf.Epsilon && OwnerCharacter.FacingTarget != null)
                    {
                        // Turns at most _steering × timeDelta radians toward the target per tick,
                        // without changing the vector's length.
                        _moveDir = Vector3.RotateTowards(_moveDir,
                            (OwnerCharacter.FacingTarget.position - _currentPosition).normalized,
                            _steering * timeDelta, 0f);
                    }

                    // Move
                    Vector3 moveStep = _moveDir * _movementSpeed * timeDelta;
                    _currentPosition += moveStep;
                    _distTraveled += _movementSpeed * timeDelta;

                    // Should strike?
                    if (_distTraveled >= _distanceBetweenStrikes)
                    {
                        _distTraveled -= _distanceBetweenStrikes;
                        // Scatters the strike up to 1 unit horizontally from the storm's current
                        // point.
                        Vector3 impactTarget = _currentPosition + Vector3.ProjectOnPlane(Random.onUnitSphere * 1f, Vector3.up);

                        if(_strikeDelay > Mathf.Epsilon)
                        {
                            // VFX prior to impact
                            if (!_delayOnVFX)
                            {
                                S_VFXManager.PlayEffect(_vfxEffect, impactTarget, _area, OwnerCharacter.IsPlayer);
                            }
                            DelayedStrike(impactTarget);
                        }
                        else
                        {
                            S_VFXManager.PlayEffect(_vfxEffect, impactTarget, _area, OwnerCharacter.IsPlayer);
                            Impact(impactTarget);
                        }
                    }

                    // The final tick still moves the storm and may strike before the storm ends
                    // and the cooldown begins.
                    if (_timeRemaining <= 0f)
                    {
                        _timeRemaining = 0f;
                        _active = false;
                        _cooldownTimer = _cooldown;
                        OnStormseekerEndCast.Invoke();
                    }
                }
            }
            else
            {
                // The cooldown only counts down while no storm is active.
                if (_cooldownTimer > 0f)
                {
                    _cooldownTimer -= timeDelta;
                    if (_cooldownTimer <= 0f)
                    {
                        _cooldownTimer = 0f;
                        SetIsReady(true); // Signal skill is ready to cast
                    }
                }
            }
        }
    }
}
