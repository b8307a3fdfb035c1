using UnityEngine;
using CyroRia;

using FMODUnity;



/// <summary>
/// Has no behaviour; Start and Update are empty.
/// </summary>
public class S_FMOD_InteractableAudioObject : MonoBehaviour
{
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
