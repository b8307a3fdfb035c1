using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using FMOD;
using UnityEngine.Rendering;
using CyroRia.Skills;
using CyroRia.VFX;

/// <summary>
/// Starts the sound on Start, and again each time the pool enables the ball for another throw, and
/// stops it immediately when the object is destroyed.
/// </summary>
public class S_FMOD_CrushingBall : MonoBehaviour
{
    public EventReference crushingBallSound;
    public FMOD.Studio.EventInstance crushingBallSoundInstance;
    public S_Skill_MatronCrushingBall_Effect crushingBallEffect;
    private bool started;

    void OnEnable()
    {
        if (started) Start();
    }

    // Start is called before the first frame update
    void Start()
    {
        started = true;
        crushingBallSoundInstance = RuntimeManager.CreateInstance(crushingBallSound);
        RuntimeManager.AttachInstanceToGameObject(crushingBallSoundInstance, transform);
        crushingBallSoundInstance.start();
        // Release after start lets FMOD free the instance once it stops, while the handle can
        // still stop it early.
        crushingBallSoundInstance.release();

    }
    public void OnDestroy()
    {
        crushingBallSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
}
