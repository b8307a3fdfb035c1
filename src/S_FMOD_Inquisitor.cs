/*
 * Plays the FMOD audio for one Inquisitor enemy. It finds the enemy's animation controller by
 * reflection, then subscribes to the enemy's combat, movement, damage and death events and to the
 * controller's animation cues. While the player is within distanceThreshold, one looping base
 * event runs and receives the distance every 0.05 s. Footsteps, scuffs and presence play as short
 * one-shots of the movement event, and the callbacks change parameters on the base instance. A
 * counter shared by all Inquisitors sets the global playerIsEngaged parameter.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using System.Collections;
using System.Reflection;

using CyroRia.Characters;
using CyroRia.Combat;

public class S_FMOD_Inquisitor : MonoBehaviour
{
    // =================
    // SOUNDS
    // =================

    [Header("Inquisitor Sound Cue")]
    [SerializeField] public EventReference inquisitorSound;
    /// <summary>
    /// Looping base event. startSound creates it, releaseSound stops and frees it, and the breath,
    /// state, attack and hit callbacks write their parameters to it.
    /// </summary>
    public EventInstance inquisitorSoundInstance;

    [Header("Inquisitor Footstep Cue")]
    [SerializeField] public EventReference inquisitorMovementSound;

    //-------------------

    public float updateTick = 2f;
    public float distanceThreshold = 45f;

    //------------------
    private int currentTime;
    private int oldTime;
    public bool isPlayingSound;

    [Header("Character speed footstep threshold: ")]
    public float speedThreshold = 0.2f;

    [Header("Minimum milliseconds between footsteps: ")]
    public int timeThreshhold = 300;

    //-------------------

    public CyroRia.Characters.S_Character_EnemyBase thisEnemy;
    private S_AnimationController enemyAnimationController;

    private float enemySpeed;

    private S_Player_Character playerCharacter;
    public float distanceToPlayer;

    private bool hasEnteredCombat = false;
    /// <summary>
    /// Static, so one count is shared by every Inquisitor. Each instance adds at most one, guarded
    /// by hasEnteredCombat.
    /// </summary>
    private static int engagedEnemyCounter;

    private bool isMoving = false;
    private bool isAttacking = false;

    public bool shouldPrint = false;

    /// <summary>
    /// Set after the first pass of CheckDistance. OnEnable uses it to tell a re-enable, which must
    /// restart the loops, from the first enable, which runs before Start has found the controller.
    /// </summary>
    public bool firstStartedCoroutine = false;

    private Coroutine updateDistanceCoroutine;

    // =================
    //  Start: initial subscriptions to events. 
    // =================
    void Start()
    {
        thisEnemy = GetComponent<CyroRia.Characters.S_Character_EnemyBase>();
        StartCoroutine(GetReferenceToEnemyBase());

    }

    /// <summary>
    /// Retries every 0.5 s until a non-null animation controller is found. It then subscribes every
    /// listener exactly once and starts distance polling. If the enemy never holds a controller, it
    /// keeps retrying.
    /// </summary>
    IEnumerator GetReferenceToEnemyBase()
    {
        while (enemyAnimationController == null)
        {
            // Scans the non-public instance fields of the enemy's runtime type and takes the first
            // S_AnimationController field whose value is not null.
            var fields = thisEnemy.GetType().GetFields( BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (var field in fields)
            {
                if (field.FieldType == typeof(S_AnimationController))
                {
                    enemyAnimationController = (S_AnimationController)field.GetValue(thisEnemy);

                    if (enemyAnimationController != null)
                    {
                        thisEnemy.OnCombatEnter.AddListener(OnCombatEnter);
                        thisEnemy.OnCombatLeave.AddListener(OnCombatLeave);

                        thisEnemy.OnMovement.AddListener(OnMovement);
                        thisEnemy.OnStationary.AddListener(OnStationary);

                        thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);

                        thisEnemy.OnDeath.AddListener(OnDeath);

                        enemyAnimationController.OnFmodFootstep.AddListener(OnFmodFootstep);
                        enemyAnimationController.OnFmodPresence.AddListener(OnFmodPresence);
                        enemyAnimationController.OnFmodBreath.AddListener(OnFmodBreath);

                        enemyAnimationController.OnFmodAttackSword.AddListener(OnFmodAttackSword);
                        enemyAnimationController.OnFmodAttackStart_RFoot.AddListener(OnFmodAttackStart_RFoot);

                        // The player reference must be set before CheckDistance starts, because
                        // both polling loops read its position on every pass.
                        playerCharacter = S_Player_Character.instance;

                        StartCoroutine(CheckDistance());
                        yield break;
                    }
                }
            }
            // Wait before retrying to get reference.
            yield return new WaitForSeconds(0.5f);
        }
    }

    public IEnumerator CheckDistance()
    {
        while (true)
        {

            // Example with the default threshold of 45. At 50 nothing happens and at 40 the sound
            // starts. At 44 it keeps playing, and at 46 it fades out and is released.
            if (Vector3.Distance(this.transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                // isPlayingSound keeps at most one base instance and one UpdateDistance loop
                // alive, however many ticks pass inside the radius.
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

    /// <summary>
    /// Every 0.05 s, pushes the player distance to the base instance and stores it in
    /// distanceToPlayer, which the one-shot movement events copy. While the player is out of range,
    /// the field keeps its last value.
    /// </summary>
    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(this.transform.position, playerCharacter.transform.position);
            inquisitorSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            yield return new WaitForSeconds(0.05f);
        }
    }

    void OnEnable()
    {

        // Deactivating the GameObject stops its coroutines, so on re-enable the loops are started
        // again. The distance updater restarts only if the base sound was playing.
        if (firstStartedCoroutine)
        {
            // Any loops still running are stopped before the restart, and the distance updater
            // resumes while the sound is playing.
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
        // Each call overwrites the stored handle. CheckDistance calls it only while isPlayingSound
        // is false, so a running instance is not lost.
        inquisitorSoundInstance = RuntimeManager.CreateInstance(inquisitorSound);
        RuntimeManager.AttachInstanceToGameObject(inquisitorSoundInstance, transform);
        inquisitorSoundInstance.start();
    }
    public void releaseSound()
    {
        inquisitorSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        inquisitorSoundInstance.release();
    }

    // =================
    // MOVEMENT EVENTS 
    // =================

    void OnMovement(float distance)
    {

        // A scuff plays only when the state changes: on the first movement after standing still
        // and on the first stop after moving. Repeated calls of the same kind stay silent.
        if (!isMoving && !isAttacking)
        {
            OnFmodScuff();
        }

        isMoving = true;

    }

    void OnStationary(float distance)
    {
        if (isMoving && !isAttacking)
        {
            OnFmodScuff();
        }

        isMoving = false;

    }

    // FOOTSTEP MAIN EVENT 

    void OnFmodFootstep()
    {
        enemySpeed = thisEnemy.Velocity.magnitude;
        // Milliseconds since the start of the current hour, from 0 to 3,599,999. The hour itself
        // is dropped, so gaps are measured modulo one hour.
        currentTime = System.DateTime.Now.Minute * 60000 + System.DateTime.Now.Second * 1000 + System.DateTime.Now.Millisecond;

        // Adding an hour before the modulo keeps the gap positive across the hour boundary. Old
        // 3,599,900 and current 200 give -3,599,700, and adding 3,600,000 gives 300. That is not
        // above the threshold of 300, so no step plays.
        if (isMoving && enemySpeed > speedThreshold && (currentTime - oldTime + 3600000) % 3600000 > timeThreshhold)
        {
            // Plays moving footsteps
            float footstepStrength = enemyAnimationController.footstepStrength;
            EventInstance inquisitorMovementSoundInstance = RuntimeManager.CreateInstance(inquisitorMovementSound);
            RuntimeManager.AttachInstanceToGameObject(inquisitorMovementSoundInstance, transform);
            inquisitorMovementSoundInstance.setParameterByName("MovementType", 0);
            inquisitorMovementSoundInstance.setParameterByName("EnemyFootstepStrength", footstepStrength);
            inquisitorMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            inquisitorMovementSoundInstance.start();
            // Releasing right after start lets FMOD free the one-shot once it finishes playing.
            inquisitorMovementSoundInstance.release();

            oldTime = currentTime;
        }
    }

    public void OnFmodPresence()
    {
        EventInstance inquisitorMovementSoundInstance = RuntimeManager.CreateInstance(inquisitorMovementSound);
        RuntimeManager.AttachInstanceToGameObject(inquisitorMovementSoundInstance, transform);
        inquisitorMovementSoundInstance.setParameterByName("MovementType", 1);
        

        inquisitorMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        inquisitorMovementSoundInstance.start();
        inquisitorMovementSoundInstance.release();

    }
    void OnFmodScuff()
    {
        EventInstance inquisitorMovementSoundInstance = RuntimeManager.CreateInstance(inquisitorMovementSound);
        RuntimeManager.AttachInstanceToGameObject(inquisitorMovementSoundInstance, transform);
        inquisitorMovementSoundInstance.setParameterByName("MovementType", 2);

        inquisitorMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        inquisitorMovementSoundInstance.start();
        inquisitorMovementSoundInstance.release();
    }

    void OnFmodBreath()
    {

        string cue = enemyAnimationController.breathState;

        // Only the strings In and Out change BreathState, to 1 and 2. Any other cue leaves the
        // parameter as it was.
        if (cue == "In")
        {
            inquisitorSoundInstance.setParameterByName("BreathState", 1);
        }

        if (cue == "Out")
        {

            inquisitorSoundInstance.setParameterByName("BreathState", 2);
        }

    }

    void OnCombatEnter()
    {
        inquisitorSoundInstance.setParameterByName("EnemyStates", 1);
        // This counter is shared by all Inquisitors. playerIsEngaged receives the count of engaged
        // ones.
        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            // Example: Inquisitors A and B enter combat, so the count is 2. A enters again and it
            // stays 2. A leaves and it becomes 1.
            engagedEnemyCounter++;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);

    }

    void OnCombatLeave()
    {
        inquisitorSoundInstance.setParameterByName("EnemyStates", 0);
        // The flag keeps a leave without a prior enter, or a second leave, from lowering the
        // shared count.
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    void OnFmodAttackSword()
    {
        // Swing sounds
        string cue = enemyAnimationController.attackSwordAnimationPhase;

        // Only the three named phases act, and SwingStart also fires a presence one-shot. Any
        // other cue string changes nothing.
        if (cue == "GruntStart")
        {
            inquisitorSoundInstance.setParameterByName("AttackPhase", 1);
            inquisitorSoundInstance.setParameterByName("Inquisitor_AttackTypes", 0);
            inquisitorSoundInstance.setParameterByName("EnemyStates", 2);
        }

        else if (cue == "GruntEnd")
        {
            inquisitorSoundInstance.setParameterByName("AttackPhase", 2);
        }

        else if (cue == "SwingStart")
        {
            inquisitorSoundInstance.setParameterByName("AttackPhase", 3);
            OnFmodPresence();
        }
    }

    void OnFmodAttackStart_RFoot()
    {
        string cue = enemyAnimationController.inquisitor_AttackState_RFoot;

        if (cue == "Begin")
        {
            inquisitorSoundInstance.setParameterByName("Inquisitor_AttackTypes", 3);
            inquisitorSoundInstance.setParameterByName("EnemyStates", 2);

            OnFmodPresence();
        }

        if (cue == "Stomp")
        {
            inquisitorSoundInstance.setParameterByName("Inquisitor_AttackTypes", 4);
            inquisitorSoundInstance.setParameterByName("EnemyStates", 2);
        }

    }

    void OnDamageReceived(S_Damage damage, float amount)
    {
        // Set to 1 on every hit, and this class never sets it back.
        inquisitorSoundInstance.setParameterByName("EnemyHitReceived", 1);
    }

    void OnDeath()
    {
        inquisitorSoundInstance.setParameterByName("EnemyStates", 4);

        // Death decrements the same counter as combat leave, once per engaged enemy.
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    void OnDestroy()
    {
        // For an enemy that is still engaged, the counter is decremented but playerIsEngaged is
        // not pushed here. The next enter, leave or death of any Inquisitor writes the new count.
        releaseSound();
        if (hasEnteredCombat)
        {
            engagedEnemyCounter--;
        }
    }

}
