/*
 * Instantiates a player character prefab picked by casting the PlayerCharacter value to an index
 * into characterPrefabs, either at a given position and rotation or from saved world data.
 */
using CyroRia.Characters;
using UnityEngine;

public class S_CharacterSpawner : MonoBehaviour
{
    [SerializeField] private GameObject[] characterPrefabs;

    public S_Player_Character SpawnCharacter(PlayerCharacter character, Vector3 position, Quaternion rotation)
    {
        // Instantiate new character based on the array and return a new reference
        var newCharacter = Instantiate(characterPrefabs[(int)character], position, rotation).GetComponent<S_Player_Character>();
        return newCharacter;
    }

    public S_Player_Character SpawnCharacter(S_WorldData worldData)
    {
        var character = worldData.PlayerSaveData.PlayerCharacter;
        var position = worldData.PlayerPosition;
        // Loaded characters spawn with identity rotation because only the position is read from
        // the save; the prefab order must match the enum values.
        var newCharacter = Instantiate(characterPrefabs[(int)character], position, Quaternion.identity).GetComponent<S_Player_Character>();
        return newCharacter;
    }
}
