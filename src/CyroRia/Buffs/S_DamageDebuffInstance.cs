/*
 * Damage-over-time buff whose per-tick damage is fixed at construction. The damage is cloned,
 * scaled by the caster's DoT stats and the tick interval, then by the duration multiplier, and the
 * tick count is Duration divided by the interval. Tick deals at most one tick per interval and
 * expires the buff when the ticks run out. Reapplying the same BuffType merges the remaining
 * damage into the existing instance.
 */
using UnityEngine;
using CyroRia.Combat;
using CyroRia.Skills;
using CyroRia.Characters;

namespace CyroRia.Buffs
{
    public class S_DamageDebuffInstance : S_BaseBuffInstance
    {
        private float _damageTickInterval;
        private S_DamageInstance[] _damageInstances;
        private int _damageTicksRemaining;
        private float _timeSinceLastTick;

        public S_DotInstance DotInstance
        {
            get
            {
                // Built from the first damage instance only, carrying its already scaled per-tick
                // amount.
                return new S_DotInstance
                    {
                        Damage = _damageInstances[0],
                        DotDuration = Duration
                    };
            }
        }
        public float DamageTickInterval
        {
            get { return _damageTickInterval; }
        }

        public S_DamageDebuffInstance(SO_DamageDebuff config, SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget) : base(config, OwnerSkill, BuffCaster, BuffTarget)
        {
            _damageTickInterval = config.DamageTickInterval;
            _damageInstances = config.DamageInstances.CloneInstances();
            ScaleDamageWithStats();
            ScaleDamageWithDurability();
            CalculateRemainingTicks();
        }

        public S_DamageDebuffInstance(SO_DamageDebuff config, SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget, S_DamageInstance damageInstance) : base(config, OwnerSkill, BuffCaster, BuffTarget)
        {
            _damageTickInterval = config.DamageTickInterval;
            _damageInstances = new S_DamageInstance[] { damageInstance.Clone() };
            ScaleDamageWithStats();
            ScaleDamageWithDurability();
            CalculateRemainingTicks();
        }

        public S_DamageDebuffInstance(SO_DamageDebuff config, SkillType OwnerSkill, S_Character BuffCaster, S_Character BuffTarget, S_DotInstance dotInstance) : base(config, OwnerSkill, BuffCaster, BuffTarget)
        {
            // Duration is set without the multiplier before ticks are counted. Total damage
            // becomes a per-second rate: 30 over 6 seconds gives 5, which an interval of 0.5 turns
            // into 2.5 per tick.
            OverrideDuration(dotInstance.DotDuration, false);
            _damageTickInterval = config.DamageTickInterval;
            _damageInstances = new S_DamageInstance[] { dotInstance.Damage.Clone()/ dotInstance.DotDuration };
            ScaleDamageWithStats();
            ScaleDamageWithDurability();
            CalculateRemainingTicks();
        }

        private void ScaleDamageWithStats()
        {
            BuffCaster.Stats.ScaleDotDamageInstances(ref _damageInstances, OwnerSkill != SkillType.None ? DamageFlag.Skill : DamageFlag.None);

            for (int i = 0; i < _damageInstances.Length; i++)
            {
                // Converts per-second damage to per-tick damage: 10 per second at 0.5 seconds is 5
                // per tick.
                _damageInstances[i] *= _damageTickInterval;
            }
        }

        private void CalculateRemainingTicks()
        {
            _timeSinceLastTick = 0;
            // Example: 3 seconds at 0.5 gives 6 ticks; 3.2 seconds rounds 6.4 down to 6.
            _damageTicksRemaining = Mathf.RoundToInt(Duration / _damageTickInterval);
            if(BuffType == BuffType.RoseBleed)
            {
                // When the target's OnEnemyKilled reports a boss, the remaining ticks drop to zero
                // and the buff expires on the next Tick.
                BuffTarget.OnEnemyKilled.AddListener(OnEnemyKilled);
            }
        }

        private void OnEnemyKilled(S_Character target)
        {
            if (target.IsBoss)
            {
                _damageTicksRemaining = 0;
            }
        }

