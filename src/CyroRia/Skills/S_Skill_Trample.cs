/*
 * Turns movement into a timed trample buff on the owner, and while that buff is up, stomps the
 * area around the owner as they move in combat. The constructor builds the buff instance with a
 * stat-scaled duration. SetCurrentSkillLevel clones the level's damage ranges and writes the
 * level's movement speed bonus into the buff. OnMovement either charges toward the next buff or,
 * with the buff active, deals area damage once the owner has moved at least the minimum stomp
 * distance. Tick keeps the icon full and the charge at zero for as long as the buff lasts.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_Trample : S_SkillInstance, IDurable
    {
        private VFXEffect _vfxEffect;
        
        private float _area;
        private float _triggersEveryDistanceTraveled;
        private S_DamageRange[] _damageRanges;
        private float _duration;
        private float _baseDuration;

        /// <summary>
        /// Created only when the skill has an owner at construction time; OnMovement uses it
        /// without a null check.
        /// </summary>
        private S_BaseBuffInstance _buffInstance;
        
        private float _distanceTraveled;
        private float _movementSpeed;
        private float _minimumTriggerDistance;
        /// <summary>
        /// Distance moved since the last stomp. It grows even while the owner is flagged
        /// stationary.
        /// </summary>
        private float _distanceSinceLastTrigger;
        
        public S_Skill_Trample(S_Character character, SO_SkillConfig_Trample config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _vfxEffect = config.VFXEffect;
            _area = config.Area;
            _baseDuration = config.Duration;
            _triggersEveryDistanceTraveled = config.TriggersEveryDistanceTraveled;
            // Minimum movement between two stomps, which is also the movement needed before any
            // charge is counted.
            _minimumTriggerDistance = config.MinimumDistanceBetweenStomps;

            if (OwnerCharacter != null)
            {
                CalculateDurability();
                _buffInstance = config.Buff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
                _buffInstance.OverrideDuration(_duration);
            }
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            
            OwnerCharacter.OnMovement.AddListener(OnMovement);
            OwnerCharacter.OnStep.AddListener(OnStep);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnMovement.RemoveListener(OnMovement);
            OwnerCharacter.OnStep.RemoveListener(OnStep);
            
            if (OwnerCharacter != null && _buffInstance != null && OwnerCharacter.HasBuff(_buffInstance))
            {
                _buffInstance.RemoveBuff();
            }
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            
            var levelInstance = (SO_SkillConfig_Trample.TrampleLevel) _currentLevel;

            var damageRanges = new S_DamageRange[levelInstance.DamageRanges.Length];

            for (var i = 0; i < levelInstance.DamageRanges.Length; i++)
            {
                damageRanges[i] = levelInstance.DamageRanges[i].Clone();
            }
            
            //Levels
            _movementSpeed = levelInstance.MovementSpeedBonus;
            
            _damageRanges = damageRanges;
            
            if(_buffInstance != null)
            {
                // Replaces the buff's stats with a single movement speed stat equal to the level's
                // bonus.
                _buffInstance.OverrideStats(new[] {new S_Stat(StatType.MovementSpeed) { Amount = _movementSpeed }});
            }
        }

        private void OnMovement(float distance)
        {
            _distanceSinceLastTrigger += distance;
            
            // Movement while stationary still counts toward the stomp gap, but toward nothing
            // else.
            if (OwnerCharacter.Stationary) return;
            
            if (_distanceSinceLastTrigger < _minimumTriggerDistance) return;
            
            // Charge grows only once the stomp gap has reached the minimum distance, and the gap
            // resets only after a stomp.
            _distanceTraveled += CalculateTimeDelta(distance);

            if (!AlreadyActive())
            {
                // Example: with a threshold of 20 and a charge of 23 in combat, the buff is
                // applied and 3 is left over. Out of combat, the charge is held at the threshold
                // so the skill stays ready.
                if (_distanceTraveled >= _triggersEveryDistanceTraveled)
                {
                    SetIsReady(true);
                    
                    if (OwnerCharacter.InCombat)
                    {
                        _buffInstance.RefreshTimeLeft();
                        _buffInstance.ApplyBuff();

                        _distanceTraveled -= _triggersEveryDistanceTraveled;
                        SetInUse(true);
                    } else _distanceTraveled = _triggersEveryDistanceTraveled;
                }
                else
                {
                    SetIsReady(false);
                }
            }
            else if (OwnerCharacter.InCombat)
            {
                // With the buff active, each qualifying movement event in combat triggers a stomp.
                // Resetting the gap makes the next stomp wait for another minimum distance.
                _distanceSinceLastTrigger = 0f;
                
                //Deal area damage around the player, this doesnt have a timeout so it will always proc
                var position = OwnerCharacter.transform.position;
                
                S_VFXManager.PlayEffect(_vfxEffect, position + (Vector3.up * 0.1f), _area, OwnerCharacter.IsPlayer);
                
                var growWave = S_CombatManager.GetAreaGrow();

                var flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
                
                // Damage is scaled by the owner's stats with the skill and area-of-effect flags,
                // then packed into one damage instance for the wave.
                var scaledDamageRange = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRanges, false, flags);
                
                var damageInstance = new S_Damage(OwnerCharacter, scaledDamageRange,0f, position, false, flags, SkillType);

                // The wave starts at radius 0 and grows to the skill's area, hitting with the
                // prepared damage.
                growWave.Init(OwnerCharacter.transform.position, 0f, _area, 0.1f, OwnerCharacter, damageInstance);
            }

            SetFillAmount(_distanceTraveled / _triggersEveryDistanceTraveled);
        }

        private void OnStep() { }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            // While the buff lasts, the charge is shown and then zeroed on every tick, so a new
            // buff starts charging only after this one ends.
            if (AlreadyActive())
            {
                SetInUse(true);
                SetIsReady(true);
                SetFillAmount(_distanceTraveled / _triggersEveryDistanceTraveled);
                _distanceTraveled = 0f;
            }
        }
        
        /// <summary>
        /// Any trample-type buff on the owner counts here, not only this skill's own instance.
        /// </summary>
        private bool AlreadyActive() => OwnerCharacter.HasBuffOfType(BuffType.Trample);
        
        public void CalculateDurability()
        {
            if (OwnerCharacter == null) return; //safeguard
            _duration = _baseDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                var baseValues = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
                // Without bonuses, the distance and duration entries go in front of the base
                // entries.
                baseValues.Insert(0, string.Format((LocalizationManager.GetTranslation("UI/SkillDistanceDisplay")), _triggersEveryDistanceTraveled.FormatDecimalValue()).ColorToNewLevel());
                baseValues.Insert(1, string.Format((LocalizationManager.GetTranslation("UI/SkillDurationDisplay")), _duration.FormatDecimalValue()).ColorToNewLevel());
                return baseValues.ToArray();
            }

            var stringList = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
            stringList.Insert(0, string.Format((LocalizationManager.GetTranslation("UI/SkillDistanceDisplay")), CalculateCooldown(_triggersEveryDistanceTraveled).FormatDecimalValue()).ColorToNewLevel());
            // With bonuses, the distance goes through CalculateCooldown, and the duration shown is
            // _duration times the skill duration multiplier.
            stringList.Insert(1, string.Format((LocalizationManager.GetTranslation("UI/SkillDurationDisplay")), (_duration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration)).FormatDecimalValue()).ColorToNewLevel());

            var damageRange = _damageRanges[0];
            var temp = damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(damageRange.Type);
            // After the two inserts, index 3 holds the base array's second entry. It is replaced
            // with the first damage range, scaled by the damage increase multiplier for its type.
            stringList[3] = temp.ToStringWithDamageType().ColorToNewLevel();

            return stringList.ToArray();
        }

        protected override string[] FormatPreviousLevelLocalization()
        {
            // Puts the same two entries as the current-level tooltip without bonuses in front of
            // the base previous-level entries.
            var stringList = new List<string>(base.FormatPreviousLevelLocalization());
            stringList.Insert(0, string.Format((LocalizationManager.GetTranslation("UI/SkillDistanceDisplay")), _triggersEveryDistanceTraveled.FormatDecimalValue()).ColorToNewLevel());
            stringList.Insert(1, string.Format((LocalizationManager.GetTranslation("UI/SkillDurationDisplay")), _duration.FormatDecimalValue()).ColorToNewLevel());
            return stringList.ToArray();
        }
    }
}
