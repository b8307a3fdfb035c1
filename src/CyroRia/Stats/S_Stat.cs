/*
 * Holds one stat modifier (a type, an amount and an optional specifier) and turns it into
 * localized name, description and short numeric text, and judges whether the value harms the
 * holder and whether it should be shown rounded. Every S_Stat built through its constructor fills
 * a shared static ordering table on first use, which Order() then reads as a sort key.
 * StatsExtensions rolls concrete S_Stat values out of S_StatRange bounds with
 * UnityEngine.Random.Range and checks arrays for a stat type. S_StatRange is the serializable
 * min/max data those rolls start from.
 */
using UnityEngine;
using System;


namespace CyroRia.Stats
{
    [Serializable]
    public class S_Stat
    {
        public StatType Type;
        public float Amount;
        /// <summary>
        /// Read only for SkillGroup and SpecificSkill, where it is cast to SkillGroup or SkillType
        /// to build a translation key for the skill's name.
        /// </summary>
        [HideInInspector] public int Specifier; //only relevant to certain stat types

        /// <summary>
        /// For DashCooldown, IncreasedDamageTaken, DamageTakenPerKill and IncreasedDarknessGain a
        /// positive amount is harmful, and for every other type a negative one is, so zero is never
        /// detrimental. Example: DashCooldown 0.2 gives true, MovementSpeed -0.1 gives true,
        /// MovementSpeed 0.1 gives false.
        /// </summary>
        public bool IsDetrimental { get { if (Type == StatType.DashCooldown || Type == StatType.IncreasedDamageTaken || Type == StatType.DamageTakenPerKill || Type == StatType.IncreasedDarknessGain) return Amount > 0; else return Amount < 0; } }
        /// <summary>
        /// The checks run in order: HitPointsRegeneration and AttackRange are never rounded even
        /// above 1, any other amount strictly above 1 is, and the skill-level types are rounded
        /// even at or below 1. Example: Armor 1 gives false, Armor 1.5 gives true, AllSkills 0.5
        /// gives true.
        /// </summary>
        public bool ShouldBeRounded { get { if (Type == StatType.HitPointsRegeneration) return false; if (Type == StatType.AttackRange) return false; if (Amount > 1f) return true; if (Type == StatType.AllSkills || Type == StatType.SkillGroup || Type == StatType.SpecificSkill) return true; return false; } }

