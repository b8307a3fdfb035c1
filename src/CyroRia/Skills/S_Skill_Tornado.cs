/*
 * Spawns a travelling tornado each time the owner covers a set distance while in combat.
 * OnMovement adds up that distance, fires when the threshold is reached, and sets the icon's fill
 * and ready state. Fire spawns the effect at the owner, recomputes its duration from stats, and
 * tracks the tornado until its OnExpired event removes it. A teleport of 25 units or more stops
 * and forgets every tracked tornado. The distance threshold and damage come from the current
 * level; everything else comes from the config.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Skills
{
    public class S_Skill_Tornado : S_SkillInstance, IDurable
    {
        private float _triggersEveryDistanceTraveled;

        /// <summary>
        /// Progress toward the next tornado. After a fire, the part past the threshold is kept.
        /// </summary>
        private float _distanceTraveled;
        
        private float _ticksEvery = 1f;
        private float _area = 3f;
        private float _duration = 5f;
        private float _baseDuration = 5f;

        private S_DamageRange _damageRange;

        private float _movementSpeed = 3f;

        private VFXEffect _vfxEffect;

        /// <summary>
        /// Tornadoes currently alive, kept so a long teleport can stop them.
        /// </summary>
        private List<S_Skill_Tornado_Effect> _activeTornadoes;
        
        public S_Skill_Tornado(S_Character character, SO_SkillConfig_Tornado config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _ticksEvery = config.TicksEvery;
            _area = config.Area;
            _baseDuration = config.Duration;
            _movementSpeed = config.MovementSpeed;
            _vfxEffect = config.VfxEffect;
            
            _activeTornadoes = new List<S_Skill_Tornado_Effect>();
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnMovement.AddListener(OnMovement);
            OwnerCharacter.OnTeleported.AddListener(OnOwnerTeleported);
            // Tracking starts from an empty list on every subscribe.
            _activeTornadoes.Clear();
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnMovement.RemoveListener(OnMovement);
            OwnerCharacter.OnTeleported.RemoveListener(OnOwnerTeleported);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            var levelInstance = (SO_SkillConfig_Tornado.TornadoLevel) _currentLevel;

            _triggersEveryDistanceTraveled = levelInstance.DistanceTraveled;
            _damageRange = levelInstance.DamageRange.Clone();
        }

        private void OnMovement(float distance)
        {
            // The moved distance is passed through CalculateTimeDelta before it counts toward the
            // threshold.
            _distanceTraveled += CalculateTimeDelta(distance);
            
            // Example: with a threshold of 10 and progress of 12 in combat, one tornado fires, 2
            // is left over, and the icon fills to 0.2. Out of combat, progress is held at exactly
            // the threshold, so the icon stays full and ready and the tornado fires on the first
            // movement once combat starts.
            if (_distanceTraveled >= _triggersEveryDistanceTraveled)
            {
                if(OwnerCharacter.InCombat)
                {
                    Fire();
                    _distanceTraveled -= _triggersEveryDistanceTraveled;

                    SetInUse(true);
                } else _distanceTraveled = _triggersEveryDistanceTraveled;
            }
            
            SetFillAmount(_distanceTraveled / _triggersEveryDistanceTraveled);

            SetIsReady(_distanceTraveled >= _triggersEveryDistanceTraveled);
        }

        public void Fire()
        {
            var ownerCharacterTransform = OwnerCharacter.transform;
            // Spawned slightly above the owner's feet, facing the owner's forward direction.
            var spawnPoint = ownerCharacterTransform.position + (Vector3.up * 0.4f);
            var effect = S_VFXManager.PlayEffect(_vfxEffect, spawnPoint, ownerCharacterTransform.forward);
            var tornadoEffect = effect.Transform.GetComponent<S_Skill_Tornado_Effect>();
            
            // Duration is recomputed on every fire, so a change to the skill duration stat applies
            // to the next tornado.
            CalculateDurability();

            tornadoEffect.Init(_damageRange, OwnerCharacter, ownerCharacterTransform.position, _movementSpeed, _area, _duration, _ticksEvery);
            
            _activeTornadoes.Add(tornadoEffect);
            
            // The lambda captures this one tornado, so each tornado removes only itself from the
            // list when it expires.
            tornadoEffect.OnExpired.AddListener(() =>
            {
                _activeTornadoes.Remove(tornadoEffect);
            });
        }
        
        private void OnOwnerTeleported(Vector3 oldPosition, Vector3 newPosition)
        {
            // Shorter teleports leave the tornadoes running.
            if ((oldPosition - newPosition).magnitude < 25f) return;
                for (var i = 0; i < _activeTornadoes.Count; i++)
                {
                    _activeTornadoes[i].Stop();
                }
                _activeTornadoes.Clear();
        }

        public void CalculateDurability()
        {
            if (OwnerCharacter == null) return; //safeguard
            // Example: a base duration of 5 with a multiplier of 1.2 gives 6. Without an owner the
            // previous duration is kept.
            _duration = _baseDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null) 
                return base.FormatCurrentLevelLocalization(includeBonuses);

            // The entries are the trigger distance, passed through CalculateCooldown, then the
            // damage scaled by the owner's damage increase multiplier.
            var temp = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);

            return new[] {
                string.Format((LocalizationManager.GetTranslation("UI/SkillDistanceDisplay")), CalculateCooldown(_triggersEveryDistanceTraveled).FormatDecimalValue()).ColorToNewLevel(),
                temp.ToStringWithDamageType().ColorToNewLevel()
            };
        }
    }
}
