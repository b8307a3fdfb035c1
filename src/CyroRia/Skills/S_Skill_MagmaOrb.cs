/*
 * Launches a fire orb at the owner's facing target when the owner attacks once the cooldown has
 * run out. Fire-dominant damage that the owner deals adds stacks, and the stacks raise the next
 * orb's impact and burn damage. Tick advances the timer and the readiness display, OnAttack checks
 * the timer before calling Fire, and Fire resets both the timer and the stacks. Fire and the level
 * text read _damageRange and _dotDamage, which are assigned only in SetCurrentSkillLevel.
 */
using UnityEngine;
using CyroRia.Characters;
using CyroRia.Stats;
using CyroRia.Combat;
using CyroRia.VFX;
using CyroRia.Buffs;
using UnityEngine.AI;
using System;

namespace CyroRia.Skills
{
    public class S_Skill_MagmaOrb : S_SkillInstance
    {
        float _cooldown;
        float _area;
        S_DamageRange _damageRange;
        S_DotInstance _dotDamage;

        SO_BaseBuff _dotDebuff;

        float _cooldownTimer;

        /// <summary>
        /// Percent bonus per stack: at 5 with 4 stacks the damage multiplier is 1 + 4 * 5 / 100 =
        /// 1.2.
        /// </summary>
        float _damagePerStack;

        public S_Skill_MagmaOrb(
            S_Character character,
            SO_SkillConfig_MagmaOrb config,
            int desiredLevel
        ) : base(character, config, desiredLevel)
        {
            _area = config.Area;
            _dotDebuff = config.DotDebuff;
            _cooldown = config.Cooldown;
            _damagePerStack = config.IncreasedDamagePerStack;
            // Starting at zero means the orb cannot fire until one full cooldown has passed after
            // construction.
            _cooldownTimer = 0;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnAttack.AddListener(OnAttack);
            OwnerCharacter.OnDamageDealt.AddListener(OnFireDamageDealt);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnAttack.RemoveListener(OnAttack);
            OwnerCharacter.OnDamageDealt.RemoveListener(OnFireDamageDealt);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            // The cast assumes the base class stored a MagmaOrbLevel for this config, and it
            // throws otherwise.
            SO_SkillConfig_MagmaOrb.MagmaOrbLevel magmaOrbLevel = (SO_SkillConfig_MagmaOrb.MagmaOrbLevel)_currentLevel;
            _damageRange = magmaOrbLevel.DamageRange.Clone();
            _dotDamage = magmaOrbLevel.DamageOverTime;
        }

        void OnFireDamageDealt(S_Damage damage, S_Character target, float amount)
        {
            // Only hits whose dominant type is Fire add a stack. Other damage types leave the
            // stack count unchanged.
            if(damage.GetDominantType() == DamageType.Fire)
            {
                AddStack(0);
            }
        }

        void OnAttack()
        {
            // An attack made during the cooldown is dropped, not queued. Only a later attack can
            // fire the orb.
            if(_cooldownTimer < _cooldown)
            {
                return;
            }

            Fire();
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);

            _cooldownTimer += CalculateTimeDelta(timeDelta);

            // The ratio keeps growing past 1 while the skill waits. For example, 3 of 6 seconds
            // gives 0.5.
            SetFillAmount(_cooldownTimer / _cooldown);
            SetIsReady(_cooldownTimer >= _cooldown);
        }

