/*
 * Plays the FMOD audio for one Justiciar enemy. It finds the enemy's animation controller by
 * reflection and subscribes to combat, movement, damage and death events and to animation cues.
 * Within distanceThreshold it runs two looping events, a base event and a continual projectile
 * event, which start, stop and receive distance together. Movement cues fire one-shots of the
 * movement event, and attack, breath and hit callbacks set parameters on the base instance. A
 * static counter shared by all Justiciars drives the global playerIsEngaged parameter.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using System.Collections;
using System.Reflection;

using CyroRia.Characters;
using CyroRia.Combat;

public class S_FMOD_Justiciar : MonoBehaviour
{
    // =================
    // SOUNDS
    // =================

    [Header("Justiciar Sound Cues")]
    public EventReference justiciarSound;
    /// <summary>
    /// Base looping instance. The breath, state, attack and hit callbacks write to it.
    /// </summary>
    public EventInstance justiciarSoundInstance;

    public EventReference justiciarMovementSound;

    public EventReference projectileContinualSound;
    /// <summary>
    /// Second looping instance, created, given distance and released in step with the base
    /// instance.
    /// </summary>
    public EventInstance projectileContinualSoundInstance;

    //-------------------

    [Header("Miscelaneous")]
    public float updateTick = 2f;
    public float distanceThreshold = 45f;

    //------------------
    private int currentTime;
    private int oldTime;
    bool isPlayingSound;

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
    /// Static, so every Justiciar shares one count. Each instance adds at most one, tracked by
    /// hasEnteredCombat.
    /// </summary>
    private static int engagedEnemyCounter;

    private bool isMoving = false;
    private bool isAttacking = false;

    /// <summary>
    /// Becomes true after the first CheckDistance pass. OnEnable relies on it to restart the loops
    /// only on a re-enable, not on the enable that precedes Start.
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
    /// Polls every 0.5 s until the enemy holds a non-null animation controller, then subscribes
    /// each listener once and starts distance polling. Without a controller it keeps polling.
    /// </summary>
    IEnumerator GetReferenceToEnemyBase()
    {
        while (enemyAnimationController == null)
        {
            // Only non-public instance fields of the runtime type are searched. The first
            // S_AnimationController field holding a non-null value is used.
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

                        enemyAnimationController.OnFmodProjectileThrow.AddListener(OnLightningBombThrow);
                        enemyAnimationController.OnFmodAttackStart_RFoot.AddListener(OnFmodAttackStart_RFoot);

                        // Taken before CheckDistance starts, because both loops dereference the
                        // player's transform on every pass.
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
            // With the default 45, the sounds start at distance 40, keep playing at 44 and are
            // released at 46. Distance is sampled once per updateTick.
            if (Vector3.Distance(this.transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                // The flag ensures only one pair of looping instances and one UpdateDistance loop
                // exist while in range.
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
    /// Runs every 0.05 s while in range, updating both looping instances and distanceToPlayer,
    /// which the one-shots copy. Out of range, the field keeps its last value.
    /// </summary>
    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(this.transform.position, playerCharacter.transform.position);
            justiciarSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            projectileContinualSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            yield return new WaitForSeconds(0.05f);
        }
    }

    void OnEnable()
    {
        // Deactivating the GameObject stops its coroutines, so a re-enable starts the loops again,
        // including the distance updater if the sounds were playing.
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

    /// <summary>
    /// Overwrites both stored handles. CheckDistance calls it only while isPlayingSound is false.
    /// </summary>
    public void startSound()
    {
        justiciarSoundInstance = RuntimeManager.CreateInstance(justiciarSound);
        RuntimeManager.AttachInstanceToGameObject(justiciarSoundInstance, transform);

        justiciarSoundInstance.start();

        projectileContinualSoundInstance = RuntimeManager.CreateInstance(projectileContinualSound);
        RuntimeManager.AttachInstanceToGameObject(projectileContinualSoundInstance, transform);

        projectileContinualSoundInstance.start();

    }
    public void releaseSound()
    {
        justiciarSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        justiciarSoundInstance.release();
        projectileContinualSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        projectileContinualSoundInstance.release();

    }

    // =================
    // MOVEMENT EVENTS 
    // =================

    void OnMovement(float distance)
    {

        // Scuffs mark only the switch between moving and standing still. A second OnMovement while
        // already moving plays nothing.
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
        // Milliseconds into the current hour, from 0 to 3,599,999. Hours are ignored.
        currentTime = System.DateTime.Now.Minute * 60000 + System.DateTime.Now.Second * 1000 + System.DateTime.Now.Millisecond;

        int elapsed = currentTime - oldTime;
        // Corrects a gap that crosses the hour. Old 3,599,900 and current 200 give -3,599,700,
        // which becomes 300. With the default threshold of 300 that step is still rejected,
        // because the test is strictly greater.
        if (elapsed < 0)
        {
            elapsed += 3600000;
        }
        if (isMoving && enemySpeed > speedThreshold && elapsed > timeThreshhold)
        {
            // Plays moving footsteps
            float footstepStrength = enemyAnimationController.footstepStrength;
            EventInstance justiciarMovementSoundInstance = RuntimeManager.CreateInstance(justiciarMovementSound);
            RuntimeManager.AttachInstanceToGameObject(justiciarMovementSoundInstance, transform);
            justiciarMovementSoundInstance.setParameterByName("MovementType", 0);
            justiciarMovementSoundInstance.setParameterByName("EnemyFootstepStrength", footstepStrength);

            justiciarMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            justiciarMovementSoundInstance.start();
            // Released immediately after start, so FMOD frees the one-shot when it finishes.
            justiciarMovementSoundInstance.release();

            // Updated only when a step plays, so rejected cues do not push the next allowed step
            // further away.
            oldTime = currentTime;
        }
    }

    public void OnFmodPresence()
    {
        EventInstance justiciarMovementSoundInstance = RuntimeManager.CreateInstance(justiciarMovementSound);
        RuntimeManager.AttachInstanceToGameObject(justiciarMovementSoundInstance, transform);
        justiciarMovementSoundInstance.setParameterByName("MovementType", 1);

        justiciarMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        justiciarMovementSoundInstance.start();
        justiciarMovementSoundInstance.release();

    }
    void OnFmodScuff()
    {
        EventInstance justiciarMovementSoundInstance = RuntimeManager.CreateInstance(justiciarMovementSound);
        RuntimeManager.AttachInstanceToGameObject(justiciarMovementSoundInstance, transform);
        justiciarMovementSoundInstance.setParameterByName("MovementType", 2);

        justiciarMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        justiciarMovementSoundInstance.start();
        justiciarMovementSoundInstance.release();
    }
    void OnFmodBreath()
    {
        string cue = enemyAnimationController.breathState;

        // Only In and Out map to BreathState 1 and 2. Other cue values leave it unchanged.
        if (cue == "In")
        {
            justiciarSoundInstance.setParameterByName("BreathState", 1);
        }
        if (cue == "Out")
        {
            justiciarSoundInstance.setParameterByName("BreathState", 2);
        }
    }

    void OnCombatEnter()
    {
        justiciarSoundInstance.setParameterByName("EnemyStates", 1);
        // This counter is shared by all Justiciars. playerIsEngaged receives the count of engaged
        // ones.
        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            // Example: two Justiciars enter combat, giving a count of 2. A repeated enter by
            // either keeps it at 2, because the flag is already set.
            engagedEnemyCounter++;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);

    }

    void OnCombatLeave()
    {
        justiciarSoundInstance.setParameterByName("EnemyStates", 0);
        // Decrements only if this instance had counted itself, so a stray or repeated leave cannot
        // lower the shared count.
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Projectile-throw cue from the animation controller. It sets attack type 1 and the attacking
    /// state on the base instance and fires no one-shot.
    /// </summary>
    void OnLightningBombThrow()
    {
        justiciarSoundInstance.setParameterByName("Justiciar_AttackTypes", 1);
        justiciarSoundInstance.setParameterByName("EnemyStates", 2);
    }

    void OnFmodAttackStart_RFoot()
    {
        // Reads the same right-foot attack field the Inquisitor script reads. Begin and Stomp set
        // attack types 3 and 4, and only Begin fires a presence one-shot.
        string cue = enemyAnimationController.inquisitor_AttackState_RFoot;

        if (cue == "Begin")
        {
            justiciarSoundInstance.setParameterByName("Justiciar_AttackTypes", 3);
            justiciarSoundInstance.setParameterByName("EnemyStates", 2);
            OnFmodPresence();
        }

        if (cue == "Stomp")
        {
            justiciarSoundInstance.setParameterByName("Justiciar_AttackTypes", 4);
            justiciarSoundInstance.setParameterByName("EnemyStates", 2);
        }
    }

    void OnDamageReceived(S_Damage damage, float amount)
    {
        justiciarSoundInstance.setParameterByName("EnemyHitReceived", 1);
    }

    void OnDeath()
    {
        justiciarSoundInstance.setParameterByName("EnemyStates", 4);

        // After a combat leave the flag is already false, so death does not decrement a second
        // time.
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    void OnDestroy()
    {
        // If the enemy is still engaged, the shared count is lowered here, but playerIsEngaged is
        // not rewritten until another Justiciar enters, leaves or dies.
        releaseSound();
        if (hasEnteredCombat)
        {
            engagedEnemyCounter--;
        }
        StopCoroutine(CheckDistance());
    }

}
