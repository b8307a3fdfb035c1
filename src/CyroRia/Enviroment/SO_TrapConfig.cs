/*
 * Asset that holds one trap's damage range and knockback force, read by trap components.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Enviroment
{
    [CreateAssetMenu(fileName = "Trap Config", menuName = "Enviroment/Trap Config", order = 0)]
    public class SO_TrapConfig : ScriptableObject
    {
        public S_DamageRange TrapDamage;
        public float TrapKnockbackForce;
    }
}
