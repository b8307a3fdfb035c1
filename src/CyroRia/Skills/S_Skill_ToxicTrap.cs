/*
 * Plants a damaging trap at the owner's position each time the owner starts a dash.
 * SetCurrentSkillLevel clones the level's damage over time and, when the config names a debuff,
 * builds one debuff instance with the level's stats. PlantTrap hands both to the combat manager
 * and marks the skill in use. With bonuses, the tooltip replaces its first entry with the damage
 * over time scaled by the owner's stats.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_ToxicTrap : S_SkillInstance
    {
        private float _area;
        private float _trapDuration;
        private TrapType _trapType;
        private S_DotInstance _dotDamage;
        
        private SO_BaseBuff _debuffToApply; 
        /// <summary>
        /// Built once per level change and handed to every trap planted after that.
        /// </summary>
        private S_BaseBuffInstance _buffInst;
        
        public S_Skill_ToxicTrap(S_Character character, SO_SkillConfig_ToxicTrap config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _area = config.Area;
            _trapDuration = config.TrapDuration;
            _trapType = config.TrapType;
            _debuffToApply = config.BuffToApply;
        }
        
        public override void SubscribeActions()
        {
            base.SubscribeActions();

            OwnerCharacter.OnDashStart.AddListener(OnDashStart);
        }
        
        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();

            OwnerCharacter.OnDashStart.RemoveListener(OnDashStart);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            
            var levelInst = (SO_SkillConfig_ToxicTrap.ToxicTrapLevel) _currentLevel;

            _dotDamage = levelInst.DamageOverTime.Clone();
            
            if(_debuffToApply != null)
            {
                // No target is passed here; the instance carries only the skill type, the owner
                // and the overridden stats.
                _buffInst = _debuffToApply.GetBuffInstance(SkillType, OwnerCharacter, null);
                _buffInst.OverrideStats(levelInst.DebuffStats);
            }
        }

        private void OnDashStart()
        {
            PlantTrap();
        }
        
        private void PlantTrap()
        {
            // Traps tick every 0.5 seconds, start inactive, and expire after the config's trap
            // duration.
            var trap = S_CombatManager.PlantTrap(
                position: OwnerCharacter.transform.position,
                dot: _dotDamage, 
                radius: _area,
                tickRate: 0.5f,
                maxLifetime: _trapDuration,
                isActivated: false,
                trapType: _trapType,
                owner: OwnerCharacter, 
                ownerSkill: SkillType);
            
            (trap as S_Trap).OverrideBuffInstances(new[] {_buffInst});
           
            SetInUse(true);
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null) 
                return base.FormatCurrentLevelLocalization(includeBonuses);

            //Get original values
            var stringArray = base.FormatCurrentLevelLocalization(includeBonuses);
            
            //Multiply certain values, such as damage and duration
            var tempDot = _dotDamage.Clone();
            // Works on a clone, so the stored damage over time is never scaled itself.
            var tempDamageInstance = tempDot.Damage;
            OwnerCharacter.Stats.ScaleDotDamageInstance(ref tempDamageInstance, DamageFlag.Skill);
            // The skill duration multiplier scales both the damage amount and the duration.
            // Example: a multiplier of 1.5 turns an amount of 40 and a duration of 4 into 60 and
            // 6.
            tempDamageInstance.Amount *= OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
            
            tempDot.Damage = tempDamageInstance;
            tempDot.DotDuration *= OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);

            //replace things
            stringArray[0] = tempDot.ToStringWithDamageType().ColorToNewLevel();
            
            return stringArray;
        }
    }
}
