/*
 * Plays an open or close sound at the gate whenever S_Gate raises gateOpened or gateClosed. Each
 * time it creates a new instance attached to this transform, with GateVolume taken from
 * gateVolume.
 */
using UnityEngine;
using FMODUnity;
using CyroRia.Enviroment;

public class S_FMOD_Gate : MonoBehaviour
{
    public EventReference gateOpenSound;
    public EventReference gateCloseSound;

    private FMOD.Studio.EventInstance gateOpenSoundInstance;
    private FMOD.Studio.EventInstance gateCloseSoundInstance;

    public S_Gate thisGate;

    /// <summary>
    /// Sent as the GateVolume parameter on every open and close sound.
    /// </summary>
    public float gateVolume = 100f;
    
    // Start is called before the first frame update
    void Start()
    {
        thisGate.gateOpened.AddListener(onGateOpened);
        thisGate.gateClosed.AddListener(onGateClosed);
    }

    public void onGateOpened()
    {
        gateOpenSoundInstance = RuntimeManager.CreateInstance(gateOpenSound);
        RuntimeManager.AttachInstanceToGameObject(gateOpenSoundInstance, transform);

        gateOpenSoundInstance.setParameterByName("GateVolume", gateVolume);

        gateOpenSoundInstance.start();
        // Released right after start so FMOD frees it when it finishes; the field only keeps the
        // latest handle.
        gateOpenSoundInstance.release();
    }

    public void onGateClosed()
    {
        gateCloseSoundInstance = RuntimeManager.CreateInstance(gateCloseSound);
        RuntimeManager.AttachInstanceToGameObject(gateCloseSoundInstance, transform);

        gateCloseSoundInstance.setParameterByName("GateVolume", gateVolume);

        gateCloseSoundInstance.start();
        gateCloseSoundInstance.release();
    }
}
