/*
 * Gives each damage event the owner deals to another character a chance to apply a stacking
 * corruption debuff, capped at five stacks. Each proc also deals immediate damage equal to the
 * per-stack damage times the resulting stack count. Stacking works by reading the existing
 * debuff's stacks, removing it and applying a fresh instance, with DoT and bonus stats multiplied
 * by the new count. SetCurrentSkillLevel supplies the chance, DoT, per-stack damage and stats, so
 * it must run before any proc.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using CyroRia.VFX;
using UnityEngine;
using static Extensions;

namespace CyroRia.Skills
{
    public class S_Skill_Corruption : S_SkillInstance
    {
        /// <summary>
        /// Cap on stacks, which also caps the scaling of DoT, stats and immediate damage.
        /// </summary>
        private const int MAX_STACKS = 5;

        //Level data
        private VFXEffect _vfxEffect;
        private float _procChance;

        private S_DotInstance _dotDamage;
        private S_DamageRange _damageRange;
        private SO_DamageDebuff _debuffToApply;

        //level dependent additional stats
        private S_Stat[] _baseStats;

        /// <summary>
        /// The constructor stores only the debuff asset and impact effect; everything per-level
        /// comes from SetCurrentSkillLevel.
        /// </summary>
        public S_Skill_Corruption(S_Character character, SO_SkillConfig_Corruption config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _debuffToApply = config.Debuff;
            _vfxEffect = config.ImpactEffect;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnDamageDealt.AddListener(OnDamageDealt);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnDamageDealt.RemoveListener(OnDamageDealt);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            SO_SkillConfig_Corruption.CorruptionLevel corruptionLevel = (SO_SkillConfig_Corruption.CorruptionLevel)_currentLevel;
            _procChance = corruptionLevel.ChanceToApplyOnHit;
            _dotDamage = corruptionLevel.DamageOverTime.Clone();
            _damageRange = corruptionLevel.DamagePerStack.Clone();
            _baseStats = corruptionLevel.StatsPerStack.CloneStats();
        }

        private void OnDamageDealt(S_Damage damageInstance, S_Character target, float totalAmount)
        {
            // Check that we do not target ourselves
            if (target == OwnerCharacter)
            {
                return;
            }

            // No damage-flag filter, so any damage the owner deals to another character can proc.
            if (OwnerCharacter.Stats.ShouldProc(_procChance))
            {
                int currentStacks = 1;
                if (target.HasBuffOfType(_debuffToApply.BuffType))
                {
                    // The existing buff is removed and replaced rather than updated. For example,
                    // 3 stacks become 4, and 5 stays 5.
                    var existingBuff = target.GetBuffOfType(_debuffToApply.BuffType);
                    currentStacks = existingBuff.CurrentStacks;
                    existingBuff.RemoveBuff();
                    currentStacks++;
                    if (currentStacks > MAX_STACKS)
                    {
                        currentStacks = MAX_STACKS;
                    }

                    // The new instance gets the level DoT multiplied by the stack count.
                    var newBuffInstance = _debuffToApply.GetBuffInstance(SkillType, OwnerCharacter, target, _dotDamage * currentStacks);
                    // Stats are cloned each time, so multiplying amounts here leaves _baseStats at
                    // single-stack values.
                    S_Stat[] constantStats = _baseStats.CloneStats();
                    for (int i = 0; i < constantStats.Length; i++)
                    {
                        constantStats[i].Amount *= currentStacks;
                    }
                    newBuffInstance.OverrideStats(constantStats);
                    newBuffInstance.CurrentStacks = currentStacks;
                    newBuffInstance.ApplyBuff();
                }
                else
                {
                    var newBuffInstance = _debuffToApply.GetBuffInstance(SkillType, OwnerCharacter, target, _dotDamage);
                    // A fresh application starts at one stack with unmultiplied DoT and stats.
                    currentStacks = newBuffInstance.CurrentStacks = 1;
                    newBuffInstance.OverrideStats(_baseStats.CloneStats());
                    newBuffInstance.ApplyBuff();
                }

                DamageFlag damageFlags = DamageFlag.Skill;
                // For example, 10 per-stack damage at 4 stacks gives 40 before owner scaling,
                // dealt directly to the target.
                S_DamageRange damageRangeCopy = _damageRange * currentStacks;
                S_DamageRange[] damageRange = OwnerCharacter.Stats.ScaleDamageWithStats(damageRangeCopy, false, damageFlags);
                S_Damage damageInstance2 = new S_Damage(OwnerCharacter, damageRange, 0f, OwnerCharacter.transform.position, false, damageFlags, SkillType);
                target.TakeDamage(damageInstance2);

                S_VFXManager.PlayEffect(_vfxEffect, target.CharacterVisuals.Chest.position);

                SetInUse(true);
            }
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            //Only use in player UI or for tooltip calculations
            if (!includeBonuses || OwnerCharacter == null)
            {
                return base.FormatCurrentLevelLocalization(includeBonuses);
            }

            var toReturn = base.FormatCurrentLevelLocalization(includeBonuses);
            // The bonus view replaces three base lines: the scaled proc chance, the single-stack
            // damage, and the DoT after duration and skill scaling.
            toReturn[0] = OwnerCharacter.Stats.CalculateProcChance(_procChance).FormatStringPercentage().ColorToNewLevel();

            DamageFlag damageFlags = DamageFlag.Skill;
            S_DamageRange damageRange = _damageRange.Clone();
            S_DamageRange[] damageRange2 = OwnerCharacter.Stats.ScaleDamageWithStats(damageRange, false, damageFlags);
            toReturn[1] = damageRange2[0].ToStringWithDamageType().ColorToNewLevel();

            var dotClone = _dotDamage.Clone().ScaleWithDuration(OwnerCharacter.Stats);
            S_DamageInstance damageRaw = dotClone.Damage;
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref damageRaw, DamageFlag.Skill);
            dotClone.Damage = damageRaw;

            toReturn[2] = dotClone.ToStringWithDamageType().ColorToNewLevel();
            return toReturn;
        }
    }
}
