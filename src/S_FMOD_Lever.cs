/*
 * Plays one-shot sounds attached to this GameObject for the linked S_Lever: leverUseSound when
 * activation begins and leverEndSound when it completes. thisLever must be assigned before Start.
 */
using UnityEngine;
using FMODUnity;
using CyroRia.Enviroment;

public class S_FMOD_Lever : MonoBehaviour
{
    public S_Lever thisLever;
    public EventReference leverUseSound;
    public EventReference leverEndSound;

    // Start is called before the first frame update
    void Start()
    {
        thisLever.OnBeginActivation.AddListener(OnUse);
		thisLever.OnActivated.AddListener(OnEndUse);
    }

    public void OnUse()
    {
		RuntimeManager.PlayOneShotAttached(leverUseSound,gameObject);
    }

    public void OnEndUse()
    {
        RuntimeManager.PlayOneShotAttached(leverEndSound,gameObject);
    }
}
