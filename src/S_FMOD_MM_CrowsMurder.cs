/*
 * Starts the crows event attached to crowsMurderGameObject's transform, which must be assigned,
 * and releases the handle straight after start so FMOD frees it when stopped; OnDestroy stops it
 * immediately.
 */
using UnityEngine;
using FMOD;
using FMOD.Studio;
using FMODUnity;

public class S_FMOD_MM_CrowsMurder : MonoBehaviour
{
    [Header("CrowsMurder Sound")]
    [SerializeField] public EventReference crowsMurderSound;
    public EventInstance crowsMurderInstance;
    public GameObject crowsMurderGameObject;

    private void Start()
    {
        crowsMurderInstance = RuntimeManager.CreateInstance(crowsMurderSound);
        RuntimeManager.AttachInstanceToGameObject(crowsMurderInstance, crowsMurderGameObject.transform);
        crowsMurderInstance.start();
        crowsMurderInstance.release();
    }

    private void OnDestroy()
    {
        crowsMurderInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
}
