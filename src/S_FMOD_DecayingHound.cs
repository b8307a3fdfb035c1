/*
 * Drives the FMOD audio of one hound enemy. It keeps a looping 3D sound alive only while the
 * player is within distanceThreshold, and plays one-shot footstep and attack events from animation
 * callbacks. Start finds the enemy component, then GetReferenceToEnemyBase polls by reflection for
 * the animation controller, wires every listener and starts CheckDistance. CheckDistance polls
 * every updateTick seconds, creating or releasing the loop and starting or stopping
 * UpdateDistance, which feeds distanceToPlayer to the loop and caches it for the one-shots. Combat
 * events set the loop's EnemyStates and keep a static count of engaged hounds that is pushed to
 * the global playerIsEngaged parameter.
 */
using System.Collections;
using System.Reflection;
using FMOD.Studio;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Combat;
using UnityEngine;
using UnityEngine.Events;

public class S_FMOD_DecayingHound : MonoBehaviour
{
	public EventReference decayingHoundSound;

	public EventInstance decayingHoundSoundInstance;

	public EventReference decayingHoundSoundFootstep;
	public EventReference decayingHoundAttackSound;

	/// <summary>
	/// Seconds between range checks in CheckDistance; with 2, a player crossing distanceThreshold
	/// is noticed up to 2 seconds late.
	/// </summary>
	public float updateTick = 2f;
	/// <summary>
	/// Range in world units for the loop: below 45 it is created, and at 45 or beyond it is
	/// released.
	/// </summary>
	public float distanceThreshold = 45f;

	/// <summary>
	/// True from startSound until releaseSound; CheckDistance and OnEnable use it so a second loop
	/// is never started on top of the first.
	/// </summary>
	private bool isPlayingSound;
	public S_Character_EnemyBase thisEnemy;

	private S_AnimationController_Quadriped houndAnimationController;

	private S_Player_Character playerCharacter;

	/// <summary>
	/// Last distance written by UpdateDistance; it stops changing once the player leaves range, so
	/// later one-shots use the last value taken.
	/// </summary>
	public float distanceToPlayer;

	/// <summary>
	/// Static, so shared by all hounds, but separate from the counters of the other enemy sound
	/// classes that also write playerIsEngaged.
	/// </summary>
	private static int engagedEnemyCounter;

	/// <summary>
	/// Makes each hound count at most once in engagedEnemyCounter, however many enter or leave
	/// events arrive.
	/// </summary>
	private bool hasEnteredCombat;

