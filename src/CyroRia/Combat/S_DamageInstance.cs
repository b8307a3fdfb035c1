/*
 * A typed damage amount whose arithmetic keeps the type. Adding or subtracting needs matching
 * types; a mismatch logs an error and yields a default instance with amount zero and the enum's
 * default type. Multiplying and dividing scale only the amount.
 */
using System;
using UnityEngine;

namespace CyroRia.Combat
{
    [Serializable]
    public struct S_DamageInstance
    {
        public DamageType Type;
        public float Amount;

        public S_DamageInstance Clone()
        {
            return new S_DamageInstance { Type = Type, Amount = Amount };
        }

        public static S_DamageInstance operator +(S_DamageInstance a, S_DamageInstance b)
        {
            if (a.Type != b.Type)
            {
                Debug.LogError("Cannot add damage instances of different types");
                return new S_DamageInstance();
            }

            else
            {
                return new S_DamageInstance { Type = a.Type, Amount = a.Amount + b.Amount };
            }
        }

        public static S_DamageInstance operator -(S_DamageInstance a, S_DamageInstance b)
        {
            if (a.Type != b.Type)
            {
                Debug.LogError("Cannot subtract damage instances of different types");
                return new S_DamageInstance();
            }

            else
            {
                return new S_DamageInstance { Type = a.Type, Amount = a.Amount - b.Amount };
            }
        }

        public static S_DamageInstance operator *(S_DamageInstance a, float b)
        {
            return new S_DamageInstance { Type = a.Type, Amount = a.Amount * b };
        }

        public static S_DamageInstance operator /(S_DamageInstance a, float b)
        {
            return new S_DamageInstance { Type = a.Type, Amount = a.Amount / b };
        }

        public string ToStringWithDamageType()
        {
            // Shows the type's icon text followed by the formatted amount.
            return Extensions.GetDamageIconText(Type) + Extensions.FormatDecimalValue(Amount);
        }
    }
}
