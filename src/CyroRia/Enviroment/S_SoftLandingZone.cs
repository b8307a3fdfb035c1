/*
 * Calls AllowSoftLanding on the player when the player's solid collider enters this trigger; other
 * colliders and non-player objects are ignored.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_SoftLandingZone : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger)
            {
                S_Player_Character player = other.GetComponent<S_Player_Character>();
                if (player != null)
                {
                    player.AllowSoftLanding();
                }
            }
        }
    }
}
