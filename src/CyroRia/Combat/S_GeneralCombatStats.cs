/*
 * Copies global combat tuning values from the config asset into read-only properties when
 * constructed: the fire, frost and lightning effect chances, the maximum barrier percentage and
 * the chained-projectile damage falloff. S_CombatManager builds one in Init and exposes it
 * statically.
 */
using UnityEngine;

namespace CyroRia.Combat
{
    public class S_GeneralCombatStats
    {
        public float FireDamageEffectChance { get; private set; }
        public float FrostDamageEffectChance { get; private set; }
        public float LightningDamageEffectChance { get; private set; }
        public float MaxBarrierPercentage { get; private set; }
        public float ChainedProjectilesDamageFalloff { get; private set; }

        public S_GeneralCombatStats(SO_GeneralCombatStats config)
        {
            FireDamageEffectChance = config.FireDamageEffectChance;
            FrostDamageEffectChance = config.FrostDamageEffectChance;
            LightningDamageEffectChance = config.LightningDamageEffectChance;
            MaxBarrierPercentage = config.MaxBarrierPercentage;
            ChainedProjectilesDamageFalloff = config.ChainedProjectilesDamageFalloff;
        }
    }
}
