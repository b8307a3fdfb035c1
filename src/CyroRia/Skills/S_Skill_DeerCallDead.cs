/*
 * Spawns floating projectiles above environment targets hit by the owner's area attacks while the
 * owner has the DeerEnrage buff. They hover toward points above their spawn and turn to face the
 * player, then all launch at the player together. CheckForDeadBodies adds projectiles to two
 * shared collections: a list and a map of hover endpoints. Tick moves everything in the list, and
 * once no new batch has spawned for _idleTime seconds it launches the whole list and empties both
 * collections. OnDeath disables whatever is still hovering.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Enviroment;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_DeerCallDead : S_SkillInstance
    {
        /// <summary>
        /// Unscaled damage for one projectile; it is scaled by the owner's stats at spawn time, not
        /// at launch.
        /// </summary>
        private S_DamageRange _damagePerRancor;
        private int _rancorsPerHit;
        private float _idleTime;
        /// <summary>
        /// Reset to zero by every environment hit that spawns a batch, so launch waits for a quiet
        /// period after the last batch.
        /// </summary>
        private float _timeSinceLastRancorHit;
        private List<S_Missile> _activeRancors;
        /// <summary>
        /// Hover destination for each projectile in _activeRancors; Tick reads it by key, so both
        /// collections are always filled and cleared together.
        /// </summary>
        private Dictionary<S_Missile, Vector3> _rancorTargets;

        public S_Skill_DeerCallDead(S_Character character, SO_SkillConfig_DeerCallDead config, int desiredLevel = 1) : base(character,
            config, desiredLevel)
        {
            _damagePerRancor = config.DamagePerRancor;
            _rancorsPerHit = config.RancorsToSpawn;
            _idleTime = config.IdleTime;
            _activeRancors = new List<S_Missile>();
            _rancorTargets = new Dictionary<S_Missile, Vector3>();
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnAreaHitSpawned.AddListener(CheckForDeadBodies);
            OwnerCharacter.OnDeath.AddListener(OnDeath);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnAreaHitSpawned.RemoveListener(CheckForDeadBodies);
            OwnerCharacter.OnDeath.RemoveListener(OnDeath);
        }

        /// <summary>
        /// Disables the projectiles still hovering and empties both collections, so a dead owner
        /// never launches them in a later Tick.
        /// </summary>
        private void OnDeath()
        {
            foreach (S_Missile rancor in _activeRancors)
                rancor.Disable();

            _activeRancors.Clear();
            _rancorTargets.Clear();
        }

        /// <summary>
        /// The buff is checked when the area spawns, not when it hits. An area created during the
        /// enrage keeps spawning projectiles from its hits even if the buff ends first.
        /// </summary>
        private void CheckForDeadBodies(S_AreaGrow areaGrow)
        {
            if (!OwnerCharacter.HasBuffOfType(BuffType.DeerEnrage))
                return;

            areaGrow.OnTargetHit.AddListener((ITarget target) =>
            {
                // Only environment targets count as bodies; character hits from the same area are
                // ignored here.
                if (!(target is S_EnvTarget))
                    return;

                _timeSinceLastRancorHit = 0f;
                Vector3 origin = (target as S_EnvTarget).transform.position + Vector3.up;

                for (int i = 0; i < _rancorsPerHit; i++)
                {
                    // insideUnitSphere has radius 1, so scaled by 3 and raised by 5 the endpoint
                    // sits 2 to 8 units above the origin on the vertical axis, and 3 to 9 above
                    // the target.
                    Vector3 endpoint = origin + Random.insideUnitSphere * 3f + Vector3.up * 5f;
                    S_Missile rancor = S_CombatManager.SpawnMissileAtLocation(MissileType.Rancor, origin, endpoint - origin,
                        parent: null, OwnerCharacter.Collider) as S_Missile;

                    DamageFlag flags = DamageFlag.Skill | DamageFlag.Projectile;
                    
                    // Scaled once per projectile inside the loop, using the owner's stats at the
                    // moment of spawning.
                    var scaledDamageRanges =
                        OwnerCharacter.Stats.ScaleDamageWithStats(_damagePerRancor, false, flags);
                    var damageInstance = new S_Damage(OwnerCharacter, scaledDamageRanges,
                        0f, OwnerCharacter.transform.position, true, flags, SkillType);

                    rancor.SetDamage(damageInstance);
                    _activeRancors.Add(rancor);
                    _rancorTargets[rancor] = endpoint;
                }
            });
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            _timeSinceLastRancorHit += timeDelta;
            Vector3 targetPos = S_Player_Character.instance.transform.position;

            foreach (S_Missile rancor in _activeRancors)
            {
                Vector3 targetLocation = _rancorTargets[rancor];
                // Each frame moves by timeDelta times the remaining gap, an easing approach. At 60
                // fps a projectile 6 units away moves 0.1 units, and every later step is smaller.
                rancor.transform.Translate(timeDelta * (targetLocation - rancor.transform.position), Space.World);
                // RotateTowards with timeDelta * 60 turns at most 60 degrees per second toward the
                // player's current position.
                rancor.transform.rotation = Quaternion.RotateTowards(rancor.transform.rotation,
                    Quaternion.LookRotation((targetPos - rancor.transform.position)), timeDelta * 60f);
            }

            // The idle timer keeps growing while nothing hovers, so the Count check stops an empty
            // launch on every frame.
            if (_timeSinceLastRancorHit > _idleTime)
                if (_activeRancors.Count > 0)
                {
                    foreach (var rancor in _activeRancors)
                    {
                        rancor.Launch(rancor.transform.position, S_Player_Character.instance, OwnerCharacter.Collider);
                        // A null hit target is handled as a hit on nothing: a fire nova and a
                        // 2.5-radius area that reuses the projectile's damage.
                        rancor.OnHit.AddListener((hitTarget) =>
                        {
                            if (hitTarget == null)
                            {
                                S_VFXManager.PlayEffect(VFXEffect.FireNova, rancor.transform.position, 2.5f,
                                    OwnerCharacter.IsPlayer);
                                S_CombatManager.GetAreaGrow().Init(rancor.transform.position, 0, 2.5f, 0.1f,
                                    OwnerCharacter, rancor.Damage);
                            }
                        });
                    }

                    // Launched projectiles leave the collections, so later Ticks no longer move or
                    // steer them.
                    _activeRancors.Clear();
                    _rancorTargets.Clear();
                }
        }
    }
}
