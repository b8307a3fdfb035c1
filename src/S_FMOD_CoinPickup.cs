/*
 * Plays the coin event as a fire-and-forget one-shot each time the referenced coin drop raises its
 * pickup event, subscribing in Start.
 */
using FMODUnity;
using CyroRia.Inventory;
using UnityEngine;

public class S_FMOD_CoinPickup : MonoBehaviour
{
    public S_Coin_Drop thisCoin;
    public EventReference coinSound;

    private void Start()
    {
        thisCoin.OnCoinPickup.AddListener(OnCoinPickup);
    }

    public void OnCoinPickup()
    {
        RuntimeManager.PlayOneShot(coinSound);
    }
}
