/*
 * Drives one equipment-slot thumbnail. Init compares the slot currently chosen with this
 * thumbnail's own slot and shows the selected border on a match. It shows the filled marker when
 * the player's inventory holds an item there, then tints all three images with the focused or
 * unfocused color.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using CyroRia.Inventory;
using CyroRia.Characters;

namespace CyroRia.UI
{
    public class S_UI_InventoryThumbnail : MonoBehaviour
    {
        [SerializeField]
        private GameObject _border = null;
        [SerializeField]
        private GameObject _selectedBorder = null;
        [SerializeField]
        private GameObject _filledMarker = null;

        [SerializeField]
        private InventorySlots _slot;
        
        [SerializeField]
        private Color focusedColor;
        [SerializeField]
        private Color unfocusedColor;

        public void Init(InventorySlots slot)
        {
            // Ring1 and Ring2 count as one choice, so choosing either ring selects both ring
            // thumbnails.
            _selectedBorder.SetActive(slot == _slot);
            if (!_selectedBorder.activeSelf)
            {
                if(slot == InventorySlots.Ring1 && _slot == InventorySlots.Ring2)
                {
                    _selectedBorder.SetActive(true);
                }
                else if (slot == InventorySlots.Ring2 && _slot == InventorySlots.Ring1)
                {
                    _selectedBorder.SetActive(true);
                }
            }

            S_InventoryItem[] itemAtSlot = S_Player_Character.instance.Inventory.GetItemAtSlot(_slot);
            // When both slots are rings, the item index follows the chosen slot, not this
            // thumbnail's own slot. Choosing Ring2 checks index 1 on both ring thumbnails, and
            // every other slot checks index 0.
            if ((slot == InventorySlots.Ring1 || slot == InventorySlots.Ring2) && (_slot == InventorySlots.Ring1 || _slot == InventorySlots.Ring2))
            {
                if(slot == InventorySlots.Ring1)
                {
                    _filledMarker.SetActive(itemAtSlot[0] != null);
                }
                else if(slot == InventorySlots.Ring2)
                {
                    _filledMarker.SetActive(itemAtSlot[1] != null);
                }
            }
            else
            {
                _filledMarker.SetActive(itemAtSlot[0] != null);
            }
            Image iconImage = _border.GetComponent<Image>();
            // One chained assignment gives all three images the same color, read after the ring
            // check, so both ring thumbnails turn focused together.
            _selectedBorder.GetComponent<Image>().color =  _filledMarker.GetComponent<Image>().color = iconImage.color = _selectedBorder.activeSelf ? focusedColor : unfocusedColor;
        }
    }

}
