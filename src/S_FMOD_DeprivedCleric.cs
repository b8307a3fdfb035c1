/*
 * Drives the FMOD audio of a cleric enemy. A looping sound is created and released as the player
 * crosses distanceThreshold, and one-shots play for steps and attacks. Start finds the enemy
 * component, and GetReferenceToEnemyBase retries by reflection until the animation controller is
 * found, then wires listeners and starts CheckDistance, keeping its handle. CheckDistance polls
 * every updateTick seconds and starts or stops UpdateDistance, which streams distanceToPlayer into
 * the loop. Combat and death change EnemyStates and a static engaged count sent to
 * playerIsEngaged, and a hit pulses EnemyHitReceived for one frame.
 */
using System.Collections;
using System.Reflection;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_DeprivedCleric : MonoBehaviour
{
	public EventReference enemySoundBase;
	public EventReference enemyAttackSound;
	public EventReference enemyFootstepSound;
	public EventInstance enemySoundBaseInstance;

	/// <summary>
	/// True from startSound until releaseSound, so CheckDistance and OnEnable never start a second
	/// loop.
	/// </summary>
	private bool isPlayingSound;
	public S_Character_EnemyBase thisEnemy;

	private S_AnimationController enemyAnimationController;

	public float updateTick = 2f;
	public float distanceThreshold = 45f;
	private S_Player_Character playerCharacter;
	public float distanceToPlayer;

	private string enemyType;

	/// <summary>
	/// Static and shared by all clerics only; the other enemy sound classes keep their own counts
	/// but write the same global parameter.
	/// </summary>
	private static int engagedEnemyCounter;

	private bool hasEnteredCombat;

	/// <summary>
	/// Becomes true after the first CheckDistance pass and gates the restart in OnEnable.
	/// </summary>
	public bool firstStartedCoroutine;

	/// <summary>
	/// Keeping both handles lets OnEnable stop just these two loops instead of every coroutine, so
	/// a pending ResetHitReceived can still run.
	/// </summary>
	private Coroutine updateDistanceCoroutine;

	private Coroutine checkDistanceCoroutine;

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
			// if none is found, it tries again after half a second.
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
						thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
						thisEnemy.OnDeath.AddListener(OnDeath);
						enemyAnimationController.OnStep.AddListener(OnStep);
						enemyAnimationController.OnFmodGenericAttack.AddListener(OnAttack);
						// playerCharacter must be set before CheckDistance starts, since its first
						// pass reads the player's position at once.
						playerCharacter = S_Player_Character.instance;
						checkDistanceCoroutine = StartCoroutine(CheckDistance());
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
			// The test is strictly below the threshold, so at exactly 45 units the loop counts as
			// out of range.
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
			// Refreshed about 20 times a second and also cached for the footstep one-shot.
			distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
			enemySoundBaseInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
			yield return new WaitForSeconds(0.05f);
		}
	}

	private void OnEnable()
	{
		// Check if the coroutine has been started before
		if (firstStartedCoroutine)
		{
			if (checkDistanceCoroutine != null)
			{
				// Stops the previous CheckDistance before starting a new one, so two copies never
				// poll side by side.
				StopCoroutine(checkDistanceCoroutine);
			}
			checkDistanceCoroutine = StartCoroutine(CheckDistance());
			// UpdateDistance is restarted only while the loop plays; otherwise the next
			// CheckDistance pass starts it if the player is in range.
			if (isPlayingSound)
			{
				if (updateDistanceCoroutine != null)
				{
					StopCoroutine(updateDistanceCoroutine);
				}
				updateDistanceCoroutine = StartCoroutine(UpdateDistance());
			}
		}
	}

	public void startSound()
	{
		enemySoundBaseInstance = RuntimeManager.CreateInstance(enemySoundBase);
		RuntimeManager.AttachInstanceToGameObject(enemySoundBaseInstance, transform);
		enemySoundBaseInstance.start();
	}

	public void releaseSound()
	{
		enemySoundBaseInstance.stop(STOP_MODE.ALLOWFADEOUT);
		enemySoundBaseInstance.release();
	}

	private void OnCombatEnter()
	{
		enemySoundBaseInstance.setParameterByName("EnemyStates", 1f);
		// The count is shared by all instances and pushed to the global parameter as a total.
		if (!hasEnteredCombat)
		{
			hasEnteredCombat = true;
			engagedEnemyCounter++;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnCombatLeave()
	{
		enemySoundBaseInstance.setParameterByName("EnemyStates", 0f);
		if (hasEnteredCombat)
		{
			hasEnteredCombat = false;
			engagedEnemyCounter--;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnAttack()
	{
		// The attack string is read at the moment the event fires.
		var attackType = enemyAnimationController.fmodGenericAttackType;
		Debug.Log("OnAttack");

		var enemyAttackSoundInstance = RuntimeManager.CreateInstance(enemyAttackSound);

		RuntimeManager.AttachInstanceToGameObject(enemyAttackSoundInstance, transform);

		// "MagicPebble" must match exactly and gives type 1. The swing check is a substring test,
		// so "MagicSwing_Begin" gives type 2 with phase 1, and a swing string containing "Hit"
		// gives phase 2. Any other string keeps the event defaults.
		if (attackType == "MagicPebble")
		{
			enemyAttackSoundInstance.setParameterByName("DeprivedCleric_AttackType", 1);
		}
		else if (attackType.Contains("MagicSwing"))
		{
			Debug.Log("magicSwing");
			enemyAttackSoundInstance.setParameterByName("DeprivedCleric_AttackType", 2);
			if (attackType.Contains("Begin"))
			{
				enemyAttackSoundInstance.setParameterByName("Enemy_AttackPhase", 1);
				Debug.Log("begin");
			}
			else if (attackType.Contains("Hit"))
			{
				enemyAttackSoundInstance.setParameterByName("Enemy_AttackPhase", 2);
				Debug.Log("hit");
			}
		}

		enemyAttackSoundInstance.start();
		// Releasing right after start lets the one-shot finish and then free itself.
		enemyAttackSoundInstance.release();
	}

	private void OnDamageReceived(S_Damage damage, float amount)
	{
		// The 1 is held for a frame so FMOD picks it up before it is set back to 0.
		enemySoundBaseInstance.setParameterByName("EnemyHitReceived", 1f);
		StartCoroutine(ResetHitReceived());
	}

	private IEnumerator ResetHitReceived()
	{
		// Waits one frame before clearing, so two hits in the same frame still give a single
		// 1-then-0 pulse.
		yield return null;
		enemySoundBaseInstance.setParameterByName("EnemyHitReceived", 0f);
	}

	private void OnDeath()
	{
		enemySoundBaseInstance.setParameterByName("EnemyStates", 4f);
		// Death lowers the shared count only if this enemy is still engaged.
		if (hasEnteredCombat)
		{
			hasEnteredCombat = false;
			engagedEnemyCounter--;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnStep()
	{
		//Play footstep sound
		var enemyFootstepSoundInstance = RuntimeManager.CreateInstance(enemyFootstepSound);
		RuntimeManager.AttachInstanceToGameObject(enemyFootstepSoundInstance, transform);
		// Uses the last cached distance, which stops changing once the player is out of range.
		enemyFootstepSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
		enemyFootstepSoundInstance.start();
		enemyFootstepSoundInstance.release();
	}

	private void OnDestroy()
	{
		// Releases the loop and removes this cleric from the shared count; the lowered count is
		// not sent to playerIsEngaged here.
		releaseSound();
		if (hasEnteredCombat)
		{
			engagedEnemyCounter--;
		}
	}
}
