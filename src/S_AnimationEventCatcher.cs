/*
 * Forwards an animation event calling EnableVFX to the OnEnableVFX listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class S_AnimationEventCatcher : MonoBehaviour
{
    public UnityEvent OnEnableVFX;

    public void EnableVFX()
    {
        OnEnableVFX.Invoke();
    }
}
