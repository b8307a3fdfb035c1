/*
 * Plays the assigned emitter once when the player's capsule collider enters, and re-arms it delay
 * seconds after the capsule leaves.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class S_FMOD_TriggerBasic : MonoBehaviour
{
    public float delay = 10f;
    public StudioEventEmitter triggeredSound;

    private bool isTriggered = false;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                if (!isTriggered)
                {
                    triggeredSound.Play();
                    isTriggered = true;
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                // Each exit starts its own reset coroutine, so entering again before delay has
                // passed does not replay, but a timer from an earlier exit can still clear the
                // flag.
                StartCoroutine(resetTrigger(delay));
            }
        }
    }

    IEnumerator resetTrigger(float delay)
    {
        yield return new WaitForSeconds(delay);
        isTriggered = false;
    }
}
