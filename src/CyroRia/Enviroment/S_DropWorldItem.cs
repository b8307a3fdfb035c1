using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Enviroment
{

    /// <summary>
    /// Throws a item out based on its declaration when called through S_DropWorldItem.DropItem function --
    /// ---------------------------
    /// Example:
    /// 
    ///     Want to give your player a pet when they play an initial tutorial quest? -
    /// ---------------------------
    /// Supports:
    ///     -Quest
    ///     -Dialogue
    ///     -Events
    ///     -Etcs
    /// ---------------------------
    /// </summary>
    public class S_DropWorldItem : MonoBehaviour
    {
        [SerializeField] public SO_ItemBaseDefinition ItemDefinition;
        [SerializeField] public bool Instant = false;
        [SerializeField] public GameObject DropPoint;

        /// <summary>
        /// Instant puts the item straight into the inventory; otherwise it is spawned at the drop
        /// point, which must then be set.
        /// </summary>
        public void DropItem()
        {
            S_InventoryItem iItem = S_ItemGenerator.GenerateItem(ItemDefinition);
            if (Instant)
            {
                S_Player_Character.AddInventoryItem(iItem);
                return;
            }
            CyroRia.VFX.S_VFXManager.SpawnItemDropAt(DropPoint.transform.position, iItem);
        }
    }
}
