/*
 * Passes an amount straight to the world data's AddCoin and keeps no state.
 */
using CyroRia.World;
using UnityEngine;

namespace CyroRia.Enviroment
{
    public class S_WorldDropCurrency : MonoBehaviour
    {
        public void AddCurrency(int amount)
        {
            S_WorldManager.WorldData.AddCoin(amount);
        }
    }
}
