/*
 * Drives a persistent world enemy, keyed by its characterID. Start destroys enemies that the world
 * records as already killed, and restores elite promotion before Init runs. Init builds enemy
 * stats from the config, adds skills and wires the death handlers for drops, first-kill
 * consequences and compendium progress. It also applies darkness and ruin scaling and subscribes
 * to static world, settings and prophecy events, which OnDestroy unsubscribes. Update throttles
 * stationary enemies that have not been in combat, and later feeds the frame's accumulated time
 * into a prophecy check that measures how long status effects last. Movement input is replaced by
 * root-motion velocity during root-motion attacks, and a sideways nudge is added when the enemy
 * bumps another non-boss enemy.
 */
using UnityEngine;
using System.Collections.Generic;
using CyroRia.Stats;
using CyroRia.Skills;
using CyroRia.Controllers;
using CyroRia.Compendium;
using CyroRia.World;
using CyroRia.MainMenu;
using System.Linq;
using CyroRia.Enviroment;
using CyroRia.VFX;
using CyroRia.ProphecyCards;
using CyroRia.Inventory;
using CyroRia.Buffs;
using CyroRia.Combat;

namespace CyroRia.Characters
{
    public class S_Character_EnemyBase : S_Character
    {
        /// <summary>
        /// Key into the world and account records. With an empty ID, Die skips the world and
        /// compendium updates, and GenerateDrops, PromoteToElite and AddToDefeatedList do nothing.
        /// </summary>
        [SerializeField] protected string characterID;
        [SerializeField] protected EnemyType enemyType;
        [SerializeField] protected SO_EnemyControllerConfig config;

        [SerializeField] protected SO_CompendiumConfig compendiumConfig;

        [SerializeField] protected Transform selectionCircle;

        /// <summary>
        /// Account consequence recorded on death, but only if it does not exist yet, so OnFirstKill
        /// fires only on the first kill across the account.
        /// </summary>
        [SerializeField] protected string consequenceOnDeath;

        /// <summary>
        /// When false, IsVisible is true; when true, the enemy counts as visible only while its
        /// current blending layer is at or below the layer the environment wants.
        /// </summary>
        [SerializeField] public bool caresAboutBlending;

        [SerializeField] public int startingBlendLayer;

        [SerializeField] public GameObject[] PrefabReferences;

        [Space]
        [Header("Elite")]

        [SerializeField] protected Texture regularSelectionCircleTexture,eliteSelectionCircleTexture;
        [SerializeField] protected GameObject eyeGlowEliteVFX;

        public EnemyType EnemyType
        {
            get => enemyType;
        }

        public EnemyTags[] AllTags => config.Tags;

        public bool HasTag(EnemyTags tag)
        {
            return config.Tags.Contains(tag);
        }

        public override bool IsBoss => config.Tags.Contains(EnemyTags.Boss);

        protected S_EnemyController enemyController;

        /// <summary>
        /// Exposed as SelectedAttackIndex; reset to 0 when a jump lands and replaceable through
        /// OverrideAttackIndex.
        /// </summary>
        protected int lastAttackIndex;
        protected bool canRotateWhenAttacking;

        /// <summary>
        /// When false and the enemy wants to move faster than 0.1, it turns along its movement
        /// instead of toward its target.
        /// </summary>
        protected bool _shouldFaceEnemy;
        /// <summary>
        /// Reset to false in Init; while true, the enemy gives no drops and ContributesToDarkness
        /// is false.
        /// </summary>
        protected bool _spawnedFromOthers;

        public UnityEngine.Events.UnityEvent OnPreviouslyKilled,OnFirstKill;

