/*
 * Adds an on-attack damage range, an AOE value and an impact effect to SO_SkillConfig. Only the
 * damage range reaches the description.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills {

    public class SO_SkillConfig_SaintsKeepsakes : SO_SkillConfig {

        public S_DamageRange DamageOnAttack;
        public float AOE;
        public VFXEffect EffectOnImpact;


        /// <summary>
        /// Returns a single string: the damage range with its damage type.
        /// </summary>
        public override string[] GetDescriptionDetails() {
            string[] details = new string [] {
                DamageOnAttack.ToStringWithDamageType(),
            };
            return details;
        }
    }
}
