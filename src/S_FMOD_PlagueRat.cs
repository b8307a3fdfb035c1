/*
 * Plays FMOD audio for a plague rat enemy: a looping base sound that exists only while the player
 * is within distanceThreshold, plus one-shot footstep, jump-bite and plague-breath sounds. Start
 * fetches the enemy and launches GetReferenceToEnemyBase, which polls for the animation
 * controller, subscribes to enemy and controller events, starts CheckDistance, and schedules
 * delayedInit one second later to hook the PlagueBreath skill. CheckDistance creates or releases
 * the base instance on range changes and runs UpdateDistance beside it; combat events set state
 * parameters on that instance.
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


public class S_FMOD_PlagueRat : MonoBehaviour
{
    /************* Plague rat sound cues *************/
    public EventReference plagueRatBaseSound;
    private EventInstance plagueRatBaseSoundInstance;

    public EventReference plagueRatFootstepSound;
    public EventReference plagueRatJumpBiteSound;
    public EventReference plagueRatPlagueBreathSound;


    public float updateTick = 2.0f;
   
    public float distanceThreshold = 45.0f;
    private bool isPlayingSound = false;
    private Coroutine updateDistanceCoroutine;


    /************* CyroRia stuff *************/
    public S_Character_EnemyBase thisEnemy;
    private S_AnimationController_Quadriped plagueRatAnimationController;


    /************* Player stuff *****************/
    private S_Player_Character playerCharacter;
    public float distanceToPlayer;

    private int currentTime;
    private int oldTime;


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
    /// Scans the enemy's non-public instance fields declared exactly as S_AnimationController and
    /// casts the first value to S_AnimationController_Quadriped, so that field must hold the
    /// quadruped subclass or the cast throws. Retries every 0.5 s until a non-null value is found.
    /// </summary>
    IEnumerator GetReferenceToEnemyBase()
    {
        while (plagueRatAnimationController == null) 
       {
            foreach (FieldInfo child in thisEnemy.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                
                if (child.FieldType == typeof(S_AnimationController))
                {
                    plagueRatAnimationController = (S_AnimationController_Quadriped)(child.GetValue(thisEnemy));
                    if (plagueRatAnimationController != null)
                    {
                        thisEnemy.OnCombatEnter.AddListener(onEngage);
                        thisEnemy.OnAttack.AddListener(onAttack);
                        thisEnemy.OnDeath.AddListener(onDeath);
                        thisEnemy.OnMovement.AddListener(onMovement);
                        plagueRatAnimationController.OnFmodRatFootstep.AddListener(onFootstep);

                        plagueRatAnimationController.OnFmodJumpBite.AddListener(onJumpBite);

                        playerCharacter = S_Player_Character.instance; //the player singleton
                        StartCoroutine(CheckDistance());

                        // Skill listeners are hooked one second later rather than here; Invoke
                        // finds the method by this string, so it must match delayedInit's name
                        // exactly.
                        Invoke("delayedInit", 1f);

                        yield break;
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
       }
    }

    /// <summary>
    /// Requires a PlagueBreath skill that is an S_Skill_PlagueBreath; otherwise the as-cast yields
    /// null and AddListener throws NullReferenceException.
    /// </summary>
    public void delayedInit()
    {
        (thisEnemy.Skills.GetSkillOfType(SkillType.PlagueBreath) as S_Skill_PlagueBreath).OnPlagueBreathWindup.AddListener(onPlagueBreathWindup);
        (thisEnemy.Skills.GetSkillOfType(SkillType.PlagueBreath) as S_Skill_PlagueBreath).OnPlagueBreathCast.AddListener(onPlagueBreathCast);
    }


    /// <summary>
    /// Checks range every updateTick seconds; isPlayingSound makes each crossing act once, e.g.
    /// with threshold 45 a player moving from 50 to 40 units starts the sound on the next tick, and
    /// staying at 40 changes nothing.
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
            // Turns true after the first check, which allows OnEnable to restart the loops; the
            // first OnEnable, which runs before Start, finds it false and does nothing.
            firstStartedCoroutine = true;
            yield return new WaitForSeconds(updateTick);
        }
    }

    public IEnumerator UpdateDistance()
    {
        while(true)
        {
            distanceToPlayer = Vector3.Distance(this.transform.position, playerCharacter.transform.position);
            plagueRatBaseSoundInstance.setParameterByName(name: "distanceToPlayer", distanceToPlayer);
            yield return new WaitForSeconds(0.05f);
        }
    }


    /// <summary>
    /// Deactivating the GameObject stops its coroutines, so both loops are rebuilt here; the
    /// distance feed restarts only if the sound was playing, because CheckDistance starts it only
    /// when the player first comes into range.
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
        plagueRatBaseSoundInstance = RuntimeManager.CreateInstance(plagueRatBaseSound);
        RuntimeManager.AttachInstanceToGameObject(plagueRatBaseSoundInstance, transform);
        plagueRatBaseSoundInstance.start();
    }
    /// <summary>
    /// The handle is not used after release; startSound creates a new instance on each call.
    /// </summary>
    public void releaseSound()
    {
        plagueRatBaseSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        plagueRatBaseSoundInstance.release();
    }


    /// <summary>
    /// No combat-leave listener is subscribed, so EnemyStates stays 1 until an attack or death
    /// changes it.
    /// </summary>
    public void onEngage()
    {
        plagueRatBaseSoundInstance.setParameterByName(name: "EnemyStates", 1);
    }

    public void onAttack()
    {
        plagueRatBaseSoundInstance.setParameterByName(name: "EnemyStates", 2);
        // Set to 1 on each attack; nothing in this class sets it back.
        plagueRatBaseSoundInstance.setParameterByName(name: "basicAttackTrigger", 1);
    }

    public void onDeath()
    {
        plagueRatBaseSoundInstance.setParameterByName(name: "EnemyStates", 4);
    }

    public void onMovement(float speed)
    {
        // doesnt use a footstep threshold. Footsteps play every step the plague rat takes.
    }

    /// <summary>
    /// PlayOneShotAttached creates, attaches, starts and releases the instance in one call, so a
    /// step plays on every footstep event with no speed or time gate.
    /// </summary>
    public void onFootstep()
    {
        // doesnt use a footstep threshold. Footsteps play every step the plague rat takes.
        RuntimeManager.PlayOneShotAttached(plagueRatFootstepSound, gameObject);
    }

    /// <summary>
    /// Reads the phase at event time; a phase other than Jump or Bite leaves plagueRatJumpBite at
    /// the event's default. Starting and then releasing lets the one-shot finish on its own.
    /// </summary>
    public void onJumpBite()
    {
        string jumpbiteState = plagueRatAnimationController.jumpBitePhase;
        EventInstance movementEventInstance = RuntimeManager.CreateInstance(plagueRatJumpBiteSound);
        RuntimeManager.AttachInstanceToGameObject(movementEventInstance, transform);
        
        if (jumpbiteState == "Jump")
        {
            movementEventInstance.setParameterByName("plagueRatJumpBite", 1);
        }
        else if (jumpbiteState == "Bite")
        {
            movementEventInstance.setParameterByName("plagueRatJumpBite", 2);
        }
        movementEventInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

        movementEventInstance.start();
        movementEventInstance.release();
    }

    /// <summary>
    /// Windup and cast share one event; plagueBreathPhase 1 selects the windup and 2 the cast.
    /// </summary>
    public void onPlagueBreathWindup()
    {
        EventInstance PlagueBreathInstance = RuntimeManager.CreateInstance(plagueRatPlagueBreathSound);
        RuntimeManager.AttachInstanceToGameObject(PlagueBreathInstance, transform);
        PlagueBreathInstance.setParameterByName("plagueBreathPhase", 1);
        PlagueBreathInstance.setParameterByName("distanceToPlayer", 1);
        PlagueBreathInstance.start();
        PlagueBreathInstance.release();
    }

    public void onPlagueBreathCast()
    {
        EventInstance PlagueBreathInstance = RuntimeManager.CreateInstance(plagueRatPlagueBreathSound);
        RuntimeManager.AttachInstanceToGameObject(PlagueBreathInstance, transform);
        PlagueBreathInstance.setParameterByName("plagueBreathPhase", 2);
        PlagueBreathInstance.setParameterByName("distanceToPlayer", 1);
        PlagueBreathInstance.start();
        PlagueBreathInstance.release();
    }



    /// <summary>
    /// Stops and releases the base instance whether or not CheckDistance started it, then clears
    /// isPlayingSound.
    /// </summary>
    public void OnDestroy()
    {
        plagueRatBaseSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        plagueRatBaseSoundInstance.release();
        isPlayingSound = false;
    }
}
