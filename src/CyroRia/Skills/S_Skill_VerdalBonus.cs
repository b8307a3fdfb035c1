/*
 * One selectable spirit offered by the Verdal skill. It takes that spirit's icon and a clone of
 * its bonus entry from the shared Verdal config, and appends "_" plus the spirit to the name
 * suffix. Its description adds the spirit's stat lines. S_Skill_Verdal.AddSpirit reads Spirit from
 * it to apply the bonus.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Stats;

namespace CyroRia.Skills
{
    public class S_Skill_VerdalBonus : S_SkillInstance
    {
        private VerdalSpirits _spirit;
        private SO_SkillConfig_Verdal.VerdalBonuses _verdalBonuses;
        public VerdalSpirits Spirit => _spirit;
        
        public S_Skill_VerdalBonus(S_Character character, SO_SkillConfig_Verdal config, VerdalSpirits spirit, int desiredLevel = 1) : base(character, config, desiredLevel)
        {
            _spirit = spirit;
            NameSuffix = "_" + _spirit;
            // Only the first entry matching the spirit is used, because of the break. Without a
            // match, the icon stays the config's and _verdalBonuses stays null.
            for (int i = 0; i < config.Bonuses.Length; i++)
            {
                if (config.Bonuses[i].Spirit == _spirit)
                {
                    _verdalBonuses = config.Bonuses[i].Clone();
                    Icon = config.Bonuses[i].Icon;
                    break;
                }
            }
        }
        
        protected override string[] FormatCurrentLevelLocalization(bool includeBonuses)
        {
            List<string> levelValues = new List<string>(base.FormatCurrentLevelLocalization(includeBonuses));
            
            // Each base stat becomes a translated "StatDescription_" + type line with its
            // formatted amount, and each stat modifier adds its own description. Every line is
            // colored and newline-terminated, and all of them are joined into one appended entry.
            string bonusStats = string.Empty;
            for (int j = 0; j < _verdalBonuses.BaseStatBonuses.Length; j++)
            {
                S_BaseStat baseStat = _verdalBonuses.BaseStatBonuses[j];
                bonusStats += string.Format(("StatDescription_" + baseStat.Type.ToString())
                    .GetTranslation(), (baseStat.Amount).FormatDecimalValue()).ColorToNewLevel() + "\n";
            }
            for (int j = 0; j < _verdalBonuses.StatBonuses.Length; j++)
            {
                bonusStats += _verdalBonuses.StatBonuses[j].GetStatDescription().ColorToNewLevel() + "\n";
            }
            
            levelValues.Add(bonusStats);
            return levelValues.ToArray();
        }
    }
}
