/*
 * Holds an array of enemy stats, set up as a project asset, for scaling enemies by darkness.
 */
using CyroRia.Stats;
using CyroRia.Skills;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Characters
{
    [CreateAssetMenu(fileName = "SO_EnemyDarknessScaling", menuName = "Enemies/SO_EnemyDarknessScaling")]
    public class SO_EnemyDarknessScaling : ScriptableObject
    {
        public S_Stat[] StatsPerDarkness = null;
    }
}
