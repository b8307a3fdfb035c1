/*
 * Weapon definition that adds attack, damage and animation data to a holdable. OnValidate keeps
 * HoldableType numerically within 1 to 2, falling back to the one- or two-handed weapon kind.
 * FitsIntoProficiency maps a weapon proficiency to the weapon type, and for some types the
 * handedness, that this definition must have; SO_ItemBaseDefinition.BiasPoints uses it to score
 * weapon proficiencies.
 */
using CyroRia.Compendium;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Weapon", menuName = "Items/Weapon", order = 3)]
    public class SO_WeaponBaseDefinition : SO_HoldableBaseDefinition
    {
        [HideInInspector] public WeaponType WeaponType;
        [HideInInspector] public AttackSpeedType AttackSpeed;
        [HideInInspector] public float AttackRange;
        [HideInInspector] public float AreaOfEffect;
        [HideInInspector] public float AttackKnockback;
        [HideInInspector] public AttackAvailability AttackAvailability;
        [HideInInspector] public SwingType SwingType;
        [HideInInspector] public MissileType MissileType;
        [HideInInspector] public RuntimeAnimatorController AnimationController;
        /// <summary>
        /// ConsoleDescription lists these under damage ranges, one line per entry.
        /// </summary>
        [HideInInspector] public S_DamageRange[] DamageRanges;
        public SO_CompendiumConfig CompendiumConfig;

        /// <summary>
        /// New weapon assets start as a one-handed sword.
        /// </summary>
        private void Reset()
        {
            ItemType = ItemType.Holdable;
            HoldableType = HoldableType.OneHandedWeapon;
            WeaponType = WeaponType.Sword;
        }

        protected override void OnValidate()
        {
            base.OnValidate();

            // Clamp example: 0 becomes OneHandedWeapon, 3 becomes TwoHandedWeapon, and 1 and 2 are
            // kept.
            var subType = HoldableType;
            if ((int) subType < 1)
            {
                HoldableType = HoldableType.OneHandedWeapon;
                return;
            }
            if ((int) subType > 2)
            {
                HoldableType = HoldableType.TwoHandedWeapon;
            }
        }

        /// <summary>
        /// Sword, axe and mace proficiencies need matching handedness as well as type, so a
        /// two-handed axe fits Axe2H but not Axe1H. The other proficiencies test only WeaponType.
        /// </summary>
        public bool FitsIntoProficiency(WeaponProficiency proficiency)
        {
            switch (proficiency)
            {
                case WeaponProficiency.Sword1H:
                    return HoldableType == HoldableType.OneHandedWeapon && WeaponType == WeaponType.Sword;
                case WeaponProficiency.Sword2H:
                    return HoldableType == HoldableType.TwoHandedWeapon && WeaponType == WeaponType.Sword;
                case WeaponProficiency.Axe1H:
                    return HoldableType == HoldableType.OneHandedWeapon && WeaponType == WeaponType.Axe;
                case WeaponProficiency.Axe2H:
                    return HoldableType == HoldableType.TwoHandedWeapon && WeaponType == WeaponType.Axe;
                case WeaponProficiency.Mace1H:
                    return HoldableType == HoldableType.OneHandedWeapon && WeaponType == WeaponType.Mace;
                case WeaponProficiency.Mace2H:
                    return HoldableType == HoldableType.TwoHandedWeapon && WeaponType == WeaponType.Mace;
                case WeaponProficiency.Dagger:
                    return WeaponType == WeaponType.Dagger;
                case WeaponProficiency.Spear:
                    return WeaponType == WeaponType.Spear;
                case WeaponProficiency.Polearm:
                    return WeaponType == WeaponType.Polearm;
                case WeaponProficiency.Bow:
                    return WeaponType == WeaponType.Bow;
                case WeaponProficiency.Wand:
                    return WeaponType == WeaponType.Wand;
                case WeaponProficiency.Staff:
                    return WeaponType == WeaponType.Staff;
                // None, and any value not listed, fits no weapon, so it adds nothing to the bias.
                case WeaponProficiency.None:
                default:
                    return false;
            }
        }
    }
}
