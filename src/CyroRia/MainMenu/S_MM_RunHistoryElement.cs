/*
 * A list entry for one past run that shows either a compact summary or a detailed breakdown, and
 * flips between them when either toggle button is clicked. Init fills both views from an S_RunData
 * and then shows the compact one, and re-enabling the element also returns it to the compact view.
 * Width and Height report the size of whichever holder is active. Every view switch raises
 * OnSizeChanged, so a host listening through the scroll-view interface can lay it out again.
 */
using System.Collections.Generic;
using System;
using CyroRia.Inventory;
using CyroRia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

namespace CyroRia.MainMenu
{
    public class S_MM_RunHistoryElement : MonoBehaviour, IScrollViewElement
    {
        [SerializeField] private RectTransform _rectTransform;

        [Header("Buttons")]
        [SerializeField] private Button _toggleSimpleViewButton;
        [SerializeField] private Button _toggleDetailedViewButton;

        [Header("Simple View")]
        [SerializeField] private RectTransform _simpleViewHolder;
        [SerializeField] private TextMeshProUGUI _statusText;
        [SerializeField] private TextMeshProUGUI _classText;
        [SerializeField] private TextMeshProUGUI _dateSimpleText;

        [Header("Detailed View")]
        [SerializeField] private RectTransform _detailedViewHolder;

        [Header("Run Info Elements")]
        [SerializeField] private TextMeshProUGUI _dateText;
        [SerializeField] private TextMeshProUGUI _characterNameText;
        [SerializeField] private TextMeshProUGUI _characterClassText;
        [SerializeField] private TextMeshProUGUI _characterLevelText;
        [SerializeField] private TextMeshProUGUI _characterXPText;
        [SerializeField] private TextMeshProUGUI _characterCurrentLevelText;
        [SerializeField] private TextMeshProUGUI _characterNextLevelText;
        [SerializeField] private RectTransform _xpBar;
        [SerializeField] private RectTransform _xpBarFlare;
        [SerializeField] private TextMeshProUGUI _runTime;
        [SerializeField] private TextMeshProUGUI _bestTime;
        [SerializeField] private TextMeshProUGUI _enemiesSlain;
        [SerializeField] private TextMeshProUGUI _totalXP;
        [SerializeField] private TextMeshProUGUI _attemptNumber;

        [Header("Weapons")]
        [SerializeField] private S_UI_SkillIcon _attackIcon;
        [SerializeField] private TextMeshProUGUI _attackKillCount;
        [SerializeField] private TextMeshProUGUI _attackDamageDone;

        [Header("Skills")]
        [SerializeField] private S_UI_RunHistorySkillCard[] _skillCards;
        [SerializeField] private GameObject _skillRow1;
        [SerializeField] private GameObject _skillRow2;
        [SerializeField] private GameObject _skillRow3;

        [Header("Banner")]
        [SerializeField] private GameObject _victoryText;
        [SerializeField] private GameObject _defeatText;
        [SerializeField] private Image _bannerBackground;
        [SerializeField] private Image _bannerGradient;
        [SerializeField] private Color _bannerVictoryColor;
        [SerializeField] private Color _bannerDefeatColor;
        [SerializeField] private Color _bannerVictoryGradientColor;
        [SerializeField] private Color _bannerDefeatGradientColor;

        /// <summary>
        /// Selects which holder Width and Height read. It starts as Simple, the enum's first
        /// member, until SetViewState runs.
        /// </summary>
        private ViewState _state;

        private UnityEvent _onEnabled = new UnityEvent();
        private UnityEvent _onDisabled = new UnityEvent();
        private UnityEvent _onSizeChanged = new UnityEvent();

        // Interface properties.
        public GameObject GameObject => gameObject;

        public RectTransform RectTransform => _rectTransform;

        public UnityEvent OnEnabled => _onEnabled;

        public UnityEvent OnDisabled => _onDisabled;

        public UnityEvent OnSizeChanged => _onSizeChanged;

