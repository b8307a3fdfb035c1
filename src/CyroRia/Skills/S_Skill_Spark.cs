/*
 * Casts itself. Each Tick advances the cooldown and, once it is full, fires a seeking missile at
 * the owner's facing target if the owner is in combat and the target is within range, then
 * restarts the cooldown. Without a valid target the skill stays ready and fires on the first tick
 * that one qualifies. SetCurrentSkillLevel supplies damage and cooldown.
 */
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_Spark : S_SkillInstance
    {
        S_DamageRange _damageRange;
        float _cooldown;
        float _range;
        MissileType _missileType;

        float _cooldownTimer;

        public S_Skill_Spark(S_Character character, SO_SkillConfig_Spark config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _range = config.Range;
            _missileType = config.MissileType;
            // Starting at zero means the first shot waits a full cooldown.
            _cooldownTimer = 0f;
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            SO_SkillConfig_Spark.SparkLevel skillLevel = (_currentLevel as SO_SkillConfig_Spark.SparkLevel);
            // Cloned so that scaling never touches the level config's range.
            _damageRange = skillLevel.Damage.Clone();
            _cooldown = skillLevel.Cooldown;
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            _cooldownTimer += CalculateTimeDelta(timeDelta);
            // The timer is not clamped, so while the skill waits for a target the ratio keeps
            // growing past 1.
            SetFillAmount(_cooldownTimer / _cooldown);

            if (_cooldownTimer >= _cooldown)
            {
                SetIsReady(true);

                if(OwnerCharacter.InCombat && OwnerCharacter.FacingTarget != null)
                {
                    // Compares squared distances to skip a square root: a range of 6 accepts
                    // squared distances up to 36.
                    if ((OwnerCharacter.FacingCharacter.transform.position - OwnerCharacter.transform.position).sqrMagnitude <= (_range * _range))
                    {
                        SetInUse(true);

                        DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.Projectile;
                        // Scaling uses the same Skill and Projectile flags that the damage itself
                        // carries.
                        S_DamageRange[] scaledRanges = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, damageFlags);
                        S_Damage newDamage = new S_Damage(OwnerCharacter, scaledRanges, 0, OwnerCharacter.transform.position, true, damageFlags, this.SkillType);

                        S_CombatManager.LaunchMissile(_missileType, damage: newDamage, origin: OwnerCharacter.ColliderCenter, seekTarget: OwnerCharacter.FacingTarget.GetComponent<S_Character>(), ignore: OwnerCharacter.Collider, range: _range);

                        _cooldownTimer = 0f;
                    }
                }                
            }else
            {
                SetIsReady(false);
            }
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
                return base.FormatCurrentLevelLocalization(includeBonuses);

            // The preview applies only CalculateDamageIncreaseMultiplier for the damage type, not
            // the full ScaleDamageWithStats used when firing.
            S_DamageRange combatAbilityDamage = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);

            var ret = new string[] { combatAbilityDamage.ToStringWithDamageType().ColorToNewLevel(), string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), CalculateCooldown(_cooldown).FormatDecimalValue()).ColorToNewLevel() };

            return ret;
        }
    }
}
