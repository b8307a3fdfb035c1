/*
 * Describes one hit: its damage ranges plus source character, knockback, crit data, flags, owning
 * skill, origin and extra status-effect chances. Both constructors do the same work, and the first
 * just wraps a single range in an array. Crit data comes from the source's stats unless canCrit is
 * false, and stat modifiers are fetched from the source for these ranges and flags.
 * GetDominantType picks the type with the highest average, and the multiply operator rescales
 * every range.
 */
using CyroRia.Characters;
using CyroRia.Enviroment;
using CyroRia.Stats;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Combat
{
    public class S_Damage
    {
        public S_Character Source;
        public S_DamageRange[] Ranges;
        public S_Stat[] StatModifiers;
        public float KnockbackForce;
        public S_CritData CritData;
        public DamageFlag Flags;
        public SkillType OwnerSkill;
        public BloodSplatterData BloodSplatterData;
        public Vector3 DamageOrigin;

        /// <summary>
        /// Extra chance per status effect; it starts empty, and entries are added after
        /// construction.
        /// </summary>
        public Dictionary<StatusEffect, float> AdditionalChanceToApplyStatus;

        public S_Damage(S_Character source, S_DamageRange range, float knockbackForce, Vector3 damageOrigin, bool canCrit = true, DamageFlag flag = DamageFlag.None, SkillType ownerSkill = SkillType.None)
        {
            Source = source;
            Ranges = new S_DamageRange[] { range };
            KnockbackForce = knockbackForce;

            if (canCrit)
            {
                // canCrit true requires a source with Stats; false gives chance 0 and multiplier
                // 1, so the hit never crits.
                CritData = source.Stats.CalculateCritData();
            }

            else
            {
                CritData = new S_CritData(0, 1);
            }

            Flags = flag;
            OwnerSkill = ownerSkill;
            DamageOrigin = damageOrigin;

            // StatModifiers stays null when there is no source or no stats.
            if (source != null && source.Stats != null)
                StatModifiers = source.Stats.GetDamageStatModifiers(Ranges, flag);

            AdditionalChanceToApplyStatus = new Dictionary<StatusEffect, float>();
        }

        public S_Damage(S_Character source, S_DamageRange[] ranges, float knockbackForce, Vector3 damageOrigin, bool canCrit = true, DamageFlag flag = DamageFlag.None, SkillType ownerSkill = SkillType.None)
        {
            Source = source;
            Ranges = ranges;
            KnockbackForce = knockbackForce;

            if (canCrit)
            {
                CritData = source.Stats.CalculateCritData();
            }

            else
            {
                CritData = new S_CritData(0, 1);
            }

            Flags = flag;
            OwnerSkill = ownerSkill;
            DamageOrigin = damageOrigin;

            if (source != null && source.Stats != null)
                StatModifiers = source.Stats.GetDamageStatModifiers(Ranges, flag);

            AdditionalChanceToApplyStatus = new Dictionary<StatusEffect, float>();
        }

        public void AddFlag(DamageFlag flag)
        {
            Flags = Flags | flag;
        }

        /// <summary>
        /// Strict greater-than keeps the first of tied ranges. With no ranges, or no average above
        /// zero, Physical is returned. Example: Fire 10 listed before Frost 10 gives Fire.
        /// </summary>
        public DamageType GetDominantType()
        {
            float maxValue = 0;
            DamageType dominantType = DamageType.Physical;

            for (int i = 0; i < Ranges.Length; i++)
            {
                if (Ranges[i].AverageValue > maxValue)
                {
                    maxValue = Ranges[i].AverageValue;
                    dominantType = Ranges[i].Type;
                }
            }

            return dominantType;
        }

        /// <summary>
        /// Builds scaled ranges but assigns them to the same S_Damage and returns it, so d * 2 also
        /// changes d and every holder of that object.
        /// </summary>
        public static S_Damage operator *(S_Damage damage, float m)
        {
            S_DamageRange[] result = new S_DamageRange[damage.Ranges.Length];

            for (int i = 0; i < damage.Ranges.Length; i++)
            {
                result[i] = damage.Ranges[i] * m;
            }

            damage.Ranges = result;

            return damage;
        }
    }
}