        /// <summary>
        /// The getter reads the active holder's width. The setter widens the element and both
        /// holders together, so toggling later never exposes a holder of a different width.
        /// </summary>
        public float Width
        {
            get
            {
                switch (_state)
                {
                    case ViewState.Simple:
                        return _simpleViewHolder.sizeDelta.x;
                    case ViewState.Detailed:
                        return _detailedViewHolder.sizeDelta.x;
                }
                return 0;
            }
            set
            {
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);
                _simpleViewHolder.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);
                _detailedViewHolder.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);
            }
        }

        /// <summary>
        /// The getter follows the active holder. The holders' own heights come from their layout,
        /// and for the detailed view from the row count in InitDetailedView.
        /// </summary>
        public float Height
        {
            get
            {
                switch (_state)
                {
                    case ViewState.Simple:
                        return _simpleViewHolder.sizeDelta.y;
                    case ViewState.Detailed:
                        return _detailedViewHolder.sizeDelta.y;
                }
                return 0;
            }
            // This writes the vertical axis of the element's own rect.
            set
            {
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value);
            }
        }

        /// <summary>
        /// Resets to the compact view whenever the object is reactivated. SetViewState raises
        /// OnSizeChanged before OnEnabled is invoked.
        /// </summary>
        void OnEnable()
        {
            SetViewState(ViewState.Simple);
            _onEnabled.Invoke();
        }

        void OnDisable()
        {
            _onDisabled.Invoke();
        }

        /// <summary>
        /// Existing listeners are cleared first because the same element can be initialised again.
        /// Without that, each click would run the toggle twice and cancel itself out. Both buttons
        /// share one handler, since each is only reachable in its own view.
        /// </summary>
        public void Init(S_RunData runData)
        {
            _toggleSimpleViewButton.onClick.RemoveAllListeners();
            _toggleDetailedViewButton.onClick.RemoveAllListeners();
            _toggleSimpleViewButton.onClick.AddListener(OnToggleViewButtonClicked);
            _toggleDetailedViewButton.onClick.AddListener(OnToggleViewButtonClicked);
            InitSimpleView(runData);
            InitDetailedView(runData);
            SetViewState(ViewState.Simple);
        }
        private void InitSimpleView(S_RunData runData)
        {
            _statusText.text = runData.Victory ? LocalizationManager.GetTranslation("RareItemPrefix_Victory") : LocalizationManager.GetTranslation("UI/Defeat");
            _classText.text = runData.CharacterClass;
            _dateSimpleText.text = runData.RunDate;
        }

        private void InitDetailedView(S_RunData runData)
        {
            // Controls victory or defeat on the top banner.
            _victoryText.SetActive(runData.Victory);
            _defeatText.SetActive(!runData.Victory);
            if (runData.Victory)
            {
                _bannerBackground.color = _bannerVictoryColor;
                _bannerGradient.color = _bannerVictoryGradientColor;
            }
            else
            {
                _bannerBackground.color = _bannerDefeatColor;
                _bannerGradient.color = _bannerDefeatGradientColor;
            }

            // Sets date and character info on the top of the view.
            _dateText.text = runData.RunDate;
            // A failed parse leaves 0. A missing or zero level-up target falls back to 10 so the
            // division below never divides by zero. For example, XP "7" with an empty target gives
            // 7 / 10 xp and a bar at 0.7.
            int.TryParse(runData.CharacterLevel, out int characterLevel);
            int.TryParse(runData.CharacterXP, out int characterXP);
            int.TryParse(runData.XPToLevelUp, out int levelUpXP);
            if (levelUpXP == 0)
            {
                levelUpXP = 10;
            }
            _characterNameText.text = runData.CharacterName;
            _characterClassText.text = runData.CharacterClass;
            _characterLevelText.text = "Level " + characterLevel.ToString();
            _characterCurrentLevelText.text = characterLevel.ToString();
            _characterNextLevelText.text = (characterLevel + 1).ToString();
            // Shows the raw CharacterXP string rather than the parsed number, so unparsable text
            // still appears as written.
            _characterXPText.text = runData.CharacterXP + " / " + levelUpXP.ToString() + " xp";

            // Controls the XP Bar at the top of the view.
            float xpProgress = (float)characterXP / (float)levelUpXP;
            // The bar grows by horizontal scale, so 250 of 1000 XP gives an x scale of 0.25.
            _xpBar.localScale = new Vector3(xpProgress, 1, 1);
            if (xpProgress > 0)
            {
                _xpBarFlare.gameObject.SetActive(true);
                // The flare gets the inverse of the progress, so 0.25 gives 4. If it is nested
                // under the bar, this keeps its net width unchanged. Zero progress hides it
                // instead, which also avoids dividing by zero.
                _xpBarFlare.localScale = new Vector3(1 / xpProgress, 1, 1);
            }
            else
            {
                _xpBarFlare.gameObject.SetActive(false);
            }

            // Sets information on the left side of the view.
            _runTime.text = runData.RunTime;
            // The best time comes from the current profile, not from this run. Its seconds are
            // formatted as minutes, seconds and hundredths, so 125.5 becomes "2:05.50".
            TimeSpan time = TimeSpan.FromSeconds(S_AccountManager.GetCurrentProfile().BestRunTime);
            string bestRunTime = time.ToString("m\\:ss\\.ff");
            _bestTime.text = bestRunTime;
            _enemiesSlain.text = runData.EnemiesSlain;
            _totalXP.text = runData.TotalXP;
            _attemptNumber.text = runData.TotalCrossings;
 
            // Sets all weapon usage information.
            _attackIcon.SetSprite(S_ItemGenerator.GetItemSprite(runData.LastEquippedWeapon));
            _attackDamageDone.text = runData.AttackDamageDone;
            _attackKillCount.text = runData.AttackKillCount;

            // Sets information for all skills from the past run.
            List<S_RunSkillData> skills = runData.Skills;
            // Rows two and three are hidden and the height is reset to one row first. A
            // re-initialised element therefore never keeps the extra rows of an earlier run.
            _skillRow2.SetActive(false);
            _skillRow3.SetActive(false);
            _detailedViewHolder.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 537);
            for (int i = 0; i < _skillCards.Length; i++)
            {
                if (i < skills.Count)
                {
                    // Cards 0–1 fill row one, 2–4 row two and 5 onward row three. Each extra row
                    // adds 110 to the holder height. For example, 4 skills show row two at height
                    // 647, and cards from index 4 up are hidden.
                    if (i == 2) // Show second row.
                    {
                        _skillRow2.SetActive(true);
                        _detailedViewHolder.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 647);
                    }
                    if (i == 5) // Show third row.
                    {
                        _skillRow3.SetActive(true);
                        _detailedViewHolder.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 757);
                    }
                    _skillCards[i].gameObject.SetActive(true);
                    _skillCards[i].Init(skills[i]);
                }
                else
                {
                    _skillCards[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Activates exactly one holder. OnSizeChanged fires on every call, even when the state
        /// does not change, so listeners always re-read the size.
        /// </summary>
        private void SetViewState(ViewState state)
        {
            _state = state;
            _simpleViewHolder.gameObject.SetActive(state == ViewState.Simple);
            _detailedViewHolder.gameObject.SetActive(state == ViewState.Detailed);
            _onSizeChanged.Invoke();
        }

        /// <summary>
        /// Flips between the two states, whichever button raised the click.
        /// </summary>
        private void OnToggleViewButtonClicked()
        {
            switch (_state)
            {
                case ViewState.Simple:
                    SetViewState(ViewState.Detailed);
                    break;
                case ViewState.Detailed:
                    SetViewState(ViewState.Simple);
                    break;
            }
        }

        /// <summary>
        /// Simple is listed first, so it is the default value of _state.
        /// </summary>
        enum ViewState
        {
            Simple,
            Detailed,
        }
    }
}
