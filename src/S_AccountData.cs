/*
 * Keeps one player's persistent account progress: story consequences, permanently completed ids,
 * per-character data, prophecy states, currencies, compendium and ruin progress, and summary
 * stats. The constructor builds empty collections and unlocks the Warrior, while
 * FillOutMissingData replaces any null collection on an existing instance and re-ensures the
 * Warrior. Character-scoped calls act on the selected character and first run
 * CheckForMissingCharacterData, which goes through UnlockCharacter to create missing data.
 * Prophecies move from queued to ongoing through StartProphecy and then to completed through
 * CompleteProphecy, which recomputes the completion ratio. Compendium and ruin calls are passed on
 * to the inner S_CompendiumData and S_RuinData objects.
 */
using System;
using System.Collections.Generic;
using CyroRia;
using CyroRia.ProphecyCards;
using CyroRia.UI;
using Unity.Services.Analytics;
using UnityEngine;

[Serializable]
public class S_AccountData
{
    private string _name;
    private List<string> _consequences;
    private List<string> _completedIds;
    
    /// <summary>
    /// A character counts as unlocked exactly when it has a key here (see CharacterUnlocked), so
    /// LockCharacter throws away that character's attempts and perks along with the key.
    /// </summary>
    private Dictionary<PlayerCharacter, S_CharacterAccountData> _characterData;
    private PlayerCharacter _currentCharacter;

    private List<ProphecyCardType> _queuedProphecyCards;
    /// <summary>
    /// Each edit reads the progress for a card, changes it, and writes it back under the same key.
    /// </summary>
    private Dictionary<ProphecyCardType, ProphecyProgress> _ongoingProphecies;
    private List<ProphecyCardType> _completedProphecies;

    /// <summary>
    /// A currency type with no key reads as 0 in GetCurrencyAmount.
    /// </summary>
    private Dictionary<CurrencyType, int> _currencies;
    
    private S_CompendiumData _compendiumData;
    private S_RuinData _ruinData;

    /// <summary>
    /// UnlockCharacter reports S_AccountManager.TotalCrossings, not this field.
    /// </summary>
    public long TotalCrossings;
    
    /// <summary>
    /// The two completion values below are stored as ratios and only clamped and scaled when read,
    /// so 0.25 reads as 25 and 1.3 reads as 100.
    /// </summary>
    private float _bestRunTime;
    private float _compendiumCompletionPercentage;
    private float _prophecyCompletionPercentage;

    public long WinStreak { get; private set; }

    /// <summary>
    /// Keeps only letters, digits and '-' and lowercases the result, so "Sir Bob-2!" becomes
    /// "sirbob-2". A null or empty name gives an empty string. char.IsLetterOrDigit also accepts
    /// non-ASCII letters.
    /// </summary>
    public string GetSaveGameReadyName()
    {
        if (string.IsNullOrEmpty(_name))
        {
            return string.Empty;
        }

        return new string(Array.FindAll(_name.ToCharArray(), (c) => (char.IsLetterOrDigit(c) || c == '-'))).ToLower();
    }

    public S_AccountData()
    {
        _consequences = new List<string>();
        _completedIds = new  List<string>();
        _characterData = new Dictionary<PlayerCharacter, S_CharacterAccountData>();
        _queuedProphecyCards = new List<ProphecyCardType>();
        _ongoingProphecies = new Dictionary<ProphecyCardType, ProphecyProgress>();
        _completedProphecies = new List<ProphecyCardType>();
        _currencies = new Dictionary<CurrencyType, int>();
        _compendiumData = new S_CompendiumData();
        _ruinData = new S_RuinData();
        
        // Warrior is left out of the unlock message and the analytics event, so this seeds the
        // account without any UI or reporting.
        UnlockCharacter(PlayerCharacter.Warrior);
    }
    
