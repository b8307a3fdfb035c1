/*
 * A trigger volume that boards player characters onto an S_Lift: on entry it parents the player to
 * the lift, registers them and reverses the lift's direction; on exit it unparents them and clears
 * the rider.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_LiftTrigger : MonoBehaviour
    {
        [SerializeField] private S_Lift _lift;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger)
            {
                var player = other.GetComponent<S_Player_Character>();
                if (player != null)
                {
                    other.transform.SetParent(_lift.transform);
                    _lift.SetPlayer(player);
                    // Every boarding reverses the lift, whichever end it is at.
                    _lift.MoveLift();
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger)
            {
                var player = other.GetComponent<S_Player_Character>();
                if (player != null)
                {
                    other.transform.SetParent(null);
                    _lift.RemovePlayer();
                }
            }
        }
    }
}
