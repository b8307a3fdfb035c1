/*
 * Starts a single crow event attached to crowGameObject's transform, which must be assigned, then
 * releases the handle so FMOD frees the instance once stopped; OnDestroy stops it immediately.
 */
using UnityEngine;
using FMOD;
using FMOD.Studio;
using FMODUnity;

public class S_FMOD_MM_CrowSingle : MonoBehaviour
{
    [Header("CrowsMurder Sound")]
    [SerializeField] public EventReference crowSingleSound;
    public EventInstance crowSingleInstance;
    public GameObject crowGameObject;

    private void Start()
    {
        crowSingleInstance = RuntimeManager.CreateInstance(crowSingleSound);
        RuntimeManager.AttachInstanceToGameObject(crowSingleInstance, crowGameObject.transform);
        crowSingleInstance.start();
        crowSingleInstance.release();
    }

    private void OnDestroy()
    {
        crowSingleInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
}