        /// <summary>
        /// Static and shared by all instances; a type's position in this array is the value Order()
        /// returns.
        /// </summary>
        private static StatType[] StatsOrder;
        public S_Stat(StatType type)
        {
            Type = type;

            // Only the first construction allocates the table and later instances reuse it, so any
            // S_Stat built here can call Order().
            if (StatsOrder == null)
                StatsOrder = new StatType[]
                {
                    StatType.HitPoints,
                    StatType.HitPointsRegeneration,
                    StatType.HitPointsPercentage,
                    StatType.LifeGainPerHit,
                    StatType.MovementSpeed,
                    StatType.IncreasedSkillDuration,
                    StatType.IncreasedProcChance,
                    StatType.IncreasedItemQuantity,
                    StatType.IncreasedItemQuality,
                    StatType.IncreasedDamageTaken,
                    StatType.BonusXPPerKill,
                    StatType.DamageTakenPerKill,
                    StatType.DarknessLimitBonus,
                    StatType.IncreasedDarknessGain,
                    StatType.BonusHealOnLevelUp,
                    StatType.IncreasedDamageDealt,
                    StatType.CriticalStrikeChance,
                    StatType.CriticalStrikeDamage,
                    StatType.AttackSpeed,
                    StatType.AttackRange,
                    StatType.ProjectilesChain,
                    StatType.BonusPhysicalDamage,
                    StatType.PhysicalDamagePerLevel,
                    StatType.ProjectileDamage,
                    StatType.BonusFireDamage,
                    StatType.BonusFrostDamage,
                    StatType.FrostDamagePerLevel,
                    StatType.BonusLightningDamage,
                    StatType.BonusDecayDamage,
                    StatType.BonusMagicDamage,
                    StatType.IncreasedPhysicalDamage,
                    StatType.IncreasedFireDamage,
                    StatType.IncreasedFrostDamage,
                    StatType.IncreasedLightningDamage,
                    StatType.IncreasedDecayDamage,
                    StatType.IncreasedMagicDamage,
                    StatType.IncreasedElementalDamage,
                    StatType.DamageToChilledEnemies,
                    StatType.DamageToBurningEnemies,
                    StatType.DamageToBlindedEnemies,
                    StatType.DamageToBleedingEnemies,
                    StatType.DamageToBeasts,
                    StatType.DamageToHusks,
                    StatType.DamageToBosses,
                    StatType.ArmorPenetration,
                    StatType.BonusKnockbackForce,
                    StatType.IncreasedKnockbackForce,
                    StatType.PoisonousAttacks,
                    StatType.ChillingAttacks,
                    StatType.BurningAttacks,
                    StatType.ChanceToBleed,
                    StatType.Thorns,
                    StatType.IncreasedDamageOverTime,
                    StatType.Armor,
                    StatType.DodgeChance,
                    StatType.AllResistances,
                    StatType.FireResistance,
                    StatType.FrostResistance,
                    StatType.LightningResistance,
                    StatType.DecayResistance,
                    StatType.MagicResistance,
                    StatType.KnockbackResistance,
                    StatType.BlockForce,
                    StatType.MagicBlockForce,
                    StatType.MeleeAttackerKnockback,
                    StatType.ChanceToBlindEnemies,
                    StatType.AllSkills,
                    StatType.SkillGroup,
                    StatType.SpecificSkill,
                    StatType.IncreasedSkillDamage,
                    StatType.IncreasedSkillRange,
                    StatType.CooldownReduction,
                    StatType.DashCount,
                    StatType.DashRange,
                    StatType.DashCooldown,
                    StatType.Rerolls,
                    StatType.Banishes,
                    StatType.Poise,
                    StatType.PoiseRecovery,
                    StatType.BonusPoiseDamage
                };
        }

        /// <summary>
        /// All three fields are value types, so the copy is fully independent of the source.
        /// </summary>
        public S_Stat Clone()
        {
            return new S_Stat(Type) { Amount = Amount, Specifier = Specifier };
        }

        /// <summary>
        /// Uses the specifier argument, not the Specifier field, and it defaults to 0. For the two
        /// skill types the translated skill or group name is slotted into the translated template
        /// with string.Format; other types ignore the argument.
        /// </summary>
        public string GetStatName(int specifier = 0)
        {
            if (Type == StatType.SkillGroup)
                return string.Format(Extensions.GetTranslation("Stats/StatName_SkillGroup"), Extensions.GetTranslation($"SkillGroupName_{(SkillGroup)specifier}"));
            else if (Type == StatType.SpecificSkill)
                return string.Format(Extensions.GetTranslation("Stats/StatName_SpecificSkill"), Extensions.GetTranslation($"SkillName_{(SkillType)specifier}"));
            else
                return Extensions.GetTranslation($"Stats/StatName_{Type}");
        }

        /// <summary>
        /// Skill-level types show the amount rounded to a whole number with Mathf.RoundToInt, and
        /// every other type passes it through FormatDecimalValue. Example: AllSkills 1.6 shows as
        /// 2.
        /// </summary>
        public string GetStatDescription()
        {
            if (Type == StatType.AllSkills)
                return string.Format(Extensions.GetTranslation($"StatDescription_AllSkills"), Mathf.RoundToInt(Amount));
            else if (Type == StatType.SkillGroup)
                return string.Format(Extensions.GetTranslation($"StatDescription_SkillGroup"), Mathf.RoundToInt(Amount), Extensions.GetTranslation($"SkillGroupName_{(SkillGroup)Specifier}"));
            else if (Type == StatType.SpecificSkill)
                return string.Format(Extensions.GetTranslation($"StatDescription_SpecificSkill"), Mathf.RoundToInt(Amount), Extensions.GetTranslation($"SkillName_{(SkillType)Specifier}"));
            else
                return string.Format(Extensions.GetTranslation($"StatDescription_{Type}"), Extensions.FormatDecimalValue(Amount));
        }

