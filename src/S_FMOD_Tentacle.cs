/*
 * Drives a per-tentacle FMOD event from its enemy's state and the player's distance. Start polls
 * the enemy every 0.5 s by reflection until a non-public S_AnimationController field holds a
 * value, then subscribes to combat, damage, death and animation events and starts a range loop.
 * Every updateTick seconds, that loop creates and starts the event when the player is within
 * distanceThreshold, and stops and releases it when the player is outside. While the event plays,
 * a faster loop feeds the live distance into it. Combat handlers keep a static count of engaged
 * tentacles and publish it as a global FMOD parameter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_Tentacle : MonoBehaviour
{
    [Header("Eldrich Tentacle Sound Cues")]
    [SerializeField] public EventReference tentacleSound;
    public EventInstance tentacleSoundInstance;
    /// <summary>
    /// True between startSound and releaseSound; CheckDistance uses it so that each approach
    /// creates only one instance.
    /// </summary>
    bool isPlayingSound;
    public S_Character_EnemyBase thisEnemy;
    S_AnimationController enemyAnimationController;
    /// <summary>
    /// Seconds between range checks in CheckDistance; the live distance parameter updates every
    /// 0.05 s regardless.
    /// </summary>
    public float updateTick = 2f;
    /// <summary>
    /// Range in world units; with the defaults, a player at 40 units starts the sound, and at 50
    /// units stops it on the next 2 s tick.
    /// </summary>
    public float distanceThreshold = 45f;
    float enemySpeed;
    S_Player_Character playerCharacter;
    public float distanceToPlayer;
    /// <summary>
    /// Shared by every instance of this class and never reset here, only incremented and
    /// decremented.
    /// </summary>
    static int engagedEnemyCounter;
    /// <summary>
    /// Marks whether this tentacle is counted in engagedEnemyCounter, so entering or leaving
    /// changes the count at most once each.
    /// </summary>
    bool hasEnteredCombat;
    /// <summary>
    /// Handle to the running UpdateDistanceToPlayer loop, kept so CheckDistance can stop that exact
    /// coroutine when the player leaves range.
    /// </summary>
    Coroutine distanceUpdateRoutine;

    private void Start()
    {
        // Replaces any inspector-assigned value with the enemy component on this same object.
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        StartCoroutine(GetReferenceToEnemyBase());
    }

    /// <summary>
    /// Scans thisEnemy's non-public instance and static fields for one typed S_AnimationController
    /// and reads its value; if none holds a value yet, it waits 0.5 s and scans again, with no
    /// limit. Subscriptions and the range loop start once, on the first non-null hit.
    /// </summary>
    IEnumerator GetReferenceToEnemyBase()
    {
        while(enemyAnimationController == null)
        {
            FieldInfo[] fields = thisEnemy.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            foreach (FieldInfo field in fields)
            {
                if (field.FieldType == typeof(S_AnimationController))
                {
                    enemyAnimationController = (S_AnimationController)field.GetValue(thisEnemy);
                    if (enemyAnimationController != null)
                    {
                        thisEnemy.OnCombatEnter.AddListener(OnCombatEnter);
                        thisEnemy.OnCombatLeave.AddListener(OnCombatLeave);
                        thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
                        thisEnemy.OnDeath.AddListener(OnDeath);
                        // Subscribes through the public AnimationController property, while
                        // OnAnimationEvent reads the string from the reflected field value.
                        thisEnemy.AnimationController.OnAnimationEvent.AddListener(OnAnimationEvent);
                        // Taken once here and reused by both distance loops.
                        playerCharacter = S_Player_Character.instance;
                        StartCoroutine(CheckDistance());
                        yield break;
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    public IEnumerator CheckDistance()
    {
        while (true)
        {
            if (Vector3.Distance(transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                if (!isPlayingSound)
                {
                    startSound();
                    distanceUpdateRoutine = StartCoroutine(UpdateDistanceToPlayer());
                }
            }
            else if (isPlayingSound)
            {
                // Ends the distance-parameter loop along with the instance; the next approach
                // creates a new instance.
                releaseSound();
                if (distanceUpdateRoutine != null)
                {
                    StopCoroutine(distanceUpdateRoutine);
                    distanceUpdateRoutine = null;
                }
            }
            yield return new WaitForSeconds(updateTick);
        }
    }

    /// <summary>
    /// Pushes the current distance into the event's distanceToPlayer parameter every 0.05 s, about
    /// 20 times a second, until CheckDistance stops it.
    /// </summary>
    public IEnumerator UpdateDistanceToPlayer()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
            tentacleSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Creates a fresh instance on each call and overwrites the field, so CheckDistance calls it
    /// only while isPlayingSound is false.
    /// </summary>
    public void startSound()
    {
        tentacleSoundInstance = RuntimeManager.CreateInstance(tentacleSound);
        RuntimeManager.AttachInstanceToGameObject(tentacleSoundInstance, transform);
        tentacleSoundInstance.start();
        isPlayingSound = true;
    }

    /// <summary>
    /// Called by CheckDistance when the player leaves range and by OnDestroy.
    /// </summary>
    public void releaseSound()
    {
        tentacleSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        tentacleSoundInstance.release();
        isPlayingSound= false;
    }

    /// <summary>
    /// Sets EnemyStates to 1 and counts this tentacle once however often combat is entered; for
    /// example, two tentacles entering raise the global playerIsEngaged to 2, and one leaving drops
    /// it to 1.
    /// </summary>
    void OnCombatEnter()
    {
        tentacleSoundInstance.setParameterByName("EnemyStates", 1);
        if (!hasEnteredCombat)
        {
            hasEnteredCombat = true;
            engagedEnemyCounter++;
        }
        // engagedEnemyCounter is shared by all tentacle components, so this global parameter
        // reflects how many of them are engaged.
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    void OnCombatLeave()
    {
        tentacleSoundInstance.setParameterByName("EnemyStates", 0);
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Maps the controller's current animationEvent string to TentacleAnimationEvent values 1 to
    /// 14, so "SmashAttack_Hit" sets 5; any other string leaves the parameter unchanged.
    /// </summary>
    void OnAnimationEvent()
    {
        string animationEventString = enemyAnimationController.animationEvent;
        switch(animationEventString)
        {
            case "Emerge":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 1);
                break;
            case "Idle_SpikeFlex":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 2);
                break;
            case "SmashAttack_Begin":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 3);
                break;
            case "SmashAttack_Swing":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 4);
                break;
            case "SmashAttack_Hit":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 5);
                break;
            case "ComboAttack_Begin":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 6);
                break;
            case "ComboAttack_Swing":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 7);
                break;
            case "ComboAttack_Hit":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 8);
                break;
            case "ComboAttack_SwingRight":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 9);
                break;
            case "ComboAttack_SwingLeft":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 10);
                break;
            case "SwingAttack_Begin":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 11);
                break;
            case "SwingAttack_Swing":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 12);
                break;
            case "RangedAttack_Windup":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 13);
                break;
            case "RangedAttack_Begin":
                tentacleSoundInstance.setParameterByName("TentacleAnimationEvent", 14);
                break;
        }
    }

    /// <summary>
    /// Damage type and amount are ignored; every hit just sets EnemyHitReceived to 1.
    /// </summary>
    void OnDamageReceived(S_Damage damage, float amount)
    {
        tentacleSoundInstance.setParameterByName("EnemyHitReceived", 1);
    }

    /// <summary>
    /// Sets EnemyStates to 4, then republishes the counter as OnCombatLeave does.
    /// </summary>
    void OnDeath()
    {
        tentacleSoundInstance.setParameterByName("EnemyStates", 4);
        // Death also decrements, but only while this tentacle is still engaged.
        if (hasEnteredCombat)
        {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    /// <summary>
    /// Releases the event and uncounts this tentacle if it is still engaged; unlike the combat
    /// handlers, it does not republish playerIsEngaged.
    /// </summary>
    private void OnDestroy()
    {
        releaseSound();
        if (hasEnteredCombat)
        {
            engagedEnemyCounter--;
        }
        StopCoroutine(CheckDistance());
    }
}
