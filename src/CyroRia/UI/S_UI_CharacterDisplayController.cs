/*
 * Drives an in-game character sheet showing the selected character's name, class, proficiencies,
 * equipped items, base and derived stats, weapon damage ranges, skills, consumables and XP, and
 * lets a gamepad move a highlight border among these elements. Init is called once to hook device
 * changes and the Confirm action; RegisterCharacterRenderer and RegisterCharacter supply the
 * renderer and the inventory, stats and skill controllers; Show then fills the screen through
 * OnStatsChanged. OnStatsChanged rebuilds the stat rows and ends with UpdateSelectables, which
 * refills _selectableButtons, the list that SelectClosestButton searches when Update reads a
 * snap-navigation input. Hovering or selecting one element highlights whatever contributes to it,
 * and a Confirm on an item slot can open that slot's transmog panel, which temporarily replaces
 * the navigation list.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.MainMenu;
using CyroRia.PlayerInput;
using CyroRia.Skills;
using CyroRia.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Linq;
using CyroRia.ProphecyCards;

namespace CyroRia.UI
{
    /// <summary>
    /// Implements the in-game menu screen contract through Show, Hide and Visible, and keeps all
    /// navigation, highlight and transmog state in the fields below.
    /// </summary>
    public class S_UI_CharacterDisplayController : MonoBehaviour, IIngameMenuScreen
    {
        #region SerializeFields

        /// <summary>
        /// Fade wrapper for the whole screen; Visible reads its state, and OnStatsChanged returns
        /// at once while this holder's GameObject is inactive.
        /// </summary>
        [SerializeField] S_UI_FadeInOut holder = default;
        [SerializeField] RectTransform holderRect = default;
        /// <summary>
        /// Prompts that UpdateUI switches on only when the current device is a gamepad.
        /// </summary>
        [SerializeField] GameObject[] _gamepadControls;
        /// <summary>
        /// Item-specific gamepad prompts, shown through DisplayItemGamepadControls only while an
        /// equipped-item slot icon holds the selection.
        /// </summary>
        [SerializeField] GameObject[] _gamepadItemControls;

        /// <summary>
        /// Shown only by SetLayoutToViewFromRewardsScreen; Show hides it again, so it appears only
        /// when the screen is opened from the rewards view.
        /// </summary>
        [SerializeField] GameObject _returnToRewardsButton = default;

        /// <summary>
        /// Indexed by the integer value of InventorySlots: OnInventoryChanged and
        /// ShowItemDescription both treat slotIcons[i] as the icon for slot (InventorySlots)i, so
        /// the array needs an entry for every enum value.
        /// </summary>
        [SerializeField] S_UI_ItemIcon[] slotIcons = default;

        [SerializeField] S_UI_ItemDescription itemDescription = default;
        /// <summary>
        /// Reparented between the two anchors below by ShowItemDescription, with its pivot flipped,
        /// so the description opens toward one side or the other of the selected slot.
        /// </summary>
        [SerializeField] RectTransform itemDescriptionHolder = default;
        [SerializeField] RectTransform leftItemDescriptionAnchor = default;
        [SerializeField] RectTransform rightItemDescriptionAnchor = default;

        [SerializeField] TextMeshProUGUI characterNameText = default;
        [SerializeField] TextMeshProUGUI characterClassText = default;
        [Header("Stats")] [SerializeField] TextMeshProUGUI characterLevelText = default;
        [SerializeField] TextMeshProUGUI characterXPText = default;
        [SerializeField] TextMeshProUGUI characterCurrentLevelText;
        [SerializeField] TextMeshProUGUI characterNextLevelText;
        /// <summary>
        /// Scaled on x to the XP fraction in OnStatsChanged; the flare gets the reciprocal scale.
        /// </summary>
        [SerializeField] RectTransform xpBar = default;
        [SerializeField] RectTransform xpBarFlare = default;

        /// <summary>
        /// Only the first four entries are used, and entry i is initialised with BaseStatType value
        /// i, so the order must follow that enum.
        /// </summary>
        [SerializeField] S_UI_BaseStatDisplay[] baseStatDisplays = default;
        [SerializeField] RectTransform generalStatsHolder = default;
        [SerializeField] GameObject generalStatsLabel = default;
        [SerializeField] RectTransform offenseStatsHolder = default;
        [SerializeField] GameObject offenseStatsLabel = default;
        [SerializeField] RectTransform defenseStatsHolder = default;
        [SerializeField] GameObject defenseStatsLabel = default;
        /// <summary>
        /// Each stat row is instantiated into one of these four holders according to its stat
        /// category; the matching label is shown only when its holder has children.
        /// </summary>
        [SerializeField] RectTransform skillsStatsHolder = default;

        [SerializeField] RectTransform statsContentPanel = default;
        [SerializeField] GameObject skillsStatsLabel = default;
        /// <summary>
        /// Must carry an S_UI_StatDisplay component, which OnStatsChanged fetches right after
        /// instantiating it.
        /// </summary>
        [SerializeField] GameObject statPrefab = default;
        [SerializeField] ScrollRect statsScrollView = default;

        [SerializeField] S_UI_DetailedStatDescription detailedStatDescription = default;
        /// <summary>
        /// Offset applied to the tooltip's anchored position when a stat row gets the selection;
        /// the mouse offset below is used instead while the tooltip follows the cursor in keyboard
        /// mode.
        /// </summary>
        [SerializeField] Vector2 detailedStatDescriptionOffset = default;
        [SerializeField] Vector3 detailedStatDescriptionOffsetMouse = default;

        [Header("Attack")] [SerializeField] GameObject oneHandWeaponHolder = default;
        [SerializeField] GameObject twoHandWeaponHolder = default;
        [SerializeField] TextMeshProUGUI oneHandWeaponName = default;
        [SerializeField] TextMeshProUGUI twoHandWeaponName = default;
        [SerializeField] TextMeshProUGUI[] oneHandWeaponDamages = default;
        [SerializeField] TextMeshProUGUI[] twoHandWeaponDamages = default;

        [Header("Skills")] [SerializeField] S_UI_DetailedSkillDescription hoveredSkillDescription = default;
        /// <summary>
        /// Filled in order with active skills first, then non-unique ghost skills; leftover cards
        /// stay hidden.
        /// </summary>
        [SerializeField] S_UI_ListSkillCard[] skillCards;
        [SerializeField] S_UI_ListConsumableCard consumableCard;
        [SerializeField] ScrollRect skillsScrollView = default;
        [SerializeField] RectTransform skillContentPanel = default;

        /// <summary>
        /// Each icon is matched by its ArmorType, WeaponType or HoldableType against the player's
        /// proficiency lists in Show; icons with no match stay hidden and are skipped by base-stat
        /// highlighting.
        /// </summary>
        [Header("Proficiencies")] [SerializeField] S_MM_ProficiencyIcon[] _proficiencyIcons = default;
        [SerializeField] GameObject _proficiencyHolder = default;

        /// <summary>
        /// Completing this prophecy card, checked in Show, is what lets the slot panels report
        /// transmog as available.
        /// </summary>
        [Header("Transmog")] [SerializeField] private SO_ProphecyCard _transmogCard = default;
        [SerializeField] private S_UI_Transmog[] _transmogPanels = default;
        [SerializeField] private Button _transmogCloseButton = default;
        public Button TransmogCloseButton { get => _transmogCloseButton; set => _transmogCloseButton = value; }

        /// <summary>
        /// The character display is moved between these two parents as transmog panels open and
        /// close; CloseAllTransmogPanels always returns it to the regular parent.
        /// </summary>
        [SerializeField] private GameObject _characterDisplay = default;
        [SerializeField] private Transform _characterDisplayRegularParent = default;
        [SerializeField] private Transform _characterDisplayTransmogParent = default;
        #endregion

        #region PublicPrivateFields

        /// <summary>
        /// When no element has the selection, SelectClosestButton uses this to choose the first or
        /// last entry of _selectableButtons instead of the fixed starting elements.
        /// </summary>
        [HideInInspector] public bool TransmogOpen = false;
        /// <summary>
        /// Set by the first Confirm on an item icon and cleared by the Confirm on a transmog
        /// element and by CloseAllTransmogPanels; it decides which branch OnConfirmed takes.
        /// </summary>
        bool isTransmogPanelOpen = false;
        /// <summary>
        /// Item icon whose Confirm opened a transmog panel; CloseAllTransmogPanels puts it back as
        /// the selection.
        /// </summary>
        private S_UI_ItemIcon lastSelectedItem = null;

        /// <summary>
        /// Gamepad highlight frame; MoveSelectedBorder reparents it to the selected element and
        /// eases it toward that element's position, size and scale.
        /// </summary>
        [Header("Selection")] [SerializeField] private RectTransform selectionBorder = default;
        /// <summary>
        /// Index into slotIcons used by AttachSlotIconButton.
        /// </summary>
        private int _transmogSlotIconIndex;

        S_InventoryController inventoryController = default;
        S_StatsController_Player statsController = default;
        S_SkillsController skillsController = default;

        /// <summary>
        /// Last stat row created by OnStatsChanged; the Down direction starts from it when nothing
        /// has the selection.
        /// </summary>
        S_UI_StatDisplay _lastStatDisplay;

        #endregion
        /// <summary>
        /// Enabled by Show and disabled by Hide, so it must be registered before either runs.
        /// </summary>
        S_UICharacterRenderer _characterRenderer;

        List<ISelectable> _generalSelectableButtons;
        /// <summary>
        /// Navigation candidates for SelectClosestButton, rebuilt by UpdateSelectables and replaced
        /// by a panel's transmog elements in OnConfirmed; it stays null until the first
        /// UpdateSelectables, and several methods iterate it without a null check.
        /// </summary>
        List<ISelectable> _selectableButtons;
        /// <summary>
        /// Element currently holding the gamepad selection, or null when nothing is selected.
        /// </summary>
        ISelectable _nextSelected = null;
        public const float SCROLL_SNAP_TIME = 0.3f;
        bool _transmogEnabled = false;

        /// <summary>
        /// Must run before the screen is used: it subscribes to device changes, applies the current
        /// device at once so the UI matches it from the first frame, hides every proficiency icon,
        /// initialises the transmog panels and subscribes to Confirm.
        /// </summary>
        public void Init()
        {
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            UpdateUI(S_InputManager.CurrentDevice);
            _proficiencyHolder.SetActive(false);
            foreach (var icon in _proficiencyIcons)
            {
                icon.gameObject.SetActive(false);
                // The shared proficiency holder is shown while any icon is hovered and hidden when
                // that icon loses focus.
                icon.OnHovered.AddListener(() => { _proficiencyHolder.SetActive(true); });
                icon.OnLostFocus.AddListener(() => { _proficiencyHolder.SetActive(false); });
            }
            foreach (var transmogPanel in _transmogPanels)
            {
                transmogPanel.Init(this);
            }
            _transmogCloseButton.onClick.AddListener(CloseAllTransmogPanels);
            _transmogCloseButton.gameObject.SetActive(false);
            selectionBorder.gameObject.SetActive(false);
            // Show removes this handler before adding it again, so the subscription made here is
            // not doubled by a later Show.
            S_InputManager.PauseMenuContext.Confirm.performed += OnConfirmed;
        }

        public void RegisterCharacterRenderer(S_UICharacterRenderer characterRenderer)
        {
            _characterRenderer = characterRenderer;
        }

        /// <summary>
        /// Together with the clear threshold this gives hysteresis: the stick must pass 0.5 to
        /// trigger one move, then fall below 0.35 before another move can trigger. Example:
        /// magnitudes 0.6, 0.45, 0.6 give one move, while 0.6, 0.3, 0.6 give two.
        /// </summary>
        const float SNAP_NAVIGATE_ACTIVATE_THRESHOLD = 0.5f;
        const float SNAP_NAVIGATE_CLEAR_THRESHOLD = 0.35f;
        
        /// <summary>
        /// True from the frame a snap move fires until the stick falls below the clear threshold,
        /// so holding the stick moves the selection only once.
        /// </summary>
        bool _navigateThresholdPassed;

        /// <summary>
        /// Refreshes every part of the screen each time it is opened, because stats, proficiencies
        /// and transmog availability can change while it is closed.
        /// </summary>
        public void Show()
        {
            holder.FadeIn();
            // Removing a handler that was never added is a no-op for C# events, so remove-then-add
            // leaves exactly one subscription whether or not Init or an earlier Show already added
            // it.
            S_InputManager.PauseMenuContext.Confirm.performed -= OnConfirmed;
            S_InputManager.PauseMenuContext.Confirm.performed += OnConfirmed;
            itemDescription.gameObject.SetActive(false);
            // Called after FadeIn because OnStatsChanged returns early while the holder's
            // GameObject is inactive.
            OnStatsChanged();
            hoveredSkillDescription.gameObject.SetActive(false);
            detailedStatDescription.gameObject.SetActive(false);
            for (int i = 0; i < slotIcons.Length; i++)
            {
                slotIcons[i].Deselect();
            }
            consumableCard.Deselect();
            // Name and class texts come from localization keys built from the selected character's
            // ToString value.
            characterNameText.text = LocalizationManager.GetTranslation("Characters/Name_" + S_AccountManager.SelectedCharacter().ToString());
            characterClassText.text = LocalizationManager.GetTranslation("Characters/Class_" + S_AccountManager.SelectedCharacter().ToString());

            _characterRenderer.EnableRenderer();
            // Places the screen 113 units below its parent's top edge and fills the rest of the
            // height; for a parent 1080 high the holder gets height 967.
            // SetLayoutToViewFromRewardsScreen uses a zero inset instead.
            holderRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 113, (holderRect.parent as RectTransform).rect.height - 113);
            _returnToRewardsButton.SetActive(false);

            // All icons are hidden first so that proficiencies lost since the last Show do not
            // leave icons visible; the three loops then turn on only the icons that match an
            // entry.
            foreach (var icon in _proficiencyIcons)
            {
                icon.gameObject.SetActive(false);
            }
            foreach (var proficiency in S_Player_Character.PlayerCharacterStats.ArmorProficiencies)
            {
                for (int i = 0; i < _proficiencyIcons.Length; i++)
                {
                    if (_proficiencyIcons[i].ArmorType == proficiency.ArmorType)
                    {
                        _proficiencyIcons[i].gameObject.SetActive(true);
                        _proficiencyIcons[i].SetProficiency(proficiency.Proficiency);
                    }
                }
            }
            foreach (var proficiency in S_Player_Character.PlayerCharacterStats.WeaponProficiencies)
            {
                for (int i = 0; i < _proficiencyIcons.Length; i++)
                {
                    if (_proficiencyIcons[i].WeaponType == proficiency.WeaponType)
                    {
                        _proficiencyIcons[i].gameObject.SetActive(true);
                        _proficiencyIcons[i].SetProficiency(proficiency.Proficiency);
                    }
                }
            }
            foreach (var proficiency in S_Player_Character.PlayerCharacterStats.OffHandProficiencies)
            {
                for (int i = 0; i < _proficiencyIcons.Length; i++)
                {
                    if (_proficiencyIcons[i].HoldableType == proficiency.HoldableType)
                    {
                        _proficiencyIcons[i].gameObject.SetActive(true);
                        _proficiencyIcons[i].SetProficiency(proficiency.Proficiency);
                    }
                }
            }

            // A slot's transmog icon is lit only when the card is completed and more than one item
            // has been seen for that slot, so there is something to swap between.
            _transmogEnabled = S_AccountManager.IsProphecyCardCompleted(_transmogCard.CardID);
            foreach (var transmogPanel in _transmogPanels)
            {
                transmogPanel.SetTransmogAvailableIcon(_transmogEnabled && S_ItemGenerator.GetSeenItemForSlot(transmogPanel.InventorySlot).Count > 1);
            }

            DisplayItemGamepadControls(false);
            selectionBorder.gameObject.SetActive(false);
            // A selection kept from before the screen was closed gets the border moved back onto
            // it.
            if (_nextSelected != null)
                MoveSelectedBorder(_nextSelected.Transform);
        }

        /// <summary>
        /// Acts only when the selection is an item icon or a transmog element. The first Confirm
        /// clicks the item icon, remembers it in lastSelectedItem and, if the icon contains an
        /// S_UI_Transmog, makes that panel's elements the whole navigation list and selects the
        /// first. The next Confirm on an element clicks its button and closes every panel.
        /// </summary>
        private void OnConfirmed(InputAction.CallbackContext context)
        {
            if (!(_nextSelected is S_UI_ItemIcon) && !(_nextSelected is S_UI_Transmog_Element))
                return;
            S_UI_Transmog transmog = null;
            if (!isTransmogPanelOpen)
            {
                isTransmogPanelOpen = true;
                lastSelectedItem = (S_UI_ItemIcon)_nextSelected;
                lastSelectedItem.InvokeButtonOnClick(context);
                transmog = _nextSelected.Transform.gameObject.GetComponentInChildren<S_UI_Transmog>();
                if (transmog != null)
                {
                    // Clearing the list confines gamepad navigation to the transmog elements until
                    // CloseAllTransmogPanels rebuilds it through UpdateSelectables.
                    _selectableButtons.Clear();
                    foreach (var transmogElement in transmog.TransmogElements)
                    {
                        _selectableButtons.Add(transmogElement);
                    }
                    _nextSelected = transmog.TransmogElements[0];
                    _nextSelected.Select();
                }
            }
            else if (isTransmogPanelOpen && _nextSelected is S_UI_Transmog_Element)
            {
                ((S_UI_Transmog_Element)_nextSelected).Button.onClick.Invoke();
                isTransmogPanelOpen = false;
                // Closing rebuilds _selectableButtons from the regular screen and hands the
                // selection back to lastSelectedItem.
                CloseAllTransmogPanels();
                isTransmogPanelOpen = false;
            }
        }

        /// <summary>
        /// Uses the full parent height with no top inset and shows the button for returning to
        /// rewards; Show puts back the regular 113-unit layout.
        /// </summary>
        public void SetLayoutToViewFromRewardsScreen()
        {
            holderRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, (holderRect.parent as RectTransform).rect.height);
            _returnToRewardsButton.SetActive(true);
        }

        /// <summary>
        /// Returns early when the screen is not visible, so a repeated Hide neither fades out again
        /// nor touches the renderer.
        /// </summary>
        public void Hide()
        {
            if (!holder.Visible)
            {
                return;
            }

            holder.FadeOut();
            CloseAllTransmogPanels();
            _characterRenderer.DisableRenderer();
            // Unsubscribing here pairs with the subscription in Show, so Confirm has no effect on
            // this screen while it is hidden.
            S_InputManager.PauseMenuContext.Confirm.performed -= OnConfirmed;
        }

        private void OnDestroy()
        {
            // Removes the device listener added in Init so a destroyed controller is not called on
            // the next device change.
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        /// <summary>
        /// Caches the three controllers the rest of the class reads; the explicit cast throws
        /// InvalidCastException if the character's stats are not the player stats controller. It
        /// then fills the slot icons and stat panels once so the screen is current before Show.
        /// </summary>
        public void RegisterCharacter(S_Player_Character character)
        {
            inventoryController = character.Inventory;
            statsController = (S_StatsController_Player)character.Stats;
            skillsController = character.Skills;

            inventoryController.OnInventoryChanged.AddListener(OnInventoryChanged);
            // Only the first four base stat displays receive the character, matching the four base
            // stats OnStatsChanged initialises.
            for (int i = 0; i < 4; i++)
            {
                baseStatDisplays[i].RegisterCharacter(character);
            }

            OnInventoryChanged();
            OnStatsChanged();
        }
        public float moveSpeed = 5f;

        /// <summary>
        /// Set true by SelectClosestButton for each new step and false once MoveSelectedBorder
        /// finishes its easing, so Update stops moving the border after it arrives.
        /// </summary>
        bool canMove = true;
        /// <summary>
        /// Each visible frame: in gamepad mode, reads the scroll and snap inputs of the active
        /// input context, scrolls the stats list, turns the character and fires at most one
        /// navigation step; in keyboard mode, makes the stat tooltip follow the mouse. It then
        /// advances the border toward the selection.
        /// </summary>
        private void Update()
        {
            if (Visible)
            {
                if (S_InputManager.CurrentDevice == Device.GamePad)
                {
                    selectionBorder.gameObject.SetActive(true);
                    Vector2 input = Vector2.zero;
                    Vector2 direction = Vector2.zero;
                    // Only the pause-menu and in-game-rewards contexts are read; in any other
                    // context both vectors stay zero, so nothing scrolls, turns or navigates.
                    if (S_InputManager.CurrentContext == InputContext.PauseMenu)
                    {
                        direction = S_InputManager.PauseMenuContext.SnapNavigate.ReadValue<Vector2>();
                        input = S_InputManager.PauseMenuContext.ScrollMenus.ReadValue<Vector2>();
                    }
                    else if (S_InputManager.CurrentContext == InputContext.IngameRewards)
                    {
                        direction = S_InputManager.IngameRewardsContext.SnapNavigate.ReadValue<Vector2>();
                        input = S_InputManager.IngameRewardsContext.ScrollMenus.ReadValue<Vector2>();
                    }
                    // Unscaled time keeps scrolling and turning working while the game's time
                    // scale is zero. Example: full deflection held for half a second moves the
                    // normalized scroll by 0.5 and turns the character by 75 units of offset.
                    statsScrollView.verticalNormalizedPosition += input.y * Time.unscaledDeltaTime;
                    S_UICharacterRenderer.AddRotationOffset(-input.x * Time.unscaledDeltaTime * 150);

                    if (!_navigateThresholdPassed && direction.magnitude > SNAP_NAVIGATE_ACTIVATE_THRESHOLD)
                    {
                        _navigateThresholdPassed = true;
                        SelectClosestButton(direction.normalized);
                    }
                    else if (_navigateThresholdPassed && direction.magnitude < SNAP_NAVIGATE_CLEAR_THRESHOLD)
                    {
                        _navigateThresholdPassed = false;
                    }

                }
                else
                {
                    selectionBorder.gameObject.SetActive(false);
                }
                // The tooltip follows the cursor only in keyboard mode; the screen point is
                // converted into holderRect space with a null camera, then turned back into a
                // world point and shifted by the mouse offset.
                if (detailedStatDescription.gameObject.activeSelf && S_InputManager.CurrentDevice == Device.Keyboard)
                {
                    Vector2 pos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(holderRect, Input.mousePosition, null, out pos);
                    detailedStatDescription.RT.position = holderRect.TransformPoint(pos) + detailedStatDescriptionOffsetMouse;
                }

                if (canMove)
                {
                    // With no selection the border is hidden; with one, it keeps moving toward it
                    // until MoveSelectedBorder clears canMove.
                    if (_nextSelected != null)
                    {
                        MoveSelectedBorder(_nextSelected.Transform);
                    }
                    else
                    {
                        selectionBorder.gameObject.SetActive(false);
                    }  
                }
            }
        }
        /// <summary>
        /// Shared easing parameter for the border: reset to 0 by every SelectClosestButton step and
        /// advanced by MoveSelectedBorder up to 1.
        /// </summary>
        float progress = 0;
        /// <summary>
        /// Each call reparents the border to the target and moves it from where it is now toward
        /// the target by the accumulated progress, so it closes in over successive frames. Progress
        /// gains deltaTime divided by 0.2 seconds per call; at 60 frames per second that is about
        /// 0.083 a frame, reaching 1 after 12 frames, at which point canMove is cleared.
        /// </summary>
        void MoveSelectedBorder(RectTransform targetPosition)
        {
            if (selectionBorder == null || targetPosition == null)
            {
                return;
            }        

            // The border is left where it is while a transmog element holds the selection.
            if (_nextSelected is S_UI_Transmog_Element)
            {
                return;
            }
            if (!selectionBorder.gameObject.activeInHierarchy)
            {
                selectionBorder.gameObject.SetActive(true);
            }

            float movementDuration = 0.200f;
            Vector3 startPosition = selectionBorder.position;
            Vector3 startSize = selectionBorder.sizeDelta;
            Vector3 startScale = selectionBorder.localScale;
            
            progress += Time.unscaledDeltaTime / movementDuration;

            // Setting parent through the property keeps the world position, so the lerp below
            // starts from where the border was drawn.
            selectionBorder.parent = targetPosition;
            selectionBorder.position = Vector2.Lerp(startPosition, targetPosition.position, progress);
            selectionBorder.sizeDelta = Vector2.Lerp(startSize, targetPosition.sizeDelta, progress);
            selectionBorder.localScale = Vector3.Lerp(startScale, targetPosition.localScale, progress);

            if (progress >= 1)
            {
                progress = 1;
                canMove = false;
            }
        }

        /// <summary>
        /// Fires the click handler of the slot icon at _transmogSlotIconIndex; the signature lets
        /// it be bound directly to an input action callback.
        /// </summary>
        public void AttachSlotIconButton(InputAction.CallbackContext context)
        {
            slotIcons[_transmogSlotIconIndex].Button.onClick.Invoke();
        }

        #region Extension

        /// <summary>
        /// Forces a canvas layout pass so the target's anchored position and the content height are
        /// current, then sets the scrollbar from their ratio. Example: a card anchored at y = -200
        /// inside content 1000 high gives 1 + (-200 / 1000) = 0.8.
        /// </summary>
        public void SnapToSkill(RectTransform target)
        {
            if (target == null)
            {
                return;
            }

            Canvas.ForceUpdateCanvases();
            float pos = 1f + target.anchoredPosition.y / skillsScrollView.content.rect.height;
            skillsScrollView.verticalScrollbar.value = pos;
        }
        /// <summary>
        /// Same scroll computation as SnapToSkill, applied to the stats list.
        /// </summary>
        public void SnapToStat(RectTransform target)
        {
            if (target == null)
            {
                return;
            }
            Canvas.ForceUpdateCanvases();
            float pos = 1f + target.anchoredPosition.y / statsScrollView.content.rect.height;
            statsScrollView.verticalScrollbar.value = pos;
        }

        /// <summary>
        /// Turns the character by the pointer's horizontal drag delta with the sign inverted; the
        /// gamepad path in Update uses the same sign.
        /// </summary>
        public void DragCharacter(BaseEventData data)
        {
            S_UICharacterRenderer.AddRotationOffset(-(data as PointerEventData).delta.x);
        }
        #endregion

        #region Events

        /// <summary>
        /// Rebuilds every stat-related part of the screen from the controllers: base stat panels
        /// with their hover handlers, categorised stat rows, weapon damage lines, skill and
        /// consumable cards, and the level and XP readout. It ends with UpdateSelectables, so rows
        /// created here become navigation targets.
        /// </summary>
        private void OnStatsChanged()
        {
            if (!holder.gameObject.activeSelf)
            {
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                // The cast relies on BaseStatType values 0 to 3 lining up with baseStatDisplays 0
                // to 3; because stat is declared inside the loop body, each hover lambda captures
                // its own base stat.
                BaseStatType stat = (BaseStatType)i;
                baseStatDisplays[i].Initialize(stat, statsController.TotalBaseStatValue(stat), statsController.BaseStatPerLevel(stat));
                // Hovering a base stat borders every stat row it contributes to and re-selects the
                // slot icons and the consumable card whose contents contribute to that base stat,
                // clearing all others first.
                baseStatDisplays[i].OnHovered.AddListener(baseStat =>
                {
                    foreach (ISelectable button in _selectableButtons)
                    {
                        // Equals(null) is true for Unity objects that have been destroyed, because
                        // UnityEngine.Object overrides Equals; destroyed rows are skipped rather
                        // than touched.
                        if (button.Equals(null))
                        {                        
                            continue;
                        }

                        // Hidden proficiency icons are skipped.
                        if (button is S_MM_ProficiencyIcon && !((S_MM_ProficiencyIcon)button).gameObject.activeSelf)
                        {
                            continue;
                        }

                        if (button is S_UI_StatDisplay)
                        {
                            S_UI_StatDisplay stat = (S_UI_StatDisplay)button;
                            if (baseStat.ContributesToStat(stat.Type))
                            {
                                stat.ShowSelectedBorder(true);
                            }
                            else
                            {
                                stat.ShowSelectedBorder(false);
                            }
                        }
                    }

                    for (int i = 0; i < slotIcons.Length; i++)
                    {
                        slotIcons[i].Deselect();
                        if (slotIcons[i].AssignedItem != null && slotIcons[i].AssignedItem.ContributesToBaseStat(stat))
                        {
                            slotIcons[i].Select();
                        }
                    }

                    consumableCard.Deselect();
                    if(consumableCard.ContributesToBaseStat(stat))
                    {
                        consumableCard.Select();
                    }
                });
                // Losing focus clears the borders and selections that the hover handler set.
                baseStatDisplays[i].OnLostFocus.AddListener(baseStat =>
                {
                    foreach (ISelectable button in _selectableButtons)
                    {
                        if (button.Equals(null))
                        {
                            continue;
                        }

                        if (button is S_UI_StatDisplay)
                        {
                            S_UI_StatDisplay stat = (S_UI_StatDisplay)button;
                            stat.ShowSelectedBorder(false);

                        }
                    }
                    for (int i = 0; i < slotIcons.Length; i++)
                    {
                        slotIcons[i].Deselect();
                    }

                    consumableCard.Deselect();
                });
            }
            // Stats whose absolute amount is below 0.01 are left out, so a stat at 0.004 gets no
            // row, while one at -0.02 does; the rest are sorted by their Order value so row order
            // is stable across rebuilds.
            List<S_Stat> sortedStats = new List<S_Stat>();
            foreach (KeyValuePair<StatType, S_Stat> pair in statsController.Stats)
            {
                if (Mathf.Abs(pair.Value.Amount) < 0.01f)
                    continue;
                sortedStats.Add(pair.Value);
            }
            sortedStats.Sort((x, y) => x.Order().CompareTo(y.Order()));

            // The holders are cleared before new rows are instantiated into them, and their child
            // counts later decide whether each category label is shown.
            generalStatsHolder.Clear();
            offenseStatsHolder.Clear();
            defenseStatsHolder.Clear();
            skillsStatsHolder.Clear();
            S_UI_StatDisplay statDisplay = null;
            foreach (S_Stat stat in sortedStats)
            {
                bool skip = false;
                RectTransform holderToUse = generalStatsHolder;
                // Offense, Defense and Skills stats go to their own holders; Hidden and every
                // other category keep the general holder chosen above.
                switch (stat.Type.GetCategory())
                {
                    case StatCategory.Offense:
                        holderToUse = offenseStatsHolder;
                        break;
                    case StatCategory.Defense:
                        holderToUse = defenseStatsHolder;
                        break;
                    case StatCategory.Skills:
                        holderToUse = skillsStatsHolder;
                        break;
                    case StatCategory.Hidden:
                        break;
                    default:
                        break;
                }
                // A skill-group stat expands into one row per group with a nonzero modifier,
                // starting at enum value 1, and passes that value as the specifier for its name
                // and tooltip. Example: if only group 3 has modifier 2, one row shows "2" and
                // hovering it calls OnStatHovered with specifier 3.
                if (stat.Type == StatType.SkillGroup)
                {
                    int count = System.Enum.GetValues(typeof(SkillGroup)).Length;
                    for (int i = 1; i < count; i++)
                    {
                        SkillGroup skillGroup = (SkillGroup)i;
                        int level = statsController.GetSkillGroupModifier(skillGroup);
                        if (level == 0)
                        {
                            continue;
                        }
                        statDisplay = Instantiate(statPrefab, holderToUse).GetComponent<S_UI_StatDisplay>();
                        statDisplay.Init(stat.Type, stat.GetStatName(i), level.ToString());
                        RectTransform rect = statDisplay.GetComponent<RectTransform>();
                        // The loop variable is copied so each lambda keeps its own value;
                        // capturing i directly would give every listener the value i has after the
                        // loop ends, which is count.
                        int index = i;
                        statDisplay.OnSelected.AddListener(() => OnStatHovered(stat.Type, rect, index));
                        statDisplay.OnDeselected.AddListener(() => OnStatLostFocus());
                        _lastStatDisplay = statDisplay;
                        // Marks that listeners were already attached inside the loop, so the
                        // common block below does not attach a second pair.
                        skip = true;
                    }
                }
                else if (stat.Type == StatType.SpecificSkill)
                {
                    // Same expansion as the skill-group case, one row per skill type with a
                    // nonzero level modifier.
                    int count = System.Enum.GetValues(typeof(SkillType)).Length;
                    for (int i = 1; i < count; i++)
                    {
                        SkillType skillType = (SkillType)i;
                        int level = statsController.GetSkillLevelModifier(skillType);
                        if (level == 0)
                        {
                            continue;
                        }
                        statDisplay = Instantiate(statPrefab, holderToUse).GetComponent<S_UI_StatDisplay>();
                        statDisplay.Init(stat.Type, stat.GetStatName(i), level.ToString());
                        RectTransform rect = statDisplay.GetComponent<RectTransform>();
                        int index = i;
                        statDisplay.OnSelected.AddListener(() => OnStatHovered(stat.Type, rect, index));
                        statDisplay.OnDeselected.AddListener(() => OnStatLostFocus());
                        _lastStatDisplay = statDisplay;

                        skip = true;
                    }
                }
                else
                {
                    statDisplay = Instantiate(statPrefab, holderToUse).GetComponent<S_UI_StatDisplay>();
                    // The listed types are shown as percentages and the rest as decimals; hit
                    // points are shown after the percentage multiplier, so 200 base hit points
                    // with a multiplier of 1.25 display as 250.
                    switch (stat.Type)
                    {
                        case StatType.CriticalStrikeChance:
                        case StatType.CriticalStrikeDamage:
                        case StatType.MovementSpeed:
                        case StatType.IncreasedPhysicalDamage:
                        case StatType.IncreasedKnockbackForce:
                        case StatType.AttackSpeed:
                        case StatType.IncreasedFireDamage:
                        case StatType.IncreasedFrostDamage:
                        case StatType.IncreasedLightningDamage:
                        case StatType.IncreasedDecayDamage:
                        case StatType.IncreasedMagicDamage:
                        case StatType.IncreasedDamageTaken:
                        case StatType.KnockbackResistance:
                        case StatType.IncreasedProcChance:
                        case StatType.IncreasedSkillDamage:
                        case StatType.IncreasedElementalDamage:
                        case StatType.IncreasedSkillDuration:
                        case StatType.ChillingAttacks:
                        case StatType.DamageToChilledEnemies:
                        case StatType.DamageToBeasts:
                        case StatType.DamageToHusks:
                        case StatType.DamageToBosses:
                        case StatType.IncreasedItemQuantity:
                        case StatType.IncreasedItemQuality:
                        case StatType.HitPointsPercentage:
                        case StatType.CooldownReduction:
                        case StatType.DodgeChance:
                        case StatType.ProjectileDamage:
                        case StatType.IncreasedDamageDealt:
                        case StatType.IncreasedDamageOverTime:
                        case StatType.ChanceToBlindEnemies:
                        case StatType.BurningAttacks:
                            statDisplay.Init(stat.Type, stat.GetStatName(0), statsController.GetStatAmount(stat.Type).FormatStringPercentage());
                            break;
                        case StatType.HitPoints:
                            statDisplay.Init(stat.Type, stat.GetStatName(0), (statsController.GetStatAmount(StatType.HitPoints) * statsController.CalculateMultiplier(StatType.HitPointsPercentage)).FormatDecimalValue());
                            break;                         
                        default:
                            statDisplay.Init(stat.Type, stat.GetStatName(0), statsController.GetStatAmount(stat.Type).FormatDecimalValue());
                            break;
                    }                    
                }

                // Ordinary stats get their hover and unhover listeners here; specifier 0 is the
                // default for them.
                if (!skip)
                {
                    RectTransform rect = statDisplay.GetComponent<RectTransform>();
                    statDisplay.OnSelected.AddListener(() => OnStatHovered(stat.Type, rect));
                    statDisplay.OnDeselected.AddListener(() => OnStatLostFocus());
                    _lastStatDisplay = statDisplay;
                }
            }

            generalStatsLabel.SetActive(generalStatsHolder.childCount > 0);
            offenseStatsLabel.SetActive(offenseStatsHolder.childCount > 0);
            defenseStatsLabel.SetActive(defenseStatsHolder.childCount > 0);
            skillsStatsLabel.SetActive(skillsStatsHolder.childCount > 0);

            // Slot 0 of CalculateAttackRanges is used for the one-handed weapon and slot 1 for the
            // two-handed one; a missing weapon hides its whole block.
            if (inventoryController.OneHandWeapon == null)
            {
                oneHandWeaponHolder.SetActive(false);
            }
            else
            {
                oneHandWeaponHolder.SetActive(true);
                List<S_DamageRange> damages = statsController.CalculateAttackRanges(0).ToList();
                for (int i = 0; i < damages.Count; i++)
                {
                    if (damages[i].Type == DamageType.Poise)
                        damages.RemoveAt(i);
                }
                // Negating the comparison sorts by descending average, so the largest damage range
                // fills the first text field. Text fields past the number of ranges are hidden;
                // with three fields and two ranges the third is hidden.
                damages.Sort((x, y) => -x.AverageValue.CompareTo(y.AverageValue));
                for (int i = 0; i < oneHandWeaponDamages.Length; i++)
                {
                    if (i < damages.Count)
                    {
                        oneHandWeaponDamages[i].gameObject.SetActive(true);
                        oneHandWeaponDamages[i].text = damages[i].ToStringWithDamageType();
                    }
                    else
                    {
                        oneHandWeaponDamages[i].gameObject.SetActive(false);
                    }
                }
                Color rarityColor = S_ItemGenerator.GetRarityColor(inventoryController.OneHandWeapon);
                oneHandWeaponName.color = rarityColor;
                oneHandWeaponName.text = inventoryController.OneHandWeapon.FinalItemName;
            }

            if (inventoryController.TwoHandWeapon == null)
            {
                twoHandWeaponHolder.SetActive(false);
            }
            else
            {
                twoHandWeaponHolder.SetActive(true);
                List<S_DamageRange> damages = statsController.CalculateAttackRanges(1).ToList();
                for (int i = 0; i < damages.Count; i++)
                {
                    if (damages[i].Type == DamageType.Poise)
                        damages.RemoveAt(i);
                }
                // Unlike the one-handed list, these ranges keep the order CalculateAttackRanges
                // returned.
                for (int i = 0; i < twoHandWeaponDamages.Length; i++)
                {
                    if (i < damages.Count)
                    {
                        if (damages[i].Type != DamageType.Poise)
                        {
                            twoHandWeaponDamages[i].gameObject.SetActive(true);
                            twoHandWeaponDamages[i].text = damages[i].ToStringWithDamageType();
                        }
                    }
                    else
                    {
                        twoHandWeaponDamages[i].gameObject.SetActive(false);
                    }
                }

                Color rarityColor = S_ItemGenerator.GetRarityColor(inventoryController.TwoHandWeapon);
                twoHandWeaponName.color = rarityColor;
                twoHandWeaponName.text = inventoryController.TwoHandWeapon.FinalItemName;
            }
            
            List<S_SkillInstance> skills = skillsController.ActiveSkills;
            List<S_SkillInstance> ghostSkills = skillsController.GhostSkills;
            List<S_InventoryItem> consumables = inventoryController.EquippedConsumables;

            // All cards are hidden first; active skills then fill cards from index 0, so the
            // number of active skills must not exceed skillCards.Length.
            for (int i = 0; i < skillCards.Length; i++)
            {
                skillCards[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < skills.Count; i++)
            {
                skillCards[i].Init(skills[i], hoveredSkillDescription);
                skillCards[i].gameObject.SetActive(true);
            }
            consumableCard.Init(consumables);

            // Ghost skills continue after the active ones, skip Unique rarity and stop when the
            // cards run out. Example: six cards, two active skills and ghosts [Unique A, B, C]
            // leave cards 2 and 3 showing B and C as ghosts and cards 4 and 5 hidden.
            int ghostIndex = skills.Count;
            for (int i = 0; i < ghostSkills.Count; i++)
            {
                if (ghostIndex >= skillCards.Length)
                {
                    break;
                }
                S_SkillInstance skill = ghostSkills[i];
                if (skill.SkillRarity == Rarity.Unique)
                {
                    continue;
                }
                skillCards[ghostIndex].gameObject.SetActive(true);
                skillCards[ghostIndex++].Init(skill, hoveredSkillDescription, true);
            }

            characterLevelText.text = "Level "+statsController.Level.ToString();
            characterCurrentLevelText.text = statsController.Level.ToString();
            characterNextLevelText.text = (statsController.Level + 1).ToString();

            characterXPText.text = statsController.CurrentXP.ToString() + " / " + statsController.GetRequiredXPToLevelUp().ToString() + " xp";
            // Fraction of the XP needed for the next level. Example: 30 of 120 XP gives a bar x
            // scale of 0.25 and a flare x scale of 4, the reciprocal that cancels the bar's 0.25
            // when the two are combined. At zero XP the flare is hidden, which also avoids
            // dividing by zero.
            float barPercentage = (float)statsController.CurrentXP / (float)statsController.GetRequiredXPToLevelUp();
            xpBar.localScale = new Vector3(barPercentage, 1, 1);
            if (barPercentage > 0)
            {
                xpBarFlare.gameObject.SetActive(true);
                xpBarFlare.localScale = new Vector3(1f / barPercentage, 1, 1);
            }
            else
            {
                xpBarFlare.gameObject.SetActive(false);
            }

            UpdateSelectables();
        }

        /// <summary>
        /// Clears every current highlight, then rebuilds the navigation list in a fixed order: base
        /// stats, general, offense, defense and skill stat rows, proficiency icons, slot icons,
        /// skill cards and the consumable card. SelectClosestButton relies on that order, using the
        /// first and last entries as transmog-mode entry points and the first entry as the fallback
        /// comparison point.
        /// </summary>
        public void UpdateSelectables()
        {
            if (_nextSelected != null)
            {
                _nextSelected.Deselect();
                _nextSelected = null;
            }

            if (_selectableButtons != null && _selectableButtons.Count > 0)
            {
                foreach (var button in _selectableButtons)
                {
                    if (!button.Equals(null))
                    {
                        button.Deselect();
                    }
                }
            }

            // A new list is built on every call rather than clearing the old one, so callers
            // holding the previous list keep their own copy.
            _selectableButtons = new List<ISelectable>(30);
            _selectableButtons.AddRange(baseStatDisplays);

            S_UI_StatDisplay[] tempGeneralStatDisplay = generalStatsHolder.GetComponentsInChildren<S_UI_StatDisplay>();
            _selectableButtons.AddRange(tempGeneralStatDisplay);
            S_UI_StatDisplay[] tempOffenseStatDisplay = offenseStatsHolder.GetComponentsInChildren<S_UI_StatDisplay>();
            _selectableButtons.AddRange(tempOffenseStatDisplay);
            S_UI_StatDisplay[] tempDefenseStatDisplay = defenseStatsHolder.GetComponentsInChildren<S_UI_StatDisplay>();
            _selectableButtons.AddRange(tempDefenseStatDisplay);
            S_UI_StatDisplay[] tempSkillStatDisplay = skillsStatsHolder.GetComponentsInChildren<S_UI_StatDisplay>();
            _selectableButtons.AddRange(tempSkillStatDisplay);
            _selectableButtons.AddRange(_proficiencyIcons);
            _selectableButtons.AddRange(slotIcons);
            _selectableButtons.AddRange(skillCards);
            _selectableButtons.Add(consumableCard);
        }

        /// <summary>
        /// Places the detailed tooltip at the row, then shifts its anchored position by the
        /// configured offset, and highlights the slot icons, consumable card and base stat panels
        /// that contribute to the stat. The specifier selects the skill group or skill type for
        /// expanded rows and is 0 for ordinary ones.
        /// </summary>
        private void OnStatHovered(StatType stat, RectTransform rect, int specifier = 0)
        {
            detailedStatDescription.Init(stat, statsController.GetStatAmount(stat), specifier, statsController);
            detailedStatDescription.RT.position = rect.position;
            detailedStatDescription.RT.anchoredPosition += detailedStatDescriptionOffset;
            detailedStatDescription.gameObject.SetActive(true);

            for (int i = 0; i < slotIcons.Length; i++)
            {
                slotIcons[i].Deselect();
                if (slotIcons[i].AssignedItem != null && slotIcons[i].AssignedItem.ContributesToStat(stat))
                {
                    slotIcons[i].Select();
                }
            }
            if(consumableCard.ContributesToStat(stat))
            {
                consumableCard.Select();
            }

            for (int i = 0; i < baseStatDisplays.Length; i++)
            {
                baseStatDisplays[i].ShowSelectedBorder(false);
                if (baseStatDisplays[i].ContributesToStat(stat))
                {
                    baseStatDisplays[i].ShowSelectedBorder(true);
                }
            }
        }

        /// <summary>
        /// Undoes everything OnStatHovered shows: the tooltip, item and consumable selections, and
        /// base stat borders.
        /// </summary>
        private void OnStatLostFocus()
        {
            detailedStatDescription.gameObject.SetActive(false);
            for (int i = 0; i < slotIcons.Length; i++)
            {
                slotIcons[i].Deselect();
            }
            consumableCard.Deselect();
            for (int i = 0; i < baseStatDisplays.Length; i++)
            {
                baseStatDisplays[i].ShowSelectedBorder(false);
            }
        }

        /// <summary>
        /// Maps each InventorySlots value to the slot icon of the same index and shows the equipped
        /// item or an empty slot. Casting the loop index to the enum assumes the slot values run 0
        /// to n-1 with no gaps; with that layout, slot value 3 is drawn in slotIcons[3].
        /// </summary>
        private void OnInventoryChanged(bool addToSaveData = true)
        {
            Dictionary<InventorySlots, S_InventoryItem> equippedItems = inventoryController.GetEquippedItems();
            Array values = Enum.GetValues(typeof(InventorySlots));
            for (int i = 0; i < values.Length; i++)
            {
                InventorySlots slot = (InventorySlots)i;
                if (equippedItems.ContainsKey(slot))
                {
                    slotIcons[i].ShowItem(equippedItems[slot]);
                }
                else
                {
                    slotIcons[i].ShowEmptySlot();
                }
            }
        }
        #endregion

        #region ControlScheme
        /// <summary>
        /// Switching to keyboard clears every gamepad highlight, closes the item description and
        /// hides the border; switching to gamepad shows the border. The gamepad prompts follow the
        /// device in both cases.
        /// </summary>
        private void UpdateUI(Device currentDevice)
        {
            if (currentDevice == Device.Keyboard)
            {
                // Before the first UpdateSelectables the list is null, so this branch is skipped.
                if (_selectableButtons != null)
                {
                    foreach (var button in _selectableButtons)
                    {

                        if (!button.Equals(null))
                        {
                            button.Deselect();
                        }
                    }

                    HideItemDescription();
                }
                selectionBorder.gameObject.SetActive(false);
            }
            else if (currentDevice == Device.GamePad)
            {
                selectionBorder.gameObject.SetActive(true);
            }
            _gamepadControls.SetActive(currentDevice == Device.GamePad);
        }

        /// <summary>
        /// Borders every stat row and base stat panel that the equipped consumables contribute to
        /// and clears the border on the rest; it iterates _selectableButtons, so that list must
        /// already exist.
        /// </summary>
        public void ShowConsumableDescription()
        {
            foreach (ISelectable button in _selectableButtons)
            {
                if (button.Equals(null))
                {
                    continue;
                }

                if (button is S_UI_StatDisplay)
                {
                    S_UI_StatDisplay stat = (S_UI_StatDisplay)button;
                    if (consumableCard.ContributesToStat(stat.Type))
                    {
                        stat.ShowSelectedBorder(true);
                    }
                    else
                    {
                        stat.ShowSelectedBorder(false);
                    }
                }
                if (button is S_UI_BaseStatDisplay)
                {
                    S_UI_BaseStatDisplay stat = (S_UI_BaseStatDisplay)button;
                    if (consumableCard.ContributesToBaseStat(stat.Type))
                    {
                        stat.ShowSelectedBorder(true);
                    }
                    else
                    {
                        stat.ShowSelectedBorder(false);
                    }
                }
            }
        }

        /// <summary>
        /// Clears borders on stat rows, base stat panels and skill cards regardless of what set
        /// them.
        /// </summary>
        public void HideConsumableDescription()
        {
            foreach (ISelectable button in _selectableButtons)
            {
                if (button.Equals(null))
                {
                    continue;
                }

                if (button is S_UI_StatDisplay)
                {
                    S_UI_StatDisplay stat = (S_UI_StatDisplay)button;
                    stat.ShowSelectedBorder(false);

                }
                if (button is S_UI_BaseStatDisplay)
                {
                    S_UI_BaseStatDisplay stat = (S_UI_BaseStatDisplay)button;
                    stat.ShowSelectedBorder(false);

                }
                if (button is S_UI_ListSkillCard)
                {
                    S_UI_ListSkillCard card = (S_UI_ListSkillCard)button;
                    card.ShowSelectedBorder(false);
                }
            }
        }

        /// <summary>
        /// Reports whether any transmog panel's own GameObject is active; ShowItemDescription uses
        /// it to stay silent while a panel is open.
        /// </summary>
        public bool CheckTransmogPanelState()
        {
            foreach (var transmogPanel in _transmogPanels)
            {
                if (transmogPanel.gameObject.activeSelf)
                {
                    return true;
                }
            }
            return false;

        }

        public void SetCharacterDisplayRegularParent()
        {
            _characterDisplay.transform.SetParent(_characterDisplayRegularParent);
        }
        public void SetCharacterDisplayTransmogParent()
        {
            _characterDisplay.transform.SetParent(_characterDisplayTransmogParent);
        }

        /// <summary>
        /// Closes every transmog panel and hides the close button, drops a selection that points at
        /// a panel, moves the character display back to its regular parent and rebuilds the
        /// navigation list. Because UpdateSelectables deselects and clears the selection,
        /// lastSelectedItem is restored afterwards, and it may be null.
        /// </summary>
        public void CloseAllTransmogPanels()
        {
            foreach (var transmogPanel in _transmogPanels)
            {
                transmogPanel.SetTransmogPanel(false);
            }
            _transmogCloseButton.gameObject.SetActive(false);
            if (_nextSelected != null)
            {
                if (_nextSelected is S_UI_Transmog)
                {
                    _nextSelected = null;
                }
            }
            SetCharacterDisplayRegularParent();
            UpdateSelectables();
            _nextSelected = lastSelectedItem;
            isTransmogPanelOpen = false;
        }

        /// <summary>
        /// Shows the equipped item in slot index beside its icon and borders every stat row, base
        /// stat panel and skill card the item contributes to. The slot must be a key of the
        /// equipped-items dictionary, because the indexer throws KeyNotFoundException otherwise; a
        /// null value hides the description instead.
        /// </summary>
        public void ShowItemDescription(int index)
        {
            if (CheckTransmogPanelState()) return;

            S_InventoryItem selectedItem = inventoryController.GetEquippedItems()[(InventorySlots)index];

            if (selectedItem == null)
            {
                itemDescription.gameObject.SetActive(false);
            }
            else
            {
                itemDescription.gameObject.SetActive(true);
                itemDescription.ShowItem(selectedItem);
                // Indices 8, 4, 6, 10 and 2 open the description from the right anchor with a
                // top-left pivot; every other index uses the left anchor with a top-right pivot.
                // Example: index 4 gives pivot (0, 1) on the right anchor, and index 3 gives pivot
                // (1, 1) on the left one.
                if (index == 8 || index == 4 || index == 6 || index == 10 || index == 2)
                {
                    itemDescriptionHolder.pivot = new Vector2(0, 1);
                    itemDescriptionHolder.SetParent(rightItemDescriptionAnchor);
                }
                else
                {
                    itemDescriptionHolder.pivot = new Vector2(1, 1);
                    itemDescriptionHolder.SetParent(leftItemDescriptionAnchor);
                }
                // Zeroing the anchored position after reparenting puts the pivot corner exactly on
                // the chosen anchor.
                itemDescriptionHolder.anchoredPosition = Vector2.zero;
            }
            if (selectedItem != null)
            {
                foreach (ISelectable button in _selectableButtons)
                {
                    if (button.Equals(null))
                    {
                        continue;
                    }

                    if (button is S_UI_StatDisplay)
                    {
                        S_UI_StatDisplay stat = (S_UI_StatDisplay)button;
                        if (selectedItem.ContributesToStat(stat.Type))
                        {
                            stat.ShowSelectedBorder(true);
                        }
                        else
                        {
                            stat.ShowSelectedBorder(false);
                        }
                    }
                    if (button is S_UI_BaseStatDisplay)
                    {
                        S_UI_BaseStatDisplay stat = (S_UI_BaseStatDisplay)button;
                        if (selectedItem.ContributesToBaseStat(stat.Type))
                        {
                            stat.ShowSelectedBorder(true);
                        }
                        else
                        {
                            stat.ShowSelectedBorder(false);
                        }
                    }
                    if (button is S_UI_ListSkillCard)
                    {
                        S_UI_ListSkillCard card = (S_UI_ListSkillCard)button;
                        if (selectedItem.ContributesToSkill(card.Skill))
                        {
                            card.ShowSelectedBorder(true);
                        }
                        else
                        {
                            card.ShowSelectedBorder(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the item description and clears the borders ShowItemDescription set; UpdateUI
        /// calls it when the device switches to keyboard.
        /// </summary>
        public void HideItemDescription()
        {
            itemDescription.gameObject.SetActive(false);
            foreach (ISelectable button in _selectableButtons)
            {
                if (button.Equals(null))
                {
                    continue;
                }

                if (button is S_UI_StatDisplay)
                {
                    S_UI_StatDisplay stat = (S_UI_StatDisplay)button;
                    stat.ShowSelectedBorder(false);

                }
                if (button is S_UI_BaseStatDisplay)
                {
                    S_UI_BaseStatDisplay stat = (S_UI_BaseStatDisplay)button;
                    stat.ShowSelectedBorder(false);

                }
                if (button is S_UI_ListSkillCard)
                {
                    S_UI_ListSkillCard card = (S_UI_ListSkillCard)button;
                    card.ShowSelectedBorder(false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Mirrors the fade holder's state; Update does no work while it is false.
        /// </summary>
        public bool Visible
        {
            get
            {
                return holder.Visible;
            }
        }
   

        /// <summary>
        /// Moves the gamepad selection one step in the given direction. With nothing selected, it
        /// picks a fixed entry element for the direction and returns. Otherwise it deselects the
        /// current element and scores every other active, non-empty candidate that lies within 60
        /// degrees of the direction, picking the lowest distance divided by the squared cosine.
        /// </summary>
        public void SelectClosestButton(Vector2 direction)
        {
            if (!this.gameObject.activeSelf)
            {
                return;
            }
            if (_nextSelected != null)
            {
                if (_nextSelected != null)
                {
                    // Leaving an item icon or the consumable card also hides the highlights and
                    // description it showed.
                    _nextSelected.Deselect();
                }
                if (_nextSelected is S_UI_ItemIcon)
                {
                    HideItemDescription();
                }
                if (_nextSelected is S_UI_ListConsumableCard)
                {
                    HideConsumableDescription();
                }
            }
            else
            {
                // These are exact comparisons with the unit axis vectors; Update passes a
                // normalized stick vector, so only pure axis input matches them and any diagonal
                // falls to the final else branch.
                if (direction == Vector2.left)
                {
                    if(TransmogOpen)
                    {
                        _nextSelected = _selectableButtons[0];
                    }
                    else
                    {
                        _nextSelected = baseStatDisplays[0];
                    }   
                }
                else if (direction == Vector2.right)
                {
                    if (TransmogOpen)
                    {
                        _nextSelected = _selectableButtons[_selectableButtons.Count - 1];
                    }
                    else
                    {
                        // Without transmog, Right starts at the first skill card if it is shown,
                        // else the consumable card, else slot icon 8 if it holds an item, else
                        // slot icon 4.
                        if (skillCards[0].gameObject.activeSelf)
                        {
                            _nextSelected = skillCards[0];
                        }
                        else if (consumableCard.gameObject.activeSelf)
                        {
                            _nextSelected = consumableCard;
                        }
                        else if (!slotIcons[8].IsEmpty)
                        {
                            _nextSelected = slotIcons[8];
                        }
                        else
                        {
                            _nextSelected = slotIcons[4];
                        }
                    }

                }
                else if (direction == Vector2.up)
                {
                    if(TransmogOpen)
                    {
                        _nextSelected = _selectableButtons[0];
                    }
                    else
                    {
                        _nextSelected = slotIcons[3];
                    }
                }
                else if (direction == Vector2.down)
                {
                    if(TransmogOpen)
                    {
                        _nextSelected = _selectableButtons[_selectableButtons.Count - 1];
                    }
                    else
                    {
                        _nextSelected = _lastStatDisplay;
                        if ((_nextSelected as S_UI_ListSkillCard) == GetLastActiveSkillSlot())
                        {
                            foreach (var proficiency in _proficiencyIcons)
                            {
                                if (proficiency.gameObject.activeSelf)
                                {
                                    _nextSelected = proficiency;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (TransmogOpen)
                    {
                        _nextSelected = _selectableButtons[_selectableButtons.Count - 1];
                    }
                    else
                    {
                        _nextSelected = baseStatDisplays[0];
                    }
                }

                // The entry element gets the same item-description or consumable handling as a
                // normal step, and no distance search runs for this input.
                _nextSelected.Select();
                if (_nextSelected is S_UI_ItemIcon)
                {
                    for (int i = 0; i < slotIcons.Length; i++)
                    {
                        if (_nextSelected == slotIcons[i])
                        {
                            ShowItemDescription(i);
                            DisplayItemGamepadControls(true);
                            break;
                        }
                    }
                }
                if (_nextSelected == consumableCard)
                {
                    ShowConsumableDescription();
                    DisplayItemGamepadControls(false);
                }
                return;
            }

            // Without a selection the first list entry would act as the origin; in practice this
            // path runs only with a current selection, because the branch above returns.
            Vector3 compareVector = _selectableButtons[0].Transform.position;
            if (_nextSelected != null)
            {
                compareVector = _nextSelected.Transform.position;
            }
            ISelectable closest = null;
            float closestDistance = float.PositiveInfinity;

            for (int i = 0; i < _selectableButtons.Count; i++)
            {
                if (_selectableButtons.Equals(null))
                {
                    _selectableButtons.RemoveAt(i);
                    i--;
                    continue;
                }
            }
            foreach (var button in _selectableButtons)
            {
                if (button.Equals(null) || _nextSelected == button)
                {
                    continue;
                }
                if (button is S_UI_ItemIcon && (button as S_UI_ItemIcon).IsEmpty)
                {
                    continue;
                }
                // Hidden elements are skipped, as are the current element and empty item slots, so
                // navigation never lands on something invisible or empty.
                if (!button.Transform.gameObject.activeSelf)
                    continue;

                // A candidate passes only if the cosine between its offset and the direction is at
                // least 0.5, that is within 60 degrees. Dividing the distance by the squared
                // cosine favours elements straight ahead. Example: one candidate 100 units
                // straight ahead scores 100, one 80 units away at 45 degrees scores 80 / 0.5 =
                // 160, so the first wins.
                Vector3 dif = button.Transform.position - compareVector;
                float d = Vector3.Dot(dif.normalized, direction);
                if (d < 0.5f)
                {
                    continue;
                }
                d *= d;
                float dis = dif.magnitude / d;
                if (dis < closestDistance)
                {
                    closestDistance = dis;
                    closest = button;
                }
            }
            // The chosen element is selected and its side panel or scroll handled before it
            // becomes _nextSelected: item icons open their description and item prompts, the
            // consumable card shows its highlights, and skill cards and stat rows scroll into
            // view.
            if (closest != null)
            {
                closest.Select();
                if (closest is S_UI_ItemIcon)
                {
                    for (int i = 0; i < slotIcons.Length; i++)
                    {
                        if (closest == slotIcons[i])
                        {
                            ShowItemDescription(i);
                            DisplayItemGamepadControls(true);
                            break;
                        }
                    }
                }
                if (closest == consumableCard)
                {
                    ShowConsumableDescription();
                    DisplayItemGamepadControls(false);
                }
            }
            if (closest is S_UI_ListSkillCard)
            {
                SnapToSkill((closest as S_UI_ListSkillCard).Transform);
                DisplayItemGamepadControls(false);
            }
            if (closest is S_UI_BaseStatDisplay)
            {
                DisplayItemGamepadControls(false);
            }
            if (closest is S_UI_StatDisplay)
            {
                SnapToStat((closest as S_UI_StatDisplay).Transform);
            }
            if (closest is S_MM_ProficiencyIcon)
            {
                DisplayItemGamepadControls(false);
            }

            // The border is first snapped onto the element being left, so the easing in
            // MoveSelectedBorder starts from there. When no candidate passed, _nextSelected
            // becomes null, so Update hides the border and the next input starts again from the
            // fixed entry elements.
            selectionBorder.position = _nextSelected.Transform.position;
            selectionBorder.sizeDelta = _nextSelected.Transform.sizeDelta;
            selectionBorder.localScale = _nextSelected.Transform.localScale;
            _nextSelected = closest;

            // Restarts the border easing from zero for the new target.
            canMove = true;
            progress = 0;
        }

        /// <summary>
        /// Returns the first skill card whose GameObject is active, or null if none is.
        /// </summary>
        public ISelectable GetFirstAvailableSkill()
        {
            foreach (var skill in skillCards)
            {
                if (skill.gameObject.activeSelf)
                {
                    return skill;
                }
            }
            return null;
        }

        /// <summary>
        /// Shows or hides every item-specific gamepad prompt together.
        /// </summary>
        private void DisplayItemGamepadControls(bool show = true)
        {
            foreach (var item in _gamepadItemControls)
            {
                item.SetActive(show);
            }
        }

        /// <summary>
        /// Returns the card just before the first inactive one. Example: cards 0 to 2 active and
        /// card 3 inactive gives card 2. It returns null when card 0 is inactive and also when
        /// every card is active, since the loop then finds no inactive card.
        /// </summary>
        private S_UI_ListSkillCard GetLastActiveSkillSlot()
        {
            for (int i = 0; i < skillCards.Length; i++)
            {
                if (!skillCards[i].gameObject.activeSelf)
                {
                    return i > 0 ? skillCards[i - 1] : null;
                }
            }
            return null;
        }
    }
}
