/*
 * Starts an FMOD mix snapshot when the first camera trigger fires and stops it with fade-out when
 * the second fires, raising snapshotOn or snapshotOff each time. The isActive flag means that
 * firing the same trigger again does nothing until the other one has fired.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_CameraTrigger_SnapshotChange : MonoBehaviour
{
    public GameObject cameraTriggerObject_01;
    public S_CameraTrigger cameraTriggerScript_01;
    public GameObject cameraTriggerObject_02;
    public S_CameraTrigger cameraTriggerScript_02;

    public EventReference mixSnapshot;
    public EventInstance mixSnapshotInstance;  

    public UnityEvent snapshotOn;
    public UnityEvent snapshotOff;

    private bool isActive = false;

    public bool printDebug = false;

    private void Start()
    {  
        // The script fields are fetched again from the assigned objects, which replaces any
        // inspector values, so both objects need an S_CameraTrigger.
        cameraTriggerScript_01 = cameraTriggerObject_01.GetComponent<S_CameraTrigger>();
        cameraTriggerScript_01.triggerEvent.AddListener(OnCameraTrigger_01);

        cameraTriggerScript_02 = cameraTriggerObject_02.GetComponent<S_CameraTrigger>();
        cameraTriggerScript_02.triggerEvent.AddListener(OnCameraTrigger_02);
    }


    public void OnCameraTrigger_01()
    {
        // Trigger Mix Snapshot
        if (!isActive)
        {
            mixSnapshotInstance = RuntimeManager.CreateInstance(mixSnapshot);
            mixSnapshotInstance.start();
            // Releasing just after start lets FMOD free the instance once it stops, while the
            // handle is kept for the stop call in OnCameraTrigger_02.
            mixSnapshotInstance.release();

            snapshotOn.Invoke();

            isActive = true;

            if (printDebug)
            {
                Debug.Log("Triggered Snapshot.");
            }
        }
    }

    public void OnCameraTrigger_02()
    {
        // Release Mix Snapshot
        if (isActive)
        {
            mixSnapshotInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            snapshotOff.Invoke();

            isActive = false;

            if (printDebug)
            {
                Debug.Log("Released Snapshot.");
            }
        }
    }
}
