/*
 * Tracks how far the owning character moves and, once a per-level distance is built up while in
 * combat with an enemy in range, throws a projectile at that enemy. When the projectile lands, a
 * damaging cloud trap is planted at the landing point, and it can heal the owner when the owner
 * steps into it. Everything is driven by the owner's movement event, hooked in SubscribeActions.
 * SetCurrentSkillLevel fills the cloud damage and heal percent, so it must run before a bomb
 * lands. The tooltip methods show the distance threshold and, when bonuses are included, the
 * stat-scaled cloud damage.
 */
using System.Collections.Generic;
using CyroRia.Combat;
using CyroRia.Characters;
using CyroRia.Stats;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;
using static Extensions;
using I2.Loc;

namespace CyroRia.Skills
{
    public class S_Skill_CausticBomb : S_SkillInstance
    {
        //Level data (per level)
        private MissileType _missileType;
        /// <summary>
        /// Distance the owner must build up between throws. It is also the denominator of the UI
        /// fill ratio.
        /// </summary>
        private float _triggersEveryDistanceTraveled;
        private float _enemyPickRange;
        private float _cloudAreaOfEffect;
        /// <summary>
        /// Assigned in SetCurrentSkillLevel rather than the constructor. ProjectileImpact and the
        /// tooltip both read it.
        /// </summary>
        private S_DotInstance _cloudDamage;
        /// <summary>
        /// Heal percentage of max hit points. The heal listener is attached to the cloud only when
        /// this is above zero.
        /// </summary>
        private float _healPercent;

        //Runtime
        private float _distanceTraveled;

        public S_Skill_CausticBomb(S_Character character, SO_SkillConfig_CausticBomb config, int desiredLevel)
            : base(character, config, desiredLevel)
        {
            _missileType = config.MissileType;
            _triggersEveryDistanceTraveled = config.TriggersEveryDistanceTraveled;
            _enemyPickRange = config.EnemyPickRange;
            _cloudAreaOfEffect = config.CloudAreaOfEffect;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnMovement.AddListener(OnMovement);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnMovement.RemoveListener(OnMovement);
        }

        private void OnMovement(float distance)
        {
            // The raw distance goes through the inherited CalculateTimeDelta before it is added,
            // so whatever that method applies changes how quickly the threshold is reached.
            _distanceTraveled += CalculateTimeDelta(distance);

            if (_distanceTraveled >= _triggersEveryDistanceTraveled)
            {
                bool success = false;

                if (OwnerCharacter.InCombat)
                {
                    // Enemies are only searched while in combat, within _enemyPickRange of the
                    // owner's current position.
                    S_Character[] enemies = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(
                        OwnerCharacter, 
                        OwnerCharacter.transform.position, 
                        _enemyPickRange);

                    if (enemies.Length > 0)
                    {
                        // Targets whichever enemy the combat manager returns first, aiming 0.1
                        // units above its position. The bomb is thrown from the owner's chest.
                        ThrowBomb(OwnerCharacter.Chest.position, enemies[0].transform.position + Vector3.up * 0.1f);
                        // Subtracting keeps any overshoot. For example, with a threshold of 10 and
                        // 12.5 built up, 2.5 carries toward the next throw.
                        _distanceTraveled -= _triggersEveryDistanceTraveled;
                        SetInUse(true);
                        success = true;
                    }
                }

                if (!success)
                {
                    // With no throw, the value is clamped at the threshold. The skill then stays
                    // full and fires on the next movement event that finds an enemy, instead of
                    // growing without limit.
                    _distanceTraveled = _triggersEveryDistanceTraveled;
                }
            }

            // The ratio is 1 while waiting at the clamp.
            SetFillAmount(_distanceTraveled / _triggersEveryDistanceTraveled);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            // Assumes the base class stored a CausticBombLevel for this skill's config.
            SO_SkillConfig_CausticBomb.CausticBombLevel causticBombLevel = (SO_SkillConfig_CausticBomb.CausticBombLevel)_currentLevel;
            _cloudDamage = causticBombLevel.CloudDamage.Clone();
            _healPercent = causticBombLevel.HealPercentage;
        }