        /// <summary>
        /// Gives all enemies a new, empty set of shared status-effect duration thresholds, so the
        /// counts start over from zero.
        /// </summary>
        public static void ResetProphecyStatusCounters()
        {
            _statusEffectProphecyCurrentMax = new Dictionary<StatusEffect, int>();
        }
        /// <summary>
        /// Init may already have run before Start, for example when spawned, and then this does
        /// nothing. Elite promotion is restored before Init so that the ruin scaling applied inside
        /// Init sees _isElite.
        /// </summary>
        public void Start()
        {
            if (!initialized)
            {
                if (characterID != string.Empty)
                {
                    if (S_WorldManager.IsEnemyDead(characterID))
                    {
                        // A recorded kill raises OnPreviouslyKilled and removes the object before
                        // Init, so nothing is subscribed or scaled.
                        OnPreviouslyKilled.Invoke();
                        Destroy(gameObject);
                        return;
                    }
                    if (S_WorldManager.IsPromotedToElite(characterID))
                    {
                        PromoteToElite();
                    }
                }
                Init();
            }
        }
        protected bool canBePromotedToElite;
        /// <summary>
        /// Raw promotion flag used by elite-only ruin levels; IsElite additionally needs ruin level
        /// 3 or more.
        /// </summary>
        protected bool _isElite;
        /// <summary>
        /// Ruin levels whose stats are currently added, so that each level's stats are added or
        /// removed once when the ruin level changes.
        /// </summary>
        List<int> _appliedRuinLevels;

        protected Transform mainCam;
        /// <summary>
        /// Set by ForceKill; stops GenerateDrops from giving anything.
        /// </summary>
        protected bool _forcedKilled;

        S_FMOD_EnemyBase fmodEnemyBase;

        /// <summary>
        /// The enemy stats controller and its attacks are set up from the config before base.Init,
        /// and skills are added afterwards. The order of the later steps matters: darkness stats
        /// are stacked, listeners are added, the collision list is created, and then ruin scaling
        /// and the prophecy check each run once for the current state.
        /// </summary>
        public override void Init()
        {
            if (initialized) return;
            enemyController = GetComponent<S_EnemyController>();
            _spawnedFromOthers = false;
            // Set character name and character stats
            characterName = config.CharacterName;
            statsController = new S_StatsController_Enemy(config, this);
            (statsController as S_StatsController_Enemy).InitializeAttacks(config);
            base.Init();

            // Set available skills and create their instances
            if (config.AvailableSkills != null)
            {
                for (int i = 0; i < config.AvailableSkills.Length; i++)
                {
                    skillsController.AddSkill(S_SkillsGenerator.CreateSkillInstance(this, config.AvailableSkills[i]), true);
                }
            }

            if (enemyController != null)
                enemyController.Init(this, config);

            // Without an animation controller, drops spawn on the stats death event; otherwise
            // they wait for the animation's drop event.
            if (animationController == null)
            {
                Stats.OnDeath.AddListener(e => GenerateDrops());
            }
            else
            {
                animationController.OnDeathDrop.AddListener(GenerateDrops);
            }

            if (!string.IsNullOrEmpty(consequenceOnDeath))
            {
                statsController.OnDeath.AddListener((e) =>
                {
                    if (!S_AccountManager.ConsequenceExists(consequenceOnDeath))
                    {
                        S_AccountManager.AddConsequence(consequenceOnDeath);
                        OnFirstKill.Invoke();
                    }
                });
            }

            OnJumpLanded.AddListener(() =>
            {
                lastAttackIndex = 0;
                animationController?.FallAttack();
            });

            canRotateWhenAttacking = config.CanRotateWhenAttacking;
            _rotationSpeed = config.RotationSpeed;

            // After the visuals fade out, the object is destroyed 5 seconds later.
            visuals?.OnFadedOut.AddListener(() => { Destroy(gameObject, 5f); });
            visuals?.SetBlendingLayer(caresAboutBlending, startingBlendLayer);

            _shouldFaceEnemy = true;

            UpdateSelectionCircleEnabled();

            // Each darkness encounter already reached adds StatsPerDarkness once. For example, 3
            // encounters add it three times, and each later increase adds it once more through the
            // event.
            int currentDarness = S_WorldManager.WorldData.CurrentDarknessEncounters;

            if (currentDarness > 0 && config.DarknessScaling != null)
            {
                for (int i = 0; i < currentDarness; i++)
                {
                    IncreaseDarnessScaling();
                }
            }
            // These static listeners are removed in OnDestroy.
            S_WorldManager.OnDarknessLevelIncreased.AddListener(IncreaseDarnessScaling);
            S_WorldManager.OnRuinLevelChanged.AddListener(ChangeRuinScaling);
            S_MM_Settings.OnSelectionCirclesToggled.AddListener(UpdateSelectionCircleEnabled);

            _collidingWith = new List<S_Character_EnemyBase>();

            // Besides stats, this captures the original scales and applies the elite or regular
            // look.
            ChangeRuinScaling();

            S_PropheciesManager.OnProphecyStarted.AddListener(CheckForPropheciesWithStatusEffectDuration);

            CheckForPropheciesWithStatusEffectDuration();
        }
        /// <summary>
        /// Per status effect, the next duration threshold in seconds, shared by every enemy; the
        /// progress dictionary below holds this enemy's own continuous time under each effect.
        /// </summary>
        static Dictionary<StatusEffect, int> _statusEffectProphecyCurrentMax;
        Dictionary<StatusEffect, float> _statusEffectProphecyProgress;
        bool _statusEffectProphecyCheck = false;