        public override void Tick(float deltaTime)
        {
            // Out of ticks: TimeLeft is forced to 0 so that base Tick expires the buff. With
            // Duration 0 this branch never runs, and damage keeps ticking.
            if(Duration > 0 && _damageTicksRemaining <= 0)
            {
                TimeLeft = 0;
                base.Tick(deltaTime);
                return;
            }
            TimeLeft -= deltaTime;
            // The timer only clamps at 0 here; expiry follows the tick count.
            if(TimeLeft < 0)
            {
                TimeLeft = 0;
            }
            _timeSinceLastTick += deltaTime;
            // At most one tick per call, with the remainder carried over: at an interval of 0.5,
            // frames of 0.3 and 0.3 tick once and leave 0.1.
            if (_timeSinceLastTick >= _damageTickInterval)
            {
                _timeSinceLastTick -= _damageTickInterval;
                TickDamageOverTime();
                _damageTicksRemaining--;
            }
        }

        public void TickDamageOverTime()
        {
            // Flagged as Dot, which absorption buffs check against CanAbsorbDamageOverTime.
            S_Damage damage = new S_Damage(BuffCaster, _damageInstances.ToDamageRanges(), 0, Vector3.zero, false, DamageFlag.Dot, OwnerSkill);
            BuffTarget.TakeDamage(damage, out _, out _, out _);
        }

        public bool CombineBuffs(S_DamageDebuffInstance other)
        {
            // Called on the existing instance with the new one; on false, the caller falls back to
            // base ApplyBuff.
            if (other._damageTickInterval != _damageTickInterval)
            {
                Debug.LogError("Cannot combine damage debuffs with different tick intervals.");
                return false;
            }

            S_DamageInstance[] combinedDamage = new S_DamageInstance[_damageInstances.Length];
            for (int i = 0; i < combinedDamage.Length; i++)
            {
                // Totals both remaining damages and relies on other having at least as many
                // entries. Example: 4 per tick with 2 left plus 5 per tick with 6 left gives 38.
                combinedDamage[i] = _damageInstances[i] * _damageTicksRemaining + other._damageInstances[i] * other._damageTicksRemaining;
            }
            
            RefreshTimeLeft();
            // Ticks are recounted from the full Duration, but progress toward the next tick
            // survives the reset.
            float lastTimeStamp = _timeSinceLastTick;
            CalculateRemainingTicks();
            _timeSinceLastTick = lastTimeStamp;

            if (_damageTicksRemaining > 0)
            {
                for (int i = 0; i < combinedDamage.Length; i++)
                {
                    // Spread evenly: 38 over 6 ticks is about 6.33 each.
                    _damageInstances[i] = combinedDamage[i]/_damageTicksRemaining;
                }
            }
            else
            {
                for (int i = 0; i < combinedDamage.Length; i++)
                {
                    _damageInstances[i] = combinedDamage[i];
                }
            }

            return true;
        }

        public override void ApplyBuff()
        {
            if (!BuffTarget.Alive)
                return;

            if (BuffTarget.HasBuffOfType(BuffType))
            {
                // Relies on the existing buff of this type being a damage debuff; on a merge, this
                // instance is not added itself.
                if(!(BuffTarget.GetBuffOfType(BuffType) as S_DamageDebuffInstance).CombineBuffs(this))
                {
                    base.ApplyBuff();
                }
            }
            else
            {
                base.ApplyBuff();
            }

            
        }

        public override void RemoveBuff()
        {
            base.RemoveBuff();
            if (BuffType == BuffType.RoseBleed)
            {
                BuffTarget.OnEnemyKilled.RemoveListener(OnEnemyKilled);
            }
        }

        /// <summary>
        /// Gets the remaining damage the DoT will inflict and the type of the damage.
        /// </summary>
        public S_DamageInstance[] GetDamageRemaining()
        {
            S_DamageInstance[] instances = new S_DamageInstance[_damageInstances.Length];
            for (int i = 0; i < _damageInstances.Length; i++)
            {
                instances[i] = new S_DamageInstance
                {
                    Type = _damageInstances[i].Type,
                    Amount = _damageInstances[i].Amount * _damageTicksRemaining
                };

                // Per-tick amount times the ticks left, reduced by the target's reduction
                // multiplier unless the damage is true: 5 × 4 = 20, which at 0.8 gives 16.
                if(_damageInstances[i].Type != DamageType.True)
                    instances[i] *= BuffTarget.Stats.CalculateMultiplier(BuffTarget.Stats.GetReductionStat(instances[i].Type).Type);
            }

            return instances;
        }

        public void ScaleDamageWithDurability()
        {
            if(_damageInstances != null)
            {
                for (int i = 0; i < _damageInstances.Length; i++)
                {
                    // Example: a multiplier of 1.2 turns 5 per tick into 6.
                    _damageInstances[i] *= BuffCaster.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
                }
            }
        }
    }
}
