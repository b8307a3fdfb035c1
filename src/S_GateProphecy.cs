/*
 * On Start, instantly opens the parent S_Gate when the configured prophecy card is completed.
 */
using CyroRia.Enviroment;
using UnityEngine;

public class S_GateProphecy : MonoBehaviour
{
    [SerializeField] private ProphecyCardType cardID;

    private void Start()
    {
        if (S_AccountManager.IsProphecyCardCompleted(cardID))
        {
            GetComponentInParent<S_Gate>().OpenGateInstant();
        }
    }
}
