/*
 * Gives one husk raider enemy its FMOD sound: a looping event attached to the enemy while the
 * player is near, plus one-shot attack, jump and footstep events. Start finds the enemy's
 * animation controller by reflection and hooks the handlers to the enemy's combat, damage and
 * death events and to the controller's step, attack and jump events. A poll every updateTick
 * seconds starts or releases the loop, and a faster coroutine writes the player distance into it.
 * Combat handlers keep a static count of engaged raiders and publish it as the global
 * playerIsEngaged parameter.
 */
using System.Collections;
using UnityEngine;
using CyroRia.Combat;
using CyroRia.Characters;
using System.Reflection;
using System;

public class S_FMOD_HuskRaider : MonoBehaviour
{
    public FMODUnity.EventReference enemySound;
    /// <summary>
    /// Loop handle, valid from startSound until releaseSound; a new instance is made on each entry
    /// into range.
    /// </summary>
    public FMOD.Studio.EventInstance enemySoundInstance;

    public FMODUnity.EventReference enemyAttackSound;

    public FMODUnity.EventReference enemyFootstepSound;

    /// <summary>
    /// Keeps CheckDistance from creating the loop twice or releasing it twice.
    /// </summary>
    private bool isPlayingSound = false;

    private Coroutine updateDistanceRoutine;



    //======================================================================
    //Enemy Monobehaviour attached to this gameobject
    public S_Character_EnemyBase thisEnemy;

    //Finding and subscribing to a CyroRia event
    private S_AnimationController enemyAnimationController;

    public float updateTick = 2f;
    public float distanceThreshold = 45f;
    S_Player_Character playerCharacter;
    public float distanceToPlayer;

    /// <summary>
    /// Static, so all raiders share one count; hasEnteredCombat limits each to one contribution.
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
    /// Rechecks every half second until one of the enemy's non-public instance fields of the
    /// controller type is non-null. Listeners are attached once in that pass and the routine ends.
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

                        enemyAnimationController.OnJump.AddListener(OnJump);

                        playerCharacter = S_Player_Character.instance;

                        // Runs after playerCharacter is assigned, since the distance coroutines
                        // read its position.
                        StartCoroutine(CheckDistance());

                        yield break;
                    }

                }
            }

            yield return new WaitForSeconds(0.5f);
        }
    }


    /// <summary>
    /// Set after the first distance check, so OnEnable does not restart coroutines before the
    /// references exist.
    /// </summary>
    public bool firstStartedCoroutine;

    /// <summary>
    /// With the defaults, a raider at 40 units starts the loop and feed; on a later tick at 50
    /// units the feed stops and the loop fades out and is released.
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
    /// Updates distanceToPlayer every 0.05 seconds for the loop and for OnStep; the value goes
    /// stale while out of range.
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
        enemySoundInstance = FMODUnity.RuntimeManager.CreateInstance(enemySound);


        FMODUnity.RuntimeManager.AttachInstanceToGameObject(enemySoundInstance, transform, false);


        enemySoundInstance.start();
    }

    public void releaseSound()
    {
        // ALLOWFADEOUT lets the event finish its fade; release frees the instance once it has
        // stopped.
        enemySoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        enemySoundInstance.release();
    }

    /// <summary>
    /// Example: three raiders enter combat, so playerIsEngaged is 3; one leaves, so it is 2.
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

    /// <summary>
    /// Builds a one-shot from the controller's attack name and releases it right after starting, so
    /// FMOD frees it when playback ends.
    /// </summary>
    void OnAttack()
    {
        string enemyAttack = enemyAnimationController.fmodGenericAttackType;

        FMOD.Studio.EventInstance combatInstance;
        combatInstance = FMODUnity.RuntimeManager.CreateInstance(enemyAttackSound);

        FMODUnity.RuntimeManager.AttachInstanceToGameObject(combatInstance, transform, false);


        // Weapon and phase are chosen independently: a name containing both AxeThrow and Hit gives
        // type 2 and phase 2. Names matching neither keep the event defaults.
        if (enemyAttack.Contains("MaceAttack"))
        {
            combatInstance.setParameterByName("HuskRaider_AttackType", 1f);
        }
        else if (enemyAttack.Contains("AxeThrow"))
        {
            combatInstance.setParameterByName("HuskRaider_AttackType", 2f);
        }

        if (enemyAttack.Contains("Begin"))
        {
            combatInstance.setParameterByName("Enemy_AttackPhase", 1f);
        }
        else if (enemyAttack.Contains("Hit"))
        {
            combatInstance.setParameterByName("Enemy_AttackPhase", 2f);
        }

        combatInstance.start();
        combatInstance.release();
    }

    /// <summary>
    /// Plays the same parameter pair as a mace attack's Begin phase: type 1, phase 1.
    /// </summary>
    public void OnJump()
    {
        FMOD.Studio.EventInstance combatInstance;
        combatInstance = FMODUnity.RuntimeManager.CreateInstance(enemyAttackSound);

        FMODUnity.RuntimeManager.AttachInstanceToGameObject(combatInstance, transform, false);

        combatInstance.setParameterByName("HuskRaider_AttackType", 1f);
        combatInstance.setParameterByName("Enemy_AttackPhase", 1f);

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
    /// EnemyStates 4 marks death; an engaged raider leaves the count here without needing a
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
    /// One-shot footstep using the last distance sampled by UpdateDistance.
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
    /// Fades and releases the loop and removes this raider from the shared count if still engaged.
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