        /// <summary>
        /// For each effect that a running prophecy tracks, adds zero entries to the shared
        /// thresholds and this enemy's progress, then turns the per-frame check on. It runs in Init
        /// and whenever a prophecy starts.
        /// </summary>
        private void CheckForPropheciesWithStatusEffectDuration()
        {
            //Just in case
            if(_statusEffectProphecyCurrentMax == null)
                _statusEffectProphecyCurrentMax = new Dictionary<StatusEffect, int>();

            var proph = S_PropheciesManager.HasPropheciesWithStatusEffectDuration();
            foreach (var pair in proph)
            {
                if (!_statusEffectProphecyCurrentMax.ContainsKey(pair.Key))
                    _statusEffectProphecyCurrentMax.Add(pair.Key,0);
                if (_statusEffectProphecyProgress == null)
                    _statusEffectProphecyProgress = new Dictionary<StatusEffect, float>();
                if (!_statusEffectProphecyProgress.ContainsKey(pair.Key))
                    _statusEffectProphecyProgress.Add(pair.Key, 0);
                _statusEffectProphecyCheck = true;
            }
        }

        /// <summary>
        /// Adds the frame's accumulated time to each effect the enemy has, and resets progress for
        /// effects it lacks. For example, with a threshold of 0 the first tick raises it to 1 and
        /// reports 1; after one more continuous second it reports 2. Because the threshold is
        /// shared, only a new record across all enemies is reported.
        /// </summary>
        private void StatusEffectDurationProphecyCheck()
        {
            if (!_statusEffectProphecyCheck)
                return;
            // The keys are copied because the loop writes to the dictionaries, and writing through
            // the indexer while enumerating the live key collection would throw.
            foreach (var effect in _statusEffectProphecyCurrentMax.Keys.ToList())
            {
                if (HasStatusEffect(effect))
                {
                    _statusEffectProphecyProgress[effect] += _accumulatedDeltaTime;
                    if (_statusEffectProphecyProgress[effect] >= _statusEffectProphecyCurrentMax[effect])
                    {
                        _statusEffectProphecyCurrentMax[effect]++;
                        S_PropheciesManager.StatusEffectDuration(_statusEffectProphecyCurrentMax[effect], effect);
                    }
                }
                else
                {
                    _statusEffectProphecyProgress[effect] = 0;
                }
            }
        }

