using UnityEngine;

namespace CyroRia.UI
{
    /// <summary>
    /// Highlights this equipment slot when an incoming item fits it.
    /// </summary>
    public class S_UI_InventorySlotPreview : MonoBehaviour
    {
        [SerializeField] InventorySlots _slot;
        [SerializeField] GameObject _highlight;

        public void Init(InventorySlots incomingSlot)
        {
            // Ring items always arrive as Ring1. Both ring slots follow one rule: the free slot is
            // highlighted first, Ring1 before Ring2, and both are highlighted when both are full.
            if (_slot == InventorySlots.Ring1 || _slot == InventorySlots.Ring2)
            {
                if (incomingSlot == InventorySlots.Ring1) //both ring slots get shown if the item belongs in one or the other because naming doesnt match up
                {
                    // GetItemAtSlot for Ring1 is expected to return at least two entries, one for
                    // each ring slot.
                    var items = CyroRia.Characters.S_Player_Character.instance.Inventory.GetItemAtSlot(InventorySlots.Ring1);
                    bool isRing1Filled = items[0] != null;
                    bool isRing2Filled = items[1] != null;

                    if (isRing1Filled && isRing2Filled)//both are already filled, show both for replacing which one you replace
                        _highlight.SetActive(true);
                    else
                    {
                        if (_slot == InventorySlots.Ring1)
                        {
                            _highlight.SetActive(!isRing1Filled);
                        }
                        if (_slot == InventorySlots.Ring2)
                        {
                            _highlight.SetActive(isRing1Filled);
                        }
                    }
                }
                else
                    _highlight.SetActive(incomingSlot == _slot);
            }
            else
                _highlight.SetActive(incomingSlot == _slot);
        }
    }
}
