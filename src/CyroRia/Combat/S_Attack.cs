/*
 * Runs one attack for a character as a small state machine, driven by Tick and by the animation
 * controller's windup and swing events. StartAttack arms the delay, cooldown and Ongoing flag.
 * Each swing event takes the subattack at the current index, advances the index and lets Trigger
 * send it to a melee sweep or a missile launch. HookEventsToSweep computes the damage once per
 * swing and applies it to every character the sweep reports. _currentSubattack and
 * _excludedTargets are shared with missile and projectile callbacks that run later, when the
 * missile or projectile lands.
 */
using System;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Controllers;
using CyroRia.Inventory;
using CyroRia.Stats;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using CyroRia.VFX;

namespace CyroRia.Combat
{
    [Serializable]
    public class S_Attack
    {
        public bool Ongoing {get; private set;}
        public bool Done {get; private set;}
        public bool Ready {get; private set;}
        public UnityEvent OnReady;
        public UnityEvent OnAttackCompleted;
        public UnityEvent<IMissile> OnMissileFired;
        /// <summary>
        /// Before any subattack has fired, this and the next three properties read subattack 0, so
        /// Subattacks must not be empty. The sweeps measure their reach from
        /// stats.CurrentAttackRange, not from this value.
        /// </summary>
        public float Range { get
        {
            if (_currentSubattack == null)
            {
                return config.Subattacks[0].AttackRange;
            }
            return _currentSubattack.AttackRange;
        }}
        public float Area { get
        {
            if (_currentSubattack == null)
            {
                return config.Subattacks[0].AreaOfEffect;
            }
            return _currentSubattack.AreaOfEffect;
        }}
        public MissileType MissileType { get
        {
            if (_currentSubattack == null)
            {
                return config.Subattacks[0].MissileType;
            }
            return _currentSubattack.MissileType;
        }}
        public float KnockbackForce { get
        {
            if (_currentSubattack == null)
            {
                return config.Subattacks[0].AttackPushbackForce;
            }
            return _currentSubattack.AttackPushbackForce;
        }}

        /// <summary>
        /// Reaches 1 when the cooldown is over. Example: a cooldown of 2 with 0.5 remaining gives 1
        /// - 0.25 = 0.75.
        /// </summary>
        public float CooldownProgress { get
        {
            return Mathf.Clamp01(1f - _cooldownRemaining / _cooldown);
        }}
        public float Delay { get
        {
            return config.AttackDelay;
        }}

        public S_SubattackConfig GetSubattack(int index)
        {
            return config.Subattacks[index];
        }

        /// <summary>
        /// Always reads subattack 0, whichever subattack is current.
        /// </summary>
        public S_DamageRange[] DamageRanges { get { return config.Subattacks[0].DamageRanges;} }

        private S_AttackConfig config;
        private S_Character owner;
        private S_StatsController stats;
        private S_AnimationController animationController;

        /// <summary>
        /// Set the first time Tick sees the animation controller attacking after StartAttack; Tick
        /// uses it to tell when the animation has finished.
        /// </summary>
        private bool _ownwerBeganAttacking;
        /// <summary>
        /// Index of the next subattack to fire; IncrementSubattack wraps it back to 0.
        /// </summary>
        private int _subattackIndex;
        private float _cooldown;
        /// <summary>
        /// Tick counts this down only while the attack is not Ongoing, so the cooldown starts when
        /// the attack ends.
        /// </summary>
        private float _cooldownRemaining;
        /// <summary>
        /// While this is positive, Tick does nothing else.
        /// </summary>
        private float _delayRemaining;
        protected IPoolableVFX _windupVFX;
        /// <summary>
        /// The subattack that fired last, or null before the first one. The damage, range and area
        /// code reads it.
        /// </summary>
        private S_SubattackConfig _currentSubattack;
        private S_Character _overridenTarget;
        /// <summary>
        /// Attacks built from items ignore animation events unless their index matches the current
        /// weapon set, and they ignore left and right swing types from their config.
        /// </summary>
        private bool _createdFromItem;
        /// <summary>
        /// Passed to the animation controller as the attack index. For item attacks it is also
        /// compared with the weapon set.
        /// </summary>
        private int _attackIndex;
        /// <summary>
        /// Passed to the follow-up area sweep after a missile hit, so the sweep can exclude the
        /// character the missile struck.
        /// </summary>
        private S_Character[] _excludedTargets;

