/*
 * Sets the global FMOD CollegeArea parameter to this component's collegeArea when the linked
 * camera trigger fires. It writes only when the float read back differs, so area 2 against a
 * current 2.0 skips the write.
 */
using UnityEngine;
using FMODUnity;

public class S_FMOD_College_SetArea : MonoBehaviour
{

    [Header("College area to trigger")]
    public int collegeArea;

    [Header("CameraTrigger reference")]
    public S_CameraTrigger cameraTrigger;

    void Start()
    {
        cameraTrigger.triggerEvent.AddListener(OnTriggered);
    }

    public void OnTriggered()
    {
        RuntimeManager.StudioSystem.getParameterByName("CollegeArea", out float currentArea);

        if (currentArea != collegeArea)
        {
            RuntimeManager.StudioSystem.setParameterByName("CollegeArea", collegeArea);
        }
    }
}
