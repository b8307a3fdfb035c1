/*
 * Declares an empty trigger callback and an empty per-frame Update on a MonoBehaviour.
 */
using UnityEngine;

namespace CyroRia.Audio {

	public class S_Default_FmodEventStopper : MonoBehaviour
	{
		private void OnTriggerEnter () {
		}

		private void Update () {
		}
	}

}
