/*
 * Per-character record of run attempts and allocated stars. Each allocation appends the star's
 * index once, so a star's level is how often its index appears. A stored checksum lets the owner
 * drop all allocations whenever the current star checksum differs.
 */
using System.Collections.Generic;
using System;
using CyroRia;

[Serializable]
public class S_CharacterAccountData
{
    long _totalAttempts;
    string _savedStarsChecksum;

    List<int> _allocatedStars;

    public S_CharacterAccountData()
    {
        _allocatedStars = new List<int>();
    }

    public void IncrementAttempts()
    {
        _totalAttempts++;
    }

    public long TotalAttempts { get => _totalAttempts; }

    /// <summary>
    /// Any mismatch, including a first call with a non-null checksum, clears all allocations before
    /// the new checksum is kept.
    /// </summary>
    public void CheckPerksValidity(string currentChecksum)
    {
        if (_savedStarsChecksum != currentChecksum)
            _allocatedStars.Clear();
        _savedStarsChecksum = currentChecksum;
    }

    public void AllocatePerk(int perkIndex)
    {
        _allocatedStars.Add(perkIndex);
    }

    public void DeallocatePerk(int perkIndex)
    {
        _allocatedStars.Remove(perkIndex);
    }

    public void ResetAllPerks()
    {
        _allocatedStars.Clear();
    }

    /// <summary>
    /// Example: allocations of 4, 4 and 7 give level 2 for 4 and level 0 for 5.
    /// </summary>
    public int GetPerkLevel(int perkIndex)
    {
        int tally = 0;
        for(int i = 0; i < _allocatedStars.Count; i++)
        {
            if(_allocatedStars[i] == perkIndex)
                tally++;
        }
        return tally;
    }

    public int AllocatedPerksCount { get => _allocatedStars.Count; }

    public List<int> AllocatedPerks { get => _allocatedStars; }
}
