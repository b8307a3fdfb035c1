/*
 * Retaliates against each direct hit the owner takes with an armor-based area burst. The burst's
 * damage grows with armor. Each enemy it hits grants the owner a buff adding armor, so armor and
 * damage feed each other. The per-level values are loaded by SetCurrentSkillLevel and are unset
 * until it runs.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;
using System.Collections.Generic;

namespace CyroRia.Skills {
    public class S_Skill_Retribution : S_SkillInstance {
        private VFXEffect _vfxEffect;
        private float _area;
        private S_DamageRange _baseDamage;

        private float _damagePerPointOfArmor;
        private SO_BaseBuff _retributionBuff;

        private float _armorPerEnemyHit;
        public S_Skill_Retribution(S_Character character, SO_SkillConfig_Retribution config, int desiredLevel) : base(character, config, desiredLevel) {
            _vfxEffect = config.VfxEffect;
            _area = config.Area;
            _retributionBuff = config.RetributionBuff;
        }

        public override void SubscribeActions() {
            base.SubscribeActions();
            OwnerCharacter.OnDamageReceived.AddListener(OnDamageReceived);
        }
        public override void UnsubscribeActions() {
            base.UnsubscribeActions();
            OwnerCharacter.OnDamageReceived.RemoveListener(OnDamageReceived);
        }

        public override void SetCurrentSkillLevel(int level) {
            base.SetCurrentSkillLevel(level);
            // The base class's current level is expected to be a RetributionLevel for this config.
            SO_SkillConfig_Retribution.RetributionLevel retributionLevel = (SO_SkillConfig_Retribution.RetributionLevel)_currentLevel;
            _baseDamage = retributionLevel.BaseDamage.Clone();
            _damagePerPointOfArmor = retributionLevel.DamagePerPointOfArmor;
            _armorPerEnemyHit = retributionLevel.ArmorPerEnemyHit;
        }

        private void OnDamageReceived(S_Damage instance, float amount) {
            // Reflected, on-hit and DoT damage are skipped, so the burst's own reflected hits
            // cannot retrigger it.
            if(((int)instance.Flags & (int)(DamageFlag.Reflected | DamageFlag.OnHit | DamageFlag.Dot)) > 0) {
                return;
            }
            SetInUse(true);
            Transform ownerTransform = OwnerCharacter.transform;
            // The visual is parented to the owner so it follows them.
            S_VFXManager.PlayEffect(_vfxEffect, ownerTransform.position + Vector3.up * 0.2f, _area, OwnerCharacter.IsPlayer).Transform.SetParent(ownerTransform);
            S_AreaGrow areaGrow = S_CombatManager.GetAreaGrow();
            DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            // Example: base 10 plus 200 armor at 0.05 per point gives 20 before stat scaling.
            S_DamageRange damageRange = _baseDamage + OwnerCharacter.Stats.GetStatAmount(StatType.Armor) * _damagePerPointOfArmor;
            S_DamageRange[] areaDamages = OwnerCharacter.Stats.ScaleDamageWithStats(damageRange, false, damageFlags);
            S_Damage areaDamageInstance = new S_Damage(OwnerCharacter, areaDamages, 0f, ownerTransform.position, false, damageFlags, SkillType);
            // The burst is anchored on the owner's transform rather than a fixed point.
            areaGrow.Init(ownerTransform, 0f, _area, 0.1f, OwnerCharacter, areaDamageInstance);
            // The listener is added to each new area grow, so buffs only come from this burst's
            // hits.
            areaGrow.OnCharacterHit.AddListener(OnCharacterHit);
        }

        private void OnCharacterHit(S_Character target) {
            // Allies and null targets grant nothing.
            if(target != null && target.IsEnemyOf(OwnerCharacter)) {
                S_BaseBuffInstance instance = _retributionBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);
                // Each enemy hit gets a separate buff instance whose stats are replaced with a
                // single armor stat of _armorPerEnemyHit.
                instance.OverrideStats(new S_Stat[] { new S_Stat(StatType.Armor) { Amount = _armorPerEnemyHit } });
                instance.ApplyBuff();
            }
        }

        /// <summary>
        /// With bonuses, appends the current armor-scaled burst damage to the base strings. Only
        /// the first scaled range is shown.
        /// </summary>
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses) {
            if(!includeBonuses || OwnerCharacter == null) {
                return base.FormatCurrentLevelLocalization(includeBonuses);
            }

            List<string> list = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));


            DamageFlag damageFlags = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            S_DamageRange damageRange = _baseDamage + OwnerCharacter.Stats.GetStatAmount(StatType.Armor) * _damagePerPointOfArmor;
            S_DamageRange[] areaDamages = OwnerCharacter.Stats.ScaleDamageWithStats(damageRange, false, damageFlags);
            list.Add(areaDamages[0].ToStringWithDamageType().ColorToNewLevel());

            return list.ToArray();
        }
    }
}
