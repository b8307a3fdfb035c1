/*
 * Plays FMOD audio for one enemy: a looping base sound that exists only while the player is within
 * distanceThreshold, plus one-shot movement sounds and parameter changes driven by events from the
 * enemy and its animation controller. Start fetches the enemy and launches
 * GetReferenceToEnemyBase, which polls until it finds the animation controller, subscribes every
 * handler and starts CheckDistance. CheckDistance creates or releases overseerSoundInstance as the
 * player crosses the threshold, and runs UpdateDistance beside it to stream the distance into that
 * instance. A static counter shared by all Overseer instances counts those in combat and is pushed
 * to a global Studio parameter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FMOD;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using FMOD.Studio;


public class S_FMOD_Overseer : MonoBehaviour
{
    [Header("Overseer Sound Cues")]
    public EventReference overseerSound;
    public EventInstance overseerSoundInstance;
    
    public EventReference overseerMovementSound;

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


    /************* Overseer_Hub.cs vars *************/
    public S_Character_EnemyBase thisEnemy;
    private S_AnimationController enemyAnimationController;

    private float enemySpeed;

    /************* Player stuff *****************/
    private S_Player_Character playerCharacter;
    /// <summary>
    /// Updated every 0.05 s only while UpdateDistance runs; one-shot sounds pass the last computed
    /// value, which stops changing once the player is out of range.
    /// </summary>
    public float distanceToPlayer;


    private bool hasEnteredCombat = false;
    /// <summary>
    /// Static, so one count is shared by every Overseer instance, while the Regulator class keeps
    /// its own separate counter; this value is what gets sent as the global playerIsEngaged
    /// parameter.
    /// </summary>
    private static int engagedEnemyCounter = 0;
    
    private bool isMoving = false;
    private bool isAttacking = false;
    /// <summary>
    /// The first OnEnable runs before Start, while playerCharacter is still unset, so OnEnable must
    /// do nothing until CheckDistance has run once and set this.
    /// </summary>
    public bool firstStartedCoroutine;

    void Start()
    {
        /* THIS ENEMY */
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        StartCoroutine(GetReferenceToEnemyBase());
    }


    /// <summary>
    /// Scans the enemy's non-public instance fields whose declared type is exactly
    /// S_AnimationController and takes the first one holding a value. Listeners are added only
    /// once, just before yield break; while no such field is set, it retries every 0.5 s with no
    /// limit.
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

                        enemyAnimationController.OnFmodFootstep.AddListener(OnFootstep);
                        enemyAnimationController.OnFmodPresence.AddListener(OnPresence);
                        enemyAnimationController.OnFmodBreath.AddListener(OnBreath);
                        enemyAnimationController.OnFmodBowDraw.AddListener(OnBowAttack);
                        enemyAnimationController.OnFmodAttackStart_RFoot.AddListener(OnFmodAttackStart_RFoot);


                        playerCharacter = S_Player_Character.instance; //the player singleton
                        StartCoroutine(CheckDistance());
                        
                        yield break;
                    }
                }
            }
           yield return new WaitForSeconds(0.5f);
       }
    }



    /// <summary>
    /// Runs forever, one check per updateTick. isPlayingSound makes each range change act once:
    /// with threshold 45, a player at 30 units starts the sound on one tick, later ticks at 30 do
    /// nothing, and the first tick at 50 tears it down.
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

    public IEnumerator UpdateDistance()
    {
        while(true)
        {
            distanceToPlayer = Vector3.Distance(this.transform.position, playerCharacter.transform.position);
            overseerSoundInstance.setParameterByName(name: "distanceToPlayer", distanceToPlayer);

            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Deactivating the GameObject stops its coroutines, so both loops are rebuilt here;
    /// StopAllCoroutines first keeps duplicate loops from piling up.
    /// </summary>
    void OnEnable()
    {
        if (firstStartedCoroutine == true)
        {
            StopAllCoroutines();
            StartCoroutine(CheckDistance());
            // CheckDistance starts the feed only when the player first comes into range, so if the
            // sound was already playing the feed has to be restarted here.
            if (isPlayingSound)
            {
                updateDistanceCoroutine = StartCoroutine(UpdateDistance());
            }
        }
    }

    public void startSound()
    {
        overseerSoundInstance = RuntimeManager.CreateInstance(overseerSound);
        RuntimeManager.AttachInstanceToGameObject(overseerSoundInstance, transform);
        overseerSoundInstance.start();
    }
    /// <summary>
    /// ALLOWFADEOUT lets the event fade out as authored; the released handle is not used again,
    /// because startSound creates a new instance on each call.
    /// </summary>
    public void releaseSound()
    {
        overseerSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        overseerSoundInstance.release();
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
    /// Plays a step only if the enemy is moving, fast enough and past the time gap. Across the hour
    /// boundary, oldTime 3599900 and currentTime 100 give (100 - 3599900 + 3600000) % 3600000 =
    /// 200, below 300, so the step is skipped.
    /// </summary>
    private void OnFootstep()
    {

        enemySpeed = thisEnemy.Velocity.magnitude;
        // Milliseconds within the current hour, e.g. 12:03:04.250 gives 3*60000 + 4*1000 + 250 =
        // 184250. At the top of the hour it drops back near 0, so the difference is taken modulo
        // one hour.
        currentTime = (System.DateTime.Now.Minute * 60000) + (System.DateTime.Now.Second * 1000) + (System.DateTime.Now.Millisecond);

        if (isMoving && (enemySpeed > speedThreshold) && (((currentTime - oldTime + 3600000) % 3600000) > timeThreshhold))
        {
            float realStepStrength = enemyAnimationController.footstepStrength;
        
            EventInstance movementEventInstance = RuntimeManager.CreateInstance(overseerMovementSound);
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
        EventInstance movementEventInstance = RuntimeManager.CreateInstance(overseerMovementSound);
        RuntimeManager.AttachInstanceToGameObject(movementEventInstance, transform);

        movementEventInstance.setParameterByName("MovementType", 1);
        movementEventInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        movementEventInstance.start();
        movementEventInstance.release();

    }

    private void OnScuff()
    {
        EventInstance movementEventInstance = RuntimeManager.CreateInstance(overseerMovementSound);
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
            overseerSoundInstance.setParameterByName("BreathState", 1);
        }
        else if (enemyAnimationController.breathState == "Out")
        {
            overseerSoundInstance.setParameterByName("BreathState", 2);
        }
    }


    /// <summary>
    /// engagedEnemyCounter is shared by all instances, so the global "playerIsEngaged" parameter
    /// receives the total across all engaged enemies.
    /// </summary>
    private void OnCombatEnter()
    {
        // EnemyStates values used in this class: 0 out of combat, 1 in combat, 2 attacking, 4
        // dead.
        overseerSoundInstance.setParameterByName(name: "EnemyStates", 1);
        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            engagedEnemyCounter += 1;
        }
        RuntimeManager.StudioSystem.setParameterByName(name: "playerIsEngaged", value: engagedEnemyCounter);
    }

    private void OnCombatLeave()
    {
        overseerSoundInstance.setParameterByName(name: "EnemyStates", 0);
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter -= 1;
        }
        RuntimeManager.StudioSystem.setParameterByName(name: "playerIsEngaged", value: engagedEnemyCounter);
    }


    /************* Overseer attack sounds *************/
    void OnBowAttack()
    {
        overseerSoundInstance.setParameterByName(name: "Overseer_AttackTypes", 1);
        overseerSoundInstance.setParameterByName(name: "EnemyStates", 2);
    }

    /// <summary>
    /// The two checks are independent; any state other than Begin or Stomp changes nothing.
    /// </summary>
    void OnFmodAttackStart_RFoot()
    {
        if (enemyAnimationController.inquisitor_AttackState_RFoot == "Begin")
        {
            overseerSoundInstance.setParameterByName(name: "Overseer_AttackTypes", 3); // RFoot Attack CAST
            overseerSoundInstance.setParameterByName(name: "EnemyStates", 2);
            OnPresence();
        }

        if (enemyAnimationController.inquisitor_AttackState_RFoot == "Stomp")
        {
            overseerSoundInstance.setParameterByName(name: "Overseer_AttackTypes", 4); // RFoot Attack STOMP
            overseerSoundInstance.setParameterByName(name: "EnemyStates", 2);
        }
    }




    private void OnDamageReceived(S_Damage damage, float amount)
    {
        overseerSoundInstance.setParameterByName(name: "EnemyHitReceived", 1);
    }

    /// <summary>
    /// Decrements the same counter as OnCombatLeave; hasEnteredCombat keeps each enemy to one
    /// decrement if both fire.
    /// </summary>
    private void OnDeath()
    {
        overseerSoundInstance.setParameterByName(name: "EnemyStates", 4);
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter -= 1;
        }
        RuntimeManager.StudioSystem.setParameterByName(name: "playerIsEngaged", value: engagedEnemyCounter);
    }



    /// <summary>
    /// If this enemy was still engaged, the shared counter drops by one, but playerIsEngaged is not
    /// re-sent here; it updates on the next combat event from any Overseer.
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
