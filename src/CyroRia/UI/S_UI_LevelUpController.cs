/*
 * Runs the reward panel that appears on level-up, on a Verdal choice, when a skill is removed in
 * the shop, and when a random skill is granted. It builds one card per offered skill and binds the
 * reward input context. Each offer is reported through UnityEvents. A private state value decides
 * which button holders are active, which input actions are bound, and what confirming does. Show
 * rebinds input each time it runs, while Hide fades the panel out and records whether the reward
 * queue should advance. OnHidden is registered with the fade in Init and fires the matching event
 * once the fade ends, so Init must run before any display call.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using CyroRia.Characters;
using CyroRia.PlayerInput;
using CyroRia.Skills;
using CyroRia.World;
using CyroRia.Console;
using CyroRia.Stats;

namespace CyroRia.UI
{
    /// <summary>
    /// Each offer is shown through ShowLevelUpDisplay, ShowVerdalDisplay or
    /// ShowSkillDisplayWithAction. A pick is finished through ConfirmSelection, Cancel or
    /// ForceQuit, either called directly or reached through the bound input handlers.
    /// </summary>
    public class S_UI_LevelUpController : MonoBehaviour
    {
        /// <summary>
        /// Fade controller for the panel; its hide callback drives OnHidden, and its Visible flag
        /// gates the stats toggle key.
        /// </summary>
        [SerializeField] private S_UI_FadeInOut holder;
        [Header("Choosing Skills"), SerializeField] private GameObject choosingSkillsButtonsHolder;
        [SerializeField] private GameObject confirmSelectionButton;        

        [Space]
        [SerializeField] private GameObject rerollButton;
        [SerializeField] private GameObject banishButton;
        [SerializeField] private TextMeshProUGUI rerollsRemaining;
        [SerializeField] private CanvasGroup rerollsCG;
        [SerializeField] private TextMeshProUGUI banishesRemaining;
        [SerializeField] private CanvasGroup banishesCG;

        [Header("Banishing Skills"), SerializeField] private GameObject banishingSkillsButtonsHolder;
        [SerializeField] private GameObject banishingHolder;
        [SerializeField] private GameObject banishConfirmButton;

        [Header("Removing Skills"), SerializeField] private GameObject removingSkillsButtonsHolder;
        [SerializeField] private GameObject removingHolder;
        [SerializeField] private GameObject removeConfirmButton;

        [Header("Random Skills"), SerializeField] private GameObject gettingRandomSkillsButtonsHolder;


        [SerializeField] private GameObject skillPrefab;

        [SerializeField] private RectTransform skillHolder;

        /// <summary>
        /// The cards currently spawned, added in instantiate order. Banishing removes entries, so a
        /// list position can differ from a card's SkillIndex, which is why lookups compare
        /// SkillIndex instead of indexing the list.
        /// </summary>
        [SerializeField] private List<S_UI_DetailedSkillDescription> _skillsAvailable;

        public UnityEvent<S_SkillInstance> OnSkillConfirmed;

        /// <summary>
        /// Selects the bindings, the active holders and the branch ConfirmSelection takes; the last
        /// two states count as shop actions.
        /// </summary>
        private enum LevelUpState
        {
            ChoosingSkills,
            BanishingSkills,
            RemovingSkills,
            GettingRandomSkills
        }

        private S_UI_DetailedSkillDescription _selectedSkill;

        /// <summary>
        /// Holds -1 when no card is selected, and is set to that by ShowSkillsSelection and
        /// DeselectAll.
        /// </summary>
        private int _selectedSkillIndex;

        private LevelUpState _state;

        /// <summary>
        /// Set true once the cards are built, and cleared when a confirm, cancel or force quit
        /// begins hiding, so a second confirm during the fade-out does nothing.
        /// </summary>
        private bool _awaitsInput;

        public UnityEvent OnShown;
        public UnityEvent OnSkillRewardChosen;
        public UnityEvent OnHiddenWithoutClearingQueue;
        public UnityEvent OnShowStats;

        private bool _visible;
        public bool PerformingShopActions => _state == LevelUpState.RemovingSkills || _state == LevelUpState.GettingRandomSkills;
        public bool Visible => _visible;
        /// <summary>
        /// Written by Hide and read later by OnHidden when the fade finishes, deciding which
        /// completion event fires.
        /// </summary>
        private bool _shouldClearQueue;

        /// <summary>
        /// Source of the current cards in the choosing state: at most one of these two is set, and
        /// PerformReroll rebuilds from whichever is non-null.
        /// </summary>
        private S_LevelUp _levelUp;
        private S_VerdalChoice _verdalChoice;

        /// <summary>
        /// Prepares the list and events; it must be called before any display method or the fade's
        /// hide callback is never wired.
        /// </summary>
        public void Init()
        {
            if (_skillsAvailable == null)
            {
                _skillsAvailable = new List<S_UI_DetailedSkillDescription>();
            }
            // These four events are replaced with new instances, so listeners added to them before
            // Init are dropped; OnShown is left as serialized.
            OnShowStats = new UnityEvent();
            OnSkillConfirmed = new UnityEvent<S_SkillInstance>();
            OnSkillRewardChosen = new UnityEvent();
            OnHiddenWithoutClearingQueue = new UnityEvent();
            holder.AddOnHideListener(OnHidden);
        }

        /// <summary>
        /// Makes the panel visible and switches to the rewards input context. It then shows only
        /// the holders for the current state, rebinds handlers for that state and clears any
        /// selection. Banish and CancelBanishing call it again without rebuilding the cards.
        /// </summary>
        private void Show()
        {
            holder.FadeIn();
            _visible = true;
            S_InputManager.SwitchContext(InputContext.IngameRewards);
            banishingHolder.SetActive(_state == LevelUpState.BanishingSkills);
            removingHolder.SetActive(_state == LevelUpState.RemovingSkills);
            choosingSkillsButtonsHolder.SetActive(_state == LevelUpState.ChoosingSkills);
            banishingSkillsButtonsHolder.SetActive(_state == LevelUpState.BanishingSkills);
            removingSkillsButtonsHolder.SetActive(_state == LevelUpState.RemovingSkills);
            gettingRandomSkillsButtonsHolder.SetActive(_state == LevelUpState.GettingRandomSkills);
            // Clearing every binding first keeps repeated Show calls, such as toggling banish
            // mode, from subscribing the same handler twice.
            UnbindInput();
            switch(_state)
            {
                case LevelUpState.ChoosingSkills:                   
                    S_InputManager.IngameRewardsContext.Selection1.performed += FirstOptionCommand;
                    S_InputManager.IngameRewardsContext.Selection2.performed += SecondOptionCommand;
                    S_InputManager.IngameRewardsContext.Selection3.performed += ThirdOptionCommand;
                    S_InputManager.IngameRewardsContext.Selection4.performed += FourthOptionCommand;
                    S_InputManager.IngameRewardsContext.Reroll.performed += OnRerollCommand;
                    S_InputManager.IngameRewardsContext.Banish.performed += OnBanishCommand;                
                    confirmSelectionButton.SetActive(false);
                    UpdateCounters();
                    break;
                case LevelUpState.BanishingSkills:
                    S_InputManager.IngameRewardsContext.Selection1.performed += FirstOptionCommand;
                    S_InputManager.IngameRewardsContext.Selection2.performed += SecondOptionCommand;
                    S_InputManager.IngameRewardsContext.Selection3.performed += ThirdOptionCommand;
                    S_InputManager.IngameRewardsContext.Selection4.performed += FourthOptionCommand;
                    S_InputManager.IngameRewardsContext.Banish.performed += OnBanishCommand;
                    banishConfirmButton.SetActive(false);
                    break;
                // In remove mode only two cards are selectable, and the Banish action is routed to
                // ThirdOptionCommand, which cancels in this state.
                case LevelUpState.RemovingSkills:
                    S_InputManager.IngameRewardsContext.Selection1.performed += FirstOptionCommand;
                    S_InputManager.IngameRewardsContext.Selection2.performed += SecondOptionCommand;
                    S_InputManager.IngameRewardsContext.Banish.performed += ThirdOptionCommand;
                    removeConfirmButton.SetActive(false);
                    break;
                // A random grant has one card: the first selection accepts it and the second
                // declines it through SecondOptionCommand.
                case LevelUpState.GettingRandomSkills:
                    S_InputManager.IngameRewardsContext.Selection1.performed += FirstOptionCommand;
                    S_InputManager.IngameRewardsContext.Selection2.performed += SecondOptionCommand;
                    break;
            }
            
            S_InputManager.IngameRewardsContext.Confirm.performed += OnConfirm;
            S_InputManager.IngameRewardsContext.StatsAndSkills.performed += ToggleStatsAndSkillsKey;
            S_InputManager.IngameRewardsContext.Cancel.performed += CancelCommand;           
            // Runs after binding, so entering or leaving banish mode always drops the previous
            // selection and hides the confirm buttons.
            DeselectAll();
        }

        /// <summary>
        /// Starts the fade-out and stops input at once; the completion event waits for the fade to
        /// finish.
        /// </summary>
        private void Hide(bool clearQueue)
        {
            holder.FadeOut();
            UnbindInput();
            _shouldClearQueue = clearQueue;
        }

        /// <summary>
        /// Removes every handler Show can add in any state, including the remove-mode Banish
        /// mapping; removing a delegate that was never added leaves a C# event unchanged.
        /// </summary>
        private void UnbindInput()
        {
            S_InputManager.IngameRewardsContext.Selection1.performed -= FirstOptionCommand;
            S_InputManager.IngameRewardsContext.Selection2.performed -= SecondOptionCommand;
            S_InputManager.IngameRewardsContext.Selection3.performed -= ThirdOptionCommand;
            S_InputManager.IngameRewardsContext.Selection4.performed -= FourthOptionCommand;
            S_InputManager.IngameRewardsContext.Reroll.performed -= OnRerollCommand;
            S_InputManager.IngameRewardsContext.Banish.performed -= OnBanishCommand;
            S_InputManager.IngameRewardsContext.Banish.performed -= ThirdOptionCommand;
            S_InputManager.IngameRewardsContext.Confirm.performed -= OnConfirm;
            S_InputManager.IngameRewardsContext.StatsAndSkills.performed -= ToggleStatsAndSkillsKey;
            S_InputManager.IngameRewardsContext.Cancel.performed -= CancelCommand;
        }

        /// <summary>
        /// Closes the panel without advancing the reward queue. It is ignored while the panel is
        /// hidden or once a confirm has started.
        /// </summary>
        public void Cancel()
        {
            if (!Visible || !_awaitsInput)
            {
                return;
            }
            if (_state == LevelUpState.GettingRandomSkills)
            {
                // A declined random skill plays its end animation with false, the same flag used
                // for cards that were not picked.
                _skillsAvailable[0].PlayEndAnimation(false);
            }
            _awaitsInput = false;
            Hide(false);
        }

        /// <summary>
        /// Called by the fade holder when the fade-out completes: a finished reward advances the
        /// queue, while a cancel or shop action only reports that the panel closed.
        /// </summary>
        private void OnHidden()
        {
            _visible = false;
            if (_shouldClearQueue)
            {
                OnSkillRewardChosen.Invoke();
            }
            else
            {
                OnHiddenWithoutClearingQueue.Invoke();
            }
        }

        /// <summary>
        /// Closes a visible panel as a finished reward, so OnSkillRewardChosen fires after the fade
        /// even though nothing was picked.
        /// </summary>
        public void ForceQuit()
        {
            if (Visible)
            {
                _awaitsInput = false;
                Hide(true);
            }
        }

        private void OnDestroy()
        {
            UnbindInput();
        }

        /// <summary>
        /// The Amount values decide whether each button exists at all, while the Remaining values
        /// drive the label and dimming. For example, with rerolls remaining at 0 the reroll group
        /// drops to alpha 0.4 and stops taking clicks.
        /// </summary>
        private void UpdateCounters()
        {
            S_StatsController_Player p = S_Player_Character.instance.Stats as S_StatsController_Player;
            if (p.BanishesAmount > 0)
            {
                // The banish button stays hidden while already in banish mode; pressing Banish
                // there returns to choosing instead.
                banishButton.SetActive(_state != LevelUpState.BanishingSkills);
            }
            else
            {
                banishButton.SetActive(false);
            }
            rerollButton.SetActive(p.RerollsAmount > 0);
            int r = p.RerollsRemaining;
            int b = p.BanishesRemaining;
            
            rerollsRemaining.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/AmountLeft"), r);
            banishesRemaining.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/AmountLeft"), b);
            rerollsCG.alpha = r > 0 ? 1f : 0.4f;
            banishesCG.alpha = b > 0 ? 1f : 0.4f;
            rerollsCG.interactable = r > 0;
            banishesCG.interactable = b > 0;
        }

        /// <summary>
        /// Entry for a level-up reward; it resets to choosing and forgets any Verdal source so a
        /// later reroll rebuilds from this level-up.
        /// </summary>
        public void ShowLevelUpDisplay(S_LevelUp levelUp)
        {
            _state = LevelUpState.ChoosingSkills;
            _levelUp = levelUp;
            _verdalChoice = null;
            S_SkillInstance[] skills = levelUp.GetLevelUpSkills();
            // With no skills to offer, the reward is completed at once with a null skill, and the
            // panel never opens.
            if (skills.Length == 0)
            {
                _levelUp = null;
                OnSkillConfirmed.Invoke(null);
                return;
            }
            OnShown.Invoke();
            ShowSkillsSelection(skills);
        }

        /// <summary>
        /// Remove mode lists up to the given count of the player's skills for deletion; Random
        /// delegates to GetRandomSkill; any other action does nothing.
        /// </summary>
        public void ShowSkillDisplayWithAction(int removeableSkillsCount, SkillAction action)
        {
            if (action == SkillAction.Remove)
            {
                _state = LevelUpState.RemovingSkills;
                OnShown.Invoke();
                S_SkillInstance[] skills = S_SkillsGenerator.GetRemovableSkills(removeableSkillsCount);
                ShowSkillsSelection(skills);
            }
            else if (action == SkillAction.Random)
            {
                GetRandomSkill();
            }
        }

        /// <summary>
        /// The state is set before the checks. If the player has no free slot or the pool returns
        /// None, the method returns without showing anything or firing OnShown.
        /// </summary>
        private void GetRandomSkill()
        {
            _state = LevelUpState.GettingRandomSkills;
            if (S_Player_Character.instance.Skills.RemainingSkillSlots <= 0)
            {
                return;
            }
            SkillType randomSkill = S_SkillsGenerator.GetRandomAvailableSkillFromPool();
            if (randomSkill == SkillType.None)
            {
                return;
            }
             OnShown.Invoke();
            S_SkillInstance skill = S_SkillsGenerator.CreateSkillInstanceOfTypeForPlayer(randomSkill);
            ShowSkillsSelection(new S_SkillInstance[] { skill });
        }
        

        public void ShowVerdalDisplay(S_VerdalChoice verdal)
        {
            _state = LevelUpState.ChoosingSkills;
            _levelUp = null;
            _verdalChoice = verdal;
            OnShown.Invoke();
            S_SkillInstance[] choices = verdal.GetVerdalChoices();
            ShowSkillsSelection(choices);
        }

        /// <summary>
        /// Rebuilds the card row from the given skills. The old cards are destroyed before Show
        /// runs, so the DeselectAll inside Show acts on an empty list. Each new card gets its own
        /// index and a reveal delay of index times 0.2, so the third card (index 2) waits 0.4
        /// seconds. One analytics event is reported per card shown.
        /// </summary>
        private void ShowSkillsSelection(S_SkillInstance[] skills)
        {
            if (_skillsAvailable.Count > 0)
            {
                for (int i = 0; i < _skillsAvailable.Count; i++)
                {
                    Destroy(_skillsAvailable[i].gameObject);
                }
                _skillsAvailable.Clear();
            }
            skillHolder.Clear();
            S_StatsController_Player stats = S_Player_Character.instance.Stats as S_StatsController_Player;
            Show();
            for (int i = 0; i < skills.Length; i++)
            {
                S_UI_DetailedSkillDescription sud = Instantiate(skillPrefab, skillHolder).GetComponent<S_UI_DetailedSkillDescription>();
                // The last argument marks cards in remove mode so they are built for removal
                // rather than for picking.
                sud.Init(i, skills[i], i * 0.2f, _state == LevelUpState.RemovingSkills);
                _skillsAvailable.Add(sud);
                sud.OnSkillSelected.AddListener(SelectSkill);
                CustomEvent e = new CustomEvent("SkillShown");
                e.Add("CharacterClass", S_AccountManager.GetCurrentProfile().SelectedCharacter.ToString());
                e.Add("CharacterLevel", stats.Level);
                e.Add("IsDemo", false);
                e.Add("SkillLevel", skills[i].CurrentSkillLevel);
                e.Add("SkillType", skills[i].SkillType.ToString());
                S_GameFlow.ReportEvent(e);
            }
            // The single random card cannot be selected; ConfirmSelection reads it straight from
            // index 0 instead.
            if (_state == LevelUpState.GettingRandomSkills)
            {
                _skillsAvailable[0].SetUnselectable();
            }
            // Selection is reset and input is accepted only after every card exists, so the
            // handlers never see a half-built row.
            _selectedSkillIndex = -1;
            _awaitsInput = true;
        }

        /// <summary>
        /// Ignored while the character display screen is open, so that screen's confirm does not
        /// also pick a reward.
        /// </summary>
        private void OnConfirm(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }
            ConfirmSelection();
        }

        /// <summary>
        /// Applies the confirm for the current state: grants the random skill, banishes the
        /// selected card, removes a player skill, or picks the reward. Apart from the random grant,
        /// it needs a selected card.
        /// </summary>
        public void ConfirmSelection()
        {
            if (!_awaitsInput)
            {
                return;
            }
            if (_state == LevelUpState.GettingRandomSkills)
            {
                // The random skill is added to the player before the panel hides, and the queue is
                // not advanced.
                _skillsAvailable[0].PlayEndAnimation(true);
                _awaitsInput = false;
                S_Player_Character.instance.Skills.AddSkill(_skillsAvailable[0].Skill, true);
                Hide(false);
                return;
            }
            if (_selectedSkill == null)
            {
                return;
            }
            // Banishing removes the card's skill or Verdal spirit from the pool and drops the card
            // from the list before returning to choosing. The panel stays open.
            if (_state == LevelUpState.BanishingSkills)
            {
                if (_selectedSkill.Skill is S_Skill_VerdalBonus verdal)
                {
                    S_SkillsGenerator.BanishVerdal(verdal.Spirit);
                }
                else
                {
                    S_SkillsGenerator.BanishSkill(_selectedSkill.Skill.SkillType);
                }
                _selectedSkill.PlayEndAnimation(false);
                _skillsAvailable.Remove(_selectedSkill);
                banishConfirmButton.SetActive(false);
                // The card is removed from the list before CancelBanishing, so the DeselectAll
                // that follows through Show does not touch the card that is animating out.
                CancelBanishing();
                _selectedSkill = null;
                // Banishing the last offered card triggers a free reroll, so the player still gets
                // a full set of choices.
                if (_skillsAvailable.Count == 0)
                {
                    PerformReroll(true);
                }
                return;
            }
            // The chosen skill is taken from the player and the panel closes without advancing the
            // queue.
            if(_state == LevelUpState.RemovingSkills)
            {
                S_Player_Character.instance.Skills.RemoveSkill(_selectedSkill.Skill);
                removeConfirmButton.SetActive(false);
                _skillsAvailable.Remove(_selectedSkill);
                Hide(false);
                return;
            }
            // The picked card plays the chosen animation and every other card plays the dismissed
            // one.
            for (int i = 0; i < _skillsAvailable.Count; i++)
            {
                _skillsAvailable[i].PlayEndAnimation(_selectedSkill == _skillsAvailable[i]);
            }
            // The queue advance is requested before the picked skill is sent to listeners; the
            // analytics report comes last.
            Hide(true);
            OnSkillConfirmed.Invoke(_selectedSkill.Skill);
            _awaitsInput = false;
            confirmSelectionButton.SetActive(false);
            S_StatsController_Player stats = S_Player_Character.instance.Stats as S_StatsController_Player;
            CustomEvent e = new CustomEvent("SkillPicked");
            e.Add("CharacterClass", S_AccountManager.GetCurrentProfile().SelectedCharacter.ToString());
            e.Add("CharacterLevel", stats.Level);
            e.Add("IsDemo", false);
            e.Add("SkillLevel", _selectedSkill.Skill.CurrentSkillLevel);
            e.Add("SkillType", _selectedSkill.Skill.SkillType.ToString());
            S_GameFlow.ReportEvent(e);
        }

        /// <summary>
        /// Selects the card whose SkillIndex matches. Selecting the already-selected index toggles
        /// it off, and negative indexes are ignored. If no card matches, nothing ends up selected
        /// but the index is still stored.
        /// </summary>
        public void SelectSkill(int index)
        {
            if(index < 0)
            {
                return;
            }
            if (index == _selectedSkillIndex)
            {
                DeselectAll();
                return;
            }
            _selectedSkillIndex = index;
            if (_selectedSkill != null)
            {
                _selectedSkill.DeselectSkill();
            }
            _selectedSkill = null;
            for (int i = 0; i < _skillsAvailable.Count; i++)
            {
                if (_skillsAvailable[i].SkillIndex == _selectedSkillIndex)
                {
                    _selectedSkill = _skillsAvailable[i];
                    break;
                }
            }
            if (_selectedSkill != null)
            {
                if (_state == LevelUpState.BanishingSkills || _state == LevelUpState.RemovingSkills)
                {
                    // Only level 1 skills can be banished: picking a level 2 card blinks its level
                    // and clears the selection.
                    if (_state == LevelUpState.BanishingSkills && _selectedSkill.Skill.CurrentSkillLevel > 1)
                    {
                        _selectedSkill.BlinkLevel();
                        DeselectAll();
                        return;
                    }
                    _selectedSkill.ShowBanishingSelection();
                }
                else
                {
                    _selectedSkill.SelectSkill();
                }
                // All three confirm buttons are switched on whatever the state.
                confirmSelectionButton.SetActive(true);
                banishConfirmButton.SetActive(true);
                removeConfirmButton.SetActive(true);
            }
        }

        /// <summary>
        /// Pressing Q confirms the current selection, but only when the console is closed and the
        /// selected card is still in the list.
        /// </summary>
        private void Update()
        {
            if (!_awaitsInput)
            {
                return;
            }
            if (!S_Console.ConsoleOpen && Input.GetKeyDown(KeyCode.Q))
            {
                // In random mode the index stays -1, so Q does nothing there; that card is
                // accepted only through the selection input or a direct ConfirmSelection call.
                if (_selectedSkillIndex < 0)
                {
                    return;
                }
                bool selectedCardMissing = true;
                for (int i = 0; i < _skillsAvailable.Count; i++)
                {
                    if (_skillsAvailable[i].SkillIndex == _selectedSkillIndex)
                    {
                        selectedCardMissing = false;
                        break;
                    }
                }
                if (selectedCardMissing)
                {
                    return;
                }
                ConfirmSelection();
            }
        }

        private void CancelCommand(InputAction.CallbackContext context)
        {
            Cancel();
        }

        /// <summary>
        /// In choosing mode a selection key picks and confirms in one press. In banish or remove
        /// mode it only selects, unless the device is a gamepad. In random mode this key accepts
        /// the skill.
        /// </summary>
        private void FirstOptionCommand(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }
            if (_state == LevelUpState.ChoosingSkills)
            {
                SelectSkill(0);
                // If the key hit the card that was already selected, SelectSkill toggles it off
                // and nothing is confirmed.
                if (_selectedSkill != null)
                {
                    ConfirmSelection();
                }
            }
            else if (_state == LevelUpState.BanishingSkills || _state == LevelUpState.RemovingSkills)
            {
                SelectSkill(0);
                if (S_InputManager.CurrentDevice == Device.GamePad && _selectedSkill != null)
                {
                    ConfirmSelection();
                }
            }
            else if (_state == LevelUpState.GettingRandomSkills)
            {
                ConfirmSelection();
            }
        }

        /// <summary>
        /// Same pattern as the first option for index 1, except that in random mode this key
        /// declines the skill.
        /// </summary>
        private void SecondOptionCommand(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }
            if (_state == LevelUpState.ChoosingSkills)
            {
                SelectSkill(1);
                if (_selectedSkill != null)
                {
                    ConfirmSelection();
                }
            }
            else if (_state == LevelUpState.BanishingSkills || _state == LevelUpState.RemovingSkills)
            {
                SelectSkill(1);
                if (S_InputManager.CurrentDevice == Device.GamePad && _selectedSkill != null)
                {
                    ConfirmSelection();
                }
            }
            else if (_state == LevelUpState.GettingRandomSkills)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Reached through Selection3 in choosing and banish modes, and through the Banish action
        /// in remove mode, where it cancels.
        /// </summary>
        private void ThirdOptionCommand(InputAction.CallbackContext context)
        {
            if(S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }
            if (_state == LevelUpState.ChoosingSkills)
            {
                SelectSkill(2);
                if (_selectedSkill != null)
                {
                    ConfirmSelection();
                }
            }
            else if(_state == LevelUpState.BanishingSkills)
            {
                SelectSkill(2);
                if (S_InputManager.CurrentDevice == Device.GamePad && _selectedSkill != null)
                {
                    ConfirmSelection();
                }
            }
            else if(_state == LevelUpState.RemovingSkills)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Only choosing and banish modes bind Selection4; other states ignore it.
        /// </summary>
        private void FourthOptionCommand(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }
            if (_state == LevelUpState.ChoosingSkills)
            {
                SelectSkill(3);
                if (_selectedSkill != null)
                {
                    ConfirmSelection();
                }
            }
            else if(_state == LevelUpState.BanishingSkills)
            {
                SelectSkill(3);
                if (S_InputManager.CurrentDevice == Device.GamePad && _selectedSkill != null)
                {
                    ConfirmSelection();
                }
            }
        }

        /// <summary>
        /// Clears the selection and hides all confirm buttons. The cards are left alone in random
        /// mode, where the single card is never selectable.
        /// </summary>
        private void DeselectAll()
        {
            if(_state != LevelUpState.GettingRandomSkills)
            {
                foreach (S_UI_DetailedSkillDescription skill in _skillsAvailable)
                {
                    skill.DeselectSkill();
                }
            }            
            confirmSelectionButton.SetActive(false);
            banishConfirmButton.SetActive(false);
            removeConfirmButton.SetActive(false);
            _selectedSkillIndex = -1;
            _selectedSkill = null;
        }

        private void OnRerollCommand(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }
            Reroll();
        }

        /// <summary>
        /// Rerolling is allowed only while choosing, not while banishing or in shop modes.
        /// </summary>
        public void Reroll()
        {
            if(_state != LevelUpState.ChoosingSkills)
            {
                return;
            }
            PerformReroll(false);
        }

        /// <summary>
        /// A paid reroll needs a remaining charge, uses one up and saves the world first; a free
        /// reroll, after banishing every card, skips both. The shown-skills record is reset, and
        /// the cards are rebuilt from the stored source, which fires OnShown again.
        /// </summary>
        private void PerformReroll(bool free)
        {
            if (!free)
            {
                S_StatsController_Player stats = S_Player_Character.instance.Stats as S_StatsController_Player;
                if (stats.RerollsRemaining <= 0)
                {
                    return;
                }
                S_WorldManager.WorldData.PlayerSaveData.RerollUsed();
                S_WorldManager.SaveWorld();
            }            
            S_WorldManager.WorldData.ResetSkillsShown();
            if(_levelUp != null)
            {
                ShowLevelUpDisplay(_levelUp);
            }
            else if(_verdalChoice != null)
            {
                ShowVerdalDisplay(_verdalChoice);
            }
        }

        private void OnBanishCommand(InputAction.CallbackContext context)
        {
            if (S_UI_IngameUI.CharactedDisplayScreenVisible)
            {
                return;
            }
            Banish();
        }

        /// <summary>
        /// Acts as a toggle: in banish mode it returns to choosing. Otherwise it enters banish mode
        /// only if a banish charge remains, reusing the current cards.
        /// </summary>
        public void Banish()
        {
            if (_state == LevelUpState.BanishingSkills)
            {
                CancelBanishing();
                return;
            }
            S_StatsController_Player stats = S_Player_Character.instance.Stats as S_StatsController_Player;
            if (stats.BanishesRemaining <= 0)
            {
                return;
            }
            _state = LevelUpState.BanishingSkills;
            Show();
        }

        private void CancelBanishing()
        {
            _state = LevelUpState.ChoosingSkills;
            Show();
        }

        /// <summary>
        /// Ignored while the fade holder is not visible, so the key does nothing after the panel
        /// has faded out.
        /// </summary>
        private void ToggleStatsAndSkillsKey(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            if (!holder.Visible)
            {
                return;
            }
            ToggleStatsAndSkills();
        }

        /// <summary>
        /// Only raises OnShowStats; whatever opens the stats screen listens to it.
        /// </summary>
        public void ToggleStatsAndSkills()
        {
            OnShowStats.Invoke();
        }
    }
}
