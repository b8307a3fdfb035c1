/*
 * Tracks prophecy cards, which are account-wide challenges whose progress and completion are
 * stored by S_AccountManager. It turns game events into card progress and turns claimed cards into
 * rewards. Init must run first: it sets the static instance that every static member reads,
 * rebuilds reward state from the completed cards, starts follow-on cards and subscribes handlers
 * to account and world events. World, player and console events reach handlers that filter the
 * cached _activeProphecies snapshot by card subtype and call IncrementProphecy or
 * SetProphecyCounter, and these two announce fulfilment. When the account manager reports a claim,
 * ClaimProphecy applies the reward, starts the cards it unlocks and rebuilds the snapshot.
 */
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Console;
using CyroRia.Inventory;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.World;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Steamworks;
using Unity.Services.Analytics;

namespace CyroRia.ProphecyCards
{
    /// <summary>
    /// Scene component reached mostly through static members. Whichever component ran Init most
    /// recently becomes the instance they all use.
    /// </summary>
    public class S_PropheciesManager : MonoBehaviour
    {
        /// <summary>
        /// Set only by Init. Every static member except LockedItems and OnLockedItemsChanged reads
        /// this field without a null check, so using them before Init throws a
        /// NullReferenceException.
        /// </summary>
        private static S_PropheciesManager instance;

        /// <summary>
        /// Every card asset, including those whose asset name contains WIP. WIP cards are left out
        /// of the totals and console lists, but they still go through reward rebuilding, target
        /// clamping and event handling like any other card.
        /// </summary>
        [SerializeField] private SO_ProphecyCard[] _prophecyCards;

        /// <summary>
        /// All events are created in Init and exposed through the static properties below, so
        /// subscribers have to wait until Init has run.
        /// </summary>
        private UnityEvent _onUnlockedSkillSlotsChanged;
        private UnityEvent<ProphecyCardType> _onNewCardDrawn;
        private UnityEvent _onLockedSkillsChanged;
        private UnityEvent _onUpgradedSkillsChanged;
        private UnityEvent _onLockedItemsChanged;
        private UnityEvent<ProphecyCardType, ProphecyProgress> _onProphecyCardProgressUpdated;
        private UnityEvent<ProphecyCardType> _onProphechyFulfilled;
        private UnityEvent _onPropheciesDiscovered;
        private UnityEvent _onPrerequisiteCardCompleted;
        private UnityEvent _onDarknessCurseLimitChanged;
        private UnityEvent _onProphecyStarted;
        /// <summary>
        /// Guards OnPropheciesDiscovered so it is raised once. Each place that raises the event
        /// sets this flag first, and Init loads the stored value from the account.
        /// </summary>
        private bool _propheciesDiscoveredFired;

        /// <summary>
        /// Snapshot of the uncompleted cards whose saved target count is 0 or more, with their
        /// progress. The event handlers iterate this snapshot instead of asking the account about
        /// every card. StartProphecy and ClaimProphecy rebuild it.
        /// </summary>
        private Dictionary<SO_ProphecyCard, ProphecyProgress> _activeProphecies;

        /// <summary>
        /// Number of MaxSkillSlots cards in the asset list, completed or not. _unlockedSkillSlots
        /// counts the completed ones plus any claimed since Init. Example: three slot cards with
        /// one completed gives 3 and 1.
        /// </summary>
        private int _skillSlotsLimitedByProphecies;
        private int _unlockedSkillSlots;
        private int _darknessLimitBonus;
        private int _startingCoinBonus;
        /// <summary>
        /// Skills and items from uncompleted pool cards are held here as locked until their card is
        /// claimed. Upgrades come only from completed cards.
        /// </summary>
        private List<SkillType> _lockedSkills;
        private List<SkillType> _upgradedSkills;
        private List<SO_ItemBaseDefinition> _lockedItems;
        /// <summary>
        /// Stat boosts from completed or claimed cards. RegisterPlayer adds them all to the player,
        /// and ClaimProphecy adds each new one both here and to a registered player.
        /// </summary>
        private List<S_Stat> _permanentStatBonuses;
        /// <summary>
        /// In-memory trackers for timed cards, one added per StartTimedEvent call. An entry is
        /// removed when its IncrementRepetitions returns true.
        /// </summary>
        private List<S_TimedProphecyProgress> _timedProphecyProgresses;

        private S_Player_Character _player;
        /// <summary>
        /// Part of a metre carried from one movement callback to the next. See
        /// PlayerTraveledDistance.
        /// </summary>
        private float _playerDistanceTraveled;
        /// <summary>
        /// Both this count and _allCards cover only cards whose asset name does not contain WIP.
        /// </summary>
        private int _totalProphecies;
        private List<SO_ProphecyCard> _allCards;

        /// <summary>
        /// Kept as fields so that each command's handler can refresh the argument lists of the
        /// other commands after it changes card state.
        /// </summary>
        private ConsoleCommand<string> _startProphecyCommand;
        private ConsoleCommand<string> _completeProphecyCommand;
        private ConsoleCommand<string> _resetProphecyCommand;

        /// <summary>
        /// These read the instance fields directly. The list properties hand out the manager's own
        /// lists, so a caller that changes one changes the manager's state.
        /// </summary>
        public static int TotalProphecies { get => instance._totalProphecies; }
        public static int SkillSlotsLimitedByProphecies { get => instance._skillSlotsLimitedByProphecies; }
        public static int UnlockedSkillSlots { get => instance._unlockedSkillSlots; }
        public static List<SkillType> LockedSkills { get => instance._lockedSkills; }
        public static List<SkillType> UpgradedSkills { get => instance._upgradedSkills; }
        /// <summary>
        /// The only accessors that accept a missing instance. LockedItems then returns a new empty
        /// list, and OnLockedItemsChanged returns null, so callers of that event must check for
        /// null.
        /// </summary>
        public static List<SO_ItemBaseDefinition> LockedItems { get => instance == null ? new List<SO_ItemBaseDefinition>() : instance._lockedItems; }
        public static int TotalDarknessLimitBonus { get => instance._darknessLimitBonus; }
        public static int TotalStartingCoins { get => instance._startingCoinBonus; }

        public static UnityEvent OnMaxSkillSlotsChanged { get => instance._onUnlockedSkillSlotsChanged; }
        public static UnityEvent OnLockedSkillsChanged { get => instance._onLockedSkillsChanged; }
        public static UnityEvent OnUpgradedSkillsChanged { get => instance._onUpgradedSkillsChanged; }
        public static UnityEvent OnLockedItemsChanged { get => instance == null ? null : instance._onLockedItemsChanged; }
        public static UnityEvent<ProphecyCardType> OnNewCardsDrawn { get => instance._onNewCardDrawn; }
        public static UnityEvent<ProphecyCardType, ProphecyProgress> OnProphecyCardProgressUpdated { get => instance._onProphecyCardProgressUpdated; }
        public static UnityEvent<ProphecyCardType> OnProphecyFulfilled { get => instance._onProphechyFulfilled; }
        public static UnityEvent OnPropheciesDiscovered { get => instance._onPropheciesDiscovered; }
        public static UnityEvent OnPrerequisiteCardCompleted { get => instance._onPrerequisiteCardCompleted; }
        public static UnityEvent OnDarknessCurseLimitChanged { get => instance._onDarknessCurseLimitChanged; }
        public static UnityEvent OnProphecyStarted { get => instance._onProphecyStarted; }


