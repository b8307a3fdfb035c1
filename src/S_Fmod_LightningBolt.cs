/*
 * Plays one-shot launch and impact sounds, attached to this object, when the assigned missile
 * raises its launch and end events.
 */
using UnityEngine;

public class S_Fmod_LightningBolt : MonoBehaviour
{
    public FMODUnity.EventReference missileLaunchSound;
    public FMODUnity.EventReference missileHitSound;

    public CyroRia.Combat.S_Missile thisMissile;
    /// <summary>
    /// thisMissile must be assigned in the inspector before Awake subscribes to it.
    /// </summary>
    void Awake()
    {
        thisMissile.OnLaunch.AddListener(onProjectileLaunch);
        thisMissile.OnEnd.AddListener(onProjectileLanded);
    }

    public void onProjectileLaunch()
    {
        FMODUnity.RuntimeManager.PlayOneShotAttached(missileLaunchSound, this.gameObject);
    }

    public void onProjectileLanded()
    {
        FMODUnity.RuntimeManager.PlayOneShotAttached(missileHitSound, this.gameObject);
    }
}
