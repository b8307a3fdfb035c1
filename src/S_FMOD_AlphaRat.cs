/*
 * Drives the FMOD audio for one enemy: a looping base event exists only while the player is within
 * distanceThreshold, and one-shot events play for footsteps, jump bites and plague breath. Start
 * hands off to a coroutine that polls by reflection for the enemy's animation controller. Only
 * once the controller is found are the enemy, animation and skill events wired up and the distance
 * loop started. CheckDistance creates and releases the base instance as the player crosses the
 * threshold and runs UpdateDistance alongside it to feed in the distance. The state callbacks set
 * parameters on that same shared instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Skills;

public class S_FMOD_AlphaRat : MonoBehaviour
{
    /// <summary>
    /// Seconds between threshold checks in CheckDistance; the distance parameter itself is
    /// refreshed every 0.05 s by UpdateDistance.
    /// </summary>
    public float updateTick = 2f;

    public EventReference plagueRatBaseSound;
	/// <summary>
	/// Replaced by startSound each time the player comes into range and stopped and released by
	/// releaseSound, so the state callbacks act on whichever instance is current.
	/// </summary>
	private FMOD.Studio.EventInstance plagueRatBaseSoundInstance;
	public EventReference plagueRatFootstepSound;
    public EventReference plagueRatJumpBiteSound;
    public EventReference plagueRatPlagueBreathSound;

    public float distanceThreshold = 45f;

    public S_Character_EnemyBase thisEnemy;
    private S_AnimationController_Quadriped plagueRatAnimationController;
    private S_Player_Character playerCharacter;

    /// <summary>
    /// Last distance written by UpdateDistance; it stops changing while the player is out of range,
    /// and onJumpBite passes on this stored value.
    /// </summary>
    public float distanceToPlayer;
    private int currentTime;
    private int oldTime;

    private bool isPlayingSound;
    /// <summary>
    /// Stays false until CheckDistance has run once, so OnEnable restarts nothing before the
    /// reference search has finished.
    /// </summary>
    public bool firstStartedCoroutine;

    private Coroutine updateDistanceCoroutine;

    void Start() 
    {
        thisEnemy = GetComponent<S_Character_EnemyBase>();

        StartCoroutine(GetReferenceToEnemyBase());
    }

    /// <summary>
    /// Polls every 0.5 s until a non-public instance field declared exactly as
    /// S_AnimationController holds a value, then casts that value to the quadruped controller. A
    /// field declared as a subclass type does not match. All subscriptions and the distance loop
    /// are set up here once, and then the coroutine ends with yield break. Until then no sound
    /// plays.
    /// </summary>
    IEnumerator GetReferenceToEnemyBase()
    {
        while (plagueRatAnimationController == null)
        {
            foreach(FieldInfo fieldInfo in thisEnemy.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (fieldInfo.FieldType == typeof(S_AnimationController))
                {
                    plagueRatAnimationController = (S_AnimationController_Quadriped)fieldInfo.GetValue(thisEnemy);

                    if (plagueRatAnimationController != null)
                    {
                        thisEnemy.OnCombatEnter.AddListener(onEngage);
                        thisEnemy.OnAttack.AddListener(onAttack);
                        thisEnemy.OnDeath.AddListener(onDeath);
                        thisEnemy.OnMovement.AddListener(onMovement);

                        plagueRatAnimationController.OnFmodRatFootstep.AddListener(onFootstep);
                        plagueRatAnimationController.OnFmodJumpBite.AddListener(onJumpBite);

                        // The player reference must be set before CheckDistance starts, because
                        // both distance coroutines read its position on every pass.
                        playerCharacter = S_Player_Character.instance;
                        StartCoroutine(CheckDistance());

                        // delayedInit expects GetSkillOfType(SkillType.PlagueBreath) to return an
                        // S_Skill_PlagueBreath one second from now.
                        Invoke("delayedInit", 1f);

                        yield break;
                    }
                }
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    public IEnumerator CheckDistance()
    {
        while(true)
        {           
            // Crossing into range starts the tracking coroutine and a new instance; crossing out
            // stops tracking and releases the instance. isPlayingSound makes each crossing act
            // once. For example, with threshold 45, a player at 40 m on two checks in a row starts
            // only one instance.
            if (Vector3.Distance(transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                if (isPlayingSound == false)
                {     
                    updateDistanceCoroutine = StartCoroutine(UpdateDistance());
                    startSound();
                    isPlayingSound = true;
                }
            }
            else if (isPlayingSound == true)
            {
                // Tracking is stopped before the release so UpdateDistance no longer writes to the
                // handle being released.
                if (updateDistanceCoroutine != null)
                    StopCoroutine(updateDistanceCoroutine);
                releaseSound();
                isPlayingSound = false;
            }

            firstStartedCoroutine = true;

            yield return new WaitForSeconds(updateTick);
        }
    }

    public IEnumerator UpdateDistance()
    {
        while (true)
        {
            distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
			plagueRatBaseSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Unity stops a behaviour's coroutines when its GameObject is deactivated, so a re-enable
    /// restarts them here. StopAllCoroutines first keeps any that are still running from being
    /// doubled. If the sound was playing, its existing instance is kept and only its distance
    /// updates resume.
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

    public void delayedInit()
    {
        (thisEnemy.Skills.GetSkillOfType(SkillType.PlagueBreath) as S_Skill_PlagueBreath).OnPlagueBreathWindup.AddListener(onPlagueBreathWindup);
        (thisEnemy.Skills.GetSkillOfType(SkillType.PlagueBreath) as S_Skill_PlagueBreath).OnPlagueBreathCast.AddListener(onPlagueBreathCast);
    }

    public void startSound()
    {
        plagueRatBaseSoundInstance = RuntimeManager.CreateInstance(plagueRatBaseSound);
        RuntimeManager.AttachInstanceToGameObject(plagueRatBaseSoundInstance, transform);
		plagueRatBaseSoundInstance.start();
    }

    public void releaseSound()
    {
        // ALLOWFADEOUT lets the event fade out, and release frees it afterwards.
        plagueRatBaseSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        plagueRatBaseSoundInstance.release();
    }

    public void onEngage()
    {
        // EnemyStates is set to 1 on combat entry, 2 on attack and 4 on death, always on the
        // current base instance.
        plagueRatBaseSoundInstance.setParameterByName("EnemyStates", 1f);
    }

    public void onAttack()
    {
        plagueRatBaseSoundInstance.setParameterByName("EnemyStates", 2f);
        // basicAttackTrigger is set to 1 together with the state change on every attack.
        plagueRatBaseSoundInstance.setParameterByName("basicAttackTrigger", 1f);
    }

    public void onDeath()
    {
        plagueRatBaseSoundInstance.setParameterByName("EnemyStates", 4f);
    }

    public void onMovement(float speed)
    {
    }

    public void onFootstep()
    {
        RuntimeManager.PlayOneShotAttached(plagueRatFootstepSound, gameObject);
    }

    public void onJumpBite()
    {
        // The phase is read at the moment the animation event fires: "Jump" sets plagueRatJumpBite
        // to 1, "Bite" sets it to 2, and any other value leaves the event's default.
        string tempJumpState = plagueRatAnimationController.jumpBitePhase;

        FMOD.Studio.EventInstance plagueRatJumpBitePhaseSoundInstance = RuntimeManager.CreateInstance(plagueRatJumpBiteSound);
        RuntimeManager.AttachInstanceToGameObject(plagueRatJumpBitePhaseSoundInstance, transform);

        if (tempJumpState == "Jump")
        {
            plagueRatJumpBitePhaseSoundInstance.setParameterByName("plagueRatJumpBite", 1f);

        }
        else if (tempJumpState == "Bite")
        {
            plagueRatJumpBitePhaseSoundInstance.setParameterByName("plagueRatJumpBite", 2f);
        }

        // Uses the last stored distance rather than measuring it now.
        plagueRatJumpBitePhaseSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
        plagueRatJumpBitePhaseSoundInstance.start();
        // Releasing right after start lets FMOD free the one-shot once it finishes playing.
        plagueRatJumpBitePhaseSoundInstance.release();
    }

    public void onPlagueBreathWindup()
    {
        FMOD.Studio.EventInstance plagueRatPlagueBreathSoundInstance = RuntimeManager.CreateInstance(plagueRatPlagueBreathSound);
        RuntimeManager.AttachInstanceToGameObject(plagueRatPlagueBreathSoundInstance, transform);

        plagueRatPlagueBreathSoundInstance.setParameterByName("plagueBreathPhase", 1f);
        // Both plague breath callbacks pass a fixed 1 for distanceToPlayer rather than the
        // measured distance; they differ only in plagueBreathPhase, which is 1 for windup and 2
        // for cast.
        plagueRatPlagueBreathSoundInstance.setParameterByName("distanceToPlayer", 1f);

        plagueRatPlagueBreathSoundInstance.start();
        plagueRatPlagueBreathSoundInstance.release();
    }

    public void onPlagueBreathCast()
    {
        FMOD.Studio.EventInstance plagueRatPlagueBreathSoundInstance = RuntimeManager.CreateInstance(plagueRatPlagueBreathSound);
        RuntimeManager.AttachInstanceToGameObject(plagueRatPlagueBreathSoundInstance, transform);

        plagueRatPlagueBreathSoundInstance.setParameterByName("plagueBreathPhase", 2f);
        plagueRatPlagueBreathSoundInstance.setParameterByName("distanceToPlayer", 1f);

        plagueRatPlagueBreathSoundInstance.start();
        plagueRatPlagueBreathSoundInstance.release();
    }

    public void OnDestroy()
    {
        plagueRatBaseSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        plagueRatBaseSoundInstance.release();

        isPlayingSound = false;
    }
}
