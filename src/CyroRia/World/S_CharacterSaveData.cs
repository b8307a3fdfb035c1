/*
 * Serializable root of a character's save state. It owns the stats, skills and inventory
 * snapshots, which the constructor creates so they start non-null, and it records which player
 * character is used. Kill counts and weapon damage are copied from an S_InventoryController on
 * demand. Reroll and banish usage and purchases are counters that grow by one per call and change
 * only through these methods.
 */
using System;
using System.Collections.Generic;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Skills;
using UnityEngine;

namespace CyroRia.World
{
    [Serializable]
    public class S_CharacterSaveData
    {
        PlayerCharacter _playerCharacter;
        S_CharacterStatsSaveData _stats;
        S_CharacterSkillsSaveData _skills;
        S_CharacterInventorySaveData _inventory;

        /// <summary>
        /// Overwritten, not accumulated, each time UpdateKills runs.
        /// </summary>
        public int OneHandWeaponKills;
        public int TwoHandWeaponKills;
        public float WeaponDamageDone;
        /// <summary>
        /// The constructor does not create these lists, so they stay null until something assigns
        /// them.
        /// </summary>
        public List<SkillType> BanishedSkills;
        public List<VerdalSpirits> BanishedVerdals;
        
        public int BanishesUsed { get; private set; } 
        public int RerollsUsed { get; private set; }
        public int RerollsBought { get; private set; }
        public int BanishesBought { get; private set; }

        public S_CharacterSaveData()
        {
            _stats = new S_CharacterStatsSaveData();
            _skills = new S_CharacterSkillsSaveData();
            _inventory = new S_CharacterInventorySaveData();
        }

        public void SetPlayerCharacter(PlayerCharacter playerCharacter)
        {
            _playerCharacter = playerCharacter;
        }

        public S_CharacterStatsSaveData Stats
        {
            get { return _stats; }
        }

        public S_CharacterSkillsSaveData Skills
        {
            get { return _skills; }
        }

        public S_CharacterInventorySaveData Inventory
        {
            get { return _inventory; }
        }

        public PlayerCharacter PlayerCharacter
        {
            get { return _playerCharacter; }
        }

        /// <summary>
        /// Copies both counters from the controller, replacing whatever was saved before; calling
        /// it twice in a row gives the same result.
        /// </summary>
        public void UpdateKills(S_InventoryController inventory)
        {
            OneHandWeaponKills = inventory.OneHandWeaponKills;
            TwoHandWeaponKills = inventory.TwoHandWeaponKills;
        }

        public void UpdateWeaponDamageDone(S_InventoryController inventory)
        {
            // Takes the controller's running total as is, so the saved value is the total at the
            // moment of the call.
            WeaponDamageDone = inventory.TotalWeaponDamage;
        }

        public void RerollUsed()
        {
            RerollsUsed += 1;
        }

        public void RerollBought()
        {
            RerollsBought += 1;
        }

        public void BanishUsed()
        {
            BanishesUsed += 1;
        }

        public void BanishBought()
        {
            BanishesBought += 1;
        }
    }
}
