/*
 * Crit chance and multiplier; S_Damage uses (0, 1) when a hit can't crit.
 */
using UnityEngine;

namespace CyroRia.Combat
{
    public struct S_CritData
    {
        public float Chance;
        public float Multiplier;

        public S_CritData(float chance, float multiplier)
        {
            Chance = chance;
            Multiplier = multiplier;
        }
    }
}
