/*
 * Holds the selected ruin level, the highest unlocked ruin level, and the list of ruin bonus
 * levels found, with no duplicates. The maximum starts at 1 and grows by one only when the
 * selected level equals it, up to 10. SetRuinLevel accepts any level up to the maximum, including
 * 0 and negative values.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class S_RuinData
{
    private int _selectedRuinLevel;
    private int _maxRuinLevel;
    private List<int> _playerBonusFound;
    const int MAX_RUIN_LEVEL = 10;

    public int SelectedRuinLevel { get { return _selectedRuinLevel; } }
    public int MaxRuinLevel { get { return _maxRuinLevel; } }

    public S_RuinData()
    {
        _selectedRuinLevel = 0;
        _maxRuinLevel = 1;
        _playerBonusFound = new List<int>();
    }

    public void AllowMinimumRuin()
    {
        _maxRuinLevel = Mathf.Max(_maxRuinLevel, 1);
    }

    /// <summary>
    /// Example: with max 3 and selected 3, max becomes 4 and the method returns true. With selected
    /// 2 it returns false and nothing changes. At 10 or more, max is clamped to 10 and the method
    /// returns false.
    /// </summary>
    public bool IncementMaxRuinLevel()
    {
        if (_maxRuinLevel >= MAX_RUIN_LEVEL)
        {
            _maxRuinLevel = MAX_RUIN_LEVEL;
            return false;
        }
        if (_selectedRuinLevel == _maxRuinLevel)
        {
            _maxRuinLevel++;
            return true;
        }
        return false;
    }

    public bool SetRuinLevel(int level)
    {
        if (level <= _maxRuinLevel)
        {
            _selectedRuinLevel = level;
            return true;
        }
        return false;
    }

    public void RuinBonusFound(int bonusLevel)
    {
        if (!_playerBonusFound.Contains(bonusLevel))
        {
            _playerBonusFound.Add(bonusLevel);
        }
    }

    public bool IsRuinBonusFound(int bonusLevel)
    {
        return _playerBonusFound.Contains(bonusLevel);
    }
}