        /// <summary>
        /// Keeps a reference to config rather than a copy, and takes the cooldown from it.
        /// </summary>
        public S_Attack(S_Character owner, S_AttackConfig config, int attackAnimationIndex)
        {
            this.owner = owner;
            stats = owner.Stats;
            _attackIndex = attackAnimationIndex;
            this.config = config;
            _cooldown = config.AttackCooldown;
            Initialize();
        }

        /// <summary>
        /// Wraps an item's stats in a one-subattack config with no delay and no cooldown. _cooldown
        /// therefore stays 0, and StartAttack never clears Ready for these attacks.
        /// </summary>
        public S_Attack(S_Character owner, S_InventoryItem item, int index)
        {
            this.owner = owner;
            stats = owner.Stats;
            _attackIndex = index;
            S_AttackConfig itemConfig = new S_AttackConfig()
            {
                Name = index == 0 ? "Primary Attack" : "Secondary Attack",
                AttackCooldown = 0f,
                AttackDelay = 0f,
                Subattacks = new S_SubattackConfig[]
                {
                    new S_SubattackConfig()
                    {
                        AreaOfEffect = item.AreaOfEffect,
                        AttackPushbackForce = item.AttackKnockback,
                        AttackRange = item.AttackRange,
                        BuffsAppliedOnHit = new SO_BaseBuff[0],
                        DamageRanges = item.DamageRanges,
                        MissileType = item.MissileType,
                        OverrideVFX = VFXEffect.None,
                        ShakeIntensity = 0.0f,
                        SwingType = item.SwingType,
                        WindupVFX = VFXEffect.None
                    }
                },
            };
            _createdFromItem = true;
            config = itemConfig;
            Initialize();
        }

        public void SetOngoing(bool ongoing)
        {
            Ongoing = ongoing;
        }

        /// <summary>
        /// Creates fresh events, so listeners must be added after construction. The subscriptions
        /// made here stay until UnsubscribeListeners is called.
        /// </summary>
        private void Initialize()
        {
            Done = false;
            Ongoing = false;
            Ready = true;
            _subattackIndex = 0;
            _ownwerBeganAttacking = false;
            OnReady = new UnityEvent();
            OnAttackCompleted = new UnityEvent();
            OnMissileFired = new UnityEvent<IMissile>();
            animationController = owner.AnimationController;
            // The controller may be null, so attacks still build on characters without animation.
            animationController?.OnAttackAnim.AddListener(OnAttackAnim);
            animationController?.OnAttackWindup.AddListener(OnAttackWindup);
            owner.OnDeath.AddListener(StopWindupVFX);
            owner.OnStunned.AddListener(StopWindupVFX);
        }

        public void UnsubscribeListeners()
        {
            animationController?.OnAttackAnim.RemoveListener(OnAttackAnim);
            animationController?.OnAttackWindup.RemoveListener(OnAttackWindup);
            owner.OnDeath.RemoveListener(StopWindupVFX);
            owner.OnStunned.RemoveListener(StopWindupVFX);
        }

        /// <summary>
        /// Refuses to start while any cooldown remains. It charges the full cooldown now, but Tick
        /// only counts it down once the attack is no longer Ongoing. Example: with a delay of 1 and
        /// a cooldown of 2, Tick waits 1 second and then runs the attack. The 2 seconds start
        /// counting once the attack ends.
        /// </summary>
        public void StartAttack(bool triggerAnimation = true)
        {
            if (_cooldownRemaining > 0)
            {
                return;
            }
            if (!owner.IsPlayer)
            {
                owner.CharacterVisuals?.ShowAttackIndicator();
            }
            _delayRemaining = config.AttackDelay;
            _subattackIndex = 0;
            Ongoing = true;
            Done = false;
            _ownwerBeganAttacking = false;
            _cooldownRemaining = _cooldown;
            if (_cooldownRemaining > 0)
            {
                Ready = false;
            }
            if (triggerAnimation)
            {
                animationController?.Attack(_attackIndex);
            }
        }

