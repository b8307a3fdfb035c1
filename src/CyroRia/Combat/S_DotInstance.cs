/*
 * Damage over time: a typed damage total spread over DotDuration seconds. Adding needs matching
 * damage types, and multiplying scales only the damage.
 */
using CyroRia.Stats;
using System;
using UnityEngine;

namespace CyroRia.Combat
{
    [Serializable]
    public struct S_DotInstance
    {
        public S_DamageInstance Damage;
        public float DotDuration;

        public S_DotInstance Clone()
        {
            return new S_DotInstance { Damage = Damage.Clone(), DotDuration = DotDuration };
        }

        public static S_DotInstance operator +(S_DotInstance a, S_DotInstance b)
        {
            if (a.Damage.Type != b.Damage.Type)
            {
                Debug.LogError("Cannot add dot damage instances of different types");
                return new S_DotInstance();
            }

            else
            {
                // The shorter duration is kept. Example: 30 fire over 6 s plus 20 fire over 4 s
                // gives 50 over 4 s.
                return new S_DotInstance { Damage = a.Damage + b.Damage, DotDuration = Mathf.Min(a.DotDuration, b.DotDuration) };
            }
        }

        public static S_DotInstance operator *(S_DotInstance a, float b)
        {
            return new S_DotInstance { Damage = a.Damage * b, DotDuration = a.DotDuration };
        }

        /// <summary>
        /// Total divided by duration gives damage per second, and multiplying by the tick interval
        /// gives damage per tick. Example: 100 over 5 s with tickRate 0.5 gives 10.
        /// </summary>
        public S_DamageInstance ToTickInstance(float tickRate)
        {
            return new S_DamageInstance
            {
                Type = Damage.Type,
                Amount = (Damage.Amount / DotDuration * tickRate)
            };
        }

        /// <summary>
        /// Damage and duration share one factor, so damage per second is unchanged. Example: 100
        /// over 4 s with factor 1.5 becomes 150 over 6 s, still 25 per second. It changes this
        /// instance and returns a copy.
        /// </summary>
        public S_DotInstance ScaleWithDuration(S_StatsController ownerStats)
        {
            Damage.Amount *= ownerStats.CalculateMultiplier(StatType.IncreasedSkillDuration);
            DotDuration *= ownerStats.CalculateMultiplier(StatType.IncreasedSkillDuration);

            return this;
        }

        public string ToStringWithDamageType()
        {
            //Example: [0] will cuase [1] damage over [2] seconds
            return string.Format(Extensions.GetTranslation("UI/SkillDotDamageDisplay"), Damage.ToStringWithDamageType(), Extensions.FormatDecimalValue(DotDuration));
        }
    }
}
