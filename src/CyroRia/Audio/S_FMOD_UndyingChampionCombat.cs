/*
 * Maps the champion boss's combat events and the player's death onto global FMOD parameters, so
 * the music follows the fight.
 */
using UnityEngine;
using FMODUnity;
using CyroRia.Characters;

namespace CyroRia.Audio {

	public class S_FMOD_UndyingChampionCombat : MonoBehaviour
	{		
		[Header("Undying Champion GameObject")]
		[SerializeField] public GameObject undyingChampionObject;
		[SerializeField] public S_Character_Boss_Champion undyingChampion;

		
		S_Player_Character playerCharacter;

		void Start()
		{
			// If the object lacks the boss component, no boss events are wired, yet player death
			// still resets undyingChampionEngaged.
			undyingChampion = undyingChampionObject.GetComponent<S_Character_Boss_Champion>();
			if (undyingChampion != null)
			{
				undyingChampion.OnCombatEnter.AddListener(onCombatEnter);
				undyingChampion.OnDeath.AddListener(onDeath);
				undyingChampion.OnEnraged.AddListener(onEnraged);
			}
			
			playerCharacter = S_Player_Character.instance;
			playerCharacter.OnDeath.AddListener (onDeath);
		}
		
		void onCombatEnter()
		{
			RuntimeManager.StudioSystem.setParameterByName("undyingChampionEngaged", 1f);
		}
		
		/// <summary>
		/// Shared by boss death and player death, so either one ends the engaged state;
		/// undyingChampionEnraged is only ever set to 1 here.
		/// </summary>
		void onDeath()
		{
			RuntimeManager.StudioSystem.setParameterByName("undyingChampionEngaged", 0f);
		}
		
		void onEnraged()
		{
			RuntimeManager.StudioSystem.setParameterByName("undyingChampionEnraged", 1f);
		}
	}
}
