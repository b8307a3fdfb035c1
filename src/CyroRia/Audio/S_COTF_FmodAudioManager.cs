/*
 * Drives the Sanctuary of the Forlorn audio through FMOD. startEvents creates three events
 * together: a music cue, an ambience bed pinned to the listener object, and a mix snapshot.
 * stopEvents stops all three, and isPlayingSound keeps a second start from layering new instances.
 * startFromSanctuary is the entry point: it resets shared global parameters, then flags a first
 * crossing from the account's crossing count. Paired inner and outer trigger callbacks restart or
 * stop the set depending on which trigger the player leaves last, and an interaction hook plays a
 * one-time stinger on a first crossing.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.Characters;

namespace CyroRia.Audio {

	public class S_COTF_FmodAudioManager : MonoBehaviour
	{
		[Header("Areas")]
		[Header("")]
		[Header("Sanctuary of the Forlorn")]
		[Header("")]

		
		
		[Header("COTF music Cue")]
		[SerializeField] public EventReference musicCue;
		public EventInstance musicInstance;
		
		[Header("First Crossing Stinger")]
		[SerializeField] public EventReference firstCrossingStinger;
		public EventInstance firstCrossingStingerInstance;
		
		[Header("CotF Ambience")]
		[SerializeField] public EventReference ambience;
		public EventInstance ambienceInstance;

		[Header("Sanctuary mix snapshot")]
		[SerializeField] public EventReference sanctuarySnapshot;
		EventInstance sanctuarySnapshotInstance;		
		
		[Header("Audio Listener Reference")]
		[SerializeField] public GameObject audioListener;

		public Transform fmodListenerPosition;
		
		S_Player_Character playerCharacter;

		public bool isPlayingSound = false;

		private bool isInInnerTrigger = false;
		private bool isInOuterTrigger = false;
		public bool isInSanctuary = false;

		/// <summary>
		/// Copied from the account in startFromSanctuary; until then it holds 0, so
		/// onAbsalomInterraction and OnTriggerEnter treat the run as a first crossing.
		/// </summary>
		long totalCrossings;

		public bool absalomInterracted = false;

		public static S_COTF_FmodAudioManager instance { get; private set; } // singleton

		/// <summary>
		/// A second manager only logs an error and still replaces instance, so the last one to wake
		/// is the one other scripts reach.
		/// </summary>
		public void Awake()
		{
			if (instance != null) //check if another instance exists in the scene
			{
				Debug.LogError("Found more than one Fmod Audio Manager in the scene.");
			}			
			instance = this; //set this to the instance of this manager.
		}
		
		public void startFromSanctuary()
		{
			playerCharacter = S_Player_Character.instance;
			setInitialFmodParameters();
			startEvents();
			
			// check if first crossing to play first crossing stinger
			totalCrossings = S_AccountManager.TotalCrossings;
			if (totalCrossings == 0)
			{
				// Example: an account with 0 crossings sets isFirstCrossing to 1, and any other
				// count sets it to 0; it is written after startEvents as a global parameter, so it
				// applies to the events already started.
				RuntimeManager.StudioSystem.setParameterByName("isFirstCrossing", 1f);
			}
			else
			{
				RuntimeManager.StudioSystem.setParameterByName("isFirstCrossing", 0f);
			}
		}

		public void setInitialFmodParameters()
		{
			RuntimeManager.StudioSystem.setParameterByName("DefeatedBoss", 0);
			RuntimeManager.StudioSystem.setParameterByName("dryWet", 0);
			RuntimeManager.StudioSystem.setParameterByName("isOnBridge", 0);
		}

		public void onInnerTriggerEnter()
		{
			isInInnerTrigger = true;
		}
		
		/// <summary>
		/// Leaving the inner trigger while still inside the outer one means the player is moving
		/// outward, so the set stops. Example: walking out, outer enter sets its flag, then inner
		/// exit sees it true and stops.
		/// </summary>
		public void onInnerTriggerExit()
		{
			if (isInOuterTrigger)
			{
				isInSanctuary = false;
				stopEvents();
			}
			isInInnerTrigger = false;
		}
		
		public void onOuterTriggerEnter()
		{
			isInOuterTrigger = true;
		}
		
		/// <summary>
		/// Mirror of onInnerTriggerExit: leaving the outer trigger while still inside the inner one
		/// means moving inward, so the set starts again; startEvents ignores the call if it is
		/// already playing.
		/// </summary>
		public void onOuterTriggerExit()
		{
			if(isInInnerTrigger)
			{
				isInSanctuary = true;
				startEvents();
			}
			isInOuterTrigger = false;
		}
		

		public void startEvents()
		{			
			if (!isPlayingSound)
			{
				fmodListenerPosition = audioListener.transform;
				ambienceInstance = RuntimeManager.CreateInstance(ambience);
				RuntimeManager.AttachInstanceToGameObject(ambienceInstance, fmodListenerPosition);
				sanctuarySnapshotInstance = RuntimeManager.CreateInstance(sanctuarySnapshot);
				
				musicInstance = RuntimeManager.CreateInstance(musicCue);

				isInSanctuary = true;
				
				// Each instance is released right after starting; FMOD keeps it alive until it
				// stops, and the stored handle stays usable for stopEvents.
				musicInstance.start();
				musicInstance.release();

				ambienceInstance.start();
				ambienceInstance.release();
				
				sanctuarySnapshotInstance.start();
				sanctuarySnapshotInstance.release();

				isPlayingSound = true;

				// Requires the settlement manager singleton to exist, otherwise this throws after
				// the sounds have started.
				S_FMOD_FS_AudioManager.instance.previousArea = "Sanctuary";
			}
		}

		public void onRunStopped()
		{
			stopEvents();
			Debug.Log("S_FMOD_SOTF_AudioManager / onRunStopped");
		}

		public void stopEvents()
		{
			// ALLOWFADEOUT lets each event run its fade before ending; clearing isPlayingSound
			// lets the next startEvents create fresh instances.
			ambienceInstance.stop(STOP_MODE.ALLOWFADEOUT);
			musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
			sanctuarySnapshotInstance.stop(STOP_MODE.ALLOWFADEOUT);
			isPlayingSound = false;
		}
		
		public void onAbsalomInterraction()
		{
			// absalomInterracted limits the stinger to one play per component lifetime, and only
			// when the stored crossing count is 0.
			if (totalCrossings == 0 && !absalomInterracted)
			{
				firstCrossingStingerInstance = RuntimeManager.CreateInstance(firstCrossingStinger);
				firstCrossingStingerInstance.start();
				firstCrossingStingerInstance.release();
				
				absalomInterracted = true;
			}
		}

		public void OnTriggerEnter(Collider other)
		{
			// Only the player's capsule collider counts, so other player colliders entering do not
			// set isOnBridge; only setInitialFmodParameters sets it back to 0.
			if (other.tag == "Player" && other is CapsuleCollider && totalCrossings == 0)
			{
				RuntimeManager.StudioSystem.setParameterByName("isOnBridge", 1);
			}
			
		}

	}
}
