using System;
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Skills;
using CyroRia.World;
using UnityEngine;

namespace CyroRia{
	[Serializable]
	public class S_RunDataCache
	{
		public List<S_RunData> Cache = new List<S_RunData>();
	}

	[Serializable]
	public class S_RunData
	{
		/// <summary>
		/// The numbers are stored as already formatted strings, so reading them back as numbers
		/// needs parsing.
		/// </summary>
		public bool Victory;				// End state
		public string RunDate;				// date and time of run
		public string CharacterName;		// Chosen character's name
		public string CharacterClass;		// Chosen character's class
		public string CharacterLevel;		// total levels achieved
		public string CharacterXP;			// raw xp achieved at end of run
		public string TotalXP;				// raw xp accumulated including all runs
		public string XPToLevelUp;			// remaining xp to next level
		public string RunTime;				// total duration of current run
		public string EnemiesSlain;			// total enemies killed this run
		public string TotalCrossings;		// total crossings
		public string LastEquippedWeapon;		// weapon item name equipped at time of death
		public string AttackDamageDone;		// total attack damage done this run
		public string AttackKillCount;		// enemies slain due to attack sources this run (not abilities)

		public List<S_RunSkillData> Skills;

		public bool Validate()
		{
			bool valid = true;

			// Only the string fields are checked; Victory, Type and MaxDefinedLevel are value
			// types and cannot be null.
			valid = RunDate != null && CharacterName != null && CharacterClass != null && CharacterLevel != null && CharacterXP != null && TotalXP != null && XPToLevelUp != null && RunTime != null && EnemiesSlain != null && TotalCrossings != null && LastEquippedWeapon != null && AttackDamageDone != null && AttackKillCount != null;
			if (!valid)
			{
				return valid;
			}

			// Skills is not null-checked here; a null list throws instead of returning false.
			for (int i = 0; i < Skills.Count; i++)
			{
				if (!Skills[i].Validate())
				{
					return false;
				}
			}

			return valid;
		}
	}

	[Serializable]
	public class S_RunSkillData
	{
		public SkillType Type;
		public string Name;
		public string Level;
		public string Damage;
		public string Kills;
		public int MaxDefinedLevel;

		public S_RunSkillData(S_SkillInstance skill)
		{
			Type = skill.SkillType;
			// The name is the enum name followed by the suffix rather than a localized name.
			Name = Type + skill.NameSuffix;
			Level = skill.CurrentSkillLevel.ToString();
			// Damage is rounded to the nearest whole number, so 12.6 becomes "13".
			Damage = Mathf.RoundToInt(skill.DamageDone).ToString();
			Kills = skill.Kills.ToString();
			MaxDefinedLevel = skill.MaxDefinedLevel;
		}
		
		public bool Validate()
		{
			return Name != null && Level != null && Damage != null && Kills != null;
		}
	}
}
