/*
 * Starts the item emitter as soon as the drop spawns, then moves its PickupStates parameter to 0
 * on activation, 2 when the chase begins and 3 when it ends, following the item drop's events.
 */
using UnityEngine;
using FMODUnity;

public class S_FMOD_ItemPickup : MonoBehaviour
{
    public S_ItemRewardDrop thisItem;
    public StudioEventEmitter itemPickupSound;

    private void Start()
    {
        thisItem.OnActivate.AddListener(OnActivate);
        thisItem.OnChaseStart.AddListener(OnChaseStart);
        thisItem.OnChaseEnd.AddListener(OnChaseEnd);
        // Started here so the later parameter changes act on an event that is already playing.
        itemPickupSound.Play();
    }

    public void OnActivate()
    {
        itemPickupSound.SetParameter("PickupStates", 0f);

    }

    public void OnChaseStart()
    {
        itemPickupSound.SetParameter("PickupStates", 2f);

    }

    public void OnChaseEnd()
    {
        itemPickupSound.SetParameter("PickupStates", 3f);

    }
}
