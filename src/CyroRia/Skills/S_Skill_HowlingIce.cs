/*
 * Drops a frost nova effect on a random registered enemy each time a cooldown fills. Tick advances
 * the cooldown with the skill's time scaling and reports readiness and fill. Once the cooldown is
 * full it waits out an activation delay, then spawns the nova effect and hands it this skill along
 * with the scaled interval between novas. The public getters expose the configured nova values.
 * Nova centers held in _novaCenters are destroyed one at a time through DestroyNovaCenter, or all
 * together when the owner teleports far. The localization overrides build tooltip lines with or
 * without the owner's cooldown and damage bonuses.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_HowlingIce : S_SkillInstance
    {
        public S_DamageRange FrostNovaDamage => _frostNovaDamage;

        public float Cooldown => _cooldown;

        public float ActivationDelay => _activationDelay;

        public float AreaOfEffect => _areaOfEffect;

        public float CooldownBetweenNovas => _cooldownBetweenNovas;

        public float NovaCenterLifetime => _novaCenterLifetime;

        public float NovaCenterSpeed => _novaCenterSpeed;

        public float IncreasedChilledChance => _increasedChilledChance;

        private S_DamageRange _frostNovaDamage;

        private float _cooldown;

        private float _cooldownTimer;

        private float _activationDelay;

        private float _activationDelayTimer;

        private float _areaOfEffect;

        private float _cooldownBetweenNovas;

        /// <summary>
        /// This field and _increasedChilledChance have initializers, but the constructor always
        /// overwrites both with config values.
        /// </summary>
        private float _novaCenterLifetime = 3f;

        private float _novaCenterSpeed;

        private float _increasedChilledChance = 25f;

        private List<S_HowlingIceNovaCenter> _novaCenters;

        public S_Skill_HowlingIce(S_Character character, SO_SkillConfig_HowlingIce config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _cooldown = config.Cooldown;
            _activationDelay = config.ActivationDelay;
            _areaOfEffect = config.AreaOfEffect;
            _cooldownBetweenNovas = config.CooldownBetweenNovas;
            _novaCenterLifetime = config.NovaCenterLifetime;
            _novaCenterSpeed = config.NovaCenterSpeed;
            _increasedChilledChance = config.IncreasedChilledChance;
            _novaCenters = new List<S_HowlingIceNovaCenter>();
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            // Only the nova damage depends on the level; cooldowns, area, speed and lifetime are
            // fixed from the config in the constructor.
            SO_SkillConfig_HowlingIce.HowlingIceLevel holyShockLevel = _currentLevel as SO_SkillConfig_HowlingIce.HowlingIceLevel;
            _frostNovaDamage = holyShockLevel.FrostNovaDamage.Clone();
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnTeleported.AddListener(OnOwnerTeleported);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnTeleported.RemoveListener(OnOwnerTeleported);
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            // The cooldown uses CalculateTimeDelta, while the activation delay below uses the raw
            // timeDelta, so cooldown scaling affects only the cooldown.
            _cooldownTimer += CalculateTimeDelta(timeDelta);
            SetFillAmount(_cooldownTimer / _cooldown);

            // Once full, the timer is not capped and keeps growing while there are no enemies or
            // the delay is pending; it resets only after a nova spawns.
            if (_cooldownTimer >= _cooldown)
            {
                SetIsReady(true);

                // With no enemies, the skill stays ready and no nova is spawned until one
                // registers.
                if (OwnerCharacter.RegisteredEnemies.Count == 0)
                {
                    return;
                }

                // Unity's integer Random.Range excludes its upper bound, so any index from 0 to
                // Count - 1 can be picked; a new target is drawn on every tick that reaches this
                // line.
                S_Character target = OwnerCharacter.RegisteredEnemies[Random.Range(0, OwnerCharacter.RegisteredEnemies.Count)];

                // Counts raw time only while the cooldown is full and at least one enemy is
                // registered.
                _activationDelayTimer += timeDelta;
                if (_activationDelayTimer < _activationDelay)
                {
                    return;
                }

                S_HowlingIceNovaCenter novaCenter = S_VFXManager.PlayEffect(VFXEffect.HowlingIce, target.transform.position, target.transform.forward).Transform.GetComponent<S_HowlingIceNovaCenter>();
                // CalculateCooldown applies the owner's cooldown scaling to the interval between
                // novas before the nova center receives it.
                novaCenter.Init(this, CalculateCooldown(_cooldownBetweenNovas));

                // Resetting here makes the next tick report not ready and restarts the fill from
                // zero.
                _cooldownTimer = 0;
            }
            else
            {
                SetIsReady(false);
            }
        }

        public void DestroyNovaCenter(S_HowlingIceNovaCenter novaCenter)
        {
            // The entry is removed before the object is destroyed, so the list keeps no destroyed
            // centers.
            _novaCenters.Remove(novaCenter);
            Object.Destroy(novaCenter.gameObject);
        }

        private void OnOwnerTeleported(Vector3 oldPosition, Vector3 newPosition)
        {
            // Teleports shorter than 25 units leave existing nova centers in place; longer ones
            // destroy them all and empty the list.
            if ((oldPosition - newPosition).magnitude < 25f)
            {
                return;
            }

            for (int i = 0; i < _novaCenters.Count; i++)
            {
                Object.Destroy(_novaCenters[i].gameObject);
            }

            _novaCenters.Clear();
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                // Without bonuses, the raw cooldown and interval go in front of the base strings,
                // and the chill chance is inserted at index 3, which is right after the first base
                // string.
                List<string> localization = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
                localization.Insert(0, string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _cooldown.FormatDecimalValue()).ColorToNewLevel());
                localization.Insert(1, string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _cooldownBetweenNovas.FormatDecimalValue()).ColorToNewLevel());

                localization.Insert(3, _increasedChilledChance.FormatStringPercentage().ColorToNewLevel());

                return localization.ToArray();
            }

            // With bonuses, the damage is multiplied by the owner's damage-increase multiplier for
            // its type, and both durations pass through CalculateCooldown.
            S_DamageRange skillDamage = _frostNovaDamage * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_frostNovaDamage.Type);

            return new string[4]
            {
                string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), CalculateCooldown(_cooldown).FormatDecimalValue()).ColorToNewLevel(),
                string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), CalculateCooldown(_cooldownBetweenNovas).FormatDecimalValue()).ColorToNewLevel(),
                skillDamage.ToStringWithDamageType().ColorToNewLevel(),
                _increasedChilledChance.FormatStringPercentage().ColorToNewLevel()
            };
        }

        protected override string[] FormatPreviousLevelLocalization()
        {
            // Previous-level text puts the two unscaled durations in front of the base strings and
            // leaves out the chill chance.
            List<string> localization = new List<string>(base.FormatPreviousLevelLocalization());
            localization.Insert(0, string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _cooldown.FormatDecimalValue()).ColorToNewLevel());
            localization.Insert(1, string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), _cooldownBetweenNovas.FormatDecimalValue()).ColorToNewLevel());

            return localization.ToArray();
        }
    }
}
