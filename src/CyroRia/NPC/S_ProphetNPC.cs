/*
 * Runs a prophet NPC that the player first talks to and later uses to claim prophecies. Overlap
 * tracking and the interaction prompt work the same way as for the merchant. Interact plays the
 * first dialogue until its consequence is recorded, and after that opens the claim-prophecies
 * screen directly. The quest bubble shows while claimable prophecies exist or before the first
 * meeting, and events from the prophecies manager check it again. OnDestroy removes the
 * subscriptions this component adds, including those on characters still overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Compendium;
using CyroRia.Controllers;
using CyroRia.Dialogue;
using CyroRia.ProphecyCards;
using CyroRia.UI;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;
using Object = System.Object;

namespace CyroRia.NPC {
  public class S_ProphetNPC : MonoBehaviour, IInteractable {
    /// <summary>
    /// The last prophet to run Start. PlayerAtTheProphet reads its consequence through this field,
    /// so the property needs a prophet to have started first.
    /// </summary>
    private static S_ProphetNPC _instance;

    [SerializeField] private Transform _attachmentPoint;
    [SerializeField] private Transform _questBubbleAttachmentPoint;
    [SerializeField] private Transform _cameraHintPoint;
    [SerializeField] private string _firstDialogueFinishedConsequence;
    [SerializeField] private SO_DialogueDescriptor _firstDialogue;
    [SerializeField] private S_TriggeredBarks _triggeredBarks;
    [SerializeField] private SO_CompendiumConfig _compendiumConfig;
    [SerializeField] private Animator _animator;

    [SerializeField] private string _firstDialogueActionTerm = "UI/Talk";
    [SerializeField] private string _openPropheciesActionTerm = "UI/Prophecies";

    public UnityEvent OnDialogueStarted;
    public UnityEvent OnDialogueCompleted;


    private List<S_Character> overlappedCharacters;
    private S_UI_InteractionActionDisplay interactionDisplay;

    public UnityEvent OnFirstDialogueCompleted;

    public UnityEvent OnFirstDialogueCompletedOnLoad;

    private GameObject _questBubble;

    /// <summary>
    /// Stored so that OnDestroy can remove this exact delegate; a newly created anonymous delegate
    /// would not match it.
    /// </summary>
    private UnityAction<ProphecyCardType> _onProphecyFulfilled;

    private static bool _playerAtTheProphet;
    public static bool PlayerAtTheProphet => _playerAtTheProphet && S_AccountManager.ConsequenceExists(_instance._firstDialogueFinishedConsequence);

    private void Start() {
      _instance = this;
      S_UI_IngameUI.OnGameResumed.AddListener(CheckActivity);
      overlappedCharacters = new List<S_Character>();
      if (S_AccountManager.ConsequenceExists(_firstDialogueFinishedConsequence)) {
        OnFirstDialogueCompletedOnLoad.Invoke();
      }
      CheckIfShouldShowQuestBubble();
      S_PropheciesManager.OnPropheciesDiscovered.AddListener(CheckIfShouldShowQuestBubble);
      // Adapts the card argument of OnProphecyFulfilled to the bubble check, which takes no
      // parameters.
      _onProphecyFulfilled = delegate(ProphecyCardType card) {
        CheckIfShouldShowQuestBubble();
      };
      S_PropheciesManager.OnProphecyFulfilled.AddListener(_onProphecyFulfilled);
      S_PropheciesManager.OnPrerequisiteCardCompleted.AddListener(CheckIfShouldShowQuestBubble);
      _playerAtTheProphet = false;
    }

    public string GetActionTerm() {
      return S_AccountManager.ConsequenceExists(_firstDialogueFinishedConsequence) ? _openPropheciesActionTerm : _firstDialogueActionTerm;
    }

    public Transform GetAttachmentPoint() {
      return _attachmentPoint;
    }

    public string GetLockedTerm() {
      return string.Empty;
    }

    public void Interact(S_Character instigator) {
      // Stops any barks in progress when the player interacts; _triggeredBarks must be assigned.
      _triggeredBarks.Stop();
      HideQuestBubble();
      if (!S_AccountManager.ConsequenceExists(_firstDialogueFinishedConsequence)) {
        OnDialogueStarted?.Invoke();
        S_AccountManager.IncrementCompendiumEntryProgress(_compendiumConfig);
        _animator.SetTrigger("Talk");
        S_UI_DialogueController.StartDialogue(_firstDialogue);
        if (interactionDisplay != null) {
          interactionDisplay.Hide();
        }

        interactionDisplay = null;
        StartCoroutine(DelayedInteractIE());
      } else {
        // No coroutine runs on this path, so the bubble hidden above stays hidden until one of the
        // prophecies manager's events checks it again.
        S_UI_IngameUI.ShowClaimPropheciesScreen();
      }
    }
    /// <summary>
    /// Matches the merchant's flow, except that it opens the claim screen after the dialogue and
    /// checks only the bubble again, not the prompt.
    /// </summary>
    private IEnumerator DelayedInteractIE() {
      if (_cameraHintPoint != null) {
        S_CameraController.RegisterTransform(_cameraHintPoint);
      }

      yield return new WaitUntil(() => !S_UI_DialogueController.DialogueRunning);

      if (_cameraHintPoint != null) {
        S_CameraController.UnregisterTransform(_cameraHintPoint);
      }

      if (!S_AccountManager.ConsequenceExists(_firstDialogueFinishedConsequence)) {
        S_AccountManager.AddConsequence(_firstDialogueFinishedConsequence);
        OnFirstDialogueCompleted.Invoke();
      }
      S_UI_IngameUI.ShowClaimPropheciesScreen();
      OnDialogueCompleted?.Invoke();

      yield return new WaitUntil(() => !S_UI_PropheciesController.Showing);
      yield return new WaitForSeconds(0.1f);
      CheckIfShouldShowQuestBubble();
    }

    public bool IsInteractable() {
      return !S_UI_DialogueController.DialogueRunning;
    }

    private void OnTriggerEnter(Collider other) {
      if (!other.isTrigger) {
        var character = other.GetComponent<S_Player_Character>();
        if (character != null && !overlappedCharacters.Contains(character)) {
          overlappedCharacters.Add(character);
          _playerAtTheProphet = true;
          character.OnCombatEnter.AddListener(CheckActivity);
          character.OnCombatLeave.AddListener(CheckActivity);
          character.OnDeath.AddListener(CheckActivity);
          CheckActivity();
        }
      }
    }

    private void OnTriggerExit(Collider other) {
      if (!other.isTrigger) {
        var character = other.GetComponent<S_Player_Character>();
        if (character != null && overlappedCharacters.Contains(character)) {
          overlappedCharacters.Remove(character);
          _playerAtTheProphet = false;
          character.OnCombatEnter.RemoveListener(CheckActivity);
          character.OnCombatLeave.RemoveListener(CheckActivity);
          character.OnDeath.RemoveListener(CheckActivity);
          CheckActivity();
        }
      }
    }

    /// <summary>
    /// ReferenceEquals skips only true null entries and bypasses Unity's overloaded equality. A
    /// character that has been destroyed but whose C# object still exists therefore still has its
    /// listeners removed.
    /// </summary>
    void OnDestroy() {
      _playerAtTheProphet = false;
      S_UI_IngameUI.OnGameResumed.RemoveListener(CheckActivity);
      S_PropheciesManager.OnPropheciesDiscovered.RemoveListener(CheckIfShouldShowQuestBubble);
      if (_onProphecyFulfilled != null) {
        S_PropheciesManager.OnProphecyFulfilled.RemoveListener(_onProphecyFulfilled);
      }
      S_PropheciesManager.OnPrerequisiteCardCompleted.RemoveListener(CheckIfShouldShowQuestBubble);
      if (overlappedCharacters != null) {
        foreach (var character in overlappedCharacters) {
          if (ReferenceEquals(character, null)) {
            continue;
          }
          character.OnCombatEnter.RemoveListener(CheckActivity);
          character.OnCombatLeave.RemoveListener(CheckActivity);
          character.OnDeath.RemoveListener(CheckActivity);
        }
        overlappedCharacters.Clear();
      }
    }

    /// <summary>
    /// Same rule as the merchant: the prompt depends only on the first overlapped character, an
    /// idle dialogue, being out of combat and being alive.
    /// </summary>
    private void CheckActivity() {
      bool shouldActivate = true;

      if (overlappedCharacters.Count == 0) {
        shouldActivate = false;
      } else if (S_UI_DialogueController.DialogueRunning) {
        shouldActivate = false;
      } else if (overlappedCharacters[0].InCombat) {
        shouldActivate = false;
      } else if (!overlappedCharacters[0].Alive) {
        shouldActivate = false;
      }

      if (shouldActivate) {
        if (interactionDisplay == null) {
          interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
        }

        interactionDisplay.Init(this);
      } else {
        if (interactionDisplay != null) {
          interactionDisplay.Hide();
        }

        interactionDisplay = null;
      }
    }

    void CheckIfShouldShowQuestBubble() {
      bool newCard = S_PropheciesManager.HasClaimableProphecies();
      // While the consequence is missing, PlayerAtTheProphet is also false, so firstMeeting comes
      // down to the consequence being absent.
      bool firstMeeting = (!S_AccountManager.ConsequenceExists(_firstDialogueFinishedConsequence) && !PlayerAtTheProphet);
      if (newCard || firstMeeting) {
        // Bubbles are never duplicated. Only Interact hides one, so once shown, a bubble stays
        // until the next interaction.
        if (_questBubble == null) {
          _questBubble = S_VFXManager.ShowQuestBubbleAt(_questBubbleAttachmentPoint.position);
          _questBubble.transform.SetParent(_questBubbleAttachmentPoint);
        }
      }
    }

    void HideQuestBubble() {
      if (_questBubble != null) {
        S_VFXManager.DisposeQuestBubble(_questBubble);
        _questBubble = null;
      }
    }
  }

} // Namespace
