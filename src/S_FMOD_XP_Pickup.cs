/*
 * Moves the XP drop emitter's PickupStates parameter to 0 on activation, 2 when the chase starts
 * and 3 when it ends, subscribing to the drop's events in Start.
 */
using FMODUnity;
using CyroRia.Inventory;
using CyroRia.UI;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_XP_Pickup : MonoBehaviour
{
    public S_XP_Drop thisXP;
    public StudioEventEmitter xpSound;

    private void Start()
    {
        thisXP.OnActivate.AddListener(OnActivate);
        thisXP.OnChaseStart.AddListener(OnChaseStart);
        thisXP.OnChaseEnd.AddListener(OnChaseEnd);
    }

    public void OnActivate()
    {
        xpSound.SetParameter("PickupStates", 0f);

    }

    public void OnChaseStart()
    {
        xpSound.SetParameter("PickupStates", 2f);

    }

    public void OnChaseEnd()
    {
        xpSound.SetParameter("PickupStates", 3f);

    }

}
