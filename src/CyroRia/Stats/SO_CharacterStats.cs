/*
 * Asset holding a character's starting setup: base stats and their per-level gains, starting
 * stats, skill choices per level-up, proficiencies and a player color.
 */
using UnityEngine;

namespace CyroRia.Stats
{
    [CreateAssetMenu(fileName = "StartingStats", menuName = "Config/Character Starting Stats", order = 2)]
    public class SO_CharacterStats : ScriptableObject
    {
        public S_BaseStat[] BaseStats;
        public S_BaseStat[] BaseStatsPerLevel;
        public S_Stat[] StartingStats;

        public int SkillChoicesPerLevelUp = 3;

        public S_ProficiencyArmor[] ArmorProficiencies;
        public S_ProficiencyWeapon[] WeaponProficiencies;
        public S_ProficiencyOffHand[] OffHandProficiencies;

        public Color PlayerColor = Color.blue;
        

        /// <summary>
        /// Unity calls OnValidate in the editor when the asset loads or a value changes. A null or
        /// empty BaseStats is refilled with four entries at Amount 0. A non-empty array is left as
        /// it is, even if a type is missing from it.
        /// </summary>
        void OnValidate()
        {
            // Populate empty Base Stat arrays
            if (BaseStats == null || BaseStats.Length == 0)
            {
                BaseStats = new S_BaseStat[]
                {
                    new S_BaseStat(BaseStatType.Strength),
                    new S_BaseStat(BaseStatType.Dexterity),
                    new S_BaseStat(BaseStatType.Intelligence),
                    new S_BaseStat(BaseStatType.Stamina)
                };
            }
        }
    }
}
