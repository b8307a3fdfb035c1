/*
 * Runs a shadow arena that the player is pulled into. Activate stores the player's world position
 * and teleports them to this object. It swaps in-combat enemies nearby for shadow copies, spawns a
 * boss scaled by encounter count and player level, and starts coroutines that spawn tentacles and,
 * on later encounters, flame strikes. While the arena is shown, Update fades the darkness in,
 * keeps the darkness camera aligned with the main camera, deals tick damage outside a drifting
 * safe area, and keeps the boss engaged. Deactivate reverses this, kills what was spawned and
 * raises the darkness level. Init must run before any other call, since it sets the static
 * instance and creates the static events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyroRia.Controllers;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.VFX;
using CyroRia.World;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Inventory;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.VFX;

namespace CyroRia.Combat
{
    public class S_DarknessArenaController : MonoBehaviour
    {
        /// <summary>
        /// Single active controller used by the static properties; set only in Init.
        /// </summary>
        static S_DarknessArenaController _instance = null;

        [SerializeField] SO_DarknessConfig _config = null;

        [Header("Darkness 0")]
        [SerializeField] float _enemySpawnInterval = 5;
        /// <summary>
        /// Replaced by the config's tick interval on every Activate.
        /// </summary>
        float _tickTime = 1;

        [SerializeField] Transform _darknessCamera = null;
        [SerializeField] MeshRenderer _groundMesh = null;
        [SerializeField] VisualEffect _radialSmoke = null;
        [SerializeField] VisualEffect _directionalSmoke = null;
        [SerializeField] VisualEffect _clearVFX = null;
        [SerializeField] Volume _darknessPP = null;
        [SerializeField] GameObject _enemyBoss = null;
        [SerializeField] GameObject _shadowEnemyPrefab = null;
        [SerializeField] Transform _enemySpawnPosition = null;
        [SerializeField] Transform[] _enemySpawnPoints = null;
        [SerializeField] GameObject _enemyTentacle = null;

        [Header("Darkness 1")]
        [SerializeField] float _flameStrikeAOE;
        [SerializeField] TrapType _flameStrikeTrap;
        [SerializeField] VFXEffect _flameStrikeWindupVFX;
        [SerializeField] FloatRange _flameStrikeCooldown;
        [SerializeField] float _flameStrikeWindupTime;
        [SerializeField] S_DotInstance _flameStrikeDot;
        [SerializeField] S_DamageRange _flameStrikeInitialDamage = null;

        [Header("Darkness 2")]
        [SerializeField] SO_SkillConfig _skillToAddOnLevel2 = null;

        [Header("Darkness 3")]
        [SerializeField] Transform _darknessSafeArea = null;
        [SerializeField] SphereCollider _safeAreaCollider = null;

        /// <summary>
        /// Blend factor from 0 to 1 shared by the ground material, the global shader value and the
        /// post-process weight.
        /// </summary>
        float _alpha = 0;
        /// <summary>
        /// True between Activate and Deactivate; both methods return early when it already has the
        /// target value, so repeated calls do nothing.
        /// </summary>
        bool _show = false;

        const string ALPHA = "_Alpha";
        const string DAEKNESSS_ALPHA = "_DarknessAlpha";

        Material _groundMatInst = null;

        /// <summary>
        /// The player's position before the teleport, used to place shadow enemies relative to the
        /// arena and to return the player on Deactivate.
        /// </summary>
        Vector3 _worldPlayerPosition;
        S_Character _player;
        Coroutine _disableCoroutine;

        Camera _darknessCameraCam;

        S_DamageInstance _tickDamage;
        S_DamageInstance _damageIncrement;
        float _tickTimer;

        List<Transform> _availableSpawnpoints;

        Coroutine _spawnCoroutine;
        Coroutine _flameStrikeCoroutine;

        List<S_Character_EnemyBase> _activeEnemies;

        S_Character_EnemyBase _spawnedBoss;

        /// <summary>
        /// Velocity of the safe area, eased toward the latest tentacle in Update.
        /// </summary>
        Vector3 _safeAreaSpeed;

        Transform _safeAreaTarget;

        S_VFX_StoppableEffect _activeFlameStrikeWindupVFX = null;
        S_Trap _activeFlameStrikeTrap = null;

        public static UnityEvent OnDarknessEnd;
        public static UnityEvent OnDarknessStart;

        /// <summary>
        /// Clones the ground material so fading the alpha does not change the shared asset, and
        /// starts every darkness channel at zero. The static events are created here, so listeners
        /// added before Init are lost.
        /// </summary>
        public void Init()
        {
            _darknessCameraCam = _darknessCamera.GetComponent<Camera>();
            _instance = this;
            _availableSpawnpoints = new List<Transform>(_enemySpawnPoints.Length);
            _groundMatInst = new Material(_groundMesh.sharedMaterial);
            _groundMesh.sharedMaterial = _groundMatInst;
            _groundMatInst.SetFloat(ALPHA, 0);
            Shader.SetGlobalFloat(DAEKNESSS_ALPHA, 0);
            _darknessPP.weight = 0;
            OnDarknessEnd = new UnityEvent();
            OnDarknessStart = new UnityEvent();
        }

        public static bool PlayerIsSafe
        {
            get
            {
                // Counts as safe when no controller has been initialised.
                return _instance == null || _instance._show == false;
            }
        }

        public static bool PlayerInDarkness
        {
            get
            {
                return PlayerIsSafe == false;
            }
        }

        public static Camera Cam
        {
            get
            {
                // Reads through the static instance, so it needs Init to have run.
                return _instance._darknessCameraCam;
            }
        }

        public void Activate()
        {
            if (_show)
            {
                return;
            }
            // Raised before any arena state changes, so listeners still see the player at their
            // world position.
            OnDarknessStart.Invoke();

            S_AccountManager.AddConsequence(_config.FirstDarknessEncounterConsequence);

            _show = true;
            _radialSmoke.Play();
            _directionalSmoke.Play();
            _darknessSafeArea.localPosition = Vector3.zero;
            _darknessCamera.gameObject.SetActive(false);
            _safeAreaTarget = null;
            _safeAreaSpeed = Vector3.zero;

            _player = S_Player_Character.instance;
            S_CameraController.UsePlayerProxy();
            _worldPlayerPosition = _player.transform.position;
            _player.Teleport(transform.position);
            S_CameraController.SetProxyOffset(transform.position);
            // Aligns the darkness camera while it is disabled, so it does not show a frame from
            // its old pose when re-enabled.
            SnapCameraToCameraController();
            _darknessCamera.gameObject.SetActive(true);

            // Cancels a pending DisableIE from an earlier exit, so re-entering within its five
            // seconds does not switch the camera off mid-arena.
            if (_disableCoroutine != null)
            {
                StopCoroutine(_disableCoroutine);
            }

            //Spawn enemies and boss
            //BOSS
            _spawnedBoss = Instantiate(_enemyBoss, _enemySpawnPosition.position, Quaternion.identity).GetComponent<S_Character_EnemyBase>();
            _spawnedBoss.CharacterID = Guid.NewGuid().ToString();
            _spawnedBoss.Init();


            _activeEnemies = new List<S_Character_EnemyBase>();
            // Within 15 units of the pre-teleport position: rat nests are only unregistered, and
            // bosses and enemies not in combat are left alone. Each other enemy is killed, frozen,
            // blackened and replaced by a shadow copy. The copy sits at the same horizontal offset
            // from the arena centre, so an enemy 4 units east of the player appears 4 units east
            // of this transform.
            var nearEnemies = S_CombatManager.GetEnemiesOfCharacterInRange(_player, _worldPlayerPosition, 15);
            foreach (var i in nearEnemies)
            {
                if (i is S_Character_EnemyBase)
                {
                    var enemy = i as S_Character_EnemyBase;
                    if (enemy.EnemyType == EnemyType.RatsNest)
                    {
                        enemy.UnregisterEnemy(_player);
                    }
                    else if (enemy.IsBoss == false)
                    {
                        if (enemy.InCombat == false)
                        {
                            continue;
                        }
                        enemy.ForceKill();
                        enemy.AnimationController.Freeze();
                        enemy.CharacterVisuals.SetColor(Color.black);

                        var projectedDistance = Vector3.ProjectOnPlane(enemy.transform.position - _worldPlayerPosition, Vector3.up);
                        var spawnPos = transform.position + projectedDistance;
                        var spawnedEnemy = Instantiate(_shadowEnemyPrefab, spawnPos, enemy.transform.rotation).GetComponent<S_Character_EnemyBase>();
                        spawnedEnemy.CharacterID = Guid.NewGuid().ToString();
                        spawnedEnemy.Init();
                        spawnedEnemy.RegisterEnemy(_player);
                        spawnedEnemy.SetSpawnedFromOthers(true);
                        spawnedEnemy.SetCanLoseInterest(false);
                        spawnedEnemy.OverridePropertiesForDarknessArena();
                        _activeEnemies.Add(spawnedEnemy);
                    }

                }
            }
            //Increase boss stats depending on encounters
            {
                // Stats stack once per prior encounter and once per player level. For example, 2
                // encounters and level 5 apply seven AddStats calls.
                var encounters = S_WorldManager.WorldData.CurrentDarknessEncounters;
                for (int i = 0; i < encounters; i++)
                {
                    _spawnedBoss.Stats.AddStats(_config.BossStattsIncreasePerEncounter);
                }
            }

            //Increase boss stats depending on player stats
            {
                var playerLevel = S_Player_Character.instance.Stats.Level;
                for (int i = 0; i < playerLevel; i++)
                {
                    _spawnedBoss.Stats.AddStats(_config.BossStattsIncreasePerPlayerLevel);
                }
            }

            _spawnedBoss.SetCanLoseInterest(false);
            _spawnedBoss.SetSpawnedFromOthers(true);
            _spawnedBoss.RegisterEnemy(_player);
            _spawnedBoss.OverridePropertiesForDarknessArena();
            // Clears the prefab's death listeners so the boss's death only refills the curse.
            _spawnedBoss.OnDeath.RemoveAllListeners();
            _spawnedBoss.OnDeath.AddListener(S_WorldManager.RefillCurse);

            _availableSpawnpoints = new List<Transform>(_enemySpawnPoints);
            _tickTimer = 0;
            _tickTime = _config.TickInterval;
            // Clones are taken so each activation starts its growing tick damage from the
            // configured values.
            _tickDamage = _config.DamagePerTick.Clone();
            _damageIncrement = _config.DamagePerTickIncrement.Clone();

            SpawnTentacle();
            _spawnCoroutine = StartCoroutine(SpawnTentaclesIE());

            S_FMOD_AudioSettings.instance.onDarknessBegin();

            // Difficulty tiers by encounter count: flame strikes from 1, an extra boss skill from
            // 2, and the safe area from 3.
            var currentDarknessEncounters = S_WorldManager.WorldData.CurrentDarknessEncounters;
            if (currentDarknessEncounters >= 1)
            {
                _flameStrikeCoroutine = StartCoroutine(FlameStrikesIE());
            }
            if (currentDarknessEncounters >= 2)
            {
                _spawnedBoss.Skills.AddSkill(S_SkillsGenerator.CreateSkillInstance(_spawnedBoss, _skillToAddOnLevel2, 1));
            }

            _darknessSafeArea.gameObject.SetActive(currentDarknessEncounters >= 3);
        }

        /// <summary>
        /// Sorts spawn points by squared distance to the player, then takes the nearest one at
        /// least 3 units away. The chosen point is removed, so each point is used once per
        /// activation. Spawning stops when the list is empty or every remaining point is too close.
        /// The tentacle faces the player on the horizontal plane and uses the boss's stats as proxy
        /// stats.
        /// </summary>
        void SpawnTentacle()
        {
            if (_availableSpawnpoints.Count == 0)
            {
                return;
            }
            var playerPos = _player.transform.position;
            _availableSpawnpoints.Sort(delegate(Transform a, Transform b)
            {
                var distA = a.position - playerPos;
                var mag = distA.sqrMagnitude;
                return mag.CompareTo((b.position - playerPos).sqrMagnitude);
            });
            for (var i = 0; i < _availableSpawnpoints.Count; i++)
            {
                var distance = (_availableSpawnpoints[i].position - playerPos).magnitude;
                if (distance < 3)
                {
                    continue;
                }
                Vector3 spanwPosition = _availableSpawnpoints[i].position;
                _availableSpawnpoints.RemoveAt(i);
                var spawnedTentacle = Instantiate(_enemyTentacle, spanwPosition, Quaternion.LookRotation((Vector3.ProjectOnPlane(_player.transform.position - spanwPosition, Vector3.up).normalized)))
                        .GetComponent<S_Character_EnemyBase>();
                spawnedTentacle.CharacterID = Guid.NewGuid().ToString();
                spawnedTentacle.Init();

                //Increase tentacle stats depending on encounters
                {
                    var encounters = S_WorldManager.WorldData.CurrentDarknessEncounters;
                    for (int j = 0; j < encounters; j++)
                    {
                        spawnedTentacle.Stats.AddStats(_config.BossStattsIncreasePerEncounter);
                    }
                }

                //Increase tentacle stats depending on player stats
                {
                    var playerLevel = S_Player_Character.instance.Stats.Level;
                    for (int j = 0; j < playerLevel; j++)
                    {
                        spawnedTentacle.Stats.AddStats(_config.BossStattsIncreasePerPlayerLevel);
                    }
                }

                spawnedTentacle.RegisterEnemy(_player);
                spawnedTentacle.SetSpawnedFromOthers(true);
                spawnedTentacle.Stats.SetProxyStats(_spawnedBoss.Stats);
                spawnedTentacle.OverridePropertiesForDarknessArena();
                // The safe area drifts toward the most recently spawned tentacle.
                _safeAreaTarget = spawnedTentacle.transform;
                _activeEnemies.Add(spawnedTentacle);

                return;
            }
        }

        /// <summary>
        /// Restarts itself instead of looping, and stores the new handle so Deactivate stops
        /// whichever run is current.
        /// </summary>
        IEnumerator SpawnTentaclesIE()
        {
            yield return new WaitForSeconds(_enemySpawnInterval);
            SpawnTentacle();
            _spawnCoroutine = StartCoroutine(SpawnTentaclesIE());
        }

        /// <summary>
        /// After a random cooldown, shows a windup effect at where the player stood, waits, then
        /// deals boss-scaled area damage and plants a burning trap at that same captured spot. A
        /// player who moves during the windup avoids it. The coroutine then reschedules itself.
        /// </summary>
        IEnumerator FlameStrikesIE()
        {
            yield return new WaitForSeconds(_flameStrikeCooldown.ValueInRange);
            var playerPosition = S_Player_Character.instance.transform.position;
            _activeFlameStrikeWindupVFX =
                S_VFXManager.PlayEffect(_flameStrikeWindupVFX, playerPosition) as S_VFX_StoppableEffect;
            _activeFlameStrikeWindupVFX.SetFloat("AOE", _flameStrikeAOE);

            yield return new WaitForSeconds(_flameStrikeWindupTime);
            _activeFlameStrikeWindupVFX.Stop();
            _activeFlameStrikeWindupVFX = null;

            var areaGrow = S_CombatManager.GetAreaGrow();
            var flag = DamageFlag.Skill | DamageFlag.AreaOfEffect;
            var damage = _flameStrikeInitialDamage;
            var finalDamage = _spawnedBoss.Stats.ScaleDamageWithStats(damage, false, flag);
            var damageInstance = new S_Damage( _spawnedBoss, finalDamage, 0f, playerPosition, false, flag, SkillType.FlameStrike);
            
            areaGrow.Init(playerPosition, 0, _flameStrikeAOE, 0.1f, _spawnedBoss, damageInstance);
            _activeFlameStrikeTrap = S_CombatManager.PlantTrap(playerPosition, _flameStrikeDot, _flameStrikeAOE, 0.5f, _flameStrikeDot.DotDuration,
                true, _flameStrikeTrap, _spawnedBoss, SkillType.FlameStrike) as S_Trap;
            
            _flameStrikeCoroutine = StartCoroutine(FlameStrikesIE());
        }

        public void Deactivate()
        {
            if (_show == false)
            {
                return;
            }
            _show = false;
            _radialSmoke.Stop();
            _directionalSmoke.Stop();
            _player.Teleport(_worldPlayerPosition);
            S_CameraController.ClearProxy();
            _clearVFX.Play();
            // Assumes Activate ran, since only Activate starts this coroutine.
            StopCoroutine(_spawnCoroutine);
            // The windup effect and trap references are cleared or stopped only when a flame
            // strike coroutine was running.
            if (_flameStrikeCoroutine != null)
            {
                StopCoroutine(_flameStrikeCoroutine);
                _flameStrikeCoroutine = null;
                if (_activeFlameStrikeWindupVFX != null)
                {
                    _activeFlameStrikeWindupVFX.Stop();
                    _activeFlameStrikeWindupVFX = null;
                }

                if (_activeFlameStrikeTrap != null)
                {
                    _activeFlameStrikeTrap.DisableTrap();
                }
            }
            // Started before the boss is destroyed; the camera stays on for about five seconds so
            // the clear effect and fade-out remain visible.
            _disableCoroutine = StartCoroutine(DisableIE());

            if (_spawnedBoss != null)
            {
                if (_spawnedBoss.Alive)
                {
                    _spawnedBoss.Stats.Die();
                }
                Destroy(_spawnedBoss.gameObject);
                _spawnedBoss = null;
            }

            foreach (var i in _activeEnemies)
            {
                if (i.Alive)
                {
                    i.ForceKill();
                }
                // A short death delay plus an instant fade removes arena enemies almost at once.
                i.CharacterVisuals.OverrideDeathDelay(0.05f);
                i.CharacterVisuals.FadeOutInstantly(true);
            }

            S_WorldManager.IncrementDarknessLevel();
            //Corrupt player
            S_Player_Character.instance.CharacterVisuals.PlayDarknessCorruptVFX();

            S_FMOD_AudioSettings.instance.onDarknessEnd();
            OnDarknessEnd.Invoke();
        }

        /// <summary>
        /// Item corruption is skipped if the player died in the arena.
        /// </summary>
        IEnumerator DisableIE()
        {
            yield return new WaitForSeconds(2);
            if (S_Player_Character.instance.Alive)
            {
                S_ItemGenerator.CorruptItems();
            }
            yield return new WaitForSeconds(3);
            _darknessCamera.gameObject.SetActive(false);
            _disableCoroutine = null;
        }

        /// <summary>
        /// Alpha moves at 1 per second, so fading in or out takes about one second. The last step
        /// is clamped to exactly 1 or 0 before writing.
        /// </summary>
        void Update()
        {
            if (_show)
            {
                if (_alpha < 1)
                {
                    _alpha += Time.deltaTime;
                    if (_alpha >= 1)
                    {
                        _alpha = 1;
                    }
                    _groundMatInst.SetFloat(ALPHA, _alpha);
                    Shader.SetGlobalFloat(DAEKNESSS_ALPHA, _alpha);
                    _darknessPP.weight = _alpha;
                }

                SnapCameraToCameraController();

                // The leftover time carries into the next interval. With an interval of 1, a timer
                // at 0.98 plus a 0.05 frame ticks and keeps 0.03. Each tick also re-registers the
                // player with a live boss that has left combat.
                if (_tickTimer < _tickTime)
                {
                    _tickTimer += Time.deltaTime;
                    if (_tickTimer >= _tickTime)
                    {
                        _tickTimer -= _tickTime;
                        TickDamage();
                        if (_spawnedBoss != null && _spawnedBoss.Alive && _spawnedBoss.InCombat == false)
                        {
                            _spawnedBoss.RegisterEnemy(_player);
                        }
                    }
                }

                if (_darknessSafeArea != null && _safeAreaTarget != null)
                {
                    Vector3 vector = (_safeAreaTarget.position - _darknessSafeArea.position);
                    // The velocity eases toward the offset at a rate of deltaTime times 0.1, so
                    // the safe area accelerates slowly and can overshoot the moving tentacle
                    // before curving back.
                    _safeAreaSpeed = Vector3.Lerp(_safeAreaSpeed, vector, Time.deltaTime * 0.1f);
                    _darknessSafeArea.position += _safeAreaSpeed * Time.deltaTime;
                }
            }
            else
            {
                if (_alpha > 0)
                {
                    _alpha -= Time.deltaTime;
                    if (_alpha <= 0)
                    {
                        _alpha = 0;
                    }
                    _groundMatInst.SetFloat(ALPHA, _alpha);
                    Shader.SetGlobalFloat(DAEKNESSS_ALPHA, _alpha);
                    _darknessPP.weight = _alpha;
                }
                if (_darknessCamera.gameObject.activeInHierarchy)
                {
                    SnapCameraToCameraController();
                }
            }
        }

        /// <summary>
        /// Tick damage only applies while the safe area is active, which is from the third
        /// encounter onwards. The damage grows on every such tick, even when the player stands
        /// inside the safe area radius and takes nothing. It is scaled by the boss's
        /// damage-over-time stats but dealt with no source, as environment damage.
        /// </summary>
        void TickDamage()
        {
            if (_darknessSafeArea.gameObject.activeSelf == false)
            {
                return;
            }
            
            _tickDamage += _damageIncrement;

            var playerPosition = _player.transform.position;
            if ((playerPosition - _darknessSafeArea.position).magnitude <= _safeAreaCollider.radius)
            {
                return;
            }

            var type = DamageFlag.Dot | DamageFlag.AreaOfEffect;
            var instances = new[] { _tickDamage };
            _spawnedBoss.Stats.ScaleDotDamageInstances(ref instances, type);
            _player.TakeDamage(new S_Damage(null, instances.ToDamageRanges(), 0, transform.position, false, DamageFlag.Dot | DamageFlag.Environment, SkillType.None));
        }

        /// <summary>
        /// Copies the main camera's facing and applies its distance to the target. The offset is
        /// taken from the player while the arena is shown and from the arena centre during the
        /// fade-out.
        /// </summary>
        void SnapCameraToCameraController()
        {
            var playerTransform = S_CameraController.GetCurrentWorldTransform();
            
            _darknessCamera.forward = playerTransform.forward;

            if (_show)
            {
                _darknessCamera.position = _player.transform.position - S_CameraController.GetCurrentDistanceToTarget();
            }
            else
            {
                _darknessCamera.position = transform.position - S_CameraController.GetCurrentDistanceToTarget();
            }
            
        }
    }
}
