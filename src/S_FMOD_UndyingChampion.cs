/*
 * Voices the Undying Champion boss through one FMOD event attached to this object, created and
 * started in Start and driven by parameters. When a champion is assigned, Start pulls its
 * S_AnimationController out of a non-public field by reflection and subscribes to boss state,
 * movement and animation-driven attack, footstep and breath events. isMoving and isAttacking
 * decide which footstep and breath cues reach the event, and each attack sets its type before
 * switching UC_EnemyStates. Enrage sets the global undyingChampionEnraged, while champion or
 * player death clears it along with undyingChampionEngaged.
 */
using System.Reflection;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_UndyingChampion : MonoBehaviour
{
    [Header("Character speed footstep threshold: ")]
    public float speedThreshold = 0.2f;
    [Header("Minimum milliseconds between footsteps: ")]
    public int timeThreshhold = 300;
    public S_Character_Boss_Champion undyingChampion;
    public EventReference undyingChampionSound;
    public EventInstance undyingChampionSoundInstance;
    /// <summary>
    /// Read from the champion by reflection in Start and used for footstep strength and breath
    /// state.
    /// </summary>
    S_AnimationController undyingChampionAnimationController;
    S_Player_Character playerCharacter;
    bool hasEnteredCombat;
    /// <summary>
    /// True after a movement event until the next stationary event; every attack start also leaves
    /// it false.
    /// </summary>
    bool isMoving;
    /// <summary>
    /// Set by any attack start and cleared only by onAttackEnd; while true, movement transitions
    /// play no footstep and breath cues are ignored.
    /// </summary>
    bool isAttacking;

    // Start is called before the first frame update
    void Start()
    {
        // Get AnimationController.
        if (undyingChampion != null)
        {
            // If several non-public fields have this type, the last one scanned wins; the listener
            // calls on the controller below need one to have been found.
            FieldInfo[] fields = undyingChampion.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            foreach (FieldInfo field in fields)
            {
                if (field.FieldType == typeof(S_AnimationController))
                {
                    undyingChampionAnimationController = (S_AnimationController)field.GetValue(undyingChampion);
                }
            }

            undyingChampion.OnCombatEnter.AddListener(onCombatEnter);
            undyingChampion.OnDeath.AddListener(onDeath);
            undyingChampion.OnEnraged.AddListener(onEnraged);
            undyingChampion.OnMovement.AddListener(onMovement);
            undyingChampion.OnStationary.AddListener(onStationary);
            undyingChampionAnimationController.OnFmodAttackGroundStart.AddListener(onAttackGroundStart);
            undyingChampionAnimationController.OnFmodAttackSingleStart.AddListener(onAttackSingleStart);
            undyingChampionAnimationController.OnFmodAttackDoubleStart.AddListener(onAttackDoubleStart);
            undyingChampionAnimationController.OnFmodAttackEnd.AddListener(onAttackEnd);
            undyingChampionAnimationController.OnFmodFootstep.AddListener(onFmodFootstep);
            undyingChampionAnimationController.OnFmodBreath.AddListener(onBreath);
        }
        // Runs even with no champion assigned, so the event still starts and player death is still
        // handled.
        playerCharacter = S_Player_Character.instance;
        playSound();
        playerCharacter.OnDeath.AddListener(onPlayerDeath);
    }

    /// <summary>
    /// Releasing right after start lets FMOD free the instance once it stops; until then, the
    /// handle still accepts parameter changes.
    /// </summary>
    public void playSound()
    {
        undyingChampionSoundInstance = RuntimeManager.CreateInstance(undyingChampionSound);
        RuntimeManager.AttachInstanceToGameObject(undyingChampionSoundInstance, transform);
        undyingChampionSoundInstance.start();
        undyingChampionSoundInstance.release();
    }

    /// <summary>
    /// Sends a zero-strength footstep only on the change from still to moving outside an attack;
    /// later movement events just keep isMoving true. The distance argument is ignored.
    /// </summary>
    private void onMovement(float distance)
    {
        if (!isMoving && !isAttacking)
        {
            undyingChampionSoundInstance.setParameterByName("UC_FootstepStrength", 0.0f);
            undyingChampionSoundInstance.setParameterByName("EnemyFootstep", 1);
        }
        isMoving = true;
    }

    /// <summary>
    /// Mirrors onMovement: a zero-strength footstep on the change from moving to still, outside an
    /// attack.
    /// </summary>
    private void onStationary(float distance)
    {
        if (isMoving && !isAttacking)
        {
            undyingChampionSoundInstance.setParameterByName("UC_FootstepStrength", 0.0f);
            undyingChampionSoundInstance.setParameterByName("EnemyFootstep", 1);
        }
        isMoving = false;
    }

    /// <summary>
    /// UC_EnemyStates values used here are 1 for combat, 3 for enraged, 4 for death and 2 then 5
    /// for attacks.
    /// </summary>
    private void onCombatEnter()
    {
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 1);
    }
    private void onEnraged()
    {
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 3);
        RuntimeManager.StudioSystem.setParameterByName("undyingChampionEnraged", 1f);
    }
    private void onDeath()
    {
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 4);
        RuntimeManager.StudioSystem.setParameterByName("undyingChampionEnraged", 0);
        RuntimeManager.StudioSystem.setParameterByName("undyingChampionEngaged", 0);
    }

    /// <summary>
    /// Marks an attack, sets UC_AttackType 0 before writing state 2 and then 5, and leaves isMoving
    /// false, so footsteps are skipped until the next movement event.
    /// </summary>
    private void onAttackSingleStart()
    {
        isAttacking = true;
        isMoving = true;
        undyingChampionSoundInstance.setParameterByName("UC_AttackType", 0);
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 2);
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 5);
        isMoving = false;
    }
    /// <summary>
    /// Same sequence as onAttackSingleStart with UC_AttackType 1.
    /// </summary>
    private void onAttackDoubleStart()
    {
        isAttacking = true;
        isMoving = true;
        undyingChampionSoundInstance.setParameterByName("UC_AttackType", 1);
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 2);
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 5);
        isMoving = false;
    }
    /// <summary>
    /// Same sequence with UC_AttackType 2.
    /// </summary>
    private void onAttackGroundStart()
    {
        isAttacking = true;
        isMoving = true;
        undyingChampionSoundInstance.setParameterByName("UC_AttackType", 2);
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 2);
        undyingChampionSoundInstance.setParameterByName("UC_EnemyStates", 5);
        isMoving = false;
    }
    /// <summary>
    /// Only clears isAttacking; isMoving stays false until a movement event, so footsteps resume
    /// only after one.
    /// </summary>
    private void onAttackEnd()
    {
        isAttacking = false;
    }

    /// <summary>
    /// Footsteps sound only while moving, using the strength the controller holds at this moment.
    /// </summary>
    void onFmodFootstep()
    {
        if (isMoving)
        {
            float footstepStrength = undyingChampionAnimationController.footstepStrength;
            undyingChampionSoundInstance.setParameterByName("UC_FootstepStrength", footstepStrength);
            undyingChampionSoundInstance.setParameterByName("EnemyFootstep", 1);
        }
    }
    /// <summary>
    /// Breath cues are skipped during attacks; "In" sets BreathState 1, "Out" sets 2, and any other
    /// string changes nothing.
    /// </summary>
    void onBreath()
    {
        if (!isAttacking)
        {
            string breathState = undyingChampionAnimationController.breathState;
            switch (breathState)
            {
                case "In":
                    undyingChampionSoundInstance.setParameterByName("BreathState", 1);
                    break;
                case "Out":
                    undyingChampionSoundInstance.setParameterByName("BreathState", 2);
                    break;
            }
        }
    }

    public void OnMeteorBeginCast()
    {
        
    }
    public void OnMeteorHit()
    {
        
    }

    /// <summary>
    /// Subscribed to the player's OnDeath in Start; stops the boss event immediately and clears
    /// both global parameters.
    /// </summary>
    public void onPlayerDeath()
    {
        undyingChampionSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        undyingChampionSoundInstance.release();
        RuntimeManager.StudioSystem.setParameterByName("undyingChampionEnraged", 0);
        RuntimeManager.StudioSystem.setParameterByName("undyingChampionEngaged", 0);
    }
}
