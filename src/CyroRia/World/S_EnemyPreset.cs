/*
 * Names a preset after its game object and returns the enemy components found beneath it.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.World
{
    public class S_EnemyPreset : MonoBehaviour
    {
        public string Name;

        public void SetName()
        {
            // Stripping the clone suffix gives an instance the same name as its prefab, for
            // example "Camp(Clone)" becomes "Camp".
            Name = gameObject.name.Replace("(Clone)", "");
        }

        public S_Character_EnemyBase[] GetPresetEnemies()
        {
            return GetComponentsInChildren<S_Character_EnemyBase>();
        }
    }
}
