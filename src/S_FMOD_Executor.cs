/*
 * Drives FMOD audio for the executor enemy: a looping voice sound kept alive only while the player
 * is within distanceThreshold, plus one-shot movement sounds. After Start, GetReferenceToEnemyBase
 * finds the animation controller by reflection and subscribes to movement, combat, damage, death
 * and animation events. It then starts CheckDistance, which every updateTick seconds creates or
 * releases the loop and starts or stops UpdateDistance. Animation events map controller strings
 * onto loop parameters for breath and attack phases, and play one-shots of executorMovementSound
 * whose MovementType is 0 for a footstep, 1 for presence and 2 for a scuff. Footsteps are
 * throttled by speed and elapsed time, and scuffs play when the enemy switches between moving and
 * standing.
 */
using System;
using System.Collections;
using System.Reflection;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_Executor : MonoBehaviour
{
	[SerializeField] [Header("Executor Sound Cues")]
	public EventReference executorSound;
	public EventInstance executorSoundInstance;

	public float updateTick = 2f;
	public float distanceThreshold = 45f;
	[SerializeField] public EventReference executorMovementSound;

	[Header("Character speed footstep threshold: ")]
	public float speedThreshold = 0.2f;

	[Header("Minimum milliseconds between footsteps: ")]
	public int timeThreshhold = 300;

	/// <summary>
	/// currentTime holds the time of the latest footstep event, and oldTime that of the last
	/// footstep that played, starting at 0.
	/// </summary>
	private int currentTime;
	private int oldTime;

	/// <summary>
	/// True from startSound until releaseSound, so only one loop exists at a time.
	/// </summary>
	private bool isPlayingSound;
	public S_Character_EnemyBase thisEnemy;

	private S_AnimationController enemyAnimationController;

	private float enemySpeed;

	private S_Player_Character playerCharacter;
	public float distanceToPlayer;

	/// <summary>
	/// Makes this executor count at most once in engagedEnemyCounter.
	/// </summary>
	private bool hasEnteredCombat;

	/// <summary>
	/// Static and shared by every executor only; the other enemy sound classes keep separate counts
	/// but write the same playerIsEngaged.
	/// </summary>
	private static int engagedEnemyCounter;

	/// <summary>
	/// isMoving follows the last OnMovement or OnStationary event; while isAttacking is true, those
	/// changes play no scuff.
	/// </summary>
	private bool isMoving;
	private bool isAttacking;
	/// <summary>
	/// Set after the first CheckDistance pass; OnEnable restarts the loops only after that.
	/// </summary>
	public bool firstStartedCoroutine;

	private Coroutine updateDistanceCoroutine;

	private void Start()
	{
		thisEnemy = GetComponent<S_Character_EnemyBase>();
		StartCoroutine(GetReferenceToEnemyBase());
	}

	private IEnumerator GetReferenceToEnemyBase()
	{
		while (enemyAnimationController == null)
		{
			FieldInfo[] fields;
			// Takes the first non-null instance field declared exactly as S_AnimationController;
			// if none exists, it retries every 0.5 seconds.
			fields = thisEnemy.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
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
						enemyAnimationController.OnFmodFootstep.AddListener(OnFootstep);
						enemyAnimationController.OnFmodPresence.AddListener(OnPresence);
						enemyAnimationController.OnFmodBreath.AddListener(OnBreath);
						enemyAnimationController.OnFmodAttackSword.AddListener(OnAttackSword);
						enemyAnimationController.OnFmodAttackStart_RFoot.AddListener(OnAttackStart_RFoot);
						// playerCharacter must be set before CheckDistance starts, because its
						// first pass reads the player's position immediately.
						playerCharacter = S_Player_Character.instance;
						StartCoroutine(CheckDistance());
						yield break; // Exit the loop when the values are set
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
			// The comparison is strict, so at exactly 45 units the enemy counts as out of range
			// and the loop is released.
			if (Vector3.Distance(transform.position, playerCharacter.transform.position) < distanceThreshold)
			{
				if (!isPlayingSound) // Check if the sound is not already playing
				{
					updateDistanceCoroutine = StartCoroutine(UpdateDistance());
					startSound();
					isPlayingSound = true; // Set the flag to indicate the sound is playing
				}
			}
			else
			{
				if (isPlayingSound) // Check if the sound is playing
				{
					if (updateDistanceCoroutine != null)
					{
						StopCoroutine(updateDistanceCoroutine);
						updateDistanceCoroutine = null;
					}
					releaseSound();
					isPlayingSound = false; // Set the flag to indicate the sound has stopped playing
				}
			}

			firstStartedCoroutine = true;
			yield return new WaitForSeconds(updateTick); // Wait for x seconds before checking again, or adjust the duration as needed
		}
	}

	public IEnumerator UpdateDistance()
	{
		while (true)
		{
			// About 20 updates a second; the one-shots reuse this cached value, which stops
			// changing once the player is out of range.
			distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
			executorSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
			yield return new WaitForSeconds(0.05f);
		}
	}

	private void OnEnable()
	{
		// Check if the coroutine has been started before
		if (firstStartedCoroutine)
		{
			// StopAllCoroutines ends every coroutine on this component, including the untracked
			// CheckDistance, before one fresh CheckDistance is started.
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
		executorSoundInstance = RuntimeManager.CreateInstance(executorSound);
		RuntimeManager.AttachInstanceToGameObject(executorSoundInstance, transform);
		executorSoundInstance.start();
	}

	public void releaseSound()
	{
		executorSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
		executorSoundInstance.release();
	}

	private void OnMovement(float distance)
	{
		// A scuff plays only on the change from standing to moving, not on each movement event,
		// because isMoving is set true afterwards.
		if (!isMoving && !isAttacking)
		{
			OnScuff();
		}

		isMoving = true;
	}

	private void OnStationary(float distance)
	{
		// Likewise, a scuff plays only on the change from moving to standing.
		if (isMoving && !isAttacking)
		{
			OnScuff();
		}

		isMoving = false;
	}

	private void OnFootstep()
	{
		enemySpeed = thisEnemy.Velocity.magnitude;
		// The time is taken in milliseconds since startup, so it keeps rising and does not wrap
		// each hour.
		currentTime = (int)(Time.realtimeSinceStartup * 1000f);

		// Example with defaults: if oldTime is 1000, a footstep at 1250 ms is dropped since 250 is
		// not over 300; one at 1350 plays if speed exceeds 0.2, and oldTime becomes 1350. As
		// oldTime starts at 0, the first step needs more than 300 ms since startup.
		if (isMoving && enemySpeed > speedThreshold && (currentTime - oldTime) > timeThreshhold)
		{
			var enemyFootstepStrength = enemyAnimationController.footstepStrength;

			var executorMovementSoundInstance = RuntimeManager.CreateInstance(executorMovementSound);

			RuntimeManager.AttachInstanceToGameObject(executorMovementSoundInstance, transform);

			executorMovementSoundInstance.setParameterByName("MovementType", 0);
			executorMovementSoundInstance.setParameterByName("EnemyFootstepStrength", enemyFootstepStrength);
			executorMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

			executorMovementSoundInstance.start();
			executorMovementSoundInstance.release();
			oldTime = currentTime;
		}
	}

	/// <summary>
	/// Public and also called from the swing and right-foot attack handlers, so presence one-shots
	/// mark both animation cues and attacks.
	/// </summary>
	public void OnPresence()
	{
		var executorMovementSoundInstance = RuntimeManager.CreateInstance(executorMovementSound);

		RuntimeManager.AttachInstanceToGameObject(executorMovementSoundInstance, transform);

		executorMovementSoundInstance.setParameterByName("MovementType", 1);
		executorMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

		executorMovementSoundInstance.start();
		executorMovementSoundInstance.release();
	}

	private void OnScuff()
	{
		var executorMovementSoundInstance = RuntimeManager.CreateInstance(executorMovementSound);

		RuntimeManager.AttachInstanceToGameObject(executorMovementSoundInstance, transform);

		executorMovementSoundInstance.setParameterByName("MovementType", 2);
		executorMovementSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);

		executorMovementSoundInstance.start();
		executorMovementSoundInstance.release();
	}

	private void OnBreath()
	{
		var breathPhase = enemyAnimationController.breathState;

		// "In" sets BreathState 1 and "Out" sets 2; any other value leaves the parameter as it
		// was.
		if (breathPhase == "In")
		{
			executorSoundInstance.setParameterByName("BreathState", 1);
		}
		else if (breathPhase == "Out")
		{
			executorSoundInstance.setParameterByName("BreathState", 2);
		}
	}

	private void OnCombatEnter()
	{
		executorSoundInstance.setParameterByName("EnemyStates", 1f);
		// Counts this executor once however many enter events arrive, then resends the total to
		// the global parameter.
		if (!hasEnteredCombat)
		{
			hasEnteredCombat = true;
			engagedEnemyCounter++;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnCombatLeave()
	{
		executorSoundInstance.setParameterByName("EnemyStates", 0f);
		// Decrements only if counted, so a leave without an enter does not lower the shared total.
		if (hasEnteredCombat)
		{
			hasEnteredCombat = false;
			engagedEnemyCounter--;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnAttackSword()
	{
		var swordAttackSwingType = enemyAnimationController.attackSwordAnimationPhase;

		// Order matters because some checks are substring tests: a phase containing both "Swing"
		// and "Heavy" maps to 3, and "JumpAttackStart" is matched exactly before the "Land" test.
		// Only GruntStart also sets attack type 0 and EnemyStates 2.
		if (swordAttackSwingType == "GruntStart")
		{
			executorSoundInstance.setParameterByName("Executor_AttackPhase", 1f);
			executorSoundInstance.setParameterByName("Executor_AttackTypes", 0f);
			executorSoundInstance.setParameterByName("EnemyStates", 2f);
		}
		else if (swordAttackSwingType == "GruntEnd")
		{
			executorSoundInstance.setParameterByName("Executor_AttackPhase", 2f);
		}
		else if (swordAttackSwingType.Contains("Swing"))
		{
			executorSoundInstance.setParameterByName("Executor_AttackPhase", 3f);
			// A swing also fires a presence one-shot on the movement event.
			OnPresence();
		}
		else if (swordAttackSwingType.Contains("Heavy"))
		{
			executorSoundInstance.setParameterByName("Executor_AttackPhase", 4f);
		}
		else if (swordAttackSwingType == "JumpAttackStart")
		{
			executorSoundInstance.setParameterByName("Executor_AttackPhase", 5f);
		}
		else if (swordAttackSwingType.Contains("Land"))
		{
			executorSoundInstance.setParameterByName("Executor_AttackPhase", 6f);
		}
	}

	private void OnAttackStart_RFoot()
	{
		var stompingFoot = enemyAnimationController.inquisitor_AttackState_RFoot;

		// Begin and Stomp both put the loop in EnemyStates 2, with attack types 3 and 4; only
		// Begin adds a presence one-shot. The two checks are separate ifs, but one string can
		// match only one of them.
		if (stompingFoot == "Begin")
		{
			executorSoundInstance.setParameterByName("Executor_AttackTypes", 3f);
			executorSoundInstance.setParameterByName("EnemyStates", 2f);
			OnPresence();
		}
		if (stompingFoot == "Stomp")
		{
			executorSoundInstance.setParameterByName("Executor_AttackTypes", 4f);
			executorSoundInstance.setParameterByName("EnemyStates", 2f);
		}
	}

	private void OnDamageReceived(S_Damage damage, float amount)
	{
		executorSoundInstance.setParameterByName("EnemyHitReceived", 1f);
	}

	private void OnDeath()
	{
		// Death sets EnemyStates 4 on the loop, which keeps playing until it goes out of range or
		// this component is destroyed.
		executorSoundInstance.setParameterByName("EnemyStates", 4f);
		// Death lowers the shared count only if this enemy is still engaged.
		if (hasEnteredCombat)
		{
			hasEnteredCombat = false;
			engagedEnemyCounter--;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnDestroy()
	{
		// Releases the loop and drops this executor from the shared count; the lowered count is
		// not pushed to playerIsEngaged from here.
		releaseSound();
		if (hasEnteredCombat)
		{
			engagedEnemyCounter--;
		}
		StopCoroutine(CheckDistance());
	}
}
