/*
 * A simpler well that always opens the stars screen on interaction and shares the static
 * PlayerAtTheWell flag with S_WellOfStars through OverridePlayerAtTheWell. Its trigger and prompt
 * handling follows the same rules but has no combat or death listeners. Entering combat while
 * inside is therefore noticed only when the game resumes or a trigger event fires.
 */
using I2.Loc;
using CyroRia.Characters;
using CyroRia.UI;
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.Stars
{
    public class S_WellOfStars_World : MonoBehaviour, IInteractable
    {
		[SerializeField] private Light _light;
		[SerializeField] private Transform _attachmentPoint;
		[SerializeField] private string _openStarsActionTerm = "UI/Stars";

		private List<S_Character> overlappedCharacters;
		private S_UI_InteractionActionDisplay interactionDisplay;

		void Start()
		{
			S_UI_IngameUI.OnGameResumed.AddListener(CheckActivity);
			overlappedCharacters = new List<S_Character>();
		}

		public string GetActionTerm()
		{
			return _openStarsActionTerm;
		}

		public Transform GetAttachmentPoint()
		{
			return _attachmentPoint;
		}

		public string GetLockedTerm()
		{
			return string.Empty;
		}

		public void Interact(S_Character instigator)
		{
			S_UI_IngameUI.ShowWellOfStarsDisplay();
		}

		public bool IsInteractable()
		{
			return !S_UI_DialogueController.DialogueRunning;
		}

		/// <summary>
		/// Counts each non-trigger player collider once and raises the shared flag for every well.
		/// </summary>
		void OnTriggerEnter(Collider other)
		{
			if (!other.isTrigger)
			{
				S_Player_Character character = other.GetComponent<S_Player_Character>();
				if (character != null && !overlappedCharacters.Contains(character))
				{
					overlappedCharacters.Add(character);
					S_WellOfStars.OverridePlayerAtTheWell(true);
					CheckActivity();
				}
			}
		}

		void OnTriggerExit(Collider other)
		{
			if (!other.isTrigger)
			{
				S_Player_Character character = other.GetComponent<S_Player_Character>();
				if (character != null && overlappedCharacters.Contains(character))
				{
					overlappedCharacters.Remove(character);
					S_WellOfStars.OverridePlayerAtTheWell(false);
					CheckActivity();
				}
			}
		}

		/// <summary>
		/// Checks only the first overlapped character. The prompt appears when someone is present,
		/// no dialogue is running, and that character is out of combat and alive.
		/// </summary>
		void CheckActivity()
		{
			bool active = true;
			if (overlappedCharacters.Count == 0)
			{
				active = false;
			}
			else if (S_UI_DialogueController.DialogueRunning)
			{
				active = false;
			}
			else if (overlappedCharacters[0].InCombat)
			{
				active = false;
			}
			else if (!overlappedCharacters[0].Alive)
			{
				active = false;
			}

			if (active)
			{
				if (interactionDisplay == null)
				{
					interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
				}

				interactionDisplay.Init(this);
			}
			else
			{
				if (interactionDisplay != null)
				{
					interactionDisplay.Hide();
				}

				interactionDisplay = null;
			}
		}

		/// <summary>
		/// Raises the light by 2 per second while it is below 1, so from 0 it reaches full in half
		/// a second and may end slightly above 1.
		/// </summary>
		void Update()
        {
			if(_light.intensity < 1f)
            {
				_light.intensity += Time.deltaTime * 2f;
            }
        }
	}
}