        /// <summary>
        /// The cooldown is recharged only if an attack was in progress. An idle attack keeps
        /// whatever cooldown it had left, and Ready reports whether any remains.
        /// </summary>
        public void ForceStop()
        {
            if (Ongoing)
            {
                _cooldownRemaining = _cooldown;
            }
            _subattackIndex = 0;
            Ongoing = false;
            Done = true;
            Ready = _cooldownRemaining <= 0;
            _delayRemaining = 0;
        }

        /// <summary>
        /// Fires the given subattack directly. This skips the Ongoing and weapon-set checks and
        /// leaves the subattack index unchanged.
        /// </summary>
        public void ForceExecute(int subattack, SwingType swingType)
        {
            _currentSubattack = config.Subattacks[subattack];
            Trigger(swingType);
        }

        /// <summary>
        /// The delay and the cooldown are counted down by the same deltaTime, and during the delay
        /// the method returns early. Example: with a cooldown of 2 and ticks of 0.5, the remaining
        /// time goes 2, 1.5, 1, 0.5, 0, -0.5. The next tick clamps it to 0 and raises OnReady. An
        /// exact 0 is not below 0, so it needs one more tick.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if (_delayRemaining > 0)
            {
                _delayRemaining -= deltaTime;
                return;
            }
            if (!Ongoing)
            {
                if (_cooldownRemaining < 0)
                {
                    _cooldownRemaining = 0;
                    Ready = true;
                    OnReady.Invoke();
                }
                else
                {
                    _cooldownRemaining -= deltaTime;
                }
            }
            // Whatever the state of the cooldown, the completion check below still runs.
            if (Done)
            {
                return;
            }
            // Without an animation controller the began flag is never set. Only ForceStop or the
            // dead-owner case of OnAttackAnim then mark the attack Done.
            if (animationController == null || !animationController.IsAttacking)
            {
                if (_ownwerBeganAttacking)
                {
                    Ongoing = false;
                    Done = true;
                    OnAttackCompleted.Invoke();
                }
            }
            else if (!_ownwerBeganAttacking)
            {
                _ownwerBeganAttacking = true;
            }
        }

        /// <summary>
        /// Uses the subattack at the current index, which is the one the next swing event will
        /// fire. The effect is kept in _windupVFX so that the swing, death or stun can stop it.
        /// </summary>
        public virtual void OnAttackWindup()
        {
            if (!Ongoing)
            {
                return;
            }
            // The cast assumes that item attacks belong to an S_Player_Character.
            if (_createdFromItem && _attackIndex != (int)(owner as S_Player_Character).Inventory.CurrentWeaponSet)
            {
                return;
            }
            S_SubattackConfig subattack = config.Subattacks[_subattackIndex];
            if (subattack.WindupVFX != VFXEffect.None)
            {
                _windupVFX = S_VFXManager.GetFirstAvailable(subattack.WindupVFX);
                var attachableEffect = _windupVFX as S_VFX_AttachableEffect;
                Transform anchor = owner.CharacterVisuals?.GetVFXAnchor(attachableEffect.Anchor).transform;
                _windupVFX.Transform.SetParentAndSnap(anchor);
                attachableEffect.Play();
            }
            owner.OnWindup.Invoke();
        }

        /// <summary>
        /// If the owner is dead, the attack ends without firing. Otherwise the windup effect stops
        /// and the current subattack is fixed before the index advances. Example: with 3
        /// subattacks, the swings fire 0, 1 and 2, and the index then wraps back to 0.
        /// </summary>
        public virtual void OnAttackAnim(SwingType swingType)
        {
            if (!Ongoing)
            {
                return;
            }
            if (_createdFromItem && _attackIndex != (int)(owner as S_Player_Character).Inventory.CurrentWeaponSet)
            {
                return;
            }
            if (!owner.Alive)
            {
                Done = true;
                OnAttackCompleted.Invoke();
                return;
            }
            StopWindupVFX();
            _currentSubattack = config.Subattacks[_subattackIndex];
            IncrementSubattack();
            Trigger(swingType);
        }

