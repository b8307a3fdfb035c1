/*
 * Periodically throws a ring of spinning projectiles around the owner, with damage that grows with
 * Kills. Tick runs the cooldown, reports its fill and fires when it reaches zero. Fire adds axes
 * and flat damage when the owner has a CarnageReaver skill, scales damage by kills and owner
 * stats, recomputes the duration, and hands each projectile its index and the total. _damageRange
 * is set only in SetCurrentSkillLevel, so that must run before Fire. The localization overrides
 * build the tooltip lines for cooldown, kill bonus and damage.
 */
using System.Collections.Generic;
using CyroRia.Combat;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_SwirlingCarnage : S_SkillInstance, IDurable
    {
        /// <summary>
        /// These defaults are replaced in the constructor, except _duration, which
        /// CalculateDurability sets, and the damage range, which comes from the level.
        /// </summary>
        private float _range = 3f;
        private float _duration = 5f;
        private float _baseDuration = 5f;
        private float _cooldown = 5f;
        private float _axesMovementSpeed = 3f;
        private bool _fireOnlyInCombat = false;
        private int _numberOfProjectiles = 3;
        private Stats.S_DamageRange _damageRange;
        private VFXEffect _vfxEffect;
        private float _damageBonusPerKill;
        private float _cooldownRemaining = 0f;

        public S_Skill_SwirlingCarnage(Characters.S_Character character, SO_SkillConfig_SwirlingCarnage config,
            int desiredLevel) : base(character, config, desiredLevel)
        {
            _range = config.Range;
            _baseDuration = config.Duration;
            _cooldown = config.Cooldown;
            _fireOnlyInCombat = config.FireOnlyInCombat;
            _axesMovementSpeed = config.AxesMovementSpeed;
            _vfxEffect = config.VfxEffect;
            _numberOfProjectiles = config.NumberOfProjectiles;
            _damageBonusPerKill = config.DamageBonusPerKill;
            // The first volley comes only after a full cooldown.
            _cooldownRemaining = _cooldown;
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            _damageRange =
                (_currentLevel as SO_SkillConfig_SwirlingCarnage.SwirlingCarnageLevel).DamageRange.Clone();
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            // The cooldown keeps running out of combat; with _fireOnlyInCombat it can pass zero
            // there, and the skill fires on the first in-combat tick.
            _cooldownRemaining -= CalculateTimeDelta(timeDelta);
            // Fill shows progress: a cooldown of 5 with 2 remaining gives 1 - 0.4 = 0.6.
            SetFillAmount(1f - (_cooldownRemaining / _cooldown));
            if (_fireOnlyInCombat)
            {
                if (!OwnerCharacter.InCombat)
                {
                    // Returning here also skips the SetTotalStacks update below.
                    return;
                }
            }

            if (_cooldownRemaining <= 0f)
            {
                Fire();
            }
            SetTotalStacks(Kills);
        }

        public void Fire()
        {
            Transform charTransform = OwnerCharacter.transform;

            int increasedProjectiles = 0;
            Stats.S_DamageRange damageBonus = new Stats.S_DamageRange(_damageRange.Type);

            if (OwnerCharacter.Skills.HasSkillOfType(SkillType.CarnageReaver, true))
            {
                var carnegeReaver =
                    OwnerCharacter.Skills.GetSkillOfType(SkillType.CarnageReaver, true) as S_Skill_CarnageReaver;
                increasedProjectiles = carnegeReaver.IncreasedNumberOfAxes;
                damageBonus = carnegeReaver.BonusDamage.Clone();
            }

            // Base count plus the reaver's extra axes; each projectile receives its index i and
            // this total.
            int total = _numberOfProjectiles + increasedProjectiles;
            for (int i = 0; i < total; i++)
            {
                Vector3 pos = charTransform.position + Vector3.up;
                var vfx = VFX.S_VFXManager.PlayEffect(_vfxEffect, pos, charTransform.forward);
                S_Skill_SwirlingCarnage_Effect instance = vfx.Transform.GetComponent<S_Skill_SwirlingCarnage_Effect>();

                var calculatedDamageRange = _damageRange + damageBonus;
                // Kill scaling: with 0.02 per kill and 10 kills, the summed range is multiplied by
                // 1.2 before stat scaling.
                calculatedDamageRange *= 1f + (Kills * _damageBonusPerKill);

                var flags = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;
                var scaledDamageRanges = OwnerCharacter.Stats.ScaleDamageWithStats(calculatedDamageRange, false, flags);

                var damageInstance =
                    new S_Damage(OwnerCharacter, scaledDamageRanges, 0, OwnerCharacter.transform.position, true,
                        flags, SkillType);

                // Duration is the base times the owner's IncreasedSkillDuration multiplier: a base
                // of 5 with 1.3 gives 6.5 seconds.
                CalculateDurability();

                instance.Init(damageInstance, OwnerCharacter, _axesMovementSpeed, _range, _duration, i, total,
                    _config.SkillType);
            }

            // The cooldown is reset only after all projectiles are launched.
            _cooldownRemaining = _cooldown;
        }

        public void CalculateDurability()
        {
            if (OwnerCharacter == null)
            {
                return;
            }

            _duration = _baseDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            // Without bonuses or an owner, the raw cooldown and per-kill percentage are inserted
            // at the front of the base lines.
            if (!includeBonuses || OwnerCharacter == null)
            {
                var localizations = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
                localizations.Insert(0, string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _cooldown.FormatDecimalValue()).ColorToNewLevel());
                // A value of 0.05 per kill shows here as +5 percent.
                localizations.Insert(1, ("+" + (_damageBonusPerKill * 100f).FormatStringPercentage()).ColorToNewLevel());
                return localizations.ToArray();
            }

            Stats.S_DamageRange damageBonus = new Stats.S_DamageRange(DamageType.Physical);
            if (OwnerCharacter.Skills.HasSkillOfType(SkillType.CarnageReaver, true))
            {
                damageBonus = (OwnerCharacter.Skills.GetSkillOfType(SkillType.CarnageReaver, true) as S_Skill_CarnageReaver).BonusDamage;
            }
            // With bonuses, these three lines replace the base lines: the cooldown after
            // CalculateCooldown, the current kill bonus, and the damage range with the reaver
            // bonus, kill scaling and the owner's damage-increase multiplier for the range's type.
            var strings = new string[]
            {
                string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), CalculateCooldown(_cooldown).FormatDecimalValue()).ColorToNewLevel(),
                ("+" + ((Kills * _damageBonusPerKill) * 100f).FormatStringPercentage()).ColorToNewLevel(),
                ((_damageRange+damageBonus) * ((1f + (Kills * _damageBonusPerKill)) * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type))).ToStringWithDamageType().ColorToNewLevel()
            };
            return strings;
        }

        protected override string[] FormatPreviousLevelLocalization()
        {
            // Previous-level text always uses the raw cooldown and per-kill value, without owner
            // stats or kills.
            var localizations = new List<string>(base.FormatPreviousLevelLocalization());
            localizations.Insert(0, string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _cooldown.FormatDecimalValue()).ColorToNewLevel());
            localizations.Insert(1, ("+" + (_damageBonusPerKill * 100f).FormatStringPercentage()).ColorToNewLevel());
            return localizations.ToArray();
        }
    }
}