        void Fire()
        {
            // Without a facing target, Fire returns before the timer and stacks are reset, so the
            // next attack tries again with the stacks it has built up.
            if (OwnerCharacter.FacingCharacter == null)
            {
                return;
            }

            SetInUse(true);

            DamageFlag damageFlag = DamageFlag.Skill | DamageFlag.Projectile | DamageFlag.AreaOfEffect;

            // The stack multiplier is applied before stat scaling, and it is computed once at
            // launch.
            S_DamageRange[] scaledDamage = OwnerCharacter.Stats.ScaleDamageWithStats(_damageRange * (1 + TotalStacks * _damagePerStack / 100), false, damageFlag);
            S_Damage dmgInst = new(OwnerCharacter, scaledDamage, 0, OwnerCharacter.transform.position, true, damageFlag, SkillType);

            S_Missile missile = S_CombatManager.LaunchMissile(MissileType.MagmaOrb, dmgInst, OwnerCharacter.Head.position, OwnerCharacter.FacingCharacter, OwnerCharacter.Collider, 13f) as S_Missile;

            // The burn is cloned and scaled by the same stack multiplier. The lambda captures this
            // copy, so the ResetStacks call below does not weaken the orb already in flight.
            S_DotInstance dotDmg = _dotDamage.Clone();
            dotDmg *= 1 + TotalStacks * _damagePerStack / 100;

            missile.OnHit.AddListener((target) =>
            {
                // If the hit has no target, the area and the effect are centred on the missile
                // itself.
                Vector3 location = target != null ? target.transform.position : missile.transform.position;

                if (target != null)
                {
                    (_dotDebuff as SO_DamageDebuff).GetBuffInstance(SkillType, OwnerCharacter, target, dotDmg).ApplyBuff();
                }

                S_AreaGrow areaGrow = S_CombatManager.GetAreaGrow();
                areaGrow.Init(location, 0, _area, 0.3f, OwnerCharacter, dmgInst, new S_Character[] { target });
                // Every character the expanding area reaches gets the same scaled burn debuff as
                // the direct target.
                areaGrow.OnCharacterHit.AddListener((hitTarget) =>
                {
                    (_dotDebuff as SO_DamageDebuff).GetBuffInstance(SkillType, OwnerCharacter, hitTarget, dotDmg).ApplyBuff();
                });
                S_VFXManager.PlayEffect(VFXEffect.FireNova, location + Vector3.up * 0.2f, _area, OwnerCharacter.IsPlayer);
            });

            // The reset runs as soon as the missile is launched, not when it hits.
            _cooldownTimer = 0;

            ResetStacks();
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            // Without bonuses or an owner, the base strings are kept and the per-stack percent and
            // the raw cooldown are appended.
            if(!includeBonuses || OwnerCharacter == null)
            {
                var tmpFmt = new System.Collections.Generic.List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
                tmpFmt.Add(Extensions.ColorToNewLevel(Extensions.FormatStringPercentage(_damagePerStack)));
                tmpFmt.Add(Extensions.ColorToNewLevel(string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(_cooldown))));
                
                return tmpFmt.ToArray();
            }

            var strFmt = new System.Collections.Generic.List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
            // With bonuses, entries 0 and 1 are replaced with the impact and burn values scaled by
            // the owner's stats, and the cooldown shown is the adjusted one.
            S_DamageRange dmgFmt = _damageRange * OwnerCharacter.Stats.CalculateDamageIncreaseMultiplier(_damageRange.Type);
            S_DotInstance dotDmgFmt = _dotDamage.Clone();
            S_DamageInstance inst = dotDmgFmt.Damage;
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref inst, DamageFlag.Skill);
            dotDmgFmt.Damage = inst;

            strFmt[0] = Extensions.ColorToNewLevel(dmgFmt.ToStringWithDamageType());
            strFmt[1] = Extensions.ColorToNewLevel(dotDmgFmt.ToStringWithDamageType());
            strFmt.Add(Extensions.ColorToNewLevel(Extensions.FormatStringPercentage(_damagePerStack)));
            strFmt.Add(Extensions.ColorToNewLevel(string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(CalculateCooldown(_cooldown)))));

            return strFmt.ToArray();
        }

        protected override string[] FormatPreviousLevelLocalization()
        {
            var tmp = new System.Collections.Generic.List<string>(base.FormatPreviousLevelLocalization());
            tmp.Add(Extensions.ColorToNewLevel(Extensions.FormatStringPercentage(_damagePerStack)));
            tmp.Add(Extensions.ColorToNewLevel(string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Extensions.FormatDecimalValue(_cooldown))));
            
            return tmp.ToArray();
        }
    }
}
