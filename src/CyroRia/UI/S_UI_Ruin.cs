/*
 * Runs the ruin level selection window. Init caps the usable level at the account's maximum and at
 * MAX_IMPLEMENTED_RUIN, colours the level rows, marks completed bonus pickups and hides rows above
 * the cap. Show and Hide pair up to add and remove input handlers and to switch the input context.
 * Moving the slider clamps the value, stores it on the account and recolours the rows. Closing
 * notifies both OnWindowClosed and the world manager. Init does nothing unless the ThreadsOfFate
 * prophecy card is completed.
 */
using System.Linq;
using I2.Loc;
using CyroRia.PlayerInput;
using CyroRia.World;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.UI
{
    public class S_UI_Ruin : MonoBehaviour
    {
        private const int MAX_IMPLEMENTED_RUIN = 5;
        /// <summary>
        /// Read from the account on every access, so it reflects SetRuinLevel straight away.
        /// </summary>
        int _selectedRuinLevel { get { return S_AccountManager.GetSelectedRuinLevel(); } }
        [SerializeField] S_UI_FadeInOut _holder;
        [SerializeField] RectTransform _mainRect;
        [Space]
        [SerializeField] S_MM_Slider ruinLevelSlider;
        [Space]
        [SerializeField] private TextMeshProUGUI[] ruinLevelsText;
        [SerializeField] private TextMeshProUGUI[] ruinPlayerBonusLevelsText;
        [SerializeField] Color availableRuinLevelColor;
        [SerializeField] Color availableRuinPlayerLevelColor;
        [SerializeField] Color unavailableRuinColor;
        [SerializeField] Color hiddenColor;
        /// <summary>
        /// The lower of the account's maximum and MAX_IMPLEMENTED_RUIN: an account maximum of 8
        /// gives 5.
        /// </summary>
        int _maxRuinLevel;

        public UnityEvent OnWindowClosed;

        public void Init()
        {
            if (!S_AccountManager.IsProphecyCardCompleted(ProphecyCardType.ThreadsOfFate))
                return;

            _maxRuinLevel = Mathf.Min(S_AccountManager.GetMaxRuinLevel(),MAX_IMPLEMENTED_RUIN);
            // A new UnityEvent here drops any listeners added before Init.
            OnWindowClosed = new UnityEvent();
            CheckRuinList();
            AddPlayerBonusCheckbox();
            HideUnavailableRuinLevels();
        }

        public void Show()
        {
            AddInput();
            ruinLevelSlider.OnChanged.AddListener(OnRuinLevelChanged);

            _holder.FadeIn();
            // Restores the slider to the level stored on the account.
            ruinLevelSlider.SetValue(_selectedRuinLevel);
            S_InputManager.SwitchContext(InputContext.Ruin);
            ruinLevelSlider.Slider.Select();
        }

        /// <summary>
        /// OnWindowClosed fires before the fade and the context switch; the world manager is told
        /// last, after input is removed.
        /// </summary>
        public void Hide()
        {
            OnWindowClosed.Invoke();
            _holder.FadeOut();
            S_InputManager.SwitchContext(InputContext.Ingame);
            RemoveInput();
            S_WorldManager.OnRuinLevelChanged.Invoke();
        }

        public void AddInput()
        {
            S_InputManager.RuinContext.Close.performed += OnClose;
            S_InputManager.RuinContext.UpButton.performed += OnButtonUp;
            S_InputManager.RuinContext.DownButton.performed += OnButtonDown;
            
        }

        public void RemoveInput()
        {
            S_InputManager.RuinContext.Close.performed -= OnClose;
            S_InputManager.RuinContext.UpButton.performed -= OnButtonUp;
            S_InputManager.RuinContext.DownButton.performed -= OnButtonDown;
        }

        void OnClose(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Hide();
        }

        void OnButtonUp(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
        }

        void OnButtonDown(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
        }

        private void OnRuinLevelChanged(int level)
        {
            // With a cap of 3, a slider move to 4 becomes 3 and is pushed back to the slider; a
            // level equal to the cap takes the same path.
            if(level >= _maxRuinLevel || level >= MAX_IMPLEMENTED_RUIN)
            {
                level = Mathf.Min(_maxRuinLevel,MAX_IMPLEMENTED_RUIN);
                ruinLevelSlider.SetValue(level);
            }

            S_AccountManager.SetRuinLevel(level);
            CheckRuinList();
        }

        private void CheckRuinList()
        {
            // Rows up to the cap are coloured available when at or below the selected level and
            // unavailable above it; rows past the cap are left to HideUnavailableRuinLevels. With
            // a cap of 3, level 2 selected and 6 rows, rows 1 and 2 are available, row 3
            // unavailable, and rows 4 and 5 hidden.
            for(int i = 1; i < ruinLevelsText.Length; i++)
            {
                if(i <= _maxRuinLevel)
                {
                    if(i <= _selectedRuinLevel)
                    {
                        ruinLevelsText[i].color = availableRuinLevelColor;
                        ruinPlayerBonusLevelsText[i].color = availableRuinPlayerLevelColor; 
                    }
                    else
                    {
                        ruinLevelsText[i].color = unavailableRuinColor;
                        ruinPlayerBonusLevelsText[i].color = unavailableRuinColor; 
                    }
                }
            }
        }

        private void AddPlayerBonusCheckbox()
        {
            for(int i = 1; i < ruinLevelsText.Length; i++)
            {
                if(i > _maxRuinLevel)
                    break;
                
                if(S_RunManager.IsRuinLevelPickupCompleted(i))
                {
                    // Appends a TextMeshPro sprite tag; each call appends again, so the row would
                    // gain a second checkbox if this ran twice.
                    ruinPlayerBonusLevelsText[i].text += " <sprite name=checkboxchecked>";
                }
            }
        }

        private void HideUnavailableRuinLevels()
        {            
            // Starts just past the cap, so with a cap equal to the last index nothing is hidden.
            for(int i = _maxRuinLevel+1; i < ruinLevelsText.Length; i++)
            {
                ruinLevelsText[i].text = "???";
                ruinLevelsText[i].color = hiddenColor;
                ruinPlayerBonusLevelsText[i].text = "???";
                ruinPlayerBonusLevelsText[i].color = hiddenColor;
            }
        }

        public bool Visible { get { return _holder.Visible; } }
    }
}