    /// <summary>
    /// Replaces only fields that are null and leaves existing data untouched. It lets ruin data
    /// apply its minimum, and it unlocks the Warrior, which does nothing if the Warrior already has
    /// data.
    /// </summary>
    public void FillOutMissingData()
    {
        if (_consequences == null)
        {
            _consequences = new List<string>();
        }

        if (_completedIds == null)
        {
            _completedIds = new List<string>();
        }
            
        if (_characterData == null)
        {
            _characterData = new Dictionary<PlayerCharacter, S_CharacterAccountData>();  
        }
        
        if (_queuedProphecyCards == null)
        {
            _queuedProphecyCards = new List<ProphecyCardType>();
        }
        
        if (_ongoingProphecies == null)
        {
            _ongoingProphecies = new Dictionary<ProphecyCardType, ProphecyProgress>();
        }
        
        if (_completedProphecies == null)
        {
            _completedProphecies = new List<ProphecyCardType>();
        }
        
        if (_currencies == null)
        {
            _currencies = new Dictionary<CurrencyType, int>();
        }

        if (_compendiumData == null)
        {
            _compendiumData = new S_CompendiumData();
        }

        if (_ruinData == null)
        {
            _ruinData = new S_RuinData();
        }

        _ruinData.AllowMinimumRuin();
        
        UnlockCharacter(PlayerCharacter.Warrior);
    }
    
    /// <summary>
    /// Returns false and does nothing else when the consequence is already recorded, so a character
    /// unlock fires only the first time its key is added. Keys not listed below are just stored.
    /// Note that "MageUnlocked" maps to Elementalist.
    /// </summary>
    public bool AddConsequence(string consequence)
    {
        if (_consequences.Contains(consequence))
        {
            return false;
        }
        
        _consequences.Add(consequence);

        if (consequence == "ArcherUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Archer);
        }
        else if (consequence == "MageUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Elementalist);
        }
        else if (consequence == "ArchivistUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Archivist);
        }
        else if (consequence == "KingsGuardUnlocked")
        {
            UnlockCharacter(PlayerCharacter.KingsGuard);
        }
        else if (consequence == "WildheartUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Wildheart);
        }
        else if (consequence == "WarlockUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Warlock);
        }
        else if (consequence == "AssassinUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Assassin);
        }
        else if (consequence == "PaladinUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Paladin); 
        }
        else if (consequence == "AlchemistUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Alchemist); 
        }
        else if (consequence == "WizardUnlocked")
        {
            UnlockCharacter(PlayerCharacter.Wizard); 
        }
        
        return true;
    }

    /// <summary>
    /// Removing a consequence does not lock the character it may have unlocked.
    /// </summary>
    public void RemoveConsequence(string consequence)
    {
        _consequences.Remove(consequence);
    }

    public bool ConsequenceExists(string consequence)
    {
        return _consequences.Contains(consequence);
    }

    /// <summary>
    /// Sums attempts only over characters that currently have data, so a locked character's
    /// attempts are no longer counted.
    /// </summary>
    public long GetTotalAttempts()
    {
        long attempts = 0;
        foreach (KeyValuePair<PlayerCharacter,S_CharacterAccountData> pair in _characterData)
        {
            attempts += pair.Value.TotalAttempts;
        }

        return attempts;
    }

    /// <summary>
    /// Returns true only when the currency type was absent and has just been added. Adding to an
    /// existing type returns false. Amounts are not checked, so a negative amount can push the
    /// balance below zero.
    /// </summary>
    public bool AddCurrency(CurrencyType type, int amount)
    {
        if (_currencies.ContainsKey(type))
        {
            _currencies[type] += amount;
            return false;
        }
        
        _currencies.Add(type, amount);
        return true;
    }

    public int GetCurrencyAmount(CurrencyType type)
    {
        if (_currencies.ContainsKey(type))
        {
            return _currencies[type];
        }

        return 0;
    }
    
