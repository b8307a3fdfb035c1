/*
 * Gives one husk beggar enemy its FMOD sound: a looping event attached to the enemy while the
 * player is near, plus one-shot events for its attacks and footsteps. Start finds the enemy's
 * animation controller by reflection. It then hooks the handlers to the enemy's combat, damage and
 * death events and to the controller's step and attack events, and starts the distance poll. The
 * poll starts and releases the loop, and a faster coroutine feeds it the player distance. Combat
 * handlers keep a count of engaged beggars and push it to the global playerIsEngaged parameter.
 */
using System.Collections;
using UnityEngine;
using CyroRia.Combat;
using CyroRia.Characters;
using System.Reflection;
using System;

public class S_FMOD_HuskBeggar : MonoBehaviour
{
    public FMODUnity.EventReference enemySound;
    /// <summary>
    /// Handle of the looping event, recreated by startSound on each entry into range and released
    /// on each exit.
    /// </summary>
    public FMOD.Studio.EventInstance enemySoundInstance;

    public FMODUnity.EventReference enemyAttackSound;

    public FMODUnity.EventReference enemyFootstepSound;

    /// <summary>
    /// True while the loop exists; keeps CheckDistance from starting a second instance or releasing
    /// one twice.
    /// </summary>
    private bool isPlayingSound = false;

    private Coroutine updateDistanceRoutine;



    //======================================================================
    //Enemy Monobehaviour attached to this gameobject
    public S_Character_EnemyBase thisEnemy;

    //Finding and subscribing to a CyroRia event
    private S_AnimationController enemyAnimationController;

    public float updateTick = 2f;
    /// <summary>
    /// Strict test, so at exactly 45 units the enemy counts as out of range.
    /// </summary>
    public float distanceThreshold = 45f;
    S_Player_Character playerCharacter;
    public float distanceToPlayer;

    /// <summary>
    /// Static, so one count is shared by every beggar; hasEnteredCombat lets each instance add at
    /// most one.
    /// </summary>
    private static int engagedEnemyCounter;
    private bool hasEnteredCombat;


    private void Start()
    {
        // Getting enemy component on this object
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        //Getting animation controller from the enemy in start, and adding listeners
        StartCoroutine(GetReferenceToEnemyBase());
    }

    /// <summary>
    /// Retries every half second until one of the enemy's non-public instance fields of the
    /// controller type holds a non-null value. Listeners are added once, in the pass that finds it,
    /// and the routine then ends.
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
                        thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
                        thisEnemy.OnDeath.AddListener(OnDeath);


                        //Subscribing to CyroRia animator event (Unity event)
                        enemyAnimationController.OnStep.AddListener(OnStep);
                        enemyAnimationController.OnFmodGenericAttack.AddListener(OnAttack);

                        playerCharacter = S_Player_Character.instance;

                        // Started only after playerCharacter is set, because both distance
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
    /// Set after CheckDistance's first pass, so OnEnable restarts coroutines only once the
    /// references they need exist.
    /// </summary>
    public bool firstStartedCoroutine;

    /// <summary>
    /// Checked every updateTick seconds. Example with defaults: at 40 units the feed and loop
    /// start; at 50 units on a later tick the feed stops and the loop fades out and is released.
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
    /// Every 0.05 seconds writes the distance to the loop and to distanceToPlayer, which OnStep
    /// also reads.
    /// </summary>
    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            enemySoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Unity halts coroutines when the GameObject is deactivated, so re-enabling restarts the poll,
    /// and the feed if the loop was still playing.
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
        enemySoundInstance = FMODUnity.RuntimeManager.CreateInstance(enemySound);


        FMODUnity.RuntimeManager.AttachInstanceToGameObject(enemySoundInstance, transform, false);


        enemySoundInstance.start();
    }

    public void releaseSound()
    {
        enemySoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        enemySoundInstance.release();
    }

    /// <summary>
    /// Example: two beggars enter combat, so playerIsEngaged becomes 2; a repeated enter from
    /// either leaves it at 2.
    /// </summary>
    void OnCombatEnter()
    {
        enemySoundInstance.setParameterByName("EnemyStates", 1f);

        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            engagedEnemyCounter += 1;
        }
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    void OnCombatLeave()
    {
        enemySoundInstance.setParameterByName("EnemyStates", 0f);

        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter -= 1;
        }
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    void OnAttack()
    {
        string enemyAttack = enemyAnimationController.fmodGenericAttackType;

        FMOD.Studio.EventInstance combatInstance;
        combatInstance = FMODUnity.RuntimeManager.CreateInstance(enemyAttackSound);

        FMODUnity.RuntimeManager.AttachInstanceToGameObject(combatInstance, transform, false);


        // An exact match gives type 1; any name containing RunJumpAttack gives type 2 plus a phase
        // from Begin or Hit. Other names play with the event's default parameters.
        if (enemyAttack == "DaggerThrow_Begin")
        {
            combatInstance.setParameterByName("HuskBeggar_AttackType", 1f);
        }
        else if (enemyAttack.Contains("RunJumpAttack"))
        {
            combatInstance.setParameterByName("HuskBeggar_AttackType", 2f);

            if (enemyAttack.Contains("Begin"))
            {
                combatInstance.setParameterByName("Enemy_AttackPhase", 1f);
            }
            else if (enemyAttack.Contains("Hit"))
            {
                combatInstance.setParameterByName("Enemy_AttackPhase", 2f);
            }


        }

        // Released right after starting, so FMOD frees the one-shot when it finishes.
        combatInstance.start();
        combatInstance.release();
    }
    void OnDamageReceived(S_Damage damage, float amount)
    {
        // Setting 1 and then 0 on the next frame pulses the parameter, so every hit can trigger it again.
        enemySoundInstance.setParameterByName("EnemyHitReceived", 1f);
        StartCoroutine(ResetHitReceived());
    }

    private IEnumerator ResetHitReceived()
    {
        yield return null;
        enemySoundInstance.setParameterByName("EnemyHitReceived", 0f);
    }
    /// <summary>
    /// EnemyStates 4 marks death; an engaged enemy leaves the count here even without a
    /// combat-leave event.
    /// </summary>
    void OnDeath()
    {
        enemySoundInstance.setParameterByName("EnemyStates", 4f);

        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter -= 1;
        }
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Carries the last sampled distance, which is not refreshed while the enemy is out of range.
    /// </summary>
    void OnStep()
    {
        FMOD.Studio.EventInstance combatInstance;
        combatInstance = FMODUnity.RuntimeManager.CreateInstance(enemyFootstepSound);

        FMODUnity.RuntimeManager.AttachInstanceToGameObject(combatInstance, transform, false);


        combatInstance.setParameterByName("distanceToPlayer", distanceToPlayer);


        combatInstance.start();
        combatInstance.release();
    }

    /// <summary>
    /// Fades and releases the loop and drops this enemy from the shared count if it was still
    /// engaged.
    /// </summary>
    private void OnDestroy()
    {
        releaseSound();
        if (hasEnteredCombat)
        {
            engagedEnemyCounter -= 1;
        }
    }

}
