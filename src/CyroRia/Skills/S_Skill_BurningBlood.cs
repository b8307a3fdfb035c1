/*
 * Retaliates when the owner takes qualifying damage. Every enemy within the configured area
 * receives a fire damage-over-time debuff sized from the owner's maximum HP, and a VFX plays at
 * the owner. Damage dealt under this skill's type heals the owner by a life steal percentage.
 * SetCurrentSkillLevel supplies the DoT duration, the max-HP percentage and the life steal, and
 * the tooltip reads these same values.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.VFX;

namespace CyroRia.Skills
{
    public class S_Skill_BurningBlood : S_SkillInstance, IDurable
    {
        private SO_DamageDebuff _debuffToApply;
        private float _maxHPPercentDamagePerSecond;
        private float _duration;

        private float _area;
        private VFXEffect _vfxEffect;

        private float _fireLifeSteal;
        
        public S_Skill_BurningBlood(S_Character character, SO_SkillConfig_BurningBlood config, int desiredLevel) 
            : base(character, config, desiredLevel)
        {
            _debuffToApply = config.Debuff;
            _area = config.Area;
            _vfxEffect = config.VFXEffect;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnDamageReceived.AddListener(OnDamageReceived);
            OwnerCharacter.OnDamageDealt.AddListener(OnDamageDealt);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnDamageReceived.RemoveListener(OnDamageReceived);
            OwnerCharacter.OnDamageDealt.RemoveListener(OnDamageDealt);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);

            var castedConfig = _currentLevel as SO_SkillConfig_BurningBlood.BurningBloodLevel;
            _duration = castedConfig.DotDuration;
            _maxHPPercentDamagePerSecond = castedConfig.MaxHPPercentToDamage;
            _fireLifeSteal = castedConfig.FireLifeSteal;
        }

        private void OnDamageReceived(S_Damage instance, float amount)
        {
            // A hit carrying any one of these flags is ignored, so only damage without any of them
            // triggers the burst.
            if ((instance.Flags & (DamageFlag.AnyDamageOverTime | DamageFlag.Skill | DamageFlag.Melee)) != 0) return;

            // Example: 1000 max HP, a percentage of 10 and a duration of 5 seconds give 1000 × 10
            // / 100 / 5 = 20. Each enemy's debuff carries this amount.
            var dmg = new S_DamageInstance
            {
                Amount = OwnerCharacter.Stats.MaxHitPoints * _maxHPPercentDamagePerSecond / 100.0f / _duration,
                Type = DamageType.Fire
            };
            
            var enemies = S_CombatManager.GetEnemiesOfCharacterInRange(OwnerCharacter, OwnerCharacter.transform.position, _area);
            foreach (var enemy in enemies)
            {
                var debuff = _debuffToApply.GetBuffInstance(SkillType, OwnerCharacter, enemy, dmg); 
                // Each debuff's duration is overridden with the level's DoT duration before it is
                // applied.
                debuff.OverrideDuration(_duration, false);
                debuff.ApplyBuff();
            }
            
            S_VFXManager.PlayEffect(_vfxEffect, OwnerCharacter.transform.position);
            SetInUse(true);
        }
        
        private void OnDamageDealt(S_Damage damage, S_Character target, float amount)
        {
            // Only damage whose OwnerSkill matches this skill's type is counted. Example: 50
            // damage with a life steal of 20 heals 50 × 20 / 100 = 10.
            if (damage.OwnerSkill == SkillType)
            {
                OwnerCharacter.Heal(amount * _fireLifeSteal / 100.0f);
            }
        }
        
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
            {
                return base.FormatCurrentLevelLocalization(includeBonuses);
            }

            // The tooltip amount is the max-HP percentage without the division by duration that
            // OnDamageReceived applies. It is scaled through ScaleDotDamageInstance, and then both
            // the amount and the duration are multiplied by the IncreasedSkillDuration multiplier.
            var dotInstance = new S_DamageInstance
            {
                Amount = OwnerCharacter.Stats.MaxHitPoints * _maxHPPercentDamagePerSecond / 100.0f,
                Type = DamageType.Fire
            };
                
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref dotInstance, DamageFlag.Skill);
            
            var dot = new S_DotInstance
            {
                Damage = dotInstance,
                DotDuration = _duration
            };
            
            dotInstance.Amount *= OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
            // Reassigning dot.Damage ensures that dot carries the multiplied amount.
            dot.Damage = dotInstance;
            dot.DotDuration *= OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
            
            var params1 = dot.ToStringWithDamageType().ColorToNewLevel();
            var params2 = _fireLifeSteal.FormatStringPercentage().ColorToNewLevel();
            return new[] { params1, params2 };
        }
        
        /// <summary>
        /// The empty body means this skill's values do not react to duration scaling through
        /// IDurable.
        /// </summary>
        public void CalculateDurability()
        {
        }
    }
}
