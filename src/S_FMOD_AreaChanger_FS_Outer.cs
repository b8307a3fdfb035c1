/*
 * Passes the player's capsule collider entering and leaving this volume to the FS audio manager's
 * outer trigger handlers.
 */
using CyroRia.Audio;
using UnityEngine;

public class S_FMOD_AreaChanger_FS_Outer : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // Other collider types on a Player-tagged object are ignored here.
            if (other is CapsuleCollider)
            {
                S_FMOD_FS_AudioManager.instance.onOuterTriggerEnter();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                S_FMOD_FS_AudioManager.instance.onOuterTriggerExit();
            }
        }
    }
}
