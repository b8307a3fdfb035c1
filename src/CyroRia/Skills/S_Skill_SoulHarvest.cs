/*
 * On each kill, grants the owner a barrier and reapplies a self buff carrying the level's per-kill
 * stats. The buff's duration is scaled by IncreasedSkillDuration. One buff instance is created on
 * the first kill and reused after that. SetCurrentSkillLevel loads the barrier, duration and stats
 * that kills rely on.
 */
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_SoulHarvest : S_SkillInstance, IDurable
    {
        S_Stat[] _bonusStatsPerKill;
        SO_BaseBuff _soulHarvestBuff;

        float _buffDuration;
        float _baseBuffDuration;
        float _barrierOnKill;

        /// <summary>
        /// Created on the first kill and reused afterwards.
        /// </summary>
        S_BaseBuffInstance _buffInst;

        public S_Skill_SoulHarvest(S_Character character, SO_SkillConfig_SoulHarvest config, int desiredLevel) : base(character, config, desiredLevel)
        {
            _soulHarvestBuff = config.SoulHarvestBuff;
        }

        public override void SubscribeActions()
        {
            base.SubscribeActions();
            OwnerCharacter.OnEnemyKilled.AddListener(OnEnemyKilled);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            OwnerCharacter.OnEnemyKilled.RemoveListener(OnEnemyKilled);
        }

        public override void SetCurrentSkillLevel(int level)
        {
            base.SetCurrentSkillLevel(level);
            SO_SkillConfig_SoulHarvest.SoulHarvestLevel skillLevel = (_currentLevel as SO_SkillConfig_SoulHarvest.SoulHarvestLevel);
            _barrierOnKill = skillLevel.BarrierOnKill;
            _baseBuffDuration = skillLevel.BuffDuration;
            _bonusStatsPerKill = skillLevel.StatsOnKill.CloneStats();

            CalculateDurability();
        }

        private void OnEnemyKilled(S_Character enemy)
        {
            OwnerCharacter.Stats.AddBarrier(_barrierOnKill);

            if (_buffInst == null)
                _buffInst = _soulHarvestBuff.GetBuffInstance(SkillType, OwnerCharacter, OwnerCharacter);

            // An active buff is removed first, so each kill reapplies it with a freshly computed
            // duration and cloned stats.
            if (OwnerCharacter.HasBuff(_buffInst))
                _buffInst.RemoveBuff();

            CalculateDurability();

            // A fresh clone per kill means the buff never holds the level's own array.
            _buffInst.OverrideStats(_bonusStatsPerKill.CloneStats());
            _buffInst.OverrideDuration(_buffDuration, true);
            _buffInst.ApplyBuff();
        }

        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            if (!includeBonuses || OwnerCharacter == null)
                return base.FormatCurrentLevelLocalization(includeBonuses);

            var levelDescriptions = base.FormatCurrentLevelLocalization(includeBonuses);

            CalculateDurability();

            // Index 3 expects the base strings to have at least four entries; that entry is
            // replaced with the scaled duration.
            levelDescriptions[3] = string.Format(Extensions.GetTranslation("UI/SkillDurationDisplay"), _buffDuration.FormatDecimalValue()).ColorToNewLevel();

            return levelDescriptions;
        }


        /// <summary>
        /// Scales the base duration by the owner's IncreasedSkillDuration multiplier, so base 4 and
        /// multiplier 1.25 give 5. With no owner, the base value is kept.
        /// </summary>
        public void CalculateDurability()
        {
            if (OwnerCharacter == null)
            {
                _buffDuration = _baseBuffDuration;
                return;
            }

            _buffDuration = _baseBuffDuration * OwnerCharacter.Stats.CalculateMultiplier(StatType.IncreasedSkillDuration);
        }
    }
}
