/*
 * One selectable entry in a transmog panel. Init shows the item's sprite, or, for the term "None",
 * a half-size dimmed red none sprite, and hooks the button. A click equips the item's visual, or
 * unequips the panel's slot for "None", and then closes the panel. Select and Deselect toggle a
 * border for navigation.
 */
using CyroRia.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_Transmog_Element : MonoBehaviour, ISelectable
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _border;
        [SerializeField] private Sprite _noneSprite;
        [HideInInspector] public string ItemTermName;

        private S_UI_Transmog _transmogPanel;

        public RectTransform Transform
        {
            get { return transform as RectTransform; }
        }

        public Button Button
        {
            get { return _button; }
        }

        public void Init(string itemTermName, S_UI_Transmog transmogPanel)
        {
            _transmogPanel = transmogPanel;
            if (itemTermName == "None")
            {
                _icon.sprite = _noneSprite;
                // Multiplying by 0.5 also halves alpha, giving (0.5, 0, 0, 0.5).
                _icon.color = Color.red * 0.5f;
                _icon.transform.localScale = Vector3.one * 0.5f;
                ItemTermName = itemTermName;
            }
            else
            {
                _icon.sprite = S_ItemGenerator.GetItemSprite(itemTermName);
                ItemTermName = itemTermName;
            }
            // Added once per Init and removed in OnDestroy.
            _button.onClick.AddListener(OnElementClicked);
        }

        public void SetBorder(bool state)
        {
            _border.gameObject.SetActive(state);
        }

        private void OnElementClicked()
        {
            // "None" is the sentinel term that InitPopulateTransmogPanel adds for capes.
            if (ItemTermName == "None")
                _transmogPanel.UnequipVisual(_transmogPanel.InventorySlot);
            else
                _transmogPanel.EquipVisual(ItemTermName);

            // Closing the panel destroys this element's object, after the equip or unequip has
            // already run.
            _transmogPanel.SetTransmogPanel(false);
        }

        private void OnDestroy()
        {
            // Elements are destroyed by ClearTransmogPanel, and this drops the click listener
            // along with them.
            _button.onClick.RemoveAllListeners();
        }

        public void Select()
        {
            SetBorder(true);
        }

        public void Deselect()
        {
            SetBorder(false);
        }
    }
}
