/*
 * When the player's solid collider enters this trigger, hands that player to a chosen character as
 * an enemy and optionally makes the character jump to a set point. The trigger then deactivates
 * itself, so it fires once until reactivated.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_ProxyPerceptionTrigger : MonoBehaviour
    {
        [SerializeField]
        S_Character characterToNotify = default;

        [SerializeField]
        bool shouldJump = default;

        [SerializeField]
        Transform jumpLocation = default;

        private void OnTriggerEnter(Collider other)
        {
            if (characterToNotify == null) return;
            if (!other.isTrigger && other.CompareTag("Player"))
            {
                characterToNotify.RegisterEnemy(other.GetComponent<S_Character>());
                if (shouldJump)
                {
                    characterToNotify.JumpToLocation(jumpLocation.position);
                }
                gameObject.SetActive(false);
            }
        }
    }
}
