/*
 * Asset holding global stat scaling: one S_Stat array for each base stat, plus per-level stats,
 * global starting stats, a level curve and a rotation speed. GetScalingForBaseStat picks the array
 * that matches a base stat.
 */
using UnityEngine;

namespace CyroRia.Stats
{
    /// <summary>
    /// Scaling configurations for stats.
    /// </summary>
    [CreateAssetMenu(fileName = "Stat Scaling", menuName = "Config/Stat Scaling", order = 1)]
    public class SO_StatScaling : ScriptableObject
    {
        /// <summary>
        /// HideInInspector only hides the field; because the field is public, it is still
        /// serialized with the asset.
        /// </summary>
        [HideInInspector] public AnimationCurve LevelCurve;
        public float RotationSpeed = 240f;


        public S_Stat[] StrengthStats;
        public S_Stat[] DexterityStats;
        public S_Stat[] IntelligenceStats;
        public S_Stat[] StaminaStats;
        public S_Stat[] StatsPerLevel;
        public S_Stat[] GlobalStartingStats;


        /// <summary>
        /// Returns the array for the four listed types and null for any other value, so callers
        /// must handle null.
        /// </summary>
        public S_Stat[] GetScalingForBaseStat(BaseStatType type)
        {
            switch (type)
            {
                case BaseStatType.Strength:
                    return StrengthStats;
                case BaseStatType.Dexterity:
                    return DexterityStats;
                case BaseStatType.Intelligence:
                    return IntelligenceStats;
                case BaseStatType.Stamina:
                    return StaminaStats;
            }

            return null;
        }
    }
}
