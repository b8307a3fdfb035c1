/*
 * Builds an enemy's stats from its config and reports the enemy's death. The constructor copies
 * movement speeds, adds hit points and any extra stats, then sets current and max HP and, when
 * poise is positive, the poise values. InitializeAttacks builds attacks separately and uses the
 * enemy reference stored by the constructor. Die collects the owner's active status effects and
 * raises OnDeath with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Controllers;
using CyroRia.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CyroRia.Stats
{
    /// <summary>
    /// Class that represents a stats controller for an enemy. Used to house data and actual functionality for the enemy.
    /// </summary>
    public class S_StatsController_Enemy : S_StatsController
    {
        protected float walkSpeedInCombat;

        protected S_Character_EnemyBase enemy;

        public S_StatsController_Enemy(SO_EnemyControllerConfig definition, S_Character character) : base(character)
        {
            // The as cast yields null when the character is not an S_Character_EnemyBase, and both
            // InitializeAttacks and Die read this field.
            enemy = character as S_Character_EnemyBase;
            
            walkSpeed = definition.WalkSpeed;
            walkSpeedInCombat = definition.WalkSpeedInCombat;
            runSpeed = definition.RunSpeed;
            
            // Every stat is added before max HP is calculated below.
            AddStat(new S_Stat(StatType.HitPoints){Amount = definition.MaxHP});

            for (int i = 0; i < definition.AdditionalStats.Length; i++)
            {
                AddStat(new S_Stat(definition.AdditionalStats[i].Type)
                    {Amount = definition.AdditionalStats[i].Amount});
            }
            
            currentHP = currentMaxHP = CalculateMaxHP();

            // With no positive poise stat, the poise fields are left untouched here.
            if (GetStatAmount(StatType.Poise) > 0)
            {
                currentPoise = GetStatAmount(StatType.Poise);
                currentMaxPoise = GetStatAmount(StatType.Poise);
                currentPoiseRecovery = GetStatAmount(StatType.PoiseRecovery);
            }
        }

        public void InitializeAttacks(SO_EnemyControllerConfig definition)
        {
            // Each call replaces the whole array. The loop index is passed to each attack, so
            // attack i matches config entry i.
            _availableAttacks = new S_Attack[definition.Attacks.Length];
            
            for (int i = 0; i < definition.Attacks.Length; i++)
            {
                _availableAttacks[i] = new S_Attack(enemy, definition.Attacks[i], i);
            }
        }

        public override void Die(SkillType skillType = SkillType.None, DamageType damageType = DamageType.Physical)
        {
            // Each active flag adds one entry, in this fixed order. An owner with no effects gives
            // an empty array.
            List<StatusEffect> statusEffects = new();

            if (_owner.IsBurning)
                statusEffects.Add(StatusEffect.Burning);
            if (_owner.IsChilled)
                statusEffects.Add(StatusEffect.Chilled);
            if (_owner.IsFrozen)
                statusEffects.Add(StatusEffect.Frozen);
            if (_owner.IsPoisoned)
                statusEffects.Add(StatusEffect.Poisoned);
            if (_owner.IsShrouded)
                statusEffects.Add(StatusEffect.Shrouded);
            if (_owner.IsStunned)
                statusEffects.Add(StatusEffect.Stunned);
            if (_owner.IsBlind)
                statusEffects.Add(StatusEffect.Blind);
            if (_owner.IsBleeding)
                statusEffects.Add(StatusEffect.Bleeding);
            
            // The killing skill and damage type come from the caller and default to none and
            // physical.
            OnDeath.Invoke(new EnemyDeathData
            {
                EnemyType = enemy.EnemyType, KilledBySkill = skillType, KilledByDamageType = damageType, Tags = enemy.AllTags, StatusEffects = statusEffects.ToArray(), AffectsKillLimit = enemy.ContributesToDarkness, OneShot = _oneShotFromDamage
            });
        }
    }
}