    public int GetAllocatedStarsForCharacter()
    {
        // Creating data for a missing selected character goes through UnlockCharacter, so it may
        // show the unlock message and send the event.
        CheckForMissingCharacterData(_currentCharacter);
        
        if (!_characterData.ContainsKey(_currentCharacter))
        {
            return 0;
        }
        
        return _characterData[_currentCharacter].AllocatedPerksCount;
    }

    /// <summary>
    /// Does nothing for a character that is already unlocked. Otherwise it adds empty data and,
    /// unless the character is the Warrior or the enum default, shows the on-screen unlock and
    /// reports a "CharacterUnlocked" analytics event.
    /// </summary>
    public void UnlockCharacter(PlayerCharacter playerCharacter)
    {
        if (!_characterData.ContainsKey(playerCharacter))
        {
            S_CharacterAccountData characterData = new S_CharacterAccountData();
            _characterData.Add(playerCharacter, characterData);
            
            if (playerCharacter != default(PlayerCharacter) && playerCharacter != PlayerCharacter.Warrior)
            {
                S_UI_OnscreenMessagesCanvas.ShowUnlockedNewCharacter(playerCharacter);
            }

            if (playerCharacter != PlayerCharacter.Warrior && playerCharacter != default(PlayerCharacter))
            {
                CustomEvent gameEvent = new CustomEvent("CharacterUnlocked");
                gameEvent.Add("CharacterClass", playerCharacter.ToString());
                gameEvent.Add("Crossing", (int)S_AccountManager.TotalCrossings);
                gameEvent.Add("IsDemo", false);

                S_GameFlow.ReportEvent(gameEvent);
            }
        }
    }

    /// <summary>
    /// Drops the character's whole data entry rather than flagging it, so unlocking it again starts
    /// from empty data.
    /// </summary>
    public void LockCharacter(PlayerCharacter playerCharacter)
    {
        if (_characterData.ContainsKey(playerCharacter))
        {
            _characterData.Remove(playerCharacter);
        }
    }

    /// <summary>
    /// The perk, attempt and star calls rely on this to make the dictionary lookups that follow
    /// safe for the selected character.
    /// </summary>
    public void CheckForMissingCharacterData(PlayerCharacter playerCharacter)
    {
        if (!_characterData.ContainsKey(playerCharacter))
        {
            UnlockCharacter(playerCharacter);
        }
    }

    public bool CharacterUnlocked(PlayerCharacter playerCharacter)
    {
        return _characterData.ContainsKey(playerCharacter);
    }

    /// <summary>
    /// Saves the profile straight after every attempt, unlike the other mutators here, which leave
    /// saving to callers.
    /// </summary>
    public void IncrementCharacterAttempts()
    {
        CheckForMissingCharacterData(_currentCharacter);
        
        _characterData[_currentCharacter].IncrementAttempts();
        
        S_AccountManager.SaveProfile();
    }
    
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public float PropheciesCompletionPercentage => Mathf.Clamp01(_prophecyCompletionPercentage) * 100;
    public float CompendiumCompletionPercentage => Mathf.Clamp01(_compendiumCompletionPercentage) * 100;

    public PlayerCharacter SelectedCharacter
    {
        get => _currentCharacter;
        set => _currentCharacter = value;
    }

    /// <summary>
    /// Builds a new list on each read, in the dictionary's enumeration order. Changing the list
    /// does not change which characters are unlocked.
    /// </summary>
    public List<PlayerCharacter> AvailableCharacters
    {
        get
        { 
            List<PlayerCharacter> characterList = new List<PlayerCharacter>();

            foreach (KeyValuePair<PlayerCharacter,S_CharacterAccountData> pair in _characterData)
            {
                characterList.Add(pair.Key);
            }

            return characterList;
        } 
    }

    public void AllocatePerk(int starID)
    {
        CheckForMissingCharacterData(_currentCharacter);
        
        _characterData[_currentCharacter].AllocatePerk(starID);
    }

