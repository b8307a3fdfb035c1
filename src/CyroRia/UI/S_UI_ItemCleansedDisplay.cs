/*
 * Shows a cleansed item's name in its rarity color next to its icon. Init hides the panel,
 * ShowItemCleansed fills and reveals it, and Finished raises OnFinished.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

using CyroRia.Inventory;

namespace CyroRia.UI
{
    public class S_UI_ItemCleansedDisplay : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _itemNameLabel;
        [SerializeField]
        private S_UI_ItemIcon _itemIcon;

        public UnityEvent OnFinished;

        public void Init()
        {
            gameObject.SetActive(false);
            // Init replaces the event object, so any listener added before Init is dropped and
            // must be added afterwards.
            OnFinished = new UnityEvent();
        }

        public void ShowItemCleansed(S_InventoryItem item)
        {
            _itemNameLabel.text = item.FinalItemName;
            _itemNameLabel.color = S_ItemGenerator.GetRarityColor(item);

            _itemIcon.ShowItem(item);

            gameObject.SetActive(true);
        }

        public void Finished()
        {
            OnFinished.Invoke();
        }
    }

}
