namespace CyroRia.Controllers.AI
{
    /// <summary>
    /// The explicit numbers pin each decorator to a stored value, so never renumber existing
    /// entries.
    /// </summary>
    public enum AIDecoratorType
    {
        InCombat = 0,                    // if character is in combat
        InAttackRange = 1,               // if target is in attack range
        InLineOfSight = 2,               // if target is in line of sight
        DistanceToEnemyLessThan = 3,     // if distance to enemy is less than X
        RandomValueLessThan = 4,         // val is rand random < X (in %)
        AnyAttackReady = 5,              // if any attack is ready
        IndexedAttackReady = 6,          // is indexed attack is ready
        SkillCooldownReady = 7,          // if skill is ready by type
        HasBuffOfType = 8,               // if has buff of type or not
        IsAttacking = 9,                 // signal if currently is attacking
        HPAboveThreshold = 10,           // if Hp is above (X)% HP
        /// <summary>
        /// Passing a skill changes which allies are counted: with a skill, only minions are
        /// checked. Without one, only allies that are not definite minions are checked.
        /// </summary>
        HasInjuredAllies = 11,           // if has injured allies in range (if no skill is provided it only checks non definite minions, otherwise the check is only for minions)
        HasAllies = 12,                  // if has allies
        IsCasting = 13,                  // if character is casting or not 
        EnemyBehindBack = 14,            // if enemy is behind me
        IsUncontrollable = 15,           // if character is under any status effect where AI cant interrupt like freeze or stun
    }

    /// <summary>
    /// A running action moves Idle → Executing → Done.
    /// </summary>
    public enum AIActionState
    {
        Idle = 0,
        Executing = 1,
        Done = 2
    }

    /// <summary>
    /// Values are explicit and stored by number, so new actions take the next free number, 11.
    /// </summary>
    public enum AIActionType
    {
        Wait = 0,                       // wait in place
        MoveToObject = 1,               // move towards destinationObject
        MoveToEnemy = 2,                // move towards current target
        MainAttack = 3,                 // attack with any first available attack
        IndexedAttack = 4,              // attack with set attack index
        /// <summary>
        /// Unlike CastSpell, this action needs no execution phase and can fire continuously.
        /// </summary>
        UseSkillInstant = 5,            // skill that require no execution and execute continuously (huge meteor spammer boss, etc.)
        Guard = 6,                      // Shield block
        JumpAttack = 7,                 // Area effect after jumping somewhere
        CastSpell = 8,                  // Cast a skill, will AI get interrupted if skill gets interrupted??? who cares is the player doing it
        KeepDistance = 9,               // move away from current target until a position where the target is no longer in danger
        MoveToRandomObject = 10,        // Drunk ass, move to random target
    }
}