        /// <summary>
        /// A subattack with a missile type always shoots from one unit above the owner and never
        /// sweeps. Otherwise a non-None swing type in the config replaces the one from the
        /// animation. Example: a config with AreaHit and an animation that sends SwingLeftToRight
        /// produces AreaHit. For an item attack with SwingLeftToRight in its config and Stab from
        /// the animation, the result is Stab. Swing types with no case here produce nothing.
        /// </summary>
        private void Trigger(SwingType swingType)
        {
            if (_currentSubattack.MissileType != MissileType.None)
            {
                OnAttackShoot(owner.transform.position + Vector3.up, _currentSubattack.MissileType);
                return;
            }
            SwingType subattackSwing = _currentSubattack.SwingType;
            if (_createdFromItem && (subattackSwing == SwingType.SwingLeftToRight || subattackSwing == SwingType.SwingRightToLeft))
            {
                subattackSwing = SwingType.None;
            }
            swingType = subattackSwing == SwingType.None ? swingType : _currentSubattack.SwingType;
            VFXEffect vfx = _currentSubattack.OverrideVFX;
            switch(swingType)
            {
                case SwingType.SwingRightToLeft:
                    {
                        OnAttackHit(Direction.CounterClockwise, vfx);
                        break;
                    }
                case SwingType.SwingLeftToRight:
                    {
                        OnAttackHit(Direction.Clockwise, vfx);
                        break;
                    }
                case SwingType.AreaHit:
                    {
                        OnAreaHit(vfx);
                        break;
                    }
                case SwingType.Stab:
                    {
                        OnAttackStab(vfx);
                        break;
                    }
                case SwingType.Shockwave:
                    {
                        OnAttackShockwave(vfx);
                        break;
                    }
            }
        }

        /// <summary>
        /// _windupVFX keeps pointing at the last effect after it stops.
        /// </summary>
        protected virtual void StopWindupVFX()
        {
            if (_windupVFX != null)
            {
                _windupVFX.Stop();
            }
        }

        /// <summary>
        /// The reach comes from the owner's current stats. The default SlashSweep effect can be
        /// replaced by an active attack-modifier buff through the ref argument before the effect is
        /// taken from the pool.
        /// </summary>
        public virtual S_AreaSweep OnAttackHit(Direction attackDirection, VFXEffect overrideVFX = VFXEffect.None, UnityAction<S_Character> OnHit = null)
        {
            S_AreaSweep sweep = S_CombatManager.GetAreaSweep();
            float attackRange = stats.CurrentAttackRange;
            sweep.Init(owner.transform, attackDirection, attackRange, 150.0f, 0.15f, owner);
            VFXEffect effectToUse = overrideVFX == VFXEffect.None ? VFXEffect.SlashSweep : overrideVFX;
            HookEventsToSweep(sweep, ref effectToUse, attackDirection);
            S_VFX_SlashEffect vfxSlashAttack = S_VFXManager.GetFirstAvailable(effectToUse) as S_VFX_SlashEffect;
            if (vfxSlashAttack != null)
            {
                vfxSlashAttack.transform.position = sweep.Origin + Vector3.up * 0.6f;
                sweep.AssignVFX(vfxSlashAttack);
                vfxSlashAttack.Play(attackDirection, attackRange, owner.IsPlayer);
            }
            return sweep;
        }

        /// <summary>
        /// The area is centred one unit in front of the owner. Listeners on OnAreaHitSpawned see
        /// the sweep before the damage listeners are attached.
        /// </summary>
        public virtual S_AreaGrow OnAreaHit(VFXEffect overrideVFX = VFXEffect.None, UnityAction<S_Character> OnHit = null)
        {
            S_AreaGrow sweep = S_CombatManager.GetAreaGrow();
            float attackRange = stats.CurrentAttackRange;
            sweep.Init(owner.transform.position + owner.transform.forward, 0f, attackRange, 0.3f, owner);
            owner.OnAreaHitSpawned?.Invoke(sweep);
            VFXEffect effectToUse = overrideVFX == VFXEffect.None ? VFXEffect.AreaStrike : overrideVFX;
            HookEventsToSweep(sweep, ref effectToUse, Direction.Forward);
            S_VFXManager.PlayEffect(effectToUse, sweep.Origin + Vector3.up * 0.2f, attackRange, owner.IsPlayer);
            return sweep;
        }

