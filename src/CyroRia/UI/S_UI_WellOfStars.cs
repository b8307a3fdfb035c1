/*
 * Screen for the star perk tree. Init collects every S_UI_StarPerk under the perks holder,
 * subscribes to their events, spawns the globe camera and hooks device changes and pause-menu
 * input. Show and Hide fade the holder and turn the globe camera on or off, and Show also
 * refreshes the counter, every perk's visuals and its links. With a gamepad, Update turns stick
 * pushes into jumps between perks chosen by GamepadNavigate and eases the scroll view onto the new
 * perk over SNAP_TIME. Clicking a perk or resetting while the player is away from the well plays a
 * ping animation, and a reset away from the well does nothing else.
 */
using CyroRia.PlayerInput;
using CyroRia.Stars;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_WellOfStars : MonoBehaviour, IIngameMenuScreen
    {
        private const float PERKS_DISTANCE = 100f;
        /// <summary>
        /// Set in Init and read by Showing, so Showing throws a NullReferenceException before any
        /// Init has run.
        /// </summary>
        private static S_UI_WellOfStars instance;

        [SerializeField] private S_UI_FadeInOut _holder;
        [SerializeField] private GameObject _visitWellLabel;
        [SerializeField] private GameObject _perkPrefab;
        [SerializeField] private GameObject _linkPrefab;
        [SerializeField] private RectTransform _perksHolder;
        [SerializeField] private TextMeshProUGUI _allocatedCounter;
        [SerializeField] private ScrollRect _mainScrollRect;
        [SerializeField] private GameObject _starsCamPrefab;
        [SerializeField] private RawImage _backgroundImage;
        [SerializeField] private GameObject _gamepadControls;
        [SerializeField] private GameObject _allocateButton;
        [SerializeField] private GameObject _resetAllButton;
        [SerializeField] private Animator _ping;

        private bool _visible;
        private S_UI_StarPerk[] _perkDisplays;
        private S_UI_StarPerk _selectedPerk;
        private S_StarsGlobeCam _globeCam;

        /// <summary>
        /// A push counts once the stick passes 0.5 and re-arms only after it drops below 0.35, so
        /// one held push moves the selection once.
        /// </summary>
        private const float SNAP_NAVIGATE_ACTIVATE_THRESHOLD = 0.5f;
        private const float SNAP_NAVIGATE_CLEAR_THRESHOLD = 0.35f;
        /// <summary>
        /// The base search radius in anchored-position units; GamepadNavigate widens it in steps of
        /// this size.
        /// </summary>
        private const float ALLOWED_SNAP_DISTANCE = 150f;
        /// <summary>
        /// Seconds taken by the scroll ease toward a newly selected perk; it also scales the
        /// free-scroll speed in Update.
        /// </summary>
        private const float SNAP_TIME = 0.2f;

        private bool _navigateThresholdPassed;
        private float _snapTimer;
        private Vector2 _startSnapPosition;
        private Vector2 _endSnapPosition;
        public Vector2 _currentSnapPos;

        public bool Visible
        {
            get { return _visible; }
        }

        public static bool Showing
        {
            get { return instance.Visible; }
        }

        public void Init()
        {
            instance = this;
            // Perks are gathered once, so perks added under the holder later are not tracked.
            _perkDisplays = _perksHolder.GetComponentsInChildren<S_UI_StarPerk>();
            for (int i = 0; i < _perkDisplays.Length; i++)
            {
                S_UI_StarPerk perk = _perkDisplays[i];
                perk.OnStatusChanged.AddListener(OnPerkStatusChanged);
                // OnFocus is replaced with a new event before the listener is added, which drops
                // any listener registered on it earlier.
                perk.OnFocus = new UnityEvent<S_UI_StarPerk>();
                perk.OnFocus.AddListener(OnPerkFocus);
                perk.OnPerkClicked.AddListener(() =>
                {
                    // Away from the well, a perk click also fires the ping trigger.
                    if (!S_WellOfStars.PlayerAtTheWell)
                        _ping.SetTrigger("Ping");
                });
            }

            _globeCam = Instantiate(_starsCamPrefab).GetComponent<S_StarsGlobeCam>();
            _globeCam.Init(_mainScrollRect, _backgroundImage);

            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            // Applied once right away so the controls match the device already in use.
            UpdateUI(S_InputManager.CurrentDevice);

            S_InputManager.PauseMenuContext.Confirm.performed += OnGamepadConfirm;
            S_InputManager.PauseMenuContext.Toggle.performed += OnToggle;
        }

        /// <summary>
        /// The input actions and the OnDeviceChanged listener added in Init are unhooked here.
        /// </summary>
        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
            S_InputManager.PauseMenuContext.Confirm.performed -= OnGamepadConfirm;
            S_InputManager.PauseMenuContext.Toggle.performed -= OnToggle;
        }

        private void Update()
        {
            _currentSnapPos = _mainScrollRect.normalizedPosition;
            // Stick navigation, scrolling and snapping run only while shown and on a gamepad.
            if (!_visible || S_InputManager.CurrentDevice != Device.GamePad)
                return;

            Vector2 navigate = S_InputManager.PauseMenuContext.SnapNavigate.ReadValue<Vector2>();
            // With the stick at 0.6, one navigation happens; holding at 0.4 does nothing more;
            // dropping to 0.3 re-arms it.
            if (!_navigateThresholdPassed && navigate.magnitude > SNAP_NAVIGATE_ACTIVATE_THRESHOLD)
            {
                _navigateThresholdPassed = true;
                GamepadNavigate(navigate);
            }
            else if (_navigateThresholdPassed && navigate.magnitude < SNAP_NAVIGATE_CLEAR_THRESHOLD)
            {
                _navigateThresholdPassed = false;
            }

            Vector2 scroll = S_InputManager.PauseMenuContext.ScrollMenus.ReadValue<Vector2>();
            // With ScrollMenus at 1, the view moves 0.2 of its normalized range per second; while
            // a snap is running, the lerp below overwrites this.
            _mainScrollRect.normalizedPosition += scroll * Time.unscaledDeltaTime * SNAP_TIME;

            if (_snapTimer > 0f && _selectedPerk != null)
            {
                _snapTimer -= Time.unscaledDeltaTime;
                if (_snapTimer <= 0f)
                    _snapTimer = 0f;
                // Progress is 1 - timer / SNAP_TIME, so 0.1 s into a 0.2 s snap gives 0.5 before
                // easing. Clamping the timer to 0 makes the last frame use progress 1.
                _mainScrollRect.normalizedPosition = Vector2.Lerp(_startSnapPosition, _endSnapPosition, MathfHelper.SquareEaseInOut(1f - _snapTimer / SNAP_TIME));
            }
        }

        private void UpdateUI(Device currentDevice)
        {
            // Keyboard drops the gamepad selection. Gamepad selects the first perk when none is
            // selected, so the perk list must not be empty.
            if (currentDevice == Device.Keyboard)
            {
                if (_selectedPerk != null)
                {
                    _selectedPerk.OnMouseLostFocus();
                    _selectedPerk = null;
                }
            }
            else if (currentDevice == Device.GamePad)
            {
                if (_selectedPerk == null)
                    _selectedPerk = _perkDisplays[0];
                _selectedPerk.OnMouseHovered();
            }

            _gamepadControls.SetActive(currentDevice == Device.GamePad);
            // Being at the well can change between visits, which is why Show calls this again.
            _allocateButton.SetActive(S_WellOfStars.PlayerAtTheWell);
        }

        private void OnPerkFocus(S_UI_StarPerk perkDisplay)
        {
            _selectedPerk = perkDisplay;
        }

        private void GamepadNavigate(Vector2 direction)
        {
            // With nothing selected, the first push only selects the first perk and does not snap.
            if (_selectedPerk == null)
            {
                _selectedPerk = _perkDisplays[0];
                _selectedPerk.OnMouseHovered();
                return;
            }

            S_UI_StarPerk bestPerk = null;
            // The radius grows 150, 300, 450, 600, 750 until a candidate is found; 900 fails the <
            // 765 test, so there are at most five passes.
            for (float maxDistance = ALLOWED_SNAP_DISTANCE; bestPerk == null && maxDistance < 765f; maxDistance += ALLOWED_SNAP_DISTANCE)
            {
                float bestScore = float.MaxValue;
                for (int i = 0; i < _perkDisplays.Length; i++)
                {
                    S_UI_StarPerk perk = _perkDisplays[i];
                    if (perk == _selectedPerk)
                        continue;

                    float distance = Vector2.Distance(perk.RT.anchoredPosition, _selectedPerk.RT.anchoredPosition);
                    // A perk linked to the selected one passes at any distance.
                    if (distance > maxDistance && !perk.ConnectedToPerk(_selectedPerk))
                        continue;

                    float angle = Vector2.Angle(direction, perk.RT.anchoredPosition - _selectedPerk.RT.anchoredPosition);
                    // Only perks within 45 degrees of the stick direction are candidates.
                    if (angle > 45f)
                        continue;

                    // The score favours perks that are both aligned and close: 0° at 200 scores
                    // 9000, while 30° at 100 scores 7500 and wins.
                    float score = (angle + 45f) * distance;
                    // The second test divides this perk's distance by the current best score: with
                    // bestScore 9000, a perk at 100 gives about 0.011 and passes.
                    if (score < bestScore && (bestPerk == null || distance / bestScore <= 1.5f))
                    {
                        bestScore = score;
                        bestPerk = perk;
                    }
                }
            }

            if (bestPerk != null)
            {
                _selectedPerk.OnLostFocus();
                _selectedPerk = bestPerk;
                _selectedPerk.OnHovered();
                // Starts the snap that Update runs, from the current scroll position to the target
                // below.
                _snapTimer = SNAP_TIME;
                _startSnapPosition = _mainScrollRect.normalizedPosition;
                // Half the holder size is added and the sum is divided by the width for both axes.
                // With a 2000×2000 holder, a perk at (500, -500) maps to (0.75, 0.25).
                _endSnapPosition = (_selectedPerk.RT.anchoredPosition + _perksHolder.rect.size / 2f) / _perksHolder.rect.width;
            }
        }

        private void OnGamepadConfirm(InputAction.CallbackContext context)
        {
            // The input actions fire while hidden too, so each handler checks _visible first.
            if (!_visible)
                return;
            if (S_InputManager.CurrentDevice != Device.GamePad)
                return;
            if (_selectedPerk != null)
                _selectedPerk.OnClicked();
        }

        private void OnToggle(InputAction.CallbackContext context)
        {
            if (!_visible)
                return;
            // The Toggle action triggers a full reset, which still requires the player to be at
            // the well.
            ResetAll();
        }

        public void Show()
        {
            // Repeated Show calls are ignored, so the refresh below runs once per opening.
            if (_visible)
                return;

            _visible = true;
            _holder.FadeIn();
            _visitWellLabel.SetActive(!S_WellOfStars.PlayerAtTheWell);
            _resetAllButton.SetActive(S_WellOfStars.PlayerAtTheWell);
            // {0} is the character's allocated star count and {1} is the held StrayStar currency.
            _allocatedCounter.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("Perks/AllocatedCounter"), S_AccountManager.GetCountAllocatedStarsForCharacter(), S_AccountManager.GetCurrencyAmount(CurrencyType.StrayStar));

            // The visuals are updated in a separate pass before the connections pass, so every
            // perk's visuals are current when the links are updated.
            for (int i = 0; i < _perkDisplays.Length; i++)
                _perkDisplays[i].UpdatePerkVisuals();
            for (int i = 0; i < _perkDisplays.Length; i++)
                _perkDisplays[i].UpdateConnections();

            _globeCam.Enable();
            UpdateUI(S_InputManager.CurrentDevice);
        }

        public void Hide()
        {
            if (!_visible)
                return;

            _visible = false;
            // The gamepad selection is kept, so the next Show resumes on the same perk.
            _holder.FadeOut();
            _globeCam.Disable();
        }

        private void OnPerkStatusChanged()
        {
            _allocatedCounter.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("Perks/AllocatedCounter"), S_AccountManager.GetCountAllocatedStarsForCharacter(), S_AccountManager.GetCurrencyAmount(CurrencyType.StrayStar));
        }

        public void ResetAll()
        {
            if (!S_WellOfStars.PlayerAtTheWell)
            {
                _ping.SetTrigger("Ping");
                return;
            }

            // After the reset, the visual pass runs both before and after the connections pass,
            // and then the counter is refreshed.
            S_AccountManager.ResetAllPerks();
            for (int i = 0; i < _perkDisplays.Length; i++)
                _perkDisplays[i].UpdatePerkVisuals();
            for (int i = 0; i < _perkDisplays.Length; i++)
                _perkDisplays[i].UpdateConnections();
            for (int i = 0; i < _perkDisplays.Length; i++)
                _perkDisplays[i].UpdatePerkVisuals();
            OnPerkStatusChanged();
        }
    }
}
