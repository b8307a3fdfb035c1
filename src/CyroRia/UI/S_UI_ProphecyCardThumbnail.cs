/*
 * Renders one prophecy card in a grid. The card is tinted from its dominant color, shows its
 * localized name, and takes its state from S_AccountManager: it stays behind an unknown overlay
 * until Discovered, then shows as either completed or claimable, or in progress with a fill bar.
 * InitCard binds a card or empties the slot and refreshes the visuals; OnValidate also refreshes
 * them in the editor. BeginFlip, AwaitClaiming and Claim drive Animator sequences, and FlipEnd and
 * ClaimEnd disable the animator and raise OnFlipped or OnClaimed. Select works only for a
 * discovered, non-empty card while S_UI_PropheciesController reports no flipping.
 */
using System;
using CyroRia.Characters;
using CyroRia.ProphecyCards;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

namespace CyroRia.UI
{
    public class S_UI_ProphecyCardThumbnail : MonoBehaviour, ISelectable
    {
        /// <summary>
        /// Darkens the overlay by scaling each RGB channel of the dominant color; a channel of 1
        /// becomes about 0.113.
        /// </summary>
        private const float BG_OVERLAY_MULTIPLIER = 0.1132075f;

        [SerializeField]
        private SO_ProphecyCard _baseInput = null;

        [SerializeField]
        private RectTransform _mainHolder = null;
        [SerializeField]
        private RectTransform _contentHolder = null;

        [SerializeField]
        private Image _background = null;
        [SerializeField]
        private Image _bgOverlay = null;
        [SerializeField]
        private Image _progressBG = null;
        [SerializeField]
        private Image _activeBorder = null;
        [SerializeField]
        private Image _cardImage = null;
        [SerializeField]
        private Image _cardNameBorder = null;

        [SerializeField]
        private TextMeshProUGUI _CardNameText = null;
        [SerializeField]
        private GameObject _unknownOverlay = null;
        [SerializeField]
        private GameObject _selectedGlow = null;
        [SerializeField]
        private GameObject _completedBorder = null;
        [SerializeField]
        private GameObject _claimableBorder = null;

        [SerializeField]
        private Animator _anim = null;
        [SerializeField]
        private Material _defaultMaterial = null;
        [SerializeField]
        private Material _desaturateMaterial = null;

        /// <summary>
        /// Set by BeginFlip, and read by UpdateCardVisuals and Select.
        /// </summary>
        [SerializeField]
        public bool Discovered = false;

        public UnityEvent<S_UI_ProphecyCardThumbnail> OnSelected;
        public UnityEvent<S_UI_ProphecyCardThumbnail> OnFlipped;
        public UnityEvent<S_UI_ProphecyCardThumbnail> OnClaimed;

        public ProphecyCardType Type
        {
            get
            {
                if (_baseInput == null)
                {
                    return ProphecyCardType.None;
                }

                return _baseInput.CardID;
            }
        }

        public SO_ProphecyCard BaseCard
        {
            get
            {
                return _baseInput;
            }
        }

        /// <summary>
        /// When true, an in-progress card that is not yet fulfilled shows its art with the
        /// desaturate material.
        /// </summary>
        private bool _canBeDesaturated = false;

        /// <summary>
        /// Set only in InitCard, so Completed reflects the account state at that moment.
        /// </summary>
        private bool _completed = false;

        /// <summary>
        /// Kept so that OnEnable can reapply the selection after the object is enabled again.
        /// </summary>
        private bool _selected = false;

        private void OnValidate()
        {
            UpdateCardVisuals();
        }

        public void InitCard(SO_ProphecyCard card, bool canBeDesaturated)
        {
            // A null card empties the slot; the events are not recreated on this path.
            if (card == null)
            {
                this._baseInput = null;
                _contentHolder.gameObject.SetActive(false);
                return;
            }
           
            _canBeDesaturated = canBeDesaturated;
            _contentHolder.gameObject.SetActive(true);

            this._baseInput = card;

            this._completed = S_AccountManager.IsProphecyCardCompleted(_baseInput.CardID);

            UpdateCardVisuals();

            // Recreating the events drops existing listeners, so subscribe after InitCard.
            OnSelected = new UnityEvent<S_UI_ProphecyCardThumbnail>();
            OnFlipped = new UnityEvent<S_UI_ProphecyCardThumbnail>();
            OnClaimed = new UnityEvent<S_UI_ProphecyCardThumbnail>();
        }