        /// <summary>
        /// Checks the effect before and after the base call, so the world event fires only when
        /// this buff newly gives the status effect, not when it stacks on an existing one.
        /// </summary>
        public override void AddBuff(S_BaseBuffInstance buff)
        {
            bool hasEffect = HasStatusEffect(buff.StatusEffect);
            base.AddBuff(buff);
            if (hasEffect)
                return;
            if (HasStatusEffect(buff.StatusEffect))
            {
                //First time
                S_WorldManager.OnStatusEffectApplied.Invoke(buff.StatusEffect);
            }
        }

        /// <summary>
        /// base.Die runs in every case; the world, compendium and analytics updates follow only for
        /// enemies with an ID.
        /// </summary>
        protected override void Die(EnemyDeathData e)
        {
            base.Die(e);
            if (string.IsNullOrEmpty(characterID))
                return;
            AddToDefeatedList();
            S_WorldManager.EnemyDied(e);
            S_AccountManager.IncrementCompendiumEntryProgress(compendiumConfig);
            // Compendium progress is credited to the weapons in use: the main hand and off hand
            // for a one-handed set, or the two-hand slot otherwise, taking the first item each
            // slot returns.
            if (S_Player_Character.instance.Inventory.CurrentWeaponSet == WeaponSet.OneHanded)
            {
                S_InventoryItem mainHand = S_Player_Character.instance.Inventory.GetItemAtSlot(InventorySlots.MainHand)[0];
                if (mainHand != null)
                {
                    S_AccountManager.IncrementCompendiumEntryProgress(mainHand.ItemTermName);
                }
                S_InventoryItem offHand = S_Player_Character.instance.Inventory.GetItemAtSlot(InventorySlots.OffHand)[0];
                if (offHand != null)
                {
                    S_AccountManager.IncrementCompendiumEntryProgress(offHand.ItemTermName);
                }
            }
            else
            {
                S_InventoryItem twoHand = S_Player_Character.instance.Inventory.GetItemAtSlot(InventorySlots.TwoHand)[0];
                if (twoHand != null)
                {
                    S_AccountManager.IncrementCompendiumEntryProgress(twoHand.ItemTermName);
                }
            }
            // A boss kill reports an analytics event that reads six skill slots, then cleanses a
            // random corrupted item unless the boss is one of the three listed types.
            if (IsBoss)
            {
                var statsController = S_Player_Character.instance.Stats as S_StatsController_Player;
                var skills = S_Player_Character.instance.Skills.SKillsInSlots;

                Unity.Services.Analytics.CustomEvent bossKillEvent = new Unity.Services.Analytics.CustomEvent("BossDied");

                bossKillEvent.Add("CharacterClass", S_AccountManager.GetCurrentProfile().SelectedCharacter.ToString());
                bossKillEvent.Add("CharacterLevel", statsController.Level);
                bossKillEvent.Add("CompletedProphecies", S_PropheciesManager.GetNumberOfCompletedProphecies());
                bossKillEvent.Add("Crossing", S_AccountManager.TotalCrossings);
                bossKillEvent.Add("EnemyType", enemyType.ToString());
                bossKillEvent.Add("IsDemo", false);
                bossKillEvent.Add("RunDuration", S_WorldManager.RunTime);
                bossKillEvent.Add("SkillInSlot1", skills[0]);
                bossKillEvent.Add("SkillInSlot2", skills[1]);
                bossKillEvent.Add("SkillInSlot3", skills[2]);
                bossKillEvent.Add("SkillInSlot4", skills[3]);
                bossKillEvent.Add("SkillInSlot5", skills[4]);
                bossKillEvent.Add("SkillInSlot6", skills[5]);
                bossKillEvent.Add("StrayStarsNumber", S_AccountManager.GetCountAllocatedStarsForCharacter());
                S_GameFlow.ReportEvent(bossKillEvent);
                if (enemyType != EnemyType.UndyingChampion && enemyType != EnemyType.EldritchTentacle && enemyType != EnemyType.EldritchGod)
                    S_ItemGenerator.CleanseRandomCorruptedItem();
            }
        }

