/*
 * Runtime state of one skill owned by a character. The constructor copies display data from an
 * SO_SkillConfig, sets the starting level and, for the player, restores saved kill and damage
 * totals. Level data is resolved from the config's level table, and levels past its end are built
 * by repeatedly adding the config's scaling block. Subclasses hook events through
 * SubscribeActions/UnsubscribeActions and are driven by Tick and FixedTick. They can also override
 * the localization formatters, which GetLocalizationParams uses to show the previous and current
 * level values side by side.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Stats;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Skills
{
    public abstract class S_SkillInstance
    {
        public Sprite Icon;
        public SkillType SkillType;
        public SkillGroup SkillGroup;
        public Rarity SkillRarity;
        public List<SkillTags> SkillTags;
        public string NameSuffix;
        public S_Character OwnerCharacter;
        public int Kills;
        public float DamageDone;
        public float[] StoredData;
        public int BaseSkillLevel { get; private set; }
        public int CurrentSkillLevel { get; private set; }
        public bool IsReady { get; private set; }
        public float FillAmount { get; private set; }
        public bool InUse { get; private set; }
        public int TotalStacks { get; private set; }
        /// <summary>
        /// Tracks only whether the base SubscribeActions ran more recently than UnsubscribeActions.
        /// UnsubscribeIfSubscribed relies on it to avoid removing listeners twice.
        /// </summary>
        public bool Subscribed => _actionsSubscribed;
        public virtual bool IsActiveSkill => false;
        /// <summary>
        /// Time since InUse was last set. Tick clears InUse once this reaches 0.25 seconds.
        /// </summary>
        protected float _inUseTimer;
        
        public UnityEvent OnDemanded;
        
        protected SO_SkillConfig _config;
        protected S_SkillLevel _currentLevel;
        
        private bool _actionsSubscribed = false;
        protected S_InventoryItem _ownerItem;
        protected string _statIncrease;
        
        public S_SkillInstance(S_Character character, SO_SkillConfig config, int desiredLevel = 1)
        {
            // With a null config, the constructor stops here, leaving every field at its default:
            // level 0, not ready, no owner.
            if (config == null) return;
            _config = config;
            OwnerCharacter = character;
            Icon = config.Icon;
            SkillType = config.SkillType;
            SkillGroup = config.SkillGroup;
            SkillRarity = config.SkillRarity;
            NameSuffix = config.NameSuffix;
            SkillTags = config.SkillTags;
            
            SetIsReady(true);
            SetFillAmount(1f);
            SetTotalStacks(0);
            // base level starts at 1, never lower
            SetBaseLevel(Mathf.Max(1, desiredLevel));
            SetCurrentSkillLevel(desiredLevel);

            // Only player-owned skills, and only while a world manager exists, pull kill and
            // damage totals from the save. Mathf.Max keeps whichever is larger, so a fresh
            // instance at 0 takes the saved values.
            if (character != null && character.IsPlayer && S_WorldManager.Exists)
            {
                Dictionary<SkillType, S_SkillSaveData> skillData = S_WorldManager.WorldData.PlayerSaveData.Skills.SkillData;
                if (skillData.ContainsKey(SkillType))
                {
                    S_SkillSaveData saveData = skillData[SkillType];
                    Kills = Mathf.Max(Kills, saveData.Kills);
                    DamageDone = Mathf.Max(DamageDone, saveData.DamageDone); 
                }
            }
        }
            
        public virtual void SubscribeActions()
        {
            _actionsSubscribed = true;
        }

        public virtual void UnsubscribeIfSubscribed()
        {
            if (Subscribed)
            {
                UnsubscribeActions();
            }
        }
        
        public virtual void UnsubscribeActions()
        {
            _actionsSubscribed = false;
        }
        
        public virtual void SetOwnerItem(S_InventoryItem item)
        {
            _ownerItem = item;
        }

        /// <summary>
        /// Scales an authored cooldown by the owner's CooldownReduction multiplier. For example, 10
        /// seconds with a multiplier of 0.8 gives 8 seconds. Ownerless skills keep the input.
        /// </summary>
        protected float CalculateCooldown(float input)
        {
            if (OwnerCharacter == null) return input;
            return input * OwnerCharacter.Stats.CalculateMultiplier(StatType.CooldownReduction);
        }

        /// <summary>
        /// The inverse of CalculateCooldown applied to elapsed time. Dividing a 1 second delta by
        /// 0.8 advances a timer by 1.25 seconds, so an unscaled 10 second timer finishes in 8 real
        /// seconds.
        /// </summary>
        protected float CalculateTimeDelta(float timeDelta)
        {
            if (OwnerCharacter == null) return timeDelta;
            return timeDelta / OwnerCharacter.Stats.CalculateMultiplier(StatType.CooldownReduction);
        }

        public virtual void SetBaseLevel(int level)
        {
            BaseSkillLevel = level;
        }

        public virtual void SetCurrentSkillLevel(int level)
        {
            // The level resets to 0 first, so configs with no level table report level 0. In that
            // case _currentLevel is left unchanged.
            CurrentSkillLevel = 0;
            if (_config == null) return;
            if (_config.SkillLevels.Length == 0) return;
            CurrentSkillLevel = level;
            _currentLevel = GetSkillLevel(level);
        }

        /// <summary>
        /// Returns a scaled skill level if beyond SkillLevels length, using Mast scaling. No allocations on the SkillLevels array
        /// Compares to the default level's scaling (last until mast) so new level ups will have an appreciable difference
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private S_SkillLevel GetSkillLevel(int level)
        {
            if (_config == null) return null;
            if (_config.SkillLevels.Length == 0) return null;
            // within defined levels
            if (level <= _config.SkillLevels.Length)
            {
                return _config.SkillLevels[level - 1].Clone();
            }

            // beyond defined levels, apply scaling
            int scalingSteps = level - _config.SkillLevels.Length;
            S_SkillLevel currentLevel = _config.SkillLevels[_config.SkillLevels.Length - 1].Clone();
            for (int i = 0; i < scalingSteps; i++)
            {
                currentLevel.Add(_config.SkillScalingPastMastLevel);
            }

            return currentLevel;
        }

        /// <summary>
        /// Max authored level (does not count scaling past Mast).
        /// </summary>
        public int MaxDefinedLevel =>
            _config == null ? 1 : Mathf.Max(1, _config.SkillLevels.Length);

        /// <summary>
        /// The previous level is rebuilt from the config on each call rather than cached, including
        /// scaled levels past the table.
        /// </summary>
        protected S_SkillLevel GetPreviousLevel()
        {
            return GetSkillLevel(CurrentSkillLevel - 1);
        }

        public virtual void SetIsReady(bool isReady)
        {
            IsReady = isReady;
        }
        
        public virtual void SetFillAmount(float fillAmount)
        {
            FillAmount = fillAmount;
        }
        
        public virtual void SetTotalStacks(int totalStacks)
        {
            TotalStacks = totalStacks;
        }
        
        /// <summary>
        /// A maxStacks of 0 or less means no cap. With a cap of 3, a fourth AddStack increments to
        /// 4 and then clamps back to 3.
        /// </summary>
        public virtual void AddStack(int maxStacks = 0)
        {
            TotalStacks++;
            if (maxStacks > 0)
            {
                TotalStacks = Mathf.Min(maxStacks, TotalStacks);
            }
        }

        public virtual void ResetStacks()
        {
            SetTotalStacks(0);
        }

        /// <summary>
        /// Resetting the timer on every call restarts the 0.25 second InUse window, so repeated
        /// calls keep the skill marked in use.
        /// </summary>
        public virtual void SetInUse(bool inUse)
        {
            _inUseTimer = 0f;
            InUse = inUse;
        }

        public virtual void Tick(float timeDelta)
        {
            // InUse is a short pulse: it drops after at least 0.25 seconds of accumulated
            // timeDelta since the last SetInUse.
            if (InUse)
            {
                _inUseTimer += timeDelta;
                if (_inUseTimer >= 0.25f)
                {
                    _inUseTimer = 0f;
                    InUse = false;
                }
            }
        }

        public virtual void FixedTick(float fixedTimeDelta)
        {
        }

        public virtual void DemandExecution()
        {
            OnDemanded?.Invoke();
        }

        public virtual void AnimationEnd() { }

        public virtual float[] GetStoredData()
        {
            return new float[0];
        }
        
        public virtual void LoadStoredData(float[] data) {}

        public SO_SkillConfig GetConfig()
        {
            return _config;
        }

        protected S_Character_EnemyBase EnemyCharacter => OwnerCharacter as S_Character_EnemyBase;

        protected virtual string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            // With no resolved level, this falls back to the config's static description details.
            // The base ignores includeBonuses; subclasses such as Windfury use it.
            if (_currentLevel == null)
                return _config.GetDescriptionDetails();
            string[] skillLevelValues = _currentLevel.GetLevelValues();
            for (int i = 0; i < skillLevelValues.Length; i++)
            {
                skillLevelValues[i] = skillLevelValues[i].ColorToNewLevel();
            }
            return skillLevelValues;
        }

        /// <summary>
        /// Unlike the current-level formatter, these values are not passed through ColorToNewLevel.
        /// </summary>
        protected virtual string[] FormatPreviousLevelLocalization()
        {
            return GetPreviousLevel().GetLevelValues();
        }
        
        /// <summary>
        /// shouldIncreasedStats are skill stats that are calculated as if the skill was fired with appliccable bonuses. Furious skill would report the damage of the skill plus
        /// bonuses. Right now this just color codes growing skill stats
        /// </summary>
        /// <returns></returns>
        public string[] GetLocalizationParams(bool shouldShowIncreases, bool shouldIncreasedStats = false)
        {
            // At level 1 there is no previous level to compare with, so only current values are
            // returned. The same happens when the caller does not want increases shown.
            if (CurrentSkillLevel <= 1 || !shouldShowIncreases)
            {
                return FormatCurrentLevelLocalization(shouldIncreasedStats);
            }
            
            // The "UI/SkillStatIncrease" template is looked up once per instance and then cached
            // in _statIncrease.
            if (_statIncrease == null)
            {
                _statIncrease = LocalizationManager.GetTranslation("UI/SkillStatIncrease");
            }

            string[] previousLevel = FormatPreviousLevelLocalization();
            string[] currentLevel = FormatCurrentLevelLocalization(false);
            // The loop walks the previous level's entries and compares each with the same index in
            // the current level. Any entry whose string differs is replaced with the template
            // filled with the previous and current values. The previous-level array itself is
            // returned.
            for (int i = 0; i < previousLevel.Length; i++)
            {
                if (previousLevel[i] != currentLevel[i])
                {
                    previousLevel[i] = string.Format(_statIncrease, previousLevel[i], currentLevel[i]);
                }
            }

            return previousLevel;
        }
    }
}
