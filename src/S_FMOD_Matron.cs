/*
 * Plays the FMOD audio for the Matron boss and exposes itself as a scene-wide singleton. One
 * second after Start it finds the boss's animation controller and arena center by reflection. It
 * then subscribes to boss, skill and animation events and starts polling the player's distance.
 * Within distanceThreshold a looping base event runs, and combat, breath, hit and death callbacks
 * set parameters on it or on global parameters. Attacks, footsteps, scuffs, presence and the arena
 * entry play as one-shots.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using System.Collections;
using System.Reflection;

using CyroRia.Characters;
using CyroRia.Combat;

using CyroRia.Skills;

public class S_FMOD_Matron : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The last Matron to wake becomes the instance.
    /// </summary>
    public static S_FMOD_Matron instance { get; private set; }

    // =================
    // SOUNDS
    // =================

    [Header("Matron Base Sound Cue")]
    [SerializeField] public EventReference matronBaseSound;
    /// <summary>
    /// Looping base instance, present while the player is in range. Breath, state and hit callbacks
    /// write to it.
    /// </summary>
    public EventInstance matronBaseSoundInstance;

    [Header("Matron Attack Sound Cue")]
    [SerializeField] public EventReference matronAttackSound;

    [Header("Matron Movement Cue")]
    [SerializeField] public EventReference matronMovementSound;

    [Header("Matron Arena Cue")]
    [SerializeField] public EventReference matronArenaSound;
    //-------------------

    public float updateTick = 2f;
    public float distanceThreshold = 45f;

    //------------------
    private int currentTime;
    private int oldTime;

    private bool isPlayingSound;


    [Header("Character speed footstep threshold: ")]
    public float speedThreshold = 0.2f;

    [Header("Minimum milliseconds between footsteps: ")]
    public int timeThreshhold = 300;

    //-------------------

    public CyroRia.Characters.S_Character_Boss_Matron matron;
    private S_AnimationController enemyAnimationController;

    private float enemySpeed;

    private S_Player_Character playerCharacter;

    private bool hasEnteredCombat = false;
    private int engagedEnemyCounter;

    private bool isMoving = false;
    private bool isAttacking = false;

    /// <summary>
    /// Read by reflection from the boss's _arenaCenter field. The arena entry sound is attached to
    /// it, and updateArenaSize measures from it.
    /// </summary>
    public Transform arenaCenter;

    // =================
    //  Start: initial subscriptions to events. 
    // =================
    public void Awake()
    {
        // A duplicate is logged but still replaces the stored instance.
        if (instance != null)
        {
            Debug.LogError("Found more than one Matron instance in the scene.");
        }
        instance = this;
    }

    void Start()
    {
        // Runs once, one second after Start, with no retry. The boss must have its animation
        // controller and arena center assigned by then.
        this.Invoke(nameof(delayedInit), 1f);
    }

    public void delayedInit()
    {
        matron = GetComponent<CyroRia.Characters.S_Character_Boss_Matron>();

        // Every matching field is visited without a break, so the last S_AnimationController field
        // wins even if it holds null.
        var fields = matron.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var field in fields)
        {
            if (field.FieldType == typeof(S_AnimationController))
            {
                enemyAnimationController = (S_AnimationController)field.GetValue(matron);
            } 
        }

        var fields2 = matron.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var field in fields2)
        {
            // Picks the Transform field by its exact name, _arenaCenter.
            if (field != null && field.FieldType == typeof(Transform) && field.Name == "_arenaCenter")
            {
                arenaCenter = (Transform)field.GetValue(matron);
            }
        }


        matron.OnCombatEnter.AddListener(OnCombatEnter);
        matron.OnCombatLeave.AddListener(OnCombatLeave);

        matron.OnMovement.AddListener(OnMovement);
        matron.OnStationary.AddListener(OnStationary);

        matron.OnDamageReceived.AddListener(OnDamageReceived);

        matron.OnDeath.AddListener(OnDeath);
        matron.OnSpellCast.AddListener(OnSpellCast);

        // SKILLS 

        var whirlwindSkill = (matron.Skills.GetSkillOfType(SkillType.Stormseeker, false) as S_Skill_Stormseeker);
        whirlwindSkill.OnStormseekerBeginCast.AddListener(onSwordstormBegin);

        enemyAnimationController.OnFmodFootstep.AddListener(OnFmodFootstep);
        enemyAnimationController.OnFmodPresence.AddListener(OnFmodPresence);
        enemyAnimationController.OnFmodBreath.AddListener(OnFmodBreath);

        enemyAnimationController.OnMatronAttack.AddListener(OnMatronAttack);


        playerCharacter = S_Player_Character.instance;

        // Resets the global defeated flag on each start, because OnDeath sets it to 1.
        RuntimeManager.StudioSystem.setParameterByName("MatronDefeated", 0);


        // Polling starts after playerCharacter is set, since CheckDistance reads the player's
        // position immediately.
        StartCoroutine(CheckDistance());

    }

    public IEnumerator CheckDistance()
    {
        while (true)
        {
            // Unlike the other enemy scripts, no distance updater runs here, and the Matron
            // one-shots carry no distance parameter.
            if (Vector3.Distance(this.transform.position, playerCharacter.transform.position) < distanceThreshold)
            {
                if (!isPlayingSound)
                {
                    // startSound sets isPlayingSound itself, so at most one base instance is
                    // created while in range.
                    startSound();
                }
            }

            else if (isPlayingSound)
            {
                releaseSound();
                isPlayingSound = false;
            }
            yield return new WaitForSeconds(updateTick);
        }
    }

    public void startSound()
    {
        matronBaseSoundInstance = RuntimeManager.CreateInstance(matronBaseSound);
        RuntimeManager.AttachInstanceToGameObject(matronBaseSoundInstance, transform);

        matronBaseSoundInstance.start();
        isPlayingSound = true;

    }
    public void releaseSound()
    {
        matronBaseSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
        matronBaseSoundInstance.release();
        isPlayingSound = false;

    }

    // =================
    // MOVEMENT EVENTS 
    // =================

    void OnMovement(float distance)
    {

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
        enemySpeed = matron.Velocity.magnitude;

        currentTime = System.DateTime.Now.Minute * 60000 + System.DateTime.Now.Second * 1000 + System.DateTime.Now.Millisecond;
        // Milliseconds within the current hour. A negative gap gets 3,600,000 added: old 3,599,900
        // and current 200 give 300.
        int elapsedTime = currentTime - oldTime;
        if (elapsedTime < 0)
        {
            elapsedTime += 3600000;
        }

        // A footstep needs movement, speed above speedThreshold and a gap strictly above
        // timeThreshhold. oldTime advances only when a step plays.
        if (isMoving && enemySpeed > speedThreshold && elapsedTime > timeThreshhold)
        {
            // Plays moving footsteps
            float footstepStrength = enemyAnimationController.footstepStrength;
            EventInstance matronMovementSoundInstance = RuntimeManager.CreateInstance(matronMovementSound);
            RuntimeManager.AttachInstanceToGameObject(matronMovementSoundInstance, transform);
            matronMovementSoundInstance.setParameterByName("MovementType", 0);
            matronMovementSoundInstance.setParameterByName("EnemyFootstepStrength", footstepStrength);

            matronMovementSoundInstance.start();
            matronMovementSoundInstance.release();

            oldTime = currentTime;
        }
    }

    public void OnFmodPresence()
    {
        EventInstance matronMovementSoundInstance = RuntimeManager.CreateInstance(matronMovementSound);
        RuntimeManager.AttachInstanceToGameObject(matronMovementSoundInstance, transform);
        matronMovementSoundInstance.setParameterByName("MovementType", 1);

        matronMovementSoundInstance.start();
        matronMovementSoundInstance.release();

    }
    void OnFmodScuff()
    {
        EventInstance matronMovementSoundInstance = RuntimeManager.CreateInstance(matronMovementSound);
        RuntimeManager.AttachInstanceToGameObject(matronMovementSoundInstance, transform);
        matronMovementSoundInstance.setParameterByName("MovementType", 2);

        matronMovementSoundInstance.start();
        matronMovementSoundInstance.release();
    }

    void OnFmodBreath()
    {

        string cue = enemyAnimationController.breathState;

        if (cue == "In")
        {
            matronBaseSoundInstance.setParameterByName("BreathState", 1);
        }

        if (cue == "Out")
        {

            matronBaseSoundInstance.setParameterByName("BreathState", 2);
        }

    }

    void OnCombatEnter()
    {
        // A friendly Matron skips all of combat entry: no state change, no global flag and no
        // arena sound.
        if (matron.Friendly)
        {
            return;
        }
        matronBaseSoundInstance.setParameterByName("EnemyStates", 1);
        RuntimeManager.StudioSystem.setParameterByName("MatronEngaged", 1);

        // ENTER ARENA SOUND
        EventInstance matronArenaSoundInstance = RuntimeManager.CreateInstance(matronArenaSound);
        // Attached to the arena center rather than the boss, so the entry sound comes from the
        // middle of the arena.
        RuntimeManager.AttachInstanceToGameObject(matronArenaSoundInstance, arenaCenter);
        matronArenaSoundInstance.start();
        matronArenaSoundInstance.release();

    }

    void OnCombatLeave()
    {
        // Not gated by Friendly, so it always resets the state and the global MatronEngaged flag.
        matronBaseSoundInstance.setParameterByName("EnemyStates", 0);
        RuntimeManager.StudioSystem.setParameterByName("MatronEngaged", 0);

    }

    void OnMatronAttack()
    {
        int attackType = enemyAnimationController.matronAttackType;
        string attackPhase = enemyAnimationController.matronAttackPhase;

        // Attack type 1 is skipped here because onSwordstormBegin plays it from the Stormseeker
        // begin-cast event. Every other type gets its own one-shot.
        if (attackType != 1) // Whirlwind handled seperately
        {
            EventInstance matronAttackSoundInstance = RuntimeManager.CreateInstance(matronAttackSound);
            RuntimeManager.AttachInstanceToGameObject(matronAttackSoundInstance, transform);

            matronAttackSoundInstance.setParameterByName("Matron_AttackType", attackType);

            // Begin, Attack and End map to phases 0, 1 and 2. Any other string starts the one-shot
            // with the phase left at the event's default.
            if (attackPhase == "Begin")
            {
                matronAttackSoundInstance.setParameterByName("Matron_AttackPhase", 0);
            }

            else if (attackPhase == "Attack")
            {
                matronAttackSoundInstance.setParameterByName("Matron_AttackPhase", 1);
            }

            else if (attackPhase == "End")
            {
                matronAttackSoundInstance.setParameterByName("Matron_AttackPhase", 2);
            }

            matronAttackSoundInstance.start();
            matronAttackSoundInstance.release();
        }
    }

    


    /// <summary>
    /// Fired by the Stormseeker skill's begin-cast event. It plays the attack one-shot with type 1
    /// and no phase set.
    /// </summary>
    public void onSwordstormBegin()
    {
        EventInstance matronAttackSoundBeginInstance = RuntimeManager.CreateInstance(matronAttackSound);
        RuntimeManager.AttachInstanceToGameObject(matronAttackSoundBeginInstance, transform);
        matronAttackSoundBeginInstance.setParameterByName("Matron_AttackType", 1);

        matronAttackSoundBeginInstance.start();
        matronAttackSoundBeginInstance.release();

    }

    // Accepts arena size and updates accordingly
    public void updateArenaSize(float arenaSize)
    {
        // arenaSize is used as a radius. With size 20 and the player 15 from the center, the
        // parameter is 5. At 25 from the center it is -5, outside the edge.
        var distanceFromCenter = Vector3.Distance(playerCharacter.transform.position, arenaCenter.transform.position);
        var distanceFromPlayer = arenaSize - distanceFromCenter;

        RuntimeManager.StudioSystem.setParameterByName("Matron_distanceToArenaEdge", distanceFromPlayer);
    }

    public void OnSpellCast()
    {
    }

    void OnDamageReceived(S_Damage damage, float amount)
    {
        matronBaseSoundInstance.setParameterByName("EnemyHitReceived", 1);
    }

    void OnDeath()
    {
        // Death sets the base state to 4 and clears the global engaged flag. It also raises
        // MatronDefeated, which delayedInit resets to 0.
        matronBaseSoundInstance.setParameterByName("EnemyStates", 4);
        RuntimeManager.StudioSystem.setParameterByName("MatronEngaged", 0);
        RuntimeManager.StudioSystem.setParameterByName("MatronDefeated", 1);
    }

    void OnDestroy()
    {
        // Stops and frees the looping base instance when the boss object is destroyed.
        releaseSound();
        StopCoroutine(CheckDistance());
    }

}