        /// <summary>
        /// Adds StatsPerDarkness once per call; nothing removes it again.
        /// </summary>
        void IncreaseDarnessScaling()
        {
            if (config.DarknessScaling != null)
            {
                statsController.AddStats(config.DarknessScaling.StatsPerDarkness);
            }
        }

        /// <summary>
        /// Makes the added ruin stats match the selected ruin level. For example, with ruin 4 and
        /// config levels 2 and 5, level 2's stats are added; if ruin later drops to 1, they are
        /// removed. Elite-only levels are skipped unless _isElite is set.
        /// </summary>
        void ChangeRuinScaling()
        {
            if (config.RuinScaling == null) return;
            if (_appliedRuinLevels == null)
                _appliedRuinLevels = new List<int>();
            for (int i = 0; i < config.RuinScaling.RuinLevels.Length; i++)
            {
                SO_EnemyRuinScaling.RuinLevel ruinLevel = config.RuinScaling.RuinLevels[i];
                if (ruinLevel.ApplyOnlyToElites && !_isElite)
                    continue;
                if (S_AccountManager.GetSelectedRuinLevel() >= ruinLevel.Level)
                {
                    if (!_appliedRuinLevels.Contains(ruinLevel.Level))
                    {
                        statsController.AddStats(ruinLevel.Stats);
                        _appliedRuinLevels.Add(ruinLevel.Level);
                    }
                }
                else
                {
                    if (_appliedRuinLevels.Contains(ruinLevel.Level))
                    {
                        statsController.RemoveStats(ruinLevel.Stats);
                        _appliedRuinLevels.Remove(ruinLevel.Level);                        
                    }
                }
            }

            // The original scales are captured on the first call, so repeated calls scale from
            // them and do not compound the 1.25x elite size.
            if (!_originalScaleSet)
            {
                _originalScaleSet = true;
                _originalLocalScale = transform.localScale;
                _originalCircleScale = selectionCircle.localScale;
            }

            if (IsElite)
            {
                // Visuals
                transform.localScale = _originalLocalScale * 1.25f;
                selectionCircle.localScale = _originalCircleScale * 1.25f;
                selectionCircle.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", eliteSelectionCircleTexture);
                if (eyeGlowEliteVFX)
                    eyeGlowEliteVFX.SetActive(IsVisible);
            }
            else
            {
                transform.localScale = _originalLocalScale;
                selectionCircle.localScale = _originalCircleScale;
                if (regularSelectionCircleTexture)
                    selectionCircle.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", regularSelectionCircleTexture);
                if (eyeGlowEliteVFX)
                    eyeGlowEliteVFX.SetActive(false);
            }
        }

        /// <summary>
        /// A promoted enemy looks and counts as elite only from ruin level 3 up, even though
        /// elite-only ruin stats depend only on _isElite.
        /// </summary>
        public override bool IsElite => _isElite && S_AccountManager.GetSelectedRuinLevel() >= 3;

        bool _originalScaleSet;
        Vector3 _originalLocalScale,_originalCircleScale;

        private void OnDestroy()
        {
            S_MM_Settings.OnSelectionCirclesToggled.RemoveListener(UpdateSelectionCircleEnabled);
            S_WorldManager.OnDarknessLevelIncreased.RemoveListener(IncreaseDarnessScaling);
            S_WorldManager.OnRuinLevelChanged.RemoveListener(ChangeRuinScaling);
            S_PropheciesManager.OnProphecyStarted.RemoveListener(CheckForPropheciesWithStatusEffectDuration);
        }

        void UpdateSelectionCircleEnabled()
        {
            if (selectionCircle != null)
                selectionCircle.gameObject.SetActive(S_MM_Settings.EnemySelectionCirclesEnabled);
        }

        public virtual void OverridePropertiesForDarknessArena()
        {
            visuals?.OverrideDeathDelay(0.05f);
        }

