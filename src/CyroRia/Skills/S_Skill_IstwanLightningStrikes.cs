/*
 * Casts a travelling line of lightning strikes for an Istwan-type caster. DemandExecution starts
 * the lightning animation. Its buff event releases a nova around the caster, and its attack event
 * starts the run. During the run, Tick moves an unseen point forward from the caster at a fixed
 * speed and drops a growing damaging area each time the point has covered the configured spacing.
 * When the duration ends, the cooldown counts down, and the skill becomes ready again at zero.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Skills
{
    public class S_Skill_IstwanLightningStrikes : S_SkillInstance
    {
        #region Variables
        private S_DamageRange _damageRange;
        private S_DamageRange _novaDamageRange;

        private float _cooldown;
        private float _distanceBetweenStrikes;
        private float _movementSpeed;
        private float _duration;
        private float _area;

        /// <summary>
        /// Counts down from _cooldown. A value of 0 means no cooldown is running, which is also the
        /// starting value.
        /// </summary>
        private float _cooldownTimer;

        private bool _casting;
        /// <summary>
        /// _casting covers the time from the request to the attack event, and _active covers the
        /// strike run after it.
        /// </summary>
        private bool _active;
        private Vector3 _moveDir;
        private Vector3 _currentPosition;
        private float _timeRemaining;
        /// <summary>
        /// Distance since the last strike. Only the remainder past the spacing is kept, so the
        /// spacing stays even across ticks.
        /// </summary>
        private float _distTraveled;
        private AnimationCurve _areaOverTime;
        #endregion

        public S_Skill_IstwanLightningStrikes(S_Character character, SO_SkillConfig_IstwanLightningStrikes config, int desiredLevel = 1) : base(character, config, desiredLevel)
        {
            _damageRange = config.Damage;
            _novaDamageRange = config.NovaDamage;
            _cooldown = config.Cooldown;
            _distanceBetweenStrikes = config.DistanceBetweenStrikes;
            _movementSpeed = config.MovementSpeed;
            _duration = config.Duration;
            _areaOverTime = config.AreaOverTime;
            _area = config.AreaOfEffect;

            SetIsReady(true);
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnLightningAttack.AddListener(OnSpellCast);
            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnLightningBuff.AddListener(OnLightningBuff);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnLightningAttack.RemoveListener(OnSpellCast);
            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnLightningBuff.RemoveListener(OnLightningBuff);
        }

        public override void DemandExecution()
        {
            if (_casting)
            {
                return;
            }

            if (!IsReady)
            {
                return;
            }

            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).StartLightningAttack();
            SetIsReady(false);
            _casting = true;
        }

        private void OnLightningBuff()
        {
            //Play Nova VFX
            S_VFXManager.PlayEffect(VFXEffect.LightningNova, OwnerCharacter.transform.position, 4f, OwnerCharacter.IsPlayer);
            S_VFXManager.PlayEffect(VFXEffect.WindfurySpammable, OwnerCharacter.transform.position, 3f, OwnerCharacter.IsPlayer);

            //Spawn Crackling Nova
            S_AreaGrow novaArea = S_CombatManager.GetAreaGrow();

            // The nova damage origin is the caster, where Init places the area.
            DamageFlag novaFlags = DamageFlag.Skill;
            S_DamageRange[] novaRanges = OwnerCharacter.Stats.ScaleDamageWithStats(_novaDamageRange, false, novaFlags);
            S_Damage novaDamage = new S_Damage(OwnerCharacter, novaRanges, 0f, OwnerCharacter.transform.position, false, novaFlags, SkillType);
            novaArea.Init(OwnerCharacter.transform.position, 0f, 3f, 0.1f, OwnerCharacter, novaDamage);
        }

        private void OnSpellCast()
        {
            _casting = false;
            _active = true;

            _timeRemaining = _duration;
            _distTraveled = 0f;

            // The path starts 2 units ahead of the caster and keeps the facing direction captured
            // here, so turning later does not bend it.
            _currentPosition = OwnerCharacter.transform.position;
            _moveDir = OwnerCharacter.transform.forward;
            _currentPosition += _moveDir * 2f;

            S_VFX_AreaStrike vfx = S_VFXManager.GetFirstAvailable(VFXEffect.SlashShockwave) as S_VFX_AreaStrike;
            if (vfx != null)
            {
                vfx.transform.position = OwnerCharacter.transform.position + Vector3.up * 0.6f;
                vfx.transform.forward = _moveDir;
                // If no effect is available, the run still starts without it.
                vfx.Play(16f, OwnerCharacter.IsPlayer);
            }

            SetInUse(true);
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            if (_active)
            {
                if (_timeRemaining > 0)
                {
                    //Move 
                    _timeRemaining -= timeDelta;
                    Vector3 displacement = _moveDir * _movementSpeed * timeDelta;
                    _currentPosition += displacement;
                    _distTraveled += (_movementSpeed * timeDelta);

                    //Check for dist between remaining
                    if (_distTraveled >= _distanceBetweenStrikes)
                    {
                        _distTraveled -= _distanceBetweenStrikes;

                        //Play VFX for bolt
                        //Deal Damage
                        Vector3 strikePosition = _currentPosition + Vector3.ProjectOnPlane(Random.onUnitSphere * 1f, Vector3.up);
                        // _duration - _timeRemaining is the number of seconds since the run began.
                        // The curve value at that time is added to the base area, so the strikes
                        // grow over the run.
                        float aoe = _area + _areaOverTime.Evaluate(_duration - _timeRemaining);

                        S_VFXManager.PlayEffect(VFXEffect.WindfurySpammable, strikePosition, aoe, OwnerCharacter.IsPlayer);

                        S_AreaGrow areaGrow = S_CombatManager.GetAreaGrow();
                        DamageFlag flags = DamageFlag.Skill;
                        // Damage is scaled by stats anew for each strike, so stat changes during
                        // the run take effect.
                        S_DamageRange[] scaledRanges = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, flags);
                        S_Damage damage = new S_Damage(OwnerCharacter, scaledRanges, 0f, strikePosition, false, flags, SkillType);
                        areaGrow.Init(strikePosition, 0f, aoe, 0.25f, OwnerCharacter, damage);
                    }

                    // The cooldown only starts when the run ends, so a full cycle is the cast time
                    // plus the duration plus the cooldown.
                    if (_timeRemaining <= 0)
                    {
                        _timeRemaining = 0f;
                        _active = false;
                        _cooldownTimer = _cooldown;
                    }
                }
            }
            else if (_cooldownTimer > 0)
            {
                // This branch is reached only outside a run. Readiness is restored once, when the
                // timer reaches 0.
                _cooldownTimer -= timeDelta;
                if (_cooldownTimer <= 0)
                {
                    _cooldownTimer = 0f;
                    SetIsReady(true);
                }
            }
        }
    }
}
