/*
 * Drives the FMOD audio for one gargoyle enemy: a looping voice instance that exists only while
 * the player is within distanceThreshold, plus one-shot movement sounds. Start finds the enemy
 * component, and GetReferenceToEnemyBase pulls the animation controller out of it by reflection,
 * hooks the handlers to combat, movement, damage, death and animation events, and only then
 * launches CheckDistance. CheckDistance creates or releases the loop and its fast UpdateDistance
 * sampler as the player crosses the range, and the event handlers write parameters onto whichever
 * loop instance is current. A static counter of engaged gargoyles is pushed to the global
 * playerIsEngaged parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD;
using FMOD.Studio;
using CyroRia.Characters;

public class S_FMOD_Gargoyle : MonoBehaviour
{
    /// <summary>
    /// Seconds between range checks in CheckDistance, so the loop can start or stop up to this long
    /// after the player crosses distanceThreshold.
    /// </summary>
    public float updateTick = 2.0f;
    /// <summary>
    /// Range in world units, compared with a strict less-than, inside which the loop instance
    /// plays.
    /// </summary>
    public float distanceThreshold = 45f;
	[Header("Gargoyle Sound Cues")]
    
    public EventReference gargoyleSound;
	/// <summary>
	/// Holds the current loop instance; startSound replaces it each time the player comes into
	/// range and releaseSound frees it when the player leaves.
	/// </summary>
	public EventInstance gargoyleSoundInstance;
	public EventReference gargoyleMovementSound;
	
    /// <summary>
    /// Milliseconds since the start of the current hour, read from the wall clock in OnFootstep;
    /// oldTime keeps the value of the last footstep that actually played.
    /// </summary>
    private int currentTime;
    private int oldTime;
    
    [Header("Character speed footstep threshold: ")]
    public float speedThreshold = 0.2f;
    [Header("Minimum milliseconds between footsteps: ")]
    public int timeThreshhold = 300;

    /// <summary>
    /// True from startSound until releaseSound, so a range crossing starts or stops the loop once
    /// rather than on every tick.
    /// </summary>
    private bool isPlayingSound = false;
    private Coroutine updateDistanceCoroutine;

    public S_Character_EnemyBase thisEnemy;
    private S_AnimationController enemyAnimationController;
    private float enemySpeed;

    private S_Player_Character playerCharacter;
    /// <summary>
    /// Refreshed only by UpdateDistance while the loop plays; one-shots read it, so out of range
    /// they get the last sampled value, or 0 before any sample.
    /// </summary>
    public float distanceToPlayer;

    /// <summary>
    /// Marks whether this enemy is included in engagedEnemyCounter, so repeated enter or leave
    /// events change the count at most once each way.
    /// </summary>
    private bool hasEnteredCombat = false;

    /// <summary>
    /// Static, so one count is shared by every S_FMOD_Gargoyle; the herald and husk assassin
    /// classes keep their own separate counters.
    /// </summary>
    private static int engagedEnemyCounter = 0;

    private bool isMoving;
    private bool isAttacking;
    /// <summary>
    /// Set on CheckDistance's first pass; OnEnable checks it so the enable that Unity runs before
    /// Start launches nothing before the references exist.
    /// </summary>
    public bool firstStartedCoroutine = false;

    // Start is called before the first frame update
    void Start()
    {
        // Must be set before the coroutine starts, because the search reads thisEnemy's runtime
        // type and its events.
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        StartCoroutine(GetReferenceToEnemyBase());
    }

    /// <summary>
    /// Retries every half second until a non-null S_AnimationController is found among thisEnemy's
    /// non-public instance fields; the listeners are added once because the method exits right
    /// after subscribing, and CheckDistance starts only here, after playerCharacter is set.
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
                        enemyAnimationController.OnAnimationEvent.AddListener(OnAnimationEvent);
                        // Cached here because CheckDistance and UpdateDistance read its position
                        // on every tick.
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
    /// Runs for the life of the component. With the default threshold of 45: at 44 units with no
    /// sound, it starts UpdateDistance and the loop; at 46 units while playing, it stops
    /// UpdateDistance, releases the loop and clears isPlayingSound; otherwise nothing changes.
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
    /// Samples the distance every 0.05 s, twenty times a second, and feeds it to the loop's
    /// distanceToPlayer parameter until CheckDistance stops it.
    /// </summary>
    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            gargoyleSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// On a later re-enable this cancels every coroutine on the component and restarts the range
    /// loop, plus the sampler if the loop was already playing, so only one copy of each runs.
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

    /// <summary>
    /// Makes a fresh instance on each call, attached to this transform so the sound follows the
    /// enemy in 3D.
    /// </summary>
    public void startSound()
    {
        gargoyleSoundInstance = RuntimeManager.CreateInstance(gargoyleSound);
        RuntimeManager.AttachInstanceToGameObject(gargoyleSoundInstance, transform, false);
        gargoyleSoundInstance.start();
    }

    public void releaseSound()
    {
        // ALLOWFADEOUT lets the event fade, and release then frees the instance once it has
        // stopped rather than cutting it off.
        gargoyleSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        gargoyleSoundInstance.release();
    }

    /// <summary>
    /// Plays a scuff only on the change from stationary to moving, and only while isAttacking is
    /// false; further movement events just keep isMoving true.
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

    /// <summary>
    /// The mirror case: a scuff on the change from moving to stationary, under the same isAttacking
    /// condition.
    /// </summary>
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
    /// Called by the animation, but plays only when the enemy is moving faster than speedThreshold
    /// and more than timeThreshhold ms have passed since the last footstep that played.
    /// </summary>
    void OnFootstep()
    {
        enemySpeed = thisEnemy.Velocity.magnitude;
        // Built only from minutes, seconds and milliseconds, so it runs from 0 to 3,599,999 and
        // wraps every hour.
        currentTime = (System.DateTime.Now.Minute * 60000) + (System.DateTime.Now.Second * 1000) + (System.DateTime.Now.Millisecond);
        if (isMoving == true && enemySpeed > speedThreshold) // Check if the character is moving fast enough to produce a footstep sound
        {
            // Adding an hour before the modulo keeps the gap positive across the wrap. Example:
            // last step at 59:59.900 gives 3,599,900, this one at 00:00.150 gives 150; (150 -
            // 3,599,900 + 3,600,000) % 3,600,000 = 250, not above 300, so it is skipped.
            if ((currentTime - oldTime + 3600000) % 3600000 > timeThreshhold) // Check if enough milliseconds have passed to produce a new footstep sound
            {
                float enemyFootstepStrength = enemyAnimationController.footstepStrength;
                EventInstance movementInstance = RuntimeManager.CreateInstance(gargoyleMovementSound);
                RuntimeManager.AttachInstanceToGameObject(movementInstance, transform, false);
                // MovementType picks the variant on the shared movement event: 0 for footsteps
                // here, 1 in OnPresence, 2 in OnScuff.
                movementInstance.setParameterByName("MovementType", 0f);
                movementInstance.setParameterByName("EnemyFootstepStrength", enemyFootstepStrength);
                movementInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
                movementInstance.start();
                // Releasing right after start lets the one-shot play out and be freed when it
                // ends, with no handle kept.
                movementInstance.release();
            
                // Updated only when a step plays, so skipped steps do not push the window forward.
                oldTime = currentTime;
            }
        }
    }

    public void OnPresence()
    {
        EventInstance movementInstance = RuntimeManager.CreateInstance(gargoyleMovementSound);
        RuntimeManager.AttachInstanceToGameObject(movementInstance, transform, false);
        movementInstance.setParameterByName("MovementType", 1f);
        movementInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        movementInstance.start();
        movementInstance.release();
    }

    private void OnScuff()
    {
        EventInstance movementInstance = RuntimeManager.CreateInstance(gargoyleMovementSound);
        RuntimeManager.AttachInstanceToGameObject(movementInstance, transform, false);
        movementInstance.setParameterByName("MovementType", 2f);
        movementInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        movementInstance.start();
        movementInstance.release();
    }

    private void OnBreath()
    {
        // "In" maps to 1 and "Out" to 2; any other string leaves BreathState as it was.
        string enemyBreathState = enemyAnimationController.breathState;
        if (enemyBreathState == "In")
        {
            gargoyleSoundInstance.setParameterByName("BreathState", 1.0f);
        }
        else if (enemyBreathState == "Out")
        {
            gargoyleSoundInstance.setParameterByName("BreathState", 2.0f);
        }
    }

    /// <summary>
    /// The counter is shared between enemies, and each enemy adds to it once while in combat. The
    /// global playerIsEngaged parameter is set to the shared count.
    /// </summary>
    private void OnCombatEnter()
    {
        // EnemyStates gets 1 on combat enter, 0 on leave and 4 on death.
        gargoyleSoundInstance.setParameterByName("EnemyStates", 1.0f);
        
        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            // Example: two gargoyles engage, giving 2; if the first gets another enter event, the
            // flag blocks it and the count stays 2.
            engagedEnemyCounter++;
        }
        // Published on every enter, even when the count did not change.
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    private void OnCombatLeave()
    {
        gargoyleSoundInstance.setParameterByName("EnemyStates", 0.0f);
        
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Maps each known animation event name to a step from 1 to 11 on the loop instance; an
    /// unrecognised name leaves the parameter unchanged.
    /// </summary>
    private void OnAnimationEvent()
    {
        string enemyAnimationEvent = enemyAnimationController.animationEvent;
        if (enemyAnimationEvent == "GargoyleRise")
        {
            gargoyleSoundInstance.setParameterByName("GargoyleAnimationEvents", 1.0f);
        }
        else if (enemyAnimationEvent == "GroundAttack_Windup")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 2.0f);
        }
        else if (enemyAnimationEvent == "GroundAttack_Swing")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 3.0f);
        }
        else if (enemyAnimationEvent == "GroundAttack_Hit")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 4.0f);
        }
        else if (enemyAnimationEvent == "JumpAttack_Windup")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 5.0f);
        }
        else if (enemyAnimationEvent == "JumpAttack_Jump")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 6.0f);
        }
        else if (enemyAnimationEvent == "JumpAttack_Land")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 7.0f);
        }
        else if (enemyAnimationEvent == "GargoyleSingleAttack_Windup")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 8.0f);
        }
        else if (enemyAnimationEvent == "GargoyleSingleAttack_Swing")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 9.0f);
        }
        else if (enemyAnimationEvent == "GargoyleDoubleAttack_Windup")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 10.0f);
        }
        else if (enemyAnimationEvent == "GargoyleDoubleAttack_Swing")
        {
            gargoyleSoundInstance.setParameterByName("gargoyleAnimationEvents", 11.0f);
        }
    }

    private void OnDamageReceived(CyroRia.Combat.S_Damage damage, float amount)
    {
        // Sets the flag to 1 on each hit; the damage and amount arguments are not read.
        gargoyleSoundInstance.setParameterByName("EnemyHitReceived", 1.0f);
    }

    /// <summary>
    /// Death sets EnemyStates to 4 and decrements the count only if OnCombatLeave has not already
    /// run.
    /// </summary>
    private void OnDeath()
    {
        gargoyleSoundInstance.setParameterByName("EnemyStates", 4.0f);
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Frees the loop and removes this enemy's share of the count; playerIsEngaged is not re-sent
    /// here, so it changes on the next enter, leave or death from another gargoyle.
    /// </summary>
    void OnDestroy()
    {
        releaseSound();
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        StopCoroutine(CheckDistance());
    }
}