        /// <summary>
        /// Needs _currentSubattack, whose AreaOfEffect sets both the width and the height of the
        /// box, while the stats set its length. If the pooled effect is not an S_VFX_StabAttack, a
        /// plain effect plays instead.
        /// </summary>
        public virtual S_BoxSweep OnAttackStab(VFXEffect overrideVFX = VFXEffect.None, UnityAction<S_Character> OnHit = null)
        {
            S_BoxSweep sweep = S_CombatManager.GetBoxSweep();
            float width = _currentSubattack.AreaOfEffect;
            float range = stats.CurrentAttackRange;
            float timeToEnd = 0.3f;
            sweep.Init(owner.transform.position, owner.transform.forward, width, width, 0f, range, timeToEnd, owner);
            VFXEffect effectToUse = overrideVFX == VFXEffect.None ? VFXEffect.StabAttack : overrideVFX;
            HookEventsToSweep(sweep, ref effectToUse, Direction.Forward);
            var vfxTimed = S_VFXManager.GetFirstAvailable(effectToUse) as S_VFX_StabAttack;
            if (vfxTimed != null)
            {
                vfxTimed.SetAllied(owner.IsPlayer);
            }
            if (vfxTimed != null)
            {
                vfxTimed.Play(sweep.Origin + Vector3.up * 0.6f, owner.transform.forward, range, width, timeToEnd);
            }
            else
            {
                S_VFXManager.PlayEffect(effectToUse, sweep.Origin + Vector3.up * 0.6f, owner.transform.forward);
            }
            return sweep;
        }

        
        /// <summary>
        /// Sweeps forward from the owner. The effect plays only if the pooled object is an
        /// S_VFX_AreaStrike.
        /// </summary>
        public virtual S_AreaSweep OnAttackShockwave(VFXEffect overrideVFX = VFXEffect.None, UnityAction<S_Character> OnHit = null)
        {
            S_AreaSweep sweep = S_CombatManager.GetAreaSweep();
            float attackRange = stats.CurrentAttackRange;
            sweep.Init(owner.transform, Direction.Forward, attackRange, 50.0f, 0.15f, owner);
            VFXEffect effectToUse = overrideVFX == VFXEffect.None ? VFXEffect.SlashShockwave : overrideVFX;
            HookEventsToSweep(sweep, ref effectToUse, Direction.Forward);
            S_VFX_TimedEffect vfxTimed = S_VFXManager.GetFirstAvailable(effectToUse) as S_VFX_AreaStrike;
            if (vfxTimed != null)
            {
                vfxTimed.transform.position = sweep.Origin + Vector3.up * 0.6f;
                sweep.AssignVFX(vfxTimed);
                vfxTimed.Play(attackRange, owner.IsPlayer);
            }
            return sweep;
        }

