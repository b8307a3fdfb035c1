/*
 * Shows one inventory slot as a UI icon: an empty placeholder, or an item sprite with a rarity
 * frame, plus a glow that the ISelectable Select and Deselect calls switch on and off. The
 * runtime-item overload records the item so IsEmpty can report on it. The base-definition overload
 * changes only the visuals. Both paths set the frame through ShowRarity, which keeps at most one
 * rarity overlay active.
 */
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_ItemIcon : MonoBehaviour, ISelectable
    {
        [SerializeField]
        private Image imageEmpty;

        [SerializeField]
        private Image imageIcon;

        [SerializeField]
        private Button button;

        [SerializeField]
        private GameObject glow;

        [SerializeField]
        private GameObject normalRarityElements;

        [SerializeField]
        private GameObject magicRarityElements;

        [SerializeField]
        private GameObject rareRarityElements;

        [SerializeField]
        private GameObject setRarityElements;

        [SerializeField]
        private GameObject uniqueRarityElements;

        [SerializeField]
        private GameObject corruptedRarityElements;

        public S_InventoryItem AssignedItem;

        public Button Button { get; set; }

        /// <summary>
        /// Stores the item before the null check, so a null argument also marks the slot empty for
        /// IsEmpty. The sprite is looked up by the item's term name rather than read from the item.
        /// </summary>
        public void ShowItem(S_InventoryItem item)
        {
            AssignedItem = item;

            if (item == null)
            {
                ShowEmptySlot();
                return;
            }

            imageEmpty.gameObject.SetActive(false);
            imageIcon.gameObject.SetActive(true);

            imageIcon.sprite = S_ItemGenerator.GetItemSprite(item.ItemTermName);

            ShowRarity(item.Rarity, item.IsCorrupted);
        }

        /// <summary>
        /// Leaves AssignedItem untouched, so IsEmpty keeps reporting the last runtime item. The
        /// rarity frame is refreshed only for predefined bases; for a null or non-predefined base
        /// the previous overlays stay as they were.
        /// </summary>
        public void ShowItem(SO_ItemBaseDefinition itemBase)
        {
            if (itemBase == null)
            {
                imageEmpty.gameObject.SetActive(true);
                imageIcon.gameObject.SetActive(false);
            }
            else
            {
                imageEmpty.gameObject.SetActive(false);
                imageIcon.gameObject.SetActive(true);

                imageIcon.sprite = itemBase.ItemIcon;
            }

            if (itemBase != null && itemBase.IsPredefined)
            {
                ShowRarity(itemBase.Rarity, false);
            }
        }

        /// <summary>
        /// Passing Rarity.None switches every rarity overlay and the corrupted overlay off.
        /// </summary>
        public void ShowEmptySlot()
        {
            imageEmpty.gameObject.SetActive(true);
            imageIcon.gameObject.SetActive(false);

            ShowRarity(Rarity.None, false);
        }

        public void OnButtonTappedAddListener(UnityEngine.Events.UnityAction callback)
        {
            button.onClick.AddListener(callback);
        }

        /// <summary>
        /// The input context is ignored, so an input action fires the same listeners as a click.
        /// </summary>
        public void InvokeButtonOnClick(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
        {
            button.onClick.Invoke();
        }

        private void SetGlowEnabled(bool show)
        {
            glow.SetActive(show);
        }

        public void Select()
        {
            SetGlowEnabled(true);
        }

        public void Deselect()
        {
            SetGlowEnabled(false);
        }

        /// <summary>
        /// Each normal-to-unique overlay is active only for its own rarity and only when the item
        /// is not corrupted, so corruption replaces the rarity frame. Example: Rare with corrupted
        /// true leaves all five off and only the corrupted overlay on.
        /// </summary>
        private void ShowRarity(Rarity rarity, bool corrupted)
        {
            normalRarityElements.SetActive(rarity == Rarity.Normal && !corrupted);
            magicRarityElements.SetActive(rarity == Rarity.Magic && !corrupted);
            rareRarityElements.SetActive(rarity == Rarity.Rare && !corrupted);
            setRarityElements.SetActive(rarity == Rarity.Set && !corrupted);
            uniqueRarityElements.SetActive(rarity == Rarity.Unique && !corrupted);

            corruptedRarityElements.SetActive(corrupted);
        }

        public bool IsEmpty
        {
            get
            {
                return AssignedItem == null;
            }
        }

        public RectTransform Transform
        {
            get
            {
                // The as cast yields null if this object has no RectTransform.
                return transform as RectTransform;
            }
        }
    }
}
