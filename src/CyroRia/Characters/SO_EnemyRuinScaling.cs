/*
 * Holds a list of ruin levels, each pairing a level number with stats and a flag limiting them to
 * elite enemies.
 */
using System;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Characters
{
    [CreateAssetMenu(fileName = "SO_EnemyRuinScaling", menuName = "Enemies/SO_EnemyRuinScaling")]
    public class SO_EnemyRuinScaling : ScriptableObject
    {
        /// <summary>
        /// Serialized so the level entries can be edited inside the asset in the inspector.
        /// </summary>
        [Serializable]
        public struct RuinLevel
        {
            public int Level;
            public S_Stat[] Stats;
            public bool ApplyOnlyToElites;
        }

        public RuinLevel[] RuinLevels;
    }
}