        /// <summary>
        /// Needs _currentSubattack to be set. Every attack-modifier buff rewrites the effect in
        /// turn, and the caller sees the result through overrideVFX. The last such buff sets the
        /// owner skill, and any one of them adds the Skill flag.
        /// </summary>
        private void HookEventsToSweep(S_Sweep sweep, ref VFXEffect overrideVFX, Direction attackDirection, UnityAction<S_Character> OnHit = null)
        {
            VFXEffect slashVFX = overrideVFX == VFXEffect.None ? VFXEffect.SlashSweep : overrideVFX;
            SkillType ownerSkill = SkillType.None;
            DamageFlag flags = DamageFlag.Attack;
            foreach (var buff in owner.ActiveBuffs)
            {
                if (buff is S_AttackModifierBuffInstance attackBuff)
                {
                    slashVFX = attackBuff.ModifyAttackEffect(slashVFX);
                    overrideVFX = slashVFX;
                    ownerSkill = buff.OwnerSkill;
                    flags |= DamageFlag.Skill;
                }
            }
            S_DamageRange[] ranges = stats.CalculateAttackDamage(_currentSubattack.DamageRanges, flags);
            float pushback = stats.CalculateKnockbackForce(_currentSubattack.AttackPushbackForce);
            // One damage instance serves every target this swing hits; only its blood-splatter
            // data is replaced on each hit.
            S_Damage damageInstance = new S_Damage(owner, ranges, pushback, sweep.Origin, true, flags, ownerSkill);
            sweep.OnCharacterHit.AddListener((S_Character hitTarget) =>
            {
                if (attackDirection == Direction.Clockwise || attackDirection == Direction.CounterClockwise)
                {
                    Vector3 worldDirection = (hitTarget.transform.position - sweep.Origin).normalized;
                    worldDirection = Quaternion.Euler(0f, attackDirection == Direction.Clockwise ? 90f : -90f, 0f) * worldDirection;
                    damageInstance.BloodSplatterData = new BloodSplatterData()
                    {
                        WorldDirection = worldDirection,
                        IsDirectional = true
                    };
                }
                else if (attackDirection == Direction.None)
                {
                    damageInstance.BloodSplatterData = new BloodSplatterData()
                    {
                        IsDirectional = false
                    };
                }
                else if (attackDirection == Direction.Forward)
                {
                    Vector3 toTarget = (hitTarget.transform.position - owner.transform.position).normalized;
                    damageInstance.BloodSplatterData = new BloodSplatterData()
                    {
                        WorldDirection = toTarget,
                        IsDirectional = true
                    };
                }
                else if (attackDirection == Direction.Backward)
                {
                    Vector3 toTarget = (owner.transform.position - hitTarget.transform.position).normalized;
                    damageInstance.BloodSplatterData = new BloodSplatterData()
                    {
                        WorldDirection = toTarget,
                        IsDirectional = true
                    };
                }

                bool dealtDamage = hitTarget.TakeDamage(damageInstance, out bool _, out bool dodged, out bool blocked);
                // Buffs and the landed event need damage that was neither dodged nor blocked. A
                // dodge returns before the block check, so OnAttackBlocked is not raised in that
                // case.
                if (!dodged && !blocked && dealtDamage)
                {
                    if (_currentSubattack.BuffsAppliedOnHit != null)
                    {
                        foreach (SO_BaseBuff effect in _currentSubattack.BuffsAppliedOnHit)
                        {
                            effect.GetBuffInstance(SkillType.None, owner, hitTarget).ApplyBuff();
                        }
                    }
                    owner.OnAttackLanded.Invoke();
                    OnHit?.Invoke(hitTarget);
                }
                else
                {
                    if (dodged)
                    {
                        owner.OnAttackDodged.Invoke();
                        return;
                    }
                    if (blocked)
                    {
                        owner.OnAttackBlocked.Invoke();
                    }
                }
            });
            sweep.OnTargetHit.AddListener((ITarget target) =>
            {
                target.OnHit(owner, damageInstance.GetDominantType(), SkillType.None);
            });
            // Only non-player attacks shake the camera.
            if (!owner.IsPlayer)
            {
                S_CameraController.ShakeCameraAtLocation(sweep.Origin, _currentSubattack.ShakeIntensity, 1f);
            }
            // Raised once per swing when the listeners are attached, not once per hit.
            owner.OnAttack.Invoke();
        }

