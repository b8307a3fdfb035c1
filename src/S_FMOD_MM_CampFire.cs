/*
 * Starts the campfire event attached to this object's transform in Start and releases the handle
 * right away, so FMOD frees the instance once it stops; OnDestroy stops it immediately.
 */
using UnityEngine;
using FMOD;
using FMOD.Studio;
using FMODUnity;

public class S_FMOD_MM_CampFire : MonoBehaviour
{
    [Header("Torch Sound")]
    [SerializeField] public EventReference campfireSound;
    public EventInstance campfireInstance;

    private void Start()
    {
        campfireInstance = RuntimeManager.CreateInstance(campfireSound);
        RuntimeManager.AttachInstanceToGameObject(campfireInstance, transform);
        campfireInstance.start();
        campfireInstance.release();
    }

    private void OnDestroy()
    {
        campfireInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
}
