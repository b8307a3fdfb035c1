/*
 * Drives FMOD audio for a generic enemy: one looping sound that lives only while the player is
 * within distanceThreshold, plus one-shot footsteps. After Start, GetReferenceToEnemyBase finds
 * the animation controller by reflection, wires combat, death, step and attack listeners, and
 * starts CheckDistance. CheckDistance polls every updateTick seconds, starting or stopping
 * UpdateDistance along with the loop, and UpdateDistance streams distanceToPlayer into it. Combat,
 * attack, hit and death events only change parameters on the loop, while a static engaged count is
 * sent to the global playerIsEngaged parameter.
 */
using System.Collections;
using System.Reflection;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_EnemyBase : MonoBehaviour
{
	[SerializeField] [Header("Enemy Sound Cue (by type)")]
	public EventReference enemySound;
	public EventInstance enemySoundInstance;

	[SerializeField] [Header("Enemy Footstep Cue (by type)")]
	public EventReference enemyFootstepSound;

	public float updateTick = 2f;
	public float distanceThreshold = 45f;

	/// <summary>
	/// True from startSound until releaseSound, so no second loop is created while one plays.
	/// </summary>
	private bool isPlayingSound;
	public S_Character_EnemyBase thisEnemy;

	private S_AnimationController enemyAnimationController;

	private S_Player_Character playerCharacter;
	public float distanceToPlayer;

	private string enemyType;

	/// <summary>
	/// Static, shared by every S_FMOD_EnemyBase, and separate from the counts of the other enemy
	/// sound classes that write the same global parameter.
	/// </summary>
	private static int engagedEnemyCounter;

	private bool hasEnteredCombat;

	/// <summary>
	/// True after the first CheckDistance pass; OnEnable restarts the loops only once setup has
	/// finished.
	/// </summary>
	public bool firstStartedCoroutine;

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
			// Picks the first non-null field whose declared type is exactly S_AnimationController;
			// until one exists, the search repeats every half second.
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
						// The player must be set before CheckDistance starts, because its first
						// pass reads the player's position.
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
			// Example: with the threshold at 45, an enemy 20 units away starts the loop; later at
			// 60 units UpdateDistance is stopped and the instance is released with a fade-out.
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
			// Refreshed every 0.05 seconds; the footstep one-shot reuses this cached value.
			distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
			enemySoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
			yield return new WaitForSeconds(0.05f);
		}
	}

	private void OnEnable()
	{
		// Check if the coroutine has been started before
		if (firstStartedCoroutine)
		{
			// Both running loops are stopped first so a restart cannot leave two copies of either;
			// UpdateDistance comes back only while the loop sound is playing.
			if (checkDistanceCoroutine != null)
			{
				StopCoroutine(checkDistanceCoroutine);
			}
			if (updateDistanceCoroutine != null)
			{
				StopCoroutine(updateDistanceCoroutine);
				updateDistanceCoroutine = null;
			}
			if (isPlayingSound)
			{
				updateDistanceCoroutine = StartCoroutine(UpdateDistance());
			}
			checkDistanceCoroutine = StartCoroutine(CheckDistance());
		}
	}

	public void startSound()
	{
		enemySoundInstance = RuntimeManager.CreateInstance(enemySound);
		// Attached to this transform so the 3D position follows the enemy.
		RuntimeManager.AttachInstanceToGameObject(enemySoundInstance, transform);
		enemySoundInstance.start();
	}

	public void releaseSound()
	{
		// The fade-out is allowed, and release frees the instance once it has stopped.
		enemySoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
		enemySoundInstance.release();
	}

	private void OnCombatEnter()
	{
		enemySoundInstance.setParameterByName("EnemyStates", 1f);
		// One counter is shared by all enemies, so playerIsEngaged reflects the total over all
		// enemies.
		if (!hasEnteredCombat)
		{
			hasEnteredCombat = true;
			engagedEnemyCounter++;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnCombatLeave()
	{
		enemySoundInstance.setParameterByName("EnemyStates", 0f);
		// Decrements only if this enemy was counted, so a leave without an enter cannot lower the
		// shared total.
		if (hasEnteredCombat)
		{
			hasEnteredCombat = false;
			engagedEnemyCounter--;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnAttack()
	{
		// Every attack sets EnemyStates 2 except "RunJumpAttack_Begin", which leaves the current
		// state unchanged; any other string, null included, sets 2.
		if (enemyAnimationController.fmodGenericAttackType != "RunJumpAttack_Begin")
		{
			enemySoundInstance.setParameterByName("EnemyStates", 2f);
		}
	}

	private void OnDamageReceived(S_Damage damage, float amount)
	{
		// The parameter is set to 1 and returned to 0 on the next frame.
		enemySoundInstance.setParameterByName("EnemyHitReceived", 1f);
		StartCoroutine(ResetHitReceived());
	}

	private IEnumerator ResetHitReceived()
	{
		// One frame later the hit parameter returns to 0, giving a one-frame pulse per hit.
		yield return null;
		enemySoundInstance.setParameterByName("EnemyHitReceived", 0f);
	}

	private void OnDeath()
	{
		enemySoundInstance.setParameterByName("EnemyStates", 4f);
		// Lowers the shared count only if this enemy is still engaged.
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
		// Passes the cached distance, which no longer updates once the player has left range.
		enemyFootstepSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
		enemyFootstepSoundInstance.start();
		enemyFootstepSoundInstance.release();
	}

	private void OnDestroy()
	{
		// Releases the loop and drops this enemy from the shared count; the lowered count is not
		// sent to playerIsEngaged from here.
		releaseSound();
		if (hasEnteredCombat)
		{
			engagedEnemyCounter--;
		}
	}
}
