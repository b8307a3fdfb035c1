/*
 * Passes the player's capsule collider entering and leaving this volume to the Gutters audio
 * manager's inner trigger handlers.
 */
using CyroRia.Audio;
using UnityEngine;

public class S_FMOD_AreaChanger_Gutters_Inner : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // Other collider types on a Player-tagged object are ignored here.
            if (other is CapsuleCollider)
            {
                S_FMOD_Gutters_AudioManager.instance.onInnerTriggerEnter();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                S_FMOD_Gutters_AudioManager.instance.onInnerTriggerExit();
            }
        }
    }
}
