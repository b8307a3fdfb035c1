/*
 * Holds a trigger callback that tests the entering collider for the Player tag and performs no
 * action either way.
 */
using UnityEngine;
using FMODUnity;

namespace CyroRia.Audio {

	public class S_FMOD_Default_Trigger_EventStopper : MonoBehaviour
	{
		private void OnTriggerEnter (Collider other) {

			if (other.tag == "Player")
			{
			}
				
		}
	}
}