    public void DeallocatePerk(int starID)
    {
        CheckForMissingCharacterData(_currentCharacter);
        
        _characterData[_currentCharacter].DeallocatePerk(starID);
    }

    public void ResetAllPerks()
    {
        CheckForMissingCharacterData(_currentCharacter);
        
        _characterData[_currentCharacter].ResetAllPerks();
    }

    public int GetPerkLevel(int starID)
    {
        CheckForMissingCharacterData(_currentCharacter);
        
        return _characterData[_currentCharacter].GetPerkLevel(starID);
    }

    /// <summary>
    /// Unlike the perk methods above, this does not create data for a missing character. It returns
    /// a new empty list instead.
    /// </summary>
    public List<int> AllAllocatedPerks
    {
        get
        {
            if (!_characterData.ContainsKey(_currentCharacter))
            {
                return new List<int>();
            }
            
            return _characterData[_currentCharacter].AllocatedPerks;
        }
    }

    /// <summary>
    /// Adding an id that is already present does nothing, so the list holds no duplicates.
    /// </summary>
    public void AddToPermanentlyCompletedList(string id)
    {
        if (!_completedIds.Contains(id))
        {
            _completedIds.Add(id);
        }
    }
    
    public void RemoveFromPermanentlyCompletedList(string id)
    {
        if (_completedIds.Contains(id))
        {
            _completedIds.Remove(id);
        }
    }

    public bool IsPermanentlyCompmleted(string id)
    {
        return _completedIds.Contains(id);
    }

    /// <summary>
    /// Returns null for a character without data instead of creating it.
    /// </summary>
    public S_CharacterAccountData GetCharacterAccountData(PlayerCharacter currentCharacter)
    {
        if (_characterData.ContainsKey(currentCharacter))
        {
            return _characterData[currentCharacter];
        }

        return null;
    }

    public void IncreaseWinStreak()
    {
        WinStreak++;
    }
    
    public void ResetWinStreak()
    {
        WinStreak = 0;
    }

    public bool InitialProphecyCompleted()
    {
        return _completedProphecies.Contains(ProphecyCardType.BeginningOfTheEnd);
    }

    /// <summary>
    /// Skips only duplicates in the queue. A card that is already ongoing or completed can still be
    /// queued.
    /// </summary>
    public void QueueProphecy(ProphecyCardType cardID)
    {
        if (_queuedProphecyCards.Contains(cardID))
        {
            return;
        }

        _queuedProphecyCards.Add(cardID);
    }

    public ProphecyCardType[] GetQueuedProphecies()
    {
        return _queuedProphecyCards.ToArray();
    }

    /// <summary>
    /// Returns false if the card is already ongoing. Otherwise it removes the card from the queue
    /// and starts tracking it. The start amount is not clamped against the target.
    /// </summary>
    public bool StartProphecy(ProphecyCardType cardID, int targetAmount, int startAmount = 0)
    {
        if (_ongoingProphecies.ContainsKey(cardID))
        {
            return false;
        }

        if (_queuedProphecyCards.Contains(cardID))
        {
            _queuedProphecyCards.Remove(cardID);
        }

        ProphecyProgress progress = new ProphecyProgress
        {
            CurrentValue = startAmount,
            TargetCount = targetAmount
        };

        _ongoingProphecies.Add(cardID, progress);
        
        return true;
    }

    /// <summary>
    /// Refuses with false when the card is not ongoing or has already reached its target. Otherwise
    /// it adds the increment and caps the result at the target. Example: current 4, target 5,
    /// increment 3 gives 5 and returns true, and the next call returns false.
    /// </summary>
    public bool IncrementProphecy(ProphecyCardType cardID, int increment = 1)
    {
        if (!_ongoingProphecies.ContainsKey(cardID))
        {
            return false;
        }
        
        ProphecyProgress progress = _ongoingProphecies[cardID];
        
        if (progress.CurrentValue >= progress.TargetCount)
        {
            return false;
        }
        
        progress.CurrentValue += increment;

        if (progress.CurrentValue > progress.TargetCount)
        {
            progress.CurrentValue = progress.TargetCount;
        }
        
        _ongoingProphecies[cardID] = progress;
        
        return true;
    }
    
