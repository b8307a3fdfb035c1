/*
 * Sets the global FMOD dryWet parameter to isWet whenever the linked camera trigger fires, without
 * checking the current value.
 */
using UnityEngine;
using FMODUnity;

public class S_FMOD_SetWetDry : MonoBehaviour
{
    [Header("CameraTrigger reference")]
    public S_CameraTrigger cameraTrigger;
    public int isWet;

    void Start()
    {
        cameraTrigger.triggerEvent.AddListener(OnTriggered);
    }

    public void OnTriggered()
    {
        RuntimeManager.StudioSystem.setParameterByName("dryWet", isWet);
    }
}