        /// <summary>
        /// Must run before any static member is used. It creates the collections and events, then
        /// walks every card asset once. For each card it rebuilds the derived reward state from the
        /// account's completion flags and lowers stale progress targets. After the loop it starts
        /// follow-on cards, subscribes to events, builds the active snapshot, handles prerequisites
        /// and timed trackers, and registers the console commands.
        /// </summary>
        public void Init() {
            instance = this;

            _lockedSkills = new List<SkillType>();
            _upgradedSkills = new List<SkillType>();
            _lockedItems = new List<SO_ItemBaseDefinition>();
            _permanentStatBonuses = new List<S_Stat>();
            _timedProphecyProgresses = new List<S_TimedProphecyProgress>();

            _onUnlockedSkillSlotsChanged = new UnityEvent();
            _onNewCardDrawn = new UnityEvent<ProphecyCardType>();
            _onLockedSkillsChanged = new UnityEvent();
            _onUpgradedSkillsChanged = new UnityEvent();
            _onLockedItemsChanged = new UnityEvent();
            _onProphecyCardProgressUpdated = new UnityEvent<ProphecyCardType, ProphecyProgress>();
            _onProphechyFulfilled = new UnityEvent<ProphecyCardType>();
            _onPropheciesDiscovered = new UnityEvent();
            _onPrerequisiteCardCompleted = new UnityEvent();
            _onDarknessCurseLimitChanged = new UnityEvent();
            _onProphecyStarted = new UnityEvent();

            _allCards = new List<SO_ProphecyCard>();

            // WIP cards are skipped only for the visible list and count. They still reach the
            // achievement, reward and target checks below.
            foreach (SO_ProphecyCard card in _prophecyCards) {
                if (!card.name.Contains("WIP")) {
                    _totalProphecies++;
                    _allCards.Add(card);
                }

                // Steam achievements of completed cards are set again on every Init. An exception
                // from the Steam calls is logged and does not stop the loop.
                bool propechyCardCompleted = S_AccountManager.IsProphecyCardCompleted(card.CardID);
                if (propechyCardCompleted && !string.IsNullOrEmpty(card.SteamAchievementID)) {
                    try {
                        SteamUserStats.SetAchievement(card.SteamAchievementID);
                        SteamUserStats.StoreStats();
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                }

                // Rebuilds reward state from scratch. Pool cards add their skills or items only
                // while uncompleted, because those entries are still locked. Upgrades, stat
                // boosts, darkness bonus and starting coins count only for completed cards.
                // Duplicates are skipped for the skill and item lists but not for stat boosts, so
                // two completed cards with the same stat both add it.
                switch (card.ProphecyRewardType) {
                    case ProphecyRewardType.MaxSkillSlots:
                        _skillSlotsLimitedByProphecies++;
                        if (propechyCardCompleted) {
                            _unlockedSkillSlots++;
                        }
                        break;
                    case ProphecyRewardType.SkillAddedToPool:
                        if (!propechyCardCompleted) {
                            foreach (SkillType skill in card.SkillsToAddToPool) {
                                if (!_lockedSkills.Contains(skill))
                                    _lockedSkills.Add(skill);
                            }
                        }
                        break;
                    case ProphecyRewardType.UpgradeSkills:
                        if (propechyCardCompleted) {
                            foreach (SkillType skill in card.SkillsToUpgrade) {
                                if (!_upgradedSkills.Contains(skill))
                                    _upgradedSkills.Add(skill);
                            }
                        }
                        break;
                    case ProphecyRewardType.ItemAddedToPool:
                        if (!propechyCardCompleted) {
                            foreach (SO_ItemBaseDefinition item in card.ItemsToAddToPool) {
                                if (!_lockedItems.Contains(item))
                                    _lockedItems.Add(item);
                            }
                        }
                        break;
                    case ProphecyRewardType.PermanentStatBoost:
                        if (propechyCardCompleted) {
                            foreach (S_Stat stat in card.BonusPermanentStats) {
                                _permanentStatBonuses.Add(stat);
                            }
                        }
                        break;
                    case ProphecyRewardType.DarknessCurseLimitIncrease:
                        if (propechyCardCompleted) {
                            _darknessLimitBonus += card.DarknessCurseLimitBonus;
                        }
                        break;
                    case ProphecyRewardType.StartingCoinIncrease:
                        if (propechyCardCompleted) {
                            _startingCoinBonus += card.StartingCoinsBonus;
                        }
                        break;
                }

                // For cards still in progress, lowers the saved target to the card's current
                // requirement, so a smaller requirement on the asset reaches existing saves.
                // Example: saved target 50 with KillCount now 30 gives Min(30, 50) = 30, and the
                // account is updated. KillCount 80 gives Min(80, 50) = 50, and the saved target
                // stays. Card types not listed keep their saved target.
                if (!S_AccountManager.IsProphecyCardCompleted(card.CardID) && !S_AccountManager.GetProphecyFulfilled(card.CardID)) {
                    ProphecyProgress progress = S_AccountManager.GetProphecyProgress(card.CardID);
                    int targetCount = progress.TargetCount;
                    if (card is SO_ProphecyCard_KillCount) {
                        targetCount = Mathf.Min(((SO_ProphecyCard_KillCount)card).KillCount, targetCount);
                    } else if (card is SO_ProphecyCard_DamageEvent)  {
                        targetCount = Mathf.Min(((SO_ProphecyCard_DamageEvent)card).DamageAmount, targetCount);
                    } else if (card is SO_ProphecyCard_SpecificEvent) {
                        targetCount = Mathf.Min(((SO_ProphecyCard_SpecificEvent)card).Amount, targetCount);
                    } else if (card is SO_ProphecyCard_TimedEvent) {
                        targetCount = Mathf.Min(((SO_ProphecyCard_TimedEvent)card).Repetitions, targetCount);
                    }
                    if (progress.TargetCount > targetCount) {
                        S_AccountManager.AdjustProphecyTargetAmount(card.CardID, targetCount);
                    }
                }
            }

            // Starts, without messages or events, any card unlocked by an already completed card
            // that is neither completed nor active.
            FillInProphecies();

            // Subscribe events
            S_AccountManager.OnConsequenceAdded.AddListener(CheckPrerequisites);
            S_AccountManager.OnProphecyClaimed.AddListener(ClaimProphecy);
            S_AccountManager.OnProphecyIncremented.AddListener(ProphecyIncremented);

            // World handlers are attached only when a world manager exists. Without one, kill,
            // damage, purchase, status effect and chest cards get no progress from these events.
            if (S_WorldManager.Exists) {
                S_WorldManager.OnEnemyDeath.AddListener(EnemyDied);
                S_WorldManager.OnDamageReceived.AddListener(DamageReceived);
                S_WorldManager.OnRunEnded.AddListener(ResetSingleRunCounters);
                S_WorldManager.OnItemBought.AddListener(ItemBought);
                S_WorldManager.OnSkillBought.AddListener(SkillBought);
                S_WorldManager.OnSkillRemoved.AddListener(SkillRemoved);
                S_WorldManager.OnStatusEffectApplied.AddListener(ApplyStatusEffect);
                S_WorldManager.OnOpenChest.AddListener(OpenChest);
            }
            S_AccountManager.OnCurrencyAcquired.AddListener(CurrencyClaimed);
            S_AccountManager.OnWinStreakChanged.AddListener(WinStreakChanged);

            // Built after FillInProphecies, so it includes the cards started there.
            // StartAllTimedProphecies below reads it.
            _activeProphecies = GetActiveProphecyCards();
            CheckAllPrerequisites();
            // Timed cards restart their timer tracking on every load, because the timed progress
            // list lives only in memory. Progress inside a time window is never restored.
            StartAllTimedProphecies();

            // Single-run counters are cleared only for a fresh world. A world restored from saved
            // data keeps its run progress.
            if (S_WorldManager.Exists && !S_WorldManager.LoadedFromData) {
                ResetSingleRunCounters();
            }

            // Loaded from the account here, after the prerequisite check above. From this point it
            // stops OnPropheciesDiscovered from being raised a second time.
            _propheciesDiscoveredFired = S_AccountManager.GetPropheciesDiscovered();

            RegisterConsoleCommands();
        }

        /// <summary>
        /// Registers the debug console commands. The three commands that take a card name limit
        /// their first argument to lists from GetAllNonWipNames. Each of them rebuilds those lists
        /// after use, because starting, completing or clearing a card changes which names are
        /// valid.
        /// </summary>
        private void RegisterConsoleCommands() {
            S_Console.RegisterCommand(new ConsoleCommand(
                S_Console.ConsoleContext.InGame,
                "propheciesallreset",
                "Resets all prophecies.",
                "Prophecies reset.",
                () => {
                    S_AccountManager.ResetProphecies();
                    // None is passed, so new-card listeners are notified without a specific card.
                    _onNewCardDrawn.Invoke(ProphecyCardType.None);
                }
            ));
            _startProphecyCommand = new ConsoleCommand<string>(
                S_Console.ConsoleContext.InGame,
                "propheciesstart X",
                "Starts prophecy X.",
                string.Empty,
                (prophecy) => {
                    // Enum.TryParse matches the text against ProphecyCardType names and also
                    // accepts numeric strings. Any other text prints an error and changes nothing.
                    if (!Enum.TryParse(prophecy, out ProphecyCardType _prophecy)) {
                        S_Console.PrintErrorToConsole("Invalid prophecy name.");
                        return;
                    }

                    StartProphecy(_prophecy);
                    S_Console.PrintLineToConsole($"Prophecy {_prophecy} started.");

                    // Only the start and reset lists are refreshed here. The complete list already
                    // allows active cards, so starting a card does not change it.
                    _startProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(false, false));
                    _resetProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(true, true));
                }
            );
            _startProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(false, false));
            S_Console.RegisterCommand(_startProphecyCommand);

