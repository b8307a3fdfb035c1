/*
 * Runs a wave-based invasion as a plain object. StartInvasion spawns the first wave, and each
 * spawned enemy's death callback lowers a shared alive count. When that count reaches zero, the
 * next wave spawns; after the last wave, the state becomes Finished and OnInvasionFinished fires.
 * Each wave places enemies at randomly picked spawn points and can also swap random scene objects
 * for enemies. Replaced objects leave the pool for good, while spawn points are reused in every
 * wave.
 */
using System.Collections.Generic;
using System.Linq;
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Events;


namespace CyroRia.World
{
    public class S_InvasionEvent
    {
        public enum InvasionState
        {
            Ongoing,
            Finished
        }

        private InvasionState state;
        private List<Transform> spawnPoints;
        private List<GameObject> objectsToReplaceWithEnemies;
        private SO_InvasionDefinition definition;
        private int currentWaveIndex;
        /// <summary>
        /// Shared across the spawn and replace loops, so a wave ends only after both kinds of enemy
        /// have died.
        /// </summary>
        private int enemiesAlive;

        public UnityEvent OnInvasionFinished;

        public S_InvasionEvent(SO_InvasionDefinition definition, Transform[] spawnPoints,
            GameObject[] objectsToReplaceWithEnemies)
        {
            this.definition = definition;
            // Copying into lists means removing replaced objects later leaves the caller's arrays
            // untouched.
            this.spawnPoints = spawnPoints.ToList();

            if (objectsToReplaceWithEnemies != null)
            {
                this.objectsToReplaceWithEnemies = objectsToReplaceWithEnemies.ToList();
            }
            else
            {
                // A null list turns off replacement for every wave.
                this.objectsToReplaceWithEnemies = null;
            }

            OnInvasionFinished = new UnityEvent();
        }

        public void StartInvasion()
        {
            state = InvasionState.Ongoing;
            currentWaveIndex = 0;
            SpawnWave();
        }

        private void SpawnWave()
        {
            // An invasion with no waves throws here on start, because index 0 does not exist.
            var wave = definition.Waves[currentWaveIndex];

            // Capped by the points available. A wave asking for 8 enemies with 5 points spawns 5,
            // each at a different point.
            int spawnCount = Mathf.Min(wave.CountEnemiesToSpawn, spawnPoints.Count);
            
            // Drawing from a copy uses each point at most once per wave, while the full list stays
            // available for later waves.
            var spawnPointsCopy = new List<Transform>(spawnPoints);
            int index = 0;

            for (int i = 0; i < spawnCount; i++)
            {
                var spawnPoint = spawnPointsCopy.GetRandomItemAndRemove();

                // Pool entries are used round-robin. With prefabs A and B and five spawns, the
                // order is A, B, A, B, A.
                var enemy = GameObject.Instantiate(wave.EnemyPool[index++ % wave.EnemyPool.Length],
                        spawnPoint.position, spawnPoint.rotation)
                    .GetComponent<S_Character_EnemyBase>();

                enemy.CharacterID = System.Guid.NewGuid().ToString();
                enemy.Init();
                enemy.SetCanLoseInterest(false);
                // The callback is attached before the count is raised. Both happen before the next
                // enemy spawns, so each death lowers a count that already includes that enemy.
                enemy.Stats.OnDeath.AddListener((e) => { EnemyDied(); });
                
                enemiesAlive++;

                enemy.RegisterEnemy(S_Player_Character.instance);
            }

            if (objectsToReplaceWithEnemies != null)
            {
                // Capped by the objects left, which shrink from wave to wave because replaced
                // objects are removed from the pool.
                int replaceCount = Mathf.Min(wave.CountEnemiesToReplace, objectsToReplaceWithEnemies.Count);

                var objectsToReplaceCopy = new List<GameObject>(objectsToReplaceWithEnemies);
                
                index = 0;
                
                for (int i = 0; i < replaceCount; i++)
                {
                    var objectToReplace = objectsToReplaceCopy.GetRandomItemAndRemove();

                    // Removed from the persistent list so later waves cannot pick an object that
                    // was already replaced.
                    objectsToReplaceWithEnemies.Remove(objectToReplace);
                    
                    objectToReplace.gameObject.SetActive(false);

                    // Uses its own round-robin counter starting at 0, independent of the spawn
                    // loop's order.
                    var enemy = GameObject.Instantiate(wave.ReplacingEnemyPool[index++ % wave.ReplacingEnemyPool.Length],
                            objectToReplace.transform.position,
                            objectToReplace.transform.rotation)
                        .GetComponent<S_Character_EnemyBase>();
                    
                    enemy.CharacterID = System.Guid.NewGuid().ToString();
                    enemy.Init();
                    enemy.SetCanLoseInterest(false);
                    enemy.Stats.OnDeath.AddListener((e) => { EnemyDied(); });
                    
                    enemiesAlive++;
                    
                    enemy.RegisterEnemy(S_Player_Character.instance);
                }
            }
        }

        private void EnemyDied()
        {
            enemiesAlive--;

            // Waves only advance from here. A wave that spawns no enemies therefore never
            // advances, and OnInvasionFinished never fires for it.
            if (enemiesAlive == 0)
            {
                currentWaveIndex++;
                // After the last wave, for example index 3 with three waves, the invasion finishes
                // instead of spawning.
                if (currentWaveIndex >= definition.Waves.Length)
                {
                    state = InvasionState.Finished;
                    OnInvasionFinished?.Invoke();
                }
                else
                {
                    SpawnWave();
                }
            }
        }
        
        public InvasionState State
        {
            get { return state; }
        }
    }
}
