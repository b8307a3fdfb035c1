/*
 * Starts a bell event at the bell object and polls the system clock, setting a global parameter to
 * ring it once at the top of each hour. Player death fades the bell out.
 */
using System;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using CyroRia.Characters;


namespace CyroRia.Audio {
	public class S_Fmod_ChurchBell : MonoBehaviour
	{
		[Header("Bell Cue")]
		[SerializeField] public EventReference bellCue;
		public FMOD.Studio.EventInstance bellInstance;
		
		[Header("Bell reference")]
		[SerializeField] public GameObject bellObject;
		Transform bellPosition;

		private bool isRinging = false;
		
		S_Player_Character playerCharacter;

		void Start()
		{
			playerCharacter = S_Player_Character.instance;
			playerCharacter.OnDeath.AddListener (onDeath);
			
			// Polls after 1 second, then every 10 seconds; the string must match the method name.
			InvokeRepeating("checkTime", 1f, 10f);

			bellPosition = bellObject.transform;
			bellInstance = RuntimeManager.CreateInstance(bellCue);
			RuntimeManager.AttachInstanceToGameObject(bellInstance, bellPosition);
			bellInstance.start();
			bellInstance.release();
		}

		void checkTime()
		{
			// A 10-second poll sees minute 0 up to six times; isRinging lets only the first one
			// ring, and any other minute clears it.
			if (DateTime.Now.Minute == 0)
			{
				if (!isRinging)
					{
						ring();
					}			
			}
			else
			{
				isRinging = false;
			}
		}


		public void ring()
		{				
			RuntimeManager.StudioSystem.setParameterByName("BellRung", 1f);
			// Called from checkTime while isRinging is false, so the toggle sets it to true and
			// blocks further rings that minute.
			isRinging = !isRinging;
		}

		public void onDeath()
		{
			bellInstance.stop(STOP_MODE.ALLOWFADEOUT);
		}

	}
}