    /// <summary>
    /// Same guards as IncrementProphecy, but it sets an absolute value capped at the target.
    /// Example: amount 10 with target 5 stores 5.
    /// </summary>
    public bool SetProphecyCounter(ProphecyCardType cardID, int amount)
    {
        if (!_ongoingProphecies.ContainsKey(cardID))
        {
            return false;
        }
        
        ProphecyProgress progress = _ongoingProphecies[cardID];
        
        if (progress.CurrentValue >= progress.TargetCount)
        {
            return false;
        }

        progress.CurrentValue = amount;
        
        if (progress.CurrentValue > progress.TargetCount)
        {
            progress.CurrentValue = progress.TargetCount;
        }
        
        _ongoingProphecies[cardID] = progress;
        
        return true;
    }

    /// <summary>
    /// Sets progress back to zero but keeps the target. Cards that are not ongoing are ignored.
    /// </summary>
    public void ResetProphecyProgress(ProphecyCardType cardID)
    {
        if (!_ongoingProphecies.ContainsKey(cardID))
        {
            return;
        }
        
        _ongoingProphecies[cardID] = new ProphecyProgress()
        {
            CurrentValue = 0,
            TargetCount = _ongoingProphecies[cardID].TargetCount
        };
    }
    
    /// <summary>
    /// Stops tracking the card without marking it completed or putting it back in the queue.
    /// </summary>
    public void DeleteProphecyProgress(ProphecyCardType cardID)
    {
        if (!_ongoingProphecies.ContainsKey(cardID))
        {
            return;
        }

        _ongoingProphecies.Remove(cardID);
    }

    public void RemoveCompletedProphecy(ProphecyCardType cardID)
    {
        if (_completedProphecies.Contains(cardID))
        {
            _completedProphecies.Remove(cardID);
        }
    }

    /// <summary>
    /// Clears every prophecy collection but leaves the stored completion percentage unchanged.
    /// </summary>
    public void ResetProphecies()
    {
        _ongoingProphecies.Clear();
        _queuedProphecyCards.Clear();
        _completedProphecies.Clear();
    }

    public bool ProphecyActive(ProphecyCardType cardID)
    {
        if (_ongoingProphecies == null)
        {
            return false;
        }
        
        return _ongoingProphecies.ContainsKey(cardID);
    }

    /// <summary>
    /// Returns -1/-1 for any card that is not ongoing, including completed cards, so callers can
    /// tell "not tracked" apart from real progress.
    /// </summary>
    public ProphecyProgress GetProphecyProgress(ProphecyCardType cardID)
    {
        if (_ongoingProphecies.ContainsKey(cardID))
        {
            return _ongoingProphecies[cardID];
        }

        return new ProphecyProgress
        {
            CurrentValue = -1,
            TargetCount = -1
        };
    }

    /// <summary>
    /// The current value is not clamped to the new target. If the new target is at or below the
    /// current value, later increments and sets are refused.
    /// </summary>
    public void AdjustProphecyTargetAmount(ProphecyCardType cardID, int newTarget)
    {
        if (_ongoingProphecies.ContainsKey(cardID))
        {
            ProphecyProgress progress = _ongoingProphecies[cardID];
            progress.TargetCount = newTarget;
            
            _ongoingProphecies[cardID] = progress;
        }
    }

