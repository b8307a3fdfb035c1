/*
 * Gives the owner's hits a chance to put a damage over time debuff on the target. On each damage
 * event it skips damage to the owner and damage flagged as damage over time. It then rolls the
 * level's proc chance through the owner's stats and, on success, applies a fresh debuff instance
 * carrying the level's damage over time. The tooltip shows the stat-adjusted proc chance and the
 * scaled damage over time.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_VenomousCoating : S_SkillInstance
    {
        private float _procChance;
        private S_DotInstance _dotDamage;
        private SO_DamageDebuff _debuffToApply;

        public S_Skill_VenomousCoating(S_Character character, SO_SkillConfig_VenomousCoating config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _debuffToApply = config.Debuff;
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
            
            var levelInstance = (SO_SkillConfig_VenomousCoating.VenomousCoatingLevel) _currentLevel;

            _procChance = levelInstance.ChanceToApplyOnHit;
            _dotDamage = levelInstance.DamageOverTime.Clone();
        }

        private void OnDamageDealt(S_Damage damageInstance, S_Character target, float amount)
        {
            if (target == OwnerCharacter) return;
            
            //This removes weird infinite venomous proc loops
            if ((damageInstance.Flags & DamageFlag.Dot) != 0) return;
            
            if (OwnerCharacter.Stats.ShouldProc(_procChance))
            {
                // Each proc creates a new debuff instance, with the owner as source and the hit
                // character as target.
                _debuffToApply.GetBuffInstance(SkillType, OwnerCharacter, target, _dotDamage).ApplyBuff();

                SetInUse(true);
            }
        }
        
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null) 
                return base.FormatCurrentLevelLocalization(includeBonuses);

            // Scaling works on a clone, so the stored level value stays unscaled.
            var tempDot = _dotDamage.Clone();
            var tempDamageInstance = tempDot.Damage;
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref tempDamageInstance, DamageFlag.Skill);
            tempDot.Damage = tempDamageInstance;

            return new[] {
                OwnerCharacter.Stats.CalculateProcChance(_procChance).FormatStringPercentage().ColorToNewLevel(),
                tempDot.ToStringWithDamageType().ColorToNewLevel()
            };
        }
    }
}
