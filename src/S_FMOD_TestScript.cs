/*
 * Logs one message when the component starts and does nothing else.
 */
using UnityEngine;

public class S_FMOD_TestScript : MonoBehaviour
{
    void Start()
    {
        Debug.Log("Test script is running on Start");
    }
}
