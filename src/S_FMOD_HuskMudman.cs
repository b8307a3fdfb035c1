/*
 * Gives one mudman enemy its FMOD sound: a looping event attached to the enemy while the player is
 * within range, plus one-shot movement events. The loop carries breath, combat and animation
 * states as parameters. Start locates the enemy's animation controller by reflection. It then
 * hooks the enemy's combat, movement, damage and death events and the controller's footstep,
 * presence, breath and animation events, and starts the distance poll. Movement one-shots share
 * one event reference and are told apart by MovementType: 0 footstep, 1 presence, 2 scuff. A
 * static count of engaged mudmen feeds the global playerIsEngaged parameter.
 */
using System.Collections;
using UnityEngine;
using CyroRia.Combat;
using CyroRia.Characters;
using System.Reflection;
using System;

public class S_FMOD_HuskMudman : MonoBehaviour
{
    [Header("Mudman Sound Cues")]
    public FMODUnity.EventReference mudmanSound;
    /// <summary>
    /// Loop handle, recreated on each entry into range and released on each exit.
    /// </summary>
    public FMOD.Studio.EventInstance mudmanSoundInstance;

    public FMODUnity.EventReference mudmanMovementSound;



    /// <summary>
    /// Milliseconds into the current hour, 0 to 3,599,999; oldTime keeps the value from the last
    /// footstep that played.
    /// </summary>
    private int currentTime;
    private int oldTime;

    /// <summary>
    /// Guards CheckDistance against starting the loop twice or releasing it twice.
    /// </summary>
    private bool isPlayingSound = false;

    private Coroutine updateDistanceRoutine;



    //======================================================================
    //Enemy Monobehaviour attached to this gameobject
    public S_Character_EnemyBase thisEnemy;

    //Finding and subscribing to a CyroRia event
    private S_AnimationController enemyAnimationController;

    private float enemySpeed;

    public float updateTick = 2f;
    public float distanceThreshold = 45f;
    S_Player_Character playerCharacter;
    public float distanceToPlayer;

    private bool hasEnteredCombat;

    /// <summary>
    /// Static, so every mudman shares one count; hasEnteredCombat lets each add at most one.
    /// </summary>
    private static int engagedEnemyCounter;

    [Header("Character speed footstep threshold: ")]
    public float speedThreshold = 0.2f;
    [Header("Minimum milliseconds between footsteps: ")]
    public int timeThreshhold = 300;
    /// <summary>
    /// Follows the movement and stationary events so scuffs play only on a change of state.
    /// </summary>
    bool isMoving;
    bool isAttacking;


    private void Start()
    {
        // Getting enemy component on this object
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        //Getting animation controller from the enemy in start, and adding listeners
        StartCoroutine(GetReferenceToEnemyBase());
    }


