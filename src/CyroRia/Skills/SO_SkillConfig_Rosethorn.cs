/*
 * Adds a thorn count (default 5) and a damage per thorn point to SO_SkillConfig, and supplies both
 * as description values.
 */
using CyroRia.Buffs;
using UnityEngine;

namespace CyroRia.Skills {
    public class SO_SkillConfig_Rosethorn : SO_SkillConfig {
        public int ThornsCount = 5;
        public float DamagePerPointOfThorns = 1f;
        
        /// <summary>
        /// Values come in this order: the count first, then the formatted damage per point.
        /// </summary>
        public override string[] GetDescriptionDetails() {
            string[] details = new string [] {
                ThornsCount.ToString(),
                DamagePerPointOfThorns.FormatDecimalValue(),
            };
            return details;
        }
    }
}
