/*
 * Plays the main menu's ambience, close-range ambience, music and mix snapshot through FMOD. All
 * are created and started on enable and released at once, so FMOD frees each one after it stops.
 * UI hooks play hover and button sounds, with ButtonScale choosing the press variant. PlayMusic
 * tells the running music that a key was pressed. SceneTransition, reached through the main menu's
 * continue event, sets StartedRun and fades every menu event out. A mute master snapshot starts
 * only on the first enable of this component.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.MainMenu;

namespace CyroRia.Audio {

	public class S_FMOD_MM_AudioManager : MonoBehaviour
	{
		[Header("General Cues")]
		[Header("Music Cue")]
		[SerializeField] public EventReference musicCue;
		public EventInstance musicInstance;
		
		[Header("Ambience")]
		[SerializeField] public EventReference ambience;
		public EventInstance ambienceInstance;
		
		[Header("Ambience Close")]
		[SerializeField] public EventReference ambienceClose;
		public EventInstance ambienceInstanceClose;
		public GameObject ambienceCloseDistanceReference;

		[Header("UI")]
		[SerializeField] public EventReference flashScreen;
		[SerializeField] public EventReference buttonHover;
		[SerializeField] public EventReference buttonPress;
		EventInstance buttonPressInstance;	


		[Header("MainMenu mix snapshot")]
		[SerializeField] public EventReference mainMenuSnapshot;
		EventInstance mainMenuSnapshotInstance;
		
		[Header("Mute Master mix snapshot")]
		[SerializeField] public EventReference muteMasterSnapshot;
		EventInstance muteMasterSnapshotInstance;

		[Header("Referenced Scripts")]
		[SerializeField] private S_MM_PressAnyKeyToStart anyKeyPress;
		[SerializeField] private S_MM_Settings settings;

		[Header("Audio Listener Reference")]
		[SerializeField] public GameObject audioListener;

		private Transform fmodListenerPosition;

		private bool musicPlaying;
		
		private bool gameplayStarted = false;

		/// <summary>
		/// False until the first PlayHover call, which plays nothing and only sets it.
		/// </summary>
		private bool hoverEnabled = false;


		[Header("MainMenu Reference")]
		public GameObject mainMenuGameObject;
		public S_MM_MainMenu mainMenuScript;

		public static S_FMOD_MM_AudioManager instance { get; private set; } // singleton

		private void Awake()
		{
			if (instance != null) //check if another instance exists in the scene
			{
				Debug.LogError("Found more than one Fmod Audio Manager in the scene.");
			}			
			instance = this; //set this to the instance of this manager.
		}

		private void OnEnable()
		{
			
			fmodListenerPosition = audioListener.transform;
			// Reset to 0 on every enable; SceneTransition raises it to 1.
			RuntimeManager.StudioSystem.setParameterByName("StartedRun", 0);
			
			ambienceInstance = RuntimeManager.CreateInstance(ambience);
			RuntimeManager.AttachInstanceToGameObject(ambienceInstance, fmodListenerPosition);
			ambienceInstance.start();
			ambienceInstance.release();
			
			ambienceInstanceClose = RuntimeManager.CreateInstance(ambienceClose);
			// The close ambience is placed at its own reference object rather than at the
			// listener.
			RuntimeManager.AttachInstanceToGameObject(ambienceInstanceClose, ambienceCloseDistanceReference.transform);
			ambienceInstanceClose.start();
			ambienceInstanceClose.release();

			musicInstance = RuntimeManager.CreateInstance(musicCue);
			musicInstance.start();
			musicInstance.release();


			
			mainMenuSnapshotInstance = RuntimeManager.CreateInstance(mainMenuSnapshot);
			mainMenuSnapshotInstance.start();
			mainMenuSnapshotInstance.release();

			// gameplayStarted persists across disable and enable of this component, so later
			// enables skip the mute snapshot.
			if (!gameplayStarted)
			{
				muteMasterSnapshotInstance = RuntimeManager.CreateInstance(muteMasterSnapshot);
				muteMasterSnapshotInstance.start();
				muteMasterSnapshotInstance.release();
				gameplayStarted = true;
			}
			
			
			mainMenuScript = mainMenuGameObject.GetComponent<S_MM_MainMenu>();
			// Pressing continue on the main menu routes to onContinueRun; the referenced object
			// must carry S_MM_MainMenu.
			mainMenuScript.OnContinueRunPressed.AddListener(onContinueRun);

			
		}

		public void PlayHover()
		{
			if (hoverEnabled)
			{
				RuntimeManager.PlayOneShot(buttonHover);
				
			}
			hoverEnabled = true;
		}

		public void PlayButtonNormal()
		{
			buttonPressInstance = RuntimeManager.CreateInstance(buttonPress);
			// Set on this instance before start, so only this press uses scale 0; PlayButtonLarge
			// does the same with 2.
			buttonPressInstance.setParameterByName("ButtonScale", 0f);
			buttonPressInstance.start();
			buttonPressInstance.release();
		}

		public void PlayButtonLarge()
		{
			buttonPressInstance = RuntimeManager.CreateInstance(buttonPress);
			buttonPressInstance.setParameterByName("ButtonScale", 2f);
			buttonPressInstance.start();
			buttonPressInstance.release();
		}

		public void PlayMusic()
		{
			// musicPlaying is toggled here and in SceneTransition, not set. Example: PlayMusic
			// makes it true and blocks repeats, then SceneTransition makes it false; if
			// SceneTransition runs first it becomes true and PlayMusic is skipped afterwards.
			if(musicPlaying == false)
			{
				musicInstance.setParameterByName("AnyButtonPressed", 1f);
				musicPlaying = !musicPlaying;
				RuntimeManager.PlayOneShot(flashScreen);
			}
		}

		/// <summary>
		/// Produces two press sounds: the one-shot inside SceneTransition and a second instance
		/// from PlayButtonLarge.
		/// </summary>
		public void onContinueRun()
		{
			Debug.Log("Continued");
			SceneTransition();
			PlayButtonLarge();
		}

		public void SceneTransition()
		{
			RuntimeManager.StudioSystem.setParameterByName("StartedRun", 1);
			// Here ButtonScale is set globally before the one-shot, unlike the per-instance value
			// used in PlayButtonNormal and PlayButtonLarge.
			RuntimeManager.StudioSystem.setParameterByName("ButtonScale", 2f);
			RuntimeManager.PlayOneShot(buttonPress);
			
			musicPlaying = !musicPlaying;
			
			// These instances were released on enable, so FMOD frees each one once its fade-out
			// ends.
			musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
			ambienceInstance.stop(STOP_MODE.ALLOWFADEOUT);
			ambienceInstanceClose.stop(STOP_MODE.ALLOWFADEOUT);
			mainMenuSnapshotInstance.stop(STOP_MODE.ALLOWFADEOUT);
		}

		public void PlaySnapshotChange()
		{
		}

	}
}
