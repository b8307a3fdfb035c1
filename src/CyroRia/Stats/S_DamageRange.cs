/*
 * Serializable damage span of one DamageType. It can be rolled into an S_DamageInstance, combined
 * with a same-type range, shifted or scaled by a number, and printed. Every operator returns a new
 * range and leaves its operands unchanged. The operators for two ranges return null after logging
 * an error when the types differ.
 */
using CyroRia.Combat;
using System;
using UnityEngine;

namespace CyroRia.Stats
{
    [Serializable]
    public class S_DamageRange
    {
        public DamageType Type;
        public float MinValue;
        public float MaxValue;

        /// <summary>
        /// Midpoint with no random roll: 2 and 6 give 4.
        /// </summary>
        public float AverageValue => (MinValue + MaxValue) / 2;

        public S_DamageRange(DamageType type)
        {
            Type = type;
            MinValue = 0;
            MaxValue = 0;
        }
        public S_DamageRange(DamageType type, float minValue, float maxValue)
        {
            Type = type;
            MinValue = minValue;
            MaxValue = maxValue;
        }
        /// <summary>
        /// Fixed damage: both ends are equal, so every roll returns value.
        /// </summary>
        public S_DamageRange(DamageType type, float value)
        {
            Type = type;
            MinValue = MaxValue = value;
        }


        public S_DamageRange Clone()
        {
            return new S_DamageRange(Type)
            {
                MinValue = MinValue,
                MaxValue = MaxValue
            };
        }


        /// <summary>
        /// The float Random.Range includes both ends; unlike S_BaseStatRange.GetValue, the result
        /// is not rounded.
        /// </summary>
        public float GetRandomValue()
        {
            return UnityEngine.Random.Range(MinValue, MaxValue);
        }


        public S_DamageInstance GetDamageInstance()
        {
            return new S_DamageInstance()
            {
                Type = Type,
                Amount = GetRandomValue()
            };
        }


        /// <summary>
        /// Adds the ends pairwise: 2-6 plus 1-3 gives 3-9.
        /// </summary>
        public static S_DamageRange operator +(S_DamageRange a, S_DamageRange b)
        {
            if (a.Type != b.Type)
            {
                Debug.LogError("Cannot add damage ranges of different types");
                return null;
            }

            return new S_DamageRange(a.Type)
            {
                MinValue = a.MinValue + b.MinValue,
                MaxValue = a.MaxValue + b.MaxValue
            };
        }


        /// <summary>
        /// Shifts both ends by the same amount: 2-6 + 1 gives 3-7.
        /// </summary>
        public static S_DamageRange operator +(S_DamageRange a, float b)
        {
            return new S_DamageRange(a.Type)
            {
                MinValue = a.MinValue + b,
                MaxValue = a.MaxValue + b
            };
        }


        /// <summary>
        /// Scales both ends: 2-6 * 1.5 gives 3-9. A negative factor leaves MinValue above MaxValue.
        /// </summary>
        public static S_DamageRange operator *(S_DamageRange a, float b)
        {
            return new S_DamageRange(a.Type)
            {
                MinValue = a.MinValue * b,
                MaxValue = a.MaxValue * b
            };
        }


        public static S_DamageRange operator -(S_DamageRange a, S_DamageRange b)
        {
            if (a.Type != b.Type)
            {
                Debug.LogError("Cannot subtract damage ranges of different types");
                return null;
            }

            return new S_DamageRange(a.Type)
            {
                MinValue = a.MinValue - b.MinValue,
                MaxValue = a.MaxValue - b.MaxValue
            };
        }


        /// <summary>
        /// Puts the text that Extensions.GetDamageIconText returns for the type in front of the
        /// rounded range.
        /// </summary>
        public string ToStringWithDamageType()
        {
            return Extensions.GetDamageIconText(Type) + this.ToString();
        }
        
        
        /// <summary>
        /// Rounds each end for display only, so 2.4 and 6.6 print as "2-7"; the stored floats are
        /// unchanged.
        /// </summary>
        public override string ToString()
        {
            return $"{Mathf.RoundToInt(MinValue)}-{Mathf.RoundToInt(MaxValue)}";
        }
    }
}
