/*
 * Keeps one run's world state for the scene, loads and saves it as a binary file under the
 * persistent data path, and exposes it through static members backed by a single instance. Init
 * must run first: it sets that instance, loads or creates the world data, builds the events, and
 * registers developer console commands. After RegisterPlayer, player changes flow into the save
 * data through event listeners, and most changes schedule a save two seconds later. Static helpers
 * seed Unity's global Random from stored seeds, so preset, drop and skill rolls repeat for a run.
 * Player death reports an analytics event, then deletes the save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Console;
using CyroRia.Controllers;
using CyroRia.Enviroment;
using CyroRia.ProphecyCards;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.UI;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace CyroRia.World
{
    public class S_WorldManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Init. Every static member except Exists, DeleteRunSave and the file helpers reads
        /// it without a null check, so calling them before Init throws a NullReferenceException.
        /// </summary>
        private static S_WorldManager _instance;
        
        private S_WorldData _worldData;
        private S_Player_Character _currentPlayer;
        
        [SerializeField] private GameObject[] EnemyPrefabs;

        /// <summary>
        /// Unlike the other static accessors, this one returns null instead of throwing when no
        /// instance has run Init.
        /// </summary>
        public static S_WorldData WorldData => _instance ? _instance._worldData : null;

        private UnityEvent<EnemyDeathData> _onEnemyDeath;
        private UnityEvent<DamageReceivedData> _onDamageReceivedData;
        private UnityEvent _onKillLimitChanged;
        private UnityEvent _onRunEnded;
        private UnityEvent _onCoinAmountChanged;
        private UnityEvent _onItemBought;
        private UnityEvent _onUpgradeBought;
        private UnityEvent _onSkillRemoved;
        private UnityEvent _onDarknessChanged;
        private UnityEvent _onDarknessLevelIncreased;
        private UnityEvent<WorldRegions> _onRegionChanged;
        private UnityEvent _onRuinLevelChanged;
        private UnityEvent<StatusEffect> _onStatusEffectApplied;
        private UnityEvent _onOpenChest;
        
        /// <summary>
        /// Must be assigned through RegisterTeleportLocations before Init. RegisterConsoleCommands
        /// loops over this array, and a null array throws there.
        /// </summary>
        private GameObject[] _teleportLocations;

        /// <summary>
        /// Handle of the pending delayed save. DelayedSave uses it to cancel a save that has not
        /// run yet. The coroutine clears it after it writes.
        /// </summary>
        private Coroutine delayedSaveC;

        /// <summary>
        /// Relative path that is appended to Application.persistentDataPath. The leading slash
        /// supplies the separator.
        /// </summary>
        private static string sgLoc = "/smplrpg_world.gd";

        /// <summary>
        /// Checked by CanSave and Init. Console commands and Init call the two-argument SaveWorld
        /// directly, so those writes ignore this flag.
        /// </summary>
        private bool allowSaving;
        /// <summary>
        /// True only when Init deserialized an existing file. It stays false when a new world had
        /// to be created.
        /// </summary>
        private bool _loadedFromData;
        /// <summary>
        /// Seeded from the saved RunTime when a file loads. It is written back into the world data
        /// on every Save.
        /// </summary>
        private float _runTime;
        /// <summary>
        /// Holds a single slot, not a stack. Each Seed call must be followed by
        /// ResetRandomToPreviousState before the next Seed call, or the earlier state is
        /// overwritten and lost.
        /// </summary>
        private static Random.State _previousRandomState;
        
        /// <summary>
        /// Loads the save if one exists. Otherwise it creates a world stamped with
        /// Application.version, applies the run config's first-run seed when the account is on its
        /// first run, and writes the new file at once if saving is allowed. Loaded data goes
        /// through FillOutMissingData and restores the run timer. The events are built before the
        /// console commands and the run-ended listener, because the commands use them.
        /// </summary>
        public void Init(bool allowSaving, SO_RunConfig runConfig)
        {
            _instance = this;
            
            this.allowSaving = allowSaving;
            _worldData = Load<S_WorldData>(sgLoc);
            _loadedFromData = true;
            if (_worldData == null)
            {
                Debug.Log("WorldManager.Load - no world data file found, creating new world file.");
                _worldData = new S_WorldData(Application.version);
                if (S_AccountManager.IsFirstRun())
                {
                    _worldData.SetCustomSeed(runConfig.FirstRunSeed);
                }
                _loadedFromData = false;
                if (allowSaving)
                {
                    SaveWorld(_worldData, sgLoc);
                }
            }
            else
            {
                // Called only on loaded data, never on freshly constructed data.
                _worldData.FillOutMissingData();
                _runTime = _worldData.RunTime;
            }

            _onEnemyDeath = new UnityEvent<EnemyDeathData>();
            _onDamageReceivedData = new UnityEvent<DamageReceivedData>();
            _onRunEnded = new UnityEvent();
            _onCoinAmountChanged = new UnityEvent();
            _onItemBought = new UnityEvent();
            _onUpgradeBought = new UnityEvent();
            _onSkillRemoved = new UnityEvent();
            _onKillLimitChanged = new UnityEvent();
            _onDarknessChanged = new UnityEvent();
            _onDarknessLevelIncreased = new UnityEvent();
            _onRegionChanged = new UnityEvent<WorldRegions>();
            _onRuinLevelChanged = new UnityEvent();
            _onStatusEffectApplied = new UnityEvent<StatusEffect>();
            _onOpenChest = new UnityEvent();

            RegisterConsoleCommands();
            
            // Ending a run counts as one attempt for the current profile's character.
            // DeleteRunSaveSilently skips this event, so it does not add an attempt.
            _onRunEnded.AddListener(S_AccountManager.GetCurrentProfile().IncrementCharacterAttempts);
            S_Console.SetContextIngame();
        }

        public static bool Exists => _instance != null;
        public static WorldRegions CurrentWorldRegion => _instance._worldData.CurrentRegion;
        public static UnityEvent<EnemyDeathData> OnEnemyDeath => _instance._onEnemyDeath;
        public static UnityEvent<DamageReceivedData> OnDamageReceived => _instance._onDamageReceivedData;
        public static UnityEvent OnRunEnded => _instance._onRunEnded;
        public static UnityEvent OnCoinAmountChanged => _instance._onCoinAmountChanged;
        public static UnityEvent OnItemBought => _instance._onItemBought;
        public static UnityEvent OnSkillBought => _instance._onUpgradeBought;
        public static UnityEvent OnSkillRemoved => _instance._onSkillRemoved;
        public static UnityEvent OnKillLimitChanged => _instance._onKillLimitChanged;
        public static UnityEvent OnDarknessCounterChanged => _instance._onDarknessChanged;
        public static UnityEvent OnDarknessLevelIncreased => _instance._onDarknessLevelIncreased;
        public static UnityEvent<WorldRegions> OnWorldRegionChanged => _instance._onRegionChanged;
        public static UnityEvent OnRuinLevelChanged => _instance._onRuinLevelChanged;
        public static UnityEvent<StatusEffect> OnStatusEffectApplied => _instance._onStatusEffectApplied;
        public static UnityEvent OnOpenChest => _instance._onOpenChest;
        
        /// <summary>
        /// Registers developer commands for the in-game console context. It also builds the
        /// argument whitelists for spawnenemy and teleporttolocation from EnemyPrefabs and
        /// _teleportLocations, so both must be populated before Init.
        /// </summary>
        private void RegisterConsoleCommands()
        {
            // Sets the maximum and clamps the remaining count down to it. For example, with a
            // maximum of 50 and 40 remaining, setcurselimit 30 leaves both at 30 and fires the
            // darkness event. Setting 60 would leave 40 remaining untouched.
            S_Console.RegisterCommand(new ConsoleCommand<int>(S_Console.ConsoleContext.InGame, "setcurselimit X", "Sets current curse limit to X where X is a number.", string.Empty, x =>
            { 
                _worldData.SetKillLimit(x);
                if (_worldData.GetCurrentKillLimit() > x)
                {
                    _worldData.SetCurrentKillLimit(x);
                    _onDarknessChanged.Invoke();
                }

                SaveWorld(_worldData, sgLoc);
                OnKillLimitChanged.Invoke();
            }));
            
            // Sets the remaining count, and raises the maximum when it would otherwise be below
            // that count. For example, with a maximum of 20, entering 35 makes both 35.
            S_Console.RegisterCommand(new ConsoleCommand<int>(S_Console.ConsoleContext.InGame, "setcursekillsremaining X", "Sets remaining curse count to X where X is a number.", string.Empty, x =>
            { 
                _worldData.SetCurrentKillLimit(x);
                _onDarknessChanged.Invoke();

                if (_worldData.GetCurrentKillLimit() > _worldData.GetKillLimit())
                {
                    _worldData.SetKillLimit(x);
                }
                
                SaveWorld(_worldData, sgLoc);
                
                OnKillLimitChanged.Invoke();
            }));
            
            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "refillcurse", "Refills curse kill count.", string.Empty, () =>
            {
                _worldData.SetCurrentKillLimit(_worldData.GetKillLimit());
                _onDarknessChanged.Invoke();
                SaveWorld(_worldData, sgLoc);
                
                OnKillLimitChanged.Invoke();
                
            }));
            
            // Only zeroes the remaining count and fires the darkness event. Unlike the other curse
            // commands, it neither saves nor fires OnKillLimitChanged.
            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "triggercurse", "Curse consumes the player.", string.Empty, () =>
            {
                _worldData.SetCurrentKillLimit(0);
                _onDarknessChanged.Invoke();
            }));
            
            S_Console.RegisterCommand(new ConsoleCommand<float>(S_Console.ConsoleContext.InGame, "setgravity X", "Sets gravity to X where X is a number.", string.Empty, x =>
            { 
                Physics.gravity = new Vector3(0, x, 0);
            }));
            
            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "getgravity", "Gets current gravity value.", string.Empty, () =>
            {
                S_Console.PrintLineToConsole("Current gravity: " + Physics.gravity.y.ToString());
            }));
            
            S_Console.RegisterCommand(new ConsoleCommand<float>(S_Console.ConsoleContext.InGame, "settimescale X", "Sets time scale to X where X is a number.", string.Empty, x =>
            {
                // Restricted to the range 0.01 to 1, so 5 becomes 1 and 0 becomes 0.01. The game
                // can be slowed or restored but never sped up or frozen this way.
                x = Mathf.Clamp(x, 0.01f, 1f);
                Time.timeScale = x;
                S_Console.PrintLineToConsole("Timescale set: " + Time.timeScale.ToString());
            }));
            
            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "gettimescale", "Gets current timescale value.", string.Empty, () =>
            {
                S_Console.PrintLineToConsole("Current timescale: " + Time.timeScale.ToString());
            }));

            var spawnEnemyCommand = new ConsoleCommand<string>(S_Console.ConsoleContext.InGame, "spawnenemy X", "Spawns enemy X in front of the player.", string.Empty, x =>
            {
                // The match is on the EnemyType enum name of each prefab's S_Character_EnemyBase,
                // which is the same text used for the sorted argument list below.
                var enemy = EnemyPrefabs.FirstOrDefault(e => e.GetComponent<S_Character_EnemyBase>().EnemyType.ToString() == x);
                if (enemy == null)
                {
                    S_Console.PrintLineToConsole("Enemy not found.");
                    return;
                }

                var player = S_Player_Character.instance;
                
                // The target point is 6 metres ahead of the player. If a NavMesh point lies within
                // 30 metres, the enemy snaps onto it. Otherwise the raw point is used.
                Vector3 spawnPos = player.transform.position + player.transform.forward * 6f;

                if (NavMesh.SamplePosition(spawnPos, out NavMeshHit hit, 30f, NavMesh.AllAreas))
                {
                    spawnPos = hit.position;
                }
                
                // A random facing: the random unit vector is flattened onto the horizontal plane,
                // so the enemy gets a random yaw with no tilt.
                var newEnemy = Instantiate(enemy, spawnPos, 
                    Quaternion.LookRotation(Vector3.ProjectOnPlane(Random.onUnitSphere, Vector3.up).normalized)).GetComponent<S_Character_EnemyBase>();
                // Each spawned enemy gets a new GUID as its ID, so it never collides with IDs
                // stored in the completed or promoted-elite lists.
                newEnemy.CharacterID = Guid.NewGuid().ToString();
                newEnemy.Init();
            });

            var enemyList = new List<string>();
            for (int i = 0; i < EnemyPrefabs.Length; i++)
            {
                enemyList.Add(EnemyPrefabs[i].GetComponent<S_Character_EnemyBase>().EnemyType.ToString());
            }

            enemyList.Sort();

            spawnEnemyCommand.SetAllowedFirstArguments(enemyList.ToArray());
            S_Console.RegisterCommand(spawnEnemyCommand);
            
            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "killall", "Kills all currently active enemies.", string.Empty, () =>
            {
                foreach (var enemy in FindObjectsByType<S_Character_EnemyBase>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    enemy.ForceKill();
                }
            }));
            
            // The bindings map Shift+K to killall, Ctrl+K to killall within 10 metres, Ctrl+L to
            // droploot, and P to adding 25 coins.
            S_Console.RegisterBinding("killall", KeyCode.K, KeyCode.LeftShift);
            
            S_Console.RegisterCommand(new ConsoleCommand<float>(S_Console.ConsoleContext.InGame, "killall X", "Kills all enemies in a radius of X meters.", string.Empty, x =>
            {
                // Uses the combat manager's enemies of the player within X metres of the player's
                // position. Each one is cast to S_Character_EnemyBase before it is killed.
                foreach (var character in S_CombatManager.GetEnemiesOfCharacterInRange(S_Player_Character.instance, 
                             S_Player_Character.instance.transform.position, x))
                {
                    (character as S_Character_EnemyBase).ForceKill();
                }
            }));
            
            S_Console.RegisterBinding("killall 10", KeyCode.K, KeyCode.LeftControl);

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "droploot", "Makes all currently active enemies drop their loot.", string.Empty, () =>
            {
                foreach (var enemy in FindObjectsByType<S_Character_EnemyBase>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    enemy.GenerateDrops();
                }
            }));
            
            S_Console.RegisterBinding("droploot", KeyCode.LeftControl, KeyCode.L);
            
            S_Console.RegisterCommand(new ConsoleCommand<float>(S_Console.ConsoleContext.InGame, "droploot X", "Makes all enemies in a radius of X meters drop their loot.", string.Empty, x =>
            {
                foreach (var character in S_CombatManager.GetEnemiesOfCharacterInRange(S_Player_Character.instance, 
                             S_Player_Character.instance.transform.position, x))
                {
                    (character as S_Character_EnemyBase).GenerateDrops();
                }
            }));

            S_Console.RegisterCommand(new ConsoleCommand<int>(S_Console.ConsoleContext.InGame, "addcoins X", "Adds X amount of coins to the player.", string.Empty, x =>
            {
                WorldData.AddCoin(x);
            }));
            
            S_Console.RegisterBinding("addcoins 25", KeyCode.P);

            S_Console.RegisterCommand(new ConsoleCommand<int>(S_Console.ConsoleContext.InGame, "losecoins X", "Loses X amount of coins.", string.Empty, x =>
            {
                WorldData.RemoveCoin(x);
            }));
            
            var teleportCommand = new ConsoleCommand<string>(S_Console.ConsoleContext.InGame, "teleporttolocation X", "Teleports player to the location of X.", string.Empty, x =>
            {
                var position = Vector3.zero;
                
                // Location names are compared with spaces removed, the same form offered as
                // arguments. When several names collapse to the same text, the last one in the
                // array wins.
                foreach (var location in _teleportLocations)
                {
                    if (location.name.Replace(" ", "") == x)
                    {
                        position = location.transform.position;
                    }
                }

                // Vector3.zero also serves as the not-found marker, so a matching location placed
                // exactly at the world origin is reported as invalid.
                if (position == Vector3.zero)
                {
                    S_Console.PrintErrorToConsole("Invalid Teleport Location.");
                    return;
                }

                // The player is moved directly through the transform. The camera's targets are
                // then cleared and it is reattached, so it follows the new position.
                _currentPlayer.transform.position = position;
                S_CameraController._instance.ClearAllTargets();
                S_CameraController._instance.AttachToPlayer(_currentPlayer);
            });
            
            
            var teleportList = new List<string>();
            foreach (var location in _teleportLocations)
            {
                var teleportLocName = location.name.Replace(" ", "");
                teleportList.Add(teleportLocName);
            }

            teleportList.Sort();
            teleportCommand.SetAllowedFirstArguments(teleportList.ToArray());
            S_Console.RegisterCommand(teleportCommand);

            S_Console.RegisterCommand(new ConsoleCommand(S_Console.ConsoleContext.InGame, "restartrun", "Restarts the current run.",
                string.Empty, () =>
                {
                // In-game commands are cleared before the scene reloads, so the next Init can
                // register them again. The save is deleted without firing the run-ended event, so
                // a restart does not count as an attempt.
                S_Console.ClearIngameCommands();

                DeleteRunSaveSilently();
                SceneManager.LoadScene(1);
            }));

        }
        
        public void RegisterTeleportLocations(GameObject[] locations)
        {
            _teleportLocations = locations;
        }

        /// <summary>
        /// Saving needs an initialized instance, a registered player who is still alive, and saving
        /// enabled. Because of the alive check, nothing guarded by this can rewrite the file after
        /// death.
        /// </summary>
        private static bool CanSave()
        {
            if (_instance == null) return false;
            if (_instance._currentPlayer == null) return false;
            if (!_instance._currentPlayer.Alive) return false;
            if (!_instance.allowSaving) return false;
            
            return _instance.allowSaving;
        }
        
        public static bool LoadedFromData => _instance._loadedFromData;
        
        /// <summary>
        /// Run time counts scaled delta time, so the timescale command and other Time.timeScale
        /// changes affect it. It pauses while dialogue runs.
        /// </summary>
        private void Update()
        {
            if (S_UI_DialogueController.DialogueRunning)
            {
                return;
            }

            _runTime += Time.deltaTime;
        }

        /// <summary>
        /// The region is stored before listeners are told, so handlers that read CurrentWorldRegion
        /// see the new value.
        /// </summary>
        public static void SetCurrentRegion(WorldRegions region)
        {
            _instance._worldData.UpdateCurrentRegion(region);
            _instance._onRegionChanged.Invoke(region);
        }

        /// <summary>
        /// Restores the full curse count. Unlike most changes here, it saves immediately through
        /// Save, still subject to CanSave, rather than through the delayed save.
        /// </summary>
        public static void RefillCurse()
        {
            _instance._worldData.SetCurrentKillLimit(_instance._worldData.GetKillLimit());
            _instance._onDarknessChanged.Invoke();
            _instance.Save();
            OnKillLimitChanged.Invoke();
        }

        /// <summary>
        /// Hooks the player's death, experience, inventory and skill events into the save data. The
        /// immediate UpdateInventory(true) copies the starting inventory and schedules a save if
        /// CanSave passes. Skills are not copied here; they are copied on the next Save or skill
        /// change.
        /// </summary>
        public void RegisterPlayer(S_Player_Character currentPlayer)
        {
            _currentPlayer = currentPlayer;
            _currentPlayer.OnDeath.AddListener(PlayerDied);
            
            _worldData.PlayerSaveData.SetPlayerCharacter(_currentPlayer.PlayerCharacter);
            ((S_StatsController_Player)_currentPlayer.Stats).OnExpChanged.AddListener(UpdateXP);
            _currentPlayer.Inventory.OnInventoryChanged.AddListener(UpdateInventory);
            UpdateInventory(true);
            _currentPlayer.Skills.OnSkillsChanged.AddListener(UpdateSkills);
        }

        /// <summary>
        /// Works only on root objects of the active scene that carry S_EnemyPresetRegion. With no
        /// recorded active presets, regions roll their presets under the world's preset seed, so
        /// the roll can be reproduced for the run. Otherwise they restore saved presets. Completed
        /// regions have every preset disabled in both cases. A delayed save follows either way.
        /// </summary>
        public void DetermineEnemyPresets()
        {
            var currentScene = SceneManager.GetActiveScene();
            var enviroments = currentScene.GetRootGameObjects().ToList().FindAll(x => x.GetComponent<S_EnemyPresetRegion>() != null);
            
            if (_worldData.ActivePresets.Count == 0)
            {
                SeedRandomForPresets();
                foreach (var enviroment in enviroments)
                {
                    var presetRegion = enviroment.GetComponent<S_EnemyPresetRegion>();
                    
                    if (presetRegion.RegionComplete)
                    {
                        presetRegion.DisableAllPresets();
                        continue;
                    }

                    presetRegion.DetermineEnemyPresets(_currentPlayer);
                }
                // Restores the global Random state captured by SeedRandomForPresets, so later
                // gameplay randomness does not continue the seeded sequence.
                ResetRandomToPreviousState();
            }
            else
            {
                foreach (var enviroment in enviroments)
                {
                    var presetRegion = enviroment.GetComponent<S_EnemyPresetRegion>();
                    
                    if (presetRegion.RegionComplete)
                    {
                        presetRegion.DisableAllPresets();
                        continue;
                    }
                    
                    presetRegion.SetActivePresets(_currentPlayer);
                }
            }

            _instance.DelayedSave();
        }

        public static void SeedRandomForPresets()
        {
            _previousRandomState = Random.state;
            Random.InitState(_instance._worldData.PresetsSeed);
        }
        
        /// <summary>
        /// A null or empty ID is replaced by a random number's text, which makes the roll
        /// unrepeatable. Only the first four UTF-8 bytes of the ID are read as an int and added to
        /// DropsSeed. IDs that share their first four bytes therefore seed identically, and an ID
        /// shorter than four bytes makes BitConverter throw.
        /// </summary>
        public static void SeedRandomForDrops(string dropSourceID)
        {
            if (string.IsNullOrEmpty(dropSourceID))
            {
                dropSourceID = Random.value.ToString();
            }

            byte[] bytes = Encoding.UTF8.GetBytes(dropSourceID);

            _previousRandomState = Random.state;
            Random.InitState(_instance._worldData.DropsSeed + BitConverter.ToInt32(bytes, 0));
        }
        
        /// <summary>
        /// Same scheme as drops, using SkillsSeed plus the first four UTF-8 bytes of the source
        /// plus offset. The offset lets repeated rolls from one source differ. For example, offsets
        /// 0 and 1 give seeds one apart.
        /// </summary>
        public static void SeedRandomForSkills(string generateSource, int offset)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(generateSource);
            _previousRandomState = Random.state;
            Random.InitState(_instance._worldData.SkillsSeed + BitConverter.ToInt32(bytes, 0) + offset);
        }
        
        public static void ResetRandomToPreviousState()
        {
            Random.state = _previousRandomState;
        }
        
        /// <summary>
        /// Waits two seconds of scaled time, so it stalls while Time.timeScale is zero. Save still
        /// applies CanSave at the moment it runs.
        /// </summary>
        IEnumerator DelayedSaveIE()
        {
            yield return new WaitForSeconds(2f);
            Save();
            delayedSaveC = null;
        }

        /// <summary>
        /// Restarts the timer on each call, so a burst of changes produces one write. For example,
        /// calls at 0 s and 1.5 s give a single save at about 3.5 s.
        /// </summary>
        private void DelayedSave()
        {
            if (delayedSaveC != null)
            {
                StopCoroutine(delayedSaveC);
            }
            
            delayedSaveC = StartCoroutine(DelayedSaveIE());
        }

        public static void SaveWorld()
        {
            _instance.Save();
        }
        
        /// <summary>
        /// Copies live player state into the world data before writing: HP, remaining bonus XP,
        /// skills, the last safe spot rather than the current position, camera rotation,
        /// environment blend layer and run time. Nothing is written when CanSave fails.
        /// </summary>
        private void Save()
        {
            if (CanSave())
            {
                UpdateHp();
                UpdateXPBonusRemaining();
                UpdateSkills(true);
                _worldData.SetPlayerPosition(_currentPlayer.GetLastSafeSpot());
                
                _worldData.CameraRotation = S_CameraController.CurrentDesiredRotation;
                _worldData.CurrentBlendLayer = S_EnvironmentSettings.GetDesiredBlendLayer();
                _worldData.SetRunTime(_runTime);
                
                SaveWorld(_worldData, sgLoc);
            }
        }

        /// <summary>
        /// Null or empty IDs are ignored. The delayed save is scheduled only when CanSave passes;
        /// otherwise the change waits in memory for a later save.
        /// </summary>
        public static void AddToCompletedList(string id)
        {
            if (String.IsNullOrEmpty(id)) return;
            
            _instance._worldData.AddToCompleted(id);
            
            if (CanSave())
            {
                _instance.DelayedSave();
            }
        }

        public static void RemoveFromCompletedList(string id)
        {
            _instance._worldData.RemoveFromCompleted(id);
            
            if (CanSave())
            {
                _instance.DelayedSave();
            }
        }

        /// <summary>
        /// Enemies share the completed list with other completed IDs. A dead enemy is just a
        /// completed ID.
        /// </summary>
        public static bool IsEnemyDead(string id)
        {
            return IsCompleted(id);
        }

        public static bool IsCompleted(string id)
        {
            return _instance._worldData.IsCompleted(id);
        }
        
        public static void AddToPromotedElites(string id)
        {
            _instance._worldData.AddToPromotedElites(id);

            if (CanSave())
            {
                _instance.DelayedSave();
            }
        }

        public static void RemoveFromPromotedElites(string id)
        {
            _instance._worldData.RemoveFromPromotedElites(id);
            
            if (CanSave())
            {
                _instance.DelayedSave();
            }
        }

        public static bool IsPromotedToElite(string id)
        {
            return _instance._worldData.IsPromotedToElite(id);
        }

        /// <summary>
        /// Only updates the data in memory. The gate state reaches disk with the next save
        /// triggered elsewhere.
        /// </summary>
        public static void SaveGateState(string gateName, bool isOpen)
        {
            _instance._worldData.SaveGate(gateName, isOpen);
        }
        
        public static bool GateSaved(string gateName)
        {
            return _instance._worldData.GateStateSaved(gateName);
        }
        
        public static bool IsGateOpen(string gateName)
        {
            return _instance._worldData.GetGateState(gateName);
        }

        public static Vector3 GetPlayerPosition()
        {
            return _instance._worldData.PlayerPosition;
        }

        public static void AddToActivePresets(string presetName)
        {
            _instance._worldData.AddToActivePresets(presetName);
        }

        public static bool IsPresetActive(string presetName)
        {
            return _instance._worldData.ActivePresets.Contains(presetName);
        }

        /// <summary>
        /// For a non-enemy character, such as the player, EnemyType is the enum default. The status
        /// list is a snapshot of the character's flags at the moment of the hit, in a fixed order.
        /// </summary>
        public static void DamageTaken(S_Character character, S_DamageInstance damageInstance, SkillType skillOwner, DamageFlag flags)
        {
            var enemyType = character is S_Character_EnemyBase ? ((S_Character_EnemyBase)character).EnemyType : default(EnemyType);
            
            var statusEffects = new List<StatusEffect>();
            if (character.IsBurning) statusEffects.Add(StatusEffect.Burning);
            if (character.IsChilled) statusEffects.Add(StatusEffect.Chilled);
            if (character.IsPoisoned) statusEffects.Add(StatusEffect.Poisoned);
            if (character.IsFrozen) statusEffects.Add(StatusEffect.Frozen);
            if (character.IsStunned) statusEffects.Add(StatusEffect.Stunned);
            if (character.IsShrouded) statusEffects.Add(StatusEffect.Shrouded);
            if (character.IsBlind) statusEffects.Add(StatusEffect.Blind);
            if (character.IsBleeding) statusEffects.Add(StatusEffect.Bleeding);
            
            var damageData = new DamageReceivedData()
            {
                Character = character,
                Damage = damageInstance,
                EnemyType = enemyType,
                SkillOwner = skillOwner,
                Flags = flags,
                StatusEffects = statusEffects.ToArray()
            };

            _instance._onDamageReceivedData.Invoke(damageData);
        }

        /// <summary>
        /// Experience notifications flagged as the first load are ignored, so they neither
        /// overwrite the stored XP nor schedule a save.
        /// </summary>
        public static void UpdateXP(int xp, bool firstLoad)
        {
            if (firstLoad) return;
            
            _instance._worldData.PlayerSaveData.Stats.UpdateXp(xp);
            
            if (CanSave())
            {
                _instance.DelayedSave();
            }
        }

        public static void UpdateHp()
        {
            _instance._worldData.PlayerSaveData.Stats.UpdateHp(_instance._currentPlayer);
        }

        public static void UpdateXPBonusRemaining()
        {
            _instance._worldData.PlayerSaveData.Stats.UpdateBonusXPStacks(_instance._currentPlayer);
        }

        /// <summary>
        /// The bool parameter matches the skills-changed listener signature. False leaves the save
        /// data unchanged. The banished skill and verdal lists are copied from the generator along
        /// with the equipped skills.
        /// </summary>
        public static void UpdateSkills(bool addToSaveData)
        {
            if (!addToSaveData) return;
            
            _instance._worldData.PlayerSaveData.Skills.UpdateSkills(_instance._currentPlayer.Skills);
            _instance._worldData.PlayerSaveData.BanishedSkills = S_SkillsGenerator.BanishedSkills;
            _instance._worldData.PlayerSaveData.BanishedVerdals = S_SkillsGenerator.BanishedVerdals;
        }

        /// <summary>
        /// Copies per-weapon kills and damage into the save data without scheduling a save.
        /// </summary>
        public static void UpdateWeaponData()
        {
            _instance._worldData.PlayerSaveData.UpdateKills(_instance._currentPlayer.Inventory);
            _instance._worldData.PlayerSaveData.UpdateWeaponDamageDone(_instance._currentPlayer.Inventory);
        }

        /// <summary>
        /// Serves as both an inventory-changed listener and a direct call. False skips both the
        /// copy and the save.
        /// </summary>
        public static void UpdateInventory(bool addToSaveData)
        {
            if (!addToSaveData) return;
            
            _instance._worldData.PlayerSaveData.Inventory.UpdateInventoryItems(_instance._currentPlayer);
            
            if (CanSave())
            {
                _instance.DelayedSave();
            }
        }

        public static void IncrementDarknessCounter()
        {
            WorldData.IncrementKills();
            _instance._onDarknessChanged.Invoke();
        }

        /// <summary>
        /// The darkness counter is incremented before OnEnemyDeath fires, so listeners already see
        /// the updated kill count.
        /// </summary>
        public static void EnemyDied(EnemyDeathData e)
        {
            if (e.AffectsKillLimit)
            {
                IncrementDarknessCounter();
            }
            
            OnEnemyDeath.Invoke(e);
        }
        
        public static void IncrementDarknessLevel()
        {
            WorldData.IncrementDarknessEncounters();
            _instance._onDarknessLevelIncreased.Invoke();
        }

        public static float RunTime => _instance._runTime;
        public static float Kills => _instance._worldData.CurrentKills;

        /// <summary>
        /// Reports a PlayerDied analytics event with class, level, prophecies, crossings, killer
        /// type, run time, the six skill slots and allocated stars, then ends the run. The slot
        /// reads need at least six entries in SKillsInSlots.
        /// </summary>
        private void PlayerDied()
        {
            var playerStats = S_Player_Character.instance.Stats as S_StatsController_Player;
            var playerSkills = S_Player_Character.instance.Skills.SKillsInSlots;
            
            CustomEvent myEvent = new CustomEvent("PlayerDied")
            {
                { "CharacterClass", S_AccountManager.GetCurrentProfile().SelectedCharacter.ToString() },
                { "CharacterLevel", playerStats.Level },
                { "CompletedProphecies", S_PropheciesManager.GetNumberOfCompletedProphecies() },
                { "Crossing", (int)S_AccountManager.TotalCrossings },
                { "EnemyType", playerStats.KilledByEnemy.ToString() },
                { "IsDemo", false },
                { "RunDuration", RunTime },
                { "SkillInSlot1", playerSkills[0] },
                { "SkillInSlot2", playerSkills[1] },
                { "SkillInSlot3", playerSkills[2] },
                { "SkillInSlot4", playerSkills[3] },
                { "SkillInSlot5", playerSkills[4] },
                { "SkillInSlot6", playerSkills[5] },
                { "StrayStarsNumber", S_AccountManager.GetCountAllocatedStarsForCharacter() }
            };
            
            S_GameFlow.ReportEvent(myEvent);
            
            // Fires run-ended, adding an attempt, and removes the file. The player is no longer
            // alive, so CanSave blocks later saves, including the one in OnApplicationQuit, from
            // recreating it.
            DeleteRunSave();
        }

        /// <summary>
        /// Disables every save guarded by CanSave for the rest of this instance's life. Direct
        /// SaveWorld(data, path) calls still write.
        /// </summary>
        public static void DisableSave()
        {
            _instance.allowSaving = false;
        }

        /// <summary>
        /// Can be called when no instance exists; then no event fires and only the file is deleted.
        /// </summary>
        public static void DeleteRunSave()
        {
            if (_instance != null && _instance._onRunEnded != null)
            { 
                _instance._onRunEnded.Invoke();
            }
            
            DeleteRunSaveSilently();
        }
        
        public static void DeleteRunSaveSilently()
        {
            DeleteFile(sgLoc);
        }

        public static bool HasSave()
        {
            return File.Exists(Application.persistentDataPath + sgLoc);
        }
        
        /// <summary>
        /// Deserializes the file just to validate it. Because Load deletes on error by default, a
        /// corrupt file is removed by this check and reported as invalid.
        /// </summary>
        public static bool IsSaveValid()
        {
            return Load<S_WorldData>(sgLoc)?.IsSaveValid() ?? false;
        }

        static void DeleteFile(string path)
        {
            var fullPath = Application.persistentDataPath + path;
            if (HasSave())
            {
                File.Delete(fullPath);
            }
        }
        
        /// <summary>
        /// Returns null when the file is absent or fails to deserialize. The failure is logged with
        /// the type and path, and the file is deleted unless deleteOnError is false. The stream is
        /// closed on both paths.
        /// </summary>
        internal static T Load<T>(string path, bool deleteOnError = true) where T : class
        {
            var data = default(T);
            var fullPath = Application.persistentDataPath + path;

            if (File.Exists(fullPath))
            {
                var bf = new BinaryFormatter();
                var stream = File.Open(fullPath, FileMode.Open);

                try
                {
                    data = (T)bf.Deserialize(stream);
                    stream.Close();
                }
                catch (Exception e)
                {
                    stream.Close();
                    Debug.Log(string.Format("DataManager.Load - Error when deserializing file -\nType: {0}; Path: {1};\n{2}", typeof(T).Name, fullPath, e));
                    if (deleteOnError) DeleteFile(path);
                }
            }

            return data;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so each call replaces the whole save. Null
        /// data is logged and skipped, which leaves the previous file in place.
        /// </summary>
        internal static void SaveWorld(object data, string path)
        {
            if (data == null)
            {
                Debug.Log("DataManager.SaveInternal - data is null, path: " + path + ".");
                return;
            }

            var bf = new BinaryFormatter();
            var stream = new FileStream(Application.persistentDataPath + path, FileMode.Create,
                FileAccess.ReadWrite, FileShare.ReadWrite);

            bf.Serialize(stream, data);
            stream.Close();
        }

        /// <summary>
        /// Runs the normal guarded Save on quit, so an unfinished delayed save is not lost. A dead
        /// player's state is not written.
        /// </summary>
        private void OnApplicationQuit()
        {
            Save();
        }
    }
}
