/*
 * Runs the Forsaken Settlement music and ambience through FMOD with the same start/stop guard as
 * the sanctuary manager, and shapes the mix with global parameters. The set can start from the
 * bridge, outside the city with dryWet 0, or from any of four camera triggers wired in Start,
 * inside with dryWet 1. While the player is in the settlement but not the city, Update streams the
 * player's distance to a reference object into settlementThresholdDistance. A first inner/outer
 * trigger pair starts or stops the whole set, and a second pair only flips enteredCity and dryWet,
 * leaving the events playing.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.Characters;


namespace CyroRia.Audio {

	public class S_FMOD_FS_AudioManager : MonoBehaviour
	{
		[Header("Forsaken Settlement")]
		[Header("")]
		
		[Header("Forsaken Settlement music Cue")]
		[SerializeField] public EventReference musicCue;
		public FMOD.Studio.EventInstance musicInstance;
		
		[Header("Forsaken Settlement Ambience")]
		[SerializeField] public EventReference ambience;
		public FMOD.Studio.EventInstance ambienceInstance;

		[Header("Audio Listener Reference")]
		[SerializeField] public GameObject audioListener;

		[Header("End Cutscene Music Cue")]
		[SerializeField] public EventReference endCutsceneMusicCue;
		public FMOD.Studio.EventInstance endCutsceneMusicInstance;



		[Header("Area Transitions / CameraTriggers")]
		[Header("")]
		
		[Header("Gutters Entrance 01")]
		public GameObject settlementCameraTriggerObject_guttersEntrance_01;
		public S_CameraTrigger settlementCameraTrigger_guttersEntrance_01;
		
		[Header("Gutters Entrance 02")]
		public GameObject settlementCameraTriggerObject_guttersEntrance_02;
		public S_CameraTrigger settlementCameraTrigger_guttersEntrance_02;

		[Header("College Entrance")]
		public GameObject settlementCameraTriggerObject_collegeEntrance;
		public S_CameraTrigger settlementCameraTrigger_collegeEntrance;
		
		[Header("Estate Entrance")]
		public GameObject settlementCameraTriggerObject_estateEntrance;
		public S_CameraTrigger settlementCameraTrigger_estateEntrance;

		public Transform fmodListenerPosition;
		
		S_Player_Character playerCharacter;

		private bool isInInnerTrigger = false;
		private bool isInOuterTrigger = false;

		private bool isInInnerTrigger_02 = false;
		private bool isInOuterTrigger_02 = false;

		public bool isInSettlement = false;
		public bool enteredCity = false;

		public GameObject distanceReference;
		
		public bool isPlayingSound = false;
		
		/// <summary>
		/// Written by the sanctuary manager when its events start; this class never reads it.
		/// </summary>
		public string previousArea;

		public static S_FMOD_FS_AudioManager instance { get; private set; } // singleton

		/// <summary>
		/// Same last-wins singleton assignment as the other managers; a duplicate only logs an
		/// error.
		/// </summary>
		public void Awake()
		{
			if (instance != null) //check if another instance exists in the scene
			{
				Debug.LogError("Found more than one Fmod Audio Manager in the scene.");
			}			
			instance = this; //set this to the instance of this manager.
		}

        /// <summary>
        /// Needs all four trigger objects assigned and carrying S_CameraTrigger, and the player
        /// singleton set before this runs; a missing component throws here and leaves the later
        /// triggers unwired.
        /// </summary>
        void Start()
        {
			playerCharacter = S_Player_Character.instance;

			settlementCameraTrigger_guttersEntrance_01 = settlementCameraTriggerObject_guttersEntrance_01.GetComponent<S_CameraTrigger>();
			settlementCameraTrigger_guttersEntrance_01.triggerEvent.AddListener(startFromSettlement);
			
			settlementCameraTrigger_guttersEntrance_02 = settlementCameraTriggerObject_guttersEntrance_02.GetComponent<S_CameraTrigger>();
			settlementCameraTrigger_guttersEntrance_02.triggerEvent.AddListener(startFromSettlement);
			
			settlementCameraTrigger_collegeEntrance = settlementCameraTriggerObject_collegeEntrance.GetComponent<S_CameraTrigger>();
			settlementCameraTrigger_collegeEntrance.triggerEvent.AddListener(startFromSettlement);
			
			settlementCameraTrigger_estateEntrance = settlementCameraTriggerObject_estateEntrance.GetComponent<S_CameraTrigger>();
			settlementCameraTrigger_estateEntrance.triggerEvent.AddListener(startFromSettlement);
        }

        /// <summary>
        /// Example: reference at (0,0,0) and player at (3,0,4) sends 5 to
        /// settlementThresholdDistance each frame; once enteredCity is true the value stops
        /// updating.
        /// </summary>
        public void Update()
        {
	        if (isInSettlement && !enteredCity)
	        {
		        float settlementThresholdDistance;
		        settlementThresholdDistance = Vector3.Distance(distanceReference.transform.position, playerCharacter.transform.position);
		        RuntimeManager.StudioSystem.setParameterByName("settlementThresholdDistance", settlementThresholdDistance);
		        RuntimeManager.StudioSystem.getParameterByName("settlementThresholdDistance", out float parameterValue);
	        }
        }

        /// <summary>
        /// Entering from the bridge leaves enteredCity false, so Update starts feeding the distance
        /// parameter.
        /// </summary>
        public void startFromBridge()
		{
			startEvents();
			
			isInSettlement = true;
			enteredCity = false;
			
			RuntimeManager.StudioSystem.setParameterByName("dryWet", 0);
		}
		
		public void startFromSettlement()
		{
			startEvents();
			
			isInSettlement = true;
			enteredCity = true;
			
			// Update no longer writes the distance once enteredCity is true, so it is pinned to 0
			// here instead of keeping its last streamed value.
			RuntimeManager.StudioSystem.setParameterByName("settlementThresholdDistance", 0);
			RuntimeManager.StudioSystem.setParameterByName("dryWet", 1);
		}

		public void startEvents()
		{
			if (!isPlayingSound)
			{
				// Unlike the sanctuary set there is no snapshot; the ambience follows the listener
				// object and the music is not attached to any object.
				fmodListenerPosition = audioListener.transform;
				ambienceInstance = RuntimeManager.CreateInstance(ambience);
				RuntimeManager.AttachInstanceToGameObject(ambienceInstance, fmodListenerPosition);
				
				musicInstance = RuntimeManager.CreateInstance(musicCue);

				ambienceInstance.start();
				ambienceInstance.release();
				
				musicInstance.start();
				musicInstance.release();

				isPlayingSound = true;
				
				Debug.Log("started settlement");
			}
			
		}

		public void onRunStopped()
		{
			stopEvents();
			Debug.Log("S_FMOD_FS_AudioManager / onRunStopped");
		}
		
		/// <summary>
		/// Stops the end cutscene handle along with the others; clearing isPlayingSound lets a
		/// later start build new instances.
		/// </summary>
		public void stopEvents()
		{
			ambienceInstance.stop(STOP_MODE.ALLOWFADEOUT);
			musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
			endCutsceneMusicInstance.stop(STOP_MODE.ALLOWFADEOUT);
			isPlayingSound = false;
		}

		public void onInnerTriggerEnter()
		{
			isInInnerTrigger = true;
		}
		
		/// <summary>
		/// Same ordering rule as the sanctuary pair: leaving inner while outer is held means
		/// heading out, so events stop; leaving outer while inner is held restarts them.
		/// </summary>
		public void onInnerTriggerExit()
		{
			if (isInOuterTrigger)
			{
				isInSettlement = false;
				stopEvents();
			}
			isInInnerTrigger = false;
		}
		
		public void onOuterTriggerEnter()
		{
			isInOuterTrigger = true;
		}
		
		public void onOuterTriggerExit()
		{
			if(isInInnerTrigger)
			{
				isInSettlement = true;
				startEvents();
			}
			isInOuterTrigger = false;
		}
		
		
		public void onInnerTriggerEnter_02()
		{
			isInInnerTrigger_02 = true;
		}
		
		/// <summary>
		/// The second pair marks the city boundary: heading out sets dryWet 0 and lets Update
		/// stream the distance again, heading in sets dryWet 1 and halts it, without touching the
		/// playing events.
		/// </summary>
		public void onInnerTriggerExit_02()
		{
			if (isInOuterTrigger_02)
			{
				enteredCity = false;
				RuntimeManager.StudioSystem.setParameterByName("dryWet", 0);
			}
			isInInnerTrigger_02 = false;
		}
		
		public void onOuterTriggerEnter_02()
		{
			isInOuterTrigger_02 = true;
		}
		
		public void onOuterTriggerExit_02()
		{
			if(isInInnerTrigger_02)
			{
				enteredCity = true;
				RuntimeManager.StudioSystem.setParameterByName("dryWet", 1);
			}
			isInOuterTrigger_02 = false;
		}

	}
}
