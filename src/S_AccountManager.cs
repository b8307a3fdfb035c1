/*
 * Keeps a list of account profiles loaded from binary files in the persistent data folder and
 * tracks one selected profile in a static field. Gameplay changes to currency, consequences,
 * perks, ruin levels, prophecies, compendium progress and win streak are routed to that profile
 * and mostly written straight back to disk. Init must run first: it sets the static instance,
 * loads the files, picks the selected profile from PlayerPrefs, creates the events and registers
 * the console commands. Many static members dereference the instance or the selected profile
 * without a null check. Most mutators follow one pattern: change the profile, raise an event where
 * one exists, then call SaveProfile.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CyroRia.Combat;
using CyroRia.Compendium;
using CyroRia.Console;
using FMODUnity;
using CyroRia;
using CyroRia.ProphecyCards;
using CyroRia.Stars;
using CyroRia.World;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// S_AccountManager handles the saving and loading of account profiles:
/// currency,
/// unlocked characters,
/// perks, prophecies and compendium progress.
/// </summary>

public class S_AccountManager : MonoBehaviour
{
    /// <summary>
    /// Init only loads files whose name contains this prefix, and GetSaveName puts it at the front
    /// of every file it writes.
    /// </summary>
    static string saveGamePrefix = "smplrpg_account";
    /// <summary>
    /// Loading and the bulk delete in DeleteProfileFiles both match files by this extension; the
    /// bulk delete ignores the prefix.
    /// </summary>
    static string saveGameFileExtension = ".gd";


    /// <summary>
    /// Set in Init; the event properties and the profile-list accessors read it directly, so using
    /// them before Init throws.
    /// </summary>
    static S_AccountManager _instance;
    const string SELECTED_PROFILE = "SelectedProfileName";
    /// <summary>
    /// Static and shared by every call; it is the only profile the mutators below change and save.
    /// Stays null when no profile file was loaded and none has been created.
    /// </summary>
    static S_AccountData _selectedAccountData;
    /// <summary>
    /// These events are only created in Init, after the profiles have been loaded.
    /// </summary>
    UnityEvent<string> _onConsequenceAdded;
    UnityEvent<ProphecyCardType> _onProphecyClaimed;
    UnityEvent<ProphecyCardType> _onProphecyIncremented;
    UnityEvent<CurrencyType, int, bool> _onCurrencyAcquired;
    UnityEvent<long> _onWinStreakChanged;
    /// <summary>
    /// Every profile loaded or created in this session; the console commands look profiles up here
    /// by Name.
    /// </summary>
    List<S_AccountData> _availableDataFiles;
    /// <summary>
    /// Kept as fields so the create and delete commands can refresh the allowed profile-name
    /// arguments after the list changes.
    /// </summary>
    ConsoleCommand<string> _deleteAccountCommand;
    ConsoleCommand<string> _switchAccountCommand;

    /// <summary>
    /// These properties go through _instance, so reading them before Init throws.
    /// </summary>
    public static UnityEvent<string> OnConsequenceAdded { get { return _instance._onConsequenceAdded; } }
    public static UnityEvent<ProphecyCardType> OnProphecyClaimed { get { return _instance._onProphecyClaimed; } }
    public static UnityEvent<ProphecyCardType> OnProphecyIncremented { get { return _instance._onProphecyIncremented; } }
    public static UnityEvent<CurrencyType, int, bool> OnCurrencyAcquired { get { return _instance._onCurrencyAcquired; } }
    public static UnityEvent<long> OnWinStreakChanged { get { return _instance._onWinStreakChanged; } }

    public static long TotalCrossings
    {
        get => _selectedAccountData.TotalCrossings;
    }

    public static long WinStreak
    {
        get => _selectedAccountData.WinStreak;
    }

    /// <summary>
    /// Order matters: profiles are loaded before the events exist, and console commands come last
    /// because their allowed arguments come from the loaded profile names.
    /// </summary>
    public void Init(bool autoSave)
    {
        _instance = this;
        
        _availableDataFiles = new List<S_AccountData>();

        string selectedProfile = string.Empty;
        // The stored value is compared against each profile's save-ready name, the same string
        // SelectProfile writes.
        if (PlayerPrefs.HasKey(SELECTED_PROFILE))
            selectedProfile = PlayerPrefs.GetString(SELECTED_PROFILE);
        
        //load all available profiles
        DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath);
        if (Directory.Exists(Application.persistentDataPath))
        {
            FileInfo[] fileInfos = dirInfo.GetFiles("*" + saveGameFileExtension);
            foreach (FileInfo fileInfo in fileInfos)
            {
                // A file such as smplrpg_account_abc.gd passes this check; any other .gd file in
                // the folder is skipped.
                if (fileInfo.Name.Contains(saveGamePrefix))
                {
                    // Load deletes a file it cannot deserialize, so a corrupt profile is removed
                    // from disk here and is simply not listed.
                    S_AccountData data = Load<S_AccountData>(fileInfo.Name);
                    if(data != null)
                    {
                        // A profile with no stored name takes its file name minus the extension,
                        // so smplrpg_account_abc.gd becomes smplrpg_account_abc.
                        if(string.IsNullOrEmpty(data.Name))
                            data.Name = Path.GetFileNameWithoutExtension(fileInfo.Name);
                        data.FillOutMissingData();
                        _availableDataFiles.Add(data);
                        
                        if(data.GetSaveGameReadyName() == selectedProfile)
                            _selectedAccountData = data;
                    }
                }
            }
        }

        // If no file matched the stored selection, the first loaded file is selected; its position
        // depends on the order GetFiles returns.
        if(_selectedAccountData == null && _availableDataFiles.Count > 0)
            _selectedAccountData = _availableDataFiles[0];

        _onConsequenceAdded = new UnityEvent<string>();
        _onProphecyClaimed = new UnityEvent<ProphecyCardType>();
        _onProphecyIncremented = new UnityEvent<ProphecyCardType>();
        _onCurrencyAcquired = new UnityEvent<CurrencyType, int, bool>();
        _onWinStreakChanged = new UnityEvent<long>();

        
        RegisterConsoleCommands();
    }

    /// <summary>
    /// Feeds the allowed-argument lists of the switch and delete commands.
    /// </summary>
    string[] GetAvailableDataNames()
    {
        List<string> names = new List<string>();
        foreach (S_AccountData data in _availableDataFiles)
        {
            names.Add(data.Name);
        }
        return names.ToArray();
    }

    void RegisterConsoleCommands()
    {
        //add currency
        ConsoleCommand<string, int> addCurrencyConsoleCommand = new ConsoleCommand<string, int>(S_Console.ConsoleContext.None, "addcurrency X Y",
            "Adds Y amount of X currency.",
            "",
            (currency, amount) =>
            {
                CurrencyType type;
                // The parse ignores case, so straystar is accepted as well as StrayStar.
                bool valid = Enum.TryParse(currency, true, out type);
                if(!valid)
                {
                    S_Console.PrintErrorToConsole("Invalid currency type.");
                    return;
                }
                AddCurrency(type, amount);
            });
        // Only StrayStar is offered as an allowed first argument, although the lambda would parse
        // any currency name.
        addCurrencyConsoleCommand.SetAllowedFirstArguments((CurrencyType.StrayStar.ToString()));
        S_Console.RegisterCommand(addCurrencyConsoleCommand);
        // Key T runs this command, adding one StrayStar, which also raises the star budget that
        // GetMaxStars reads.
        S_Console.RegisterBinding("addcurrency StrayStar 1", KeyCode.T);

        //unlock character
        ConsoleCommand<string> unlockCharacterConsoleCommand = new ConsoleCommand<string>(S_Console.ConsoleContext.None, "unlockcharacter X",
            "Unlocks playable character X.",
            "",
            (character) =>
            {
                PlayerCharacter finalCharacter;
                // The literal Random is rejected before parsing, as is anything that is not a
                // PlayerCharacter name.
                if(character == "Random" || !Enum.TryParse(character, true, out finalCharacter))
                {
                    S_Console.PrintErrorToConsole("Invalid player character.");
                    return;
                }
                // The Elementalist class is unlocked by the "MageUnlocked" consequence (S_AccountData.AddConsequence).
                AddConsequence((finalCharacter == PlayerCharacter.Elementalist ? "Mage" : finalCharacter.ToString()) + "Unlocked");
            });
        // This list, minus the first declared enum name, is reused for switchcharacter further
        // down.
        List<string> names = new List<string>(Enum.GetNames(typeof(PlayerCharacter)));
        // Drops the first declared PlayerCharacter name from the allowed arguments.
        names.RemoveAt(0);
        unlockCharacterConsoleCommand.SetAllowedFirstArguments(names.ToArray());
        S_Console.RegisterCommand(unlockCharacterConsoleCommand);

        
        //switch profile
        _switchAccountCommand = new ConsoleCommand<string>(S_Console.ConsoleContext.None, "switchprofile X",
            "Switches profile to X.",
            "",
            (account) => {
                // The match on Name is exact and case-sensitive.
                S_AccountData data = _availableDataFiles.Find(x => x.Name == account);
                if (data == null)
                {
                    S_Console.PrintErrorToConsole("Invalid account name.");
                    return;
                }

                // The run save is removed before switching. In game, the in-game commands are also
                // cleared and the main scene is reloaded.
                S_WorldManager.DeleteRunSaveSilently();
                SelectProfile(data);
                if (S_Console.Ingame)
                {
                    S_Console.ClearIngameCommands();
                    SceneManager.LoadScene((int)GameScenes.MAIN);
                }
                SelectProfile(data);

            });
        _switchAccountCommand.SetAllowedFirstArguments(GetAvailableDataNames());
        S_Console.RegisterCommand(_switchAccountCommand);

        //create new profile 
        S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.None, "createnewprofile",
            "Creates new profile and switches to it.",
            "",
            () => {
                // The profile name is a new GUID with its hyphens stripped, 32 hexadecimal
                // characters.
                S_AccountData data = CreateNewProfile(Guid.NewGuid().ToString().Replace("-", ""));

                S_WorldManager.DeleteRunSaveSilently();
                SelectProfile(data);
                if (S_Console.Ingame)
                {
                    S_Console.ClearIngameCommands();
                    SceneManager.LoadScene((int)GameScenes.MAIN);
                }
                // Refreshes both commands' allowed names now that the list has grown.
                _deleteAccountCommand.SetAllowedFirstArguments(GetAvailableDataNames());
                _switchAccountCommand.SetAllowedFirstArguments(GetAvailableDataNames());
            }));

        S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.None, "profileinfo",
            "Prints information about the currently active profile.",
            "",
            () => {
                S_Console.PrintLineToConsole("Active profile: " + _selectedAccountData.Name);
                S_Console.PrintLineToConsole("Attempts: " + _selectedAccountData.GetTotalAttempts());
            }));

        //delete saved account
        _deleteAccountCommand = new ConsoleCommand<string>(S_Console.ConsoleContext.None, "deleteprofile X",
            "Deletes profile X.",
            "",
            (account) =>
            {
                S_AccountData data = _availableDataFiles.Find(x => x.Name == account);
                if (data == null)
                {
                    S_Console.PrintErrorToConsole("Invalid account name.");
                    return;
                }
                // The active profile cannot be deleted; the user must switch to another profile
                // first.
                if(data == _selectedAccountData)
                {
                    S_Console.PrintErrorToConsole("Cannot delete selected account.");
                    return;
                }
                DeleteProfile(data);
                _deleteAccountCommand.SetAllowedFirstArguments(GetAvailableDataNames());
                _switchAccountCommand.SetAllowedFirstArguments(GetAvailableDataNames());
            });
        _deleteAccountCommand.SetAllowedFirstArguments(GetAvailableDataNames());
        S_Console.RegisterCommand(_deleteAccountCommand);


        //switch character
        ConsoleCommand<string> switchCharacterConsoleCommand = new ConsoleCommand<string>(S_Console.ConsoleContext.None, "switchcharacter X",
            "Switches character to X and restarts the run.",
            "",
            (newCharacter) =>
            {
                // This initial value is overwritten by the out parameter of TryParse.
                PlayerCharacter finalCharacter = SelectedCharacter();
                bool valid = Enum.TryParse(newCharacter, true, out finalCharacter);
                if (!valid)
                {
                    S_Console.PrintErrorToConsole("Invalid character.");
                    return;
                }
                // Choosing the current character again is refused, so no run save is deleted.
                if(finalCharacter == SelectedCharacter())
                {
                    S_Console.PrintErrorToConsole(string.Format("You are already playing as {0}.", finalCharacter));
                    return;
                }

                // The choice is saved first; then the run save is removed and, in game, the main
                // scene reloads.
                SetCurrentCharacter(finalCharacter);
                S_WorldManager.DeleteRunSaveSilently();
                if (S_Console.Ingame)
                {
                    S_Console.ClearIngameCommands();
                    SceneManager.LoadScene((int)GameScenes.MAIN);
                }
            });
        // Uses the same allowed names as unlockcharacter.
        switchCharacterConsoleCommand.SetAllowedFirstArguments(names.ToArray());
        S_Console.RegisterCommand(switchCharacterConsoleCommand);
    }

    /// <summary>
    /// Writes the new file at once and makes it the selected profile in memory, but does not write
    /// the PlayerPrefs key; SelectProfile does that.
    /// </summary>
    public static S_AccountData CreateNewProfile(string name)
    {
        S_AccountData data = new S_AccountData();
        data.Name = name;
        SaveAccountData(data);

        _instance._availableDataFiles.Add(data);
        _selectedAccountData = data;

        return data;
    }

    public static void SelectProfile(S_AccountData data)
    {
        _selectedAccountData = data;
        // The key holds the save-ready name that Init compares against on the next start.
        PlayerPrefs.SetString(SELECTED_PROFILE, _selectedAccountData.GetSaveGameReadyName());
    }

    /// <summary>
    /// Strips every character that is not a letter, digit or hyphen, then lowercases the rest. The
    /// result must be 1 to 30 characters and must not equal any existing profile's save-ready name.
    /// Example: My Hero! becomes myhero, six characters, and is viable unless a profile already has
    /// the save-ready name myhero.
    /// </summary>
    public static bool IsProfileNameViable(string name)
    {
        string finalString = new string(Array.FindAll<char>(name.ToCharArray(), (c => (char.IsLetterOrDigit(c) || c == '-'))));
        finalString = finalString.ToLower();
        if (finalString.Length < 1 || finalString.Length > 30)
            return false;

        bool exists = false;
        for (int i = 0; i < _instance._availableDataFiles.Count; i++)
        {
            if (_instance._availableDataFiles[i].GetSaveGameReadyName() == finalString)
            {
                exists = true;
                break;
            }
        }
        return !exists;
    }

    public static bool AnyProfileExists()
    {
        return _instance._availableDataFiles.Count > 0;
    }

    /// <summary>
    /// Only profiles in the list are removed. The file name comes from GetSaveName, so it must
    /// match the name used when the profile was saved.
    /// </summary>
    public static void DeleteProfile(S_AccountData data)
    {
        if (_instance._availableDataFiles.Contains(data))
        {
            _instance._availableDataFiles.Remove(data);
            DeleteFile(GetSaveName(data));
        }
    }

    /// <summary>
    /// Deletes every profile file and clears the list, then saves a fresh, unnamed profile as the
    /// selected one; PlayerPrefs is left unchanged.
    /// </summary>
    public static void ResetProgress()
    {
        DeleteProfileFiles();
        _selectedAccountData = new S_AccountData();
        _selectedAccountData.FillOutMissingData();
        SaveProfile();
    }
    public static long TotalAttempts { 
        get => _selectedAccountData.GetTotalAttempts(); 
    }

    /// <summary>
    /// Returns null before Init, and also when no profile exists.
    /// </summary>
    public static S_AccountData GetCurrentProfile()
    {
        if (_instance == null)
            return null;

        return _selectedAccountData;
    }

    /// <summary>
    /// Saves and raises OnConsequenceAdded only when the profile reports the consequence as newly
    /// added, so a duplicate does neither.
    /// </summary>
    public static void AddConsequence(string consequence)
    {
        if (string.IsNullOrEmpty(consequence))
            return;

        if (_instance == null)
            return;

        if (_selectedAccountData.AddConsequence(consequence))
        {
            SaveProfile();
            OnConsequenceAdded.Invoke(consequence);
        }
    }

    /// <summary>
    /// Saves even if the consequence was not present.
    /// </summary>
    public static void RemoveConsequence(string consequence)
    {
        if (string.IsNullOrEmpty(consequence))
            return;

        if (_instance == null)
            return;

        _selectedAccountData.RemoveConsequence(consequence);
        SaveProfile();
    }

    /// <summary>
    /// A null or empty consequence counts as existing, so an empty requirement is treated as met.
    /// </summary>
    public static bool ConsequenceExists(string consequence)
    {
        if (string.IsNullOrEmpty(consequence))
            return true;

        return _selectedAccountData.ConsequenceExists(consequence);
    }

    public static bool IsCompletedPermanently(string id)
    {
        if(string.IsNullOrEmpty(id))
            return false;

        return _selectedAccountData.IsPermanentlyCompmleted(id);
    }

    public static void AddToPermanentCompletedList(string id)
    {
        if(string.IsNullOrEmpty(id))
            return;

        _selectedAccountData.AddToPermanentlyCompletedList(id);
        SaveProfile();
    }

    public static void RemoveFromPermanentCompletedList(string id)
    {
        if (string.IsNullOrEmpty(id))
            return;

        _selectedAccountData.RemoveFromPermanentlyCompletedList(id);
        SaveProfile();
    }

    /// <summary>
    /// Zero is ignored: no event fires, nothing is saved and the result is false. Any other amount
    /// raises OnCurrencyAcquired with the profile's acquired flag, whether true or false, and then
    /// saves.
    /// </summary>
    public static bool AddCurrency(CurrencyType type, int amount)
    {
        if (amount == 0)
            return false;

        bool acquired = _selectedAccountData.AddCurrency(type, amount);
        _instance._onCurrencyAcquired.Invoke(type, amount, acquired);
        SaveProfile();

        return acquired;
    }

    public static int GetCurrencyAmount(CurrencyType type)
    {
        return _selectedAccountData.GetCurrencyAmount(type);
    }

    public static bool CharacterUnlocked(PlayerCharacter character)
    {
        return _selectedAccountData.CharacterUnlocked(character);
    }

    /// <summary>
    /// This is an instance method, unlike its neighbours, so callers need the component rather than
    /// the class.
    /// </summary>
    public void SetCurrentCharacter(PlayerCharacter selectedCharacter)
    {
        _selectedAccountData.SelectedCharacter = selectedCharacter;
        SaveProfile();
    }

    public static PlayerCharacter SelectedCharacter()
    {
        return _selectedAccountData.SelectedCharacter;
    }

    /// <summary>
    /// A count of zero jumps straight to 2 and then rises by one per call (0, 2, 3, 4), so this
    /// method never stores 1.
    /// </summary>
    public static void IncrementTotalCrossings()
    {
        if (_selectedAccountData.TotalCrossings == 0)
            _selectedAccountData.TotalCrossings = 2;
        else
        _selectedAccountData.TotalCrossings++;
        SaveProfile();
    }

    public static void SetBestTime(float newTime)
    {
        _selectedAccountData.SetBestTime(newTime);
        SaveProfile();
    }

    /// <summary>
    /// Listeners receive the new streak value before the profile is saved.
    /// </summary>
    public static void IncreaseWinStreak()
    {
        _selectedAccountData.IncreaseWinStreak();
        _instance._onWinStreakChanged.Invoke(_selectedAccountData.WinStreak);
        SaveProfile();
    }

    public static void ResetWinStreak()
    {
        _selectedAccountData.ResetWinStreak();
        _instance._onWinStreakChanged.Invoke(_selectedAccountData.WinStreak);
        SaveProfile();
    }

    /// <summary>
    /// Refuses when the allocated stars already reach the StrayStar total. With 5 StrayStar, 5
    /// allocated does nothing, while 4 allocated lets the fifth through.
    /// </summary>
    public static void AllocatePerk(int starID)
    {
        if (_selectedAccountData.GetAllocatedStarsForCharacter() >= GetMaxStars())
            return;

        _selectedAccountData.AllocatePerk(starID);
        SaveProfile();
    }

    public static void DeallocatePerk(int starID)
    {
        _selectedAccountData.DeallocatePerk(starID);
        SaveProfile();
    }

    public static void ResetAllPerks()
    {
        // Copied before the reset so OnPerksChanged receives the stars that were allocated rather
        // than the emptied state.
        List<int> stars = new List<int>(_selectedAccountData.AllAllocatedPerks);
        _selectedAccountData.ResetAllPerks();
        // A star allocated twice appears twice in the list listeners receive.
        S_StarsManager.OnPerksChanged.Invoke(stars);
        SaveProfile();
    }

    public static int GetPerkLevel(int starID)
    {
        return  _selectedAccountData.GetPerkLevel(starID);
    }

    public static int GetCountAllocatedStarsForCharacter()
    {
        return _selectedAccountData.GetAllocatedStarsForCharacter();
    }

    /// <summary>
    /// The star budget is the amount of StrayStar currency.
    /// </summary>
    public static int GetMaxStars()
    {
        return GetCurrencyAmount(CurrencyType.StrayStar);
    }

    public static int GetRemainingStarsForCharacter()
    {
        // Example: 5 StrayStar with 3 stars allocated leaves 2.
        return GetMaxStars() - GetCountAllocatedStarsForCharacter();
    }

    public static int GetSelectedRuinLevel()
    {
        return _selectedAccountData.SelectedRuinLevel;
    }

    public static int GetMaxRuinLevel()
    {
        return _selectedAccountData.MaxRuinLevel;
    }

    /// <summary>
    /// Saves only when the profile reports a change; SetRuinLevel below works the same way.
    /// </summary>
    public static void IncrementMaxRuinLevel()
    {
        if (_selectedAccountData.IncrementMaxRuinLevel())
            SaveProfile();
    }

    public static void SetRuinLevel(int level)
    {
        if (_selectedAccountData.SetRuinLevel(level))
            SaveProfile();
    }

    public static void RuinPlayerBonusFound(int bonusLevel)
    {
        _selectedAccountData.RuinPlayerBonusFound(bonusLevel);
        SaveProfile();
    }

    public static bool IsRuinPlayerBonusFound(int bonusLevel)
    {
        return _selectedAccountData.IsRuinPlayerBonusFound(bonusLevel);
    }

    public static List<int> CurrentCharacterAllAllocatedPerks()
    {
        return _selectedAccountData.AllAllocatedPerks;
    }

    public static bool InitialProphecyCompleted()
    {
        return _selectedAccountData.InitialProphecyCompleted();
    }

    public static void QueueProphecy(ProphecyCardType cardID)
    {
        _selectedAccountData.QueueProphecy(cardID);
        SaveProfile();
    }

    public static ProphecyCardType[] GetQueuedProphecies()
    {
        return _selectedAccountData.GetQueuedProphecies();
    }

    /// <summary>
    /// A completed card counts as discovered; otherwise a progress record with a target count of
    /// zero or more does.
    /// </summary>
    public static bool IsProphecyCardDiscovered(ProphecyCardType cardID)
    {
        if (IsProphecyCardCompleted(cardID))
            return true;

        return GetProphecyProgress(cardID).TargetCount >= 0;
    }

    /// <summary>
    /// Returns false before Init and for None.
    /// </summary>
    public static bool IsProphecyCardCompleted(ProphecyCardType cardID)
    {
        if (_instance == null)
            return false;

        if (cardID == ProphecyCardType.None)
            return false;

        return _selectedAccountData.ProphecyComplete(cardID);
    }

    /// <summary>
    /// Completed cards are left untouched; the profile is saved only when it reports the prophecy
    /// as started.
    /// </summary>
    public static void StartProphecy(ProphecyCardType cardID, int targetCount, int startCount = 0)
    {
        if (IsProphecyCardCompleted(cardID))
            return;

        if (_selectedAccountData.StartProphecy(cardID, targetCount, startCount))
            SaveProfile();
    }

    /// <summary>
    /// Starting with target 1 and adding 1 leaves the progress fulfilled under the rule in
    /// GetProphecyFulfilled, since 1 ≥ 1.
    /// </summary>
    public static void StartAndCompleteProphecy(ProphecyCardType cardID)
    {
        if (IsProphecyCardCompleted(cardID))
            return;

        _selectedAccountData.StartProphecy(cardID, 1, 0);
        _selectedAccountData.IncrementProphecy(cardID, 1);
        SaveProfile();
    }

    public static void ResetProphecies()
    {
        _selectedAccountData.ResetProphecies();
        SaveProfile();
    }

    /// <summary>
    /// Completed cards return false with no change. A successful increment raises
    /// OnProphecyIncremented before saving.
    /// </summary>
    public static bool IncrementProphecy(ProphecyCardType cardID, int increment = 1)
    {
        if (IsProphecyCardCompleted(cardID))
            return false;

        if (_selectedAccountData.IncrementProphecy(cardID, increment))
        {
            OnProphecyIncremented.Invoke(cardID);
            SaveProfile();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Raises the same increment event as IncrementProphecy.
    /// </summary>
    public static bool SetProphecyCounter(ProphecyCardType cardID, int amount)
    {
        if (IsProphecyCardCompleted(cardID))
            return false;

        if (_selectedAccountData.SetProphecyCounter(cardID, amount))
        {
            OnProphecyIncremented.Invoke(cardID);
            SaveProfile();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Skips completed and fulfilled cards. Nothing is saved here, so the change reaches disk with
    /// the next save.
    /// </summary>
    public static void ResetProphecyProgress(ProphecyCardType cardID)
    {
        if (IsProphecyCardCompleted(cardID))
            return;

        if (GetProphecyFulfilled(cardID))
            return;

        _selectedAccountData.ResetProphecyProgress(cardID);
    }

    public static void DeleteProphecyProgress(ProphecyCardType cardID)
    {
        if (IsProphecyCardCompleted(cardID))
            return;

        if (GetProphecyFulfilled(cardID))
            return;

        _selectedAccountData.DeleteProphecyProgress(cardID);
    }

    public static void RemoveCompletedProphecy(ProphecyCardType cardID)
    {
        if (!IsProphecyCardCompleted(cardID))
            return;

        _selectedAccountData.RemoveCompletedProphecy(cardID);
    }

    /// <summary>
    /// A negative target count means there is no recorded progress. Example: target 3 with current
    /// 3 is fulfilled; current 2 is not.
    /// </summary>
    public static bool GetProphecyFulfilled(ProphecyCardType cardID)
    {
        if (cardID == ProphecyCardType.None)
            return false;

        if (_instance == null)
            return false;

        ProphecyProgress progress = _selectedAccountData.GetProphecyProgress(cardID);
        if (progress.TargetCount < 0)
            return false;

        return progress.CurrentValue >= progress.TargetCount;
    }

    /// <summary>
    /// Returns the default progress for None and before Init.
    /// </summary>
    public static ProphecyProgress GetProphecyProgress(ProphecyCardType cardID)
    {
        if (cardID == ProphecyCardType.None)
            return default(ProphecyProgress);

        if (_instance == null)
            return default(ProphecyProgress);

        return _selectedAccountData.GetProphecyProgress(cardID);
    }

    /// <summary>
    /// The adjusted target is not saved here.
    /// </summary>
    public static void AdjustProphecyTargetAmount(ProphecyCardType cardID, int amount)
    {
        if (cardID == ProphecyCardType.None)
            return;

        if (_instance == null)
            return;

        _selectedAccountData.AdjustProphecyTargetAmount(cardID, amount);
    }

    public static bool ProphecyActive(ProphecyCardType cardID)
    {
        if (cardID == ProphecyCardType.None)
            return false;

        if (_instance == null)
            return false;

        return _selectedAccountData.ProphecyActive(cardID);
    }

    /// <summary>
    /// Completion is checked against the total prophecy count. The save, the event and the
    /// analytics report happen only when the profile reports a new completion.
    /// </summary>
    public static void ClaimProphecy(ProphecyCardType cardID)
    {
        if (cardID == ProphecyCardType.None)
            return;

        if (_instance == null)
            return;

        if (_selectedAccountData.CompleteProphecy(cardID, S_PropheciesManager.TotalProphecies))
        {
            SaveProfile();
            OnProphecyClaimed.Invoke(cardID);

            CustomEvent claimedEvent = new CustomEvent("ProphecyClaimed");
            // TotalCrossings is a long and is cast to int for the event.
            claimedEvent.Add("Crossing", (int)TotalCrossings);
            // IsDemo is reported as false.
            claimedEvent.Add("IsDemo", false);
            claimedEvent.Add("ProphecyID", cardID.ToString());
            S_GameFlow.ReportEvent(claimedEvent);
        }
    }

    public static bool GetPropheciesDiscovered()
    {
        return _selectedAccountData.PropheciesDiscovered;
    }

    /// <summary>
    /// The Warrior record's attempt count serves as the first-run test.
    /// </summary>
    public static bool IsFirstRun()
    {
        return _selectedAccountData.GetCharacterAccountData(PlayerCharacter.Warrior).TotalAttempts == 0;
    }

    /// <summary>
    /// Increments the entry, then checks each tier from index 1 whose threshold equals the new
    /// progress exactly. A match sets the entry tier to index plus one and reports an analytics
    /// event. Example: thresholds of 5 at index 1 and 10 at index 2; moving from 4 to 5 sets tier
    /// 2, and only reaching exactly 10 sets tier 3.
    /// </summary>
    public static void IncrementCompendiumEntryProgress(SO_CompendiumConfig config)
    {
        if (config == null)
            return;

        if (string.IsNullOrEmpty(config.Name))
            return;

        if (_selectedAccountData == null)
            return;

        _selectedAccountData.IncrementCompendiumEntryProgress(config.Name);
        int progress = _selectedAccountData.GetCompendiumEntryProgress(config.Name);
        // Index 0 is never checked, so the first description takes no part in tier changes here.
        for (int tier = 1; tier < config.Description.Length; tier++)
        {
            if (progress != config.Description[tier].Threshold)
                continue;

            _selectedAccountData.SetCompendiumEntryTier(config.Name, tier + 1);

            CustomEvent unlockedEvent = new CustomEvent("CompendiumEntryUnlocked");
            unlockedEvent.Add("CharacterClass", GetCurrentProfile().SelectedCharacter.ToString());
            unlockedEvent.Add("CompendiumEntry", config.Name);
            unlockedEvent.Add("CompendiumTier", tier + 1);
            unlockedEvent.Add("Crossing", (int)TotalCrossings);
            unlockedEvent.Add("IsDemo", false);
            unlockedEvent.Add("RunDuration", S_WorldManager.RunTime);
            S_GameFlow.ReportEvent(unlockedEvent);
        }
        SaveProfile();
    }

    /// <summary>
    /// Unlike the config overload, this only counts progress and saves; there are no tier changes
    /// and no events.
    /// </summary>
    public static void IncrementCompendiumEntryProgress(string id)
    {
        if (string.IsNullOrEmpty(id))
            return;

        if (_selectedAccountData == null)
            return;

        _selectedAccountData.IncrementCompendiumEntryProgress(id);
        SaveProfile();
    }

    public static int GetCompendiumEntryProgress(string id)
    {
        if (string.IsNullOrEmpty(id))
            return 0;

        return _selectedAccountData.GetCompendiumEntryProgress(id);
    }

    public static bool IsNewCompendiumInfoAvailable(string id)
    {
        if (string.IsNullOrEmpty(id))
            return false;

        return _selectedAccountData.IsNewInfoAvailable(id);
    }

    /// <summary>
    /// The compendium seen and available flags are not saved here.
    /// </summary>
    public static void CompendiumInfoSeen(string id)
    {
        if (string.IsNullOrEmpty(id))
            return;

        _selectedAccountData.NewInfoSeen(id);
    }

    public static void SetCompendiumInfoAvailable(string id)
    {
        if (string.IsNullOrEmpty(id))
            return;

        _selectedAccountData.SetNewInfoAvailable(id);
    }

    public static bool GetCompendiumDiscovered()
    {
        return _selectedAccountData.CompendiumDiscovered;
    }

    /// <summary>
    /// Wipes the profiles, the run save and all PlayerPrefs, including the selected-profile key.
    /// </summary>
    public static void DeleteAllSaveFiles()
    {
        DeleteProfileFiles();
        S_WorldManager.DeleteRunSave();
        ClearPrefs();
    }

    /// <summary>
    /// Clears the in-memory list first, then deletes every .gd file in the folder whether or not
    /// its name has the profile prefix; _selectedAccountData is left as it is.
    /// </summary>
    public static void DeleteProfileFiles()
    {
        if (_instance != null && _instance._availableDataFiles != null)
            _instance._availableDataFiles.Clear();

        if (Directory.Exists(Application.persistentDataPath))
        {
            FileInfo[] fileInfos = new DirectoryInfo(Application.persistentDataPath).GetFiles("*" + saveGameFileExtension);
            foreach (FileInfo fileInfo in fileInfos)
                DeleteFile(fileInfo.Name);
        }
        Debug.Log("DataManager - Account data has been deleted.");
    }

    public static void ClearPrefs()
    {
        PlayerPrefs.DeleteAll();
        Debug.Log("DataManager - Cleared Player Prefs.");
    }

    public static void SaveProfile()
    {
        SaveAccountData(_selectedAccountData);
    }

    /// <summary>
    /// Returns null when the file is missing or fails to deserialize; by default a file that fails
    /// is deleted.
    /// </summary>
    static T Load<T>(string path, bool deleteOnError = true) where T : class
    {
        T result = null;
        string fullPath = Path.Combine(Application.persistentDataPath, path);
        if (!File.Exists(fullPath))
            return result;

        BinaryFormatter formatter = new BinaryFormatter();
        // The file is opened before the try, so an exception from opening reaches the caller.
        FileStream stream = File.Open(fullPath, FileMode.Open);
        try
        {
            result = (T)formatter.Deserialize(stream);
            stream.Close();
        }
        catch (Exception e)
        {
            stream.Close();
            Debug.Log(string.Format("DataManager.Load - Error when deserializing file -\nType: {0}; Path: {1};\n{2}", typeof(T).Name, fullPath, e));
            if (deleteOnError)
                DeleteFile(path);
        }
        return result;
    }

    static void DeleteFile(string path)
    {
        string fullPath = Path.Combine(Application.persistentDataPath, path);
        if (File.Exists(fullPath))
            File.Delete(fullPath);
    }

    /// <summary>
    /// FileMode.Create replaces any existing file of the same name, so every save writes the whole
    /// profile.
    /// </summary>
    static void SaveAccountData(S_AccountData data)
    {
        if (data == null)
        {
            Debug.Log("DataManager.SaveInternal - data is null.");
            return;
        }

        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(Path.Combine(Application.persistentDataPath, GetSaveName(data)), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
        formatter.Serialize(stream, data);
        stream.Close();
    }

    /// <summary>
    /// Example: a save-ready name of abc gives smplrpg_account_abc.gd.
    /// </summary>
    static string GetSaveName(S_AccountData data)
    {
        return saveGamePrefix + "_" + data.GetSaveGameReadyName() + saveGameFileExtension;
    }

    /// <summary>
    /// ToArray returns a new array, so callers cannot change the list through it.
    /// </summary>
    public static S_AccountData[] GetAllProfiles()
    {
        return _instance._availableDataFiles.ToArray();
    }
}
