/*
 * Passes calls on to its preset groups: choosing or restoring presets, hiding them and naming
 * them. Every two seconds of frame time it ticks every group, but only while
 * S_DarknessArenaController.PlayerIsSafe is true. The timer resets either way, so skipped
 * intervals are not made up later. RegionComplete reads an ICompletable from the assigned
 * completion object, and reports false if the object or the component is missing.
 */
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;

namespace CyroRia.World
{
    public class S_EnemyPresetRegion : MonoBehaviour
    {
        [SerializeField] private S_EnemyPresetGroup[] _enemyPresetGroups;
        [SerializeField] private GameObject _regionCompleted;
        
        /// <summary>
        /// Groups measure distance only at this interval, so a preset can lag up to about two
        /// seconds behind the player's movement.
        /// </summary>
        private const float TICK_INTERVAL = 2f;
        private float _tickTimer;

        public bool RegionComplete
        {
            get
            {
                if (_regionCompleted == null)
                    return false;

                var completable = _regionCompleted.GetComponent<ICompletable>();
                if (completable == null)
                    return false;

                return completable.Completed;
            }
        }

        public void DetermineEnemyPresets(S_Player_Character currentPlayer)
        {
            foreach (var presetGroup in _enemyPresetGroups)
            {
                presetGroup.DetermineRandomEnemyPreset(currentPlayer);
            }
        }

        public void SetActivePresets(S_Player_Character currentPlayer)
        {
            foreach (var presetGroup in _enemyPresetGroups)
            {
                presetGroup.SetActivePreset(currentPlayer);
            }
        }

        public void DisableAllPresets()
        {
            foreach (var presetGroup in _enemyPresetGroups)
            {
                presetGroup.DisableAllPresets();
            }
        }

        private void Update()
        {
            _tickTimer += Time.deltaTime;
            if (_tickTimer >= TICK_INTERVAL)
            {
                if (S_DarknessArenaController.PlayerIsSafe)
                {
                    foreach (var presetGroup in _enemyPresetGroups)
                    {
                        presetGroup.Tick();
                    }
                }

                // Resets to zero rather than subtracting the interval, so overshoot is dropped. A
                // frame that reaches 2.03 starts the next interval at 0, not 0.03.
                _tickTimer = 0;
            }
        }

        public S_EnemyPresetGroup[] EnemyPresetGroups
        {
            get { return _enemyPresetGroups; }
        }

        public void SetPresetNames()
        {
            foreach (var presetGroup in _enemyPresetGroups)
            {
                presetGroup.SetPresetNames();
            }
        }
    }
}
