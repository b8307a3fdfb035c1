/*
 * An active skill that fires an orb on input and can later recall it, and that can also throw
 * missiles when the owner deals damage. When the skill is ready, input launches a box sweep from
 * one unit above the owner, pointed at the faced enemy or straight ahead, and gives it an orb VFX.
 * Pressing again while the orb lives either stops it or recalls it. A recall replaces the sweep
 * with one heading back toward the owner and releases a pulse area at the orb. While ready, direct
 * damage the owner deals can proc a missile. Tick drives the cooldown, readiness and the orb's
 * Charge value.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.VFX;
using CyroRia.Combat;
using System.Collections.Generic;
using CyroRia.PlayerInput;
using CyroRia.Stats;
using UnityEngine.Events;
using TMPro;
using System;

namespace CyroRia.Skills {
    public class S_Skill_PulsarOrb : S_SkillInstance, IDurable {
        private MissileType _missileType;
        private VFXEffect _orbVFX;
        private VFXEffect _pulseVFX;
        private float _cooldown;
        private S_DamageRange _missileDamage;
        private S_DamageRange _missileDamagePerLevel;
        private S_DamageRange _pulsarContactDamage;
        private S_DamageRange _pulsarContactDamagePerLevel;
        private S_DamageRange _pulseDamage;

        private S_DamageRange _pulseDamagePerLevel;
        private float _pulsarBaseDuration;

        /// <summary>
        /// Orb lifetime value: _pulsarBaseDuration times the IncreasedSkillDuration multiplier. It
        /// is refreshed in the constructor and at each launch, but not on recall.
        /// </summary>
        private float _pulsarDuration;
        /// <summary>
        /// Period of the charge cycle; _timeSinceLastPulse wraps back by this amount in Tick.
        /// </summary>
        private float _pulsarTickDuration;

        /// <summary>
        /// Counts up from 0 after a launch; the skill is ready once it reaches _cooldown.
        /// </summary>
        private float _cooldownTimer;
        private float _procChance;

        private float _timeSinceLastPulse;
        /// <summary>
        /// Sampled each Tick with the time since the last pulse to shape the orb's Charge value.
        /// </summary>
        private AnimationCurve _chargeCurve;

        /// <summary>
        /// Name of the float parameter read and written on the orb's S_VFX_StoppableEffect.
        /// </summary>
        private const string CHARGE = "Charge";


        /// <summary>
        /// Non-null only while an orb is alive; OnOrbFinished clears it, and OnUseOffhand checks it
        /// to choose between recall and launch.
        /// </summary>
        private S_BoxSweep _boxSweep;

        /// <summary>
        /// Advanced in Tick only while an orb exists; set to 0 at launch.
        /// </summary>
        private float _timeSinceLastRecall;

        public override bool IsActiveSkill => true;
        public S_Skill_PulsarOrb(S_Character character, SO_SkillConfig_PulsarOrb config, int desiredLevel) : base(character, config, desiredLevel) {
            _missileType = config.MissileType;
            _orbVFX = config.OrbVFX;
            _pulseVFX = config.PulseVFX;
            _cooldown = config.Cooldown;
            _missileDamage = config.MissileDamage;
            _missileDamagePerLevel = config.MissileDamagePerLevel;

            // The recall pulse and the orb contact both start from the config's
            // PulsarContactDamage values, but they are kept in separate fields.
            _pulsarContactDamage = _pulseDamage = config.PulsarContactDamage;
            _pulsarContactDamagePerLevel = _pulseDamagePerLevel = config.PulsarContactDamagePerLevel;

            _pulsarBaseDuration = config.PulsarDuration;
            _pulsarTickDuration = config.PulsarTickDuration;

            _procChance = config.ProcChance;
            _cooldownTimer = 0f;

            _chargeCurve = config.ChargeCurve;

            // Called here so _pulsarDuration holds a value before the first launch; with no owner
            // it falls back to the base duration.
            CalculateDurability();
        }


        public override void SubscribeActions() {
            base.SubscribeActions();
            OwnerCharacter.OnDamageDealt.AddListener(OnDamageDealt);
            // The same handler serves both recall and launch; UnsubscribeActions must remove
            // exactly these two subscriptions.
            S_InputManager.IngameContext.UseActiveSkill.performed += OnUseOffhand;
        }

        public override void UnsubscribeActions() {
            base.UnsubscribeActions();
            OwnerCharacter.OnDamageDealt.RemoveListener(OnDamageDealt);
            S_InputManager.IngameContext.UseActiveSkill.performed -= OnUseOffhand;
        }

        private void OnUseOffhand(UnityEngine.InputSystem.InputAction.CallbackContext callback) {
            if(_boxSweep != null) {
                // Recall needs at least 0.25 s since launch and a Charge of at least 0.75;
                // otherwise the orb is just stopped. Charge is min(max(0.25, t*2), curve). For
                // example, at t = 0.3 s the first term is 0.6, so the orb stops whatever the curve
                // gives.
                if(_timeSinceLastRecall < 0.25f || (_boxSweep.AssignedVFX as S_VFX_StoppableEffect).GetFloat(CHARGE) < 0.75f) {
                    _boxSweep.Stop();
                    return;
                }
                // The orb visual is detached from the old sweep before Stop and handed to the new
                // sweep below, so the same effect continues on the return trip.
                IPoolableVFX cache = _boxSweep.AssignedVFX;
                _boxSweep.AssignVFX(null);
                
                // Aims from the orb toward a point one unit above the owner's position, matching
                // the height the orb was launched from.
                Vector3 toCharacter = ((OwnerCharacter.transform.position + Vector3.up) - _boxSweep.CurrentPosition).normalized;
                
                Vector3 direction = toCharacter.normalized;

                int level = (OwnerCharacter.Stats as S_StatsController_Player).Level;
                DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;
                S_DamageRange areaDamage = _pulsarContactDamage + _pulsarContactDamagePerLevel * level;
                S_DamageRange[] areaDamages = OwnerCharacter.Stats.ScaleDamageWithStats(areaDamage, false, damageFlags);
                S_Damage areaDamageInstance = new S_Damage(OwnerCharacter, areaDamages, 0f, OwnerCharacter.transform.position, false, damageFlags, SkillType);
                // The listener is removed before Stop, in case the old sweep finishing would null
                // _boxSweep after it has been replaced with the new sweep.
                _boxSweep.OnFinished.RemoveListener(OnOrbFinished);
                Vector3 orbPosition = _boxSweep.CurrentPosition;
                _boxSweep.Stop();
                _boxSweep = S_CombatManager.GetBoxSweep();
                // The new sweep uses the same sizes and duration arguments as a launch, but it
                // starts at the orb's current position.
                _boxSweep.Init(orbPosition, direction, 3f, 3f, 0f, _pulsarDuration * 5f, _pulsarDuration, OwnerCharacter, areaDamageInstance);
                _boxSweep.AssignVFX(cache);
                // Restarts the charge curve so the returning orb's Charge begins a fresh cycle.
                _timeSinceLastPulse = 0f;
                _boxSweep.OnFinished.AddListener(OnOrbFinished);

                // The pulse visual and the area grow below both use 5.5 as their size at the orb
                // position.
                S_VFXManager.PlayEffect(_pulseVFX, orbPosition, 5.5f, OwnerCharacter.IsPlayer);

                S_AreaGrow areaGrow = S_CombatManager.GetAreaGrow();
                // Pulse damage drops the AreaOfEffect flag that the contact damage carries, so
                // stat scaling treats it differently.
                damageFlags = DamageFlag.Skill | DamageFlag.Projectile;
                areaDamage = _pulseDamage + _pulseDamagePerLevel * level;
                areaDamages = OwnerCharacter.Stats.ScaleDamageWithStats(areaDamage, false, damageFlags);
                areaDamageInstance = new S_Damage(OwnerCharacter, areaDamages, 0f, orbPosition, false, damageFlags, SkillType);
                areaGrow.Init(orbPosition, 0f, 5.5f, 0.25f, OwnerCharacter, areaDamageInstance);
                return;
            }
            // Launch path: it runs only when no orb exists and the cooldown has finished.
            if(IsReady) {
                _timeSinceLastRecall = 0f;
                SetIsReady(false);
                _cooldownTimer = 0f;
                // Recomputed now so a changed IncreasedSkillDuration stat applies to this orb.
                CalculateDurability();

                // Direction defaults to the owner's facing. With a faced character it is the
                // unflattened unit vector toward that character.
                Vector3 targetPosition = OwnerCharacter.transform.forward;
                if(OwnerCharacter.FacingCharacter != null) {
                    targetPosition = (OwnerCharacter.FacingCharacter.transform.position - OwnerCharacter.transform.position).normalized;
                }
                int level = (OwnerCharacter.Stats as S_StatsController_Player).Level;
                DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;
                S_DamageRange areaDamage = _pulsarContactDamage + _pulsarContactDamagePerLevel * level;
                S_DamageRange[] areaDamages = OwnerCharacter.Stats.ScaleDamageWithStats(areaDamage, false, damageFlags);
                S_Damage areaDamageInstance = new S_Damage(OwnerCharacter, areaDamages, 0f, OwnerCharacter.transform.position, false, damageFlags, SkillType);
                _boxSweep = S_CombatManager.GetBoxSweep();

                Vector3 position = OwnerCharacter.transform.position + Vector3.up;
                _boxSweep.Init(position, targetPosition, 3f, 3f, 0f, _pulsarDuration * 5f, _pulsarDuration, OwnerCharacter, areaDamageInstance);

                IPoolableVFX vfx = S_VFXManager.PlayEffect(_orbVFX, position);
                _boxSweep.AssignVFX(vfx);

                _timeSinceLastPulse = 0f;
                (vfx as S_VFX_StoppableEffect).SetFloat(CHARGE, 0.5f);
                _boxSweep.OnFinished.AddListener(OnOrbFinished);
            }
        }


        /// <summary>
        /// Fired by the sweep when it ends, which makes the next input a launch rather than a
        /// recall.
        /// </summary>
        private void OnOrbFinished() {
            _boxSweep = null;
        }
        /// <summary>
        /// The cooldown advances by CalculateTimeDelta, but the orb timers use the raw timeDelta.
        /// Readiness is set both ways every tick, so it follows the timer.
        /// </summary>
        public override void Tick(float timeDelta) {
            base.Tick(timeDelta);

            _cooldownTimer += CalculateTimeDelta(timeDelta);
            // Fill ratio: 2 s into a 4 s cooldown gives 0.5. It can exceed 1 once the cooldown is
            // done.
            SetFillAmount(_cooldownTimer / _cooldown);
            if(_cooldownTimer >= _cooldown) {
                SetIsReady(true);
            } else {
                SetIsReady(false);
            }
            if(_boxSweep != null) {
                _timeSinceLastRecall += timeDelta;
                _timeSinceLastPulse += timeDelta;
                // Subtracting rather than zeroing keeps the overshoot. With a 1.0 s tick, 1.05 s
                // becomes 0.05 s.
                if(_timeSinceLastPulse >= _pulsarTickDuration) {
                    _timeSinceLastPulse -= _pulsarTickDuration;
                }
                (_boxSweep.AssignedVFX as S_VFX_StoppableEffect).SetFloat(CHARGE, Mathf.Min(Mathf.Max(0.25f, _timeSinceLastRecall * 2f), _chargeCurve.Evaluate(_timeSinceLastPulse)));
            }
        }

        /// <summary>
        /// Missile proc on damage dealt. It only works while the skill is ready, so an active
        /// cooldown blocks procs.
        /// </summary>
        private void OnDamageDealt(S_Damage damageInstance, S_Character target, float amount) {
            if(!IsReady) {
                return;
            }
            if(target == OwnerCharacter) {
                return;
            }

            // Missiles are flagged OnHit, so their own hits are filtered out here and cannot chain
            // more missiles. DoT and reflected damage are excluded too.
            if((damageInstance.Flags & (DamageFlag.Dot | DamageFlag.Reflected | DamageFlag.OnHit)) != 0) {
                return;
            }
            if(OwnerCharacter.Stats.ShouldProc(_procChance)) {
                FireMissile(target);

                // Marks the skill in use whenever a missile is fired.
                SetInUse(true);
            }
        }


        /// <summary>
        /// The target argument is only null-checked. The missile picks a random enemy within 13
        /// units, plus the faced character if it is not already in that set.
        /// </summary>
        public void FireMissile(S_Character target) {
            if(target == null) {
                return;
            }

            Transform missileCachedTransform = OwnerCharacter.transform;

            S_Character[] possibleTargets = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, 13f);

            if(OwnerCharacter.FacingCharacter != null && !possibleTargets.Contains(OwnerCharacter.FacingCharacter)) {
                List<S_Character> list = new List<S_Character>(possibleTargets);
                list.Add(OwnerCharacter.FacingCharacter);
                possibleTargets = list.ToArray();
            }
            

            // With no candidates, nothing is launched.
            if(possibleTargets.Length == 0) {
                return;
            }

            int level = (OwnerCharacter.Stats as S_StatsController_Player).Level;

            Vector3 origin = missileCachedTransform.position + Vector3.up;
            // Launches behind the owner, turned a random -40 to 40 degrees about the vertical
            // axis.
            Vector3 direction = Quaternion.Euler(0f, UnityEngine.Random.Range(-40f, 40f), 0f) * -missileCachedTransform.forward;

            DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.OnHit;
            S_DamageRange areaDamage = _missileDamage + _missileDamagePerLevel * level;
            S_DamageRange[] areaDamages = OwnerCharacter.Stats.ScaleDamageWithStats(areaDamage, false, damageFlags);
            S_Damage areaDamageInstance = new S_Damage(OwnerCharacter, areaDamages, 0f, missileCachedTransform.position, false, damageFlags, SkillType);
            S_Missile missile = S_CombatManager.LaunchMissile(_missileType, areaDamageInstance, origin, possibleTargets.GetRandomItem(), OwnerCharacter.Collider, OwnerCharacter.Stats.CurrentAttackRange) as S_Missile;
            missile.transform.forward = direction * 5f;
            // The missile's forward and initial velocity (speed 20) follow that backward
            // direction.
            missile.RB.linearVelocity = direction * 20f;
        }

        /// <summary>
        /// Owner-less instances use the base duration unscaled; otherwise the
        /// IncreasedSkillDuration multiplier applies.
        /// </summary>
        public void CalculateDurability() {
            if(OwnerCharacter == null) {
                _pulsarDuration = _pulsarBaseDuration;
                return;
            }
            _pulsarDuration = _pulsarBaseDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }

        /// <summary>
        /// Returns four strings in the order cooldown, missile damage, contact damage, proc chance.
        /// Without bonuses or an owner these are raw config values, with no per-level growth.
        /// </summary>
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses) {
            if(!includeBonuses || OwnerCharacter == null) {
                return new string[] {
                    $"{string.Format("UI/SkillDurationDisplay".GetTranslation(), _cooldown.FormatDecimalValue().ToString()).ColorToNewLevel()}",
                    $"{_missileDamage.ToStringWithDamageType().ColorToNewLevel()}",
                    $"{_pulsarContactDamage.ToStringWithDamageType().ColorToNewLevel()}",
                    $"{_procChance.FormatStringPercentage()}".ColorToNewLevel()
                };
            }

            string[] values = new string[4];
            int level = (OwnerCharacter.Stats as S_StatsController_Player).Level;
            values[0] = $"{string.Format("UI/SkillDurationDisplay".GetTranslation(), CalculateCooldown(_cooldown).FormatDecimalValue().ToString()).ColorToNewLevel()}";
            // Level growth is applied before the damage-type multiplier. For example, base 10 plus
            // 2 per level at level 5 gives 20, which is then multiplied.
            S_DamageRange damageRange = (_missileDamage + _missileDamagePerLevel * level) * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_missileDamage.Type);
            S_DamageRange damageRange2 = (_pulsarContactDamage + _pulsarContactDamagePerLevel * level) * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_pulsarContactDamage.Type);
            values[1] = damageRange.ToStringWithDamageType().ColorToNewLevel();
            values[2] = damageRange2.ToStringWithDamageType().ColorToNewLevel();
            // Shown proc chance includes the owner's IncreasedProcChance multiplier, which the raw
            // branch omits.
            values[3] = (_procChance * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedProcChance)).FormatStringPercentage().ColorToNewLevel();
            return values;
        }
    }
}
