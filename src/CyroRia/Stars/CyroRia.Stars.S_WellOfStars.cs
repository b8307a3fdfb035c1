/*
 * Drives a statue that the player uses once to heal and later uses to open the stars screen. Its
 * used state lives in the world completion list under the object's name. UpdateStatus copies that
 * state into _activated and sets the light, particles and colour preset. Completing the configured
 * prophecy card adds XP and drops to the unused statue. Trigger events track a nearby player, set
 * the static flag shared with S_WellOfStars_World, and feed CheckActivity, which shows or hides an
 * interaction prompt.
 */
using I2.Loc;
using CyroRia.Controllers;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.UI;
using CyroRia.VFX;
using CyroRia.World;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.Events;

namespace CyroRia.Stars
{
	public class S_WellOfStars : MonoBehaviour, IInteractable, ICompletable
	{
		[SerializeField] private Transform _attachmentPoint;
		[SerializeField] private Transform _questBubbleAttachmentPoint;
		[SerializeField] private Transform _cameraHintPoint;
		[SerializeField] private string _firstInterractionConsequence;
		[SerializeField] private string _firstTimeUseConsequence = "StatueFirstUse";
		[SerializeField] private string _firstInteractionActionTerm = "UI/Interract";
		[SerializeField] private string _healInteractionActionTerm = "UI/Heal";
		[SerializeField] private string _openStarsActionTerm = "UI/Stars";

		[Header("Interractions")]
		[SerializeField] private Color _defaultColor;
		[SerializeField] private Color _healColor;
		[SerializeField] private Color _xpColor;
		[SerializeField] private GameObject _bluePreset;
		[SerializeField] private GameObject _greenPreset;
		[SerializeField] private GameObject _yellowPreset;
		[SerializeField] private Light _pointLight;	
		[SerializeField] private Transform _dropPoint;
		[SerializeField] private ParticleSystem _healSystem;
		[SerializeField] private ParticleSystem _xpSystem;
		[SerializeField] private VisualEffect _conversionSystem;

		[SerializeField] private ProphecyCardType _cardClaimedToBecomeAvailable = ProphecyCardType.CollectorOfHearts;
		[SerializeField] private int _XPGainedOnActivation = 25;

		[SerializeField] private SO_DropTable _activationDropTable;

		public UnityEvent OnHealUnused, OnHealUsed, OnHealPreviouslyUsed, OnFirstInteraction;

		private List<S_Character> overlappedCharacters;
		private S_UI_InteractionActionDisplay interactionDisplay;
		private GameObject _questBubble;
		/// <summary>
		/// Static, so one flag is shared by every well in the scene; the latest enter or exit
		/// event, from either kind of well, decides its value.
		/// </summary>
		private static bool _playerAtTheWellOfStars;
		private bool _xpDropUnlocked;
		private bool _activated;
		public static bool PlayerAtTheWell
		{
			get
			{
				return _playerAtTheWellOfStars;
			}
		}

		/// <summary>
		/// For ICompletable, completion means the first-time-use consequence exists on the account,
		/// which Interact records only on the XP path.
		/// </summary>
		public bool Completed => S_AccountManager.ConsequenceExists(_firstTimeUseConsequence);

		public static void OverridePlayerAtTheWell(bool value)
        {
			_playerAtTheWellOfStars = value;
        }

		/// <summary>
		/// Listeners on currency, perk and prophecy events keep the bubble and unlock state
		/// current. _activated is set by UpdateStatus, so the matching heal event fires only after
		/// that call.
		/// </summary>
		void Start()
		{
			S_UI_IngameUI.OnGameResumed.AddListener(CheckActivity);
			overlappedCharacters = new List<S_Character>();
			CheckIfShouldShowQuestBubble();

			S_AccountManager.OnCurrencyAcquired.AddListener((c, i, f) =>
			{
				CheckIfShouldShowQuestBubble();
			});

			S_StarsManager.OnPerksChanged.AddListener((c) =>
			{
				CheckIfShouldShowQuestBubble();
			});

			// Reset at scene start, because a static value persists beyond the previous instance.
			_playerAtTheWellOfStars = false;

			if (S_AccountManager.IsProphecyCardCompleted(_cardClaimedToBecomeAvailable))
			{
				_xpDropUnlocked = true;
			}
			else
			{
				_xpDropUnlocked = false;
			}

			S_AccountManager.OnProphecyClaimed.AddListener(OnPropheciesClaimed);

			UpdateStatus();
			CheckIfShouldShowQuestBubble();

			if (_activated) OnHealPreviouslyUsed.Invoke();
			else OnHealUnused.Invoke();
		}

