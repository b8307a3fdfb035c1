/*
 * Plays a bridge mix snapshot while the player's capsule collider is inside this volume. Entry
 * creates and starts a new instance, and exit or player death stops it with fade-out and releases
 * it.
 */
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using UnityEngine;

public class S_FMOD_Transition_FS_College : MonoBehaviour
{
    [Header("Bridge mix snapshot")]
    [SerializeField]
    public EventReference bridgeSnapshot;
    private EventInstance bridgeSnapshotInstance;

    S_Player_Character playerCharacter;

    // Start is called before the first frame update
    void Start()
    {
        // Needs the player singleton to exist by Start.
        playerCharacter = S_Player_Character.instance;
        playerCharacter.OnDeath.AddListener(onDeath);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                // Each entry overwrites the field, so exit and death can stop only the latest
                // instance.
                bridgeSnapshotInstance = RuntimeManager.CreateInstance(bridgeSnapshot);
                bridgeSnapshotInstance.start();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                bridgeSnapshotInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                bridgeSnapshotInstance.release();
            }
        }
    }

    public void onDeath()
    {
        bridgeSnapshotInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        bridgeSnapshotInstance.release();
    }
}
