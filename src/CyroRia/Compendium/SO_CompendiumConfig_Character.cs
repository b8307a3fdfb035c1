/*
 * Compendium entry asset for characters that adds one IsBoss flag to the base entry.
 */
using UnityEngine;

namespace CyroRia.Compendium
{
    [CreateAssetMenu(fileName = "CompendiumConfigCharacter", menuName = "Compendium/CharacterConfig")]
    public class SO_CompendiumConfig_Character : SO_CompendiumConfig
    {
        public bool IsBoss;
    }
}
