/*
 * Kills any character whose non-trigger collider enters this trigger by calling Die with no skill
 * and physical damage. Trigger colliders are ignored.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_FallKillZone : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger)
            {
                S_Character character = other.GetComponent<S_Character>();
                if (character != null)
                {
                    character.Stats.Die(SkillType.None, DamageType.Physical);
                }
            }
        }
    }
}
