/*
 * A player skill that collects spirit bonuses. When the player reaches one of the config's listed
 * levels, S_SkillsGenerator is asked for choices among spirits that are neither active nor
 * banished. The chosen S_Skill_VerdalBonus returns through AddSpirit, which records the spirit and
 * applies its stats to the player. Active spirits are saved as their enum values and re-applied on
 * load. The description lists every gained bonus plus the level of the next choice.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_Skill_Verdal : S_SkillInstance
    {
        /// <summary>
        /// Taken from the config's LevelsAtWhichChoicesAppear. The description indexes it by the
        /// number of active spirits to find the next choice level.
        /// </summary>
        private int[] _bonusesGainedAtLevels;
        private List<VerdalSpirits> _activeSpirits;
        
        public S_Skill_Verdal(S_Character character, SO_SkillConfig_Verdal config, int desiredLevel = 1) : base(character, config, desiredLevel)
        {
            _bonusesGainedAtLevels = config.LevelsAtWhichChoicesAppear;
            _activeSpirits = new List<VerdalSpirits>();
        }
        
        /// <summary>
        /// The owner's Stats is cast to S_StatsController_Player here, in AddSpiritBonus and in
        /// OnLevelUp, so this skill expects a player owner.
        /// </summary>
        public override void SubscribeActions()
        {
            base.SubscribeActions();
            ( (S_StatsController_Player) OwnerCharacter.Stats).OnLevelUp.AddListener(OnLevelUp);
        }

        public override void UnsubscribeActions()
        {
            base.UnsubscribeActions();
            ( (S_StatsController_Player) OwnerCharacter.Stats).OnLevelUp.RemoveListener(OnLevelUp);
        }

        public void AddSpirit(S_Skill_VerdalBonus bonus)
        {
            // bonuses belong to a specific class so they can have specific localization descriptions
            // that are formatted correctly. Since we want the active instances to simply hold the spirit,
            // we add the bonus here
            AddSpiritBonus(bonus.Spirit);
        }
        
        /// <summary>
        /// The spirit is recorded even if no config entry matches it. Each matching Bonuses entry
        /// adds its base stat amounts through AddBaseStat and its stat modifiers through AddStat.
        /// </summary>
        private void AddSpiritBonus(VerdalSpirits spirit)
        {
            _activeSpirits.Add(spirit);
            SO_SkillConfig_Verdal config = (SO_SkillConfig_Verdal) _config;
            for (int i = 0; i < config.Bonuses.Length; i++)
            {
                if (config.Bonuses[i].Spirit == spirit)
                {
                    // we clone the bonus so we don't adjust the config by adding bonuses here
                    SO_SkillConfig_Verdal.VerdalBonuses bonus = config.Bonuses[i].Clone();
                    S_StatsController_Player stats = (S_StatsController_Player) OwnerCharacter.Stats;
                    for (int j = 0; j < bonus.BaseStatBonuses.Length; j++)
                    {
                        stats.AddBaseStat(bonus.BaseStatBonuses[j].Type, bonus.BaseStatBonuses[j].Amount);
                    }
                    for (int j = 0; j < bonus.StatBonuses.Length; j++)
                    {
                        stats.AddStat(bonus.StatBonuses[j]);
                    }
                }
            }
        }

        /// <summary>
        /// The current level is read after the level-up event fires. A choice is generated only if
        /// that level is listed and at least one spirit enum value remains unpicked and unbanished.
        /// </summary>
        private void OnLevelUp()
        {
            int level = ((S_StatsController_Player) OwnerCharacter.Stats).Level;
            if (_bonusesGainedAtLevels.Contains(level))
            {
                List<VerdalSpirits> spiritChoices = new List<VerdalSpirits>();
                foreach (VerdalSpirits spirit in System.Enum.GetValues(typeof(VerdalSpirits)))
                {
                    if (!_activeSpirits.Contains(spirit) && !S_SkillsGenerator.BanishedVerdals.Contains(spirit))
                    {
                        spiritChoices.Add(spirit);
                    }
                }
                if (spiritChoices.Count > 0)
                {
                    S_SkillsGenerator.GenerateVerdalChoices(spiritChoices);
                }
            }
        }

        /// <summary>
        /// Spirits are saved in acquisition order as their enum integer values, one float each, for
        /// LoadStoredData to read back.
        /// </summary>
        public override float[] GetStoredData()
        {
            float[] bonuses = new float[_activeSpirits.Count];
            for (int i = 0; i < _activeSpirits.Count; i++)
            {
                bonuses[i] = (int) _activeSpirits[i];
            }

            return bonuses;
        }
        
        public override void LoadStoredData(float[] data)
        {
            base.LoadStoredData(data);

            // The list is replaced, then each saved spirit goes back through AddSpiritBonus, so
            // its stat bonuses are applied to the player again. Rounding turns each float back
            // into the exact enum integer.
            _activeSpirits = new List<VerdalSpirits>();
            for (int i = 0; i < data.Length; i++)
            {
                VerdalSpirits spirit = (VerdalSpirits) Mathf.RoundToInt(data[i]);
                AddSpiritBonus(spirit);
            }
        }
        
        /// <summary>
        /// Two entries are appended after the base values: the concatenated bonus lines (or the
        /// translated "UI_None" when nothing is active) and the next-level text. For example, with
        /// levels [5, 10, 15] and one active spirit, the second entry formats "UI/AtLevel" with 10.
        /// </summary>
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            List<string> levelValues = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
            string template = LocalizationManager.GetTranslation("UI/AtLevel");
            string bonusesGained = string.Empty;
            for (int i = 0; i < _activeSpirits.Count; i++)
            {
                bonusesGained += GetStatDescriptionPerVerdal(_activeSpirits[i]);
            }

            if (_activeSpirits.Count == 0)
            {
                bonusesGained = "UI_None".GetTranslation() + "\n";
            }
            
            levelValues.Add(bonusesGained);
            // Indexed by the number of active spirits; once every listed level has produced a
            // choice there is no next level, so an empty value is added instead.
            levelValues.Add(_activeSpirits.Count < _bonusesGainedAtLevels.Length
                ? string.Format(template, _bonusesGainedAtLevels[_activeSpirits.Count])
                : string.Empty);
            return levelValues.ToArray();
        }

        /// <summary>
        /// Builds one colored line per base stat and per stat modifier of every config entry
        /// matching the spirit. Base stats use the translated "StatDescription_" + type template
        /// filled with the formatted amount.
        /// </summary>
        private string GetStatDescriptionPerVerdal(VerdalSpirits verdalSpirit)
        {
            string bonusStats = string.Empty;
            SO_SkillConfig_Verdal config = (SO_SkillConfig_Verdal) _config;
            for (int i = 0; i < config.Bonuses.Length; i++)
            {
                if (config.Bonuses[i].Spirit == verdalSpirit)
                {
                    SO_SkillConfig_Verdal.VerdalBonuses bonus = config.Bonuses[i].Clone();
                    for (int j = 0; j < bonus.BaseStatBonuses.Length; j++)
                    {
                        S_BaseStat baseStat = bonus.BaseStatBonuses[j];
                        bonusStats += string.Format(("StatDescription_" + baseStat.Type.ToString())
                            .GetTranslation(), (baseStat.Amount).FormatDecimalValue()).ColorToNewLevel() + "\n";
                    }
                    for (int j = 0; j < bonus.StatBonuses.Length; j++)
                    {
                        bonusStats += bonus.StatBonuses[j].GetStatDescription().ColorToNewLevel() + "\n";
                    }

                }
            }

            return bonusStats;
        }
    }
}
