/*
 * Defines an editor-created asset that gathers the data for one enemy type: name and tags, health
 * notches, attacks, extra stats, skills, a loot table, darkness and ruin scaling assets, sensing
 * ranges, movement speeds, rotation, maximum health and an experience range. It stores values only
 * and runs no logic itself.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.Inventory;
using UnityEngine;

namespace CyroRia.Controllers
{
    [CreateAssetMenu(fileName = "Enemy Controller Config", menuName = "Config/Enemy Controller Config", order = 1)]
    public class SO_EnemyControllerConfig : ScriptableObject
    {
        public string CharacterName;

        public EnemyTags[] Tags;

        [Header ("Stats")]
        public int HPNotches;
        public S_AttackConfig[] Attacks;
        public S_Stat[] AdditionalStats;
        public SO_SkillConfig[] AvailableSkills;
        public SO_DropTable LootTable;
        public SO_EnemyDarknessScaling DarknessScaling;
        public SO_EnemyRuinScaling RuinScaling;

        /// <summary>
        /// Plain flag with no logic here. Whatever reads the asset decides what elite status means.
        /// </summary>
        public bool CanBecomeElite;

        public float ViewRange = 15;
        public float ViewAngle = 360;

        public float LoseInterestRange = 30;
        [Range(0,1)]
        public float PercentOfAttackRangeToConsiderInRange = 1f;

        [Header("Movement")]
        public float WalkSpeed = 2.281764f;
        public float WalkSpeedInCombat = 2.281764f;
        public float RunSpeed = 4.26f;

        public bool CanRotateWhenAttacking = true;
        public float RotationSpeed = 5;
        public float MaxHP = 100;

        [Header ("Drops")]
        public int MinXP = 1;
        public int MaxXP = 2;
    }
}