	/// <summary>
	/// Set after the first CheckDistance pass; until then OnEnable does nothing, because setup has
	/// not finished.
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
		while (houndAnimationController == null)
		{
			FieldInfo[] fields;
			// Scans every instance field of the enemy's runtime type and takes the first non-null
			// one declared exactly as S_AnimationController; its value must be an
			// S_AnimationController_Quadriped or the cast throws.
			fields = thisEnemy.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (var field in fields)
			{
				if (field.FieldType == typeof(S_AnimationController))
				{
					houndAnimationController = (S_AnimationController_Quadriped)field.GetValue(thisEnemy);
					if (houndAnimationController != null)
					{
						// Listeners are added once here, since the coroutine ends right after
						// wiring them.
						thisEnemy.OnCombatEnter.AddListener(OnCombatEnter);
						thisEnemy.OnCombatLeave.AddListener(OnCombatLeave);
						thisEnemy.OnDamageReceived.AddListener(OnDamageReceived);
						thisEnemy.OnDeath.AddListener(OnDeath);
						houndAnimationController.OnFmodQuadripedFootstep.AddListener(OnStep);
						houndAnimationController.OnFmodHoundAttackBegin.AddListener(OnAttack);
						houndAnimationController.OnFmodQuadripedBreath.AddListener(OnBreath);
						// The player singleton must exist by now, because CheckDistance reads its
						// position on its first pass.
						playerCharacter = S_Player_Character.instance;
						StartCoroutine(CheckDistance());
						yield break; // Exit the loop when the values are set
					}
				}
			}

			// No usable controller yet, so the search retries every half second until one appears.
			yield return new WaitForSeconds(0.5f);
		}
	}

	public IEnumerator CheckDistance()
	{
		while (true)
		{
			// Example: with the threshold at 45, a hound 30 units away starts UpdateDistance and
			// the loop; once it is 50 away both are stopped and the instance released.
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
			// Refreshed every 0.05 seconds, about 20 times a second, for the loop's
			// distanceToPlayer parameter.
			distanceToPlayer = Vector3.Distance(transform.position, playerCharacter.transform.position);
			decayingHoundSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
			yield return new WaitForSeconds(0.05f);
		}
	}

	private void OnEnable()
	{
		// Check if the coroutine has been started before
		if (firstStartedCoroutine)
		{
			// On re-enable, every coroutine is stopped and exactly one CheckDistance is started
			// again, with UpdateDistance resumed only if the loop was playing.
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
		decayingHoundSoundInstance = RuntimeManager.CreateInstance(decayingHoundSound);
		// Attaching makes the 3D position follow this transform for as long as the instance lives.
		RuntimeManager.AttachInstanceToGameObject(decayingHoundSoundInstance, transform);
		decayingHoundSoundInstance.start();
	}

	public void releaseSound()
	{
		// Stops with a fade-out; release frees the instance once it has finished stopping.
		decayingHoundSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
		decayingHoundSoundInstance.release();
	}

	private void OnCombatEnter()
	{
		decayingHoundSoundInstance.setParameterByName("EnemyStates", 1f);
		// This counter is shared by every hound, so the global playerIsEngaged value is the
		// total over all engaged hounds.
		if (!hasEnteredCombat)
		{
			hasEnteredCombat = true;
			engagedEnemyCounter++;
		}
		// The total is resent on every enter, even a repeated one, but the count itself is not
		// raised twice.
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnCombatLeave()
	{
		decayingHoundSoundInstance.setParameterByName("EnemyStates", 0f);
		if (hasEnteredCombat)
		{
			hasEnteredCombat = false;
			engagedEnemyCounter--;
		}
		RuntimeManager.StudioSystem.setParameterByName("playerIsEngaged", engagedEnemyCounter);
	}

	private void OnAttack()
	{
		// Sets the loop's movement type to 0 during an attack; the attack sound itself is a
		// separate one-shot.
		decayingHoundSoundInstance.setParameterByName("Hound_MovementType", 0f);

		var decayingHoundAttackSoundInstance = RuntimeManager.CreateInstance(decayingHoundAttackSound);

		RuntimeManager.AttachInstanceToGameObject(decayingHoundAttackSoundInstance, transform);

		// Maps the controller's attack string to Hound_AttackType, and for jumps also to
		// Enemy_AttackPhase; any other string leaves the event's own defaults.
		if (houndAnimationController.attackType == "Hound_Left")
		{
			decayingHoundAttackSoundInstance.setParameterByName("Hound_AttackType", 0);
		}
		else if (houndAnimationController.attackType == "Hound_Right")
		{
			decayingHoundAttackSoundInstance.setParameterByName("Hound_AttackType", 1);
		}
		else if (houndAnimationController.attackType == "Hound_JumpBegin")
		{
			decayingHoundAttackSoundInstance.setParameterByName("Hound_AttackType", 2); //Hound_Jump
			decayingHoundAttackSoundInstance.setParameterByName("Enemy_AttackPhase", 1); //Begin
		}
		else if (houndAnimationController.attackType == "Hound_JumpEnd")
		{
			decayingHoundAttackSoundInstance.setParameterByName("Hound_AttackType", 2); //Hound_Jump
			decayingHoundAttackSoundInstance.setParameterByName("Enemy_AttackPhase", 2); //Land
		}

		decayingHoundAttackSoundInstance.setParameterByName("distanceToPlayer", distanceToPlayer);
		decayingHoundAttackSoundInstance.start();
		// Releasing right after start lets the one-shot play to its end and free itself, so no
		// handle is kept.
		decayingHoundAttackSoundInstance.release();
	}

	private void OnDamageReceived(S_Damage damage, float amount)
	{
		decayingHoundSoundInstance.setParameterByName("EnemyHitReceived", 1f);
	}

	private void OnDeath()
	{
		decayingHoundSoundInstance.setParameterByName("Hound_MovementType", 0f);
		decayingHoundSoundInstance.setParameterByName("EnemyStates", 4f);
		// Death lowers the shared count only if this hound is still engaged.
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
		var decayingHoundSoundInstanceFootstep = RuntimeManager.CreateInstance(decayingHoundSoundFootstep);
		RuntimeManager.AttachInstanceToGameObject(decayingHoundSoundInstanceFootstep, transform);

		// The movement type is compared by its name: Walk, Trot and Run give 1, 2 and 3, and any
		// other name leaves the event default.
		if (houndAnimationController.movementType.ToString() == "Walk")
		{
			decayingHoundSoundInstanceFootstep.setParameterByName("Hound_MovementType", 1f);
		}
		else if (houndAnimationController.movementType.ToString() == "Trot")
		{
			decayingHoundSoundInstanceFootstep.setParameterByName("Hound_MovementType", 2f);
		}
		else if (houndAnimationController.movementType.ToString() == "Run")
		{
			decayingHoundSoundInstanceFootstep.setParameterByName("Hound_MovementType", 3f);
		}

		decayingHoundSoundInstanceFootstep.setParameterByName("distanceToPlayer", distanceToPlayer);
		decayingHoundSoundInstanceFootstep.start();
		decayingHoundSoundInstanceFootstep.release();
	}

	private void OnBreath()
	{
	}

	private void OnDestroy()
	{
		// Releases the loop and takes this hound out of the shared count; the lowered count is not
		// pushed to playerIsEngaged here, so FMOD keeps the old value until another hound sends
		// one.
		releaseSound();
		if (hasEnteredCombat)
		{
			engagedEnemyCounter--;
		}
	}
}
