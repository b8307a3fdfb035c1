/*
 * Holds saved player stats: total experience, current HP and remaining bonus XP stacks, all
 * starting at zero. Experience accumulates, while HP and bonus stacks are overwritten from the
 * live player each time their update method is called.
 */
using System;
using CyroRia.Characters;

namespace CyroRia.World
{
    [Serializable]
    public class S_CharacterStatsSaveData
    {
        int _totalExp;
        float _currentHp;
        int _bonusXPStacks;

        public S_CharacterStatsSaveData()
        {
            _totalExp = 0;
            _currentHp = 0;
            _bonusXPStacks = 0;
        }

        public void UpdateXp(int exp)
        {
            // Adds rather than sets: UpdateXp(5) followed by UpdateXp(3) leaves 8.
            _totalExp += exp;
        }

        public void UpdateHp(S_Player_Character player)
        {
            _currentHp = player.Stats.CurrentHP;
        }
        
        public void UpdateBonusXPStacks(S_Player_Character player)
        {
            _bonusXPStacks = player.StatsController.BonusXPStacksRemaining;
        }

        public int TotalExp
        {
            get { return _totalExp; }
        }

        public float CurrentHp
        {
            get { return _currentHp; }
        }
        
        public int BonusXPStacks
        {
            get { return _bonusXPStacks; }
        }
    }
}
