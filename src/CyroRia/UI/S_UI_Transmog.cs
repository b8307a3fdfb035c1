/*
 * Drives one transmog panel for a single inventory slot. Init caches the character display
 * controller and hides the panel, and SetTransmogPanel opens or closes it. Opening needs the
 * completed Opulence prophecy card. It moves the character display into transmog mode, listens to
 * the pause menu's Resume action, and fills the panel with one element per item seen for the slot,
 * plus a "None" entry for capes. Elements call back into EquipVisual or UnequipVisual, which
 * change both the player's world character and the inventory's UI character, and then close the
 * panel.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CyroRia.UI
{
    public class S_UI_Transmog : MonoBehaviour
    {
        public InventorySlots InventorySlot;
        [SerializeField] private GameObject TransmogElement;
        [SerializeField] private GameObject _transmogAvailableIcon;
        [SerializeField] private GameObject _transmogDarkScreen;

        /// <summary>
        /// Filled by InstantiateTransmogElement; the list is created in Init, so Init must run
        /// before any populate.
        /// </summary>
        private List<S_UI_Transmog_Element> _transmogElements;
        private S_UI_CharacterDisplayController _characterDisplayController;
        /// <summary>
        /// Set by PopulateTransmogPanel and cleared by ClearTransmogPanel; it stops a second open
        /// from adding the elements twice.
        /// </summary>
        private bool _isPopulated;

        public List<S_UI_Transmog_Element> TransmogElements
        {
            get { return _transmogElements; }
        }

        public void Init(S_UI_CharacterDisplayController characterDisplayController)
        {
            _characterDisplayController = characterDisplayController;
            _transmogElements = new List<S_UI_Transmog_Element>();
            gameObject.SetActive(false);
        }

        public void SetTransmogAvailableIcon(bool state)
        {
            _transmogAvailableIcon.SetActive(state);
        }

        public void SetTransmogPanel(bool state)
        {
            // Without the Opulence card the panel is forced hidden and nothing is subscribed or
            // populated.
            if (state && !S_AccountManager.IsProphecyCardCompleted(ProphecyCardType.Opulence))
            {
                gameObject.SetActive(false);
                return;
            }

            if (state)
            {
                // Returns before the Resume subscription and the final SetActive, so an already
                // open panel never hooks Resume a second time.
                if (_isPopulated)
                    return;

                _characterDisplayController.TransmogCloseButton.gameObject.SetActive(true);
                _characterDisplayController.SetCharacterDisplayTransmogParent();
                _characterDisplayController.TransmogOpen = true;
                S_InputManager.PauseMenuContext.Resume.performed += OnResume;
                PopulateTransmogPanel();
            }
            else
            {
                _transmogDarkScreen.SetActive(false);
                // The element objects are destroyed here, but _transmogElements itself is emptied
                // only by the next PopulateTransmogPanel.
                ClearTransmogPanel();
                _characterDisplayController.TransmogOpen = false;
                S_InputManager.PauseMenuContext.Resume.performed -= OnResume;
            }

            gameObject.SetActive(state);
        }

        private void OnResume(InputAction.CallbackContext context)
        {
            // Resume closes every transmog panel through the controller, not just this one, and
            // then refreshes the selectables.
            _characterDisplayController.CloseAllTransmogPanels();
            _characterDisplayController.UpdateSelectables();
        }

        public void PopulateTransmogPanel()
        {
            _transmogElements.Clear();
            // The cape slot gets a leading "None" entry, which the element treats as an unequip.
            if (InventorySlot == InventorySlots.Cape)
                InstantiateTransmogElement("None");

            foreach (string itemTermName in S_ItemGenerator.GetSeenItemForSlot(InventorySlot))
                InstantiateTransmogElement(itemTermName);

            _isPopulated = true;
        }

        public void ClearTransmogPanel()
        {
            foreach (Transform child in transform)
            {
                // Only children carrying an element are destroyed, so other children of the panel
                // survive; Unity runs Destroy at the end of the frame.
                if (child.GetComponent<S_UI_Transmog_Element>())
                    Destroy(child.gameObject);
            }
            _isPopulated = false;
        }

        public void InstantiateTransmogElement(string itemTermName)
        {
            // Parenting under this panel is what lets ClearTransmogPanel find the element among
            // its children.
            S_UI_Transmog_Element element = Instantiate(TransmogElement, transform).GetComponent<S_UI_Transmog_Element>();
            _transmogElements.Add(element);
            element.Init(itemTermName, this);
        }

        public void EquipVisual(string itemTermName)
        {
            S_Player_Character player = S_Player_Character.instance;
            // Both the world character and the inventory's UI character get the same visual, so
            // they stay matching.
            player.CharacterVisuals.EquipBodyPartExternally(itemTermName, InventorySlot);
            player.Inventory.UICharacter.EquipBodyPartExternally(itemTermName, InventorySlot);
        }

        public void UnequipVisual(InventorySlots slot)
        {
            S_Player_Character player = S_Player_Character.instance;
            // Removes the slot's visual from both characters.
            player.CharacterVisuals.DeleteVisualFromSlot(slot);
            player.Inventory.UICharacter.DeleteVisualFromSlot(slot);
        }
    }
}
