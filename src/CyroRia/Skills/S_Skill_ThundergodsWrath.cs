/*
 * Keeps one wisp effect alive next to the owner while the skill is subscribed, and feeds it the
 * current level's damage, cooldown and jump values. SubscribeActions spawns the wisp through the
 * VFX manager and hooks its OnFire event to mark the skill in use, and UnsubscribeActions disposes
 * it. SetCurrentSkillLevel refreshes the cached level values and pushes them to a live wisp. Tick
 * copies the wisp's cooldown into the icon fill, and teleport events carry the wisp along with the
 * owner.
 */
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Skills
{
    public class S_Skill_ThundergodsWrath : S_SkillInstance
    {
        /// <summary>
        /// The spawned wisp component. It is null while unsubscribed, and SubscribeActions checks
        /// for null so it never spawns a second wisp.
        /// </summary>
        private S_Skill_ThundergodsWrath_Effect _activeWisp;

        private float _cooldown;

        private float _area;
        private int _numberOfJumps;
        private float _jumpDamageMultiplier;

        /// <summary>
        /// Cloned from the level data, so later changes to it leave the config's range untouched.
        /// </summary>
        private S_DamageRange _damageRange;

        private float _movementSpeed;

        private VFXEffect _vfxEffect;

        public S_Skill_ThundergodsWrath(S_Character character, SO_SkillConfig_ThundergodsWrath config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _area = config.Area;
            _jumpDamageMultiplier = config.JumpDamageMultiplier;

            _movementSpeed = config.MovementSpeed;
            
            _vfxEffect = config.VfxEffect;
        }
        
        public override void SubscribeActions()
        {
            base.SubscribeActions();
            
            // Init gets the level fields as the last SetCurrentSkillLevel stored them, so the wisp
            // starts with whatever values were current at subscribe time.
            if(OwnerCharacter != null && _activeWisp == null)
            {
                _activeWisp = S_VFXManager.PlayEffect(_vfxEffect, OwnerCharacter.transform.position)
                                            .Transform
                                            .GetComponent<S_Skill_ThundergodsWrath_Effect>();
                
                _activeWisp.Init(OwnerCharacter, _area, _damageRange, _cooldown, _movementSpeed, _numberOfJumps, _jumpDamageMultiplier);
                _activeWisp.OnFire.AddListener(() =>
                {
                    SetInUse(true);
                });
            }

            OwnerCharacter.OnTeleported.AddListener(OnOwnerTeleported);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            
            if(OwnerCharacter != null && _activeWisp != null)
            {
                _activeWisp.Dispose();
                _activeWisp = null;
            }
            
            OwnerCharacter.OnTeleported.RemoveListener(OnOwnerTeleported);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            var levelInstance = (SO_SkillConfig_ThundergodsWrath.ThundergodsLevel) _currentLevel;

            _damageRange = levelInstance.DamageRange.Clone();
            _cooldown = levelInstance.Cooldown;
            _numberOfJumps = levelInstance.Jumps;

            // A live wisp still holds the values it was initialized with, so it must be updated
            // here to match the new level.
            if (_activeWisp != null)
            {
                _activeWisp.SetLevelValues(_damageRange, _cooldown, _numberOfJumps);
            }
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            
            UpdateIconVisuals();
        }

        /// <summary>
        /// With no wisp the icon shows empty; otherwise the fill follows the wisp's
        /// CooldownFraction.
        /// </summary>
        private void UpdateIconVisuals()
        {
            if (_activeWisp == null)
            {
                SetFillAmount(0f);
                return;
            }

            SetFillAmount(_activeWisp.CooldownFraction);
        }
        
        private void OnOwnerTeleported(Vector3 oldPosition, Vector3 newPosition)
        {
            if (_activeWisp != null)
            {
                // Keeps the wisp's offset from the owner across the jump: the result is
                // newPosition minus (oldPosition minus wisp). Example: the owner moves from
                // (0,0,0) to (10,0,0) with the wisp at (2,0,0), so diff is (-2,0,0) and the wisp
                // lands at (12,0,0).
                var diff = oldPosition - _activeWisp.transform.position;
                _activeWisp.transform.position = newPosition + (-diff);
            }
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null) 
                return base.FormatCurrentLevelLocalization(includeBonuses);

            // With bonuses, the damage shown is the level range times the owner's damage increase
            // multiplier for its type. The entries are cooldown, jumps, then damage.
            var temp = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);

            return new[] {
                string.Format((LocalizationManager.GetTranslation("UI/SkillDurationDisplay")), CalculateCooldown(_cooldown).FormatDecimalValue()).ColorToNewLevel(),
                _numberOfJumps.ToString().ColorToNewLevel(),
                temp.ToStringWithDamageType().ColorToNewLevel()
            };
        }
    }
}
