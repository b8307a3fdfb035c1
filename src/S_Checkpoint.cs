/*
 * Heals the first player character whose non-trigger collider enters, and ignores every later
 * entry while this component exists.
 */
using CyroRia.Characters;
using UnityEngine;

public class S_Checkpoint : MonoBehaviour
{
    private bool hasHealed = false;

    private void OnTriggerEnter(Collider other)
    {
        if (hasHealed) return;
        if (other.isTrigger == false)
        {
            var player = other.GetComponent<S_Player_Character>();
            if (player != null)
            {
                player.HealToFullHP();
                hasHealed = true;
            }
        }
    }
}
