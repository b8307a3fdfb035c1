/*
 * Holds tunable combat constants as an asset made from the Config menu: per-element damage effect
 * chances, a maximum barrier percentage and a damage falloff factor for chained projectiles.
 */
using UnityEngine;

namespace CyroRia.Combat
{
    [CreateAssetMenu(fileName = "GeneralCombatStats", menuName = "Config/General Combat Stats Config", order = 6)]
    [System.Serializable]
    public class SO_GeneralCombatStats : ScriptableObject
    {
        [Header("Damage Effect Chances")]
        public float FireDamageEffectChance = 5f;
        public float FrostDamageEffectChance = 5f;
        public float LightningDamageEffectChance = 5f;
        [Header("Barrier Percentages")]
        public float MaxBarrierPercentage = 25f;
        [Header("Projectiles")]
        public float ChainedProjectilesDamageFalloff = 0.7f;
    }
}
