/*
 * Gives one scholar enemy its FMOD audio: a looping voice event held while the player is within
 * range, one-shot movement sounds, and loop parameters set from the enemy's and its animation
 * controller's events. Start gets the enemy component, and GetReferenceToEnemyBase retries by
 * reflection until the animation controller is there, then subscribes the handlers and starts
 * CheckDistance. CheckDistance creates or releases the loop as the player crosses
 * distanceThreshold, while UpdateDistance keeps distanceToPlayer fresh for as long as a loop is
 * held. Combat handlers keep a class-wide count of engaged enemies in a global FMOD parameter.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.Combat;
using CyroRia.Characters;

public class S_FMOD_ScholarElder : MonoBehaviour
{
    [Header("Scholar Adept Sound Cues")]
    [SerializeField] public EventReference elderSound;
    /// <summary>
    /// Handle to the looping event; startSound creates it, releaseSound stops and releases it, and
    /// the state handlers set its parameters.
    /// </summary>
    public EventInstance elderSoundInstance;
    [SerializeField] public EventReference elderMovementSound;
    /// <summary>
    /// Milliseconds since the start of the current hour as built in OnFootstep; oldTime is the
    /// value at the last played footstep.
    /// </summary>
    private int currentTime;
    private int oldTime;
    /// <summary>
    /// Marks that a loop is held and its updater runs; CheckDistance flips it so each crossing of
    /// the range acts once.
    /// </summary>
    private bool isPlayingSound;
    private Coroutine updateDistanceRoutine;
    
    /// <summary>
    /// With these defaults the player must be under 45 units away, and a change is noticed at the
    /// next 2-second check.
    /// </summary>
    public float distanceThreshold = 45f;
    public float updateTick = 2f;
    
    // Character script
    public S_Character_EnemyBase thisEnemy;
    // Keep track of AnimationController reference
    private S_AnimationController enemyAnimationController;
    private float enemySpeed;
    
    [Header("Character speed footstep threshold: ")]
    public float speedThreshold = 0.2f;
    
    [Header("Minimum milliseconds between footsteps: ")]
    public int timeThreshhold = 300; // milliseconds
    
    private S_Player_Character playerCharacter;
    public float distanceToPlayer;
    
    /// <summary>
    /// Static, so one count covers all instances of this class; hasEnteredCombat keeps each
    /// instance to a single increment.
    /// </summary>
    private static int engagedEnemyCounter;
    private bool hasEnteredCombat;
    private bool isMoving;
    private bool isAttacking;
    /// <summary>
    /// Set by the first pass of CheckDistance, telling OnEnable that setup has finished and
    /// playerCharacter is set.
    /// </summary>
    public bool firstStartedCoroutine;
    
    // Use this for initialization
    void Start()
    {        
        thisEnemy = GetComponent<S_Character_EnemyBase>();
        StartCoroutine(GetReferenceToEnemyBase());
    }

    /// <summary>
    /// Checks every half second for the animation controller. It scans the non-public instance
    /// fields reflection reports for the enemy's runtime type and takes one whose type is exactly
    /// S_AnimationController and whose value is not null; a null match keeps the search running.
    /// The yield break after subscribing means handlers are added once and CheckDistance starts
    /// once from here.
    /// </summary>
    IEnumerator GetReferenceToEnemyBase() {
        while (enemyAnimationController == null) {
            foreach (FieldInfo myVarField in thisEnemy.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)) {
                if (myVarField.FieldType == typeof(S_AnimationController)) {
                    enemyAnimationController = (S_AnimationController)myVarField.GetValue(thisEnemy);
                    
                    if (enemyAnimationController != null) {
                        thisEnemy.OnCombatEnter.AddListener(OnCombatEnter);
                        thisEnemy.OnCombatLeave.AddListener(OnCombatLeave);
                        
                        thisEnemy.OnMovement.AddListener(OnMovement);
                        thisEnemy.OnStationary.AddListener(OnStationary);
                        thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
                        
                        thisEnemy.OnDeath.AddListener(OnDeath);
                        enemyAnimationController.OnFmodFootstep.AddListener(OnFootstep);
                        enemyAnimationController.OnFmodPresence.AddListener(OnPresence);
                        enemyAnimationController.OnFmodBreath.AddListener(OnBreath);
                        enemyAnimationController.OnFmodAttackSword.AddListener(OnAttackSword);
                        
                        // Needed before CheckDistance, since both distance routines read the
                        // player's position on every pass.
                        playerCharacter = S_Player_Character.instance;
                        StartCoroutine(CheckDistance());
                        yield break;
                    }
                }
            }

            yield return new WaitForSeconds(0.5f);
        }
    }
    
    // Check if NPC is near player
    public IEnumerator CheckDistance() {
        while (true) {
            // If player is near then play sound if threshold is met
            if (Vector3.Distance(transform.position,playerCharacter.transform.position) < distanceThreshold) {
                if (!isPlayingSound) {
                    updateDistanceRoutine = StartCoroutine(UpdateDistance()); // Updates NPC-Player distance
                    startSound();
                    isPlayingSound = true;
                }
            } 
            
            // Else turn off sound
            else {
                if (isPlayingSound) {
                    // The updater and the loop stop together, so distance updates never outlive
                    // the loop.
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
    /// Samples every 0.05 seconds, about 20 times a second, so one-shots built by the handlers read
    /// a recent distanceToPlayer between the slower range checks.
    /// </summary>
    public IEnumerator UpdateDistance() {
        while (true) {
            
            distanceToPlayer = Vector3.Distance(transform.position,playerCharacter.transform.position);
            elderSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
            
            yield return new WaitForSeconds(0.05f);
        }
    }
    
    // If object is false, start the necessary co-routines when it is set to True
    void OnEnable() {
        if (firstStartedCoroutine) {
            StopAllCoroutines();
            if (isPlayingSound) {
                updateDistanceRoutine = StartCoroutine(UpdateDistance());
            }
            StartCoroutine(CheckDistance());
        }
    }

    // INITIALIZE SOUND
    public void startSound() {
        elderSoundInstance = RuntimeManager.CreateInstance(elderSound);
        // Attaching to this transform keeps the event's 3D position on the enemy as it moves.
        RuntimeManager.AttachInstanceToGameObject(elderSoundInstance, transform, false);
        elderSoundInstance.start();
    }

    // RELEASE SOUND
    public void releaseSound() {
        // ALLOWFADEOUT lets the loop fade before stopping; release lets FMOD free it afterwards.
        elderSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        elderSoundInstance.release();
    }

    // Movement Sound Cues
    private void OnMovement(float distance) {
        // isMoving stores the last state, so a scuff plays only when the enemy switches between
        // stationary and moving.
        if (isMoving == false && isAttacking == false) {
            OnScuff();
        }
        isMoving = true;
    }

    private void OnStationary(float distance) {
        if (isMoving == true && isAttacking == false) {
            OnScuff();
        }

        isMoving = false;
    }

    private void OnFootstep() {
        enemySpeed = thisEnemy.Velocity.magnitude;
        // Milliseconds into the current hour, 0 to 3,599,999.
        currentTime = System.DateTime.Now.Minute * 60000 + System.DateTime.Now.Second * 1000 + System.DateTime.Now.Millisecond;

        // A step plays when moving above speedThreshold and more than timeThreshhold ms after the
        // last one. From a step at 5,000, one at 5,300 is skipped because 300 is not above 300,
        // and one at 5,301 plays. When the hour rolls over, for example 3,599,950 then 20,
        // currentTime < oldTime lets it play.
        if ((isMoving == true) && (enemySpeed > speedThreshold) && (currentTime - oldTime > timeThreshhold || currentTime < oldTime)) {
            float footstepStrength = enemyAnimationController.footstepStrength;
            EventInstance footstep = RuntimeManager.CreateInstance(elderMovementSound);
            RuntimeManager.AttachInstanceToGameObject(footstep, transform, false);
            footstep.setParameterByName("MovementType", 0.0f);
            footstep.setParameterByName("EnemyFootstepStrength", footstepStrength);
            footstep.setParameterByName("distanceToPlayer", distanceToPlayer);
            footstep.start();
            // The usual one-shot: FMOD frees the instance after it finishes, so no handle is
            // stored.
            footstep.release();
            oldTime = currentTime;
        }
    }

    public void OnPresence() {
        EventInstance armorAndStaffSound = RuntimeManager.CreateInstance(elderMovementSound);
        RuntimeManager.AttachInstanceToGameObject(armorAndStaffSound, transform, false);
        // MovementType picks the variant in the movement event: 0 footstep, 1 here, 2 scuff.
        armorAndStaffSound.setParameterByName("MovementType", 1.0f);
        armorAndStaffSound.setParameterByName("distanceToPlayer", distanceToPlayer);
        armorAndStaffSound.start();
        armorAndStaffSound.release();
    }

    private void OnScuff() {
        EventInstance scuff = RuntimeManager.CreateInstance(elderMovementSound);
        RuntimeManager.AttachInstanceToGameObject(scuff, transform, false);
        scuff.setParameterByName("MovementType", 2.0f);
        scuff.setParameterByName("distanceToPlayer", distanceToPlayer);
        scuff.start();
        scuff.release();
    }

    private void OnBreath() {
        string breathType = enemyAnimationController.breathState;

        // Any other breathState leaves BreathState as it was.
        switch (breathType) {
            case "In":
                elderSoundInstance.setParameterByName("BreathState", 1.0f);
                break;
            case "Out":
                elderSoundInstance.setParameterByName("BreathState", 2.0f);
                break;
        }
    }

    private void OnCombatEnter() {
        elderSoundInstance.setParameterByName("EnemyStates", 1.0f);
        
        // The count is shared by all components, and its value is pushed to the global playerIsEngaged
        // parameter.
        if (!hasEnteredCombat) {
            hasEnteredCombat = true;
            engagedEnemyCounter++;
        }
        // Pushed on each enter event, whether or not the count changed.
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    private void OnCombatLeave() {
        elderSoundInstance.setParameterByName("EnemyStates", 0f);
        
        // Only an instance that counted itself lowers the count, so a leave without an earlier
        // enter changes nothing.
        if (hasEnteredCombat) {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    private void OnAttackSword() {
        string attackSwordPhase = enemyAnimationController.attackSwordAnimationPhase;

        // Other phases leave Elder_AttackPhase unchanged.
        switch (attackSwordPhase) {
            case "Windup":
                elderSoundInstance.setParameterByName("Elder_AttackPhase", 3.0f);
                break;
            case "Swing":
                elderSoundInstance.setParameterByName("Elder_AttackPhase", 4.0f);
                break;
        }
    }

    private void OnDamageReceived(S_Damage damage, float amount) {
        // Set to 1 on every hit; no code here sets it back.
        elderSoundInstance.setParameterByName("EnemyHitReceived", 1.0f);
    }

    private void OnDeath() {
        // EnemyStates on the loop: 0 out of combat, 1 in combat, 4 dead.
        elderSoundInstance.setParameterByName("EnemyStates", 4f);
        
        // Death also lowers the count if this enemy is still engaged.
        if (hasEnteredCombat) {
            hasEnteredCombat = false;
            engagedEnemyCounter--;
        }
        RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
    }

    //RELEASE SOUND WHEN DESTROYED
    private void OnDestroy() {
        releaseSound();
        // Death or leaving combat clears hasEnteredCombat first, so an enemy already removed from
        // the count is not removed twice.
        if (hasEnteredCombat) {
            engagedEnemyCounter--;
        }
        StopCoroutine(CheckDistance());
    }
}