        /// <summary>
        /// DontFire still raises OnAttack and reports a null missile. Attack-modifier buffs can
        /// change the missile type before it is launched. An overriding target takes the place of
        /// the character the owner is facing.
        /// </summary>
        public virtual IMissile OnAttackShoot(Vector3 origin, MissileType missileType = MissileType.Arrow)
        {
            
            if (missileType == MissileType.DontFire)
            {
                owner.OnAttack.Invoke();
                OnMissileFired.Invoke(null);
                return null;
            }
            SkillType ownerSkill = SkillType.None;
            DamageFlag flags = DamageFlag.Attack | DamageFlag.Projectile;
            foreach (var buff in owner.ActiveBuffs)
            {
                if (buff is S_AttackModifierBuffInstance attackBuff)
                {
                    missileType = attackBuff.ModifyMissile(missileType);
                    ownerSkill = buff.OwnerSkill;
                    flags |= DamageFlag.Skill;
                }
            }
            S_DamageRange[] ranges = stats.CalculateAttackDamage(_currentSubattack.DamageRanges, flags);
            float pushback = stats.CalculateKnockbackForce(_currentSubattack.AttackPushbackForce);
            S_Damage damageInstance = new S_Damage(owner, ranges, pushback, owner.transform.position, true, flags, ownerSkill);
            Vector3 launchOrigin = origin;
            S_Character facingTarget = owner.FacingCharacter;
            if (_overridenTarget != null)
            {
                facingTarget = _overridenTarget;
            }
            switch (missileType)
            {
                case MissileType.ArcaneBomb:

                case MissileType.CausticBomb:

                case MissileType.ShadowBomb:

                case MissileType.LightningBomb:

                case MissileType.FireBomb:
                    {
                        // Bombs land on the target. With no target, they aim 5 units ahead, moved
                        // to the nearest NavMesh point within 20 units when one is found.
                        Vector3 aheadPosition = owner.transform.position + owner.transform.forward * 5f;
                        if (facingTarget != null)
                        {
                            aheadPosition = facingTarget.transform.position;
                        }
                        else
                        {
                            if (NavMesh.SamplePosition(aheadPosition, out NavMeshHit hit, 20f, NavMesh.AllAreas))
                            {
                                aheadPosition = hit.position;
                            }
                        }
                        var projectile = S_CombatManager.LaunchProjectile(missileType, launchOrigin, aheadPosition, _currentSubattack.AreaOfEffect, owner.IsPlayer) as S_Projectile;
                        owner.OnAttack.Invoke();
                        // The lambda reads _currentSubattack when the projectile lands, not when
                        // it is thrown.
                        projectile.OnLanded.AddListener((Vector3 point) =>
                        {
                            ProjectileImpact(point, _currentSubattack);
                        });
                        OnMissileFired.Invoke(projectile);
                        return projectile;
                    }
                default:
                    {
                        switch (missileType)
                        {
                            case MissileType.FireArrow:
                            case MissileType.BrutalArrow:
                            case MissileType.Arrow:
                                {
                                    // The origin passed in is used only for bombs. Arrows leave
                                    // from the left hand and every other missile from the right
                                    // hand.
                                    launchOrigin = owner.CharacterVisuals.LeftHand.position;
                                    break;
                                }
                            default:
                                {
                                    launchOrigin = owner.CharacterVisuals.RightHand.position;
                                    break;
                                }
                        }
                        IMissile missileInstace = null;
                        if(facingTarget)
                        {
                            damageInstance.BloodSplatterData = new BloodSplatterData(){ IsDirectional = false };
                            missileInstace = S_CombatManager.LaunchMissile(missileType, damageInstance, launchOrigin, facingTarget, owner.Collider, owner.Stats.CurrentAttackRange);
                        }
                        else
                        {
                            // With no target, the missile aims 20 units ahead and 2 up.
                            Vector3 focalPoint = owner.transform.position + owner.transform.forward * 20f + Vector3.up * 2f;
                            damageInstance.BloodSplatterData = new BloodSplatterData() { IsDirectional = false };
                            missileInstace = S_CombatManager.LaunchMissile(missileType, damageInstance, launchOrigin, focalPoint, owner.Collider, owner.Stats.CurrentAttackRange);
                        }
                        owner.OnAttack.Invoke();

                        if (missileInstace is S_Missile missile)
                        {
                            // Adds one listener per on-hit buff. Each one ignores a hit that has
                            // no character.
                            foreach (SO_BaseBuff buff in _currentSubattack.BuffsAppliedOnHit)
                            {
                                missile.OnHit.AddListener((S_Character target) =>
                                {
                                    if (target == null)
                                    {
                                        return;
                                    }
                                    buff.GetBuffInstance(SkillType.None, owner, target).ApplyBuff();
                                });
                            }
                            // The character that was struck is excluded from the follow-up area
                            // damage. Example: with an AreaOfEffect of 2 and a hit on a character,
                            // the area sweep is centred on that character and leaves them out.
                            // With no character, it is centred where the missile is.
                            missile.OnHit.AddListener((S_Character target) =>
                            {
                                if (target != null)
                                {
                                    _excludedTargets = new S_Character[] { target };
                                }
                                else
                                {
                                    _excludedTargets = null;
                                }
                                owner.OnAttackLanded.Invoke();
                                if (_currentSubattack.AreaOfEffect > 0.1f)
                                {
                                    Vector3 position = target != null ? target.transform.position : missile.Transform.position;
                                    DealAreaDamageWithAttack(position, _currentSubattack);
                                }
                            });
                        }
                        OnMissileFired.Invoke(missileInstace);
                        return missileInstace;
                    }
            }
        }

