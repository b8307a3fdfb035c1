/*
 * Counts how many of the player's capsule colliders are inside this trigger and sets the global
 * GuttersArea parameter when the last one leaves. For example, with two inside, the first exit
 * takes the count to 1 and changes nothing, and the second takes it to 0 and sets the area.
 */
using FMODUnity;
using UnityEngine;

public class S_FMOD_Gutters_CameraTriggerExit : MonoBehaviour
{

    [Header("Gutters area to trigger on EXIT")]
	public int guttersArea;

	private int collisionSum;

	public bool printDebug;

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
			if (other is CapsuleCollider)
			{
				collisionSum += 1;
				if (printDebug)
				Debug.Log("Entered Trigger" + collisionSum);
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == "Player")
		{
			if (other is CapsuleCollider)
			{
				collisionSum -= 1;
				if (collisionSum == 0)
				{
				RuntimeManager.StudioSystem.setParameterByName("GuttersArea",guttersArea);
				}
				if (printDebug)
				Debug.Log("Exited Trigger" + collisionSum);
			}
		}
	}
}
