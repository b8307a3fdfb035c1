/*
 * Drives an in-game menu screen that lists prophecy cards in three sections (claimable, active,
 * and the full catalogue). It lets the player move a selection between thumbnails with directional
 * input and shows the selected card in a larger detail view. Init must run first: it sets the
 * static instance, builds the lists from S_PropheciesManager and hooks the claim-animation and
 * device-change events. Show rebuilds the lists, subscribes input for the current context and
 * restores or picks a selection, while Hide unsubscribes. Claiming starts a sequence guarded by
 * _flippingCards: the detail card's claim animation ends in OnAnimCardClaimed, which flips each
 * card queued by NewCardDrawn in a coroutine, scrolls back, rebuilds the active section and
 * unlocks input, while Update animates the scroll toward targets set by navigation and by that
 * sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using CyroRia.ProphecyCards;
using CyroRia.PlayerInput;
using CyroRia.NPC;
using CyroRia.UI;

namespace CyroRia.UI
{
    /// <summary>
    /// Menu screen with Show/Hide; the one live instance is also reached through the static
    /// FlippingCards and Showing properties.
    /// </summary>
    public class S_UI_PropheciesController : MonoBehaviour, IIngameMenuScreen
    {
        /// <summary>
        /// Assigned in Init; FlippingCards and Showing dereference it, so they may only be read
        /// after Init has run.
        /// </summary>
        private static S_UI_PropheciesController instance;
        public static bool FlippingCards => instance._flippingCards;
        /// <summary>
        /// Scroll-snap lengths in unscaled seconds: SNAP_DURATION for directional navigation,
        /// SNAP_WHILE_FLIPPING_DURATION for the scrolls inside FlipCardIE.
        /// </summary>
        private const float SNAP_DURATION = 0.3f;
        private const float SNAP_WHILE_FLIPPING_DURATION = 0.75f;

        /// <summary>
        /// Optional fade wrapper; when assigned, Show and Hide fade it and Update does nothing
        /// while it reports not visible.
        /// </summary>
        [SerializeField]
        private S_UI_FadeInOut _holder;
        [SerializeField]
        private GameObject _fulfilledProphecyLabel;
        [SerializeField]
        private S_UI_ProphecyCard _selectedProphecyCardDisplay;
        /// <summary>
        /// Easing applied only to scrolls made while cards are flipping; navigation scrolls are
        /// linear.
        /// </summary>
        [SerializeField]
        private AnimationCurve _snapToEaseOutCurve;
        [SerializeField]
        private GameObject _claimProphecyButton;
        [SerializeField]
        private GameObject[] _gamepadControlsHolder;

        /// <summary>
        /// Section headers; PopulateCardsLists re-parents them into _cardsListHolder so each one
        /// sits directly above its own section's rows.
        /// </summary>
        [Header("Cards List")]
        [SerializeField]
        private RectTransform _cardsListHolder;
        [SerializeField]
        private RectTransform _bordersHolder;
        [SerializeField]
        private ScrollRect _cardsListScrollRect;
        [SerializeField]
        private RectTransform _completedPropheciesLabel;
        [SerializeField]
        private RectTransform _activePropheciesLabel;
        [SerializeField]
        private RectTransform _allPropheciesLabel;
        [SerializeField]
        private GameObject _cardsRowPrefab;
        /// <summary>
        /// Used together with _rectHeightOffset in the row-to-scroll-position formula in
        /// SelectClosestButton and FlipCardIE.
        /// </summary>
        [SerializeField]
        private float _elementOffset;
        [SerializeField]
        private float _rectHeightOffset;
        /// <summary>
        /// Prefab pooled by CreateTravelingBorder for the border that slides from the old selection
        /// to the new one.
        /// </summary>
        [SerializeField]
        private GameObject _hoverBorderAnimated;

        /// <summary>
        /// Prefab pooled by GetFirstAvailableOverlay; its render texture is drawn over a thumbnail
        /// being claimed.
        /// </summary>
        [SerializeField]
        private GameObject _vfxOverlayFlashPrefab;
        [SerializeField]
        private Material _overlayMat;

        /// <summary>
        /// Init assigns a new UnityEvent here, so subscribers must attach after Init.
        /// </summary>
        public UnityEvent OnAllCardsClaimed;
        
        private bool _visible = false;
        public bool Visible => _visible;
        public static bool Showing => instance.Visible;

        private bool _initialShow = false;

        private bool _claimingProphecies = false;
        public bool ClaimingProphecies => _claimingProphecies;


        /// <summary>
        /// Thumbnail slots per section, filled row by row; slots past the last card stay
        /// initialized with no card.
        /// </summary>
        List<S_UI_ProphecyCardThumbnail> _completedCardsList;
        List<S_UI_ProphecyCardThumbnail> _activeCardsList;
        List<S_UI_ProphecyCardThumbnail> _allCardsList;

        /// <summary>
        /// Row objects per section; RefreshActiveCards destroys the active rows before rebuilding
        /// them.
        /// </summary>
        List<RectTransform> _completedRows;
        List<RectTransform> _activeRows;
        List<RectTransform> _allRows;

        List<S_UI_ProphecyCardTravelingBorder> _travelingBorders;

        S_UI_ProphecyCardThumbnail _selectedCard;

        /// <summary>
        /// Queue of card types drawn during a claim; FlipCardIE consumes it from index 0.
        /// </summary>
        List<ProphecyCardType> _newlyDrawnProphecies;

        /// <summary>
        /// Scroll tween state: Update lerps from _startingScrollPos to _targetScrollPos while
        /// _scrollTimer counts down from _scrollTime to zero.
        /// </summary>
        float _startingScrollPos;
        float _targetScrollPos;

        float _scrollTimer;
        float _scrollTime;

        
        /// <summary>
        /// Set by ClaimCard and cleared when the flip sequence ends; while true, navigation,
        /// selection and further claims are refused.
        /// </summary>
        bool _flippingCards = false;

        List<S_UI_ProphecyFlashOverlayRenderer> _vfxOverlays;

        /// <summary>
        /// Creates every collection before PopulateCardsLists uses them, so it must run once before
        /// Show or any input handler.
        /// </summary>
        public void Init()
        {
            instance = this;
            
            _completedCardsList = new List<S_UI_ProphecyCardThumbnail>();
            _activeCardsList = new List<S_UI_ProphecyCardThumbnail>();
            _allCardsList = new List<S_UI_ProphecyCardThumbnail>();

            _completedRows = new List<RectTransform>();
            _activeRows = new List<RectTransform>();
            _allRows = new List<RectTransform>();

            _travelingBorders = new List<S_UI_ProphecyCardTravelingBorder>();

            OnAllCardsClaimed = new UnityEvent();

            _newlyDrawnProphecies = new List<ProphecyCardType>();
            _vfxOverlays = new List<S_UI_ProphecyFlashOverlayRenderer>();

            PopulateCardsLists();

            // Continues the claim sequence once the detail card's claim animation finishes.
            _selectedProphecyCardDisplay.OnClaimedAnimationFinished.AddListener(OnAnimCardClaimed);

            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            // Cards drawn while a claim plays are only queued here and flipped later by
            // OnAnimCardClaimed.
            S_PropheciesManager.OnNewCardsDrawn.AddListener(NewCardDrawn);
        }

        /// <summary>
        /// Parks the three labels under this object while the holder is cleared, then re-parents
        /// each just before its section's rows are instantiated. Since both re-parenting and
        /// instantiating append as the last child, the holder ends up ordered as label, rows,
        /// label, rows, label, rows.
        /// </summary>
        private void PopulateCardsLists()
        {
            _completedPropheciesLabel.SetParent(transform);
            _activePropheciesLabel.SetParent(transform);
            _allPropheciesLabel.SetParent(transform);

            _completedRows.Clear();
            _activeRows.Clear();
            _allRows.Clear();

            _completedCardsList.Clear();
            _activeCardsList.Clear();
            _allCardsList.Clear();

            _cardsListHolder.Clear();

            _completedPropheciesLabel.SetParent(_cardsListHolder);
            PopulateCompletedCards();

            _activePropheciesLabel.SetParent(_cardsListHolder);
            PopulateActiveCards();

            _allPropheciesLabel.SetParent(_cardsListHolder);
            PopulateAllCards();

            // Slots exist only when at least one card did, so these hide the headers of empty
            // sections; the catalogue header is left as it is.
            _completedPropheciesLabel.gameObject.SetActive(_completedCardsList.Count > 0);
            _activePropheciesLabel.gameObject.SetActive(_activeCardsList.Count > 0);
        }

        /// <summary>
        /// A row is created whenever index i has no slot yet: if the row prefab holds three
        /// thumbnails, cards 0 to 2 fill the first row and card 3 triggers a second. Each filled
        /// slot is put in its awaiting-claim state and routes selection to SelectCard.
        /// </summary>
        private void PopulateCompletedCards()
        {
            var cardsList = S_PropheciesManager.GetAllClaimableCards();

            for (int i = 0; i < cardsList.Count; i++)
            {
                if (i > _completedCardsList.Count - 1)
                {
                    CreateNewCompletedCardsRow();
                }

                _completedCardsList[i].InitCard(cardsList[i], false);
                _completedCardsList[i].AwaitClaiming();
                _completedCardsList[i].OnSelected.AddListener(SelectCard);
            }
        }

        /// <summary>
        /// The new row is appended as the last child of the holder, so it follows the label
        /// re-parented just before. Its slots start discovered and empty.
        /// </summary>
        private void CreateNewCompletedCardsRow()
        {
            var newRow = Instantiate(_cardsRowPrefab, _cardsListHolder);
            var thumbnails = newRow.GetComponentsInChildren<S_UI_ProphecyCardThumbnail>();

            _completedRows.Add(newRow.transform as RectTransform);

            foreach (var thumbnail in thumbnails)
            {
                thumbnail.Discovered = true;
                thumbnail.InitCard(null, false);
            }

            _completedCardsList.AddRange(thumbnails);
        }

        /// <summary>
        /// Rebuilds only the active section after a claim. New rows are instantiated at the end of
        /// the holder, so they are moved back under the active label: with the label at sibling
        /// index 5, rows go to 6, 7 and so on.
        /// </summary>
        private void RefreshActiveCards()
        {
            foreach (var row in _activeRows)
            {
                Destroy(row.gameObject);
            }

            _activeRows.Clear();
            _activeCardsList.Clear();

            PopulateActiveCards();

            var allPropRowIndex = _activePropheciesLabel.GetSiblingIndex();
            for (int i = 0; i < _activeRows.Count; i++)
            {
                _activeRows[i].SetSiblingIndex(allPropRowIndex + i + 1);
            }

            // Hides the active header once no active card remains.
            _activePropheciesLabel.gameObject.SetActive(_activeCardsList.Count > 0);
        }

        /// <summary>
        /// Same row-on-demand filling as the claimable section, without the awaiting-claim state.
        /// </summary>
        private void PopulateActiveCards()
        {
            var cardsList = S_PropheciesManager.GetAllActiveCards();

            for (int i = 0; i < cardsList.Count; i++)
            {
                if (i > _activeCardsList.Count - 1)
                {
                    CreateActiveCardsRow();
                }

                _activeCardsList[i].InitCard(cardsList[i], false);
                _activeCardsList[i].OnSelected.AddListener(SelectCard);
                
            }
        }

        /// <summary>
        /// Active rows also start with discovered, empty slots.
        /// </summary>
        private void CreateActiveCardsRow()
        {
            var newRow = Instantiate(_cardsRowPrefab, _cardsListHolder);
            var thumbnails = newRow.GetComponentsInChildren<S_UI_ProphecyCardThumbnail>();

            _activeRows.Add(newRow.transform as RectTransform);

            foreach (var thumbnail in thumbnails)
            {
                thumbnail.Discovered = true;
                thumbnail.InitCard(null, false);
            }

            _activeCardsList.AddRange(thumbnails);
        }

        /// <summary>
        /// Moves BeginningOfTheEnd to the front of the catalogue, which requires the list to
        /// contain it, so it always occupies the first slot.
        /// </summary>
        private void PopulateAllCards()
        {
            var cardsList = S_PropheciesManager.GetAllProphecyCards();

            var beginning = cardsList.First(x => x.CardID == ProphecyCardType.BeginningOfTheEnd);
            cardsList.Remove(beginning);
            cardsList.Insert(0, beginning);

            for (int i = 0; i < cardsList.Count; i++)
            {
                if (i > _allCardsList.Count - 1)
                {
                    CreateNewAllCardsRow();
                }

                var card = cardsList[i];

                // Discovered state comes from the account; undiscovered slots are skipped by
                // directional navigation.
                _allCardsList[i].Discovered = S_AccountManager.IsProphecyCardDiscovered(card.CardID);
                _allCardsList[i].InitCard(cardsList[i], true);
                _allCardsList[i].OnSelected.AddListener(SelectCard);
            }
        }

        /// <summary>
        /// Catalogue slots start undiscovered; PopulateAllCards overrides this per filled slot.
        /// </summary>
        private void CreateNewAllCardsRow()
        {
            var newRow = Instantiate(_cardsRowPrefab, _cardsListHolder);
            var thumbnails = newRow.GetComponentsInChildren<S_UI_ProphecyCardThumbnail>();

            _allRows.Add(newRow.transform as RectTransform);

            foreach (var thumbnail in thumbnails)
            {
                thumbnail.Discovered = false;
                thumbnail.InitCard(null, true);
            }

            _allCardsList.AddRange(thumbnails);
        }
        
        /// <summary>
        /// Rebuilds every section on each opening so it reflects the manager's current state.
        /// </summary>
        public void Show()
        {
            if (_holder != null)
            {
                _holder.FadeIn();
            }

            PopulateCardsLists();

            _visible = true;
            AddInput();

            if (!_initialShow)
            {
                _initialShow = true;
            }

            // A normalized position of 1 is the top of the ScrollRect.
            _cardsListScrollRect.verticalNormalizedPosition = 1;
            // The fulfilled notice shows only when something is claimable and the player is away
            // from the prophet, where claiming is not possible.
            _fulfilledProphecyLabel.SetActive(S_PropheciesManager.HasClaimableProphecies() && !S_ProphetNPC.PlayerAtTheProphet);

            UpdateUI(S_InputManager.CurrentDevice);

            // Keeps the previous selection's type and clears _selectedCard, because SelectCard
            // returns early when the same type is already selected.
            var previousCard = ProphecyCardType.None;
            if (_selectedCard != null)
                previousCard = _selectedCard.Type;

            _selectedCard = null;

            _claimProphecyButton.SetActive(false);
            _selectedProphecyCardDisplay.gameObject.SetActive(false);
            // Cleared before selecting, since SelectCard refuses while this flag is set.
            _flippingCards = false;

            // The previous card is looked up in active, then claimable, then catalogue slots, and
            // the first match wins.
            if (previousCard != ProphecyCardType.None)
            {
                foreach (var card in _activeCardsList)
                {
                    if (card.Type == previousCard)
                    {
                        SelectCard(card);
                        return;
                    }
                }

                foreach (var card in _completedCardsList)
                {
                    if (card.Type == previousCard)
                    {
                        SelectCard(card);
                        return;
                    }
                }

                foreach (var card in _allCardsList)
                {
                    if (card.Type == previousCard)
                    {
                        SelectCard(card);
                        return;
                    }
                }
            }
            else if (_completedCardsList.Count > 0)
            {
                // With no previous selection the default is the first claimable slot, then the
                // first active slot, then the BeginningOfTheEnd entry.
                SelectCard(_completedCardsList[0]);
            }
            else if (_activeCardsList.Count > 0)
            {
                SelectCard(_activeCardsList[0]);
            }
            else if (_allCardsList.Count > 0)
            {
                var beginningCard = _allCardsList.First(x => x.Type == ProphecyCardType.BeginningOfTheEnd);
                SelectCard(beginningCard);
            }
        }

        /// <summary>
        /// True only when the claimable section has exactly three slots, just one of them holds a
        /// card, that card is BeginningOfTheEnd in the first slot, and it is not yet completed.
        /// Directional navigation is locked in that state.
        /// </summary>
        private bool OnlyFirstIsCompleted()
        {
            if (_completedCardsList.Count == 3)
            {
                int totalLoaded = 0;

                for (int i = 0;  i < 3; i++)
                {
                    if (_completedCardsList[i].BaseCard != null)
                    {
                        totalLoaded++;
                    }
                }

                if (totalLoaded == 1 && _completedCardsList[0].Type == ProphecyCardType.BeginningOfTheEnd && !S_AccountManager.IsProphecyCardCompleted(ProphecyCardType.BeginningOfTheEnd))
                {
                    return true;
                }
            }

            return false;
        }

        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        /// <summary>
        /// Returns early when already hidden so input handlers are not removed twice.
        /// </summary>
        public void Hide()
        {
            if (!_visible) return;
            _visible = false;
            RemoveInput();

            if (_holder != null)
            {
                _holder.FadeOut();
            }
        }

        /// <summary>
        /// Subscribes to whichever input context is current; in any other context no handlers are
        /// attached.
        /// </summary>
        private void AddInput()
        {
            if (S_InputManager.CurrentContext == InputContext.PauseMenu)
            {
                S_InputManager.PauseMenuContext.Confirm.performed += onConfirm;
                S_InputManager.PauseMenuContext.RightButton.performed += SelectRight;
                S_InputManager.PauseMenuContext.LeftButton.performed += SelectLeft;
                S_InputManager.PauseMenuContext.DownButton.performed += SelectDown;
                S_InputManager.PauseMenuContext.UpButton.performed += SelectUp;
            }
            else if (S_InputManager.CurrentContext == InputContext.MainMenu)
            {
                S_InputManager.MainMenuContext.Confirm.performed += onConfirm;
                S_InputManager.MainMenuContext.RightButton.performed += SelectRight;
                S_InputManager.MainMenuContext.LeftButton.performed += SelectLeft;
                S_InputManager.MainMenuContext.DownButton.performed += SelectDown;
                S_InputManager.MainMenuContext.UpButton.performed += SelectUp;
            }
        }

        /// <summary>
        /// Removes handlers from whichever context is current now, so it must run while the same
        /// context is active as when AddInput ran.
        /// </summary>
        private void RemoveInput()
        {
            if (S_InputManager.CurrentContext == InputContext.PauseMenu)
            {
                S_InputManager.PauseMenuContext.Confirm.performed -= onConfirm;
                S_InputManager.PauseMenuContext.RightButton.performed -= SelectRight;
                S_InputManager.PauseMenuContext.LeftButton.performed -= SelectLeft;
                S_InputManager.PauseMenuContext.DownButton.performed -= SelectDown;
                S_InputManager.PauseMenuContext.UpButton.performed -= SelectUp;
            }
            else if (S_InputManager.CurrentContext == InputContext.MainMenu)
            {
                S_InputManager.MainMenuContext.Confirm.performed -= onConfirm;
                S_InputManager.MainMenuContext.RightButton.performed -= SelectRight;
                S_InputManager.MainMenuContext.LeftButton.performed -= SelectLeft;
                S_InputManager.MainMenuContext.DownButton.performed -= SelectDown;
                S_InputManager.MainMenuContext.UpButton.performed -= SelectUp;
            }
        }

        private void SelectRight(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.right);
        }

        private void SelectLeft(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.left);
        }

        private void SelectDown(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.down);
        }

        private void SelectUp(InputAction.CallbackContext context)
        {
            SelectClosestButton(Vector2.up);
        }

        /// <summary>
        /// Moves the selection to the nearest discovered, non-empty thumbnail in the given
        /// direction, scrolls it into view and animates a border between the two.
        /// </summary>
        private void SelectClosestButton(Vector2 direction)
        {
            if (!gameObject.activeSelf)
                return;

            if (_flippingCards)
            {
                return;
            }

            // No navigation while only the unclaimed BeginningOfTheEnd is claimable.
            if (OnlyFirstIsCompleted())
            {
                return;
            }

            // With nothing selected, the first press only picks a default card and does not move.
            S_UI_ProphecyCardThumbnail startButton = _selectedCard;
            if (startButton == null)
            {
                if (_completedCardsList.Count > 0)
                {
                    startButton = _completedCardsList[0];
                }
                else if (_activeCardsList.Count > 0)
                {
                    startButton = _activeCardsList[0];
                }
                else
                {
                    // Falls back to the first discovered catalogue slot, which requires at least
                    // one to exist.
                    startButton = _allCardsList.First(x => x.Discovered);
                }
                
                SelectCard(startButton);
                return;
            }

            var startPos = startButton.Transform.position;

            S_UI_ProphecyCardThumbnail closest = null;
            var closestDistance = float.PositiveInfinity;

            var allCards = new List<S_UI_ProphecyCardThumbnail>(_completedCardsList.Count + _activeCardsList.Count + _allCardsList.Count);
            allCards.AddRange(_completedCardsList);
            allCards.AddRange(_activeCardsList);
            allCards.AddRange(_allCardsList);

            // Drops thumbnails that have been destroyed; Unity's Equals override reports destroyed
            // objects as equal to null. The i-- keeps the index on the element that shifted into
            // place.
            for(int i = 0; i < allCards.Count; i++)
            {
                if (allCards[i].Equals(null))
                {
                    allCards.RemoveAt(i);
                    i--;
                }
            }

            foreach (var card in allCards)
            {
                if (card.Equals(null) || _selectedCard == card || card.Empty ||!card.Discovered)
                {
                    continue;
                }

                var targetPos = card.Transform.position;
                var deltaPos = targetPos - startPos;
                // Candidates more than 60 degrees off the direction (dot below 0.5) are skipped.
                var dot = Vector3.Dot(deltaPos.normalized, direction);

                if (dot < 0.50f)
                {
                    continue;
                }

                // Distance is divided by the squared alignment so off-axis cards score worse: a
                // card 100 units straight ahead scores 100, while one 80 units away at 45 degrees
                // (dot 0.707, squared 0.5) scores 160 and loses.
                dot = dot * dot;
                var distance = deltaPos.magnitude / dot;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = card;
                }
            }

            if (closest != null)
            {
                // Maps the row's anchored y to a normalized scroll value. For example, with y =
                // -400, _elementOffset = 0, holder height 2000 and _rectHeightOffset 0, the result
                // is 1 + (-400 / 2000) = 0.8.
                _targetScrollPos = 1 + ((closest.transform.parent as RectTransform).anchoredPosition.y + _elementOffset) / (_cardsListHolder.rect.height - _rectHeightOffset);
                _startingScrollPos = _cardsListScrollRect.verticalNormalizedPosition;

                _scrollTime = _scrollTimer = SNAP_DURATION;

                if (_selectedCard != null)
                {

                    // Moving within the same row needs no scroll, so the timer is zeroed and
                    // Update leaves the position alone.
                    if (_selectedCard.transform.parent == closest.transform.parent)
                    {
                        _scrollTimer = 0;
                    }

                    CreateTravelingBorder(_selectedCard.Transform, closest.Transform);
                }

                SelectCard(closest);
            }
        }

        /// <summary>
        /// Reuses any inactive border before creating one. A new border is instantiated only while
        /// this object is active in the hierarchy.
        /// </summary>
        private void CreateTravelingBorder(RectTransform start, RectTransform end)
        {
            for (int i = 0; i < _travelingBorders.Count; i++)
            {
                if (!_travelingBorders[i].gameObject.activeSelf)
                {
                    _travelingBorders[i].TravelTo(start, end);
                    return;
                }
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            var newTravelingBorder = Instantiate(_hoverBorderAnimated, _bordersHolder).GetComponent<S_UI_ProphecyCardTravelingBorder>();
            _travelingBorders.Add(newTravelingBorder);
            newTravelingBorder.TravelTo(start, end);
        }

        /// <summary>
        /// Refuses while flipping or when a card of the same type is already selected.
        /// </summary>
        private void SelectCard(S_UI_ProphecyCardThumbnail card)
        {
            if (_selectedCard != null && _selectedCard.Type == card.Type || _flippingCards)
            {
                return;
            }

            _selectedCard = card;

            // Highlights by type in every section, so a prophecy listed in more than one section
            // is highlighted in each.
            for (int i = 0; i < _allCardsList.Count; i++)
            {
                if (_allCardsList[i].Type == card.Type)
                {
                    _allCardsList[i].Select();
                }
                else
                {
                    _allCardsList[i].Deselect();
                }
            }

            for (int i = 0; i < _completedCardsList.Count; i++)
            {
                if (_completedCardsList[i].Type == card.Type)
                {
                    _completedCardsList[i].Select();
                }
                else
                {
                    _completedCardsList[i].Deselect();
                }
            }

            for (int i = 0; i < _activeCardsList.Count; i++)
            {
                if (_activeCardsList[i].Type == card.Type)
                {
                    _activeCardsList[i].Select();
                }
                else
                {
                    _activeCardsList[i].Deselect();
                }
            }

            if (_selectedCard == null)
            {
                _selectedProphecyCardDisplay.gameObject.SetActive(false);
                _claimProphecyButton.SetActive(false);
                return;
            }

            ShowCardDetails(_selectedCard);


        }

        /// <summary>
        /// Turns the detail card off, rebinds its Animator and turns it back on, so its animation
        /// restarts from the default state for each new selection.
        /// </summary>
        private void ShowCardDetails(S_UI_ProphecyCardThumbnail thumbnail)
        {
            var baseCard = thumbnail.BaseCard;

            _selectedProphecyCardDisplay.gameObject.SetActive(false);
            _selectedProphecyCardDisplay.GetComponent<Animator>().Rebind();
            _selectedProphecyCardDisplay.gameObject.SetActive(true);

            _selectedProphecyCardDisplay.InitCard(baseCard);

            // Previews the first reward item and the first reward skill when the card has any.
            if (baseCard.ItemsToAddToPool.Length > 0)
            {
                _selectedProphecyCardDisplay.OnRewardItemHovered(0);
            }

            if (baseCard.SkillsToAddToPool.Length > 0)
            {
                _selectedProphecyCardDisplay.OnRewardSkillHovered(0);
            }

            // The claim button shows only for a fulfilled prophecy while the player is at the
            // prophet.
            _claimProphecyButton.SetActive(S_AccountManager.GetProphecyFulfilled(baseCard.CardID) && S_ProphetNPC.PlayerAtTheProphet);
        }

        /// <summary>
        /// Uses unscaled time throughout so scrolling still runs while Time.timeScale is zero in a
        /// pause menu.
        /// </summary>
        private void Update()
        {
            if (_holder != null)
            {
                if (!_holder.Visible)
                {
                    return;
                }
            }

            // The stick's y value moves the normalized scroll per second; for example, full tilt
            // for 0.5 s moves half the range.
            if (S_InputManager.CurrentDevice == Device.GamePad)
            {
                var value = S_InputManager.PauseMenuContext.ScrollMenus.ReadValue<Vector2>().y;
                _cardsListScrollRect.verticalNormalizedPosition += value * Time.unscaledDeltaTime;
            }

            if (_scrollTimer > 0)
            {
                _scrollTimer -= Time.unscaledDeltaTime;
                if (_flippingCards)
                {
                    // Alpha runs from 0 to 1 as the timer drains; for example, with _scrollTime
                    // 0.75 and 0.25 s left, alpha is 0.667 before the curve reshapes it.
                    var alpha = 1 - (_scrollTimer / _scrollTime);
                    _cardsListScrollRect.verticalNormalizedPosition = Mathf.Lerp(_startingScrollPos, _targetScrollPos, _snapToEaseOutCurve.Evaluate(alpha));
                }
                else
                {
                    _cardsListScrollRect.verticalNormalizedPosition = Mathf.Lerp(_startingScrollPos, _targetScrollPos, 1 - (_scrollTimer / _scrollTime));
                }
            }
        }

        private void UpdateUI(Device currentDevice)
        {
            _gamepadControlsHolder.SetActive(currentDevice == Device.GamePad);
        }

        private void onConfirm(InputAction.CallbackContext context)
        {
            ClaimCard();
        }

        /// <summary>
        /// Claims the card shown in the detail view. Each guard returns silently: no claim while
        /// flipping, away from the prophet, when the prophecy is not fulfilled, or when it is
        /// already completed.
        /// </summary>
        public void ClaimCard()
        {
            if (_flippingCards)
                return;

            if (!S_ProphetNPC.PlayerAtTheProphet)
                return;

            if (!S_AccountManager.GetProphecyFulfilled(_selectedProphecyCardDisplay.Type))
                return;

            if (S_AccountManager.IsProphecyCardCompleted(_selectedProphecyCardDisplay.Type))
                return;

            // Starts the detail card's claim animation; the event wired in Init then continues
            // with OnAnimCardClaimed.
            _selectedProphecyCardDisplay.Claim();
            _claimProphecyButton.SetActive(false);
            _flippingCards = true;

            // Finds the claimable thumbnail of the same type, so the claimed card must be listed
            // in that section.
            var selectedCardInList = _completedCardsList.First(x => x.Type == _selectedProphecyCardDisplay.Type);

            if (selectedCardInList != null)
            {
                selectedCardInList.Claim();
                // Adds a RawImage over the thumbnail. Setting maskable to false keeps it from
                // being clipped by the list's masks.
                var overlayImage = new GameObject("RTOverlay").AddComponent<RawImage>();
                overlayImage.transform.SetParentAndSnap(selectedCardInList.transform);
                overlayImage.transform.localScale = Vector3.one;
                overlayImage.maskable = false;
                (overlayImage.transform as RectTransform).sizeDelta = new Vector2(300, 450);

                // Shows a pooled overlay's render texture through the overlay material and
                // activates it.
                var overlay = GetFirstAvailableOverlay();
                overlayImage.texture = overlay.RT;
                overlayImage.material = _overlayMat;
                overlay.Activate();
            }
        }

        private void NewCardDrawn(ProphecyCardType newCard)
        {
            _newlyDrawnProphecies.Add(newCard);
        }

        /// <summary>
        /// Flips queued cards if any were drawn; otherwise the claim sequence ends here and input
        /// unlocks.
        /// </summary>
        private void OnAnimCardClaimed()
        {
            if (_newlyDrawnProphecies.Count > 0)
            {
                // Orders the queue by ascending world-space y of each catalogue thumbnail, so
                // lower cards flip first; each type must have a catalogue slot.
                _newlyDrawnProphecies.Sort((ProphecyCardType x, ProphecyCardType y) =>
                {
                    var xButton = _allCardsList.First(c => c.Type == x);
                    var yButton = _allCardsList.First(c => c.Type == y);

                    return xButton.Transform.position.y.CompareTo(yButton.Transform.position.y);
                });

                FlipCard();
            }
            else
            {
                _flippingCards = false;
            }
        }

        private void FlipCard()
        {
            StartCoroutine(FlipCardIE());
        }

        /// <summary>
        /// Flips the card at the head of the queue. Real-time waits are unaffected by
        /// Time.timeScale, so the sequence runs at its full length in a paused game.
        /// </summary>
        private IEnumerator FlipCardIE()
        {

            yield return new WaitForSecondsRealtime(0.5f);
            //SELECT newly drawn prophecy
            var newProphecy = _allCardsList.First(f=> f.Type == _newlyDrawnProphecies[0]);
            
            //SCROLL to it
            _targetScrollPos = 1 + ((newProphecy.transform.parent as RectTransform).anchoredPosition.y + _elementOffset) / (_cardsListHolder.rect.height - _rectHeightOffset);
            _startingScrollPos = _cardsListScrollRect.verticalNormalizedPosition;
            _scrollTime = _scrollTimer = SNAP_WHILE_FLIPPING_DURATION;

            // The flip starts while the scroll tween runs, and the next 1.25 s wait lets it play.
            newProphecy.BeginFlip();
            yield return new WaitForSecondsRealtime(1.25f);

            _newlyDrawnProphecies.RemoveAt(0);

            //IF more, repeat from the start
            if (_newlyDrawnProphecies.Count > 0)
            {
                // Starts a fresh coroutine for the next card, and this one ends.
                FlipCard();
            }
            else
            {
                //SCROLL to the completed prophecy
                _targetScrollPos = 1 + ((_selectedCard.transform.parent as RectTransform).anchoredPosition.y + _elementOffset) / (_cardsListHolder.rect.height - _rectHeightOffset);
                _startingScrollPos = _cardsListScrollRect.verticalNormalizedPosition;
                _scrollTime = _scrollTimer = SNAP_WHILE_FLIPPING_DURATION;
                // After a short pause the active section is rebuilt from the manager.
                yield return new WaitForSecondsRealtime(0.15f);
                RefreshActiveCards();
                // Clears the selection and hides the detail view, so the next navigation press
                // picks a default card.
                _selectedCard = null;
                _selectedProphecyCardDisplay.gameObject.SetActive(false);
                // Input stays locked until this last wait ends.
                yield return new WaitForSecondsRealtime(0.6f);
                _flippingCards = false;
            }
        }

        /// <summary>
        /// Reuses any inactive overlay renderer; otherwise instantiates one, initializes it and
        /// adds it to the pool.
        /// </summary>
        private S_UI_ProphecyFlashOverlayRenderer GetFirstAvailableOverlay()
        {
            for (int i = 0; i < _vfxOverlays.Count; i++)
            {
                if (!_vfxOverlays[i].gameObject.activeSelf)
                {
                    return _vfxOverlays[i];
                }
            }

            var newOverlay = Instantiate(_vfxOverlayFlashPrefab).GetComponent<S_UI_ProphecyFlashOverlayRenderer>();
            // Each new overlay is offset 10 units further right per pooled overlay, so successive
            // instances do not share a position.
            newOverlay.transform.position = new Vector3(1000, -3000, 0) + Vector3.right * 10 * _vfxOverlays.Count;

            newOverlay.Init();
            _vfxOverlays.Add(newOverlay);

            return newOverlay;
        }
    }
}
