/*
 * Holds a trigger callback that checks whether the entering collider is tagged Player and takes no
 * action either way.
 */
using UnityEngine;


namespace CyroRia.Audio {

	public class S_COTF_FmodEventStopper : MonoBehaviour
	{
		private void OnTriggerEnter (Collider other) {

			if (other.tag == "Player")
			{
			}
				
		}
	}
}
