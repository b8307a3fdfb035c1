/*
 * Drops a meteor on a nearby enemy each time the cooldown elapses during combat. On impact it
 * grows a damage area at the target's position and plants a lingering burn trap there. Tick runs
 * the cooldown, target search and readiness, and SetCurrentSkillLevel supplies the impact and burn
 * values that the impact callback reads. The level text places the cooldown entry first.
 */
using UnityEngine;
using System.Collections.Generic;

using I2.Loc;
using UnityEngine.Events;

using CyroRia.Characters;
using CyroRia.Stats;
using CyroRia.Combat;
using CyroRia.VFX;

namespace CyroRia.Skills
{
    public class S_Skill_Meteor : S_SkillInstance
    {
        float _cooldown;
        float _cooldownTimer;

        float _areaOfEffect;
        float _maxRange;
        S_DamageRange _damageRange;

        S_DotInstance _dotDamage;

        /// <summary>
        /// Both events are invoked in Tick during the same call, OnMeteorHit right after the cast
        /// rather than at impact. Listeners that need the actual impact must use the effect's
        /// OnImpact.
        /// </summary>
        public UnityEvent OnMeteorBeginCast;
        public UnityEvent OnMeteorHit;

        public S_Skill_Meteor(
            S_Character character,
            SO_SkillConfig_Meteor config,
            int desiredLevel
        ) : base(character, config, desiredLevel)
        {
            _cooldown = config.Cooldown;
            _areaOfEffect = config.AreaOfEffect;
            _maxRange = config.MaxRange;

            OnMeteorBeginCast = new UnityEvent();
            OnMeteorHit = new UnityEvent();
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            SO_SkillConfig_Meteor.MeteorLevel meteorLevel = (SO_SkillConfig_Meteor.MeteorLevel)_currentLevel;
            _damageRange = meteorLevel.ImpactDamage.Clone();
            _dotDamage = meteorLevel.DamageOverTime.Clone();
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            _cooldownTimer += CalculateTimeDelta(timeDelta);

            if(_cooldownTimer >= _cooldown)
            {
                SetIsReady(true);

                // Out of combat this returns before SetFillAmount, so the fill keeps its last
                // value while the skill shows ready.
                if(!OwnerCharacter.InCombat)
                {
                    return;
                }

                S_Character[] potentialTargets = S_CombatManager.GetRegisteredEnemiesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, _maxRange);
                // With no enemy in range the timer is not reset, so the search repeats every tick
                // until a target appears.
                if (potentialTargets.Length != 0)
                {
                    // The first entry returned by the combat manager is used, in whatever order it
                    // gives.
                    S_Character target = potentialTargets[0];
                    Vector3 targetPos = target.transform.position;

                    // The target position is captured here, so the impact lands where the target
                    // stood when the meteor was cast.
                    S_VFX_Meteor meteorVFX = S_VFXManager.PlayEffect(VFXEffect.Meteor, targetPos) as S_VFX_Meteor;
                    meteorVFX.SetAllied(OwnerCharacter.IsPlayer);

                    OnMeteorBeginCast.Invoke();
                    meteorVFX.OnImpact.AddListener(() =>
                    {
                        S_AreaGrow areaGrowth = S_CombatManager.GetAreaGrow();

                        DamageFlag flags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
                        S_DamageRange[] scaledDamage = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange, false, flags);
                        S_Damage dmgInst = new S_Damage(OwnerCharacter, scaledDamage, 0, targetPos, flag: flags, ownerSkill: SkillType);

                        areaGrowth.Init(targetPos, 0, _areaOfEffect, 0.3f, OwnerCharacter, dmgInst);

                        S_CombatManager.PlantTrap(targetPos, _dotDamage, _areaOfEffect, 0.5f, 0, true, TrapType.MeteorLingeringBurn, OwnerCharacter, SkillType);
                    });

                    _cooldownTimer = 0;
                    OnMeteorHit.Invoke();
                }
            }
            else
            {
                SetIsReady(false);
            }

            SetFillAmount(_cooldownTimer / _cooldown);
        }

        protected override string[] FormatPreviousLevelLocalization()
        {
            var tmp = new System.Collections.Generic.List<string>(base.FormatPreviousLevelLocalization());
            // The cooldown is inserted at index 0 so it comes before the base entries.
            tmp.Insert(0, Extensions.ColorToNewLevel(string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(_cooldown))));
 
            return tmp.ToArray();
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if(!includeBonuses || OwnerCharacter == null)
            {
                var tmpFmt = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
                tmpFmt.Insert(0, Extensions.ColorToNewLevel(string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(_cooldown))));
                return tmpFmt.ToArray();
            }

            S_DamageRange dmgFmt = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);
            S_DotInstance dotDmgFmt = _dotDamage.Clone();
            S_DamageInstance inst = dotDmgFmt.Damage;
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref inst, DamageFlag.Skill);
            dotDmgFmt.Damage = inst;

            // With bonuses the array is built fresh in the order cooldown, impact, burn, and
            // nothing comes from the base formatter.
            return new string[]
            {
                Extensions.ColorToNewLevel(string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(CalculateCooldown(_cooldown)))),
                Extensions.ColorToNewLevel(dmgFmt.ToStringWithDamageType()),
                Extensions.ColorToNewLevel(dotDmgFmt.ToStringWithDamageType()),
            };
        }
    }
}
