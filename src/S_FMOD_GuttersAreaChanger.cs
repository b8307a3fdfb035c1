/*
 * Switches the global FMOD parameter GuttersArea between two values as a snapshot trigger turns on
 * and off. 2.5 s after Start, it applies guttersArea_02 if the gutters audio manager already
 * reports that area.
 */
using UnityEngine;
using FMODUnity;

public class S_FMOD_GuttersAreaChanger : MonoBehaviour
{
    public S_FMOD_CameraTrigger_SnapshotChange triggerScript;
	public int guttersArea_01;
	public int guttersArea_02;
    
    // Start is called before the first frame update
    void Start()
    {
        triggerScript.snapshotOn.AddListener(OnTriggerOn);
		triggerScript.snapshotOff.AddListener(OnTriggerOff);
		Invoke("firstAreaCheck",2.5f);
    }

	/// <summary>
	/// Needs S_FMOD_Gutters_AudioManager.instance to exist when this runs.
	/// </summary>
	public void firstAreaCheck(){
		if(S_FMOD_Gutters_AudioManager.instance.guttersArea == guttersArea_02){
			OnTriggerOn();
		}
	}

    public void OnTriggerOn(){
		RuntimeManager.StudioSystem.setParameterByName("GuttersArea",guttersArea_02);
    }

    public void OnTriggerOff(){
		RuntimeManager.StudioSystem.setParameterByName("GuttersArea",guttersArea_01);
    }
}
