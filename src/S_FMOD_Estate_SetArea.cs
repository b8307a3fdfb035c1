/*
 * When its camera trigger fires, sets the global EstateArea parameter and the dryWet parameter,
 * but only if EstateArea differs from this component's value. Re-entering the same area therefore
 * leaves any dryWet value set elsewhere in place.
 */
using UnityEngine;
using FMODUnity;

public class S_FMOD_Estate_SetArea : MonoBehaviour
{

    [Header("Estate area to trigger")]
    public int estateArea;
    public int dryWet;

    [Header("CameraTrigger reference")]
    public S_CameraTrigger cameraTrigger;

    void Start()
    {
        cameraTrigger.triggerEvent.AddListener(OnTriggered);
    }

    public void OnTriggered()
    {
        RuntimeManager.StudioSystem.getParameterByName("EstateArea", out float currentArea);

        if (currentArea != estateArea)
        {
            RuntimeManager.StudioSystem.setParameterByName("EstateArea", estateArea);
            RuntimeManager.StudioSystem.setParameterByName("dryWet", dryWet);
        }
    }
}
