/*
 * Adds a travel distance, a movement speed increment and cap, and a buff to SO_SkillConfig, and
 * turns them into description values.
 */
using CyroRia.Buffs;
using UnityEngine;

namespace CyroRia.Skills {
    [CreateAssetMenu(fileName = "Skill_TreadsOfVoyage", menuName = "Skills/Fixed/TreadsOfVoyage Config")]
    public class SO_SkillConfig_TreadsOfVoyage : SO_SkillConfig {

        public float TravelDistanceBaseValue;

        public int MovementSpeedIncramentValue;

        public int MovementSpeedCap;

        public SO_BaseBuff BuffToApply;

        /// <summary>
        /// Returns five strings in this order: distance, increment, cap, the buff's first applied
        /// stat amount, then its duration. BuffToApply must be set and must hold at least one
        /// applied stat.
        /// </summary>
        public override string[] GetDescriptionDetails() {
            string[] details = new string [] {
                TravelDistanceBaseValue.ToString(),
                MovementSpeedIncramentValue.ToString(),
                MovementSpeedCap.ToString(),
                BuffToApply.AppliedStats[0].Amount.ToString(),
                BuffToApply.Duration.ToString(),
            };
            return details;
        }
    }
}
