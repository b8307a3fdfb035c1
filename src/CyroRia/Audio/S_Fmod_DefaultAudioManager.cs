/*
 * Starts menu ambience and music on enable and plays UI one-shots through FMOD, exposing itself as
 * a singleton for UI scripts. Button presses share one event. The global ButtonScale parameter is
 * set just before each one-shot and chooses its variant: 0 for normal, 2 for large.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.MainMenu;

namespace CyroRia.Audio {

	public class S_Fmod_DefaultAudioManager : MonoBehaviour
	{
		[Header("Music Cue")]
		[SerializeField] public EventReference musicCue;
		EventInstance musicInstance;
		
		[Header("Ambience")]
		[SerializeField] public EventReference ambience;
		EventInstance ambienceInstance;

		[Header("UI")]
		[SerializeField] public EventReference flashScreen;
		[SerializeField] public EventReference buttonHover;
		[SerializeField] public EventReference buttonPress;


		[Header("Character select mix snapshot")]
		[SerializeField] public EventReference snapshot;
		EventInstance snapshotInstancece;

[Header("Referenced Scripts")]
		[SerializeField] private S_MM_PressAnyKeyToStart anyKeyPress;
		[SerializeField] private S_MM_Settings settings;
		[SerializeField] private S_MM_Button button;

		private bool musicPlaying;

		public static S_Fmod_DefaultAudioManager instance { get; private set; } // singleton

		/// <summary>
		/// A duplicate only logs an error; the last manager to wake still becomes instance.
		/// </summary>
		private void Awake()
		{
			if (instance != null) //check if another instance exists in the scene
			{
				Debug.LogError("Found more than one Fmod Audio Manager in the scene.");
			}			
			instance = this; //set this to the instance of this manager.
		}

		/// <summary>
		/// Each enable creates and starts new instances, overwriting the handles held in these
		/// fields.
		/// </summary>
		private void OnEnable()
		{
			ambienceInstance = RuntimeManager.CreateInstance(ambience);
			ambienceInstance.start();

			musicInstance = RuntimeManager.CreateInstance(musicCue);
			musicInstance.start();
		}

		/// <summary>
		/// Unlike the main menu manager, every hover call plays the sound, including the first.
		/// </summary>
		public void PlayHover()
		{
			RuntimeManager.PlayOneShot(buttonHover);
		}

		public void PlayButtonNormal()
		{
			// ButtonScale stays at this value afterwards, so any other event reading it sees the
			// last press's scale.
			RuntimeManager.StudioSystem.setParameterByName("ButtonScale", 0f);
			RuntimeManager.PlayOneShot(buttonPress);
		}

		public void PlayButtonLarge()
		{
			RuntimeManager.StudioSystem.setParameterByName("ButtonScale", 2f);
			RuntimeManager.PlayOneShot(buttonPress);
		}

	}
}
