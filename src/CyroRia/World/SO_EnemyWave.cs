/*
 * Asset describing one invasion wave: how many enemies to spawn from EnemyPool, and how many scene
 * objects to replace with ReplacingEnemyPool enemies.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.World
{

    [CreateAssetMenu(fileName = "Enemy Wave", menuName = "Enemies/Enemy Wave", order = 1)]
    public class SO_EnemyWave : ScriptableObject
    {
        public int CountEnemiesToSpawn;
        public GameObject[] EnemyPool;
        public int CountEnemiesToReplace;
        public GameObject[] ReplacingEnemyPool;
    }
}
