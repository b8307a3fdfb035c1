/*
 * On an owner attack while the skill is ready, throws a boulder projectile at a random registered
 * enemy near a point just in front of the owner. On landing, it deals the owner's current attack
 * damage as an area strike, plays effects and leaves a destructible rock. The rock lingers for a
 * duration scaled by IncreasedSkillDuration. Destroying the rock throws the next boulder from the
 * rock's position. The cooldown is paused while a boulder is in flight or a rock is lingering, and
 * it restarts from zero at each launch. Launching with no enemy in range expires any lodged rock
 * instead.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Enviroment;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace CyroRia.Skills
{
    public class S_Skill_BoulderBreaker : S_SkillInstance, IDurable
    {
        private float _cooldown;
        private float _area;
        private float _range;
        private float _boulderLingerDuration;
        private float _baseBoulderLingerDuration;

        /// <summary>
        /// _boulderFlying lasts from launch to landing. _boulderLanded together with
        /// _boulderTimeRemaining marks a lingering rock.
        /// </summary>
        private float _cooldownTimer;
        private float _boulderTimeRemaining;
        private bool _boulderFlying;
        private bool _boulderLanded;

        private S_DestructibleRock _activeRock;
        
        public S_Skill_BoulderBreaker(S_Character character, SO_SkillConfig_BoulderBreaker config, int desiredLevel) 
            : base(character, config, desiredLevel)
        {
            _cooldown = config.Cooldown;
            _area = config.Area;
            _range = config.Range;
            _baseBoulderLingerDuration = config.BoulderLingerDuration;
            // OwnerCharacter may be null at this point, in which case CalculateDurability keeps
            // the unscaled linger duration.
            CalculateDurability();
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            // While a boulder is in the air, neither the cooldown nor the icon advances.
            if (_boulderFlying)
            {
                return;
            }

            // The linger countdown blocks the cooldown. With a 4-second linger, the cooldown
            // starts counting 4 seconds after landing, and the rock is expired at that moment. A
            // linger of zero or less falls straight through to the cooldown.
            if (_boulderLanded && _boulderTimeRemaining > 0.0f)
            {
                _boulderTimeRemaining -= timeDelta;
                if (_boulderTimeRemaining <= 0.0f)
                {
                    _boulderLanded = false;
                    _activeRock.Expire();
                    _activeRock = null;
                }
                else
                {
                    return;
                }
            }
            
            _cooldownTimer += CalculateTimeDelta(timeDelta);
            // Example: a cooldown of 8 seconds with 2 seconds elapsed shows a fill of 0.25.
            SetFillAmount(_cooldownTimer / _cooldown);
            if (_cooldownTimer >= _cooldown)
            {
                SetIsReady(true);
            }
            else
            {
                SetIsReady(false);
            }
        }
        
        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnAttack.AddListener(OnAttack);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnAttack.RemoveListener(OnAttack);
        }

        private void OnAttack()
        {
            if (IsReady)
            {
                LaunchBoulder();
            }
        }

        private void LaunchBoulder()
        {
            // The enemy search is centred one unit ahead of the owner along their forward
            // direction.
            var oldOrigin = OwnerCharacter.transform.position + OwnerCharacter.transform.forward * 1.0f;
            
            _boulderLanded = false;
            
            var enemies = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(OwnerCharacter, oldOrigin, _range);
            if (enemies.Length > 0)
            {
                SetIsReady(false);
                _boulderFlying = true;

                var target = enemies.GetRandomItem().transform.position;
                // The target is snapped to the nearest navmesh point within 20 units. If none is
                // found, the raw enemy position is used.
                if (NavMesh.SamplePosition(target, out var navMeshHit, 20.0f, NavMesh.AllAreas))
                {
                    target = navMeshHit.position;
                }

                // When a rock is still lodged, such as when this call comes from the rock's own
                // OnDestroyed callback, the boulder starts from the rock instead of the owner.
                if (_activeRock != null)
                {
                    oldOrigin = _activeRock.transform.position;
                }
                
                var projectile = S_CombatManager.LaunchProjectile(MissileType.Boulder, oldOrigin, target, _area, OwnerCharacter.IsPlayer) as S_Projectile;
                projectile.OverrideLifetime(1.0f); // force some time so it actually sits there
                // Landing ends the flight, starts the linger timer, builds damage from the owner's
                // current attack with its knockback, hands that damage to an area element from the
                // combat manager, and spawns the lodged rock.
                projectile.OnLanded.AddListener((impactPosition) =>
                {
                    _boulderFlying = false;
                    _boulderLanded = true;
                    _boulderTimeRemaining = _boulderLingerDuration;
                    
                    var el = S_CombatManager.GetAreaGrow();
                    var flags = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;
                    var dmgs = OwnerCharacter.Stats.CalculateAttackDamage(OwnerCharacter.Stats.CurrentAttack.DamageRanges, flags);
                    var knockback = OwnerCharacter.Stats.CalculateKnockbackForce(OwnerCharacter.Stats.CurrentAttack.KnockbackForce);
                    var dmgInst = new S_Damage(OwnerCharacter, dmgs, knockback, impactPosition, true, flags, SkillType);
                    el.Init(impactPosition, 0.0f, _area, 0.3f, OwnerCharacter, dmgInst);
                    S_VFXManager.PlayEffect(VFXEffect.AreaStrike, impactPosition, _area, OwnerCharacter.IsPlayer);
                    _activeRock = S_VFXManager.PlayEffect(VFXEffect.LodgedBoulder, impactPosition).Transform.GetComponent<S_DestructibleRock>();
                    _activeRock.Init();
                    // Breaking the rock calls LaunchBoulder directly, which does not check
                    // IsReady, so a chain of boulders can continue without waiting for the
                    // cooldown.
                    _activeRock.OnDestroyed.AddListener(() => { LaunchBoulder(); });
                });
                // The cooldown timer restarts at launch, but Tick holds it until the boulder has
                // landed and its linger has run out.
                _cooldownTimer = 0.0f;
                return;
            }

            if (_activeRock != null)
            {
                _boulderLanded = false;
                _activeRock.Expire();
                _activeRock = null;
            }
        }
        
        /// <summary>
        /// The override is empty, so level changes have no effect on this skill.
        /// </summary>
        public override void SetCurrentSkillLevel(int level)
        {
            
        }

        /// <summary>
        /// Example: a base linger of 4 seconds with an IncreasedSkillDuration multiplier of 1.5
        /// gives 6 seconds.
        /// </summary>
        public void CalculateDurability()
        {
            if (OwnerCharacter == null)
            {
                _boulderLingerDuration = _baseBoulderLingerDuration;
                return;
            }

            _boulderLingerDuration = _baseBoulderLingerDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }
    }
}
