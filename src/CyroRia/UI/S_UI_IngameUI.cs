/*
 * Builds and coordinates the in-game UI: Init instantiates each overlay, menu and popup prefab as
 * a child of this object, calls its Init, and connects its events to handlers here. A static
 * instance set in Init lets static entry points such as OpenShop, ShowRunComplete or
 * ShowClaimPropheciesScreen reach the live object, so they must not run before Init. Skill and
 * item rewards wait in two queues: the status bar shows their counts, WorldData stores them
 * through SetRewards, and the head of a queue stays on screen until the player's choice removes
 * it. Opening the pause menu, shop, ruin or a reward popup pauses the run through S_RunManager,
 * and the matching close path resumes it and shows the status bar again.
 */
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.PlayerInput;
using CyroRia.Skills;
using CyroRia.World;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_IngameUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Init and used by every static member. A second Init replaces it.
        /// </summary>
        static S_UI_IngameUI instance;

        [Header("Ingame Menu")]

        [SerializeField] GameObject NavigationTabPrefab;
        [SerializeField] GameObject CompendiumScreenPrefab;
        [SerializeField] GameObject StarsCanvasPrefab;
        [SerializeField] GameObject CharacterDisplayControllerPrefab;
        [SerializeField] GameObject PropheciesCanvasPrefab;
        [SerializeField] GameObject IngameSettingsCanvasPrefab;
        [Header("Overlays")]
        [SerializeField] GameObject StatusBarPrefab;
        [SerializeField] GameObject FloatingDisplaysControllerPrefab;
        [SerializeField] GameObject RegionNameCanvasPrefab;
        [SerializeField] GameObject OnscreenMessagesCanvasPrefab;
        [SerializeField] GameObject IngameCombatVignettePrefab;
        [Header("Popups")]
        [SerializeField] GameObject RewardsDisplayControllerPrefab;
        [SerializeField] GameObject LevelupDisplayControllerPrefab;
        [SerializeField] GameObject DialogueCanvasPrefab;
        [SerializeField] GameObject RunCompletedCanvasPrefab;
        [SerializeField] GameObject CompletionThanksCanvasPrefab;
        [SerializeField] GameObject ShopPrefab;
        [SerializeField] GameObject TutorialPrefab;
        [SerializeField] GameObject RuinPrefab;

        S_UI_NavigationBar _navigationController;
        S_UI_CompendiumScreen _compendiumScreen;
        S_UI_WellOfStars _starsController;
        /// <summary>
        /// Static so that the static CharacterDisplayController and CharactedDisplayScreenVisible
        /// properties can read it without going through instance.
        /// </summary>
        static S_UI_CharacterDisplayController _characterDisplayController;
        S_UI_PropheciesController _propheciesController;
        S_UI_IngameSettingsDisplay _ingameSettingsDisplay;
        S_UI_StatusBar _statusBar;
        S_UI_FloatingDisplaysController _floatingElementsController;
        S_UI_ItemRewardsController _rewardsDisplayController;
        S_UI_LevelUpController _levelUpDisplayController;
        S_UI_OnscreenMessagesCanvas _onscreenMessagesController;
        S_UI_DialogueController _dialogueController;
        S_UI_RunCompletedScreen _runCompleted;
        S_UI_CompletionThanksCanvas _completionThanksCanvas;
        S_UI_Shop _shop;
        S_UI_Tutorial _tutorial;
        S_UI_CombatVignette _combatVignette;
        S_UI_Ruin _ruin;

        /// <summary>
        /// Holds the five tab screens that SwitchTab shows one at a time. It is filled at the end
        /// of Init, after each of those screens exists.
        /// </summary>
        List<IIngameMenuScreen> _ingameScreens;

        /// <summary>
        /// The skill queue takes both S_LevelUp and S_VerdalChoice entries, and the item queue
        /// takes S_InventoryItem entries. In both, index 0 is the reward currently offered.
        /// </summary>
        List<IReward> _skillsRewardsQueue;
        List<IReward> _itemsRewardsQueue;

        S_Player_Character _player;

        /// <summary>
        /// Guards against opening a second reward popup while one is up. It is set when a popup
        /// opens and cleared when a choice is made or selection ends.
        /// </summary>
        bool _showingRewards;

        /// <summary>
        /// Replaced by a new event on each Init, so listeners added to an earlier instance are not
        /// kept. It is invoked when reward selection finishes and the run resumes.
        /// </summary>
        public static UnityEvent OnGameResumed;

        /// <summary>
        /// The order of construction matters: both reward controllers must exist before the
        /// floating displays controller receives them, and the navigation bar must exist before its
        /// compendium button is handed to the compendium screen.
        /// </summary>
        public void Init(S_UICharacterRenderer characterRenderer)
        {
            instance = this;
            _skillsRewardsQueue = new List<IReward>();
            _itemsRewardsQueue = new List<IReward>();

            _navigationController = Instantiate(NavigationTabPrefab, transform).GetComponent<S_UI_NavigationBar>();
            _navigationController.Init();
            _navigationController.OnStateSwitched.AddListener(SwitchTab);
            _navigationController.OnReturnToMenu.AddListener(QuitToMenu);
            // The navigation bar's resume button goes through the same Resume checks as the input
            // action. A default CallbackContext is passed because Resume does not read it.
            _navigationController.OnResume.AddListener(() => { Resume(new UnityEngine.InputSystem.InputAction.CallbackContext()); });

            _combatVignette = Instantiate(IngameCombatVignettePrefab, transform).GetComponent<S_UI_CombatVignette>();
            _combatVignette.Init();

            _statusBar = Instantiate(StatusBarPrefab, transform).GetComponent<S_UI_StatusBar>();
            _statusBar.Init();
            _statusBar.OnShowItemsRewardsClicked.AddListener(ShowItemRewards);
            _statusBar.OnShowSkillRewardsClicked.AddListener(ShowSkillRewards);

            _propheciesController = Instantiate(PropheciesCanvasPrefab, transform).GetComponent<S_UI_PropheciesController>();
            _propheciesController.Init();

            _starsController = Instantiate(StarsCanvasPrefab, transform).GetComponent<S_UI_WellOfStars>();
            _starsController.Init();

            _characterDisplayController = Instantiate(CharacterDisplayControllerPrefab, transform).GetComponent<S_UI_CharacterDisplayController>();
            _characterDisplayController.Init();
            _characterDisplayController.RegisterCharacterRenderer(characterRenderer);

            _shop = Instantiate(ShopPrefab, transform).GetComponent<S_UI_Shop>();
            _shop.Init(this);
            _shop.OnWindowClosed.AddListener(ShopClosed);

            _tutorial = Instantiate(TutorialPrefab, transform).GetComponent<S_UI_Tutorial>();
            _tutorial.Init();

            _rewardsDisplayController = Instantiate(RewardsDisplayControllerPrefab, transform).GetComponent<S_UI_ItemRewardsController>();
            _rewardsDisplayController.Init();
            _rewardsDisplayController.OnItemRewardChosen.AddListener(RemoveItemRewardFromQueue);
            _rewardsDisplayController.OnHiddenWithoutClearingQueue.AddListener(ItemSelectionComplete);
            _rewardsDisplayController.OnShowStats.AddListener(ToggleStatsFromRewardsScreen);

            _levelUpDisplayController = Instantiate(LevelupDisplayControllerPrefab, transform).GetComponent<S_UI_LevelUpController>();
            _levelUpDisplayController.Init();
            _levelUpDisplayController.OnSkillRewardChosen.AddListener(RemoveSkillRewardFromQueue);
            _levelUpDisplayController.OnHiddenWithoutClearingQueue.AddListener(SkillSelectionComplete);
            _levelUpDisplayController.OnShowStats.AddListener(ToggleStatsFromRewardsScreen);

            _floatingElementsController = Instantiate(FloatingDisplaysControllerPrefab, transform).GetComponent<S_UI_FloatingDisplaysController>();
            // Receives the two reward controllers built just above. Moving this line earlier would
            // pass unassigned fields.
            _floatingElementsController.Init(_rewardsDisplayController, _levelUpDisplayController);

            Instantiate(RegionNameCanvasPrefab, transform).GetComponent<S_UI_RegionNameCanvas>().Init();
            _onscreenMessagesController = Instantiate(OnscreenMessagesCanvasPrefab, transform).GetComponent<S_UI_OnscreenMessagesCanvas>();
            _onscreenMessagesController.Init();

            _dialogueController = Instantiate(DialogueCanvasPrefab, transform).GetComponent<S_UI_DialogueController>();
            _dialogueController.Init();

            _statusBar.OnShowPauseMenu.AddListener(() => { TogglePauseMenu(); });

            _dialogueController.OnDialogueScreenShown.AddListener(OnShowDialogueScreen);
            _dialogueController.OnDialogueScreenHidden.AddListener(OnHideDialogueScreen);

            _propheciesController.OnAllCardsClaimed.AddListener(TogglePauseMenu);

            _ingameSettingsDisplay = Instantiate(IngameSettingsCanvasPrefab, transform).GetComponent<S_UI_IngameSettingsDisplay>();
            _ingameSettingsDisplay.Init();

            _runCompleted = Instantiate(RunCompletedCanvasPrefab, transform).GetComponent<S_UI_RunCompletedScreen>();
            _runCompleted.Init();

            _completionThanksCanvas = Instantiate(CompletionThanksCanvasPrefab, transform).GetComponent<S_UI_CompletionThanksCanvas>();
            _completionThanksCanvas.Init();
            _completionThanksCanvas.OnEndDemoClicked.AddListener(OnRunComplete);

            _compendiumScreen = Instantiate(CompendiumScreenPrefab, transform).GetComponent<S_UI_CompendiumScreen>();
            _compendiumScreen.Init();
            // The compendium screen is given the navigation bar's compendium button, so the
            // navigation controller has to be created first.
            _compendiumScreen.SetCompendiumButton(_navigationController.GetCompendiumButton());

            _ruin = Instantiate(RuinPrefab, transform).GetComponent<S_UI_Ruin>();
            _ruin.Init();
            _ruin.OnWindowClosed.AddListener(RuinClosed);

            OnGameResumed = new UnityEvent();

            // Only these five screens take part in tab switching. Overlays and popups are left
            // out, so SwitchTab never hides them.
            _ingameScreens = new List<IIngameMenuScreen> { _compendiumScreen, _starsController,
                _characterDisplayController, _propheciesController, _ingameSettingsDisplay };

            // Removed again in OnDestroy, so the shared input action keeps no handler on a
            // destroyed object.
            S_InputManager.PauseMenuContext.Resume.performed += Resume;

            // Both queues are empty at this point, so the icons start at a count of zero.
            _statusBar.UpdateSkillsRewardQueueIcon(_skillsRewardsQueue.Count);
            _statusBar.UpdateItemRewardQueueIcon(_itemsRewardsQueue.Count);

            S_InputManager.OnJoystickDisconnected.AddListener(() => PauseGamepad());
            S_InputManager.OnJoystickReconnected.AddListener(() => GamepadReconnected());
        }

        private void OnDestroy()
        {
            S_InputManager.PauseMenuContext.Resume.performed -= Resume;
        }

        #region INGAME UI ACTIONS
        /// <summary>
        /// Shows the one screen in _ingameScreens whose type matches newState and hides the rest. A
        /// pending request from ShowClaimPropheciesScreen or ShowWellOfStarsDisplay takes priority
        /// over newState.
        /// </summary>
        void SwitchTab(S_UI_NavigationBar.IngameUIState newState)
        {
            // The flag is cleared before OpenState, so if that call leads back into SwitchTab, the
            // request does not redirect a second time. Prophecies are checked before Stars, so
            // when both flags are set, Prophecies opens first and the Stars flag stays set.
            if (_wantsToClaimProphecies)
            {
                _wantsToClaimProphecies = false;
                _navigationController.OpenState((int)S_UI_NavigationBar.IngameUIState.Prophecies);
                return;
            }

            if (_wantsToAlignStars)
            {
                _wantsToAlignStars = false;
                _navigationController.OpenState((int)S_UI_NavigationBar.IngameUIState.Stars);
                return;
            }

            switch (newState)
            {
                case S_UI_NavigationBar.IngameUIState.Compendium:

                    foreach (IIngameMenuScreen screen in _ingameScreens)
                    {
                        if (screen is S_UI_CompendiumScreen)
                            screen.Show();
                        else
                            screen.Hide();
                    }
                    break;

                case S_UI_NavigationBar.IngameUIState.Stars:

                    foreach (IIngameMenuScreen screen in _ingameScreens)
                    {
                        if (screen is S_UI_WellOfStars)
                            screen.Show();
                        else
                            screen.Hide();
                    }
                    break;

                case S_UI_NavigationBar.IngameUIState.Character:

                    foreach (IIngameMenuScreen screen in _ingameScreens)
                    {
                        if (screen is S_UI_CharacterDisplayController)
                            screen.Show();
                        else
                            screen.Hide();
                    }
                    break;
                case S_UI_NavigationBar.IngameUIState.Prophecies:
                    foreach (IIngameMenuScreen screen in _ingameScreens)
                    {
                        if (screen is S_UI_PropheciesController)
                        {
                            screen.Show();

                            // While cards are being claimed, the navigation bar is hidden, which
                            // keeps the player from switching tabs away from the claim screen.
                            if (_propheciesController.ClaimingProphecies)
                                _navigationController.Hide();
                        }
                        else
                            screen.Hide();
                    }
                    break;
                case S_UI_NavigationBar.IngameUIState.Settings:
                    foreach (IIngameMenuScreen screen in _ingameScreens)
                    {
                        if (screen is S_UI_IngameSettingsDisplay)
                            screen.Show();
                        else
                            screen.Hide();
                    }
                    break;
                // Any state not listed leaves every screen as it is.
                default:
                    break;
            }
        }

        public void RegisterPlayer(S_Player_Character playerCharacter)
        {
            _player = playerCharacter;
            _player.OnDeath.AddListener(OnPlayerDeath);
            _player.OnRevive.AddListener(OnRevive);
            _combatVignette.RegisterCharacter(_player);
        }

        /// <summary>
        /// Reports true while dialogue runs, while the death or black screen is active, or while a
        /// reward, level-up, prophecy or character screen is visible.
        /// </summary>
        public bool InputBlocked => S_UI_DialogueController.DialogueRunning
                || OnScreenMessagesCanvas.DeathScreen.activeSelf
                || OnScreenMessagesCanvas.BlackScreen.activeSelf
                || _rewardsDisplayController.Visible
                || _levelUpDisplayController.Visible
                || _propheciesController.Visible
                || _characterDisplayController.Visible;

        private void OnPlayerDeath()
        {
            _statusBar.Hide();
            // Open reward popups are forced shut so they cannot stay above the death screen.
            _rewardsDisplayController.ForceQuit();
            _levelUpDisplayController.ForceQuit();
            ShowRunFailed();
            S_RunManager.Resume(); //locks up if game is paused when player dies otherwise, needed because of MaterialDOFade
        }

        /// <summary>
        /// Rebinds the shared end-run button to OnRunComplete. Saving is disabled before the run
        /// save is deleted, so no later save can write the finished run back.
        /// </summary>
        public static void ShowRunComplete()
        {
            instance._statusBar.Hide();
            instance._floatingElementsController.Hide();
            // The completed screen is shared by success and failure. Clearing its listeners first
            // means only one end-run handler is bound at a time.
            instance._runCompleted.OnEndRunClicked.RemoveAllListeners();
            instance._runCompleted.OnEndRunClicked.AddListener(instance.OnRunComplete);
            instance._runCompleted.Show(true);
            S_WorldManager.DisableSave();
            S_WorldManager.DeleteRunSave();
        }

        /// <summary>
        /// Deletes the run save at once, rebinds the end-run button to the failure path, and shows
        /// the death screen with OnDeathScreenHidden as the callback for when it hides.
        /// </summary>
        private void ShowRunFailed()
        {
            S_WorldManager.DeleteRunSaveSilently();
            _runCompleted.OnEndRunClicked.RemoveAllListeners();
            _runCompleted.OnEndRunClicked.AddListener(OnRunFailed);
            S_UI_OnscreenMessagesCanvas.ShowDeathScreen(OnDeathScreenHidden, 2f, 0.5f);
        }

        private void OnDeathScreenHidden()
        {
            _runCompleted.Show(false);
            // Unregisters itself so the run screen is shown only once per death.
            S_UI_OnscreenMessagesCanvas.RemoveOnHideListener(OnDeathScreenHidden);
        }

        /// <summary>
        /// Clears both reward queues before leaving. Success covers the screen with the death
        /// screen, while OnRunFailed uses a black overlay.
        /// </summary>
        private void OnRunComplete()
        {
            _skillsRewardsQueue.Clear();
            _itemsRewardsQueue.Clear();

            _floatingElementsController.Hide();
            S_UI_OnscreenMessagesCanvas.ShowDeathScreen();
            S_RunManager.ReturnToMainMenu();
        }

        private void OnRunFailed()
        {
            _skillsRewardsQueue.Clear();
            _itemsRewardsQueue.Clear();

            _floatingElementsController.Hide();
            S_UI_OnscreenMessagesCanvas.ShowBlackOverlay(0f);
            S_RunManager.ReturnToMainMenu();
        }

        /// <summary>
        /// Static entry point that hides the HUD and pauses the run before the shop is shown for
        /// the given merchant.
        /// </summary>
        public static void OpenShop(string merchant)
        {
            instance._statusBar.Hide();
            instance._floatingElementsController.Hide();
            S_RunManager.Pause();
            instance._shop.Show(merchant);
        }

        private void ShopClosed()
        {
            // A level-up popup opened from the shop is still on screen, so the game stays paused.
            // SkillSelectionComplete later sends control back to the shop through ResumeShopping.
            if (_levelUpDisplayController.Visible)
                return;

            S_RunManager.Resume();
            _statusBar.Show();
            _floatingElementsController.Show();
        }

        public static void OpenTutorial()
        {
            instance._tutorial.Show();
        }

        public static void CloseTutorial()
        {
            instance._tutorial.Hide();
        }

        /// <summary>
        /// Works like OpenShop, but its close handler RuinClosed always resumes.
        /// </summary>
        public static void OpenRuinPopup()
        {
            instance._statusBar.Hide();
            instance._floatingElementsController.Hide();
            S_RunManager.Pause();
            instance._ruin.Show();
        }

        private void RuinClosed()
        {
            S_RunManager.Resume();
            _statusBar.Show();
            _floatingElementsController.Show();
        }

        private void OnRevive()
        {
            _statusBar.Show();
        }
        #endregion

        #region REWARDS QUEUE
        /// <summary>
        /// A null argument keeps the current queue. A non-null list is stored as the same
        /// reference, not copied, so later changes made here show up in the caller's list as well.
        /// </summary>
        public void OverrideRewardQueue(List<IReward> skills, List<IReward> items)
        {
            if (skills != null)
                _skillsRewardsQueue = skills;
            if (items != null)
                _itemsRewardsQueue = items;

            _statusBar.UpdateSkillsRewardQueueIcon(_skillsRewardsQueue.Count);
            _statusBar.UpdateItemRewardQueueIcon(_itemsRewardsQueue.Count);
        }

        public void AddRewardToQueue(IReward reward)
        {
            // Rewards earned after death are dropped.
            if (!_player.Alive)
                return;

            // S_LevelUp is queued only while the player can still gain skill choices.
            // S_VerdalChoice is always queued, and any other reward type is ignored, though the
            // queues are still saved and the icons refreshed.
            if (reward is S_LevelUp)
            {
                if (_player.Skills.CanGainSkillChoices == false)
                    return;

                _skillsRewardsQueue.Add(reward);
            }
            else if (reward is S_VerdalChoice)
            {
                _skillsRewardsQueue.Add(reward);
            }
            else if (reward is S_InventoryItem)
            {
                _itemsRewardsQueue.Add(reward);
            }

            // Saves both queues on every change so the pending rewards are stored with the world
            // data.
            S_WorldManager.WorldData.SetRewards(_skillsRewardsQueue, _itemsRewardsQueue);
            _statusBar.UpdateSkillsRewardQueueIcon(_skillsRewardsQueue.Count);
            _statusBar.UpdateItemRewardQueueIcon(_itemsRewardsQueue.Count);

        }

        /// <summary>
        /// Shows the head of the skill queue without removing it. RemoveSkillRewardFromQueue
        /// removes it once the level-up controller reports a choice.
        /// </summary>
        void ShowSkillRewards()
        {
            // Prevents a second click on the status bar from stacking another popup over the
            // current one.
            if (_showingRewards)
                return;

            _showingRewards = true;

            if (_skillsRewardsQueue.Count > 0)
            {
                S_RunManager.Pause();

                IReward reward = _skillsRewardsQueue[0];

                if (reward is S_LevelUp)
                {
                    _levelUpDisplayController.ShowLevelUpDisplay(reward as S_LevelUp);
                }
                else if (reward is S_VerdalChoice)
                {
                    _levelUpDisplayController.ShowVerdalDisplay(reward as S_VerdalChoice);
                }

                _statusBar.Hide();
                _characterDisplayController.Hide();

                return;
            }
            else
            {
                // An empty queue has no popup to show, so _showingRewards is cleared here and
                // later reward popups can still open.
                _showingRewards = false;
                S_RunManager.Resume();
                // Input is returned to the in-game context, since no popup is opened on this path.
                S_InputManager.SwitchContext(InputContext.Ingame);
                _statusBar.Show();
                _statusBar.UpdateSkillsRewardQueueIcon(_skillsRewardsQueue.Count);
            }
        }

        /// <summary>
        /// Shows the head of the item queue, which is removed later by RemoveItemRewardFromQueue.
        /// Unlike the skill path, it does not check for an empty queue.
        /// </summary>
        void ShowItemRewards()
        {
            if (_showingRewards)
                return;

            _showingRewards = true;

            S_RunManager.Pause();

            IReward reward = _itemsRewardsQueue[0];

            if (reward is S_InventoryItem)
            {
                _rewardsDisplayController.OnItemAcquired(reward as S_InventoryItem);
            }

            _statusBar.Hide();
            _characterDisplayController.Hide();
        }

        /// <summary>
        /// Corrupted items are shown outside the queue. _showingRewards is set without checking it
        /// first, so this popup can open even while another reward flag is set.
        /// </summary>
        public void ShowCorruptedItem(S_InventoryItem baseItem, S_InventoryItem item1, S_InventoryItem item2)
        {
            _showingRewards = true;

            S_RunManager.Pause();

            _rewardsDisplayController.ShowCorruptedItems(baseItem, item1, item2);

            _statusBar.Hide();
            _characterDisplayController.Hide();
        }

        /// <summary>
        /// Runs when a skill reward is chosen. It removes the head, saves the queues, and either
        /// shows the next entry or finishes selection.
        /// </summary>
        void RemoveSkillRewardFromQueue()
        {
            _showingRewards = false;
            if (_skillsRewardsQueue.Count > 0)
            {
                _skillsRewardsQueue.RemoveAt(0);
            }
            S_WorldManager.WorldData.SetRewards(_skillsRewardsQueue, _itemsRewardsQueue);

            // If the player can no longer gain skill choices, leftover level-ups are removed. For
            // example, [LevelUp, Verdal, LevelUp] after removing the head becomes [Verdal,
            // LevelUp], then [Verdal].
            if (_skillsRewardsQueue.Count > 0)
            {
                if (_player.Skills.CanGainSkillChoices == false)
                {
                    for (int i = 0; i < _skillsRewardsQueue.Count; i++)
                    {
                        if (_skillsRewardsQueue[i] is S_LevelUp)
                        {
                            _skillsRewardsQueue.RemoveAt(i);
                            // Steps back so the entry that shifted into index i is checked as
                            // well.
                            i--;
                        }
                    }
                }

                // If filtering emptied the queue, ShowSkillRewards takes its empty branch and
                // resumes the game itself, without invoking OnGameResumed.
                ShowSkillRewards();
                return;
            }

            SkillSelectionComplete();
        }

        /// <summary>
        /// Also runs when the level-up popup hides without clearing the queue. In that case the
        /// remaining rewards stay queued for a later click.
        /// </summary>
        private void SkillSelectionComplete()
        {
            _showingRewards = false;

            // A level-up started during shop actions returns to the shop, which keeps the game
            // paused and the status bar hidden.
            if (_levelUpDisplayController.PerformingShopActions)
            {
                _shop.ResumeShopping();
                return;
            }

            S_RunManager.Resume();
            OnGameResumed.Invoke();
            _statusBar.Show();
            _statusBar.UpdateSkillsRewardQueueIcon(_skillsRewardsQueue.Count);
            _statusBar.UpdateItemRewardQueueIcon(_itemsRewardsQueue.Count);
        }

        void RemoveItemRewardFromQueue()
        {
            _showingRewards = false;
            if (_itemsRewardsQueue.Count > 0)
            {
                _itemsRewardsQueue.RemoveAt(0);
            }
            S_WorldManager.WorldData.SetRewards(_skillsRewardsQueue, _itemsRewardsQueue);

            if (_itemsRewardsQueue.Count > 0)
            {
                ShowItemRewards();
                return;
            }

            ItemSelectionComplete();
        }

        /// <summary>
        /// The item counterpart of SkillSelectionComplete, but it has no shop branch, so it always
        /// resumes the run.
        /// </summary>
        private void ItemSelectionComplete()
        {
            _showingRewards = false;

            S_RunManager.Resume();
            OnGameResumed.Invoke();
            _statusBar.Show();
            _statusBar.UpdateSkillsRewardQueueIcon(_skillsRewardsQueue.Count);
            _statusBar.UpdateItemRewardQueueIcon(_itemsRewardsQueue.Count);
        }

        /// <summary>
        /// Both properties read through instance and so need Init to have run.
        /// </summary>
        public static bool SkillRewardQueueEmpty => instance._skillsRewardsQueue.Count == 0;
        public static bool ItemsRewardQueueEmpty => instance._itemsRewardsQueue.Count == 0;
        #endregion

        #region PAUSE MENU
        /// <summary>
        /// Handles the pause menu's resume input. It is ignored while a quit popup, prophecy claim,
        /// settings popup or transmog view is open, so closing those does not also close the menu.
        /// </summary>
        private void Resume(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            if (_navigationController.QuitPopupActive)
                return;

            if (_propheciesController.ClaimingProphecies)
                return;

            if (_ingameSettingsDisplay.AnyPopupActive)
                return;

            if (_characterDisplayController.TransmogOpen)
                return;

            _navigationController.Resumed();
            // Resumed is called on the navigation bar before the toggle, and the toggle then opens
            // or closes the menu based on the bar's current visibility.
            TogglePauseMenu();
        }

        /// <summary>
        /// Does nothing during dialogue or while prophecies are being claimed, so neither can be
        /// interrupted by pausing or unpausing.
        /// </summary>
        public void TogglePauseMenu()
        {
            if (S_UI_DialogueController.DialogueRunning)
                return;

            if (_propheciesController.ClaimingProphecies)
                return;

            // Closing hides all five tab screens, not just the current one, and resumes the run.
            if (_navigationController.Visible)
            {
                _navigationController.Hide();
                S_RunManager.Resume();
                _compendiumScreen.Hide();
                _starsController.Hide();
                _characterDisplayController.Hide();
                _propheciesController.Hide();
                _ingameSettingsDisplay.Hide();
                _statusBar.Show();
                _floatingElementsController.Show();
            }
            else
            {
                _navigationController.Show();
                S_RunManager.Pause();
                _statusBar.Hide();
                _floatingElementsController.Hide();
                S_InputManager.SwitchContext(InputContext.PauseMenu);
                // Runs last so that any pending prophecy or star request is handled once the menu
                // is visible.
                SwitchTab(_navigationController.CurrentState);
            }
        }

        /// <summary>
        /// Closes every open popup, then always ends with the pause menu shown. The navigation bar
        /// is hidden before it is shown again, so the result does not depend on the menu's earlier
        /// state. Unlike TogglePauseMenu, there is no dialogue or prophecy check.
        /// </summary>
        public void PauseGamepad()
        {
            if (_shop.Visible)
                _shop.Hide();
            if (LevelUpController.Visible)
                LevelUpController.Cancel();
            if (_rewardsDisplayController.Visible)
                _rewardsDisplayController.Cancel();
            if (_navigationController.Visible)
                _navigationController.Hide();
            if (_tutorial.Visible)
                _tutorial.Hide();
            if (_ruin.Visible)
                _ruin.Hide();

            _navigationController.Show();
            S_RunManager.Pause();
            _statusBar.Hide();
            _floatingElementsController.Hide();
            S_InputManager.SwitchContext(InputContext.PauseMenu);
            SwitchTab(_navigationController.CurrentState);
            _navigationController.ShowGamepadDisconnectedPopup();
        }

        private void GamepadReconnected()
        {
            _navigationController.HideGamepadDisconnectedPopup();
        }


        #endregion

        #region PROPHECIES

        /// <summary>
        /// Pending tab requests that SwitchTab consumes the next time the pause menu opens.
        /// </summary>
        bool _wantsToClaimProphecies = false;
        bool _wantsToAlignStars = false;

        public void OpenProphecies()
        {
            ShowClaimPropheciesScreen();
        }

        private void OnShowDialogueScreen()
        {
            _propheciesController.Hide();
            _statusBar.Hide();
            _characterDisplayController.Hide();
        }

        private void OnHideDialogueScreen()
        {
            _statusBar.Show();
        }

        /// <summary>
        /// The flag is set before toggling. If the menu is already open, the toggle closes it
        /// instead, and the flag waits for the next SwitchTab.
        /// </summary>
        public static void ShowClaimPropheciesScreen()
        {
            instance._wantsToClaimProphecies = true;
            instance.TogglePauseMenu();
        }

        public static void ShowWellOfStarsDisplay()
        {
            instance._wantsToAlignStars = true;
            instance.TogglePauseMenu();
        }

        #endregion


        /// <summary>
        /// Opened from the reward screens with a layout meant for viewing stats beside a reward
        /// popup.
        /// </summary>
        private void ToggleStatsFromRewardsScreen()
        {
            if (_characterDisplayController.Visible == false)
            {
                _characterDisplayController.Show();
                _characterDisplayController.SetLayoutToViewFromRewardsScreen();
            }
            else
                _characterDisplayController.Hide();
        }

        public void QuitToMenu()
        {
            // Closes the menu and resumes the run before the profile and world are saved and the
            // menu scene is loaded.
            TogglePauseMenu();

            S_AccountManager.SaveProfile();
            S_WorldManager.SaveWorld();
            S_RunManager.ReturnToMenu();
        }

        public S_UI_StatusBar StatusBar => _statusBar;
        /// <summary>
        /// Static accessors backed by the static field, so they work only after Init has assigned
        /// it.
        /// </summary>
        public static S_UI_CharacterDisplayController CharacterDisplayController => _characterDisplayController;
        public static bool CharactedDisplayScreenVisible => _characterDisplayController.Visible;

        public S_UI_ItemRewardsController ItemRewardsController => _rewardsDisplayController;
        public S_UI_LevelUpController LevelUpController => _levelUpDisplayController;
        public S_UI_OnscreenMessagesCanvas OnScreenMessagesCanvas => _onscreenMessagesController;
        public S_UI_IngameSettingsDisplay IngameSettingsDisplay => _ingameSettingsDisplay;
    }
}