        public void SetCanLoseInterest(bool canLoseInterest)
        {
            if (enemyController != null)
                enemyController.SetCanLoseInterest(canLoseInterest);
        }

        public void SetSpawnedFromOthers(bool spawned)
        {
            _spawnedFromOthers = spawned;
        }

        public void SetFaceEnemy(bool shouldFaceEnemy)
        {
            _shouldFaceEnemy = shouldFaceEnemy;
        }

        /// <summary>
        /// Returns the facing direction. With no animation controller it returns world forward and
        /// does not turn. While uncontrollable it keeps its current facing. During a root-motion
        /// attack, the animator's rotation is moved onto the root and the animator's local rotation
        /// is cleared, so turns in the animation are kept. Otherwise it turns toward movement or
        /// the target, and while attacking it keeps lookDirection.
        /// </summary>
        protected override Vector3 RotateTowardsFacingTarget()
        {
            if (animationController == null)
                return Vector3.forward;
            if (animationController != null)
            {
                if (animationController.IsUncontrollable)
                {
                    return transform.forward;
                }
                else if (animationController.RootMotionAttacks && animationController.IsAttacking)
                {
                    transform.rotation = animationController.transform.rotation;
                    animationController.transform.localRotation = Quaternion.identity;
                    lookDirection = transform.forward;
                    // Lazy support for facing attacks on some enemies, since only rooted motion animations support rotation effects
                    if (canRotateWhenAttacking)
                        return base.RotateTowardsFacingTarget();
                    return transform.forward;
                }
            }
            if (canRotateWhenAttacking)
                return base.RotateTowardsFacingTarget();
            Vector3 dir = lookDirection;
            if (facingTarget != null)
            {
                if (!_shouldFaceEnemy && desiredVelocity.magnitude > 0.1f)
                {
                    dir = desiredVelocity.normalized;
                    RotateTowards(dir);
                }
                else if (!IsAttacking)
                {
                    // The target direction is flattened onto the ground plane, so the enemy only
                    // turns around the vertical axis.
                    dir = Vector3.ProjectOnPlane(facingTarget.position - transform.position, Vector3.up).normalized;
                    RotateTowards(dir);
                }
            }
            else
            {
                dir = base.RotateTowardsFacingTarget();
            }
            return dir;
        }

        public void OverrideAttackIndex(int index)
        {
            lastAttackIndex = index;
        }

        public override S_JumpTrajectoryInstance JumpToLocation(Vector3 position)
        {
            S_JumpTrajectoryInstance instance = base.JumpToLocation(position);
            visuals?.ShowAttackIndicator();
            return instance;
        }

        protected bool _alreadyWasInCombat;
        /// <summary>
        /// Seconds that a stationary, never-engaged enemy accumulates between full updates.
        /// </summary>
        const float OUT_OF_COMBAT_TICK_TIME = 0.25f;
        /// <summary>
        /// The base delta-time update runs only once the enemy has been in combat, or while it has
        /// a controller that is not stationary; an idle enemy without a controller skips it too.
        /// </summary>
        protected override void UpdateDeltaTime()
        {
            if (_alreadyWasInCombat)
            {
                base.UpdateDeltaTime();
            }
            else if (enemyController != null && !enemyController.Stationary)
            {
                base.UpdateDeltaTime();
            }
        }