		void OnPropheciesClaimed(ProphecyCardType cardID)
        {
			if(cardID == _cardClaimedToBecomeAvailable)
            {
				_xpDropUnlocked = true;

				OnHealUnused.Invoke();

				StartCoroutine(ClaimedIE());
			}
        }

		/// <summary>
		/// Timeline: camera focus, 1.5 s, conversion effect on, 0.1 s, UpdateStatus swaps to the XP
		/// look, 1.5 s, camera released; about 3.1 s in all.
		/// </summary>
		IEnumerator ClaimedIE()
		{
			S_CameraController.RegisterTransform(this.transform, 1f);

			yield return new WaitForSeconds(1.5f);

			_conversionSystem.gameObject.SetActive(true);

			yield return new WaitForSeconds(0.1f);

			UpdateStatus();

			yield return new WaitForSeconds(1.5f);

			S_CameraController.UnregisterTransform(this.transform);
		}

		void UpdateStatus()
		{
			// Completion is keyed by gameObject.name, so two wells with the same name share one
			// used state.
			_activated = S_WorldManager.IsCompleted(gameObject.name);

			if (_activated)
            {
				_pointLight.color = _defaultColor;
				_healSystem.Stop();
				_xpSystem.Stop();
			}
			else
            {
				_pointLight.color = _xpDropUnlocked ? _xpColor : _healColor;
				_healSystem.Stop();
				_xpSystem.Stop();

				if (_xpDropUnlocked) _xpSystem.Play();
				else _healSystem.Play();
			}

			// Exactly one preset is active: blue once used; otherwise yellow when XP drops are
			// unlocked and green when they are not.
			_bluePreset.SetActive(_activated);
			_greenPreset.SetActive(!_activated && !_xpDropUnlocked);
			_yellowPreset.SetActive(!_activated && _xpDropUnlocked);
        }

		/// <summary>
		/// The first-interaction term wins until that consequence is recorded, even before the heal
		/// is used; afterwards the term reflects whether the heal remains.
		/// </summary>
		public string GetActionTerm()
		{
			if (!S_AccountManager.ConsequenceExists(_firstInterractionConsequence))
			{
				return _firstInteractionActionTerm;
			}
			else if (!_activated)
			{
				return _healInteractionActionTerm;
			}
			else
			{
				return _openStarsActionTerm;
			}
		}

		public Transform GetAttachmentPoint()
		{
			return _attachmentPoint;
		}

		public string GetLockedTerm()
		{
			return string.Empty;
		}

		/// <summary>
		/// Unused: marks the statue completed before UpdateStatus so the visuals read the new
		/// state, heals, refills the curse, and on the XP path also records first use and generates
		/// drops. Used: records the first-interaction consequence once, then opens the stars
		/// screen.
		/// </summary>
		public void Interact(S_Character instigator)
		{
			if (!_activated)
			{
				S_WorldManager.AddToCompletedList(gameObject.name);
				OnHealUsed.Invoke();

				if (_xpDropUnlocked)
				{
					if (!S_AccountManager.ConsequenceExists(_firstTimeUseConsequence))
					{
						S_AccountManager.AddConsequence(_firstTimeUseConsequence);
					}

					UpdateStatus();
					GenerateDrops();

					instigator.Stats.HealPercent(0.4f);
				}
				else
                {
					instigator.Stats.HealPercent(0.4f);

					UpdateStatus();
				}

				S_WorldManager.RefillCurse();

			}
			else
			{
				HideQuestBubble();

				if (!S_AccountManager.ConsequenceExists(_firstInterractionConsequence))
				{
					S_AccountManager.AddConsequence(_firstInterractionConsequence);
					OnFirstInteraction.Invoke();
				}


				StartCoroutine(DelayedInteractIE());
			}

			CheckIfShouldShowQuestBubble();
		}

