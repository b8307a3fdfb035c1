/*
 * Runs the merchant shop window: it builds four sections from the merchant's shop data (equipment
 * items, skill actions, consumables and skill cards) plus a refresh button, and charges coins when
 * any of them is bought. Each purchase records the sale in the shop data, applies its effect to
 * the player, and then rebuilds every section through FillShop so prices, bought flags and
 * affordability stay in step with the current coin amount. After each rebuild, the buttons are
 * collected into one ordered selectable list that gamepad directional input walks geometrically.
 * The choice of device decides whether a selection is kept: keyboard clears it, gamepad restores
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using CyroRia.ProphecyCards;
using CyroRia.Shop;
using CyroRia.Skills;
using CyroRia.World;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_Shop : MonoBehaviour
    {
        /// <summary>
        /// Fade wrapper for the whole window; Visible is read straight from it.
        /// </summary>
        [SerializeField] private S_UI_FadeInOut _holder;
        [SerializeField] private RectTransform _mainRect;
        [SerializeField] private RectTransform _itemsHolder;
        [SerializeField] private RectTransform _skillActionsHolder;
        [SerializeField] private RectTransform _consumablesHolder;
        [SerializeField] private RectTransform _skillsHolder;
        [SerializeField] private S_UI_CoinDisplay _coinDisplay;
        /// <summary>
        /// Shared description panel handed to every skill card, hidden again whenever a new
        /// merchant is shown.
        /// </summary>
        [SerializeField] private S_UI_DetailedSkillDescription _skillDescription;
        /// <summary>
        /// Persistent scene button reused for the paid refresh; it is never instantiated and is
        /// appended last to the selectable list.
        /// </summary>
        [SerializeField] private GameObject _refreshShopButton;
        [SerializeField] private GameObject _ShopItemPrefab;
        [SerializeField] private GameObject _SkillActionPrefab;
        [SerializeField] private GameObject _ConsumablePrefab;
        [SerializeField] private GameObject _SkillPrefab;
        [SerializeField] private SO_ShopConfig config;
        /// <summary>
        /// Hint objects shown only while the current input device is a gamepad.
        /// </summary>
        [SerializeField] private GameObject[] _gamepadControls;

        private S_UI_IngameUI _inGameUI;
        private List<S_InventoryItem> _items;
        /// <summary>
        /// The per-section lists are filled in parallel: entry i of a component list pairs with
        /// entry i of its price list and with the matching offset index in the shop data's bought
        /// flags.
        /// </summary>
        private List<S_UI_ShopItem> _shopItems;
        private List<int> _itemPrices;
        private List<int> _skillPrices;
        private List<SkillAction> _skillActions;
        private List<S_UI_SkillAction> _skillActionItems;
        private List<int> _skillActionPrices;
        private List<S_UI_ShopConsumable> _consumableItems;
        private List<int> _consumablePrices;
        private List<S_UI_ListSkillCard> _skillCards;
        /// <summary>
        /// Flat navigation order: shop items, then skill actions, consumables, skill cards, and
        /// finally the refresh button, rebuilt by RefreshSelectables.
        /// </summary>
        private List<IShopItem> _selectableButtons;
        private IShopItem _previouslySelected;
        /// <summary>
        /// Position in _selectableButtons of the current selection, kept so a rebuild can reselect
        /// the same slot; -1 means no selection under keyboard.
        /// </summary>
        private int _previouslySelectedIndex;
        public UnityEvent OnWindowClosed;

        /// <summary>
        /// Merchant whose offer is currently built; Show skips the rebuild when asked for the same
        /// one, and OnClose empties it to force a rebuild next time.
        /// </summary>
        private string _currentMerchant;
        private S_ShopData _data;

        /// <summary>
        /// These offsets index both the shop data's bought flags and _selectableButtons, so
        /// navigation that indexes _selectableButtons with them relies on the item section filling
        /// positions 0 to 5 and the skill actions filling 6 to 9.
        /// </summary>
        private const int SKILL_ACTIONS_START_INDEX = 6;
        private const int CONSUMABLES_START_INDEX = 10;
        private const int SKILLS_START_INDEX = 13;

        /// <summary>
        /// Must run before Show, because it subscribes the input handlers and device listener and
        /// empties the section holders.
        /// </summary>
        public void Init(S_UI_IngameUI ingameUI)
        {
            OnWindowClosed = new UnityEvent();
            _inGameUI = ingameUI;
            // Removing before adding keeps a repeated Init from registering the coin listener
            // twice.
            S_WorldManager.OnCoinAmountChanged.RemoveListener(HandleCoinAmountChanged);
            S_WorldManager.OnCoinAmountChanged.AddListener(HandleCoinAmountChanged);
            _itemsHolder.Clear();
            _skillActionsHolder.Clear();
            _consumablesHolder.Clear();
            _skillsHolder.Clear();
            AddInput();
            S_InputManager.OnDeviceChanged.AddListener(OnDeviceChanged);
        }

        private void OnDestroy()
        {
            S_WorldManager.OnCoinAmountChanged.RemoveListener(HandleCoinAmountChanged);
            RemoveInput();
            S_InputManager.OnDeviceChanged.RemoveListener(OnDeviceChanged);
        }

        /// <summary>
        /// Reopens with the existing merchant data and lists and rebuilds them, so Show must have
        /// created the lists before this is called.
        /// </summary>
        public void ResumeShopping()
        {
            _holder.FadeIn();
            UpdateCoinAmount(true);
            FillShop();
            S_InputManager.SwitchContext(InputContext.Shop);
        }

        public void Show(string merchant)
        {
            _holder.FadeIn();
            UpdateCoinAmount(true);
            // Same merchant: the window fades back in with its previous lists and selection
            // untouched.
            if (merchant == _currentMerchant)
                return;

            _currentMerchant = merchant;
            _data = S_WorldManager.WorldData.GetShopData(merchant);
            // Fresh lists are created per merchant, which also discards any references to the
            // previous merchant's buttons.
            _shopItems = new List<S_UI_ShopItem>();
            _items = new();
            _itemPrices = new();
            _skillPrices = new();
            _skillActionItems = new();
            _skillActions = new();
            _skillActionPrices = new();
            _consumableItems = new();
            _consumablePrices = new();
            _skillCards = new();
            _selectableButtons = new();
            FillShop();
            _skillDescription.Hide();

            S_InputManager.SwitchContext(InputContext.Shop);
            _gamepadControls.SetActive(S_InputManager.CurrentDevice == Device.GamePad);
        }

        public void Hide()
        {
            // Only equipment entries have hover descriptions that stay open and need closing
            // before the fade.
            foreach (IShopItem item in _selectableButtons)
            {
                if (item is S_UI_ShopItem itemm)
                {
                    itemm.HideItemDescriptions();
                }
            }

            OnWindowClosed.Invoke();
            _holder.FadeOut();
        }

        public void AddInput()
        {
            S_InputManager.ShopContext.Close.performed += OnClose;
            S_InputManager.ShopContext.Confirm.performed += OnConfirm;
            S_InputManager.ShopContext.LeftButton.performed += OnButtonLeft;
            S_InputManager.ShopContext.RightButton.performed += OnButtonRight;
            S_InputManager.ShopContext.UpButton.performed += OnButtonUp;
            S_InputManager.ShopContext.DownButton.performed += OnButtonDown;
        }

        public void RemoveInput()
        {
            S_InputManager.ShopContext.Close.performed -= OnClose;
            S_InputManager.ShopContext.Confirm.performed -= OnConfirm;
            S_InputManager.ShopContext.LeftButton.performed -= OnButtonLeft;
            S_InputManager.ShopContext.RightButton.performed -= OnButtonRight;
            S_InputManager.ShopContext.UpButton.performed -= OnButtonUp;
            S_InputManager.ShopContext.DownButton.performed -= OnButtonDown;
        }

        /// <summary>
        /// Confirm reuses the selected button's own click handler, so gamepad purchases follow the
        /// same path as mouse clicks.
        /// </summary>
        private void OnConfirm(InputAction.CallbackContext context)
        {
            _previouslySelected?.Transform.GetComponent<Button>().onClick.Invoke();
        }

        private void OnButtonLeft(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.left);
        }

        private void OnButtonRight(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.right);
        }

        private void OnButtonUp(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.up);
        }

        private void OnButtonDown(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.down);
        }

        /// <summary>
        /// Chooses the nearest eligible button lying in roughly the given direction from the
        /// current selection, or from the first button when nothing is selected, then applies
        /// section-specific redirects.
        /// </summary>
        private void SelectClosestButton(Vector2 direction)
        {
            // Input actions stay subscribed while the window is hidden, so inactive windows ignore
            // them here.
            if (!gameObject.activeSelf)
                return;

            if (_selectableButtons == null || _selectableButtons.Count == 0)
                return;

            Vector3 CurrentPos = _selectableButtons[0].Transform.position;
            if (_previouslySelected != null)
            {
                CurrentPos = _previouslySelected.Transform.position;
            }

            IShopItem toSelect = null;
            float minComparisonValue = Mathf.Infinity;
            
            for (int i = 0; i < _selectableButtons.Count; i++)
            {
                if(_selectableButtons.Equals(null))
                {
                    _selectableButtons.RemoveAt(i);
                    i--;
                }
            }
            
            // Skips the current selection, empty item icons, hidden buttons and anything already
            // bought.
            foreach (IShopItem button in _selectableButtons)
            {
                if (button.Equals(null) || button == _previouslySelected)
                    continue;
                if (button is S_UI_ItemIcon icon && icon.IsEmpty)
                    continue;

                if (!button.Transform.gameObject.activeSelf || button.Bought)
                    continue;

                Vector3 diff = button.Transform.position - CurrentPos;

                // Dot of a unit direction with the unit offset is the cosine of the angle between
                // them; below 0.5 means more than 60 degrees off, so the button is ignored. A zero
                // offset normalizes to zero and is skipped too.
                float cosAngle = Vector3.Dot(diff.normalized, direction);
                if (cosAngle < 0.5f)
                    continue;
                // Dividing distance by cosine squared penalizes angled buttons. Example moving
                // right: a button at (100, 0) scores 100 / 1 = 100, while one at (100, 100) scores
                // 141.4 / 0.5 = 282.8, so the straight one wins.
                cosAngle *= cosAngle;

                float value = diff.magnitude / cosAngle;
                if (value >= minComparisonValue)
                    continue;
                minComparisonValue = value;
                toSelect = button;
            }

            if (toSelect != null)
            {
                if (_previouslySelected != null)
                {
                    _previouslySelected.Deselect();
                    // Moving from an equipment entry into the skill cards or skill actions lands
                    // on the first unbought entry of that section instead of the geometrically
                    // closest one; if all three are bought, the geometric pick stays.
                    if (_previouslySelected is S_UI_ShopItem)
                    {
                        if (toSelect is S_UI_ListSkillCard)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                if (_selectableButtons[SKILLS_START_INDEX + i].Bought)
                                    continue;

                                toSelect = _selectableButtons[SKILLS_START_INDEX + i];
                                break;
                            }
                        }
                        else if (toSelect is S_UI_SkillAction)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                if (_selectableButtons[SKILL_ACTIONS_START_INDEX + i].Bought)
                                    continue;

                                toSelect = _selectableButtons[SKILL_ACTIONS_START_INDEX + i];
                                break;
                            }
                        }
                    }

                    // Moving left from a skill card into the equipment area jumps to the first
                    // skill action instead, provided it is unbought; the next check does the
                    // mirror case, moving right from a skill action to the first skill card.
                    if (_previouslySelected is S_UI_ListSkillCard && toSelect is S_UI_ShopItem && Vector2.Dot(direction, Vector3.left) > 0.5f && !_selectableButtons[SKILL_ACTIONS_START_INDEX].Bought)
                    {
                        toSelect = _selectableButtons[SKILL_ACTIONS_START_INDEX];
                    }
                    if (_previouslySelected is S_UI_SkillAction && toSelect is S_UI_ShopItem && Vector2.Dot(direction, Vector3.right) > 0.5f && !_selectableButtons[SKILLS_START_INDEX].Bought)
                    {
                        toSelect = _selectableButtons[SKILLS_START_INDEX];
                    }
                }
                else
                {
                    // With no prior selection, the first button serves as the origin and is
                    // deselected so that only the chosen button shows as selected.
                    _previouslySelected = _selectableButtons[0];
                    _previouslySelectedIndex = 0;
                    _previouslySelected.Deselect();
                }

                toSelect.Select();
                _previouslySelected = toSelect;
                // Stores the index so a later RefreshSelectables can reselect the same position.
                _previouslySelectedIndex = _selectableButtons.IndexOf(toSelect);
            }
        }

        /// <summary>
        /// Clears any selection and any open descriptions or card focus when the device switches;
        /// on a gamepad, a left move from the first button then picks a fresh selection.
        /// </summary>
        private void OnDeviceChanged(Device newDevice)
        {
            //hide
            if (_previouslySelected != null)
            {
                _previouslySelected.Deselect();
                _previouslySelected = null;
            }

            if (_selectableButtons != null)
            {
                for (int i = 0; i < _selectableButtons.Count; i++)
                {
                    if (_selectableButtons[i] is S_UI_ShopItem itemm)
                    {
                        itemm.HideItemDescriptions();
                    }
                    else if (_selectableButtons[i] is S_UI_ListSkillCard card)
                    {
                        card.OnLostFocus();
                    }
                }
            }

            if (newDevice == Device.GamePad)
            {
                SelectClosestButton(Vector2.left);
            }

            _gamepadControls.SetActive(S_InputManager.CurrentDevice == Device.GamePad);
        }

        /// <summary>
        /// Only closing through input forgets the merchant; Hide alone keeps it, so a later Show
        /// for the same merchant skips the rebuild.
        /// </summary>
        private void OnClose(InputAction.CallbackContext context)
        {
            _currentMerchant = string.Empty;
            Hide();
        }

        /// <summary>
        /// Order matters: FillSkills runs last and calls RefreshSelectables, so the selectable list
        /// ends up rebuilt from every section's new buttons.
        /// </summary>
        private void FillShop()
        {
            FillItemShop();
            FillRefreshShop();
            FillSkillActions();
            FillConsumables();
            FillSkills();
        }

        /// <summary>
        /// Clears all four holders, not just the items holder, before rebuilding the equipment
        /// entries.
        /// </summary>
        private void FillItemShop()
        {
            _itemsHolder.Clear();
            _skillActionsHolder.Clear();
            _consumablesHolder.Clear();
            _skillsHolder.Clear();
            _shopItems.Clear();
            _items.Clear();
            _itemPrices.Clear();

            // Plain offers come first, then upgrades. The upgrades are clones of the player's
            // equipped items with the shop enchant added, so the equipped items themselves are not
            // changed until bought.
            var shopItems = _data.GetShopItems();
            for (int i = 0; i < shopItems.Count; i++)
            {
                _items.Add(shopItems[i].Item);
                _itemPrices.Add(shopItems[i].Price);
            }

            var upgradeableItems = _data.GetUpgradeableItems();
            for (int i = 0; i < upgradeableItems.Count; i++)
            {
                // Every upgradeable offer assumes its slot currently holds an equipped item, since
                // Clone is called on the result.
                S_InventoryItem item =
                    S_Player_Character.instance.Inventory.GetEquippedItem(upgradeableItems[i].Slot).Clone();
                item.AddShopStat(upgradeableItems[i].Enchant);
                _items.Add(item);
                _itemPrices.Add(upgradeableItems[i].Price);
            }

            for (int i = 0; i < _items.Count; i++)
            {
                var newItem = Instantiate(_ShopItemPrefab, _itemsHolder);
                _shopItems.Add(newItem.GetComponent<S_UI_ShopItem>());

                // The item index doubles as its bought-flag index, because equipment occupies the
                // bought positions before SKILL_ACTIONS_START_INDEX.
                _shopItems[i].Init(_items[i], _itemPrices[i], _mainRect, _data.ItemIsBought(i));
                // Entries from position 3 onward are shown with the level-up badge.
                newItem.GetComponent<S_UI_ShopItem>().SetLevelUpBadge(i >= 3);
                if (S_WorldManager.WorldData.GetCoinAmount() < _itemPrices[i])
                {
                    _shopItems[i].SetTooExpensive();
                }

                // Copying i into a local gives each click listener its own index instead of the
                // loop variable's final value.
                int index = i;
                newItem.GetComponent<Button>().onClick.AddListener(() => BuyItem(index));
            }

            RefreshSelectables();
        }

        /// <summary>
        /// Refresh price grows linearly with refreshes already bought at this shop: 25 + 25 × n, so
        /// after two refreshes the next costs 75.
        /// </summary>
        private void FillRefreshShop()
        {
            int rerollsBought = _data.GetNumberOfRefreshesBought();
            int refreshShopPrice = 25 + 25 * rerollsBought;

            S_UI_SkillAction s_UI_SkillAction = _refreshShopButton.GetComponent<S_UI_SkillAction>();
            s_UI_SkillAction.Init(SkillAction.RefreshShop, refreshShopPrice, false);

            if (S_WorldManager.WorldData.GetCoinAmount() < refreshShopPrice)
            {
                s_UI_SkillAction.SetTooExpensive();
            }
            else
            {
                s_UI_SkillAction.SetNormalPrice();
            }

            // The refresh button is a persistent object, so old listeners are removed first;
            // otherwise each rebuild would stack another purchase handler with an outdated price.
            s_UI_SkillAction.GetComponent<Button>().onClick.RemoveAllListeners();
            s_UI_SkillAction.GetComponent<Button>().onClick
                .AddListener(() => BuyRefreshShop(refreshShopPrice));
        }

        private void FillSkillActions()
        {
            _skillActionsHolder.transform.Clear();
            _skillActionItems.Clear();
            _skillActionPrices.Clear();
            _skillActions.Clear();

            Dictionary<SkillAction, int> offerSkillActions = _data.GetShopSkillActions();
            // Walking the enum instead of the dictionary puts the offered actions in enum
            // declaration order, and the price list follows that same order.
            var actions = Enum.GetValues(typeof(SkillAction));
            foreach (SkillAction action in actions)
            {
                if (offerSkillActions.ContainsKey(action))
                {
                    _skillActions.Add(action);
                    _skillActionPrices.Add(offerSkillActions[action]);
                }
            }

            // Every dictionary key is an enum value, so Count equals the number of actions
            // collected above.
            for (int i = 0; i < offerSkillActions.Count; i++)
            {
                var newAction = Instantiate(_SkillActionPrefab, _skillActionsHolder);
                _skillActionItems.Add(newAction.GetComponent<S_UI_SkillAction>());

                _skillActionItems[i].Init(_skillActions[i], _skillActionPrices[i], _data.ItemIsBought(SKILL_ACTIONS_START_INDEX + i));
                int price = _skillActionPrices[i];
                if (S_WorldManager.WorldData.GetCoinAmount() < price)
                {
                    _skillActionItems[i].SetTooExpensive();
                }

                int index = i;
                _skillActionItems[i].GetComponent<Button>().onClick.AddListener(() => { BuySkillAction(index); });
            }

            RefreshSelectables();
        }

        private void FillConsumables()
        {
            _consumablesHolder.transform.Clear();
            _consumableItems.Clear();
            _consumablePrices.Clear();

            var shopItems = _data.GetShopConsumables();

            for (int i = 0; i < shopItems.Count; i++)
            {
                _consumablePrices.Add(shopItems[i].Price);
            }

            for (int i = 0; i < shopItems.Count; i++)
            {
                var newConsumable = Instantiate(_ConsumablePrefab, _consumablesHolder);
                _consumableItems.Add(newConsumable.GetComponent<S_UI_ShopConsumable>());

                // Each consumable is set up as a stat elixir and then configured from the offered
                // item.
                _consumableItems[i].Init(ConsumableType.StatElixir, _consumablePrices[i], _data.ItemIsBought(CONSUMABLES_START_INDEX + i));
                int price = _consumablePrices[i];
                if (S_WorldManager.WorldData.GetCoinAmount() < price)
                {
                    _consumableItems[i].SetTooExpensive();
                }

                int index = i;
                _consumableItems[i].GetComponent<Button>().onClick
                    .AddListener(() => { BuyConsumable(index); });

                _consumableItems[i].SetParametersForElixir(shopItems[i].Item);
            }
        }

        private void FillSkills()
        {
            _skillsHolder.Clear();
            _skillCards.Clear();
            _skillPrices.Clear();

            // Keys are turned into a list so that index i pairs a card with its skill type and
            // price; the button's bought flag sits at SKILLS_START_INDEX + i.
            Dictionary<SkillType, int> skills = _data.GetShopSkills();
            var skillTypes = skills.Keys.ToList();
            for (int i = 0; i < skills.Count; i++)
            {
                var newSkill = Instantiate(_SkillPrefab, _skillsHolder);
                var skillCard = newSkill.GetComponent<S_UI_ListSkillCard>();
                _skillCards.Add(skillCard);
                // A new skill instance is created from the available pool on every rebuild.
                skillCard.Init(S_SkillsGenerator.CreateSkillInstanceFromAvailablePool(skillTypes[i]), _skillDescription,
                    false);
                skillCard.SetBought(_data.ItemIsBought(SKILLS_START_INDEX + i));
                _skillPrices.Add(skills[skillTypes[i]]);

                int index = i;
                skillCard.GetComponent<Button>().onClick
                    .AddListener(() => { BuySkill(index); });

                // An owned skill type is offered as an upgrade. A new skill is locked when the
                // player has no free skill slots, and BuySkill refuses locked cards.
                if (S_Player_Character.instance.Skills.HasSkillOfType(skillTypes[i]))
                {
                    skillCard.MarkForUpgrade();
                }
                else
                {
                    skillCard.MarkAsNewSkill();
                    if (S_Player_Character.instance.Skills.RemainingSkillSlots > 0)
                    {
                        skillCard.Unlock();
                    }
                    else
                    {
                        skillCard.Lock();
                    }
                }

                // The card's description text is replaced by its formatted price.
                skillCard.OverrideDescriptionAsPrice(skills[skillTypes[i]].ToPriceString());
                if (S_WorldManager.WorldData.GetCoinAmount() < skills[skillTypes[i]])
                {
                    skillCard.SetTooExpensive();
                }
            }

            RefreshSelectables();
        }

        /// <summary>
        /// Rebuilds the flat navigation list in section order with the refresh button last, then
        /// decides whether the earlier selection survives based on the current device.
        /// </summary>
        private void RefreshSelectables()
        {
            _selectableButtons.Clear();
            _selectableButtons.AddRange(_shopItems);
            _selectableButtons.AddRange(_skillActionItems);
            _selectableButtons.AddRange(_consumableItems);
            _selectableButtons.AddRange(_skillCards);
            _selectableButtons.Add(_refreshShopButton.GetComponent<S_UI_SkillAction>());

            //if device keyboard, clear SELECTED
            if (S_InputManager.CurrentDevice == Device.Keyboard)
            {
                if (_previouslySelected != null)
                    _previouslySelected.Deselect();
                _previouslySelected = null;
                _previouslySelectedIndex = -1;
            }
            else if (_previouslySelectedIndex < _selectableButtons.Count)
            {
                if (_previouslySelectedIndex < 0)
                    _previouslySelectedIndex = 0;

                _previouslySelected = _selectableButtons[_previouslySelectedIndex].Bought ? null : _selectableButtons[_previouslySelectedIndex];
                _previouslySelected?.Select();
                // Reselecting an equipment entry would open its description, so it is closed
                // straight away.
                if (_previouslySelected is S_UI_ShopItem shopItem)
                {
                    shopItem.HideItemDescriptions();
                }
            }
        }

        /// <summary>
        /// Equips into an empty slot directly; replacing an occupied slot is refused, without
        /// charging, when the equipped item is corrupted.
        /// </summary>
        private void BuyItem(int index)
        {
            if (S_WorldManager.WorldData.GetCoinAmount() >= _itemPrices[index])
            {
                S_InventoryController inventory = S_Player_Character.instance.Inventory;
                if (inventory.EquippedItems[_items[index].GetSlot()] == null)
                {
                    inventory.EquipItem(_items[index], true);
                }
                else
                {
                    if (inventory.EquippedItems[_items[index].GetSlot()].IsCorrupted)
                    {
                        _shopItems[index].BlinkCorruptedLabel();
                        return;
                    }

                    inventory.EquipNewItem(_items[index], true, false);
                }

                // Coins are removed only after the item is equipped, then the sale is recorded
                // under the same index used for its bought flag.
                S_WorldManager.WorldData.RemoveCoin(_itemPrices[index]);
                _data.BuyItem(_items[index], index);
                _shopItems[index].HideItemDescriptions();
                // Rebuilding refreshes affordability for every section now that coins have
                // dropped.
                FillShop();
                S_WorldManager.OnItemBought.Invoke();
                // Only purchases from the first three positions notify the prophecies manager.
                if (index < 3)
                {
                    S_PropheciesManager.EquipNewItem();
                }
            }
            else
            {
                ShowNotEnoughGold();
            }
        }

        public void ShowNotEnoughGold()
        {
            _coinDisplay.FlashNotEnoughGold();
        }

        /// <summary>
        /// Regenerating the offer replaces the merchant's shop data, so the reference is fetched
        /// again before rebuilding.
        /// </summary>
        private void BuyRefreshShop(int price)
        {
            if (S_WorldManager.WorldData.GetCoinAmount() >= price)
            {
                S_WorldManager.WorldData.RemoveCoin(price);
                S_ShopManager.RegenerateOffer();
                _data = S_WorldManager.WorldData.GetShopData(_currentMerchant);
                FillShop();
            }
            else
            {
                ShowNotEnoughGold();
            }
        }

        private void BuySkillAction(int index)
        {
            // An unavailable action ignores clicks without flashing the not-enough-gold display.
            if (_skillActionItems[index].Available == false)
                return;

            if (S_WorldManager.WorldData.GetCoinAmount() >= _skillActionPrices[index])
            {
                // The purchase is recorded before the coins are taken and before the action's
                // effect runs.
                _data.BuySkillAction(SKILL_ACTIONS_START_INDEX + index);
                SkillAction skillAction = _skillActions[index];
                S_WorldManager.WorldData.RemoveCoin(_skillActionPrices[index]);
                switch (skillAction)
                {
                    case SkillAction.Reroll:
                        S_WorldManager.WorldData.PlayerSaveData.RerollBought();
                        break;
                    case SkillAction.Banish:
                        S_WorldManager.WorldData.PlayerSaveData.BanishBought();
                        break;
                    // Random and Remove open the level-up skill display and hide the shop; Random
                    // also raises the skill-bought event. The shop is still rebuilt below, even
                    // though it is fading out.
                    case SkillAction.Random:
                        _inGameUI.LevelUpController.ShowSkillDisplayWithAction(config.SkillsUpgadedOnUpgrade, skillAction);
                        Hide();
                        S_WorldManager.OnSkillBought.Invoke();
                        break;
                    case SkillAction.Remove:
                        _inGameUI.LevelUpController.ShowSkillDisplayWithAction(config.SkillsUpgadedOnUpgrade, skillAction);
                        Hide();
                        break;
                    case SkillAction.HealPot:
                        // Heals 30 percent.
                        S_Player_Character.instance.Stats.HealPercent(0.3f);
                        break;
                    case SkillAction.ExperiencePot:
                        S_Player_Character.instance.StatsController.AddBonusXPStacks(25);
                        break;
                }

                FillShop();
            }
            else
            {
                ShowNotEnoughGold();
            }
        }

        private void BuyConsumable(int index)
        {
            if (_consumableItems[index].Available == false)
                return;

            if (S_WorldManager.WorldData.GetCoinAmount() >= _consumablePrices[index])
            {
                S_WorldManager.WorldData.RemoveCoin(_consumablePrices[index]);
                // The offer is read again after the purchase is recorded, and the item at the same
                // index is equipped as a consumable.
                _data.BuyConsumable(CONSUMABLES_START_INDEX + index);

                var consumables = _data.GetShopConsumables();
                S_Player_Character.instance.Inventory.EquipConsumable(consumables[index].Item);
                FillShop();
            }
            else
            {
                ShowNotEnoughGold();
            }
        }

        private void BuySkill(int index)
        {
            // A locked card fails this check as well, so it also shows the not-enough-gold flash.
            if (S_WorldManager.WorldData.GetCoinAmount() >= _skillPrices[index] && !_skillCards[index].Locked)
            {
                // Records the skill type under SKILLS_START_INDEX + index, then charges and adds
                // the card's skill instance to the player; the card loses focus before the rebuild
                // replaces it.
                _data.BuySkill(_skillCards[index].Skill.SkillType, SKILLS_START_INDEX + index);
                S_WorldManager.OnSkillBought.Invoke();
                S_WorldManager.WorldData.RemoveCoin(_skillPrices[index]);
                S_Player_Character.instance.Skills.AddSkill(_skillCards[index].Skill, true);
                _skillCards[index].OnLostFocus();
                FillShop();
            }
            else
            {
                ShowNotEnoughGold();
            }
        }

        private void HandleCoinAmountChanged()
        {
            UpdateCoinAmount();
        }

        /// <summary>
        /// Passing true skips the display's transition, which is used when the window opens; coin
        /// change events update without it.
        /// </summary>
        private void UpdateCoinAmount(bool instant = false)
        {
            _coinDisplay.SetAmount(S_WorldManager.WorldData.GetCoinAmount(), instant);
        }

        public bool Visible => _holder.Visible;
    }
}