    /// <summary>
    /// Always takes the card out of ongoing and the queue before the duplicate check, so a repeat
    /// completion still cleans those up but returns false. Example: 3 completed out of a total of
    /// 12 stores 0.25, which reads as 25. A total of 0 divides to infinity, which the reading
    /// property clamps to 100.
    /// </summary>
    public bool CompleteProphecy(ProphecyCardType cardID, int totalProphecies)
    {
        if (_ongoingProphecies.ContainsKey(cardID))
        {
            _ongoingProphecies.Remove(cardID);
        }

        if (_queuedProphecyCards.Contains(cardID))
        {
            _queuedProphecyCards.Remove(cardID);
        }

        if (_completedProphecies.Contains(cardID))
        {
            return false;
        }
        
        _completedProphecies.Add(cardID);
        
        SetPropheciesCompletion((float)_completedProphecies.Count / totalProphecies);
        
        return true;
    }

    //Also use this to check is a prophecy appears in queue.
    public bool ProphecyComplete(ProphecyCardType cardID)
    {
        return _completedProphecies.Contains(cardID);
    }

    public void SetPropheciesCompletion(float percentage)
    {
        _prophecyCompletionPercentage = percentage;
    }

    /// <summary>
    /// Queued cards alone do not count as discovered.
    /// </summary>
    public bool PropheciesDiscovered
    {
        get { return _completedProphecies.Count > 0 || _ongoingProphecies.Count > 0; }
    }

    /// <summary>
    /// Overwrites the stored time without comparing, so callers must check that the new value is
    /// actually a record.
    /// </summary>
    public void SetBestTime(float newRecord)
    {
        _bestRunTime = newRecord;
    }

    public float BestRunTime => _bestRunTime;

    /// <summary>
    /// The completion ratio is recomputed only when IncrementEntryProgress returns false.
    /// </summary>
    public void IncrementCompendiumEntryProgress(string name)
    {
        if (!_compendiumData.IncrementEntryProgress(name))
        {
            SetCompendiumCompletion((float)_compendiumData.GetCurrentUnlocks() / S_UI_CompendiumScreen.TotalCompendiumUnlocks);
        }
    }
    
    public int GetCompendiumEntryProgress(string name)
    {
        return _compendiumData.GetEntryProgress(name);
    }

    public bool IsNewInfoAvailable(string name)
    {
        return _compendiumData.IsNewInfoAvailable(name);
    }

    public void NewInfoSeen(string name)
    {
        _compendiumData.NewInfoSeen(name);
    }

    public void SetNewInfoAvailable(string name)
    {
        _compendiumData.SetNewInfoAvailable(name);
    }
    
    /// <summary>
    /// Always recomputes completion as unlocks divided by the screen's total. For example, 30 of
    /// 120 stores 0.25, which reads as 25.
    /// </summary>
    public void SetCompendiumEntryTier(string name, int tier)
    {
        _compendiumData.SetCompendiumEntryTier(name, tier);
        
        SetCompendiumCompletion((float)_compendiumData.GetCurrentUnlocks() / S_UI_CompendiumScreen.TotalCompendiumUnlocks);
    }
    
    public void SetCompendiumCompletion(float percentage)
    {
        _compendiumCompletionPercentage = percentage;
    }
    
    public bool CompendiumDiscovered
    {
        // Null-checked, unlike the other compendium calls, which assume FillOutMissingData or the
        // constructor has already run.
        get => _compendiumData != null && _compendiumData.IsDiscovered; 
    }

    public int SelectedRuinLevel => _ruinData.SelectedRuinLevel;

    public int MaxRuinLevel => _ruinData.MaxRuinLevel;
    
    /// <summary>
    /// Passes on the ruin data's own result.
    /// </summary>
    public bool IncrementMaxRuinLevel()
    {
        if (_ruinData.IncementMaxRuinLevel())
        {
            return true;
        }

        return false;
    }

    public bool SetRuinLevel(int level)
    {
        return _ruinData.SetRuinLevel(level);
    }

    public void RuinPlayerBonusFound(int bonusLevel)
    {
        _ruinData.RuinBonusFound(bonusLevel);
    }

    public bool IsRuinPlayerBonusFound(int bonusLevel)
    {
        return _ruinData.IsRuinBonusFound(bonusLevel);
    }
}
