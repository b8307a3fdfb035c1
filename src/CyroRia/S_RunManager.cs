/*
 * Sets up one gameplay run: on Awake it stores itself as a static instance, creates the manager
 * prefabs as its children and initializes them, then spawns the player either from saved world
 * data or at a start point chosen by an account consequence. The player is then registered with
 * the generators, world, prophecies and UI. Events keep the world's kill limit in step with the
 * config value, prophecy bonuses and the player's DarknessLimitBonus stat. A real-time coroutine
 * lifts the black overlay, restores reward queues and checks the darkness limit. Static members
 * let other code pause, resume, leave to the main menu and query ruin pickups through the stored
 * instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyroRia.Combat;
using CyroRia.Characters;
using CyroRia.UI;
using CyroRia.World;
using Input = UnityEngine.Input;
using CyroRia.PlayerInput;
using UnityEngine.SceneManagement;
using CyroRia.ProphecyCards;
using CyroRia.Stars;
using CyroRia.VFX;
using CyroRia.Inventory;
using CyroRia.Controllers;
using CyroRia.Skills;
using CyroRia.Shop;
using CyroRia.Enviroment;
using CyroRia.MainMenu;
using CyroRia.Compendium;

namespace CyroRia
{
    public class S_RunManager : MonoBehaviour
    {

        /// <summary>
        /// The enum values are cast to int and used as build indices in LoadScene, so MainMenu
        /// stands for scene index 0 and the order must match the build settings.
        /// </summary>
        public enum Scenes { MainMenu, Aelyndor }

        //static reference to the S_RunManager class, makes referencing the RunManager very easily
        private static S_RunManager instance;

        [SerializeField] private GameObject playerStart;
        [SerializeField] private GameObject hubPlayerStart;
        /// <summary>
        /// When the account holds this consequence, a fresh run spawns at hubPlayerStart instead of
        /// playerStart and gets 50 extra coins.
        /// </summary>
        [SerializeField] private string hubPlayerStartRequiredConsequence;
         [SerializeField] private GameObject playerCamera;
        [SerializeField] private S_UICharacterRenderer playerCharacterRenderer;
        
        

        [Header("Prefabs")]

        [SerializeField] private GameObject worldManagerPrefab;
        [SerializeField] private GameObject ingameUIPrefab;
        [SerializeField] private GameObject combatManagerPrefab;
        [SerializeField] private GameObject vfxManagerPrefab;
        [SerializeField] private GameObject itemGeneratorPrefab;
        [SerializeField] private GameObject skillsGeneratorPrefab;
        [SerializeField] private GameObject prophecyManagerPrefab;
        [SerializeField] private GameObject starsManagerPrefab;
        [SerializeField] private GameObject shopManagerPrefab;
        [SerializeField] private GameObject DarknessArenaPrefab;
        [SerializeField] private GameObject playerCharacterSpawner;
        /// <summary>
        /// Supplies the base KillLimit, to which prophecy and stat bonuses are added.
        /// </summary>
        [SerializeField] private SO_RunConfig config;

        /// <summary>
        /// Indexed by ruin level minus one; each element's name is the key checked for permanent
        /// completion.
        /// </summary>
        [SerializeField] private GameObject[] ruinLevelPickups;
        [SerializeField] private GameObject[] _teleportLocations;

        private S_WorldManager worldManager;
        private S_UI_IngameUI ingameUI;
          private S_CombatManager combatManager;
        private S_VFXManager vfxManager;
        private S_ItemGenerator itemGenerator;
        private S_SkillsGenerator skillGenerator;
        private S_PropheciesManager propheciesManager;
        private S_StarsManager starsManager;
        private S_ShopManager shopManager;
        private S_DarknessArenaController darknessArenaController;

        private S_PlayerController _playerController;

        /// <summary>
        /// Static so IsPaused can be read without the instance; only Pause and Resume change it.
        /// </summary>
        private static bool isPaused;
        private S_GameFlow gameFlow;

        private void Awake()
        {
            //set static instance of RunManager equal to itself, allows for easily fetching
            instance = this;
            // Fetched before Init because Init calls SetActiveCharacter on it when a save is
            // loaded.
            gameFlow = S_GameFlow.GetOrCreate();
            Init();
        }

        /// <summary>
        /// Order matters here: teleport locations are registered before the world manager's Init,
        /// and ingameUI is created before the item and skill generators, whose Init takes it.
        /// </summary>
        private void Init()
        {
            //instantiate managers and set references to their script. The instantiated GameObject will become child of the RunManager. Assign prefabs in Editor.
            worldManager = Instantiate(worldManagerPrefab, transform).GetComponent<S_WorldManager>();
            worldManager.RegisterTeleportLocations(_teleportLocations);
            worldManager.Init(true, config);
            propheciesManager = Instantiate(prophecyManagerPrefab, transform).GetComponent<S_PropheciesManager>();
            propheciesManager.Init();
            S_Character_EnemyBase.ResetProphecyStatusCounters();
            starsManager = Instantiate(starsManagerPrefab, transform).GetComponent<S_StarsManager>();
            starsManager.Init();
            shopManager = Instantiate(shopManagerPrefab, transform).GetComponent<S_ShopManager>();
            shopManager.Init();
            ingameUI = Instantiate(ingameUIPrefab, transform).GetComponent<S_UI_IngameUI>();
            ingameUI.Init(playerCharacterRenderer);
            combatManager = Instantiate(combatManagerPrefab, transform).GetComponent<S_CombatManager>();
            combatManager.Init();
            vfxManager = Instantiate(vfxManagerPrefab, transform).GetComponent<S_VFXManager>();
            vfxManager.Init();
            itemGenerator = Instantiate(itemGeneratorPrefab, transform).GetComponent<S_ItemGenerator>();
            itemGenerator.Init(ingameUI);
            skillGenerator = Instantiate(skillsGeneratorPrefab, transform).GetComponent<S_SkillsGenerator>();
            skillGenerator.Init(ingameUI);
            darknessArenaController = Instantiate(DarknessArenaPrefab, transform).GetComponent<S_DarknessArenaController>();
            darknessArenaController.Init();
            //SPAWN PLAYER
            PlayerCharacter playerCharacter = S_AccountManager.GetCurrentProfile().SelectedCharacter;
            // Random is resolved to a random unlocked character, with Random itself excluded from
            // the pool.
            if (playerCharacter == PlayerCharacter.Random)
            {
                List<PlayerCharacter> validOptions = new List<PlayerCharacter>();
                foreach (PlayerCharacter option in System.Enum.GetValues(typeof(PlayerCharacter)))
                {
                    if (option == PlayerCharacter.Random)
                        continue;
                    if (S_AccountManager.CharacterUnlocked(option))
                        validOptions.Add(option);
                }
                playerCharacter = validOptions.GetRandomItem();
            }
            S_AccountManager.GetCurrentProfile().CheckForMissingCharacterData(playerCharacter);
            bool loadedFromSave = false;
            S_WorldData worldData = S_WorldManager.WorldData;
            S_Player_Character pc = null;
            S_CharacterSpawner characterSpawner = playerCharacterSpawner.GetComponent<S_CharacterSpawner>();
            // A saved character of Random is treated as no save. When a save exists, the spawner
            // is given the world data and the saved character becomes active, not the profile
            // selection.
            if (worldData != null && worldData.PlayerSaveData.PlayerCharacter != PlayerCharacter.Random)
            {
                pc = characterSpawner.SpawnCharacter(worldData);
                loadedFromSave = true;
                gameFlow.SetActiveCharacter(worldData.PlayerSaveData.PlayerCharacter);
            }
            else
            {
                bool spawnInHub = S_AccountManager.ConsequenceExists(hubPlayerStartRequiredConsequence);
                if (spawnInHub)
                {
                    pc = characterSpawner.SpawnCharacter(playerCharacter, hubPlayerStart.transform.position, hubPlayerStart.transform.rotation);
                }
                else
                {
                    pc = characterSpawner.SpawnCharacter(playerCharacter, playerStart.transform.position, playerStart.transform.rotation);
                }
                // Fresh run only. For example, KillLimit 100 plus a prophecy bonus of 20 sets both
                // the kill limit and the current kill limit to 120. Coins are then reset to the
                // prophecy starting coins, plus 50 in the hub.
                worldData.SetKillLimit(config.KillLimit + S_PropheciesManager.TotalDarknessLimitBonus);
                worldData.SetCurrentKillLimit(config.KillLimit + S_PropheciesManager.TotalDarknessLimitBonus);
                worldData.ResetCoins();
                worldData.AddCoin(S_PropheciesManager.TotalStartingCoins);
                if (spawnInHub)
                    worldData.AddCoin(50);
            }
            itemGenerator.RegisterPlayer(pc);
            // The controller is added to the spawned character at runtime and must be initialized
            // before the generators and world manager are given the player.
            _playerController = pc.gameObject.AddComponent<S_PlayerController>();
            S_CameraController cameraController = playerCamera.GetComponent<S_CameraController>();
            _playerController.Init(pc, ingameUI, cameraController, playerCharacterRenderer, worldData);
            skillGenerator.RegisterPlayer(pc);
            worldManager.RegisterPlayer(pc);
            worldManager.DetermineEnemyPresets();
            //equipment manager needs the world data to load our saved equipment data if present
            pc.Skills.LoadSavedSkills(worldData);
            pc.Inventory.SetDamageData(worldData.PlayerSaveData);
            // HP and bonus XP stacks are restored only from a save; a new character keeps whatever
            // values the spawn gave it.
            if (loadedFromSave)
            {
                pc.StatsController.SetCurrentHp(worldData.PlayerSaveData.Stats.CurrentHp);
                pc.StatsController.SetBonusXPStacks(worldData.PlayerSaveData.Stats.BonusXPStacks);
            }
            // Any death of the player resets the account's win streak.
            pc.OnDeath.AddListener(() =>
            {
                S_AccountManager.ResetWinStreak();
            });
            propheciesManager.RegisterPlayer(pc);

            // A loaded run restores the environment blend layer and camera yaw. A new run starts
            // at blend layer 0 and counts progress on the character's compendium entry.
            if (loadedFromSave)
            {
                S_EnvironmentSettings.SetDesiredBlendLayer(worldData.CurrentBlendLayer);
                S_CameraController.SetDesiredYRotation(worldData.CameraRotation);
            }
            else
            {
                S_EnvironmentSettings.SetDesiredBlendLayer(0);
                S_AccountManager.IncrementCompendiumEntryProgress(pc.CompendiumConfig);
            }

            // The darkness arena state is re-evaluated every time the darkness counter changes.
            S_WorldManager.OnDarknessCounterChanged.AddListener(CheckForLimitReached);
            skillGenerator.OverrideBanishedSkills(worldData.PlayerSaveData.BanishedSkills);
            skillGenerator.OverrideBanishedVerdals(worldData.PlayerSaveData.BanishedVerdals);
           
            //Add a small delay to prevent the screen snapping to its initial position
            StartCoroutine(DelayedInit());

            // A change to the player's DarknessLimitBonus stat fires the shared prophecy event, so
            // the kill limit is recomputed with the new stat value.
            pc.Stats.OnStatsChanged.AddListener((StatType statType) =>
            {
                if (statType == StatType.DarknessLimitBonus)
                    S_PropheciesManager.OnDarknessCurseLimitChanged.Invoke();
            });

            // Recomputes the limit from three parts: KillLimit 100, prophecy bonus 20 and stat
            // bonus 5 give 125. The maximum is set outright, while the current value goes through
            // UpdateCurrentKillLimit. Listeners of OnKillLimitChanged are then notified.
            S_PropheciesManager.OnDarknessCurseLimitChanged.AddListener(() =>
            {
                worldData.SetKillLimit(config.KillLimit + S_PropheciesManager.TotalDarknessLimitBonus + pc.Stats.GetStatRoundedAmount(StatType.DarknessLimitBonus));
                worldData.UpdateCurrentKillLimit(config.KillLimit + S_PropheciesManager.TotalDarknessLimitBonus + pc.Stats.GetStatRoundedAmount(StatType.DarknessLimitBonus));
                S_WorldManager.OnKillLimitChanged.Invoke();
            });

            // Fired once now so the starting limits include the player's stat bonus, which the
            // fresh-run values set above leave out.
            S_PropheciesManager.OnDarknessCurseLimitChanged.Invoke();

            S_InputManager.SetDualShockLightBarColor(pc.CharacterStats.PlayerColor);
        }

        public void AddConsequence(string consequenceID)
        {
            S_AccountManager.AddConsequence(consequenceID);
        }

        /// <summary>
        /// Real-time waits keep this running even when timeScale is 0. The overlay hides after 0.25
        /// s, reward queues are restored 1 s later, and the limit check, corrupted items and region
        /// name follow 3 s after that, 4.25 s in all.
        /// </summary>
        IEnumerator DelayedInit()
        {
            yield return new WaitForSecondsRealtime(0.25f);
            S_UI_OnscreenMessagesCanvas.HideBlackOverlay();
            yield return new WaitForSecondsRealtime(1f);
            ingameUI.OverrideRewardQueue(S_WorldManager.WorldData.LastSkillRewardQueue, S_WorldManager.WorldData.LastItemsRewardQueue);
            yield return new WaitForSecondsRealtime(3f);
            CheckForLimitReached();
            // The offered set is read as at least three items, one per slot of the corrupted item
            // display.
            if (S_WorldManager.WorldData.OfferedCorruptedItems != null)
            {
                S_InventoryItem[] itemSet = S_WorldManager.WorldData.OfferedCorruptedItems;
                //Display the set of corrupted items tempting our character to pick one up and gain a curse
                ingameUI.ShowCorruptedItem(itemSet[0], itemSet[1], itemSet[2]);
            }
            S_UI_RegionNameCanvas.Show(S_WorldManager.WorldData.CurrentRegion);
        }

        public static void ReturnToMainMenu()
        {
            // Runs on the stored instance, so a run manager must have passed Awake in the loaded
            // scene.
            instance.StartCoroutine(instance.DelayedDeath());
        }

        IEnumerator DelayedDeath()
        {
            // The flag tells the main menu to open on the character screen; the scene loads after
            // an 8 s real-time delay.
            S_MM_Manager.ReturnToCharacterScreen = true;
            yield return new WaitForSecondsRealtime(8f);
            SceneManager.LoadScene((int)Scenes.MainMenu);
        }

        public static void ReturnToMenu()
        {
            instance.StartCoroutine(instance.ReturnToMenuIE());
        }

        private IEnumerator ReturnToMenuIE()
        {
            // Unlike DelayedDeath, this goes to the plain main menu after a black overlay and a 2
            // s wait.
            S_MM_Manager.ReturnToCharacterScreen = false;
            S_UI_OnscreenMessagesCanvas.ShowBlackOverlay();
            yield return new WaitForSecondsRealtime(2f);
            SceneManager.LoadScene((int)Scenes.MainMenu);
            // LoadScene takes effect on the next frame, so this call still runs after it in the
            // current one.
            S_FMOD_AudioSettings.instance.onRunStopped();
        }

        public static void Pause()
        {
            // Freezing timeScale stops scaled time only; this class's coroutines use real-time
            // waits and keep going.
            Time.timeScale = 0f;
            isPaused = true;
            S_FMOD_AudioSettings.instance.OnPaused();
        }

        public static void Resume()
        {
            isPaused = false;
            Time.timeScale = 1f;
            S_FMOD_AudioSettings.instance.OnResumed();
        }

        /// <summary>
        /// Each call also adds one to the account's total crossings.
        /// </summary>
        public void ShowRunInformation()
        {
            S_UI_OnscreenMessagesCanvas.ShowRunInformation();
            S_AccountManager.IncrementTotalCrossings();
        }

        /// <summary>
        /// Disables player input and makes the player invulnerable while the completion screen is
        /// shown.
        /// </summary>
        public void ShowRunCompleted()
        {
            S_UI_IngameUI.ShowRunComplete();
            _playerController.DisableInput();
            S_Player_Character.instance.Stats.SetInvulnerable(true);
        }

        public static bool IsPaused
        {
            get { return isPaused;}
        }

        /// <summary>
        /// A current limit of 0 or below activates the darkness arena and records the
        /// FirstDarknessDeath consequence. During a boss fight it returns with the arena left as it
        /// is. Any positive limit deactivates the arena.
        /// </summary>
        private void CheckForLimitReached()
        {
            if (S_WorldManager.WorldData.GetCurrentKillLimit() <= 0)
            {
                if (S_Player_Character.instance.InBossFight)
                    return;
                S_AccountManager.AddConsequence("FirstDarknessDeath");
                darknessArenaController.Activate();
            }
            else
            {
                darknessArenaController.Deactivate();
            }
        }

        /// <summary>
        /// Ruin levels start at 1: level 1 reads index 0. With three pickups, level 3 reads index
        /// 2, while level 4, level 0 or a negative level returns false.
        /// </summary>
        public static bool IsRuinLevelPickupCompleted(int ruinLevel)
        {
            //check if the var is not 0 and the array is greater than the var because ruins are 1 indexed
            if (ruinLevel > 0 && instance.ruinLevelPickups.Length >= ruinLevel)
            {
                return S_AccountManager.IsCompletedPermanently(instance.ruinLevelPickups[ruinLevel - 1].name);
            }
            return false;
        }
    }
}
