/*
 * Plays the FMOD sounds for one herald enemy: a looping voice instance kept alive only while the
 * player is within distanceThreshold, and one-shot movement sounds on a second event. After Start,
 * GetReferenceToEnemyBase reads the animation controller out of the enemy by reflection, hooks
 * every handler and starts CheckDistance, which in turn starts and stops the loop and the
 * UpdateDistance sampler. Sword and right-foot attack handlers turn animation phase strings into
 * attack parameters on the loop. A static counter of engaged heralds feeds the global
 * playerIsEngaged parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FMODUnity;
using FMOD;
using FMOD.Studio;
using CyroRia.Characters;

public class S_FMOD_Herald : MonoBehaviour
{
    /// <summary>
    /// Interval in seconds for CheckDistance, so the loop can lag a range crossing by up to this
    /// much.
    /// </summary>
    public float updateTick = 2.0f;
    public float distanceThreshold = 45f;
    
    [Header("Herald Sound Cues")]
    [SerializeField]
    public EventReference heraldSound;
    /// <summary>
    /// Replaced by startSound on each entry into range and freed by releaseSound on exit; every
    /// handler writes to whichever instance is current.
    /// </summary>
    public EventInstance heraldSoundInstance;
    [SerializeField]
    public EventReference heraldMovementSound;
    
    /// <summary>
    /// Wall-clock time within the hour in milliseconds, 0 to 3,599,999; oldTime is the time of the
    /// last footstep actually played.
    /// </summary>
    private int currentTime;
    private int oldTime;
    
    [Header("Character speed footstep threshold: ")]
    public float speedThreshold = 0.2f;
    [Header("Minimum milliseconds between footsteps: ")]
    public int timeThreshhold = 300;

    private bool isPlayingSound = false;
    private Coroutine updateDistanceCoroutine;

    public S_Character_EnemyBase thisEnemy;
    private S_AnimationController enemyAnimationController;
    private float enemySpeed;

    private S_Player_Character playerCharacter;
    /// <summary>
    /// Last distance sampled by UpdateDistance; it stops changing while the player is out of range
    /// and is 0 before the first sample.
    /// </summary>
    public float distanceToPlayer;

    /// <summary>
    /// True while this herald is included in engagedEnemyCounter.
    /// </summary>
    private bool hasEnteredCombat = false;

    /// <summary>
    /// Static per class: all S_FMOD_Herald components add to this one value, separate from the
    /// other enemy classes' counters.
    /// </summary>
    private static int engagedEnemyCounter = 0;

    private bool isMoving;
    private bool isAttacking;
    /// <summary>
    /// Stays false until CheckDistance has run once, so OnEnable does nothing on the enable that
    /// comes before Start.
    /// </summary>
    public bool firstStartedCoroutine = false;

    // Start is called before the first frame update
    void Start()
    {
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        StartCoroutine(GetReferenceToEnemyBase());
    }

    /// <summary>
    /// Polls every 0.5 s until a non-null S_AnimationController is found in a non-public instance
    /// field of the enemy; it then subscribes all handlers, caches the player and starts
    /// CheckDistance once before exiting.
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
                        thisEnemy.OnMovement.AddListener(OnMovement);
                        thisEnemy.OnStationary.AddListener(OnStationary);
                        thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
                        thisEnemy.OnDeath.AddListener(OnDeath);
                        enemyAnimationController.OnFmodFootstep.AddListener(OnFootstep);
                        enemyAnimationController.OnFmodPresence.AddListener(OnPresence);
                        enemyAnimationController.OnFmodBreath.AddListener(OnBreath);
                        enemyAnimationController.OnFmodAttackSword.AddListener(OnAttackSword);
                        enemyAnimationController.OnFmodAttackStart_RFoot.AddListener(OnAttackStart_RFoot);
                        playerCharacter = S_Player_Character.instance;
                        StartCoroutine(CheckDistance());
                        
                        yield break; // Exit the method once the animation controller is found and listeners added
                    }
                }
            }
            
            yield return new WaitForSeconds(0.5f);
        }
    }
    
    /// <summary>
    /// Loops forever at updateTick. With the default 45: inside 45 units and silent, the sampler
    /// and loop start; beyond it while playing, the sampler stops and the loop is released;
    /// otherwise nothing changes.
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
    /// Twenty samples a second, each written to the loop's distanceToPlayer parameter.
    /// </summary>
    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            heraldSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// After a re-enable this wipes all coroutines on the component and restarts CheckDistance,
    /// plus UpdateDistance if the loop was already playing, so no duplicate loops run.
    /// </summary>
    void OnEnable()
    {
        if (firstStartedCoroutine == true)
        {
            StopAllCoroutines();
            if (isPlayingSound)
            {
                updateDistanceCoroutine = StartCoroutine(UpdateDistance());
            }
            StartCoroutine(CheckDistance());
        }
    }

    public void startSound()
    {
        heraldSoundInstance = RuntimeManager.CreateInstance(heraldSound);
        RuntimeManager.AttachInstanceToGameObject(heraldSoundInstance, transform, false);
        heraldSoundInstance.start();
    }

    public void releaseSound()
    {
        // The instance fades out and FMOD frees it once it has stopped.
        heraldSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        heraldSoundInstance.release();
    }

    /// <summary>
    /// A scuff marks only the move out of stillness when isAttacking is false; isMoving then holds
    /// off further scuffs until OnStationary.
    /// </summary>
    void OnMovement(float distance)
    {
        if (isMoving == false)
        {
            if (isAttacking == false)
            {
                OnScuff();
            }
        }
        
        isMoving = true;
    }

    void OnStationary(float distance)
    {
        if (isMoving == true)
        {
            if (isAttacking == false)
            {
                OnScuff();
            }
        }
        isMoving = false;
    }

    /// <summary>
    /// Two gates: isMoving with speed above speedThreshold (0.2 by default), and more than
    /// timeThreshhold ms (300 by default) since the last played step.
    /// </summary>
    private void OnFootstep()
    {
        enemySpeed = thisEnemy.Velocity.magnitude;
        currentTime = (System.DateTime.Now.Minute * 60000) + (System.DateTime.Now.Second * 1000) + (System.DateTime.Now.Millisecond);
        if (isMoving == true && enemySpeed > speedThreshold) // Check if the character is moving fast enough to produce a footstep sound
        {
            // The added hour keeps the difference non-negative across the hourly wrap; for example
            // old 3,599,800 and current 200 give 400, above 300, so the step plays.
            if ((currentTime - oldTime + 3600000) % 3600000 > timeThreshhold) // Check if enough milliseconds have passed to produce a new footstep sound
            {
                float enemyFootstepStrength = enemyAnimationController.footstepStrength;
                EventInstance movementInstance = RuntimeManager.CreateInstance(heraldMovementSound);
                RuntimeManager.AttachInstanceToGameObject(movementInstance, transform, false);
                // MovementType 0 is the footstep variant; OnPresence uses 1 and OnScuff 2.
                movementInstance.setParameterByName("MovementType", 0f);
                movementInstance.setParameterByName("EnemyFootstepStrength", enemyFootstepStrength);
                movementInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
                movementInstance.start();
                // Released at once; the instance finishes playing and then frees itself, so no
                // handle is kept.
                movementInstance.release();
            
                oldTime = currentTime;
            }
        }
    }

    /// <summary>
    /// Also called from the sword swing and right-foot Begin phases, so those attacks get the same
    /// presence one-shot.
    /// </summary>
    public void OnPresence()
    {
        EventInstance movementInstance = RuntimeManager.CreateInstance(heraldMovementSound);
        RuntimeManager.AttachInstanceToGameObject(movementInstance, transform, false);
        movementInstance.setParameterByName("MovementType", 1f);
        movementInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        movementInstance.start();
        movementInstance.release();
    }

    private void OnScuff()
    {
        EventInstance movementInstance = RuntimeManager.CreateInstance(heraldMovementSound);
        RuntimeManager.AttachInstanceToGameObject(movementInstance, transform, false);
        movementInstance.setParameterByName("MovementType", 2f);
        movementInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        movementInstance.start();
        movementInstance.release();
    }

    private void OnBreath()
    {
        string enemyBreathState = enemyAnimationController.breathState;
        if (enemyBreathState == "In")
        {
            heraldSoundInstance.setParameterByName("BreathState", 1.0f);
        }
        else if (enemyBreathState == "Out")
        {
            heraldSoundInstance.setParameterByName("BreathState", 2.0f);
        }
    }

    /// <summary>
    /// The count is shared by all components, so playerIsEngaged reflects every engaged enemy.
    /// </summary>
    private void OnCombatEnter()
    {
        // EnemyStates values written by this class: 1 on combat enter, 0 on leave, 2 on attack
        // phases, 4 on death.
        heraldSoundInstance.setParameterByName("EnemyStates", 1.0f);
        
        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            // The flag makes the increment happen once per engagement, however many enter events
            // arrive.
            engagedEnemyCounter++;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    private void OnCombatLeave()
    {
        heraldSoundInstance.setParameterByName("EnemyStates", 0.0f);
        
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    private void OnAttackSword()
    {
        // Order matters: the Contains("Swing") test comes before the stab checks, so any phase
        // containing "Swing" maps to 3; unmatched phases leave Herald_AttackPhase unchanged.
        string attackPhase = enemyAnimationController.attackSwordAnimationPhase;
        if (attackPhase == "GruntStart")
        {
            heraldSoundInstance.setParameterByName("Herald_AttackPhase", 1.0f);
            // GruntStart also resets the attack type to 0 and sets the attacking state.
            heraldSoundInstance.setParameterByName("Herald_AttackTypes", 0.0f);
            heraldSoundInstance.setParameterByName("EnemyStates", 2.0f);
        }
        else if (attackPhase == "GruntEnd")
        {
            heraldSoundInstance.setParameterByName("Herald_AttackPhase", 2.0f);
        }
        else if (attackPhase.Contains("Swing"))
        {
            heraldSoundInstance.setParameterByName("Herald_AttackPhase", 3.0f);
            OnPresence();
        }
        else if (attackPhase == "StabStart")
        {
            heraldSoundInstance.setParameterByName("Herald_AttackPhase", 4.0f);
        }
        else if (attackPhase == "StabEnd")
        {
            heraldSoundInstance.setParameterByName("Herald_AttackPhase", 5.0f);
        }
    }

    private void OnAttackStart_RFoot()
    {
        // Read from the controller's inquisitor_AttackState_RFoot. "Begin" sets attack type 3 and
        // plays a presence one-shot; "Stomp" sets type 4; both set EnemyStates 2, and other values
        // change nothing.
        string attackPhase = enemyAnimationController.inquisitor_AttackState_RFoot;
        if (attackPhase == "Begin")
        {
            heraldSoundInstance.setParameterByName("Herald_AttackTypes", 3.0f);
            heraldSoundInstance.setParameterByName("EnemyStates", 2.0f);
            OnPresence();
        }
        if (attackPhase == "Stomp")
        {
            heraldSoundInstance.setParameterByName("Herald_AttackTypes", 4.0f);
            heraldSoundInstance.setParameterByName("EnemyStates", 2.0f);
        }
    }

    private void OnDamageReceived(CyroRia.Combat.S_Damage damage, float amount)
    {
        // Writes 1 on every hit; the damage arguments are not read.
        heraldSoundInstance.setParameterByName("EnemyHitReceived", 1.0f);
    }

    /// <summary>
    /// Death decrements the count only if OnCombatLeave has not already done so.
    /// </summary>
    private void OnDeath()
    {
        heraldSoundInstance.setParameterByName("EnemyStates", 4.0f);
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Frees the loop and takes this herald out of the count if it was still engaged;
    /// playerIsEngaged is not re-sent here.
    /// </summary>
    void OnDestroy()
    {
        releaseSound();
        if (hasEnteredCombat)
        {
            engagedEnemyCounter--;
        }
        StopCoroutine(CheckDistance());
    }
}
