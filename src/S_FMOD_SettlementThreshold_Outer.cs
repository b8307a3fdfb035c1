/*
 * Passes the player's capsule collider entering and leaving this volume to the FS audio manager's
 * second set of outer handlers.
 */
using CyroRia.Audio;
using UnityEngine;

public class S_FMOD_SettlementThreshold_Outer : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // Other collider types on a Player-tagged object are ignored here.
            if (other is CapsuleCollider)
            {
                S_FMOD_FS_AudioManager.instance.onOuterTriggerEnter_02();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                S_FMOD_FS_AudioManager.instance.onOuterTriggerExit_02();
            }
        }
    }
}
