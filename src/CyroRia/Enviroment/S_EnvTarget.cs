/*
 * Hit target whose OnHit does nothing, letting objects accept hits without any response.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_EnvTarget : MonoBehaviour, ITarget
    {
        public void OnHit(S_Character instigator, DamageType dominantDamageType,
            SkillType skillType = SkillType.None)
        {
            
        }
    }
}