        protected override void Update()
        {
            // The first frame in combat turns on rigidbody interpolation, once.
            if (InCombat && !_alreadyWasInCombat)
            {
                _alreadyWasInCombat = true;
                if (rb != null)
                {
                    rb.interpolation = RigidbodyInterpolation.Interpolate;                
                }
            }
            // An idle stationary enemy only adds up frame time and returns until 0.25 seconds have
            // passed. At 60 fps that is about every 15 frames, and the reset at the end starts the
            // wait over.
            if (enemyController != null && enemyController.Stationary && !_alreadyWasInCombat && _accumulatedDeltaTime < OUT_OF_COMBAT_TICK_TIME)
            {
                _accumulatedDeltaTime += Time.deltaTime;
                return;
            }
            if (eyeGlowEliteVFX != null)
            {
                eyeGlowEliteVFX.SetActive(IsElite && IsVisible && !_isDead);
            }
            base.Update();
            if (InCombat)
            {
                visuals?.SetBlendingLayer(false, 0);
            }

            // The animator child is kept at the root's origin during root-motion attacks, and its
            // motion reaches the root through RootMotionVelocity in AddInput.
            if (animationController != null && animationController.IsAttacking && animationController.RootMotionAttacks)
                animationController.transform.localPosition = Vector3.zero;
            if (selectionCircle != null)
            {
                // With the circle hidden, the method returns early, after the prophecy check.
                if (!selectionCircle.gameObject.activeSelf)
                {
                    StatusEffectDurationProphecyCheck();
                    _accumulatedDeltaTime = 0;
                    return;
                }
                if (mainCam == null)
                    mainCam = S_CameraController.ActiveCamera.transform;
                // The selection circle faces away from the camera's flattened forward direction
                // and is hidden once the enemy is dead.
                selectionCircle.forward = Vector3.ProjectOnPlane(-mainCam.forward, Vector3.up);
                selectionCircle.gameObject.SetActive(Alive);
            }

            StatusEffectDurationProphecyCheck();
            _accumulatedDeltaTime = 0;
        }

        /// <summary>
        /// Enemies currently touching this one, added on collision enter and removed on exit;
        /// bosses do not track them.
        /// </summary>
        List<S_Character_EnemyBase> _collidingWith;
        public override void OnCollisionEnter(Collision collision)
        {
            base.OnCollisionEnter(collision);
            if (IsBoss)
                return;

            S_Character_EnemyBase enemy = collision.transform.GetComponent<S_Character_EnemyBase>();

            if (enemy != null)
            {
                _collidingWith.Add(enemy);
            }
        }

        void OnCollisionExit(Collision collision)
        {
            if (IsBoss)
                return;

            S_Character_EnemyBase enemy = collision.transform.GetComponent<S_Character_EnemyBase>();

            if (enemy != null)
            {
                _collidingWith.Remove(enemy);
            }
        }

        /// <summary>
        /// The flag is set before death so that drop generation and subclass death handling can see
        /// the death was forced.
        /// </summary>
        public void ForceKill()
        {
            _forcedKilled = true;
            Stats.Die();
        }

        /// <summary>
        /// Input is ignored while uncontrollable. During a root-motion attack when not jumping, the
        /// animation's velocity replaces the requested direction. Non-bosses then avoid only the
        /// first touching enemy, because of the break.
        /// </summary>
        public override void AddInput(Vector3 direction, bool overrideSpeed = false)
        {
            if (animationController != null)
            {
                if (animationController.IsUncontrollable)
                {
                    return;
                }
                else if (animationController.IsAttacking && animationController.RootMotionAttacks && !Jumping)
                {
                    base.AddInput(animationController.RootMotionVelocity, true);
                }
                else
                {
                    base.AddInput(direction);
                }
            }
            else
            {
                base.AddInput(direction);
            }

            if (!IsBoss)
            {
                foreach (S_Character_EnemyBase enemy in _collidingWith)
                {
                    HandleCollisionWithEnemy(enemy);
                    break;
                }
            }
        }

        /// <summary>
        /// Reacts only when the other enemy lies ahead, with a dot product above 0.25, which is
        /// within about 75 degrees of forward. It then steps sideways away from it. For example, an
        /// enemy to the front-right gives a right dot of 0.7 against -0.7, so the push is to the
        /// left.
        /// </summary>
        void HandleCollisionWithEnemy(S_Character_EnemyBase enemy)
        {
            if (enemy == null)
            {
                return;
            }

            Vector3 dodgeDirection = (enemy.transform.position - transform.position).normalized;
            if (Vector3.Dot(dodgeDirection, transform.forward) > 0.25f)
            {
                if (Vector3.Dot(dodgeDirection, transform.right) > Vector3.Dot(dodgeDirection, -transform.right))
                {
                    base.AddInput(-transform.right, true);
                }
                else
                {
                    base.AddInput(transform.right, true);
                }
            }
        }

