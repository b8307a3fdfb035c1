/*
 * Picks one of several enemy presets for a spot in the world and switches it on or off by the
 * player's distance. DetermineRandomEnemyPreset chooses a preset at random and records its name
 * with the world manager. SetActivePreset restores a choice from the names recorded there. Both
 * hide every preset, and one of them must run before Tick does anything. Tick activates within the
 * activation radius, and deactivates beyond the deactivation radius unless a living enemy is in
 * combat. It then applies the region allow and hide lists.
 */
using CyroRia.Characters;
using UnityEngine;

namespace CyroRia.World
{
    public class S_EnemyPresetGroup : MonoBehaviour
    {
        [SerializeField] private S_EnemyPreset[] _enemyPresets;

        [SerializeField] public bool EnemiesCareAboutBlending;

        [SerializeField] public bool CanContainElite;
        [SerializeField] public WorldRegions[] AllowedInRegions;
        [SerializeField] public WorldRegions[] AlwaysHiddenInRegions;
        
        [SerializeField] private float _activationRadius = 50;
        
        [SerializeField] private float _deactivationRadius = 70;
        
        [HideInInspector] [SerializeField] private int _enemiesBlendingLayer;

        /// <summary>
        /// Chosen by one of the two selection methods; Tick, ActivatePreset and DeactivatePreset
        /// all work on this preset.
        /// </summary>
        private S_EnemyPreset _activePreset;
        private S_Player_Character _currentPlayer;
        /// <summary>
        /// Filled on each activation and reused on deactivation to find dead enemies to destroy.
        /// </summary>
        private S_Character[] _activeEnemies;
        private bool _forceDeactivate = false;

        public void DetermineRandomEnemyPreset(S_Player_Character currentPlayer)
        {
            _currentPlayer = currentPlayer;

            foreach (var preset in _enemyPresets)
            {
                preset.gameObject.SetActive(false);
            }

            // Integer Random.Range excludes its maximum, so any index from 0 to Length-1 can come
            // up. An empty array would make the index access throw.
            _activePreset = _enemyPresets[UnityEngine.Random.Range(0, _enemyPresets.Length)];

            S_WorldManager.AddToActivePresets(_activePreset.Name);

            if (CanContainElite)
            {
                DetermineElite();
            }
        }

        public void ActivatePreset()
        {
            // Returns early if the preset is already active, so enemies are only reconfigured when
            // it turns from inactive to active.
            if (_activePreset.gameObject.activeSelf)
                return;
            
            _activePreset.gameObject.SetActive(true);
            
            // Without includeInactive, only active objects are searched. Other presets are hidden,
            // so only enemies shown under the now-active preset are gathered.
            _activeEnemies = gameObject.GetComponentsInChildren<S_Character_EnemyBase>();
            
            foreach(S_Character_EnemyBase enemy in _activeEnemies) 
            {
                enemy.caresAboutBlending = EnemiesCareAboutBlending;
                if (EnemiesCareAboutBlending)
                {
                    enemy.startingBlendLayer = _enemiesBlendingLayer;
                }
                // An enemy is shown if it has not been initialized yet or is still alive, so
                // initialized dead enemies stay hidden.
                enemy.gameObject.SetActive(!enemy.Initialized || enemy.Alive);
            }
        }

        public void DeactivatePreset()
        {
            if (_activeEnemies != null)
            {
                for (int i = 0; i < _activeEnemies.Length; i++)
                {
                    // Dead enemies are destroyed on deactivation, so they do not come back when
                    // the preset is shown again.
                    if (_activeEnemies[i] != null && !_activeEnemies[i].Alive)
                    {
                        Destroy(_activeEnemies[i].gameObject);
                    }
                }
            }

            _activePreset.gameObject.SetActive(false);
        }

