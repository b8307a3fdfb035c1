/*
 * Plays a bridge sound attached to the player and a bridge mix snapshot when the player's capsule
 * collider enters this volume. Leaving stops and releases only the snapshot, and player death
 * stops both with fade-out. The static instance points at the copy that woke last; a second copy
 * logs an error but still takes its place.
 */
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Playables;

public class S_FMOD_Transition_SoTF_FS : MonoBehaviour
{
    [Header("Bridge Sound Cue")]
    [SerializeField]
    public EventReference bridgeSound;
    private EventInstance bridgeSoundInstance;

    [Header("Bridge mix snapshot")]
    [SerializeField]
    public EventReference bridgeSnapshot;
    private EventInstance bridgeSnapshotInstance;

    S_Player_Character playerCharacter;

    public Transform fmodListenerPosition;
    public GameObject audioListener;

    public static S_FMOD_Transition_SoTF_FS instance
    {
        get; private set;
    }

    public void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Found more than one Bridge Transition Event in this scene.");
        }
        instance = this;
    }

    void Start()
    {
        playerCharacter = S_Player_Character.instance;
        // Needs the player singleton to exist by Start, and playerCharacter is also used in
        // startEvents.
        playerCharacter.OnDeath.AddListener(onRunStopped);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other is CapsuleCollider)
            {
                startEvents();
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

    public void onRunStopped()
    {
        stopEvents();

        Debug.Log("S_FMOD_Transition_AudioManager / onRunStopped");
    }

    public void startEvents()
    {
        fmodListenerPosition = audioListener.transform;

        bridgeSoundInstance = RuntimeManager.CreateInstance(bridgeSound);
        // Attaches the sound to the player's transform so that it plays from the player's
        // position.
        RuntimeManager.AttachInstanceToGameObject(bridgeSoundInstance, playerCharacter.transform, false);
        bridgeSoundInstance.start();
        // Released just after start, so FMOD frees it when it ends, while the handle is kept for
        // stopEvents.
        bridgeSoundInstance.release();

        bridgeSnapshotInstance = RuntimeManager.CreateInstance(bridgeSnapshot);
        // The snapshot is not released here; OnTriggerExit releases it, so a death inside the
        // volume only stops it.
        bridgeSnapshotInstance.start();
    }

    public void stopEvents()
    {
        bridgeSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        bridgeSnapshotInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }
}