        private void UpdateCardVisuals()
        {
            if (_baseInput == null)
            {
                _contentHolder.gameObject.SetActive(false);
                return;
            }

            _contentHolder.gameObject.SetActive(true);

            gameObject.name = string.Format("Prophecy Card ({0})", this._baseInput.CardID.ToString());

            _cardImage.sprite = _baseInput.CardIcon;

            _background.color = _baseInput.DominantColor;
            // The name border sits halfway between the dominant color and white.
            _cardNameBorder.color = Color.Lerp(_baseInput.DominantColor, Color.white, 0.5f);

            // Alpha stays at 1; a red channel of 0.8, for example, becomes about 0.09.
            Color _BGOverlayColor = new Color(_baseInput.DominantColor.r * BG_OVERLAY_MULTIPLIER, _baseInput.DominantColor.g * BG_OVERLAY_MULTIPLIER, _baseInput.DominantColor.b * BG_OVERLAY_MULTIPLIER, 1f);
            _bgOverlay.color = _BGOverlayColor;

            _CardNameText.text = LocalizationManager.GetTranslation(_baseInput.CardName);

            _unknownOverlay.SetActive(!Discovered);

            if (Discovered)
            {
                bool _fulfilled = S_AccountManager.GetProphecyFulfilled(this._baseInput.CardID);

                // A completed or fulfilled card shows the completed border, and the claimable
                // border appears only when the card is fulfilled.
                if (S_AccountManager.IsProphecyCardCompleted(_baseInput.CardID) || _fulfilled)
                {
                    _completedBorder.SetActive(true);

                    _progressBG.gameObject.SetActive(false);
                    _activeBorder.gameObject.SetActive(false);
                    _claimableBorder.SetActive(_fulfilled);

                    _cardImage.material = _defaultMaterial;
                }
                else
                {
                    _completedBorder.SetActive(false);

                    _progressBG.gameObject.SetActive(true);
                    _activeBorder.gameObject.SetActive(true);

                    var _prophecyProgress = S_AccountManager.GetProphecyProgress(this._baseInput.CardID);
                    // A target of 3 with a current value of 4 is not written; 3 of 4 gives 0.75.
                    // The fill is written only while progress is below the target, so at or above
                    // it the previous fill amount stays. A target of zero or less resets the fill
                    // to 0.
                    if (_prophecyProgress.TargetCount > 0)
                    {
                        if (_prophecyProgress.CurrentValue < _prophecyProgress.TargetCount)
                        {
                            _progressBG.fillAmount = (float)_prophecyProgress.CurrentValue / (float)_prophecyProgress.TargetCount;
                        }
                    }
                    else
                    {
                        _progressBG.fillAmount = 0;
                    }

                    if (_canBeDesaturated)
                    {
                        _cardImage.material = _fulfilled ? _defaultMaterial : _desaturateMaterial;
                    }
                    else
                    {
                        _cardImage.material = _defaultMaterial;
                    }
                }
            }
            else
            {
                // An undiscovered card shows neither progress nor borders, and its card image
                // material is left as it was.
                _completedBorder.SetActive(false);

                _progressBG.gameObject.SetActive(false);
                _activeBorder.gameObject.SetActive(false);
            }
        }

        public void BeginFlip()
        {
            // The art turns desaturated and the card counts as discovered before the flip
            // animation starts.
            this._cardImage.material = _desaturateMaterial;
            this.Discovered = true;

            // The animator is enabled only for flip and claim sequences.
            _anim.enabled = true;
            _anim.SetTrigger("Flip");
        }

        public void FlipEnd()
        {
            _anim.enabled = false;
            this.OnFlipped.Invoke(this);
        }

        public void AwaitClaiming()
        {
            // Hides the completed border and enables the animator without firing a trigger; Claim
            // fires the "Claim" trigger afterwards.
            _completedBorder.SetActive(false);
            _anim.enabled = true;
        }

        public void Claim()
        {
            _anim.SetTrigger("Claim");
        }

        public void ClaimEnd()
        {
            _anim.enabled = false;
            this.OnClaimed.Invoke(this);
        }

        private void OnEnable()
        {
            if (_selected)
            {
                Select();
            }
        }

        public void Select()
        {
            // Undiscovered cards, empty cards and any card selected while cards are flipping are
            // ignored: no glow, no flag and no event.
            if (!Discovered)
            {
                return;
            }

            if (Empty)
            {
                return;
            }

            if (S_UI_PropheciesController.FlippingCards)
            {
                return;
            }

            _selectedGlow.SetActive(true);
            _selected = true;

            this.OnSelected.Invoke(this);
        }

        public void Deselect()
        {
            // Deselect raises no event.
            _selectedGlow.SetActive(false);
            _selected = false;
        }

        public bool Completed
        {
            get
            {
                return _completed;
            }
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
        }

        public bool Empty
        {
            get
            {
                return this._baseInput == null;
            }
        }

        public RectTransform Transform
        {
            get
            {
                // Returns the main holder, not this object's own transform.
                return this._mainHolder;
            }
        }
    }
}
