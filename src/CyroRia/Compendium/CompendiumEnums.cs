/*
 * Compendium category and config-type enums with explicit values; config types have no plain
 * Characters entry, so equal numbers name different things.
 */
namespace CyroRia.Compendium
{
    public enum ECompendiumCategory
    {
        Characters = 0,
        CharactersFriendly = 1,
        CharactersEnemies = 2,
        Skills = 3,
        Weapons = 4,
        World = 5
    }

    public enum ECompendiumConfigType
    {
        CharacterFriendly = 0,
        CharacterEnemy = 1,
        Skill = 2,
        Weapon = 3,
        World = 4
    }
}