            _completeProphecyCommand = new ConsoleCommand<string>(
                S_Console.ConsoleContext.InGame,
                "propheciescomplete X",
                "Completes prophecy X. It doesn't need to be started first.",
                string.Empty,
                (prophecy) => {
                    if (!Enum.TryParse(prophecy, out ProphecyCardType _prophecy)) {
                        S_Console.PrintErrorToConsole("Invalid prophecy name.");
                        return;
                    }

                    // Completion goes through the account manager. In this class, rewards are
                    // applied only by ClaimProphecy, which runs through the OnProphecyClaimed
                    // subscription made in Init.
                    S_AccountManager.ClaimProphecy(_prophecy);
                    S_Console.PrintLineToConsole($"Prophecy {_prophecy} completed.");

                    _startProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(false, false));
                    _completeProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(false, true));
                    _resetProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(true, true));
                }
            );
            _completeProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(false, true));
            S_Console.RegisterCommand(_completeProphecyCommand);

            _resetProphecyCommand = new ConsoleCommand<string>(
                S_Console.ConsoleContext.InGame,
                "propheciesreset X",
                "Removes prophecy X from active and completed prophecies.",
                string.Empty,
                (prophecy) => {
                    if (!Enum.TryParse(prophecy, out ProphecyCardType _prophecy)) {
                        S_Console.PrintErrorToConsole("Invalid prophecy name.");
                        return;
                    }

                    // Clears the saved progress and the completed flag. Rewards already applied to
                    // this manager's lists and counters remain until the next Init rebuilds them.
                    S_AccountManager.DeleteProphecyProgress(_prophecy);
                    S_AccountManager.RemoveCompletedProphecy(_prophecy);
                    S_Console.PrintLineToConsole($"Prophecy {_prophecy} cleared.");

                    _startProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(false, false));
                    _completeProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(false, true));
                    _resetProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(true, true));
                }
            );
            _resetProphecyCommand.SetAllowedFirstArguments(GetAllNonWipNames(true, true));
            S_Console.RegisterCommand(_resetProphecyCommand);


            S_Console.RegisterCommand(new ConsoleCommand(
                S_Console.ConsoleContext.InGame,
                "propheciesallstart",
                "Starts all prophecies.",
                "All prophecies started.",
                () => {
                    // Iterates the raw asset list. StartProphecy skips cards that are already
                    // active or completed, and each card it does start shows its own message,
                    // raises its events and saves.
                    foreach (SO_ProphecyCard card in _prophecyCards) {
                        if (!card.name.Contains("WIP"))
                            StartProphecy(card.CardID);
                    }
                })
            );

            S_Console.RegisterCommand(new ConsoleCommand(
                S_Console.ConsoleContext.InGame,
                "propheciesallcomplete",
                "Completes all prophecies.",
                "prophecies unlocked.",
                () => {
                    // Claims every non-WIP card through the account manager, whatever state the
                    // card is in.
                    foreach (SO_ProphecyCard card in _prophecyCards) {
                        if (!card.name.Contains("WIP"))
                            S_AccountManager.ClaimProphecy(card.CardID);
                    }
                })
            );
        }

        /// <summary>
        /// Builds console argument lists of non-WIP card IDs. With allowCompleted false, completed
        /// cards are dropped; with allowActive false, active cards are dropped. Start uses (false,
        /// false), complete uses (false, true), and reset uses (true, true), which lists every
        /// non-WIP card.
        /// </summary>
        private string[] GetAllNonWipNames(bool allowCompleted, bool allowActive) {
            List<string> allowedNames = new List<string>();
            foreach (SO_ProphecyCard card in _prophecyCards) {
                if (allowCompleted || !S_AccountManager.IsProphecyCardCompleted(card.CardID)) {
                    if (allowActive || !S_AccountManager.ProphecyActive(card.CardID)) {
                        if (!card.name.Contains("WIP"))
                            allowedNames.Add(card.CardID.ToString());
                    }
                }
            }
            return allowedNames.ToArray();
        }

        /// <summary>
        /// Connects a player to stat, level and movement tracking and applies the permanent stat
        /// boosts collected so far. A second call with the same player adds the boosts and
        /// listeners again. With null, it only clears _player, and CheckStats then returns at once.
        /// </summary>
        public void RegisterPlayer(S_Player_Character player)
        {
            _player = player;
            if (_player != null) {
                _player.Stats.AddStats(_permanentStatBonuses.ToArray());
                _player.Stats.OnStatsChanged.AddListener((s) => CheckStats());
                _player.StatsController.OnLevelUp.AddListener(GainedALevel);
                _player.OnMovement.AddListener(PlayerTraveledDistance);
            }

            CheckStats();
        }

        /// <summary>
        /// Turns movement into whole metres for TravelDistance cards. A metre is reported only once
        /// the total exceeds 1, and at most one per call; the remainder carries over. Example: 0.7
        /// carried plus 0.6 gives 1.3, one metre is reported and 0.3 remains. A single 2.5 step
        /// from 0 reports one metre and leaves 1.5 for the next call.
        /// </summary>
        private void PlayerTraveledDistance(float dist) {
            _playerDistanceTraveled += dist;
            if (_playerDistanceTraveled > 1f) {
                _playerDistanceTraveled -= 1f;
                TraveledAMeter();
            }
        }

        /// <summary>
        /// For each completed card, starts every card it unlocks that is neither completed nor
        /// active. fireEvents is false, so nothing is shown, raised or saved here. A null
        /// UnlocksCards array is skipped.
        /// </summary>
        private void FillInProphecies() {
            for (int i = 0; i < _prophecyCards.Length; i++) {
                SO_ProphecyCard card = _prophecyCards[i];
                if (S_AccountManager.IsProphecyCardCompleted(card.CardID) && card.UnlocksCards != null) {
                    for (int x = 0; x < card.UnlocksCards.Length; x++) {
                        SO_ProphecyCard unlockedCard = card.UnlocksCards[x];
                        if (!S_AccountManager.IsProphecyCardCompleted(unlockedCard.CardID) && !S_AccountManager.ProphecyActive(unlockedCard.CardID)) {
                            StartProphecy(unlockedCard.CardID, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only StrayStar currency counts. The amount is passed on, but OnSpecificEvent replaces it
        /// with the account's current StrayStar total.
        /// </summary>
        private void CurrencyClaimed(CurrencyType type, int amount, bool firstTime) {
            if (type == CurrencyType.StrayStar) {
                OnSpecificEvent(SpecificProphecyEventType.AcquireStrayStars, amount);
            }
        }

        /// <summary>
        /// Each purchase or skill removal counts as one event.
        /// </summary>
        private void ItemBought() {
            OnSpecificEvent(SpecificProphecyEventType.BuyItems, 1);
        }

        private void SkillBought() {
            OnSpecificEvent(SpecificProphecyEventType.BuySkills, 1);
        }

        private void SkillRemoved() {
            OnSpecificEvent(SpecificProphecyEventType.RemoveSkills, 1);
        }

        /// <summary>
        /// The streak is passed as an absolute value, cast from long to int, and OnSpecificEvent
        /// stores it as the counter instead of adding it.
        /// </summary>
        private void WinStreakChanged(long winStreak) {
            OnSpecificEvent(SpecificProphecyEventType.ConsecutiveVictories, (int)winStreak);
        }

        /// <summary>
        /// Advances the timed trackers of active StatusEffectApplied cards when the applied effect
        /// is in the card's allowed list. A tracker that reports completion is removed, and i steps
        /// back so the next entry is not skipped; the fulfilment message and event follow. This
        /// method keeps progress only in the tracker and writes nothing to the account.
        /// </summary>
        private void ApplyStatusEffect(StatusEffect statusEffect) {
            foreach (KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in _activeProphecies) {
                SO_ProphecyCard card = pair.Key;
                if (card is SO_ProphecyCard_TimedEvent) {
                    SO_ProphecyCard_TimedEvent prophechyCard = card as SO_ProphecyCard_TimedEvent;
                    if (prophechyCard.TimedEventType == TimedProphecyEventType.StatusEffectApplied) {
                        for (int i = 0; i < _timedProphecyProgresses.Count; i++) {
                            S_TimedProphecyProgress timedProgress = _timedProphecyProgresses[i];
                            if (timedProgress.CardID == prophechyCard.CardID && prophechyCard.AllowedStatusEffect.Contains(statusEffect)) {
                                if (timedProgress.IncrementRepetitions(1)) {
                                    _timedProphecyProgresses.RemoveAt(i);
                                    i--;

                                    S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(prophechyCard);
                                    instance._onProphechyFulfilled.Invoke(prophechyCard.CardID);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like ApplyStatusEffect for OpenChest cards, but with no filter: every chest opened
        /// adds one repetition to each matching tracker.
        /// </summary>
        private void OpenChest() {
            foreach (KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in _activeProphecies) {
                SO_ProphecyCard card = pair.Key;
                if (card is SO_ProphecyCard_TimedEvent) {
                    SO_ProphecyCard_TimedEvent prophechyCard = card as SO_ProphecyCard_TimedEvent;
                    if (prophechyCard.TimedEventType == TimedProphecyEventType.OpenChest) {
                        for (int i = 0; i < _timedProphecyProgresses.Count; i++) {
                            S_TimedProphecyProgress timedProgress = _timedProphecyProgresses[i];
                            if (timedProgress.CardID == prophechyCard.CardID) {
                                if (timedProgress.IncrementRepetitions(1)) {
                                    _timedProphecyProgresses.RemoveAt(i);
                                    i--;

                                    S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(prophechyCard);
                                    instance._onProphechyFulfilled.Invoke(prophechyCard.CardID);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks active stat-requirement cards against the player's current stats. It runs on
        /// registration and on every stat change. A card passes only when every required stat is
        /// met; its progress is then incremented by one and fulfilment is announced.
        /// </summary>
        private void CheckStats()
        {
            if (_player == null) {
                return;
            }

            S_StatsController playerStats = _player.Stats;
            foreach (KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in _activeProphecies) {
                if (pair.Key is SO_ProphecyCard_StatRequirement) {
                    SO_ProphecyCard_StatRequirement card = pair.Key as SO_ProphecyCard_StatRequirement;
                    // Cards the account flags as completed or fulfilled are skipped, so a card is
                    // counted only until the account marks it.
                    if (!S_AccountManager.IsProphecyCardCompleted(card.CardID) && !S_AccountManager.GetProphecyFulfilled(card.CardID)) {
                        bool fulfilled = true;
                        for (int i = 0; i < card.RequiredStats.Length; i++) {
                            S_Stat requiredStat = card.RequiredStats[i];

                            // Calculate the real amount, taking buffs and resistances into account when needed
                            float playerStat = playerStats.GetStatAmount(requiredStat.Type);
                            // Resistance requirements add the AllResistances stat, and elemental
                            // damage requirements are multiplied by the elemental damage
                            // multiplier. Example: FireResistance 20 with AllResistances 10 gives
                            // 30, and IncreasedFireDamage 20 with a 1.5 multiplier also gives 30.
                            switch (requiredStat.Type) {
                                case StatType.FireResistance:
                                case StatType.FrostResistance:
                                case StatType.LightningResistance:
                                case StatType.DecayResistance:
                                case StatType.MagicResistance:
                                    playerStat += playerStats.GetStatAmount(StatType.AllResistances);
                                    break;
                                case StatType.IncreasedFireDamage:
                                case StatType.IncreasedFrostDamage:
                                case StatType.IncreasedLightningDamage:
                                    playerStat *= playerStats.CalculateMultiplier(StatType.IncreasedElementalDamage); // This one is a multiplier, not a flat stat
                                    break;
                            }

                            // Rounding up before the comparison lets a fractional value pass: 29.2
                            // becomes 30 and meets a requirement of 30. The first stat that is not
                            // met ends the check for this card.
                            if (Mathf.CeilToInt(playerStat) < requiredStat.Amount) {
                                fulfilled = false;
                                break;
                            }
                        }

                        if (fulfilled) {
                            S_AccountManager.IncrementProphecy(card.CardID, 1);
                            S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(card);
                            instance._onProphechyFulfilled.Invoke(card.CardID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the progress of every active card marked SingleRun and reports the new progress.
        /// It runs when a run ends and when Init starts a fresh world.
        /// </summary>
        private void ResetSingleRunCounters() {
            foreach (KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in _activeProphecies) {
                if (pair.Key.SingleRun) {
                    SO_ProphecyCard card = pair.Key;

                    S_AccountManager.ResetProphecyProgress(card.CardID);
                    _onProphecyCardProgressUpdated.Invoke(card.CardID, S_AccountManager.GetProphecyProgress(card.CardID));
                }
            }
        }

        /// <summary>
        /// Adds a tracker for each active timed card that is neither completed nor fulfilled.
        /// </summary>
        private void StartAllTimedProphecies() {
            foreach (KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in _activeProphecies) {
                if (pair.Key is SO_ProphecyCard_TimedEvent && !S_AccountManager.IsProphecyCardCompleted(pair.Key.CardID) && !S_AccountManager.GetProphecyFulfilled(pair.Key.CardID)) {
                    StartTimedEvent(pair.Key as SO_ProphecyCard_TimedEvent);
                }
            }
        }

        /// <summary>
        /// Builds an in-memory tracker from the card's settings. If a tracker with the same card ID
        /// already exists, both are kept, and the handlers advance every matching entry.
        /// </summary>
        private void StartTimedEvent(SO_ProphecyCard_TimedEvent card) {
            S_TimedProphecyProgress timed = new S_TimedProphecyProgress(
                card.CardID,
                card.TimedEventType,
                card.Amount,
                card.TimeInSeconds,
                card.Repetitions
            );
            _timedProphecyProgresses.Add(timed);
        }

        /// <summary>
        /// Builds a new dictionary of every uncompleted card whose saved target count is 0 or more;
        /// cards with a negative target are left out. Unlike GetAllActiveCards, it includes cards
        /// that are fulfilled but not yet claimed.
        /// </summary>
        public static Dictionary<SO_ProphecyCard, ProphecyProgress> GetActiveProphecyCards() {
            Dictionary<SO_ProphecyCard, ProphecyProgress> cards = new Dictionary<SO_ProphecyCard, ProphecyProgress>();

            foreach (SO_ProphecyCard card in instance._prophecyCards) {
                if (!S_AccountManager.IsProphecyCardCompleted(card.CardID)) {
                    ProphecyProgress progress = S_AccountManager.GetProphecyProgress(card.CardID);
                    if (progress.TargetCount >= 0) {
                        cards.Add(card, progress);
                    }
                }
            }

            return cards;
        }

        /// <summary>
        /// Returns the manager's own list of non-WIP cards, not a copy.
        /// </summary>
        public static List<SO_ProphecyCard> GetAllProphecyCards() {
            return instance._allCards;
        }

        /// <summary>
        /// Scans in asset order and returns the first card the account flags as fulfilled, or null
        /// if there is none. GetAllClaimableCards and HasClaimableProphecies use the same check.
        /// </summary>
        public static SO_ProphecyCard GetFirstClaimableCard() {
            foreach (SO_ProphecyCard card in instance._prophecyCards) {
                if (S_AccountManager.GetProphecyFulfilled(card.CardID)) {
                    return card;
                }
            }

            return null;
        }

        public static List<SO_ProphecyCard> GetAllClaimableCards() {
            List<SO_ProphecyCard> cards = new List<SO_ProphecyCard>();

            foreach (SO_ProphecyCard card in instance._prophecyCards) {
                if (S_AccountManager.GetProphecyFulfilled(card.CardID)) {
                    cards.Add(card);
                }
            }

            return cards;
        }

        /// <summary>
        /// Unlike GetActiveProphecyCards, this also drops fulfilled cards, so it lists only cards
        /// still in progress.
        /// </summary>
        public static List<SO_ProphecyCard> GetAllActiveCards() {
            List<SO_ProphecyCard> cards = new List<SO_ProphecyCard>();

            foreach (SO_ProphecyCard card in instance._prophecyCards) {
                if (!S_AccountManager.IsProphecyCardCompleted(card.CardID)
                         && !S_AccountManager.GetProphecyFulfilled(card.CardID)
                         && S_AccountManager.GetProphecyProgress(card.CardID).TargetCount >= 0) {
                    cards.Add(card);
                }
            }

            return cards;
        }

        /// <summary>
        /// The Contains check skips an asset listed twice, so each completed card appears once.
        /// </summary>
        public static List<SO_ProphecyCard> GetCompletedProphecyCards()
        {
            List<SO_ProphecyCard> cards = new List<SO_ProphecyCard>();

            foreach (SO_ProphecyCard card in instance._prophecyCards) {
                if (S_AccountManager.IsProphecyCardCompleted(card.CardID) && !cards.Contains(card)) {
                    cards.Add(card);
                }
            }

            return cards;
        }

        /// <summary>
        /// Counts over all assets, WIP included.
        /// </summary>
        public static int GetNumberOfCompletedProphecies() {
            int completed = 0;

            foreach (SO_ProphecyCard card in instance._prophecyCards) {
                if (S_AccountManager.IsProphecyCardCompleted(card.CardID))
                    completed++;
            }

            return completed;
        }

        /// <summary>
        /// Non-WIP total minus completed cards minus active snapshot cards, which include fulfilled
        /// ones. Example: 40 total, 12 completed and 5 active gives 23.
        /// </summary>
        public static int GetNumberOfUndiscoveredProphecies() {
            return TotalProphecies - GetNumberOfCompletedProphecies() - GetActiveProphecyCards().Count;
        }

        public static bool HasClaimableProphecies() {
            foreach (SO_ProphecyCard card in instance._prophecyCards) {
                if (S_AccountManager.GetProphecyFulfilled(card.CardID)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps each status effect to the amount required by the active EnemyStatusEffectDuration
        /// cards. Dictionary.Add throws if two such cards name the same effect.
        /// </summary>
        public static Dictionary<StatusEffect, int> HasPropheciesWithStatusEffectDuration() {
            Dictionary<StatusEffect, int> statusEffectsAndAmounts = new Dictionary<StatusEffect, int>();

            foreach (KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in GetActiveProphecyCards()) {
                SO_ProphecyCard_SpecificEvent card = pair.Key as SO_ProphecyCard_SpecificEvent;
                if (card != null && card.EventType == SpecificProphecyEventType.EnemyStatusEffectDuration) {
                    statusEffectsAndAmounts.Add(card.StatusEffect, card.Amount);
                }
            }

            return statusEffectsAndAmounts;
        }

        /// <summary>
        /// Static entry points for game code that reports these events. Each one calls
        /// OnSpecificEvent on the instance, so Init must have run.
        /// </summary>
        public static void ItemDiscarded() {
            instance.OnSpecificEvent(SpecificProphecyEventType.DiscardItems, 1);
        }

        public static void EquipNewItem() {
            instance.OnSpecificEvent(SpecificProphecyEventType.EquipNewItem, 1);
        }

        /// <summary>
        /// RegisterPlayer also attaches this to the player's level-up event.
        /// </summary>
        public static void GainedALevel() {
            instance.OnSpecificEvent(SpecificProphecyEventType.LevelUp, 1);
        }

        public static void SkillMaxedOut() {
            instance.OnSpecificEvent(SpecificProphecyEventType.MaxOutSkills, 1);
        }

        public static void TraveledAMeter() {
            instance.OnSpecificEvent(SpecificProphecyEventType.TravelDistance, 1);
        }

        /// <summary>
        /// count is the absolute number of skills in the same category and is stored as the
        /// counter, not added to it.
        /// </summary>
        public static void SetSkillsOfTheSameGroup(int count) {
            instance.OnSpecificEvent(SpecificProphecyEventType.HaveSkillsOfTheSameCategory, count);
        }

        /// <summary>
        /// OnSpecificEvent keeps the largest duration reported for cards that track this effect.
        /// </summary>
        public static void StatusEffectDuration(int amount, StatusEffect statusEffect) {
            instance.OnSpecificEvent(SpecificProphecyEventType.EnemyStatusEffectDuration, amount, statusEffect);
        }

        /// <summary>
        /// Runs in Init to pick up prerequisite consequences already stored on the account. For
        /// each uncompleted prerequisite card whose consequence exists, a card that is not active
        /// is queued while the initial prophecy is unfinished, and otherwise started and completed
        /// in one step. A card that is already active is incremented by one and the fulfilment
        /// message is shown. Cards with an empty consequence string are skipped.
        /// </summary>
        private void CheckAllPrerequisites() {
            foreach(SO_ProphecyCard card in _prophecyCards) {
                if (card is SO_ProphecyCard_Prerequisite) {
                    SO_ProphecyCard_Prerequisite _card = card as SO_ProphecyCard_Prerequisite;
                    if (_card.PrerequisiteConsequence != string.Empty && S_AccountManager.ConsequenceExists(_card.PrerequisiteConsequence)) {
                        if (!S_AccountManager.IsProphecyCardCompleted(card.CardID)) {
                            if (!S_AccountManager.ProphecyActive(card.CardID)) { // If it's the first time, start the Prophecy Card
                                // If the initial Prophecy hasn't ended yet, queue it for later
                                if (card.CardID != ProphecyCardType.BeginningOfTheEnd && !S_AccountManager.InitialProphecyCompleted()) {
                                    S_AccountManager.QueueProphecy(card.CardID);
                                } else {
                                    S_AccountManager.StartAndCompleteProphecy(card.CardID);

                                    // Invoke OnPropheciesDiscovered only when the first Prophecy Card is drawn
                                    if (!_propheciesDiscoveredFired) {
                                        _propheciesDiscoveredFired = true;
                                        _onPropheciesDiscovered.Invoke();
                                    }
                                }
                            } else { // If the card is already active, increment it
                                S_AccountManager.IncrementProphecy(card.CardID, 1);
                                S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(card);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a consequence added to the account. Cards whose prerequisite equals the string
        /// exactly are queued, started and completed, or incremented, as in CheckAllPrerequisites.
        /// Unlike that method, this path also shows the fulfilment message for a card it starts and
        /// completes, and raises OnPrerequisiteCardCompleted.
        /// </summary>
        private void CheckPrerequisites(string consequenceAdded)
        {
            foreach (SO_ProphecyCard card in _prophecyCards) {
                if (card is SO_ProphecyCard_Prerequisite && ((SO_ProphecyCard_Prerequisite)card).PrerequisiteConsequence == consequenceAdded
                    && !S_AccountManager.IsProphecyCardCompleted(card.CardID)) {

                    if (!S_AccountManager.ProphecyActive(card.CardID)) { // If it's the first time, start the Prophecy Card
                        // If the initial Prophecy hasn't ended yet, queue it for later
                        if (card.CardID != ProphecyCardType.BeginningOfTheEnd && !S_AccountManager.InitialProphecyCompleted()) {
                            S_AccountManager.QueueProphecy(card.CardID);
                        } else {
                            S_AccountManager.StartAndCompleteProphecy(card.CardID);
                            S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(card);

                            // Invoke OnPropheciesDiscovered only when the first Prophecy Card is drawn
                            if (!_propheciesDiscoveredFired) {
                                _propheciesDiscoveredFired = true;
                                _onPropheciesDiscovered.Invoke();
                            }

                            _onPrerequisiteCardCompleted.Invoke();
                        }
                    } else { // If the card is already active, increment it
                        S_AccountManager.IncrementProphecy(card.CardID, 1);
                        S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(card);
                    }
                }
            }
        }

        /// <summary>
        /// Checks each active kill-count card against the death. Every specifier set on the card
        /// must pass: enemy type or tag, equipped weapon base or type, killing skill or owned
        /// skill, damage type, required status effects, and the one-shot flag. A card that passes
        /// is incremented by one. Timed kill cards then advance their trackers, filtered by damage
        /// type and weapon only.
        /// </summary>
        private void EnemyDied(EnemyDeathData deathData) {
            foreach(KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in _activeProphecies) {
                SO_ProphecyCard card = pair.Key;
                if (card is SO_ProphecyCard_KillCount) {
                    SO_ProphecyCard_KillCount _card = card as SO_ProphecyCard_KillCount;
                    bool condition = true;

                    // For the tag check, one allowed tag on the enemy is enough.
                    if (_card.EnemySpecifier == KillCountEnemyType.SpecificEnemyType) {
                        if (!_card.AllowedEnemyTypes.Contains(deathData.EnemyType)) {
                            condition = false;
                        }
                    } else if (_card.EnemySpecifier == KillCountEnemyType.EnemiesWithTag) {
                        bool found = false;
                        for (int i = 0; i < deathData.Tags.Length; i++) {
                            if (_card.AllowedEnemyTags.Contains(deathData.Tags[i])) {
                                found = true;
                                break;
                            }
                        }
                        if (!found) {
                            condition = false;
                        }
                    }

                    // Weapon checks read the equipped weapon of the player singleton at the time
                    // of the kill.
                    if (_card.WeaponSpecifier == KillCountWeaponSpecifier.WhileWeaponBaseEquipped) {
                        SO_ItemBaseDefinition[] allowedBases = _card.AllowedWeaponBases;
                        if (!S_Player_Character.instance.Inventory.EquippedWeapon.ComesFromWeaponBases(allowedBases)) {
                            condition = false;
                        }
                    }

                    if (_card.WeaponSpecifier == KillCountWeaponSpecifier.WhileWeaponTypeEquipped) {
                        WeaponTypeSpecifier[] allAllowedSpecifiers = _card.AllowedWeaponTypeSpecifiers;
                        bool fits = false;
                        foreach (WeaponTypeSpecifier allowedSpecifier in allAllowedSpecifiers) {
                            if (S_Player_Character.instance.Inventory.EquippedWeapon.FitsWeaponSpecifier(allowedSpecifier)) {
                                fits = true;
                                break;
                            }
                        }
                        if (!fits) {
                            condition = false;
                        }
                    }

                    if (_card.SkillSpecifier == KillCountSkillSpecifier.SpecificSkill) {
                        if (!_card.AllowedSkillTypes.Contains(deathData.KilledBySkill)) {
                            condition = false;
                        }
                    } else if (_card.SkillSpecifier == KillCountSkillSpecifier.SkillAcquired) {
                        SkillType[] allowedSkills = _card.AllowedSkillTypes;
                        bool playerHasAllowedSkill = false;
                        foreach (SkillType allowedSkill in allowedSkills) {
                            if (S_Player_Character.instance.Skills.HasSkillOfType(allowedSkill)) {
                                playerHasAllowedSkill = true;
                                break;
                            }
                        }
                        if (!playerHasAllowedSkill) {
                            condition = false;
                        }
                    }

                    if (_card.DeathDamageType == DamageDealtTypeSpecifier.SpecificDamageType) {
                        if (!_card.AllowedDamageTypes.Contains(deathData.KilledByDamageType)) {
                            condition = false;
                        }
                    }

                    // Every required effect must be present: on the enemy for WithStatusEffect,
                    // and on the player for WhilePlayerHasStatus.
                    if (_card.EnemyStatusSpecifier == EnemyStatusSpecifier.WithStatusEffect) {
                        for (int i = 0; i < _card.RequiredStatusEffects.Length; i++) {
                            if (!deathData.StatusEffects.Contains(_card.RequiredStatusEffects[i])) {
                                condition = false;
                                break;
                            }
                        }
                    }

                    if (_card.EnemyStatusSpecifier == EnemyStatusSpecifier.WhilePlayerHasStatus) {
                        for (int i = 0; i < _card.RequiredStatusEffects.Length; i++) {
                            if (!S_Player_Character.instance.HasStatusEffect(_card.RequiredStatusEffects[i])) {
                                condition = false;
                                break;
                            }
                        }
                    }

                    // A OneShot card ignores kills that are not flagged as one-shot. Cards without
                    // OneShot accept both kinds.
                    if (_card.OneShot && !deathData.OneShot) {
                        condition = false;
                    }

                    if (condition) {
                        IncrementProphecy(card.CardID, 1);
                    }
                }

                if (card is SO_ProphecyCard_TimedEvent) {
                    SO_ProphecyCard_TimedEvent prophecyCard = card as SO_ProphecyCard_TimedEvent;
                    if (prophecyCard.TimedEventType == TimedProphecyEventType.KillEnemies) {
                        // Trackers are matched by card ID. Removing one steps i back, so the entry
                        // that moves into its place is still checked.
                        for (int i = 0; i < _timedProphecyProgresses.Count; i++) {
                            S_TimedProphecyProgress timedProgress = _timedProphecyProgresses[i];
                            if (timedProgress.CardID == prophecyCard.CardID) {
                                bool condition = true;

                                if (prophecyCard.DamageDealtTypeSpecifier == DamageDealtTypeSpecifier.SpecificDamageType) {
                                    if (!prophecyCard.AllowedDamageTypes.Contains(deathData.KilledByDamageType)) {
                                        condition = false;
                                    }
                                }

                                if (prophecyCard.WeaponSpecifier == KillCountWeaponSpecifier.WhileWeaponBaseEquipped) {
                                    SO_ItemBaseDefinition[] allowedBases = prophecyCard.AllowedWeaponBases;
                                    if (!S_Player_Character.instance.Inventory.EquippedWeapon.ComesFromWeaponBases(allowedBases)) {
                                        condition = false;
                                    }
                                }

                                if (prophecyCard.WeaponSpecifier == KillCountWeaponSpecifier.WhileWeaponTypeEquipped) {
                                    WeaponTypeSpecifier[] allAllowedSpecifiers = prophecyCard.AllowedWeaponTypeSpecifiers;
                                    bool fits = false;
                                    foreach (WeaponTypeSpecifier allowedSpecifier in allAllowedSpecifiers) {
                                        if (S_Player_Character.instance.Inventory.EquippedWeapon.FitsWeaponSpecifier(allowedSpecifier)) {
                                            fits = true;
                                            break;
                                        }
                                    }
                                    if (!fits) {
                                        condition = false;
                                    }
                                }

                                if (condition && timedProgress.IncrementRepetitions(1)) {
                                    _timedProphecyProgresses.RemoveAt(i);
                                    i--;

                                    S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(prophecyCard);
                                    instance._onProphechyFulfilled.Invoke(prophecyCard.CardID);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors EnemyDied for damage. Damage cards add the damage rounded up, with a minimum of
        /// 1: 0.2 adds 1 and 7.3 adds 8. DamageTaken cards accept only damage to the player, and
        /// any other source setting accepts only damage to other characters. Timed DealDamage cards
        /// add the same amount to their trackers, filtered by damage type and weapon only.
        /// </summary>
        private void DamageReceived(DamageReceivedData damageData) {
            foreach (KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in _activeProphecies) {
                SO_ProphecyCard card = pair.Key;
                if (card is SO_ProphecyCard_DamageEvent) {
                    SO_ProphecyCard_DamageEvent _card = card as SO_ProphecyCard_DamageEvent;
                    bool condition = true;

                    if (_card.DamageSourceSpecifier == DamageSourceSpecifier.DamageTaken) {
                        if (!(damageData.Character is S_Player_Character)) {
                            condition = false;
                        }
                    } else {
                        if (damageData.Character is S_Player_Character) {
                            condition = false;
                        }
                    }

                    if (_card.DamageDealtTypeSpecifier == DamageDealtTypeSpecifier.SpecificDamageType) {
                        if (!_card.AllowedDamageTypes.Contains(damageData.Damage.Type)) {
                            condition = false;
                        }
                    }

                    if (_card.EnemySpecifier == KillCountEnemyType.SpecificEnemyType) {
                        if (!_card.AllowedEnemyTypes.Contains(damageData.EnemyType)) {
                            condition = false;
                        }
                    }

                    if (_card.WeaponSpecifier == KillCountWeaponSpecifier.WhileWeaponBaseEquipped) {
                        SO_ItemBaseDefinition[] allowedBases = _card.AllowedWeaponBases;
                        if (!S_Player_Character.instance.Inventory.EquippedWeapon.ComesFromWeaponBases(allowedBases)) {
                            condition = false;
                        }
                    }

                    if (_card.WeaponSpecifier == KillCountWeaponSpecifier.WhileWeaponTypeEquipped) {
                        WeaponTypeSpecifier[] allAllowedSpecifiers = _card.AllowedWeaponTypeSpecifiers;
                        bool fits = false;
                        foreach (WeaponTypeSpecifier allowedSpecifier in allAllowedSpecifiers) {
                            if (S_Player_Character.instance.Inventory.EquippedWeapon.FitsWeaponSpecifier(allowedSpecifier)) {
                                fits = true;
                                break;
                            }
                        }
                        if (!fits) {
                            condition = false;
                        }
                    }

                    if (_card.SkillSpecifier == KillCountSkillSpecifier.SpecificSkill) {
                        if (!_card.AllowedSkillTypes.Contains(damageData.SkillOwner)) {
                            condition = false;
                        }
                    }

                    // Each required flag must share at least one bit with the damage flags. One
                    // missing flag fails the card.
                    if (_card.DamageDealtFlagsSpecifier == DamageDealtFlagsSpecifier.WithSpecificFlags) {
                        for (int i = 0; i < _card.RequiredFlags.Length; i++) {
                            if ((damageData.Flags & _card.RequiredFlags[i]) == 0) {
                                condition = false;
                                break;
                            }
                        }
                    }

                    if (_card.EnemyStatusSpecifier == EnemyStatusSpecifier.WithStatusEffect) {
                        for (int i = 0; i < _card.RequiredStatusEffects.Length; i++) {
                            if (!damageData.StatusEffects.Contains(_card.RequiredStatusEffects[i])) {
                                condition = false;
                                break;
                            }
                        }
                    }

                    if (condition) {
                        IncrementProphecy(card.CardID, Mathf.Max(1, Mathf.CeilToInt(damageData.Damage.Amount)));
                    }
                }

                if (card is SO_ProphecyCard_TimedEvent) {
                    SO_ProphecyCard_TimedEvent prophecyCard = card as SO_ProphecyCard_TimedEvent;
                    if (prophecyCard.TimedEventType == TimedProphecyEventType.DealDamage) {
                        for (int i = 0; i < _timedProphecyProgresses.Count; i++) {
                            S_TimedProphecyProgress timedProgress = _timedProphecyProgresses[i];
                            if (timedProgress.CardID == prophecyCard.CardID) {
                                bool condition = true;

                                if (prophecyCard.DamageDealtTypeSpecifier == DamageDealtTypeSpecifier.SpecificDamageType) {
                                    if (!prophecyCard.AllowedDamageTypes.Contains(damageData.Damage.Type)) {
                                        condition = false;
                                    }
                                }

                                if (prophecyCard.WeaponSpecifier == KillCountWeaponSpecifier.WhileWeaponBaseEquipped) {
                                    SO_ItemBaseDefinition[] allowedBases = prophecyCard.AllowedWeaponBases;
                                    if (!S_Player_Character.instance.Inventory.EquippedWeapon.ComesFromWeaponBases(allowedBases)) {
                                        condition = false;
                                    }
                                }

                                if (prophecyCard.WeaponSpecifier == KillCountWeaponSpecifier.WhileWeaponTypeEquipped) {
                                    WeaponTypeSpecifier[] allAllowedSpecifiers = prophecyCard.AllowedWeaponTypeSpecifiers;
                                    bool fits = false;
                                    foreach (WeaponTypeSpecifier allowedSpecifier in allAllowedSpecifiers) {
                                        if (S_Player_Character.instance.Inventory.EquippedWeapon.FitsWeaponSpecifier(allowedSpecifier)) {
                                            fits = true;
                                            break;
                                        }
                                    }
                                    if (!fits) {
                                        condition = false;
                                    }
                                }

                                if (condition && timedProgress.IncrementRepetitions(Mathf.Max(1, Mathf.CeilToInt(damageData.Damage.Amount)))) {
                                    _timedProphecyProgresses.RemoveAt(i);
                                    i--;

                                    S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(prophecyCard);
                                    instance._onProphechyFulfilled.Invoke(prophecyCard.CardID);
                                }
                            }
                        }
                    }
                }

                // This reset does not depend on the checks above. Every player hit clears the
                // progress of kill-count cards set to reset on damage, and the cleared progress is
                // reported at once.
                if (card is SO_ProphecyCard_KillCount && ((SO_ProphecyCard_KillCount)card).ResetCondition == ProphecyResetCondition.OnDamageTaken
                     && damageData.Character.IsPlayer) {
                    S_AccountManager.ResetProphecyProgress(card.CardID);
                    _onProphecyCardProgressUpdated.Invoke(card.CardID, S_AccountManager.GetProphecyProgress(card.CardID));
                }
            }
        }

        /// <summary>
        /// Sends a specific event to the matching active cards. Same-category skills and
        /// consecutive victories set the counter to amount. AcquireStrayStars sets it to the
        /// account's current StrayStar total. A status effect duration keeps the larger of amount
        /// and the stored progress, and only for the card's own effect. Every other event adds
        /// amount. Example: stored duration 4 with amount 3 stays 4, and amount 6 sets 6.
        /// </summary>
        private void OnSpecificEvent(SpecificProphecyEventType type, int amount, StatusEffect statusEffect = StatusEffect.None) {
            foreach (KeyValuePair<SO_ProphecyCard, ProphecyProgress> pair in _activeProphecies) {
                SO_ProphecyCard card = pair.Key;
                if (card is SO_ProphecyCard_SpecificEvent) {
                    SO_ProphecyCard_SpecificEvent _card = card as SO_ProphecyCard_SpecificEvent;
                    if (_card.EventType == type) {
                        if (type == SpecificProphecyEventType.HaveSkillsOfTheSameCategory || type == SpecificProphecyEventType.ConsecutiveVictories) {
                            SetProphecyCounter(card.CardID, amount);
                        } else if (type == SpecificProphecyEventType.AcquireStrayStars) {
                            SetProphecyCounter(card.CardID, S_AccountManager.GetCurrencyAmount(CurrencyType.StrayStar));
                        } else if (statusEffect != StatusEffect.None) {
                            if (_card.StatusEffect == statusEffect) {
                                ProphecyProgress progress = S_AccountManager.GetProphecyProgress(card.CardID);
                                SetProphecyCounter(card.CardID, Mathf.Max(amount, progress.CurrentValue));
                            }
                        } else {
                            IncrementProphecy(card.CardID, amount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Manually have prophecy card progress incremented by a certain amount.
        /// </summary>
        /// <param name="cardID">Type of card to be incremented.</param>
        /// <param name="amount">Amount to increment the prophecy counter.</param>
        public static void IncrementProphecy(ProphecyCardType cardID, int amount) {
            // The message and event are raised only when the account call returns true and the
            // card is then flagged fulfilled. The card asset is looked up by ID for the message.
            if (S_AccountManager.IncrementProphecy(cardID, amount) && S_AccountManager.GetProphecyFulfilled(cardID)) {
                S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(instance._prophecyCards.ToList().Find(x => x.CardID == cardID));
                instance._onProphechyFulfilled.Invoke(cardID);
            }
        }

        /// <summary>
        /// Manually change the amount of a prophecy card's progress.
        /// </summary>
        /// <param name="cardID">ID of the card to change the progress of.</param>
        /// <param name="amount">Value to set progress to.</param>
        public static void SetProphecyCounter(ProphecyCardType cardID, int amount) {
            // Uses the same announcement rule as IncrementProphecy, but the account counter is set
            // to amount instead of added to.
            if (S_AccountManager.SetProphecyCounter(cardID, amount) && S_AccountManager.GetProphecyFulfilled(cardID)) {
                S_UI_OnscreenMessagesCanvas.ShowProphecyFulfilled(instance._prophecyCards.ToList().Find(x => x.CardID == cardID));
                instance._onProphechyFulfilled.Invoke(cardID);
            }
        }

        /// <summary>
        /// Runs when the account manager reports a claim. It applies the card's reward to this
        /// manager's state and raises the matching change event, then starts the cards the claim
        /// unlocks. It saves if any card started, sets the card's Steam achievement and rebuilds
        /// the snapshot. For an unknown ID it only rebuilds the snapshot.
        /// </summary>
        private void ClaimProphecy(ProphecyCardType cardID) {
            SO_ProphecyCard card = _prophecyCards.ToList().Find(x => x.CardID == cardID);
            if (card != null) {
                // Pool and upgrade rewards raise their event only when a list actually changed.
                // Skills or items that are already unlocked are ignored. StartingCoinIncrease
                // raises no event.
                if (card.ProphecyRewardType == ProphecyRewardType.MaxSkillSlots) {
                    _unlockedSkillSlots++;
                    _onUnlockedSkillSlotsChanged.Invoke();
                } else if (card.ProphecyRewardType == ProphecyRewardType.SkillAddedToPool) {
                    bool unlocked = false;
                    foreach (SkillType skill in card.SkillsToAddToPool) {
                        if (_lockedSkills.Contains(skill)) {
                            unlocked = true;
                            _lockedSkills.Remove(skill);
                        }
                    }

                    if (unlocked) {
                        _onLockedSkillsChanged.Invoke();
                    }
                } else if (card.ProphecyRewardType == ProphecyRewardType.UpgradeSkills) {
                    bool upgraded = false;
                    foreach (SkillType skill in card.SkillsToUpgrade) {
                        if (!_upgradedSkills.Contains(skill)) {
                            upgraded = true;
                            _upgradedSkills.Add(skill);
                        }
                    }

                    if (upgraded) {
                        _onUpgradedSkillsChanged.Invoke();
                    }
                } else if (card.ProphecyRewardType == ProphecyRewardType.ItemAddedToPool) {
                    bool unlocked = false;
                    foreach (SO_ItemBaseDefinition item in card.ItemsToAddToPool) {
                        if (_lockedItems.Contains(item)) {
                            unlocked = true;
                            _lockedItems.Remove(item);
                        }
                    }

                    if (unlocked) {
                        _onLockedItemsChanged.Invoke();
                    }
                } else if (card.ProphecyRewardType == ProphecyRewardType.PermanentStatBoost) {
                    foreach (S_Stat stat in card.BonusPermanentStats) {
                        _permanentStatBonuses.Add(stat);
                        // With no player, the stat is only recorded, and RegisterPlayer applies it.
                        if (_player != null)
                            _player.Stats.AddStat(stat);
                    }
                } else if (card.ProphecyRewardType == ProphecyRewardType.DarknessCurseLimitIncrease) {
                    _darknessLimitBonus += card.DarknessCurseLimitBonus;
                    _onDarknessCurseLimitChanged.Invoke();
                } else if (card.ProphecyRewardType == ProphecyRewardType.StartingCoinIncrease) {
                    _startingCoinBonus += card.StartingCoinsBonus;
                }

                // Start newly unlocked cards
                bool cardsUnlocked = false;
                // Queued cards start with fireEvents false, so they show no message and do not
                // save themselves. The save below covers them.
                if (cardID == ProphecyCardType.BeginningOfTheEnd) { // If a Beginning of the End card is complete, start all queued Prophecies
                    ProphecyCardType[] queuedPropecies = S_AccountManager.GetQueuedProphecies();
                    for (int i = 0; i < queuedPropecies.Length; i++) {
                        SO_ProphecyCard queuedProphecy = _prophecyCards.ToList().Find(x => x.CardID == queuedPropecies[i]);
                        if (queuedProphecy != null) {
                            if (StartProphecy(queuedProphecy.CardID, false)) {
                                cardsUnlocked = true;
                            }
                        }
                    }
                }

                // Directly unlocked cards start with full events and their own save. StartProphecy
                // returns false for cards already active or completed, and those do not count as
                // unlocked.
                for (int i = 0; i < card.UnlocksCards.Length; i++) {
                    SO_ProphecyCard unlockedCard = card.UnlocksCards[i];
                    if (unlockedCard != null) {
                        if (StartProphecy(unlockedCard.CardID)) {
                            cardsUnlocked = true;
                        }
                    }
                }

                // Started cards with events have already raised the discovered event, so this
                // branch raises it only when every started card was a queued one.
                if (cardsUnlocked) {
                    if (!_propheciesDiscoveredFired) {
                        _propheciesDiscoveredFired = true;
                        _onPropheciesDiscovered.Invoke();
                    }
                    S_AccountManager.SaveProfile();
                }

                if (!string.IsNullOrEmpty(card.SteamAchievementID)) {
                    SteamUserStats.SetAchievement(card.SteamAchievementID);
                    SteamUserStats.StoreStats();
                }
            }

            // Rebuilt even for an unknown ID, so the claimed card leaves the handlers' snapshot.
            _activeProphecies = GetActiveProphecyCards();
        }

        /// <summary>
        /// Starts a Prophecy Card instantly.
        /// </summary>
        /// <param name="cardID">Card type to start.</param>
        public static bool StartProphecy(ProphecyCardType cardID, bool fireEvents = true) {
            // Returns true only when the card exists and was neither completed nor active. The
            // account target depends on the card type: KillCount starting from StartingKillCount,
            // DamageAmount, Amount or Repetitions, and 1 for any other type.
            SO_ProphecyCard card = instance._prophecyCards.ToList().Find(x => x.CardID == cardID);
            if (card == null) {
                return false;
            }

            if (!S_AccountManager.IsProphecyCardCompleted(card.CardID) && !S_AccountManager.ProphecyActive(card.CardID)) {
                if (card is SO_ProphecyCard_KillCount) {
                    S_AccountManager.StartProphecy(card.CardID, (card as SO_ProphecyCard_KillCount).KillCount, (card as SO_ProphecyCard_KillCount).StartingKillCount);
                } else if (card is SO_ProphecyCard_DamageEvent) {
                    S_AccountManager.StartProphecy(card.CardID, (card as SO_ProphecyCard_DamageEvent).DamageAmount, 0);
                } else if (card is SO_ProphecyCard_SpecificEvent) {
                    S_AccountManager.StartProphecy(card.CardID, (card as SO_ProphecyCard_SpecificEvent).Amount, 0);

                    SO_ProphecyCard_SpecificEvent _card = card as SO_ProphecyCard_SpecificEvent;
                    // Stray star cards start at the current currency total, so stars already owned
                    // count. Consecutive-victory cards call ResetWinStreak when they start.
                    if (_card.EventType == SpecificProphecyEventType.AcquireStrayStars) {
                        S_AccountManager.SetProphecyCounter(card.CardID, S_AccountManager.GetCurrencyAmount(CurrencyType.StrayStar));
                    } else if (_card.EventType == SpecificProphecyEventType.ConsecutiveVictories) {
                        S_AccountManager.ResetWinStreak();
                    }
                } else if (card is SO_ProphecyCard_TimedEvent) {
                    S_AccountManager.StartProphecy(card.CardID, (card as SO_ProphecyCard_TimedEvent).Repetitions, 0);

                    // Timed cards also get an in-memory tracker at once, which the timed handlers
                    // advance.
                    instance.StartTimedEvent((SO_ProphecyCard_TimedEvent)card);
                } else {
                    S_AccountManager.StartProphecy(card.CardID, 1, 0);
                }

                // With fireEvents false, as in FillInProphecies and queued starts, the card starts
                // silently and is not saved here, so the caller decides when to save.
                if (fireEvents) {
                    if (!instance._propheciesDiscoveredFired) {
                        instance._propheciesDiscoveredFired = true;
                        instance._onPropheciesDiscovered.Invoke();
                    }

                    S_UI_OnscreenMessagesCanvas.ShowProphecyUnlocked(card.CardName);
                    instance._onNewCardDrawn.Invoke(cardID);
                    S_AccountManager.SaveProfile();

                    instance._onProphecyStarted.Invoke();
                }

                // Refreshes the static snapshot so the handlers see the new card.
                instance._activeProphecies = GetActiveProphecyCards();
                var customEvent = new CustomEvent("ProphecyDiscovered");
                customEvent.Add("CharacterClass", S_AccountManager.GetCurrentProfile().SelectedCharacter.ToString());
                customEvent.Add("Crossing", (int)S_AccountManager.TotalCrossings);
                customEvent.Add("IsDemo", false);
                customEvent.Add("ProphecyID", card.CardID.ToString());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes progress updates to listeners for every card except prerequisite cards. An ID
        /// with no matching asset is still passed on.
        /// </summary>
        private void ProphecyIncremented(ProphecyCardType cardID) {
            SO_ProphecyCard card = _prophecyCards.ToList().Find(x => x.CardID == cardID);
            if (card != null && card is SO_ProphecyCard_Prerequisite) {
                return;
            }

            _onProphecyCardProgressUpdated.Invoke(cardID, S_AccountManager.GetProphecyProgress(cardID));
        }
    }
}
