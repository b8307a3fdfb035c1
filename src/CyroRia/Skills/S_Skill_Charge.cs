/*
 * Takes over the owner's dash so that it becomes a charge at an enemy along a NavMesh path. On
 * dash it picks a target: the character the owner faces, or else the nearest living enemy within a
 * 30 degree cone and charge range. It validates the angle and path length, then applies a
 * damage-absorption buff and starts the dash. FixedTick moves the owner corner by corner at a
 * fixed speed until time or path runs out. It then ends the dash, removes horizontal velocity,
 * drops the buff and grows an area of damage that stuns each character hit. The buff being present
 * is what marks a charge as active. Darkness arena start and end events cut a running charge
 * short.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.AI;
using static Extensions;

namespace CyroRia.Skills
{
    public class S_Skill_Charge : S_SkillInstance, IDashOverride, IDurable
    {
        //Level data
        private S_DamageRange _damage;
        /// <summary>
        /// Maximum charge distance, also the search radius for targets.
        /// </summary>
        private float _chargeRange;
        private float _baseStunDuration;
        private float _stunDuration;
        /// <summary>
        /// Created once in the constructor and reused for every charge. It stays null if there was
        /// no owner at construction.
        /// </summary>
        private S_DamageAbsorptionBuffInstance _buffInstance;

        //Config data
        private SO_BaseBuff _stunBuff;
        /// <summary>
        /// Straight-line direction to the target scaled by speed. Tick uses it for facing.
        /// </summary>
        private Vector3 _desiredChargeDirection;
        /// <summary>
        /// Seconds left in the current charge. FixedTick ends the charge when this drops to zero or
        /// below.
        /// </summary>
        private float _durationRemaining;
        private float _chargeSpeed;
        private float _area;

        //Runtime
        private NavMeshPath _path;
        private float _pathLength;
        private bool _hasPath;
        private float _distanceTraveled;
        /// <summary>
        /// Tracked position that FixedTick advances and writes to the transform, instead of reading
        /// back the physics position each step.
        /// </summary>
        private Vector3 _previousPlayerPosition;

        public S_Skill_Charge(S_Character character, SO_SkillConfig_Charge config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _stunBuff = config.StunBuff;
            _chargeSpeed = config.ChargeSpeed;
            _area = config.Area;
            if (OwnerCharacter != null)
            {
                // Requires the dash buff asset to produce an S_DamageAbsorptionBuffInstance;
                // otherwise the cast gives null.
                _buffInstance = config.DashBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter) as S_DamageAbsorptionBuffInstance;
            }
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            // Registers as the dash override, so the dash skill calls OnDash.
            OwnerCharacter.Skills.DashSkill.RegisterOverride(this);

            S_DarknessArenaController.OnDarknessEnd.AddListener(StopCharge);
            S_DarknessArenaController.OnDarknessStart.AddListener(StopCharge);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.Skills.DashSkill.UnregisterOverride(this);

            // Removes the buff if unsubscribed mid-charge, so the absorption does not outlast the
            // skill.
            if (OwnerCharacter != null && _buffInstance != null && OwnerCharacter.HasBuff(_buffInstance))
            {
                _buffInstance.RemoveBuff();
            }

            S_DarknessArenaController.OnDarknessEnd.RemoveListener(StopCharge);
            S_DarknessArenaController.OnDarknessStart.RemoveListener(StopCharge);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            SO_SkillConfig_Charge.ChargeLevel chargeLevel = (SO_SkillConfig_Charge.ChargeLevel)_currentLevel;
            _damage = chargeLevel.Damage;
            _chargeRange = chargeLevel.ChargeRange;
            _baseStunDuration = chargeLevel.StunDuration;

            // Recomputes the stun duration from the new base value and current stats.
            CalculateDurability();
        }

        /// <summary>
        /// Returns true only when a charge actually starts; each early false return leaves the
        /// owner's dash to the dash skill.
        /// </summary>
        public bool OnDash()
        {
            Vector3 dashDir = OwnerCharacter.Skills.DashSkill.CalculateDashDirection();

            S_Character target = null;

            if (OwnerCharacter.FacingCharacter != null)
            {
                target = OwnerCharacter.FacingCharacter;
            }
            else
            {
                // Cone search of 30 degrees around the dash direction within charge range. Among
                // the results, only living enemies of the owner count, and the closest wins.
                S_Character[] nearEnemies = S_CombatManager.GetObjectsInRangeWithinAngle<S_Character>(
                    OwnerCharacter.transform.position, dashDir, _chargeRange, 30f);

                float closestEnemyDistance = float.PositiveInfinity;
                foreach (S_Character enemy in nearEnemies)
                {
                    if (enemy.Alive && enemy != OwnerCharacter && enemy.IsEnemyOf(OwnerCharacter))
                    {
                        float distanceToEnemy = Vector3.Distance(OwnerCharacter.transform.position, enemy.transform.position);
                        if (distanceToEnemy < closestEnemyDistance)
                        {
                            closestEnemyDistance = distanceToEnemy;
                            target = enemy;
                        }
                    }
                }
            }

            if (target == null)
            {
                return false;
            }

            Vector3 directionToEnemy = (target.transform.position - OwnerCharacter.transform.position).normalized;
            // Rejects targets too far off the dash direction. If dashDir is unit length, this
            // means more than 60 degrees away, since cos 60° = 0.5.
            if (Vector3.Dot(directionToEnemy, dashDir) < 0.5f)
            {
                return false;
            }

            FindPath(target);

            if (!_hasPath || _path.status == NavMeshPathStatus.PathInvalid)
            {
                return false;
            }

            // Allows paths slightly beyond range, by up to three quarters of the impact area. For
            // example, range 8 and area 4 allow up to 11.
            if (_pathLength > _chargeRange + (_area * 0.75f))
            {
                return false;
            }

            _previousPlayerPosition = OwnerCharacter.transform.position;
            // Travel is capped at range. For example, a 6-unit path at speed 20 gives 0.3 s, and
            // very short paths still get at least 0.1 s.
            float distanceToTravel = Mathf.Min(_pathLength, _chargeRange);
            _desiredChargeDirection = directionToEnemy * _chargeSpeed;
            _durationRemaining = Mathf.Max((distanceToTravel / _chargeSpeed), 0.1f);

            // Applying the buff marks the charge active for FixedTick's end check.
            _buffInstance.ApplyBuff();
            OwnerCharacter.DashStart(true);

            return true;
        }

        private void FindPath(S_Character target)
        {
            // Resets progress first, so a failed path calculation leaves _hasPath false for OnDash
            // to reject.
            _distanceTraveled = 0f;
            _hasPath = false;

            _path = new NavMeshPath();
            if (NavMesh.CalculatePath(OwnerCharacter.transform.position, target.transform.position, NavMesh.AllAreas, _path))
            {
                _pathLength = 0f;
                // Path length is the sum of the straight segments between corners.
                for (int i = 1; i < _path.corners.Length; i++)
                {
                    _pathLength += (_path.corners[i - 1] - _path.corners[i]).magnitude;
                }
                // Shortens the path by 1.5, floored at 0, so the charge stops before the target.
                // For example, segments of 3 and 4 give 7, which becomes 5.5.
                _pathLength = Mathf.Max(0, _pathLength - 1.5f);
                _hasPath = true;

                // Marks the skill in use as soon as a path exists, before OnDash checks the path
                // length against range.
                SetInUse(true);
            }
        }

        private void StopCharge()
        {
            // Zeroing the time lets the next FixedTick take the end branch while the buff is still
            // on the owner.
            _durationRemaining = 0f;
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            if (_durationRemaining > 0f)
            {
                Vector3 moveDirection = _desiredChargeDirection.normalized;
                // Only turns the owner to face the charge direction; movement happens in
                // FixedTick.
                OwnerCharacter.transform.forward = moveDirection;
            }
        }

        public override void FixedTick(float fixedTimeDelta)
        {
            base.FixedTick(fixedTimeDelta);

            if (_durationRemaining > 0f)
            {
                _durationRemaining -= fixedTimeDelta;

                if (_durationRemaining > 0f)
                {
                    Vector3 moveDirection = _desiredChargeDirection.normalized;
                    _distanceTraveled += fixedTimeDelta * _chargeSpeed;

                    // Walks the segments, subtracting each length, to find the one containing the
                    // current distance, then advances the tracked position along it at charge
                    // speed.
                    if (_distanceTraveled < _pathLength)
                    {
                        float tempDistance = _distanceTraveled;
                        for (int i = 1; i < _path.corners.Length; i++)
                        {
                            Vector3 corner1 = _path.corners[i - 1];
                            Vector3 corner2 = _path.corners[i];
                            float segmentLength = (corner2 - corner1).magnitude;

                            if (tempDistance < segmentLength)
                            {
                                moveDirection = (corner2 - corner1).normalized * _chargeSpeed;
                                _previousPlayerPosition += moveDirection * fixedTimeDelta;
                                break;
                            }
                            tempDistance -= segmentLength;
                        }
                    }
                    else
                    {
                        // The path is used up, so the charge ends on this step. The tracked
                        // position is not advanced here.
                        moveDirection = OwnerCharacter.CharacterVisuals.transform.forward * _chargeSpeed;
                        _durationRemaining = 0f;
                    }

                    OwnerCharacter.AddInput(moveDirection);
                    // Sets the position directly, 0.1 units above the tracked point, overriding
                    // physics movement during the charge.
                    OwnerCharacter.transform.position = _previousPlayerPosition + Vector3.up * 0.1f;

                    if (OwnerCharacter.CharacterVisuals.DashVFX != null)
                    {
                        OwnerCharacter.CharacterVisuals.DashVFX.transform.forward = moveDirection;
                    }
                }
            }

            // Runs once per charge: the buff check stops it repeating on later fixed steps, and
            // StopCharge or a timeout both lead here.
            if (_durationRemaining <= 0f && OwnerCharacter.HasBuff(_buffInstance))
            {
                _durationRemaining = 0f;
                OwnerCharacter.DashEnd();

                Rigidbody rigidbody = OwnerCharacter.GetComponent<Rigidbody>();
                // Keeps only vertical velocity, so the owner does not slide on after the charge.
                rigidbody.linearVelocity = Vector3.Project(rigidbody.linearVelocity, Vector3.up);

                OwnerCharacter.AddInput(Vector3.zero);
                _buffInstance.RemoveBuff();

                DealDamage();
            }
        }

        private void DealDamage()
        {
            Transform ownerTransform = OwnerCharacter.transform;
            S_VFXManager.PlayEffect(
                VFXEffect.Trample,
                ownerTransform.position + Vector3.up * 0.1f,
                _area,
                OwnerCharacter.IsPlayer);

            S_AreaGrow areaGrow = S_CombatManager.GetAreaGrow();

            DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            // The impact damage is scaled by owner stats as skill and area damage, and is centred
            // on the owner's final position.
            S_DamageRange[] damageRange = OwnerCharacter.Stats.ScaleDamageWithStats(_damage, false, damageFlags);
            S_Damage damageInstance = new S_Damage(OwnerCharacter, damageRange, 0f, OwnerCharacter.transform.position, true, damageFlags, SkillType);

            areaGrow.Init(OwnerCharacter.transform.position, 0f, _area, 0.1f, OwnerCharacter, damageInstance);

            // The stun duration is recomputed on each hit, so current skill-duration stats apply,
            // before the stun overrides the buff's own duration.
            areaGrow.OnCharacterHit.AddListener((hitTarget) =>
            {
                CalculateDurability();
                S_BaseBuffInstance buff = _stunBuff.GetBuffInstance(SkillType, OwnerCharacter, hitTarget);
                buff.OverrideDuration(_stunDuration, false);
                buff.ApplyBuff();
            });
        }

        public void CalculateDurability()
        {
            // Without an owner, the stun lasts the base duration with no stat multiplier.
            if (OwnerCharacter == null)
            {
                _stunDuration = _baseStunDuration;
                return;
            }

            _stunDuration = _baseStunDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            //Only use in player UI or for tooltip calculations
            if (!includeBonuses || OwnerCharacter == null)
            {
                return base.FormatCurrentLevelLocalization(includeBonuses);
            }

            DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            S_DamageRange[] damageRange = OwnerCharacter.Stats.ScaleDamageWithStats(_damage, false, damageFlags);

            var toReturn = base.FormatCurrentLevelLocalization(includeBonuses);
            // Replaces only the first base line with the stat-scaled damage, using the first
            // scaled range.
            toReturn[0] = damageRange[0].ToStringWithDamageType().ColorToNewLevel();

            return toReturn;
        }
    }
}
