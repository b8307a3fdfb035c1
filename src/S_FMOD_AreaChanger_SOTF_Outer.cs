/*
 * Passes the player's capsule collider entering and leaving this volume to the outer trigger
 * handlers on S_COTF_FmodAudioManager.
 */
using CyroRia.Audio;
using UnityEngine;

public class S_FMOD_AreaChanger_SOTF_Outer : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // Other collider types on a Player-tagged object are ignored here.
            if (other is CapsuleCollider)
            {
                S_COTF_FmodAudioManager.instance.onOuterTriggerEnter();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                S_COTF_FmodAudioManager.instance.onOuterTriggerExit();
            }
        }
    }
}
