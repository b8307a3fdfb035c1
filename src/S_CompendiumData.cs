/*
 * Tracks compendium progress in a dictionary of entries keyed by entry name, and every method
 * works on that dictionary. IncrementEntryProgress is the only method that adds entries. The flag,
 * tier and progress methods read or change entries that already exist, and most treat a missing
 * name as zero, false or a no-op. Creating an entry also notifies S_CompendiumEvents and reports
 * an analytics unlock event through S_GameFlow.
 */
using System;
using System.Collections.Generic;
using CyroRia.Compendium;
using Unity.Services.Analytics;
using UnityEngine;

[Serializable]
public class S_CompendiumData
{
    [Serializable]
    public class CompendiumEntry
    {
        public string Name;
        public int Progress;
        public bool NewInfoAvailable;
        public int UnlockedTier;
    }

    [SerializeField] Dictionary<string, CompendiumEntry> _compendiumEntries;
    [SerializeField] int _unlockedEntries;

    public S_CompendiumData()
    {
        _compendiumEntries = new Dictionary<string, CompendiumEntry>();
    }

    /// <summary>
    /// True once any entry exists, which means after the first IncrementEntryProgress call.
    /// </summary>
    public bool IsDiscovered => _compendiumEntries.Count > 0;

    /// <summary>
    /// Returns true when an existing entry was incremented and false when the name was new. A new
    /// entry starts at progress 1 and tier 1, so two calls for the same name return false and then
    /// true, leaving progress at 2.
    /// </summary>
    public bool IncrementEntryProgress(string name)
    {
        if (_compendiumEntries.ContainsKey(name))
        {
            _compendiumEntries[name].Progress++;
            S_CompendiumEvents.CompendiumEntryUpdated(name, _compendiumEntries[name].Progress);
            return true;
        }
        else
        {
            // The NewEntry notification fires before the entry is added to the dictionary.
            S_CompendiumEvents.NewEntry(name);
            CompendiumEntry compendiumEntry = new CompendiumEntry
            {
                Name = name,
                Progress = 1,
                UnlockedTier = 1
            };
            _compendiumEntries.Add(name, compendiumEntry);
            // The analytics event reads the current profile's character, the crossing count and
            // the run time at the moment of unlock; its tier is always 1 here.
            var unlockEvent = new CustomEvent("CompendiumEntryUnlocked")
            {
                { "CharacterClass", S_AccountManager.GetCurrentProfile().SelectedCharacter.ToString() },
                { "CompendiumEntry", name },
                { "CompendiumTier", compendiumEntry.UnlockedTier },
                { "Crossing", (int)S_AccountManager.TotalCrossings },
                { "IsDemo", false },
                { "RunDuration", CyroRia.World.S_WorldManager.RunTime }
            };
            CyroRia.S_GameFlow.ReportEvent(unlockEvent);
            return false;
        }
    }

    public int GetEntryProgress(string name)
    {
        if (_compendiumEntries.ContainsKey(name))
        {
            return _compendiumEntries[name].Progress;
        }
        else
        {
            return 0;
        }
    }

    public bool IsNewInfoAvailable(string name)
    {
        return _compendiumEntries.ContainsKey(name) && _compendiumEntries[name].NewInfoAvailable;
    }

    public void SetNewInfoAvailable(string name)
    {
        if (_compendiumEntries.ContainsKey(name))
        {
            _compendiumEntries[name].NewInfoAvailable = true;
        }
    }

    public void NewInfoSeen(string name)
    {
        if (_compendiumEntries.ContainsKey(name))
        {
            _compendiumEntries[name].NewInfoAvailable = false;
        }
    }

    /// <summary>
    /// The name must already have an entry, or the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    public void SetCompendiumEntryTier(string name, int tier)
    {
        _compendiumEntries[name].UnlockedTier = tier;
    }

    /// <summary>
    /// Sums UnlockedTier across entries rather than counting them, so entries at tiers 1 and 3 give
    /// 4, not 2.
    /// </summary>
    public int GetCurrentUnlocks() {
        int unlocks = 0;
        foreach (var entry in _compendiumEntries) {
            unlocks += entry.Value.UnlockedTier;
        }
        return unlocks;
    }

}
