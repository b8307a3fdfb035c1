/*
 * Charges ice spear missiles that hover over the owner and fires them together at the character
 * the owner faces. Tick recharges one stack per cooldown, faster the longer the owner stays out of
 * combat. It spawns a missile for each stack that has none and eases the spears into a fan above
 * the head. When enough stacks are held and the faced character is within range during combat,
 * every spear launches and chills what it hits, and the stacks and spear list reset. A spear that
 * hits something while still held costs its stack, and teleports carry held spears along with the
 * owner.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_IceSpears : S_SkillInstance
    {
        private S_DamageRange _damageRange;

        private float _cooldown;

        private float _range;

        private MissileType _missileType;

        private int _maxSpears;

        private float _cooldownTimer;
        /// <summary>
        /// Multiplies recharge speed: it is set to 1 in combat and grows by timeDelta each tick out
        /// of combat; it starts at 0, so recharge before the first combat begins slow.
        /// </summary>
        private float _cooldownSpeedUp;

        /// <summary>
        /// When true, any held spear is fired once a target is in range; when false, firing waits
        /// until all _maxSpears are held.
        /// </summary>
        private bool _shootEvenWhenNotAtMaxStacks;

        private List<S_Missile> _activeSpears;

        public S_Skill_IceSpears(S_Character character, SO_SkillConfig_IceSpears config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _range = config.Range;
            _missileType = config.MissileType;
            _shootEvenWhenNotAtMaxStacks = config.ShootEvenWhenNotAtMaxStacks;

            _cooldownTimer = 0;
            _activeSpears = new List<S_Missile>();
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            SO_SkillConfig_IceSpears.IceSpearsLevel iceSpearsLevel = _currentLevel as SO_SkillConfig_IceSpears.IceSpearsLevel;
            _damageRange = iceSpearsLevel.Damage.Clone();
            _cooldown = iceSpearsLevel.Cooldown;
            _maxSpears = iceSpearsLevel.MaxSpears;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnTeleported.AddListener(OnOwnerTeleported);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            foreach (S_Missile spear in _activeSpears)
            {
                spear.Disable();
            }

            _activeSpears.Clear();

            OwnerCharacter.OnTeleported.RemoveListener(OnOwnerTeleported);
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            if (!OwnerCharacter.Alive)
            {
                return;
            }

            // Example: with Cooldown 2, in combat, ticks of 0.1 and an unchanged scaled delta, a
            // stack is added about 20 ticks in; after three seconds out of combat the multiplier
            // is near 3, so a stack fills about three times as fast.
            if (TotalStacks < _maxSpears)
            {
                if(OwnerCharacter.InCombat)
                {
                    _cooldownSpeedUp = 1;
                }
                else
                {
                    _cooldownSpeedUp += timeDelta;
                }

                _cooldownTimer += CalculateTimeDelta(timeDelta) * _cooldownSpeedUp;
                SetFillAmount(_cooldownTimer / _cooldown);

                // The timer returns to 0 rather than keeping the overshoot.
                if (_cooldownTimer > _cooldown)
                {
                    SetTotalStacks(TotalStacks + 1);
                    _cooldownTimer = 0;
                }
            }

            // Missiles are spawned until they match the stack count, so a stack gained this tick
            // gets its spear at once; damage is scaled from the owner's stats at spawn, and only
            // the origin is refreshed at launch.
            while (_activeSpears.Count < TotalStacks)
            {
                S_Missile newSpear = S_CombatManager.SpawnMissileAtLocation(_missileType, OwnerCharacter.Overhead.position, OwnerCharacter.ForwardDirection, null, OwnerCharacter.Collider) as S_Missile;

                DamageFlag flags = DamageFlag.Skill | DamageFlag.Projectile;
                S_DamageRange[] totalDamage = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, flags);
                S_Damage damage = new S_Damage(OwnerCharacter, totalDamage, 0, OwnerCharacter.transform.position, true, flags, SkillType);
                newSpear.SetDamage(damage);
                // This listener also runs after launch, but by then the spear has left
                // _activeSpears, so only a hit while still held removes a stack.
                newSpear.OnHit.AddListener((hitTarget) =>
                {
                    if (hitTarget != null)
                    {
                        S_CombatManager.GetBuffOfType(BuffType.Chilled).GetBuffInstance(SkillType, OwnerCharacter, hitTarget).ApplyBuff();
                    }

                    if (_activeSpears.Contains(newSpear))
                    {
                        SetTotalStacks(TotalStacks - 1);
                        _activeSpears.Remove(newSpear);
                    }
                });

                _activeSpears.Add(newSpear);
            }

            // Example: _maxSpears 3 gives angles -45, 0 and 45, each slot sitting 0.5 units from a
            // point 0.5 below Overhead, turned around the forward axis; slots follow list index,
            // so fewer spears fill slots from the start angle onward.
            float startAngle = -15 * _maxSpears;
            float endAngle = -startAngle;
            int spearsCount = _activeSpears.Count;
            for (int i = 0; i < spearsCount; i++)
            {
                // With _maxSpears of 1 the single spear sits at the middle of the arc.
                float t = _maxSpears > 1 ? (float)i / (_maxSpears - 1) : 0.5f;
                Vector3 location = OwnerCharacter.Overhead.position + (Vector3.down * .5f) + Quaternion.AngleAxis(Mathf.Lerp(startAngle, endAngle, t), OwnerCharacter.ForwardDirection) * Vector3.up * 0.5f;
                // Position and rotation ease toward their slot at a rate tied to Time.deltaTime
                // rather than the passed timeDelta.
                _activeSpears[i].transform.position = Vector3.Lerp(_activeSpears[i].transform.position, location, Time.deltaTime * 5);
                _activeSpears[i].transform.rotation = Quaternion.Lerp(_activeSpears[i].transform.rotation, Quaternion.LookRotation(OwnerCharacter.ForwardDirection), Time.deltaTime * 5);
            }

            bool shootStacksAreMaxed = TotalStacks > 0;
            if (!_shootEvenWhenNotAtMaxStacks)
            {
                shootStacksAreMaxed = TotalStacks == _maxSpears;
            }

            if (shootStacksAreMaxed)
            {
                SetIsReady(true);

                // The facing character is null-checked, since the range check below reads
                // FacingCharacter.
                if (!OwnerCharacter.InCombat || OwnerCharacter.FacingCharacter == null)
                {
                    return;
                }

                // Squared distances skip a square root; for example, range 10 fires only within
                // 100 squared units.
                if ((OwnerCharacter.FacingCharacter.transform.position - OwnerCharacter.transform.position).sqrMagnitude > _range * _range)
                {
                    return;
                }

                SetInUse(true);

                // The chain count is rounded from the ProjectilesChain stat and shared by every
                // spear in the volley.
                int chainCount = Mathf.RoundToInt(OwnerCharacter.Stats.GetStatAmount(StatType.ProjectilesChain));

                foreach (S_Missile spear in _activeSpears)
                {
                    spear.Damage.DamageOrigin = OwnerCharacter.transform.position;
                    spear.Launch(spear.transform.position, OwnerCharacter.FacingCharacter, OwnerCharacter.Collider, chainCount, 0);
                }

                // Clearing stacks and the list right after launch stops launched spears counting
                // as held and lets the cooldown start charging the next volley.
                SetTotalStacks(0);
                _activeSpears.Clear();
            }
            else
            {
                SetIsReady(false);
            }
        }

        private void OnOwnerTeleported(Vector3 oldPosition, Vector3 newPosition)
        {
            // Each spear keeps its offset from the old position, so held spears jump with the
            // owner instead of easing across the distance.
            for (int i = 0; i < _activeSpears.Count; i++)
            {
                Vector3 offset = _activeSpears[i].transform.position - oldPosition;
                _activeSpears[i].transform.position = newPosition + offset;
            }
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                return base.FormatCurrentLevelLocalization(includeBonuses);
            }

            S_DamageRange skillDamage = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);

            // Three lines: scaled damage, cooldown after CalculateCooldown, and the maximum spear
            // count.
            return new string[3]
            {
                skillDamage.ToStringWithDamageType().ColorToNewLevel(),
                string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), CalculateCooldown(_cooldown).FormatDecimalValue()).ColorToNewLevel(),
                _maxSpears.ToString().ColorToNewLevel()
            };
        }
    }
}