		/// <summary>
		/// Holds the camera on the hint point while dialogue runs, then opens the display. It
		/// re-checks the bubble only after the display closes, so the bubble reflects the star
		/// count at that point.
		/// </summary>
		IEnumerator DelayedInteractIE()
		{
			if(_cameraHintPoint != null)
            {
				S_CameraController.RegisterTransform(_cameraHintPoint, 0.3f);
            }

			yield return new WaitUntil(() => !S_UI_DialogueController.DialogueRunning);

			if (_cameraHintPoint != null)
			{
				S_CameraController.UnregisterTransform(_cameraHintPoint);
			}

			S_UI_IngameUI.ShowWellOfStarsDisplay();

			yield return new WaitUntil(() => S_UI_WellOfStars.Showing == false);

			CheckIfShouldShowQuestBubble();
		}

		/// <summary>
		/// Seeds drop randomness with the object's name before generating and resets it after the
		/// spawn loop.
		/// </summary>
		void GenerateDrops()
        {
			S_WorldManager.SeedRandomForDrops(gameObject.name);

			S_Player_Character.AddXP(_XPGainedOnActivation);

			List<S_InventoryItem> items = S_ItemGenerator.GenerateDropAndAutoRecycle(_activationDropTable, out int currency);

			int itemCount = items.Count;
			for (int i = 0; i < itemCount; i++)
			{
				// Items fan out around the drop point: item 0 sits 0.2 units out at 45 degrees,
				// item 1 sits 0.4 units out at 90 degrees, and each later item is further out and
				// rotated 45 degrees more.
				Vector3 spawnPos = _dropPoint.position + Quaternion.Euler(0f, (i + 1) * 45f, 0f) * Vector3.forward * (i + 1) * 0.2f;
				// The first currency item carries the whole currency amount plus one and zeroes
				// the remainder; if no such item appears, the amount is spawned at the drop point
				// below.
				if (items[i].Type == ItemType.Currency)
				{
					S_VFXManager.SpawnGoldDropAt(spawnPos, currency + 1);
					currency = 0;
				}
				else
				{
					S_VFXManager.SpawnItemDropAt(spawnPos, items[i]);
				}
			}

			if (currency > 0) S_VFXManager.SpawnGoldDropAt(_dropPoint.position, currency);

			S_WorldManager.ResetRandomToPreviousState();
		}

		public bool IsInteractable()
		{
			return !S_UI_DialogueController.DialogueRunning;
		}

		/// <summary>
		/// Only non-trigger colliders with a player component count, and each is listed once. Its
		/// combat and death events are hooked so the prompt updates without the player leaving the
		/// trigger.
		/// </summary>
		void OnTriggerEnter(Collider other)
		{
			if (!other.isTrigger)
			{
				S_Player_Character character = other.GetComponent<S_Player_Character>();
				if (character != null && !overlappedCharacters.Contains(character))
				{
					overlappedCharacters.Add(character);
					_playerAtTheWellOfStars = true;
					character.OnCombatEnter.AddListener(CheckActivity);
					character.OnCombatLeave.AddListener(CheckActivity);
					character.OnDeath.AddListener(CheckActivity);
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
					_playerAtTheWellOfStars = false;
					character.OnCombatEnter.RemoveListener(CheckActivity);
					character.OnCombatLeave.RemoveListener(CheckActivity);
					character.OnDeath.RemoveListener(CheckActivity);
					CheckActivity();
				}
			}
		}

		/// <summary>
		/// Only the first overlapped character is checked. The prompt shows only when someone is
		/// present, no dialogue is running, and that character is out of combat and alive.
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
				// A prompt is taken once and reused while active; clearing the reference on hide
				// makes the next activation fetch one again.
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

		void CheckIfShouldShowQuestBubble()
        {
            // Requires both a positive remaining star count and a used statue; otherwise any shown
            // bubble is disposed.
            if (S_AccountManager.GetRemainingStarsForCharacter() > 0 && _activated)
            {
				if (_questBubble == null)
				{
					_questBubble = S_VFXManager.ShowQuestBubbleAt(_questBubbleAttachmentPoint.position, 0f);
					_questBubble.transform.SetParent(_questBubbleAttachmentPoint);
				}
			}
            else
            {
				HideQuestBubble();
            }
        }

		void HideQuestBubble()
        {
			if(_questBubble != null)
            {
				S_VFXManager.DisposeQuestBubble(_questBubble);
				_questBubble = null;
            }
        }
	}
}
