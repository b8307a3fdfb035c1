/*
 * Exposes the assigned trap config's damage range and knockback force through getters; the config
 * must be assigned before they are called.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_EnvironmentTrap : MonoBehaviour
    {
        [SerializeField] private SO_TrapConfig config;

        public S_DamageRange GetTrapDamage()
        {
            return config.TrapDamage;
        }

        public float GetTrapKnockbackForce()
        {
            return config.TrapKnockbackForce;
        }
    }
}
