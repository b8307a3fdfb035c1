/*
 * Plays FMOD audio for one enemy: a looping base sound that exists only while the player is within
 * distanceThreshold, plus one-shot movement and Stormseeker sounds and parameter changes driven by
 * events from the enemy, its animation controller and its Stormseeker skill. Start fetches the
 * enemy and launches GetReferenceToEnemyBase, which polls until it finds the animation controller,
 * subscribes every handler and starts CheckDistance, keeping its handle. CheckDistance creates or
 * releases regulatorSoundInstance as the player crosses the threshold and runs UpdateDistance
 * beside it to stream the distance. A static counter shared by all Regulator instances counts
 * those in combat and is pushed to a global Studio parameter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FMOD;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using CyroRia.Skills;
using UnityEngine;
using FMOD.Studio;


public class S_FMOD_Regulator : MonoBehaviour
{
    [Header("Regulator Sound Cues")]
    public EventReference regulatorSound;
    /// <summary>
    /// Valid only between startSound and releaseSound; every parameter setter in this class writes
    /// to whatever handle it holds at that moment.
    /// </summary>
    public EventInstance regulatorSoundInstance;
    
    public EventReference regulatorMovementSound;
    public EventReference stormseekerCastSound;
    public EventReference stormseekerEndSound;

    private int currentTime;
    private int oldTime;


    [Header("Character speed footstep threshold: ")]
    public float speedThreshold = 0.2f;
    
    
    /// <summary>
    /// Checked with strict greater-than, so with 300 a step exactly 300 ms after the last one is
    /// still skipped.
    /// </summary>
    [Header("Minimum milliseconds between footsteps: ")]
    public int timeThreshhold = 300;
    
    [Header("Miscelaneous")]
    public float updateTick = 2.0f;
   
    public float distanceThreshold = 45.0f;
    private bool isPlayingSound = false;
    private Coroutine updateDistanceCoroutine;
    /// <summary>
    /// Stored so OnEnable can stop exactly this loop rather than every coroutine on the component.
    /// </summary>
    private Coroutine checkDistanceCoroutine;


    /************* Regulator_Hub.cs vars *************/
    public S_Character_EnemyBase thisEnemy;
    private S_AnimationController enemyAnimationController;

    private float enemySpeed;

    /************* Player stuff *****************/
    private S_Player_Character playerCharacter;
    public float distanceToPlayer;


    private bool hasEnteredCombat = false;
    /// <summary>
    /// Static, so one count is shared by every Regulator instance, separate from the Overseer's
    /// counter; its value is what gets sent as the global playerIsEngaged parameter.
    /// </summary>
    private static int engagedEnemyCounter = 0;
    
    private bool isMoving = false;
    private bool isAttacking = false;

    // This bool helps us remember if we called the CheckDistance coroutine first (which means we called this Starts()) or if some other object called it.
    // This is important to know if its ok to start CheckDistance again in OnEnable()
    public bool firstStartedCoroutine;

    void Start()
    {
        /* THIS ENEMY */
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        StartCoroutine(GetReferenceToEnemyBase());
    }


    /// <summary>
    /// Scans non-public instance fields declared exactly as S_AnimationController, takes the first
    /// non-null value, and otherwise retries every 0.5 s. The Stormseeker lookups require that
    /// skill to exist as an S_Skill_Stormseeker; if it doesn't, the as-cast gives null and
    /// AddListener throws before CheckDistance is started.
    /// </summary>
    IEnumerator GetReferenceToEnemyBase()
    {
        while (enemyAnimationController == null) // there is likely a smarter way to do this, but using reflection to dynamically find the child enemies componets works well enough
        {
            foreach (FieldInfo child in thisEnemy.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (child.FieldType == typeof(S_AnimationController))
                {
                    enemyAnimationController = (S_AnimationController)(child.GetValue(thisEnemy));
                    if (enemyAnimationController != null)
                    {
                        thisEnemy.OnCombatEnter.AddListener(OnCombatEnter);
                        thisEnemy.OnCombatLeave.AddListener(OnCombatLeave);
                        thisEnemy.OnMovement.AddListener(OnMovement);
                        thisEnemy.OnStationary.AddListener(OnStationary);
                        thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
                        thisEnemy.OnDeath.AddListener(OnDeath);

                       (thisEnemy.Skills.GetSkillOfType(SkillType.Stormseeker) as S_Skill_Stormseeker).OnStormseekerBeginCast.AddListener(OnStormseekerCast);
                       (thisEnemy.Skills.GetSkillOfType(SkillType.Stormseeker) as S_Skill_Stormseeker).OnStormseekerEndCast.AddListener(OnStormseekerEnd);

                        enemyAnimationController.OnFmodFootstep.AddListener(OnFootstep);
                        enemyAnimationController.OnFmodPresence.AddListener(OnPresence);
                        enemyAnimationController.OnFmodBreath.AddListener(OnBreath);
                        enemyAnimationController.OnFmodAttackStart_RFoot.AddListener(OnFmodAttackStart_RFoot);


                        playerCharacter = S_Player_Character.instance; //the player singleton
                        checkDistanceCoroutine = StartCoroutine(CheckDistance());
                        
                        yield break;
                    }
                }
            }
           yield return new WaitForSeconds(0.5f);
       }
    }



    /// <summary>
    /// Runs forever, one check per updateTick; isPlayingSound makes each range change act once,
    /// e.g. with threshold 45 a player at 30 units starts the sound, later ticks at 30 do nothing,
    /// and a tick at 50 tears it down.
    /// </summary>
    public IEnumerator CheckDistance()
    {
        while(true)
        {
            if (Vector3.Distance(this.transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                if (!isPlayingSound)
                {
                    updateDistanceCoroutine = StartCoroutine(UpdateDistance());
                    startSound();
                    isPlayingSound = true;

                }
            }
            else if (isPlayingSound)
            {
                // The feed is stopped before releaseSound so it no longer writes to an instance
                // that is being freed.
                if (updateDistanceCoroutine != null)
                {
                    StopCoroutine(updateDistanceCoroutine);
                    updateDistanceCoroutine = null;
                }
                releaseSound();
                isPlayingSound = false;
            }
            firstStartedCoroutine = true;
            yield return new WaitForSeconds(updateTick);
        }
    }

    /// <summary>
    /// Polls every 0.05 s, about 20 times a second, far more often than CheckDistance, so the
    /// distance parameter changes smoothly while the sound plays.
    /// </summary>
    public IEnumerator UpdateDistance()
    {
        while(true)
        {
            distanceToPlayer = Vector3.Distance(this.transform.position, playerCharacter.transform.position);
            regulatorSoundInstance.setParameterByName(name: "distanceToPlayer", distanceToPlayer);

            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Stops only the two stored handles, so any other coroutine on this component keeps running.
    /// Does nothing until CheckDistance has run once, since the first OnEnable comes before Start.
    /// </summary>
    void OnEnable()
    {
        if (firstStartedCoroutine == true)
        {
            if (checkDistanceCoroutine != null) StopCoroutine(checkDistanceCoroutine);
            if (updateDistanceCoroutine != null) StopCoroutine(updateDistanceCoroutine);
            // The feed restarts only if the sound was playing, because CheckDistance starts it
            // only when the player first comes into range; otherwise the stale handle is cleared.
            updateDistanceCoroutine = isPlayingSound ? StartCoroutine(UpdateDistance()) : null;
            checkDistanceCoroutine = StartCoroutine(CheckDistance());
        }
    }

    /// <summary>
    /// Creates a new instance on each call and attaches it to this transform so its 3D position
    /// follows the enemy.
    /// </summary>
    public void startSound()
    {
        regulatorSoundInstance = RuntimeManager.CreateInstance(regulatorSound);
        RuntimeManager.AttachInstanceToGameObject(regulatorSoundInstance, transform);
        regulatorSoundInstance.start();
    }
    public void releaseSound()
    {
        regulatorSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        regulatorSoundInstance.release();
    }


    /// <summary>
    /// Plays a scuff only when the enemy goes from standing to moving; further movement events just
    /// keep isMoving true. The distance argument is ignored.
    /// </summary>
    private void OnMovement(float distance)
    {
        if (!isMoving && !isAttacking)
        {
            // WALK
            OnScuff();
        }

        isMoving = true;
    }

    private void OnStationary(float distance)
    {
        if (isMoving && !isAttacking)
        {
            // STOP WALK
            OnScuff();
        }

        isMoving = false;
    }
    
    /// <summary>
    /// For example, a last step at 310500 and this event at 310700 give a gap of 200, not above
    /// 300, so the step is skipped; at 310900 the gap is 400, the step plays and oldTime moves up.
    /// </summary>
    private void OnFootstep()
    {

        enemySpeed = thisEnemy.Velocity.magnitude;
        // Milliseconds within the hour, e.g. 05:10.500 gives 310500; the value wraps every hour,
        // so the interval is taken modulo one hour.
        currentTime = (System.DateTime.Now.Minute * 60000) + (System.DateTime.Now.Second * 1000) + (System.DateTime.Now.Millisecond);

        if (isMoving && (enemySpeed > speedThreshold) && ((((currentTime - oldTime) + 3600000) % 3600000) > timeThreshhold))
        {
            float realStepStrength = enemyAnimationController.footstepStrength;
        
            EventInstance movementEventInstance = RuntimeManager.CreateInstance(regulatorMovementSound);
            RuntimeManager.AttachInstanceToGameObject(movementEventInstance, transform);

            // MovementType selects the variant inside the shared movement event: 0 here, 1 in
            // OnPresence, 2 in OnScuff.
            movementEventInstance.setParameterByName("MovementType", 0);
            movementEventInstance.setParameterByName("EnemyFootstepStrength", realStepStrength);
            movementEventInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            movementEventInstance.start();
            // Releasing right after start lets the one-shot play to its end and then free itself,
            // so no handle is kept.
            movementEventInstance.release();

            oldTime = currentTime;
        }

    }

    
    public void OnPresence()
    {
        EventInstance movementEventInstance = RuntimeManager.CreateInstance(regulatorMovementSound);
        RuntimeManager.AttachInstanceToGameObject(movementEventInstance, transform);

        movementEventInstance.setParameterByName("MovementType", 1);
        movementEventInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        movementEventInstance.start();
        movementEventInstance.release();

    }

    private void OnScuff()
    {
        EventInstance movementEventInstance = RuntimeManager.CreateInstance(regulatorMovementSound);
        RuntimeManager.AttachInstanceToGameObject(movementEventInstance, transform);

        movementEventInstance.setParameterByName("MovementType", 2);
        movementEventInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        movementEventInstance.start();
        movementEventInstance.release();
    }

    private void OnBreath()
    {
        if (enemyAnimationController.breathState == "In")
        {
            regulatorSoundInstance.setParameterByName("BreathState", 1);
        }
        else if (enemyAnimationController.breathState == "Out")
        {
            regulatorSoundInstance.setParameterByName("BreathState", 2);
        }
    }


    /// <summary>
    /// The counter is shared by all instances, so "playerIsEngaged" receives the total across all
    /// engaged enemies.
    /// </summary>
    private void OnCombatEnter()
    {
        // EnemyStates values used in this class: 0 out of combat, 1 in combat, 2 attacking, 4
        // dead.
        regulatorSoundInstance.setParameterByName(name: "EnemyStates", 1);
        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            engagedEnemyCounter += 1;
        }
        // Sent on every call, even when the counter did not change, so the global parameter stays
        // in step with the shared count.
        RuntimeManager.StudioSystem.setParameterByName(name: "playerIsEngaged", value: engagedEnemyCounter);
    }

    private void OnCombatLeave()
    {
        regulatorSoundInstance.setParameterByName(name: "EnemyStates", 0);
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter -= 1;
        }
        RuntimeManager.StudioSystem.setParameterByName(name: "playerIsEngaged", value: engagedEnemyCounter);
    }


    /************* Regulator attack sounds *************/
    void OnFmodAttackStart_RFoot()
    {
        // The two checks are independent; any state other than Begin or Stomp changes nothing.
        if (enemyAnimationController.inquisitor_AttackState_RFoot == "Begin")
        {
            regulatorSoundInstance.setParameterByName(name: "Overseer_AttackTypes", 3); // RFoot Attack CAST
            regulatorSoundInstance.setParameterByName(name: "EnemyStates", 2);
            OnPresence();
        }

        if (enemyAnimationController.inquisitor_AttackState_RFoot == "Stomp")
        {
            regulatorSoundInstance.setParameterByName(name: "Overseer_AttackTypes", 4); // RFoot Attack STOMP
            regulatorSoundInstance.setParameterByName(name: "EnemyStates", 2);
        }
    }

    // STORMSEEKER
    public void OnStormseekerCast()
    {
        regulatorSoundInstance.setParameterByName(name: "Regulator_AttackTypes", 2); // STORMSEEKER CAST
        // Plays at the world origin, since new Vector3() is (0, 0, 0), and is not attached to the
        // enemy; PlayOneShot starts and releases the instance itself.
        RuntimeManager.PlayOneShot(stormseekerCastSound, new Vector3());
    }

    public void OnStormseekerEnd()
    {
        RuntimeManager.PlayOneShot(stormseekerEndSound, new Vector3());
    }

    // WINDFURY
    public void OnWindfuryCast()
    {
        regulatorSoundInstance.setParameterByName(name: "Regulator_AttackTypes", 1); // WINDFURY CAST
    }



    /// <summary>
    /// Set to 1 on every hit; nothing in this class sets it back to 0.
    /// </summary>
    private void OnDamageReceived(S_Damage damage, float amount)
    {
        regulatorSoundInstance.setParameterByName(name: "EnemyHitReceived", 1);
    }

    /// <summary>
    /// Shares the counter with OnCombatLeave; hasEnteredCombat keeps each enemy to one decrement
    /// if both fire.
    /// </summary>
    private void OnDeath()
    {
        regulatorSoundInstance.setParameterByName(name: "EnemyStates", 4);
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter -= 1;
        }
        RuntimeManager.StudioSystem.setParameterByName(name: "playerIsEngaged", value: engagedEnemyCounter);
    }



    /// <summary>
    /// If this enemy was still engaged, the shared counter drops by one, but playerIsEngaged is not
    /// re-sent here; it updates on the next combat event from any Regulator.
    /// </summary>
    void OnDestroy()
    {
        releaseSound();
        if (hasEnteredCombat)
        {
            engagedEnemyCounter -= 1;
        }
        StopCoroutine(CheckDistance());
    }

}
