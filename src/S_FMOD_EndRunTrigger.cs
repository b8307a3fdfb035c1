/*
 * Tells the audio settings that the run is completed when the player's capsule collider enters
 * this volume.
 */
using CyroRia.Audio;
using UnityEngine;

public class S_FMOD_EndRunTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                S_FMOD_AudioSettings.instance.onRunCompleted();
            }
        }
    }
}
