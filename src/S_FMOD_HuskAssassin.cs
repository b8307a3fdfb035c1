/*
 * Handles FMOD audio for one husk assassin: a base loop and a separate enshroud loop that exist
 * while the player is within distanceThreshold, plus one-shot attack and footstep events.
 * GetReferenceToEnemyBase finds the animation controller by reflection, subscribes the combat,
 * damage, death, buff, step and attack handlers, and starts CheckDistance, whose handle is kept so
 * OnEnable can replace it. The enshroud loop follows the Shrouded buff through isEnshrouded, which
 * startSound also reads when it creates the loops. A static counter of engaged assassins feeds
 * playerIsEngaged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FMODUnity;
using FMOD;
using FMOD.Studio;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Stats;

public class S_FMOD_HuskAssassin : MonoBehaviour
{
    public EventReference enemySoundBase;
    public EventInstance enemySoundBaseInstance;
    public EventReference enemyAttackSound;
    public EventReference enshroudSound;
    public EventInstance enshroudSoundInstance;
    public EventReference enemyFootstepSound;
    
    public float updateTick = 2.0f;
    public float distanceThreshold = 45f;

    /// <summary>
    /// 1 while the Shrouded buff is active, 0 otherwise; passed as-is to the footstep event and
    /// checked by startSound.
    /// </summary>
    public int isEnshrouded;

    private bool isPlayingSound = false;
    private Coroutine updateDistanceCoroutine;
    /// <summary>
    /// Kept so OnEnable can stop exactly this coroutine rather than all of them.
    /// </summary>
    private Coroutine checkDistanceCoroutine;

    public S_Character_EnemyBase thisEnemy;
    private S_AnimationController enemyAnimationController;
    
    private S_Player_Character playerCharacter;
    public float distanceToPlayer;

    private string enemyType;
    /// <summary>
    /// Static per class, so every S_FMOD_HuskAssassin shares one count, separate from the gargoyle
    /// and herald counters.
    /// </summary>
    private static int engagedEnemyCounter = 0;
    private bool hasEnteredCombat = false;

    public bool firstStartedCoroutine = false;
    
    // Start is called before the first frame update
    void Start()
    {
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        StartCoroutine(GetReferenceToEnemyBase());
    }

    /// <summary>
    /// Every 0.5 s it scans the enemy's non-public instance fields; a matching field that is still
    /// null is logged and skipped, and the first non-null one triggers the subscriptions and
    /// CheckDistance before the method ends.
    /// </summary>
    private IEnumerator GetReferenceToEnemyBase()
    {
        while (enemyAnimationController == null)
        {
            foreach (System.Reflection.FieldInfo field in thisEnemy.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                // Check if the field is of the desired type
                if (field.FieldType == typeof(S_AnimationController))
                {
                    // Get the value of the field
                    enemyAnimationController = (S_AnimationController)field.GetValue(thisEnemy);
                    if (enemyAnimationController != null)
                    {
                        // Subscribe to the enemy and animation events
                        thisEnemy.OnCombatEnter.AddListener(OnCombatEnter);
                        thisEnemy.OnCombatLeave.AddListener(OnCombatLeave);
                        thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
                        thisEnemy.OnDeath.AddListener(OnDeath);
                        thisEnemy.OnBuffGained.AddListener(OnEnshroudBegin);
                        thisEnemy.OnBuffRemoved.AddListener(OnEnshroudEnd);
                        enemyAnimationController.OnStep.AddListener(OnStep);
                        enemyAnimationController.OnFmodGenericAttack.AddListener(OnAttack);
                        playerCharacter = S_Player_Character.instance;
                        checkDistanceCoroutine = StartCoroutine(CheckDistance());
                        
                        yield break; // Exit the method once the animation controller is found and listeners added
                    }
                    else
                    {
                        UnityEngine.Debug.Log("no Assassin animation controller");
                        continue;
                    }
                }
            }
            
            yield return new WaitForSeconds(0.5f);
        }
    }
    
    /// <summary>
    /// The first tick inside distanceThreshold starts the sampler and both instances; the first
    /// tick outside stops the sampler and releases them; ticks in between change nothing.
    /// </summary>
    public IEnumerator CheckDistance()
    {
        while (true)
        {
            if (Vector3.Distance(transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                if (isPlayingSound == false)
                {
                    updateDistanceCoroutine = StartCoroutine(UpdateDistance());
                    startSound();
                    isPlayingSound = true;
                }
            }
            else
            {
                if (isPlayingSound == true)
                {
                    if (updateDistanceCoroutine != null)
                    {
                        StopCoroutine(updateDistanceCoroutine);
                        updateDistanceCoroutine = null;
                    }
                    releaseSound();
                    isPlayingSound = false;
                }
            }
            firstStartedCoroutine = true;
            yield return new WaitForSeconds(updateTick);
        }
    }
    
    /// <summary>
    /// Every 0.05 s the distance goes to both loops, including the enshroud loop while it has not
    /// been started.
    /// </summary>
    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            enemySoundBaseInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            enshroudSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Stopping only the tracked handles leaves pending ResetHitReceived coroutines running; each
    /// tracked coroutine is stopped before it is started again, so only one copy runs.
    /// </summary>
    void OnEnable()
    {
        if (firstStartedCoroutine == true)
        {
            if (isPlayingSound == true)
            {
                if (updateDistanceCoroutine != null)
                {
                    StopCoroutine(updateDistanceCoroutine);
                }
                updateDistanceCoroutine = StartCoroutine(UpdateDistance());
            }
            if (checkDistanceCoroutine != null)
            {
                StopCoroutine(checkDistanceCoroutine);
            }
            checkDistanceCoroutine = StartCoroutine(CheckDistance());
        }
    }

    /// <summary>
    /// The enshroud instance is created here and started here only if the enemy is already
    /// shrouded; otherwise OnEnshroudBegin starts it.
    /// </summary>
    public void startSound()
    {
        enemySoundBaseInstance = RuntimeManager.CreateInstance(enemySoundBase);
        RuntimeManager.AttachInstanceToGameObject(enemySoundBaseInstance, transform, false);
        enemySoundBaseInstance.start();
        
        enshroudSoundInstance = RuntimeManager.CreateInstance(enshroudSound);
        RuntimeManager.AttachInstanceToGameObject(enshroudSoundInstance, transform, false);
        if (isEnshrouded == 1)
        {
            enshroudSoundInstance.setParameterByName("EnshroudPhase", 1.0f);
            enshroudSoundInstance.start();
        }
    }

    /// <summary>
    /// Both instances fade out and are freed, whether or not the enshroud instance was ever
    /// started.
    /// </summary>
    public void releaseSound()
    {
        enemySoundBaseInstance.stop(STOP_MODE.ALLOWFADEOUT);
        enemySoundBaseInstance.release();
        enshroudSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        enshroudSoundInstance.release();
    }

    private void OnCombatEnter()
    {
        // EnemyStates is 1 on enter, 0 on leave and 4 on death.
        enemySoundBaseInstance.setParameterByName("EnemyStates", 1.0f);
        
        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            engagedEnemyCounter++;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    private void OnCombatLeave()
    {
        enemySoundBaseInstance.setParameterByName("EnemyStates", 0.0f);
        
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Every attack event plays a new one-shot. Example: "DaggerSlash_Hit" gives type 2 and phase
    /// 2; "DaggerThrow_Begin" gives type 1 with no phase; any other name plays with both parameters
    /// at the event's defaults.
    /// </summary>
    private void OnAttack()
    {
        string enemyAttackType = enemyAnimationController.fmodGenericAttackType;
        EventInstance enemyAttackInstance = RuntimeManager.CreateInstance(enemyAttackSound);
        RuntimeManager.AttachInstanceToGameObject(enemyAttackInstance, transform, false);
        
        if (enemyAttackType == "DaggerThrow_Begin")
        {
            enemyAttackInstance.setParameterByName("HuskAssassin_AttackType", 1.0f);
            
        }
        else if (enemyAttackType.Contains("DaggerSlash"))
        {
            enemyAttackInstance.setParameterByName("HuskAssassin_AttackType", 2.0f);
            
            if (enemyAttackType.Contains("Begin"))
            {
                enemyAttackInstance.setParameterByName("Enemy_AttackPhase", 1.0f);
            }
            else if (enemyAttackType.Contains("Hit"))
            {
                enemyAttackInstance.setParameterByName("Enemy_AttackPhase", 2.0f);
            }
        }
        
        enemyAttackInstance.start();
        enemyAttackInstance.release();
    }

    private void OnDamageReceived(CyroRia.Combat.S_Damage damage, float amount)
    {
        // The parameter is set to 1 and then back to 0 on the next frame, leaving it at 0
        // afterwards.
        enemySoundBaseInstance.setParameterByName("EnemyHitReceived", 1.0f);
        StartCoroutine(ResetHitReceived());
    }

    /// <summary>
    /// Several hits in one frame each start a reset, and all of them write 0 on the next frame.
    /// </summary>
    private IEnumerator ResetHitReceived()
    {
        yield return null;
        enemySoundBaseInstance.setParameterByName("EnemyHitReceived", 0.0f);
    }

    /// <summary>
    /// Death decrements the count only if OnCombatLeave has not already done so for this enemy.
    /// </summary>
    private void OnDeath()
    {
        enemySoundBaseInstance.setParameterByName("EnemyStates", 4.0f);
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Each step plays a footstep one-shot carrying the last sampled distance and the shroud state,
    /// 0 or 1.
    /// </summary>
    private void OnStep()
    {
        EventInstance enemyFootstepInstance = RuntimeManager.CreateInstance(enemyFootstepSound);
        RuntimeManager.AttachInstanceToGameObject(enemyFootstepInstance, transform, false);
        enemyFootstepInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        enemyFootstepInstance.setParameterByName("EnshroudedPhase", isEnshrouded);
        enemyFootstepInstance.start();
        enemyFootstepInstance.release();
    }

    public void OnEnshroudBegin(S_BaseBuffInstance buff)
    {
        // Only the Shrouded buff matters; other buffs gained are ignored.
        if (buff.BuffType == BuffType.Shrouded)
        {
            isEnshrouded = 1;
            enshroudSoundInstance.setParameterByName("EnshroudPhase", 1.0f);
            enshroudSoundInstance.start();
        }
    }
    
    public void OnEnshroudEnd(S_BaseBuffInstance buff)
    {
        if (buff.BuffType == BuffType.Shrouded)
        {
            isEnshrouded = 0;
            // Phase 2 is set without stopping the instance; only releaseSound stops it.
            enshroudSoundInstance.setParameterByName("EnshroudPhase", 2.0f);
        }
    }

    /// <summary>
    /// Frees both loops and removes this assassin from the count if still engaged, without
    /// re-sending playerIsEngaged.
    /// </summary>
    void OnDestroy()
    {
        releaseSound();
        if (hasEnteredCombat)
        {
            engagedEnemyCounter--;
        }
    }
}
