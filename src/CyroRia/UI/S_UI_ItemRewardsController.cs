/*
 * Drives the popup that appears when the player receives an item, letting them keep it, discard it
 * or swap it against what is already equipped. OnItemAcquired picks one of three layouts: single
 * item, two-way swap or ring triple. ShowCorruptedItems opens a fourth layout for choosing a
 * corrupted variant. Each layout records its mode in itemsLength, which the input handlers read to
 * map Selection1 to 3 onto the right choice. Choices go through Hide, where _awaitsInput lets only
 * the first one count, and the fade-out callback then raises OnItemRewardChosen or
 * OnHiddenWithoutClearingQueue.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using CyroRia.ProphecyCards;
using CyroRia.World;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace CyroRia.UI
{
    public class S_UI_ItemRewardsController : MonoBehaviour
    {
        [SerializeField]
        private S_UI_FadeInOut holder;
        [SerializeField]
        private GameObject cancelButton;

        [Space]
        [SerializeField]
        private GameObject singleHolder;
        [SerializeField]
        private GameObject doubleHolder;
        [SerializeField]
        private GameObject tripleHolder;
        [SerializeField]
        private GameObject corruptedItemHolder;

        [Space]
        [SerializeField]
        private TextMeshProUGUI singleItemCoin;
        [SerializeField]
        private S_UI_ItemDescription singleItemDescription;
        [SerializeField]
        private GameObject singleItemCanDiscardHolder;
        [SerializeField]
        private GameObject singleItemForcedPickupHolder;

        [Space]
        [SerializeField]
        private TextMeshProUGUI doubleItemCoinOld;
        [SerializeField]
        private S_UI_ItemDescription doubleItemDescriptionOld;
        [SerializeField]
        private TextMeshProUGUI doubleItemGoldNew;
        [SerializeField]
        private S_UI_ItemDescription doubleItemDescriptionNew;

        [Space]
        [SerializeField]
        private TextMeshProUGUI tripleItemCoinOld_1;
        [SerializeField]
        private S_UI_ItemDescription tripleItemDescriptionOld_1;
        [SerializeField]
        private TextMeshProUGUI tripleItemCoinOld_2;
        [SerializeField]
        private S_UI_ItemDescription tripleItemDescriptionOld_2;
        [SerializeField]
        private TextMeshProUGUI tripleItemCoinNew;
        [SerializeField]
        private S_UI_ItemDescription tripleItemDescriptionNew;

        [Space]
        [SerializeField]
        private S_UI_ItemDescription corruptionBaseDescription;
        [SerializeField]
        private S_UI_ItemDescription corruptionVariant1Description;
        [SerializeField]
        private S_UI_ItemDescription corruptionVariant2Description;

        [Space]
        [SerializeField]
        private GameObject _slotPreviewHolder;
        [SerializeField]
        private S_UI_InventorySlotPreview[] _slotPreviews;

        /// <summary>
        /// Null when the single layout shows currency or a quest item, so KeepSingleItem equips
        /// nothing and DiscardSingleItem pays no coins in that case.
        /// </summary>
        private S_InventoryItem _singleItemShown;
        private S_InventoryItem _doubleItemOldShown;
        private S_InventoryItem _doubleItemNewShown;
        private S_InventoryItem _tripleItemNewShown;

        private S_InventoryItem _corruptionVariant1;
        private S_InventoryItem _corruptionVariant2;

        private S_Player_Character _targetPlayer;

        public UnityEvent OnShown;
        public UnityEvent OnItemRewardChosen;
        public UnityEvent OnHiddenWithoutClearingQueue;
        public UnityEvent OnShowStats;

        /// <summary>
        /// True from the moment a layout is ready until the first Hide; every choice method checks
        /// it, so extra taps or keys during the fade-out do nothing.
        /// </summary>
        private bool _awaitsInput;
        /// <summary>
        /// Written by Hide before FadeOut starts and read by OnHidden once the fade ends; true
        /// means the reward was resolved.
        /// </summary>
        private bool _shouldClearQueue;
        
        /// <summary>
        /// Set when a layout opens and cleared only in OnHidden, so it stays true for the whole
        /// fade-out.
        /// </summary>
        private bool _visible;
        public bool Visible => _visible;

        /// <summary>
        /// Replaces three of the events with fresh instances, so listeners must be added after
        /// Init. OnShown is not recreated and keeps its existing listeners. Input subscriptions are
        /// made here and undone in OnDestroy.
        /// </summary>
        public void Init()
        {
            OnItemRewardChosen = new UnityEvent();
            OnHiddenWithoutClearingQueue = new UnityEvent();

            holder.AddOnHideListener(OnHidden);

            OnShowStats = new UnityEvent();

            InitUIInput();

            // Each hotkey group displays the binding of the selection action it triggers.
            foreach (var hotkey in button1_Hotkeys)
            {
                hotkey.ShowHotkey(S_InputManager.IngameRewardsContext.Selection1, false);
            }
            
            foreach (var hotkey in button2_Hotkeys)
            {
                hotkey.ShowHotkey(S_InputManager.IngameRewardsContext.Selection2, false);
            }
            
            foreach (var hotkey in button3_Hotkeys)
            {
                hotkey.ShowHotkey(S_InputManager.IngameRewardsContext.Selection3, false);
            }
        }

        [Header("UI")]
        [SerializeField]
        private S_UI_Hotkey[] button1_Hotkeys;
        [SerializeField]
        private S_UI_Hotkey[] button2_Hotkeys;
        [SerializeField]
        private S_UI_Hotkey[] button3_Hotkeys;

        void InitUIInput()
        {
            S_InputManager.IngameRewardsContext.Confirm.performed += ConfirmPickup;
            S_InputManager.IngameRewardsContext.Selection1.performed += FirstOption;
            S_InputManager.IngameRewardsContext.Selection2.performed += SecondOption;
            S_InputManager.IngameRewardsContext.Selection3.performed += ThirdOption;
            S_InputManager.IngameRewardsContext.StatsAndSkills.performed += ToggleStatsAndSkillsKey;
            S_InputManager.IngameRewardsContext.Cancel.performed += CancelCommand;
        }

        /// <summary>
        /// The input context is static, so the handlers must be removed here or the actions would
        /// keep calling into a destroyed component.
        /// </summary>
        void OnDestroy()
        {
            S_InputManager.IngameRewardsContext.Confirm.performed -= ConfirmPickup;
            S_InputManager.IngameRewardsContext.Selection1.performed -= FirstOption;
            S_InputManager.IngameRewardsContext.Selection2.performed -= SecondOption;
            S_InputManager.IngameRewardsContext.Selection3.performed -= ThirdOption;
            S_InputManager.IngameRewardsContext.StatsAndSkills.performed -= ToggleStatsAndSkillsKey;
            S_InputManager.IngameRewardsContext.Cancel.performed -= CancelCommand;
        }

        /// <summary>
        /// Current layout mode read by the option handlers: 0 is a forced pickup of currency or a
        /// quest item, 1 an optional single item, 2 a swap with the equipped item, 3 the ring
        /// triple and -1 the corruption variants.
        /// </summary>
        private int itemsLength;

        public void RegisterCharacter(S_Player_Character target)
        {
            _targetPlayer = target;
        }        

        /// <summary>
        /// Switching to the rewards input context is what lets the Selection and Confirm actions
        /// reach this component.
        /// </summary>
        private void Show()
        {
            holder.FadeIn();

            S_InputManager.SwitchContext(InputContext.IngameRewards);
        }

        /// <summary>
        /// Only the first call after a layout opens has any effect. The flag must be stored before
        /// FadeOut, since OnHidden reads it when the fade completes.
        /// </summary>
        private void Hide(bool clearQueue)
        {
            if (!_awaitsInput)
            {
                return;
            }

            _awaitsInput = false;
            _shouldClearQueue = clearQueue;

            holder.FadeOut();
        }

        /// <summary>
        /// Runs as the holder's hide callback registered in Init.
        /// </summary>
        private void OnHidden()
        {
            if (_shouldClearQueue)
            {
                OnItemRewardChosen.Invoke();
            }
            else
            {
                OnHiddenWithoutClearingQueue.Invoke();
            }

            _visible = false;
        }

        /// <summary>
        /// The cancel button is hidden for forced pickups and for corruption choices, so those
        /// layouts cannot be dismissed this way.
        /// </summary>
        public void Cancel()
        {
            if(!cancelButton.activeSelf)
            {
                return;
            }

            Hide(false);
        }

        /// <summary>
        /// Hiding without clearing raises OnHiddenWithoutClearingQueue rather than
        /// OnItemRewardChosen.
        /// </summary>
        public void ForceQuit()
        {
            if (Visible)
            {
                Hide(false);
            }
        }

        /// <summary>
        /// Currency and quest items, and any item whose slot is free, get the single layout. A ring
        /// whose slot is taken gets the triple layout when both ring slots are full, and the single
        /// layout otherwise. Any other item with something equipped in its slot gets the swap
        /// layout. _awaitsInput is set last, after the layout is ready.
        /// </summary>
        public void OnItemAcquired(S_InventoryItem item)
        {
            OnShown.Invoke();
            _visible = true;
        
            if (item != null)
            {
                if(item.Type == ItemType.Currency || item.Type == ItemType.QuestItem)
                {
                    ShowSingleItem(item);
                }
                else
                {
                    S_InventoryItem equippedItem = _targetPlayer.Inventory.EquippedItems[item.GetSlot()];

                    if(equippedItem == null)
                    {
                        ShowSingleItem(item);
                    }
                    else
                    {
                        if(item.GetSlot() == InventorySlots.Ring1 ||
                          item.GetSlot() == InventorySlots.Ring2)
                        {
                            if(_targetPlayer.Inventory.RingSlotsFull())
                            {
                                ShowRingSelect(item);
                            }
                            else
                            {
                                ShowSingleItem(item);
                            }
                        }
                        else
                        {
                            ShowDoubleItems(equippedItem, item);
                        }
                    }                    
                }
            }

            _awaitsInput = true;
        }

        /// <summary>
        /// Every slot preview is pointed at the slot the offered item would occupy.
        /// </summary>
        void UpdateThumbnails(InventorySlots currentSlot)
        {
            foreach (var preview in _slotPreviews)
            {
                preview.Init(currentSlot);
            }
        }

        /// <summary>
        /// Every holder is switched off first so that only the single layout remains visible.
        /// Currency and quest items set mode 0 with no cancel, no discard option and no slot
        /// preview. Any other item sets mode 1 and is stored for the keep or discard choice.
        /// </summary>
        public void ShowSingleItem(S_InventoryItem item)
        {
            Show();

            itemsLength = 1;
            
            singleHolder.SetActive(false);
            doubleHolder.SetActive(false);
            tripleHolder.SetActive(false);
            corruptedItemHolder.SetActive(false);
            
            singleHolder.SetActive(true);

            singleItemCanDiscardHolder.SetActive(item.Type != ItemType.Currency && item.Type != ItemType.QuestItem);
            singleItemForcedPickupHolder.SetActive(item.Type == ItemType.Currency || item.Type == ItemType.QuestItem);

            singleItemDescription.ShowItem(item);

            if (item.Type == ItemType.Currency || item.Type == ItemType.QuestItem)
            {
                cancelButton.SetActive(false);

                itemsLength = 0;
                _singleItemShown = null;
                _slotPreviewHolder.SetActive(false);
            }
            else
            {
                cancelButton.SetActive(true);
            
                _singleItemShown = item;
                _slotPreviewHolder.SetActive(true);
                UpdateThumbnails(item.GetSlot());
            }

            // Shows the item's coin worth; a CoinWorth of 25 gives +25 followed by the coin sprite
            // tag.
            singleItemCoin.text = string.Format("+{0}<sprite name=coin>", item.CoinWorth.ToString());
        }

        /// <summary>
        /// Serves both mode 0 and mode 1. In mode 0 nothing is equipped, yet the prophecy manager
        /// is still told an item was equipped and the queue is cleared.
        /// </summary>
        public void KeepSingleItem()
        {
            if (!_awaitsInput)
            {
                return;
            }

            singleItemDescription.PlayEndAnimation(true);

            if (_singleItemShown != null)
            {
                _targetPlayer.Inventory.EquipItem(_singleItemShown, true);
            }

            S_PropheciesManager.EquipNewItem();

            Hide(true);
        }

        /// <summary>
        /// Converts the offered item into its coin worth before reporting the discard; in mode 0 no
        /// coins are added because no item is stored.
        /// </summary>
        public void DiscardSingleItem()
        {
            if (!_awaitsInput)
            {
                return;
            }

            singleItemDescription.PlayEndAnimation(false);

            if (_singleItemShown != null)
            {
                S_WorldManager.WorldData.AddCoin(_singleItemShown.CoinWorth);
            }

            S_PropheciesManager.ItemDiscarded();

            Hide(true);
        }

        /// <summary>
        /// Stores both items for KeepDoubleItem and previews the new item's slot; cancel stays
        /// available.
        /// </summary>
        public void ShowDoubleItems(S_InventoryItem itemOld, S_InventoryItem itemNew)
        {
            Show();

            itemsLength = 2;

            singleHolder.SetActive(false);
            doubleHolder.SetActive(false);
            tripleHolder.SetActive(false);
            corruptedItemHolder.SetActive(false);

            cancelButton.SetActive(true);

            doubleHolder.SetActive(true);

            doubleItemDescriptionOld.ShowItem(itemOld);
            doubleItemDescriptionNew.ShowItem(itemNew);

            _doubleItemOldShown = itemOld;
            _doubleItemNewShown = itemNew;

            doubleItemCoinOld.text = string.Format("+{0}<sprite name=coin>", itemNew.CoinWorth.ToString());
            doubleItemGoldNew.text = string.Format("+{0}<sprite name=coin>", itemOld.CoinWorth.ToString());

            _slotPreviewHolder.SetActive(true);
            UpdateThumbnails(itemNew.GetSlot());
        }

        /// <summary>
        /// A corrupted equipped item cannot be swapped out: choosing the new item only blinks the
        /// label and returns without hiding, so _awaitsInput stays true for another choice. Keeping
        /// the old item pays out the new item's coin worth instead.
        /// </summary>
        public void KeepDoubleItem(bool keepNew)
        {
            if (!_awaitsInput)
            {
                return;
            }

            if (keepNew && _doubleItemOldShown.IsCorrupted)
            {
                doubleItemDescriptionOld.BlinkCorruptedLabel();
                return;
            }

            doubleItemDescriptionOld.PlayEndAnimation(!keepNew);
            doubleItemDescriptionNew.PlayEndAnimation(keepNew);

            if (keepNew)
            {
                _targetPlayer.Inventory.EquipNewItem(_doubleItemNewShown, true, true);
                S_PropheciesManager.EquipNewItem();
            }
            else
            {
                S_WorldManager.WorldData.AddCoin(_doubleItemNewShown.CoinWorth);
                S_PropheciesManager.ItemDiscarded();
            }

            Hide(true);
        }

        
        public void ShowRingSelect(S_InventoryItem newItem)
        {
            Show();

            // Indices 0 and 1 are read directly, so at least two rings are expected; RingSlotsFull
            // being true is what leads here.
            S_InventoryItem[] rings = _targetPlayer.Inventory.GetRings();

            itemsLength = 3;

            // Clears the selection highlight of any index still in the kept list before the list
            // is emptied.
            foreach (int picked in _tripleItemsKeepSelect)
            {
                ToggleSelect(picked, false);
            }
            _tripleItemsKeepSelect.Clear();

            singleHolder.SetActive(false);
            doubleHolder.SetActive(false);
            tripleHolder.SetActive(false);
            corruptedItemHolder.SetActive(false);

            cancelButton.SetActive(true);

            tripleHolder.SetActive(true);

            tripleItemDescriptionOld_1.gameObject.SetActive(true);
            tripleItemDescriptionOld_2.gameObject.SetActive(true);
            tripleItemDescriptionNew.gameObject.SetActive(true);

            tripleItemDescriptionOld_1.ShowItem(rings[0]);
            tripleItemDescriptionOld_2.ShowItem(rings[1]);
            tripleItemDescriptionNew.ShowItem(newItem);

            _tripleItemNewShown = newItem;

            tripleItemCoinOld_1.text = string.Format("+{0}<sprite name=coin>", rings[0].CoinWorth.ToString());
            tripleItemCoinOld_2.text = string.Format("+{0}<sprite name=coin>", rings[1].CoinWorth.ToString());
            tripleItemCoinNew.text = string.Format("+{0}<sprite name=coin>", newItem.CoinWorth.ToString());

            _slotPreviewHolder.SetActive(true);
            UpdateThumbnails(newItem.GetSlot());
        }

        /// <summary>
        /// Indices of the cards the player wants to keep: 0 and 1 are the equipped rings and 2 is
        /// the new ring, matching ToggleSelect.
        /// </summary>
        List<int> _tripleItemsKeepSelect = new List<int>();
        /// <summary>
        /// Tapping a card toggles it in or out of the kept list. Once two are kept, the choice is
        /// applied and the popup hides, so the list never holds more than two.
        /// </summary>
        public void TripleItemKeepSelect(int index)
        {
            if(!_awaitsInput)
            {
                return;
            }

            int existingIndex = _tripleItemsKeepSelect.IndexOf(index);
            if(existingIndex == -1)
            {
                //add
                _tripleItemsKeepSelect.Add(index);

                //change toggle look
                ToggleSelect(index, true);
            }
            else
            {
                //remove
                _tripleItemsKeepSelect.RemoveAt(existingIndex);

                //change toggle look
                ToggleSelect(index, false);
            }

            if (_tripleItemsKeepSelect.Count >= 2)
            {
                //keep selected
                _tripleItemsKeepSelect.Sort();

                // After sorting, a second entry of 1 can only mean {0, 1}: both equipped rings
                // stay and the new ring is sold for coins.
                if (_tripleItemsKeepSelect[1] == 1)
                {
                    //new ring not selected
                    S_WorldManager.WorldData.AddCoin(_tripleItemNewShown.CoinWorth);
                    S_PropheciesManager.ItemDiscarded();
                }
                else
                {
                    // Otherwise the new ring (2) is kept together with one old ring and replaces
                    // the other one. Example: kept {0, 2} gives otherIndex 1, so the new ring goes
                    // into the second ring slot.
                    int otherIndex = -1;
                    if (_tripleItemsKeepSelect[0] == 0)
                        otherIndex = 1;
                    else if (_tripleItemsKeepSelect[0] == 1)
                        otherIndex = 0;

                    _targetPlayer.Inventory.EquipNewRingToSlot(_tripleItemNewShown, otherIndex, true);
                    S_PropheciesManager.EquipNewItem();
                }

                // Finds the one index from 0 to 2 that was not kept; it gets the discard animation
                // while the two kept cards get the keep animation.
                int notSelected = -1;
                for (int i = 0; i < 3; i++)
                {
                    if(!_tripleItemsKeepSelect.Contains(i))
                    {
                        notSelected = i;
                        break;
                    }
                }

                S_UI_ItemDescription[] itemDescriptions = { tripleItemDescriptionOld_1, tripleItemDescriptionOld_2, tripleItemDescriptionNew };

                itemDescriptions[notSelected].PlayEndAnimation(false);
                itemDescriptions[_tripleItemsKeepSelect[0]].PlayEndAnimation(true);
                itemDescriptions[_tripleItemsKeepSelect[1]].PlayEndAnimation(true);

                _tripleItemsKeepSelect = new List<int>();
                Hide(true);
            }
        }

        /// <summary>
        /// Maps an index to its card; any index outside 0 to 2 is ignored.
        /// </summary>
        void ToggleSelect(int index, bool isSelected)
        {
            S_UI_ItemDescription toggleSelect = null;
            if(index == 0)
            {
                toggleSelect = tripleItemDescriptionOld_1;
            }
            else if(index == 1)
            {
                toggleSelect = tripleItemDescriptionOld_2;
            }
            else if(index == 2)
            {
                toggleSelect = tripleItemDescriptionNew;
            }

            if(toggleSelect != null)
            {
                toggleSelect.IsSelected(isSelected);
            }
        }

        void CancelCommand(InputAction.CallbackContext context)
        {
            Cancel();
        }

        /// <summary>
        /// Confirm works only in the forced-pickup layout, and not while the character display
        /// screen is open.
        /// </summary>
        void ConfirmPickup(InputAction.CallbackContext context)
        {
            if(S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }

            if(itemsLength != 0 || !singleItemForcedPickupHolder.activeSelf)
            {
                return;
            }

            KeepSingleItem();
        }

        /// <summary>
        /// Selection1 keeps the item in modes 0 and 1, keeps the new item in the swap layout,
        /// toggles the new ring (index 2) in the ring layout and picks the first variant in the
        /// corruption layout.
        /// </summary>
        void FirstOption(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }

            if(itemsLength == 0)
            {
                KeepSingleItem();
            }
            if(itemsLength == 1)
            {
                KeepSingleItem();
            }
            else if (itemsLength == 2)
            {
                KeepDoubleItem(true);
            }
            else if(itemsLength == 3)
            {
                TripleItemKeepSelect(2);
            }
            else if(itemsLength == -1)
            {
                //corruption 0
                PickCorruptionVariant(0);
            }
        }

        /// <summary>
        /// Mode 0 has no discard, so Selection2 keeps the item there. In mode 1 it discards, in
        /// mode 2 it keeps the old item, in mode 3 it toggles the first equipped ring and in mode
        /// -1 it picks the second variant.
        /// </summary>
        void SecondOption(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }

            if (itemsLength == 0)
            {
                KeepSingleItem();
            }
            else if (itemsLength == 1)
            {
                DiscardSingleItem();
            }
            else if (itemsLength == 2)
            {
                KeepDoubleItem(false);
            }
            else if (itemsLength == 3)
            {
                TripleItemKeepSelect(0);
            }
            else if(itemsLength == -1)
            {
                //corruption 1
                PickCorruptionVariant(1);
            }
        }

        /// <summary>
        /// Selection3 has a meaning only in the ring layout, where it toggles the second equipped
        /// ring.
        /// </summary>
        void ThirdOption(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }

            if (itemsLength == 3)
            {
                TripleItemKeepSelect(1);
            }
        }

        /// <summary>
        /// Opens directly rather than through OnItemAcquired, so it raises OnShown and sets the
        /// visible and input flags itself. Mode -1 is set before Show, and cancel is hidden so that
        /// a variant must be picked.
        /// </summary>
        public void ShowCorruptedItems(S_InventoryItem original, S_InventoryItem item1, S_InventoryItem item2)
        {
            itemsLength = -1;

            Show();
            
            OnShown.Invoke();
            _visible = true;

            _awaitsInput = true;

            singleHolder.SetActive(false);
            doubleHolder.SetActive(false);
            tripleHolder.SetActive(false);
            corruptedItemHolder.SetActive(false);

            corruptedItemHolder.SetActive(true);

            cancelButton.SetActive(false);

            corruptionBaseDescription.ShowItem(original);
            corruptionVariant1Description.ShowItem(item1);
            corruptionVariant2Description.ShowItem(item2);
            _corruptionVariant1 = item1;
            _corruptionVariant2 = item2;

            _slotPreviewHolder.SetActive(true);
            UpdateThumbnails(original.GetSlot());
        }

        /// <summary>
        /// Variant 0 equips the first variant and any other value equips the second. The stored
        /// corrupted items are then cleared, and Hide(false) makes the close raise
        /// OnHiddenWithoutClearingQueue instead of OnItemRewardChosen.
        /// </summary>
        public void PickCorruptionVariant(int variant)
        {
            if (!_awaitsInput)
            {
                return;
            }

            corruptionBaseDescription.PlayEndAnimation(false);
            corruptionVariant1Description.PlayEndAnimation(variant == 0);
            corruptionVariant2Description.PlayEndAnimation(variant == 1);

            if (variant == 0)
            {
                _targetPlayer.Inventory.EquipNewItem(_corruptionVariant1, true, false);
            }
            else
            {
                _targetPlayer.Inventory.EquipNewItem(_corruptionVariant2, true, false);
            }

            S_WorldManager.WorldData.ClearCorruptedItems();

            Hide(false);
        }

        /// <summary>
        /// The stats key is ignored while the popup holder is hidden.
        /// </summary>
        void ToggleStatsAndSkillsKey(InputAction.CallbackContext context)
        {
            if(!holder.Visible)
            {
                return;
            }

            ToggleStatsAndSkills();
        }
        public void ToggleStatsAndSkills()
        {
            OnShowStats.Invoke();
        }
    }
}