        /// <summary>
        /// Clears the exclusions first, so the blast of a landed bomb can hit anyone in its area.
        /// </summary>
        public void ProjectileImpact(Vector3 position, S_SubattackConfig subattack)
        {
            _excludedTargets = null;
            DealAreaDamageWithAttack(position, subattack);
            if (!owner.IsPlayer)
            {
                S_CameraController.ShakeCameraAtLocation(position, subattack.ShakeIntensity, 0.6f);
            }
        }

        /// <summary>
        /// The damage is calculated with the Attack and AreaOfEffect flags, and the radius is taken
        /// from subattack.AreaOfEffect. Buffs are applied to every character the sweep reports,
        /// whatever the outcome of the damage.
        /// </summary>
        public void DealAreaDamageWithAttack(Vector3 origin, S_SubattackConfig subattack)
        {
            float width = subattack.AreaOfEffect;
            S_AreaGrow sweep = S_CombatManager.GetAreaGrow();
            S_DamageRange[] ranges = stats.CalculateAttackDamage(subattack.DamageRanges, DamageFlag.Attack | DamageFlag.AreaOfEffect);
            float pushback = stats.CalculateKnockbackForce(subattack.AttackPushbackForce);
            // The damage is flagged as a skill rather than with the flags used to calculate it.
            S_Damage dmg = new S_Damage(owner, ranges, pushback, origin, true, DamageFlag.Skill);
            sweep.Init(origin, 0f, width, 0.3f, owner, dmg, _excludedTargets);
            sweep.OnCharacterHit.AddListener((S_Character target) =>
            {
                foreach (SO_BaseBuff effect in subattack.BuffsAppliedOnHit)
                {
                    effect.GetBuffInstance(SkillType.None, owner, target).ApplyBuff();
                }
            });
            sweep.OnTargetHit.AddListener((ITarget target) =>
            {
                target.OnHit(owner, dmg.GetDominantType(), SkillType.None);
            });
            VFXEffect vfx = subattack.OverrideVFX == VFXEffect.None ? VFXEffect.AreaStrike : subattack.OverrideVFX;
            // These missile types replace the effect even when the subattack sets OverrideVFX.
            // Example: a Fireball subattack with an override still plays FireNova.
            switch (subattack.MissileType)
            {
                case MissileType.ShadowBomb:
                    {
                        vfx = VFXEffect.ShadowNova;
                        break;
                    }
                case MissileType.MagicArrow:
                    {
                        vfx = VFXEffect.ArcaneNova;
                        break;
                    }
                case MissileType.Fireball:
                    {
                        vfx = VFXEffect.FireNova;
                        break;
                    }
                case MissileType.Frostbolt:
                    {
                        vfx = VFXEffect.FrostNova;
                        break;
                    }
                case MissileType.Lightningbolt:
                    {
                        vfx = VFXEffect.LightningNova;
                        break;
                    }
            }
            S_VFXManager.PlayEffect(vfx, sweep.Origin + Vector3.up * 0.2f, width, owner.IsPlayer);
        }

        /// <summary>
        /// Example: with 2 subattacks the index goes from 0 to 1, and then from 1 back to 0.
        /// </summary>
        private void IncrementSubattack()
        {
            _subattackIndex++;
            if (_subattackIndex >= config.Subattacks.Length)
            {
                _subattackIndex = 0;
                return;
            }
        }

        /// <summary>
        /// Passing null makes missiles aim at the character the owner is facing again.
        /// </summary>
        public void OverrideTarget(S_Character newTarget)
        {
            _overridenTarget = newTarget;
        }

        /// <summary>
        /// The same number serves as the animation index and, for item attacks, as the weapon set.
        /// </summary>
        public int Index => _attackIndex;
    }
}
