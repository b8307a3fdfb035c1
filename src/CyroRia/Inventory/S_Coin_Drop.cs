/*
 * Coin drop that stores an amount. When the base drop's chasing ends, it adds that amount to the
 * world data's coins and raises OnCoinPickup, and disposal hands the object to the VFX manager.
 */
using UnityEngine;
using UnityEngine.Events;
using CyroRia.VFX;
using CyroRia.World;

namespace CyroRia.Inventory
{
    public class S_Coin_Drop : S_EnemyDrop
    {
        private int _amount;
        
        [HideInInspector] public UnityEvent OnCoinPickup;
        
        public void SetAmount(int newAmount)
        { 
            _amount = newAmount;
        }
        
        protected override void EndChasing()
        {
            base.EndChasing();
            
            S_WorldManager.WorldData.AddCoin(_amount);
            OnCoinPickup.Invoke();
        }
        
        protected override void Dispose()
        {
            base.Dispose();
           
            S_VFXManager.DisposeGoldDrop(gameObject);
        } 
    }
}