        public void ThrowBomb(Vector3 originPosition, Vector3 targetPosition)
        {
            S_Projectile missileProjectile = S_CombatManager.LaunchProjectile(
                _missileType, originPosition, targetPosition, _cloudAreaOfEffect, OwnerCharacter.IsPlayer) as S_Projectile;
            // Adds one listener per launched projectile, so each landing plants exactly one cloud.
            missileProjectile.OnLanded.AddListener(ProjectileImpact);
        }

        public void ProjectileImpact(Vector3 position)
        {
            // The cloud lasts as long as the DoT duration, uses the same radius as the projectile,
            // and is tagged with this skill and owner.
            S_Trap causticBombCloud = S_CombatManager.PlantTrap(
                position, _cloudDamage, _cloudAreaOfEffect, 0.5f, _cloudDamage.DotDuration, true, TrapType.CausticBomb, OwnerCharacter, SkillType.CausticBomb) as S_Trap;

            if (_healPercent > 0)
            {
                causticBombCloud.OnOwnerSteppedIntoTrap.AddListener(() =>
                {  
                    // The lambda reads _healPercent when it runs, so a level change after planting
                    // affects existing clouds. It heals at least 1 point. For example, 5% of 200
                    // max HP gives 10, while 5% of 10 gives 0.5, which is raised to 1.
                    float healAmount = Mathf.Max(1, OwnerCharacter.Stats.MaxHitPoints * (_healPercent / 100));
                    OwnerCharacter.Stats.Heal(healAmount);
                });
            }
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            //Only use in player UI or for tooltip calculations
            if (!includeBonuses || OwnerCharacter == null)
            {
                // This branch shows unscaled values: the base lines, with the distance line
                // inserted first and the heal percentage appended.
                var toReturn = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
                toReturn.Insert(0, (string.Format(LocalizationManager.GetTranslation("UI/SkillDistanceDisplay"), _triggersEveryDistanceTraveled.FormatDecimalValue()).ColorToNewLevel()));
                if (_healPercent > Mathf.Epsilon)
                {
                    toReturn.Add(_healPercent.FormatStringPercentage().ColorToNewLevel());
                }
                return toReturn.ToArray();
            }


            // With bonuses, the displayed distance comes from CalculateCooldown rather than the
            // raw threshold.
            float cooldown = CalculateCooldown(_triggersEveryDistanceTraveled);

            // Scales a clone, so the live _cloudDamage used by ProjectileImpact is not touched by
            // the tooltip.
            var cloudDamage = _cloudDamage.Clone();
            S_DamageInstance damageInstance = cloudDamage.Damage;
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref damageInstance, DamageFlag.Skill);
            // The damage amount, not just the duration, is multiplied by the skill-duration
            // multiplier in this display.
            damageInstance.Amount *= OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
            cloudDamage.Damage = damageInstance;

            cloudDamage.DotDuration *= OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);


            // Builds the list from scratch, so no base lines appear in the bonus view; it holds
            // only distance, damage and, optionally, heal.
            var toReturn2 = new List<string>
            {
                string.Format(LocalizationManager.GetTranslation("UI/SkillDistanceDisplay"), cooldown.FormatDecimalValue().ColorToNewLevel()),
                cloudDamage.ToStringWithDamageType().ColorToNewLevel()
            };
            if (_healPercent > Mathf.Epsilon)
            {
                toReturn2.Add(_healPercent.FormatStringPercentage().ColorToNewLevel());
            }
            return toReturn2.ToArray();
        }

        protected override string[] FormatPreviousLevelLocalization()
        {
            var toReturn = new List<string>(base.FormatPreviousLevelLocalization());
            // The previous-level view always shows the current unscaled threshold first.
            toReturn.Insert(0, (string.Format(LocalizationManager.GetTranslation("UI/SkillDistanceDisplay"), _triggersEveryDistanceTraveled.FormatDecimalValue()).ColorToNewLevel()));
            return toReturn.ToArray();
        }
    }
}
