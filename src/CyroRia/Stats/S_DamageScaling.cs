/*
 * Serializable record that ties a DamageType min-max pair to the base stat it scales from; the
 * constructor starts both values at 0.
 */
using CyroRia.Combat;
using System;
using UnityEngine;

namespace CyroRia.Stats
{
    [Serializable]
    public class S_DamageScaling
    {
        public BaseStatType ScalesFrom;
        public DamageType Type;
        public float MinValue;
        public float MaxValue;


        public S_DamageScaling(BaseStatType fromStat, DamageType type)
        {
            ScalesFrom = fromStat;
            Type = type;
            MinValue = 0;
            MaxValue = 0;
        }
    }
}
