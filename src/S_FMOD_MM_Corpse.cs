/*
 * Starts the corpse event attached to corpseGameObject's transform, which must be assigned, and
 * releases the handle right after start so FMOD frees it when stopped; OnDestroy stops it
 * immediately.
 */
using UnityEngine;
using FMOD;
using FMOD.Studio;
using FMODUnity;

public class S_FMOD_MM_Corpse : MonoBehaviour
{
    [Header("Corpse Sound")]
    [SerializeField] public EventReference corpseSound;
    public EventInstance corpseInstance;
    public GameObject corpseGameObject;

    private void Start()
    {
        corpseInstance = RuntimeManager.CreateInstance(corpseSound);
        RuntimeManager.AttachInstanceToGameObject(corpseInstance, corpseGameObject.transform);
        corpseInstance.start();
        corpseInstance.release();
    }

    private void OnDestroy()
    {
        corpseInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
}
