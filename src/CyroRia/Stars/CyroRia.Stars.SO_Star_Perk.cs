/*
 * Defines a star perk asset and turns its stat arrays into a localized, multi-line description.
 * GetPerkDescription walks the groups in order: flat base stats and flat stats, then per-level
 * entries, then each base-stat scaling. Entries are joined with single newlines, and the per-level
 * and scaling blocks are set off from earlier text by a blank line. All text comes through
 * Translate, so every localization term built here must exist.
 */
using I2.Loc;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Stats;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Stars
{
	[CreateAssetMenu(fileName = "Star Perk", menuName ="Stars/Star Perk")]
	public class SO_Star_Perk : ScriptableObject
	{
		public PerkType Type = PerkType.Minor;

		public int MaxPoints = 1;
		public int PerkID;
		public Color DominantColor;
		public string PerkDescription;
		public Sprite Icon;

		public SO_Star_Perk[] LinkedPerks;

		[Header("Flat Stat Bonuses")]
		public S_BaseStat[] FlatBaseStats;
		public S_Stat[] FlatStats;
		[Header("Per Level Bonuses")]
		public S_BaseStat[] PerLevelBaseStats;
		public S_Stat[] PerLevelStats;
		[Header("Base Stat Scaling")]
		public BaseStatScaling[] BaseStatScalings;

		/// <summary>
		/// Pairs one base stat with the bonuses it grants; the description shows the translated
		/// stat name and the bonus lines through a single template.
		/// </summary>
		[System.Serializable]
		public struct BaseStatScaling
        {
			public BaseStatType BaseStat;
			public S_Stat[] PerStatBonuses;
        }

		/// <summary>
		/// Returns an empty string when every array is empty; all arrays must be non-null, because
		/// each loop reads Length directly.
		/// </summary>
		public virtual string GetPerkDescription()
		{
			string stats = string.Empty;

			for (int i = 0; i < FlatBaseStats.Length; i++)
			{
				string statName = Translate("Stats/BaseStatName_" + FlatBaseStats[i].Type);
				// Only a positive amount gets a prefix: Amount 2.6 rounds to 3 and reads as +3
				// before the translated name. Zero or a negative value shows the name alone.
				if(FlatBaseStats[i].Amount > 0f)
                {
					statName = string.Format("+{0} {1}", Mathf.RoundToInt(FlatBaseStats[i].Amount), statName);
                }
				if (stats != string.Empty) stats += "\n";
				stats += statName;
			}

			for (int i = 0; i < FlatStats.Length; i++)
			{
				S_Stat stat = FlatStats[i];
				// The translated StatDescription term acts as a format string, with the formatted
				// amount as {0}.
				string statText = string.Format(Translate("StatDescription_" + stat.Type), stat.Amount.FormatDecimalValue());
				if (stats != string.Empty) stats += "\n";
				stats += statText;
			}

			// Per level stuff

			string levelLine = string.Empty;
			for (int i = 0; i < PerLevelBaseStats.Length; i++)
			{
				S_BaseStat stat = PerLevelBaseStats[i];
				string statText = string.Format("+{0} {1}", stat.Amount.FormatDecimalValue(), Translate("Stats/BaseStatName_" + stat.Type));
				if (levelLine != string.Empty) levelLine += "\n";
				levelLine += statText;
			}

			for (int i = 0; i < PerLevelStats.Length; i++)
			{
				S_Stat stat = PerLevelStats[i];
				string statText = string.Format(Translate("StatDescription_" + stat.Type), stat.Amount.FormatDecimalValue());
				if (levelLine != string.Empty) levelLine += "\n";
				levelLine += statText;
			}

            // The per-level lines become {0} of the PerLevelScaling template, and a blank line
            // separates them from any flat stats above.
            if (levelLine != string.Empty)
            {
				levelLine = string.Format(Translate("Perks/Description_PerLevelScaling"), levelLine);
                if (stats != string.Empty)
                {
					stats += "\n";
					stats += "\n";
				}
					
				stats += levelLine;

			}

            if (BaseStatScalings.Length > 0)
            {
				for (int i = 0; i < BaseStatScalings.Length; i++)
				{
					List<string> lineVariables = new List<string>();
					BaseStatScaling statScaling = BaseStatScalings[i];
					lineVariables.Add(Translate("Stats/BaseStatName_" + statScaling.BaseStat));

					string perScaling = string.Empty;

					for (int j = 0;  j < statScaling.PerStatBonuses.Length; j++)
                    {
						S_Stat stat = statScaling.PerStatBonuses[j];
						string statText = string.Format(Translate("StatDescription_" + stat.Type), stat.Amount.FormatDecimalValue());
						if (perScaling != string.Empty) perScaling += "\n";
						perScaling += statText;
					}

					lineVariables.Add(perScaling);

					// The template gets the base stat name as {0} and the newline-joined bonus
					// lines as {1}; each scaling becomes its own block.
					string scalingText = string.Format(Translate("Perks/Description_BaseStatScaling"), lineVariables.ToArray());
					if (stats != string.Empty)
					{
						stats += "\n";
						stats += "\n";
					}

					stats += scalingText;
				}
            }

			return stats;
		}

		protected string Translate(string baseText)
        {
			return LocalizationManager.GetTranslation(baseText);
        }
	}
}