    /// <summary>
    /// Polls the enemy's non-public instance fields every half second until one of the controller
    /// type holds a non-null value. All listeners are added in that same pass, and the routine then
    /// ends.
    /// </summary>
    IEnumerator GetReferenceToEnemyBase()
    {
        while (enemyAnimationController == null)
        {
            FieldInfo[] thisEnemyFields = thisEnemy.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo field in thisEnemyFields)
            {
                if (field.FieldType == typeof(S_AnimationController))
                {
                    enemyAnimationController = (S_AnimationController)field.GetValue(thisEnemy);
                    if (enemyAnimationController != null)
                    {

                        //Subscribing to CyroRia event
                        thisEnemy.OnCombatEnter.AddListener(OnCombatEnter);
                        thisEnemy.OnCombatLeave.AddListener(OnCombatLeave);
                        thisEnemy.OnMovement.AddListener(OnMovement);
                        thisEnemy.OnStationary.AddListener(OnStationary);
                        thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
                        thisEnemy.OnDeath.AddListener(OnDeath);

                        //Subscribing to CyroRia animator event (Unity event)
                        enemyAnimationController.OnFmodFootstep.AddListener(OnFootstep);
                        enemyAnimationController.OnFmodPresence.AddListener(OnPresence);
                        enemyAnimationController.OnFmodBreath.AddListener(OnBreath);
                        enemyAnimationController.OnAnimationEvent.AddListener(OnAnimationEvent);

                        playerCharacter = S_Player_Character.instance;

                        // Needs playerCharacter, which is set just above, because both distance
                        // coroutines read its position.
                        StartCoroutine(CheckDistance());

                        yield break;
                    }

                }
            }

            yield return new WaitForSeconds(0.5f);
        }
    }


    /// <summary>
    /// Set after the first distance check; until then OnEnable leaves Start's routines alone.
    /// </summary>
    public bool firstStartedCoroutine;

    /// <summary>
    /// Each updateTick seconds, crossing inward starts the feed and the loop, and crossing outward
    /// stops the feed, then fades out and releases the loop.
    /// </summary>
    public IEnumerator CheckDistance()
    {
        while (true)
        {
            if (Vector3.Distance(transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                if (!isPlayingSound)
                {
                    updateDistanceRoutine = StartCoroutine(UpdateDistance());
                    startSound();

                    isPlayingSound = true;
                }

            }
            else
            {
                if (isPlayingSound)
                {
                    if (updateDistanceRoutine != null)
                        StopCoroutine(updateDistanceRoutine);
                    releaseSound();

                    isPlayingSound = false;
                }
            }

            firstStartedCoroutine = true;
            yield return new WaitForSeconds(updateTick);
        }
    }

    /// <summary>
    /// Refreshes distanceToPlayer every 0.05 seconds; the movement one-shots read it, so it stays
    /// unchanged while out of range.
    /// </summary>
    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            mudmanSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Unity halts coroutines when the GameObject is deactivated, so re-enabling restarts the poll,
    /// and the feed if the loop was playing.
    /// </summary>
    private void OnEnable()
    {
        if (firstStartedCoroutine)
        {
            StopAllCoroutines();
            if (isPlayingSound)
            {
                updateDistanceRoutine = StartCoroutine(UpdateDistance());
            }
            StartCoroutine(CheckDistance());
        }

    }

    public void startSound()
    {
        mudmanSoundInstance = FMODUnity.RuntimeManager.CreateInstance(mudmanSound);


        FMODUnity.RuntimeManager.AttachInstanceToGameObject(mudmanSoundInstance, transform, false);


        mudmanSoundInstance.start();
    }

    public void releaseSound()
    {
        mudmanSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        mudmanSoundInstance.release();
    }


    /// <summary>
    /// Scuffs on the change from stationary to moving only; repeated movement events just keep
    /// isMoving true.
    /// </summary>
    void OnMovement(float distance)
    {
        if (!isMoving && !isAttacking)
            OnScuff();

        isMoving = true;
    }
    /// <summary>
    /// Scuffs on the change from moving to stationary, the reverse of OnMovement.
    /// </summary>
    void OnStationary(float distance)
    {
        if (isMoving && !isAttacking)
            OnScuff();


        isMoving = false;
    }

    /// <summary>
    /// A footstep plays only while moving, faster than speedThreshold, and at least timeThreshhold
    /// milliseconds after the last played step.
    /// </summary>
    void OnFootstep()
    {
        enemySpeed = thisEnemy.Velocity.magnitude;
        // Example: 12:34.567 gives 34×60000 + 34×1000 + 567 = 2,074,567.
        currentTime = System.DateTime.Now.Minute * 60000 + System.DateTime.Now.Second * 1000 +
                         System.DateTime.Now.Millisecond;


        // Adding an hour before the modulo handles the wrap: oldTime 3,599,900 and currentTime 100
        // give (100 − 3,599,900 + 3,600,000) % 3,600,000 = 200, under 300, so the step is dropped.
        if (isMoving && (enemySpeed > speedThreshold) && ((currentTime - oldTime + 3600000) % 3600000 > timeThreshhold))
        {
            float footstepWeight = enemyAnimationController.footstepStrength;
            FMOD.Studio.EventInstance combatInstance;
            combatInstance = FMODUnity.RuntimeManager.CreateInstance(mudmanMovementSound);


            FMODUnity.RuntimeManager.AttachInstanceToGameObject(combatInstance, transform, false);

            combatInstance.setParameterByName("MovementType", 0);
            // Step weight comes from the controller at the moment the event fires.
            combatInstance.setParameterByName("EnemyFootstepStrength", footstepWeight);
            combatInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            combatInstance.start();
            combatInstance.release();

            // Updated only when a step plays, so dropped steps do not push the window forward.
            oldTime = currentTime;
        }

    }
    /// <summary>
    /// Public; also played by OnAttackStart_RFoot on a Begin state.
    /// </summary>
    public void OnPresence()
    {
        FMOD.Studio.EventInstance combatInstance;
        combatInstance = FMODUnity.RuntimeManager.CreateInstance(mudmanMovementSound);


        FMODUnity.RuntimeManager.AttachInstanceToGameObject(combatInstance, transform, false);

        combatInstance.setParameterByName("MovementType", 1f);
        combatInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        combatInstance.start();
        combatInstance.release();
    }

    void OnScuff()
    {
        FMOD.Studio.EventInstance combatInstance;
        combatInstance = FMODUnity.RuntimeManager.CreateInstance(mudmanMovementSound);


        FMODUnity.RuntimeManager.AttachInstanceToGameObject(combatInstance, transform, false);

        combatInstance.setParameterByName("MovementType", 2f);
        combatInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        combatInstance.start();
        combatInstance.release();
    }

    /// <summary>
    /// In sets 1 and Out sets 2; any other value leaves BreathState as it was.
    /// </summary>
    void OnBreath()
    {
        string breathType = enemyAnimationController.breathState;

        if (breathType == "In")
        {
            mudmanSoundInstance.setParameterByName("BreathState", 1f);
        }
        else if (breathType == "Out")
        {
            mudmanSoundInstance.setParameterByName("BreathState", 2f);
        }
    }

    /// <summary>
    /// Example: two mudmen enter combat, so playerIsEngaged becomes 2; a repeated enter from one
    /// leaves it at 2.
    /// </summary>
    void OnCombatEnter()
    {
        mudmanSoundInstance.setParameterByName("EnemyStates", 1f);

        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            engagedEnemyCounter += 1;
        }
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    void OnCombatLeave()
    {
        mudmanSoundInstance.setParameterByName("EnemyStates", 0f);

        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter -= 1;
        }
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Maps each known name to a value from 1 to 10; unknown names leave the previous value on the
    /// loop.
    /// </summary>
    void OnAnimationEvent()
    {
        string animEvent = enemyAnimationController.animationEvent;

        if (animEvent == "MudmanEmerge")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 1f);
        }
        else if (animEvent == "SingleAttack_Windup")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 2f);
        }

        else if (animEvent == "SingleAttack_Swing")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 3f);
        }

        else if (animEvent == "TwoHandedAttack_Windup")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 4f);
        }

        else if (animEvent == "TwoHandedAttack_Swing")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 5f);
        }

        else if (animEvent == "GroundAttack_Windup")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 6f);
        }

        else if (animEvent == "GroundAttack_Swing")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 7f);
        }

        else if (animEvent == "GroundAttack_Hit")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 8f);
        }

        else if (animEvent == "Buff_Windup")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 9f);
        }

        else if (animEvent == "Buff_Enabled")
        {
            mudmanSoundInstance.setParameterByName("MudmanAnimationEvents", 10f);
        }
    }

    /// <summary>
    /// Begin sets attack type 3 and also plays a presence one-shot; Stomp sets type 4; both set
    /// EnemyStates 2.
    /// </summary>
    void OnAttackStart_RFoot()
    {
        string enemyAttack = enemyAnimationController.inquisitor_AttackState_RFoot;

        if (enemyAttack == "Begin")
        {
            mudmanSoundInstance.setParameterByName("Herald_AttackTypes", 3f);
            mudmanSoundInstance.setParameterByName("EnemyStates", 2f);


            OnPresence();
        }

        if (enemyAttack == "Stomp")
        {
            mudmanSoundInstance.setParameterByName("Herald_AttackTypes", 4f);
            mudmanSoundInstance.setParameterByName("EnemyStates", 2f);
        }
    }
    void OnDamageReceived(S_Damage damage, float amount)
    {
        mudmanSoundInstance.setParameterByName("EnemyHitReceived", 1f);
    }
    /// <summary>
    /// EnemyStates 4 marks death; an engaged mudman leaves the count here even without a
    /// combat-leave event.
    /// </summary>
    void OnDeath()
    {
        mudmanSoundInstance.setParameterByName("EnemyStates", 4f);

        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter -= 1;
        }
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Fades and releases the loop and drops this enemy from the shared count if still engaged.
    /// </summary>
    private void OnDestroy()
    {
        releaseSound();
        if (hasEnteredCombat)
        {
            engagedEnemyCounter -= 1;
        }
        StopCoroutine(CheckDistance());
    }
}
