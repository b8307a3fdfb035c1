/*
 * Serializable amount of one base stat type, with copy, clone and same-type arithmetic that builds
 * new objects and leaves its operands unchanged.
 */
using System;
using UnityEngine;

namespace CyroRia.Stats
{
    [Serializable]
    public class S_BaseStat
    {
        public BaseStatType Type;
        public float Amount;

        public S_BaseStat(BaseStatType type)
        {
            Type = type;
            Amount = 0f;
        }
        
        public S_BaseStat(S_BaseStat original)
        {
            Type = original.Type;
            Amount = original.Amount;
        }


        /// <summary>
        /// S_BaseStat is a class, so it is shared by reference; Clone gives an independent copy
        /// before Amount is changed.
        /// </summary>
        public S_BaseStat Clone()
        {
            return new S_BaseStat(this);
        }
        

        /// <summary>
        /// For example, Strength 5 + Strength 3 gives a new Strength 8. Mismatched types log an
        /// error and return null. A null operand throws when its Type is read.
        /// </summary>
        public static S_BaseStat operator +(S_BaseStat a, S_BaseStat b)
        {
            if (a.Type != b.Type)
            {
                Debug.LogError("Cannot add two different BaseStats");
                return null;
            }

            return new S_BaseStat(a.Type)
            {
                Amount = a.Amount + b.Amount
            };
        }

        public static S_BaseStat operator -(S_BaseStat a, S_BaseStat b)
        {
            if (a.Type != b.Type)
            {
                Debug.LogError("Cannot subtract two different BaseStats");
                return null;
            }

            return new S_BaseStat(a.Type)
            {
                Amount = a.Amount - b.Amount
            };
        }
    }
}
