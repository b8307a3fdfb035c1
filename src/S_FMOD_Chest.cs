/*
 * Plays the assigned FMOD emitter each time the referenced chest raises its open event,
 * subscribing once in Start.
 */
using CyroRia.Enviroment;
using UnityEngine;
using FMODUnity;

public class S_FMOD_Chest : MonoBehaviour
{
    public S_Chest thisChest;
    public StudioEventEmitter fmodSoundSource;

    public void Start()
    {
        thisChest.OnChestOpen.AddListener(OnChestOpen);
    }

    public void OnChestOpen()
    {
        fmodSoundSource.Play();
    }
}
