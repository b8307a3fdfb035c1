/*
 * Runs a staged leap skill for a caster whose animation controller is the Istwan type. A request
 * applies a buff and starts the fly animation, and animation events drive the rest: the air-buff
 * event summons a fan of spear missiles, take-off releases a damaging area and hands the body to a
 * curve-driven kinematic flight, and landing restores physics. The attack-anim event then ends the
 * cast and starts launching the held spears one at a time at the faced character. Tick arranges
 * the spears during flight, fires them afterwards and runs the cooldown, while FixedTick moves and
 * turns the body. The flags _casting, _flying and _attacking carry state between these callbacks.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Skills
{
    public class S_Skill_IstwanHolyJump : S_SkillInstance
    {
        #region Variables
        /// <summary>
        /// Damage for each spear and its burst. The nova range is used once, at take-off. Both are
        /// scaled by the owner's stats each time they are used, not here.
        /// </summary>
        private S_DamageRange _damageRange;
        private S_DamageRange _novaDamageRange;
        private float _cooldown;
        private float _cooldownTimer;
        private SO_BaseBuff _buff;
        private float _jumpTimer;
        private bool _flying;
        private Vector3 _flyingStartPosition;
        private AnimationCurve _jumpCurve;
        private bool _casting;
        private bool _attacking;
        private S_BaseBuffInstance _buffInstance;
        /// <summary>
        /// Spears held by the caster that have not yet been launched or hit. Its capacity of 5
        /// matches the fan slots. Launching takes index 0, and removal on hit keeps a spear from
        /// being launched later.
        /// </summary>
        private List<S_Missile> _activeSpears;

        /// <summary>
        /// Holds one target point per fan slot, slots 0 to 4. When fewer than five spears remain,
        /// they fill the highest slots, so the survivors keep their places in the fan.
        /// </summary>
        private Vector3[] _missileDesiredPositions;
        /// <summary>
        /// Countdown between launches after landing. Any positive value also marks a volley in
        /// progress. It is set to 0 before the last launch, so the firing branch stops.
        /// </summary>
        float _spearFireInterval;
        IPoolableVFX _vfxAura;
        #endregion

        #region Life Cycle
        public S_Skill_IstwanHolyJump(S_Character character, SO_SkillConfig_IstwanHolyJump config, int desiredLevel = 1) : base(character, config, desiredLevel)
        {
            _cooldown = config.Cooldown;
            _buff = config.BuffWhenFlying;
            // Starting the timer at the full cooldown, together with SetIsReady(true), makes the
            // skill usable at once.
            _cooldownTimer = _cooldown;
            _jumpCurve = config.FlyCurve;

            _damageRange = config.Damage.Clone();
            _novaDamageRange = config.NovaDamage.Clone();

            SetIsReady(true);

            _activeSpears = new List<S_Missile>(5);
            _missileDesiredPositions = new Vector3[5];
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnAirBuff.AddListener(OnAirBuff);
            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnTakeOff.AddListener(OnTakeOff);
            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnBeginLanding.AddListener(OnBeginLanding);

            OwnerCharacter.AnimationController.OnAttackAnim.AddListener(OnAreaHit);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnAirBuff.RemoveListener(OnAirBuff);
            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnTakeOff.RemoveListener(OnTakeOff);
            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).OnBeginLanding.RemoveListener(OnBeginLanding);

            OwnerCharacter.AnimationController.OnAttackAnim.RemoveListener(OnAreaHit);

            // Held spears are disabled so that none stays hovering once this skill stops
            // listening.
            foreach (S_Missile spear in _activeSpears)
            {
                spear.Disable();
            }
            _activeSpears.Clear();
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            int missilesRemaining = _activeSpears.Count;

            if (_flying)
            {
                if (_vfxAura != null)
                {
                    _vfxAura.Transform.forward = OwnerCharacter.transform.forward;
                }

                // In the fan, slot t runs 0, 0.2, ... 0.8, so the angle about the forward axis is
                // -90, -54, -18, 18 and 54 degrees, and each spear sits 2.5 units from the chest.
                // For example, with 3 spears left, i = 0..2 gives t = 0.4, 0.6 and 0.8, which are
                // slots 2 to 4.
                float angle = -90f;
                float angle2 = -angle;
                for (int i = 0; i < missilesRemaining; i++)
                {
                    float t = (((float)i) + (5f - missilesRemaining)) / 5f;
                    Vector3 desiredPos = OwnerCharacter.Chest.position + (Quaternion.AngleAxis(Mathf.Lerp(angle, angle2, t), OwnerCharacter.ForwardDirection) * Vector3.up) * 2.5f;

                    _missileDesiredPositions[i + (5 - missilesRemaining)] = desiredPos;

                }

                for (int i = 0; i < missilesRemaining; i++)
                {
                    // Positions and rotations ease toward their targets at Time.deltaTime * 5
                    // rather than snapping, so spears glide into new slots as the fan shrinks.
                    _activeSpears[i].transform.position = Vector3.Lerp(_activeSpears[i].transform.position, _missileDesiredPositions[i + (5 - missilesRemaining)], Time.deltaTime * 5f);
                    _activeSpears[i].transform.rotation = Quaternion.Lerp(_activeSpears[i].transform.rotation, Quaternion.LookRotation(OwnerCharacter.ForwardDirection), Time.deltaTime * 5f);
                }
                // Returning here means the cooldown does not advance while flying.
                return;
            }
            else if (_spearFireInterval > 0 && missilesRemaining > 0)
            {
                // With no faced character, the launch countdown pauses and the cooldown does not
                // advance either.
                if (OwnerCharacter.FacingCharacter == null)
                {
                    return;
                }

                _spearFireInterval -= timeDelta;

                if (_spearFireInterval < 0f)
                {
                    // After the last spear, the interval stays 0, which fails the > 0 test and
                    // ends the volley. Otherwise launches come 0.5 seconds apart, so five spears
                    // go out at roughly 0.5, 1.0, 1.5, 2.0 and 2.5 seconds after the area hit.
                    if (missilesRemaining == 1)
                    {
                        _spearFireInterval = 0f;
                    }
                    else
                    {
                        _spearFireInterval = 0.5f;
                    }

                    // The chain count is the ProjectilesChain stat rounded to the nearest integer.
                    // The damage origin is moved to the spear's current fan position before
                    // launch.
                    int numChains = Mathf.RoundToInt(OwnerCharacter.Stats.GetStatAmount(StatType.ProjectilesChain));
                    S_Missile missile = _activeSpears[0];
                    missile.Damage.DamageOrigin = missile.transform.position;
                    missile.Launch(missile.transform.position, OwnerCharacter.FacingCharacter, OwnerCharacter.Collider, numChains);
                    _activeSpears.RemoveAt(0);
                }
            }

            if (!IsReady)
            {
                // The cooldown counts up from 0, which DemandExecution sets, until it reaches
                // _cooldown.
                _cooldownTimer += timeDelta;

                if (_cooldownTimer >= _cooldown)
                {
                    SetIsReady(true);
                }
            }
        }

        public override void FixedTick(float fixedTimeDelta)
        {
            base.FixedTick(fixedTimeDelta);

            if (_flying)
            {
                _jumpTimer += fixedTimeDelta;
                // Height is an absolute offset from the take-off point, read from the curve at the
                // elapsed time rather than built up from velocity. The body therefore follows the
                // curve exactly while kinematic.
                OwnerCharacter.transform.position = _flyingStartPosition + (Vector3.up * _jumpCurve.Evaluate(_jumpTimer));

                // Facing targets the player character, flattened onto the horizontal plane so the
                // body only turns about the vertical axis.
                Vector3 desiredFacingDirection = S_Player_Character.instance.transform.position - OwnerCharacter.transform.position;
                desiredFacingDirection = Vector3.ProjectOnPlane(desiredFacingDirection, Vector3.up).normalized;
                OwnerCharacter.RotateTowards(desiredFacingDirection);
            }

            if (_attacking)
            {
                // Between landing and the area hit, the owner is forced grounded on every physics
                // step.
                OwnerCharacter.OverrideGrounded(true);
            }
        }

        public override void DemandExecution()
        {
            // The request is refused while a cast is under way or while the animation controller
            // reports uncontrollable.
            if (_casting || OwnerCharacter.AnimationController.IsUncontrollable)
            {
                return;
            }

            // The buff instance is kept so that OnAreaHit can remove it when the cast ends.
            _buffInstance = _buff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
            _buffInstance.ApplyBuff();

            (OwnerCharacter.AnimationController as S_AnimationController_Istwan).StartFlying();

            _casting = true;
            SetIsReady(false);
            // Resetting the timer here starts the cooldown at cast start, though Tick pauses it
            // during flight.
            _cooldownTimer = 0f;
        }
        #endregion

        private void OnAirBuff()
        {
            _vfxAura = S_VFXManager.PlayEffect(VFXEffect.IstwanAura, OwnerCharacter.Chest.position, OwnerCharacter.ForwardDirection);

            //give me 5 spears until the active count is 5
            while (_activeSpears.Count < 5)
            {
                // The loop tops the list up to five, so spears left over from an earlier cast
                // count toward the five.
                S_Missile newSpear = S_CombatManager.SpawnMissileAtLocation(MissileType.IstwanBolt, OwnerCharacter.Overhead.position, OwnerCharacter.ForwardDirection, null, OwnerCharacter.Collider) as S_Missile;

                // Each spear gets its own S_Damage, scaled by the stats at summon time. The same
                // instance is reused for the burst if the spear lands.
                DamageFlag flags = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;
                S_DamageRange[] scaledRanges = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, flags);
                S_Damage damageInst = new S_Damage(OwnerCharacter, scaledRanges, 0f, OwnerCharacter.transform.position, false, flags, SkillType);

                newSpear.SetDamage(damageInst);

                // The closure keeps this spear and its damage. Hits on the owner are ignored. Any
                // other hit removes the spear from the held list, and a null target also makes a
                // 2.5 radius burst where the spear is.
                newSpear.OnHit.AddListener((S_Character hitTarget) =>
                {
                    if (hitTarget == OwnerCharacter)
                    {
                        return;
                    }

                    if (_activeSpears.Contains(newSpear))
                    {
                        _activeSpears.Remove(newSpear);
                    }

                    if (hitTarget == null)
                    {
                        S_VFXManager.PlayEffect(VFXEffect.Windfury, newSpear.transform.position, 2.5f, OwnerCharacter.IsPlayer);

                        S_AreaGrow areaGrow = S_CombatManager.GetAreaGrow();
                        areaGrow.Init(newSpear.transform.position, 0f, 2.5f, 0.1f, OwnerCharacter, damageInst);
                    }
                });

                _activeSpears.Add(newSpear);
            }
        }

        private void OnTakeOff()
        {
            //Play Nova VFX
            S_VFXManager.PlayEffect(VFXEffect.LightningNova, OwnerCharacter.transform.position, 4f, OwnerCharacter.IsPlayer);

            //Spawn Crackling Nova
            S_AreaGrow novaArea = S_CombatManager.GetAreaGrow();

            DamageFlag novaFlags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            S_DamageRange[] novaRanges = OwnerCharacter.Stats.ScaleDamageWithStats(_novaDamageRange, false, novaFlags);
            S_Damage novaDamage = new S_Damage(OwnerCharacter, novaRanges, 0f, OwnerCharacter.transform.position, false, novaFlags, SkillType);
            novaArea.Init(OwnerCharacter.transform.position, 0f, 3f, 0.1f, OwnerCharacter, novaDamage);

            // _flyingStartPosition anchors the curve in FixedTick. A kinematic rigidbody keeps
            // physics from pulling against the scripted height.
            _flying = true;
            _jumpTimer = 0f;
            _flyingStartPosition = OwnerCharacter.transform.position;

            OwnerCharacter.Rigidbody.isKinematic = true;
        }

        private void OnBeginLanding()
        {
            _flying = false;

            OwnerCharacter.Rigidbody.isKinematic = false;

            OwnerCharacter.AllowSoftLanding();

            // _attacking keeps the owner forced grounded in FixedTick until OnAreaHit. Clearing
            // _vfxAura stops Tick from turning the aura.
            _attacking = true;
            _vfxAura = null;

            EnemyCharacter.OverrideAttackIndex(2);
        }

        private void OnAreaHit(SwingType swingType)
        {
            // OnAttackAnim may fire for other attacks, and the _casting guard limits this handler
            // to the end of this skill's cast.
            if (!_casting)
            {
                return;
            }

            _attacking = false;
            _casting = false;

            // Starting the countdown here begins the spear volley after landing.
            _spearFireInterval = 0.5f;

            if (_buffInstance != null)
            {
                _buffInstance.RemoveBuff();
            }

            OwnerCharacter.Stats.GetAttack(1).ForceExecute(0, SwingType.AreaHit);
        }
    }
}
