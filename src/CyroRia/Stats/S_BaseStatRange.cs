/*
 * Serializable min-max range for one base stat that can be rolled into an S_BaseStat.
 */
using System;
using UnityEngine;

namespace CyroRia.Stats
{
    [Serializable]
    public class S_BaseStatRange
    {
        public BaseStatType Type;
        public float MinValue;
        public float MaxValue;
        public int Specifier;

        public S_BaseStatRange(BaseStatType type)
        {
            Type = type;
            MinValue = 0;
            MaxValue = 0;
            Specifier = 0;
        }

        
        /// <summary>
        /// The float Random.Range includes both ends, and the result is rounded to a whole number.
        /// For example, range 2 to 4 rolling 3.6 yields Amount 4.
        /// </summary>
        public S_BaseStat GetValue()
        {
            return new S_BaseStat(Type)
            {
                Amount = Mathf.RoundToInt(UnityEngine.Random.Range(MinValue, MaxValue))
            };
        }
    }
}
