/*
 * Runs a merchant NPC that the player first talks to and then shops with. Trigger enter and exit
 * keep a list of overlapping player characters and subscribe to their combat and death events, so
 * that CheckActivity can show or hide a floating interaction prompt. Interact plays the first
 * dialogue until its consequence is recorded. It plays a second dialogue while mahlerConsequence
 * exists and merchantMahlerWarning does not, and otherwise opens the shop. After a dialogue, a
 * coroutine waits for it to end, records the first consequence and generates the shop offer. A
 * quest bubble shows once the prophet-met consequence exists and the merchant has not been spoken
 * to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Compendium;
using CyroRia.Controllers;
using CyroRia.Dialogue;
using CyroRia.Shop;
using CyroRia.UI;
using CyroRia.VFX;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;
using Random = UnityEngine.Random;

namespace CyroRia.NPC {
  public class S_MerchantNPC : MonoBehaviour, IInteractable {
    [SerializeField] private Transform _attachmentPoint;
    [SerializeField] private Transform _questBubbleAttachmentPoint;
    [SerializeField] private Transform _cameraHintPoint;
    [SerializeField] private string _firstDialogueFinishedConsequence;
    [SerializeField] private string _prophetMetConsequence;
    [SerializeField] private SO_DialogueDescriptor _firstDialogue;
    [SerializeField] private SO_DialogueDescriptor _mahlerDialogue;
    [SerializeField] private SO_CompendiumConfig _compendiumConfig;
    [SerializeField] private VisualEffect _mouthSmokeVFX;
    [SerializeField] private VisualEffect _pipeSmokeVFX;

    [SerializeField] private string _firstDialogueActionTerm = "UI/Talk";
    [SerializeField] private string _openShopActionTerm = "UI/Shop";
    [SerializeField] private string mahlerConsequence = "Mahler6";
    [SerializeField] private string merchantMahlerWarning = "MerchantMahler";

    [SerializeField] SO_ShopOffer[] _shopOffers;

    public UnityEvent OnDialogueStarted;
    public UnityEvent OnDialogueCompleted;

    public UnityEvent OnFirstDialogueCompleted;

    public UnityEvent OnFirstDialogueCompletedOnLoad;

    private List<S_Character> overlappedCharacters;
    private S_UI_InteractionActionDisplay interactionDisplay;

    /// <summary>
    /// These static fields are shared by all merchant instances. firstDialogConsequence is copied
    /// in Start, so the last merchant to start decides which consequence PlayerAtTheMerchant
    /// checks.
    /// </summary>
    private static bool _playerAtTheMerchant;
    private static string firstDialogConsequence;

    private GameObject _questBubble;
    /// <summary>
    /// True only while a player overlaps the merchant and the first dialogue's consequence has been
    /// recorded.
    /// </summary>
    public static bool PlayerAtTheMerchant => _playerAtTheMerchant && S_AccountManager.ConsequenceExists(firstDialogConsequence);
    private bool _alreadySpokenTo;

    void Start() {
      firstDialogConsequence = _firstDialogueFinishedConsequence;
      S_UI_IngameUI.OnGameResumed.AddListener(CheckActivity);
      overlappedCharacters = new List<S_Character>();
      if (S_AccountManager.ConsequenceExists(_firstDialogueFinishedConsequence)) {
        OnFirstDialogueCompletedOnLoad.Invoke();
      }

      S_AccountManager.OnConsequenceAdded.AddListener(CheckIfShouldShowQuestBubble);
      // Kept in the world manager's completed list under the object's name, so the "spoken to"
      // state persists and is keyed by that name.
      _alreadySpokenTo = S_WorldManager.IsCompleted(gameObject.name);
      CheckIfShouldShowQuestBubble();
      // Reset here because a static value outlives the scene objects that set it.
      _playerAtTheMerchant = false;
    }

    /// <summary>
    /// Only the first overlapped character is checked. The prompt shows when someone overlaps, no
    /// dialogue is running, and that character is out of combat and alive. A display already held
    /// is kept and Init is called on it again. On hide, the reference is dropped so that the next
    /// activation takes a free display.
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

    private void OnTriggerEnter(Collider other) {
      // Colliders that are triggers themselves are ignored, so only a solid player collider
      // counts.
      if (!other.isTrigger) {
        var character = other.GetComponent<S_Player_Character>();
        // The Contains check stops the same character from being added, and its listeners
        // subscribed, a second time.
        if (character != null && !overlappedCharacters.Contains(character)) {
          overlappedCharacters.Add(character);
          _playerAtTheMerchant = true;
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
          _playerAtTheMerchant = false;
          overlappedCharacters.Remove(character);
          character.OnCombatEnter.RemoveListener(CheckActivity);
          character.OnCombatLeave.RemoveListener(CheckActivity);
          character.OnDeath.RemoveListener(CheckActivity);
          CheckActivity();
        }
      }
    }

    void OnDestroy() {
      _playerAtTheMerchant = false;
      S_AccountManager.OnConsequenceAdded.RemoveListener(CheckIfShouldShowQuestBubble);
    }

    /// <summary>
    /// Marking the merchant as spoken to and hiding the bubble first means
    /// CheckIfShouldShowQuestBubble never shows the bubble again afterwards.
    /// </summary>
    public void Interact(S_Character instigator) {
      _alreadySpokenTo = true;
      S_WorldManager.AddToCompletedList(gameObject.name);
      HideQuestBubble();
      if (!S_AccountManager.ConsequenceExists(_firstDialogueFinishedConsequence))
      {
        OnDialogueStarted?.Invoke();
        S_AccountManager.IncrementCompendiumEntryProgress(_compendiumConfig);
        S_UI_DialogueController.StartDialogue(_firstDialogue);
        if (interactionDisplay != null) {
          interactionDisplay.Hide();
        }

        // Dropping the display keeps the prompt hidden during the dialogue. CheckActivity at the
        // end of the coroutine fetches a new one.
        interactionDisplay = null;
        StartCoroutine(DelayedInteractIE());

      } else if (!S_AccountManager.ConsequenceExists(merchantMahlerWarning) && S_AccountManager.ConsequenceExists(mahlerConsequence)) {
        OnDialogueStarted?.Invoke();
        S_UI_DialogueController.StartDialogue(_mahlerDialogue);
        if (interactionDisplay != null) {
          interactionDisplay.Hide();
        }

        interactionDisplay = null;
        StartCoroutine(DelayedInteractIE());
      } else
      {
        // The shop branch. The offer passed in is null when no offer's requirement is met.
        S_ShopManager.GenerateOffer(gameObject.name,GetShopOffer());
      }
      // Runs after whichever branch was taken.
      S_AccountManager.IncrementCompendiumEntryProgress(_compendiumConfig);
    }

    /// <summary>
    /// Keeps the camera hint registered while the dialogue runs. The first-dialogue consequence is
    /// added only if it is missing, so after the Mahler dialogue no consequence is added here. The
    /// shop offer is then generated, and once the prophecies screen closes and 0.1 s have passed,
    /// the bubble and the prompt are checked again.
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
      S_ShopManager.GenerateOffer(this.name, GetShopOffer());
      OnDialogueCompleted?.Invoke();

      yield return new WaitUntil(() => !S_UI_PropheciesController.Showing);
      yield return new WaitForSeconds(0.1f);
      CheckIfShouldShowQuestBubble();
      CheckActivity();
    }


    /// <summary>
    /// Scans from the last offer to the first and returns the first one whose consequence or
    /// prophecy card is met, so later entries take priority. For example, with offers [A, B, C]
    /// where only A and B qualify, B is returned. Returns null when nothing qualifies or the array
    /// is empty.
    /// </summary>
    private SO_ShopOffer GetShopOffer() {
      for (var i = _shopOffers.Length - 1; i >= 0; i--) {
        if (S_AccountManager.ConsequenceExists(_shopOffers[i].ConsequenceRequired) || S_AccountManager.IsProphecyCardCompleted(_shopOffers[i].CardRequired)) {
          return _shopOffers[i];
        }
      }
      return null;
    }

    public Transform GetAttachmentPoint() {
      return _attachmentPoint;
    }

    public string GetActionTerm() {
      // The label switches to the shop term as soon as the first consequence exists, even when the
      // Mahler dialogue would be the one to play.
      return S_AccountManager.ConsequenceExists(_firstDialogueFinishedConsequence) ? _openShopActionTerm : _firstDialogueActionTerm;
    }

    public string GetLockedTerm() {
      return string.Empty;
    }

    public bool IsInteractable() {
      return !S_UI_DialogueController.DialogueRunning;
    }

    public void MouthSmoke() {
      _mouthSmokeVFX.Play();
    }

    public void PipeSmoke() {
      _pipeSmokeVFX.Play();
    }

    /// <summary>
    /// The string parameter lets this method be added as a listener on OnConsequenceAdded; its
    /// value is not used.
    /// </summary>
    void CheckIfShouldShowQuestBubble(string c = "") {
      // The null check on _questBubble stops a second bubble from being created.
      if (!_alreadySpokenTo && S_AccountManager.ConsequenceExists(_prophetMetConsequence) && _questBubble == null) {
        _questBubble = S_VFXManager.ShowQuestBubbleAt(_questBubbleAttachmentPoint.position);
        // Parented to the attachment point so the bubble follows it.
        _questBubble.transform.SetParent(_questBubbleAttachmentPoint);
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