        /// <summary>
        /// Drops are skipped for forced kills, spawned extras, a dead player or an empty ID.
        /// </summary>
        public virtual void GenerateDrops()
        {
            if (_forcedKilled)
                return;
            //Don't drop stuff if the enemy was spawned to create atmosphere
            if (_spawnedFromOthers)
                return;

            if (!S_Player_Character.instance.Alive)
                return;
            if (string.IsNullOrEmpty(CharacterID))
                return;

            // The random state is seeded from the ID, so this enemy's rolls repeat, and it is
            // restored afterwards.
            S_WorldManager.SeedRandomForDrops(characterID);
            // The int Range upper bound is exclusive, hence +1. For example, MinXP 10 and MaxXP 20
            // give 10 to 20.
            S_Player_Character.AddXP(UnityEngine.Random.Range(config.MinXP, config.MaxXP + 1));
            if (config.LootTable != null)
            {
                List<S_InventoryItem> items = S_ItemGenerator.GenerateDropAndAutoRecycle(config.LootTable, out int goldAmount);
                int itemsCount = items.Count;
                for (int i = 0; i < itemsCount; i++)
                {
                    // The first currency item spawns goldAmount + 1 and zeroes the amount, so 50
                    // gold gives one pile of 51, and later currency items give 1 each. Gold with
                    // no currency item is spawned after the loop.
                    if (items[i].Type == ItemType.Currency)
                    {
                        S_VFXManager.SpawnGoldDropAt(transform.position + Vector3.up,
                            goldAmount + 1);
                        goldAmount = 0;
                    }
                    else
                    {
                        S_VFXManager.SpawnItemDropAt(transform.position + Vector3.up, items[i]);
                    }
                }
                if (goldAmount > 0)
                    S_VFXManager.SpawnGoldDropAt(transform.position + Vector3.up,
                        goldAmount);
            }
            S_WorldManager.ResetRandomToPreviousState();
        }

        void AddToDefeatedList()
        {
            if (string.IsNullOrEmpty(characterID))
                return;
            S_WorldManager.AddToCompletedList(characterID);
        }
        /// <summary>
        /// A successful registration against the player also registers this enemy with the player.
        /// </summary>
        public override bool RegisterEnemy(S_Character enemy)
        {
            bool res = base.RegisterEnemy(enemy);
            if (res && enemy.IsPlayer)
            {
                enemy.RegisterEnemy(this);
            }
            return res;
        }
        /// <summary>
        /// The promotion is stored in the world so that Start restores it on a later load. Elite
        /// stats and visuals come from ChangeRuinScaling, so a call after Init shows only once that
        /// runs again.
        /// </summary>
        public void PromoteToElite()
        {
            if (string.IsNullOrEmpty(characterID))
                return;
            _isElite = true;
            S_WorldManager.AddToPromotedElites(characterID);
        }
        public override int HPNotches => config.HPNotches;

        public override bool CanAttackWhileMoving => false;

        public SO_EnemyControllerConfig Config => config;

        public override int SelectedAttackIndex => lastAttackIndex;

        public string CharacterID { get => characterID; set => characterID = value; }

        public bool ContributesToDarkness => !_spawnedFromOthers;

        /// <summary>
        /// If visuals is null, the lifted comparison is false, so an enemy that cares about
        /// blending is then not visible.
        /// </summary>
        public override bool IsVisible => !caresAboutBlending || (visuals?.CurrentBlendingLayer <= S_EnvironmentSettings.GetDesiredBlendLayer());
    }
}