        /// <summary>
        /// Same branches as the overload above, but the amount is multiplied before rounding or
        /// formatting. Example: SpecificSkill 0.4 with multiplier 3 gives 1.2, which rounds to 1,
        /// whereas rounding 0.4 first would give 0.
        /// </summary>
        public string GetStatDescription(int multiplier)
        {
            if (Type == StatType.AllSkills)
                return string.Format(Extensions.GetTranslation($"StatDescription_AllSkills"), Mathf.RoundToInt(Amount * multiplier));
            else if (Type == StatType.SkillGroup)
                return string.Format(Extensions.GetTranslation($"StatDescription_SkillGroup"), Mathf.RoundToInt(Amount * multiplier), Extensions.GetTranslation($"SkillGroupName_{(SkillGroup)Specifier}"));
            else if (Type == StatType.SpecificSkill)
                return string.Format(Extensions.GetTranslation($"StatDescription_SpecificSkill"), Mathf.RoundToInt(Amount * multiplier), Extensions.GetTranslation($"SkillName_{(SkillType)Specifier}"));
            else
                return string.Format(Extensions.GetTranslation($"StatDescription_{Type}"), Extensions.FormatDecimalValue(Amount * multiplier));
        }

        public string GetNumericalDisplay()
        {
            // Picks a text format by stat type; the groups below differ only in prefix and in how
            // the amount is formatted.
            switch (Type)
            {
                // Formatted as a percentage with no added sign.
                case StatType.CriticalStrikeChance:
                case StatType.CriticalStrikeDamage:
                case StatType.MovementSpeed:
                case StatType.AttackSpeed:
                case StatType.KnockbackResistance:
                case StatType.IncreasedSkillDamage:
                case StatType.ChillingAttacks:
                case StatType.HitPointsPercentage:
                case StatType.CooldownReduction:
                case StatType.DodgeChance:
                case StatType.DashRange:
                case StatType.DashCooldown:
                case StatType.ProjectileDamage:
                case StatType.IncreasedDamageDealt:
                case StatType.ChanceToBlindEnemies:
                case StatType.BurningAttacks:
                    return Extensions.FormatStringPercentage(Amount);

                // Same percentage format, with a literal plus placed in front.
                case StatType.IncreasedPhysicalDamage:
                case StatType.IncreasedKnockbackForce:
                case StatType.IncreasedFireDamage:
                case StatType.IncreasedFrostDamage:
                case StatType.IncreasedLightningDamage:
                case StatType.IncreasedDecayDamage:
                case StatType.IncreasedMagicDamage:
                case StatType.IncreasedDamageTaken:
                case StatType.IncreasedProcChance:
                case StatType.IncreasedElementalDamage:
                case StatType.IncreasedSkillDuration:
                case StatType.DamageToChilledEnemies:
                case StatType.DamageToBeasts:
                case StatType.DamageToHusks:
                case StatType.DamageToBosses:
                case StatType.IncreasedItemQuantity:
                case StatType.IncreasedItemQuality:
                case StatType.IncreasedDamageOverTime:
                    return "+" + Extensions.FormatStringPercentage(Amount);

                // Flat damage values get the damage-type icon text before the number; Thorns
                // shares the physical icon.
                case StatType.BonusPhysicalDamage:
                case StatType.Thorns:
                    return Extensions.GetDamageIconText(DamageType.Physical) + Extensions.FormatDecimalValue(Amount);

                case StatType.BonusFireDamage:
                    return Extensions.GetDamageIconText(DamageType.Fire) + Extensions.FormatDecimalValue(Amount);

                case StatType.BonusFrostDamage:
                    return Extensions.GetDamageIconText(DamageType.Frost) + Extensions.FormatDecimalValue(Amount);

                case StatType.BonusLightningDamage:
                    return Extensions.GetDamageIconText(DamageType.Lightning) + Extensions.FormatDecimalValue(Amount);

                case StatType.BonusDecayDamage:
                    return Extensions.GetDamageIconText(DamageType.Decay) + Extensions.FormatDecimalValue(Amount);

                case StatType.BonusMagicDamage:
                    return Extensions.GetDamageIconText(DamageType.Magic) + Extensions.FormatDecimalValue(Amount);

                // A count of chains, so it is rounded to a whole number and prefixed with a plus.
                case StatType.ProjectilesChain:
                    return "+" + Mathf.RoundToInt(Amount);

                // Any type not listed above falls back to the plain decimal format.
                default:
                    return Extensions.FormatDecimalValue(Amount);
            }
        }

