/*
 * Compendium entry asset for weapons that adds a CompendiumWeaponType to the base entry data.
 */
using UnityEngine;

namespace CyroRia.Compendium
{
    [CreateAssetMenu(fileName = "CompendiumConfigWeapon", menuName = "Compendium/WeaponConfig")]
    public class SO_CompendiumConfig_Weapon : SO_CompendiumConfig
    {
        public CompendiumWeaponType WeaponType;
    }
}
