/*
 * Turns an owner attack, once per cooldown, into a forward box sweep whose hits each set off an
 * aftershock area around the struck character. The owner's OnAttack event drives OnAttack, which
 * acts only once Tick has built _cooldownTimer up to _cooldown, and then resets it to zero. Both
 * sweep and aftershock damage come from the owner's current attack damage, scaled by their config
 * multipliers.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_TectonicStrike : S_SkillInstance
    {
        private VFXEffect _vfxEffect;
        private float _cooldown;
        private float _range;
        private float _area;
        private float _aftershockArea;
        private float _attackDamageMultiplier;
        private float _aftershockDamageMultiplier;

        /// <summary>
        /// Counts up from 0 with scaled time, so the first strike needs a full cooldown; OnAttack
        /// resets it to 0.
        /// </summary>
        private float _cooldownTimer;

        public S_Skill_TectonicStrike(S_Character character, SO_SkillConfig_TectonicStrike config, int desiredLevel) :
            base(character, config, desiredLevel)
        {
            _vfxEffect = config.VfxEffect;
            _cooldown = config.Cooldown;
            _range = config.Range;
            _area = config.Area;
            _aftershockArea = config.AftershockArea;
            _attackDamageMultiplier = config.AttackDamageMultiplier;
            _aftershockDamageMultiplier = config.AftershockDamageMultiplier;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            // Null-conditional, so a skill with no owner subscribes to nothing.
            OwnerCharacter?.OnAttack.AddListener(OnAttack);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter?.OnAttack.RemoveListener(OnAttack);
        }

        private void OnAttack()
        {
            // Ordinary attacks made before the cooldown is full pass through without the strike.
            if (_cooldownTimer < _cooldown)
                return;
            SetInUse(true);
            _cooldownTimer = 0f;
            var charTransform = OwnerCharacter.transform;
            var vfxInstance = S_VFXManager.GetFirstAvailable(_vfxEffect) as S_VFX_StabAttack;
            // The stab VFX starts 0.6 units above the owner and is sized by _range and _area.
            vfxInstance.Play(charTransform.position + Vector3.up * 0.6f, charTransform.forward, _range, _area, .4f);
            var flags = DamageFlag.Attack | DamageFlag.Skill | DamageFlag.AreaOfEffect;
            // Attack damage for the current attack under these flags, then multiplied: a
            // multiplier of 1.5 gives 150 percent.
            var damage = OwnerCharacter.Stats.CalculateAttackDamage(OwnerCharacter.Stats.CurrentAttack.DamageRanges,
                flags).Scale(_attackDamageMultiplier);
            var dmgInst = new S_Damage(OwnerCharacter, damage, 0, charTransform.position, false, flags, SkillType);
            var box = S_CombatManager.GetBoxSweep();
            // The sweep starts at the owner and runs _range along its facing, _area wide, carrying
            // the main hit.
            box.Init(charTransform.position, charTransform.forward, _area, _area, 0, _range, 0.8f, OwnerCharacter,
                dmgInst);
            box.OnCharacterHit.AddListener(hitTarget =>
            {
                // Aftershock damage is recomputed for each struck character from the current
                // attack, scaled by its own multiplier and flagged only as Skill.
                var aftershockAttackDamage = OwnerCharacter.Stats
                    .CalculateAttackDamage(OwnerCharacter.Stats.CurrentAttack.DamageRanges, flags)
                    .Scale(_aftershockDamageMultiplier);
                var aftershockDmgInst = new S_Damage(OwnerCharacter, aftershockAttackDamage, 0, box.Origin, true,
                    DamageFlag.Skill, SkillType.TectonicStrike);
                var aftershock = S_CombatManager.GetAreaGrow();
                // The area grows around the struck character up to _aftershockArea, with that
                // character passed to Init in an array.
                aftershock.Init(hitTarget.transform.position, 0f, _aftershockArea , .3f, OwnerCharacter, aftershockDmgInst, new S_Character[]{hitTarget});
                S_VFXManager.PlayEffect(VFXEffect.AreaStrike, hitTarget.transform.position + Vector3.up * 0.2f, _aftershockArea, OwnerCharacter.IsPlayer);
                aftershock.OnTargetHit.AddListener(target =>
                {
                    // Hit reactions for aftershock targets use the dominant type of the main sweep
                    // damage.
                    target.OnHit(OwnerCharacter, dmgInst.GetDominantType(), SkillType);
                });
            });
            box.OnTargetHit.AddListener((target) =>
            {
                target.OnHit(OwnerCharacter, dmgInst.GetDominantType(), SkillType);
            });
        }

        public override void Tick(float timeDelta)
        {
            base.Tick(timeDelta);
            _cooldownTimer += CalculateTimeDelta(timeDelta);
            if (_cooldownTimer >= _cooldown)
            {
                SetIsReady(true);
            }
            else
            {
                SetIsReady(false);
            }
            // Fill is elapsed time over cooldown: 3 of 6 seconds gives 0.5.
            SetFillAmount(_cooldownTimer / _cooldown);
            SetIsReady(_cooldownTimer >= _cooldown);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            // Without bonuses or an owner, the raw cooldown is shown; otherwise the cooldown after
            // CalculateCooldown is shown.
            if (!includeBonuses || OwnerCharacter == null)
            {
                var localizations = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
                localizations.Add(string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"),
                    _cooldown.FormatDecimalValue()));
                localizations.Add((_attackDamageMultiplier * 100f).FormatStringPercentage());
                localizations.Add((_aftershockDamageMultiplier * 100f).FormatStringPercentage());
                return localizations.ToArray();
            }

            var strings = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
            strings.Add(string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/SkillDurationDisplay"),
                CalculateCooldown(_cooldown).FormatDecimalValue()));
            strings.Add((_attackDamageMultiplier * 100f).FormatStringPercentage());
            strings.Add((_aftershockDamageMultiplier * 100f).FormatStringPercentage());
            return strings.ToArray();
        }
    }
}