        /// <summary>
        /// Sort key for listing stats in a fixed order; the position comes from Extensions.IndexOf
        /// over the shared table.
        /// </summary>
        public int Order()
        {
            return Extensions.IndexOf(StatsOrder, Type);
        }
    }

    public static class StatsExtensions
    {
        /// <summary>
        /// Returns false for a null array, otherwise scans linearly and stops at the first entry
        /// whose Type matches.
        /// </summary>
        public static bool Contains(this S_Stat[] array, StatType element)
        {
            if (array == null)
                return false;

            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Type == element)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Rolls one concrete stat from the range's bounds and carries its Specifier over
        /// unchanged; a null range gives null. Example: MinValue 5 and MaxValue 10 might give an
        /// Amount of 7.3.
        /// </summary>
        public static S_Stat GetValue(this S_StatRange range)
        {
            if (range == null)
                return null;

            return new S_Stat(range.Type) { Amount = UnityEngine.Random.Range(range.MinValue, range.MaxValue), Specifier = range.Specifier };
        }

        /// <summary>
        /// Each entry is rolled on its own, so two identical ranges usually give different amounts.
        /// The result keeps the input's length and order; a null array gives null, and a null entry
        /// becomes a null stat because GetValue returns null for it.
        /// </summary>
        public static S_Stat[] GetValues(this S_StatRange[] ranges)
        {
            if (ranges == null)
                return null;

            S_Stat[] result = new S_Stat[ranges.Length];

            for (int i = 0; i < ranges.Length; i++)
                result[i] = ranges[i].GetValue();

            return result;
        }

        /// <summary>
        /// Same shape as the S_StatRange overload, one result per entry in the same order, built
        /// with the S_BaseStatRange GetValue.
        /// </summary>
        public static S_BaseStat[] GetValues(this S_BaseStatRange[] ranges)
        {
            if (ranges == null)
                return null;

            S_BaseStat[] result = new S_BaseStat[ranges.Length];

            for (int i = 0; i < ranges.Length; i++)
                result[i] = ranges[i].GetValue();

            return result;
        }
    }

    

    /// <summary>
    /// Bounds that GetValue rolls between; Specifier is copied as is into the rolled stat.
    /// </summary>
    [Serializable]
    public class S_StatRange 
    {
        public StatType Type;
        public float MinValue;
        public float MaxValue;
        public int Specifier; //only relevant to certain stat types

        /// <summary>
        /// Starts with both bounds at zero, so a range left unedited always rolls an Amount of 0.
        /// </summary>
        public S_StatRange(StatType type)
        {
            Type = type;
            MinValue = 0;
            MaxValue = 0;
            Specifier = 0;
        }
    }
}