        public void SetActivePreset(S_Player_Character currentPlayer)
        {
            _currentPlayer = currentPlayer;
            foreach (var preset in _enemyPresets)
            {
                preset.gameObject.SetActive(false);
            }
            
            // If several presets match recorded names, the last one in array order wins. If none
            // match, _activePreset keeps its previous value. Unlike random selection, this path
            // never rolls for an elite.
            foreach (var preset in _enemyPresets)
            {
                if (S_WorldManager.IsPresetActive(preset.Name))
                {
                    _activePreset = preset;
                }
            }
        }

        public void DisableAllPresets()
        {
            foreach (var preset in _enemyPresets)
            {
                preset.gameObject.SetActive(false);
            }
        }

        public void ForceDeactivate()
        {
            DeactivatePreset();
            // Set after deactivating and never cleared in this class, so from then on every Tick
            // deactivates again instead of checking distance.
            _forceDeactivate = true;
        }

        public void Tick()
        {
            if (_activePreset == null || _currentPlayer == null)
                return;
            
            if (_forceDeactivate)
            {
                DeactivatePreset();
                return;
            }

            // Defaults to true. Between the two radii (for example at 60 with the defaults of 50
            // and 70), the preset is therefore activated rather than left as it was.
            bool activate = true;
            float distanceToPlayer = Vector3.Distance(_currentPlayer.transform.position, _activePreset.transform.position);

            if (distanceToPlayer <= _activationRadius)
            {
                activate = true;
            }
            else if (distanceToPlayer >= _deactivationRadius)
            {
                if (_activeEnemies != null)
                {
                    for (int i = 0; i < _activeEnemies.Length; i++)
                    {
                        // One living enemy in combat keeps the preset active even out of range.
                        // This returns before the region rules are applied.
                        if (_activeEnemies[i] != null && _activeEnemies[i].Alive && _activeEnemies[i].InCombat)
                        {
                            ActivatePreset();
                            return;
                        }
                    }
                }

                activate = false;
            }

            WorldRegions currentRegion = S_WorldManager.CurrentWorldRegion;
            
            // When there is no current region, both region lists are ignored.
            if (currentRegion != WorldRegions.None)
            {
                // An empty list imposes no rule: an empty hidden list hides the preset nowhere,
                // and an empty allowed list allows it everywhere.
                if (activate && AlwaysHiddenInRegions.Length > 0 && AlwaysHiddenInRegions.Contains(currentRegion))
                {
                    activate = false;
                }

                if (activate && AllowedInRegions.Length > 0 && !AllowedInRegions.Contains(currentRegion))
                {
                    activate = false;
                }
            }

            if (activate)
            {
                ActivatePreset();
            }
            else
            {
                DeactivatePreset();
            }
        }

        public S_EnemyPreset[] EnemyPresets
        {
            get { return _enemyPresets; }
        }

        public void SetPresetNames()
        {
            foreach (var preset in _enemyPresets)
            {
                preset.SetName();
            }
        }

        public void DetermineElite()
        {
            // Range(0, 100) yields 0 to 99, and only 0 to 29 pass, so the chance is 30 in 100.
            bool spawnsElite = UnityEngine.Random.Range(0, 100) < 30;

            if (spawnsElite)
            {
                TryToPromoteElite();
            }
        }

        public void TryToPromoteElite()
        {
            // includeInactive is true because, on the DetermineElite path, the preset was hidden
            // just before the roll.
            var enemies = _activePreset.gameObject.GetComponentsInChildren<S_Character_EnemyBase>(true);
            System.Collections.Generic.List<S_Character_EnemyBase> eliteCandidates =
                new System.Collections.Generic.List<S_Character_EnemyBase>();

            foreach (var enemy in enemies)
            {
                if (enemy.Config.CanBecomeElite)
                {
                    eliteCandidates.Add(enemy);
                }
            }

            if (eliteCandidates.Count > 0)
            {
                // At most one enemy is promoted. If no enemy's config allows promotion, nothing
                // happens.
                eliteCandidates.GetRandomItem().PromoteToElite();
            }
        }
    }
}
