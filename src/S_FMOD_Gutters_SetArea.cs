/*
 * Sets the global FMOD parameter GuttersArea to guttersArea each time the linked S_CameraTrigger
 * fires; cameraTrigger must be assigned before Start.
 */
using UnityEngine;
using FMODUnity;

public class S_FMOD_Gutters_SetArea : MonoBehaviour
{
    [Header("Gutters area to trigger")]
    public int guttersArea;

    [Header("CameraTrigger reference")]
    public S_CameraTrigger cameraTrigger;

    // Start is called before the first frame update
    void Start()
    {
        cameraTrigger.triggerEvent.AddListener(OnTriggered);
    }

    public void OnTriggered()
    {
        RuntimeManager.StudioSystem.setParameterByName("GuttersArea",guttersArea);
    }
}
