/*
 * Runs an NPC that talks on interaction and is removed once a given unlock consequence exists. If
 * that consequence is already saved at Start, the object is destroyed. Otherwise the NPC listens
 * for the consequence being added, then plays the unlock event, dissolve fade and particles.
 * Players in its trigger are tracked, and their combat and death events re-run CheckActivity,
 * which shows or hides the prompt. Interact starts every eligible dialogue, pauses barks and
 * focuses the camera until dialogue ends, then re-checks the prompt; a quest bubble marks
 * availability at Start.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Controllers;
using CyroRia.Dialogue;
using CyroRia.Enviroment;
using CyroRia.ProphecyCards;
using CyroRia.UI;
using CyroRia.VFX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.VFX;

namespace CyroRia.NPC
{
    public class S_ArchivistNPC : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private S_Fader _dissolveFader;

        [SerializeField]
        private ParticleSystem _dissolveSystem;

        [SerializeField]
        private Transform _interactionAttachmentPoint;

        [SerializeField]
        private Transform _dialogueCameraHintPoint;

        [SerializeField]
        private string _unlockCharacterConsequence;

        [SerializeField]
        private SO_DialogueDescriptor[] _dialogues;

        [SerializeField]
        private string _actionTerm = "UI/Talk";
        [SerializeField]
        private string _unresponsiveTerm = "UI/DoesNotRespond";

        public UnityEvent OnDialogueStarted;

        public UnityEvent OnDialogueCompleted;
        public UnityEvent OnCharacterUnlocked;
        public UnityEvent OnDestroyed;

        [SerializeField]
        private S_TimedBarks _barksPlayer;

        [SerializeField]
        private Transform _questBubbleAttachmentPoint;

        /// <summary>
        /// Players currently inside the trigger; only the first entry decides whether the prompt
        /// shows. Created in Start after the early-destroy check.
        /// </summary>
        List<S_Character> _overlappedCharacters;

        S_UI_InteractionActionDisplay _interactionDisplay;

        GameObject _questBubble;

        private void Start()
        {
            // Returning here matters because Destroy takes effect only at the end of the frame;
            // the rest of Start would otherwise still create the list, subscribe and show a
            // bubble.
            if (_unlockCharacterConsequence != string.Empty &&
                S_AccountManager.ConsequenceExists(_unlockCharacterConsequence))
            {
                OnDestroyed?.Invoke();
                Destroy(gameObject);
                return;
            }

            _overlappedCharacters = new List<S_Character>();

            // The listener is removed again when this object is destroyed.
            S_AccountManager.OnConsequenceAdded.AddListener(HandleConsequenceAdded);

            CheckIfShouldShowQuestBubble();
        }

        private void HandleConsequenceAdded(string consequence)
        {
            if (consequence == _unlockCharacterConsequence)
            {
                UnlockCharacter();
            }
        }

        private void OnDestroy()
        {
            S_AccountManager.OnConsequenceAdded.RemoveListener(HandleConsequenceAdded);
        }

        private void UnlockCharacter()
        {
            // The object itself stays in place here; only the event, fade and particle burst
            // happen.
            OnCharacterUnlocked.Invoke();
            _dissolveFader.StartFading();
            _dissolveSystem.Play();
        }

        public string GetActionTerm()
        {
            return _actionTerm;
        }

        public Transform GetAttachmentPoint()
        {
            return _interactionAttachmentPoint;
        }

        public string GetLockedTerm()
        {
            return _unresponsiveTerm;
        }

        public void Interact(S_Character instigator)
        {
            OnDialogueStarted?.Invoke();

            // Does not stop at the first match: every eligible dialogue, in array order, is passed
            // to StartDialogue. A dialogue is eligible when its required card is None, fulfilled
            // or completed, and its Preventing consequence is empty or absent.
            for (int i = 0; i < _dialogues.Length; i++)
            {
                SO_DialogueDescriptor dialogue = _dialogues[i];
                if (dialogue.ProphecyCardRequiredToStart != ProphecyCardType.None)
                {
                    ProphecyCardType currentCardRequired = _dialogues[i].ProphecyCardRequiredToStart;
                    if (!S_AccountManager.GetProphecyFulfilled(currentCardRequired)
                       && !S_AccountManager.IsProphecyCardCompleted(currentCardRequired))
                        continue;
                }

                if (dialogue.Preventing != string.Empty && S_AccountManager.ConsequenceExists(dialogue.Preventing))
                    continue;

                S_UI_DialogueController.StartDialogue(dialogue);
            }

            if(_interactionDisplay != null)
            {
                _interactionDisplay.Hide();
            }
            // Dropped after hiding so CheckActivity fetches a display again once the dialogue
            // ends.
            _interactionDisplay = null;
            StartCoroutine(DelayedInteractIE());

            HideQuestBubble();
        }

        IEnumerator DelayedInteractIE()
        {
            if (_dialogueCameraHintPoint != null)
                S_CameraController.RegisterTransform(_dialogueCameraHintPoint);

            // Barks stay silent for the whole conversation and resume after it.
            _barksPlayer.Stop();

            yield return new WaitUntil(() =>
            {
                return !S_UI_DialogueController.DialogueRunning;
            });

            if (_dialogueCameraHintPoint != null)
                S_CameraController.UnregisterTransform(_dialogueCameraHintPoint);

            _barksPlayer.Resume();

            // Re-evaluated because the prompt was hidden at Interact and the player may still be
            // in range.
            CheckActivity();

            OnDialogueCompleted?.Invoke();
        }

        public bool IsInteractable()
        {
            // Same eligibility test as Interact; true as soon as one dialogue qualifies, false for
            // an empty dialogue list.
            bool idCheck = false;

            for (int i = 0; i < _dialogues.Length; i++)
            {
                SO_DialogueDescriptor dialogue = _dialogues[i];
                if (dialogue.ProphecyCardRequiredToStart != ProphecyCardType.None)
                {
                    ProphecyCardType currentCardRequired = _dialogues[i].ProphecyCardRequiredToStart;
                    if (!S_AccountManager.GetProphecyFulfilled(currentCardRequired)
                       && !S_AccountManager.IsProphecyCardCompleted(currentCardRequired))
                        continue;
                }

                if (dialogue.Preventing != string.Empty && S_AccountManager.ConsequenceExists(dialogue.Preventing))
                    continue;

                idCheck = true;
                break;
            }

            // Also false while any dialogue runs, so a new interaction cannot begin
            // mid-conversation.
            return !S_UI_DialogueController.DialogueRunning && idCheck;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.isTrigger)
                return;

            S_Player_Character playerChar = other.GetComponent<S_Player_Character>();
            if(playerChar != null)
            {
                // Prevents a duplicate entry, which would also add the combat and death listeners
                // twice.
                if (!_overlappedCharacters.Contains(playerChar))
                {
                    _overlappedCharacters.Add(playerChar);
                    playerChar.OnCombatEnter.AddListener(CheckActivity);
                    playerChar.OnCombatLeave.AddListener(CheckActivity);
                    playerChar.OnDeath.AddListener(CheckActivity);

                    CheckActivity();
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.isTrigger)
                return;

            S_Player_Character playerChar = other.GetComponent<S_Player_Character>();
            if (playerChar != null)
            {
                // Listeners are removed only for a tracked player, matching the add in
                // OnTriggerEnter.
                if (_overlappedCharacters.Contains(playerChar))
                {
                    _overlappedCharacters.Remove(playerChar);
                    playerChar.OnCombatEnter.RemoveListener(CheckActivity);
                    playerChar.OnCombatLeave.RemoveListener(CheckActivity);
                    playerChar.OnDeath.RemoveListener(CheckActivity);

                    CheckActivity();
                }
            }
        }

        /// <summary>
        /// Worked case: one player in range who is out of combat and alive, with no dialogue
        /// running, gets the prompt. When that player enters combat, OnCombatEnter runs this again,
        /// and the prompt is hidden and released.
        /// </summary>
        private void CheckActivity()
        {
            bool shouldDisplay = true;

            if (_overlappedCharacters.Count == 0)
            {
                shouldDisplay = false;
            }
            else if (S_UI_DialogueController.DialogueRunning)
            {
                shouldDisplay = false;
            }
            else if (_overlappedCharacters[0].InCombat)
            {
                shouldDisplay = false;
            }
            else if (!_overlappedCharacters[0].Alive) 
            { 
                shouldDisplay = false;
            }
            

            if (shouldDisplay)
            {
                if (_interactionDisplay == null)
                {
                    _interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
                }

                // Init runs on every positive check, even when the display is already held.
                _interactionDisplay.Init(this);
            }
            else
            {
                if (_interactionDisplay != null)
                { 
                    _interactionDisplay.Hide();
                }
                _interactionDisplay = null;
            }
        }

        /// <summary>
        /// Called only from Start, so the bubble reflects availability at load and is not re-added
        /// after HideQuestBubble.
        /// </summary>
        private void CheckIfShouldShowQuestBubble()
        {
            bool idCheck = false;

            for (int i = 0; i < _dialogues.Length; i++)
            {
                SO_DialogueDescriptor dialogue = _dialogues[i];
                if (dialogue.ProphecyCardRequiredToStart != ProphecyCardType.None)
                {
                    ProphecyCardType currentCardRequired = _dialogues[i].ProphecyCardRequiredToStart;
                    if (!S_AccountManager.GetProphecyFulfilled(currentCardRequired)
                       && !S_AccountManager.IsProphecyCardCompleted(currentCardRequired))
                        continue;
                }

                if (dialogue.Preventing != string.Empty && S_AccountManager.ConsequenceExists(dialogue.Preventing))
                    continue;

                idCheck = true;
                break;
            }

            if (idCheck && _questBubble == null)
            {
                _questBubble = S_VFXManager.ShowQuestBubbleAt(_questBubbleAttachmentPoint.position);
                // Parented to the attachment point so the bubble follows it.
                _questBubble.transform.SetParent(_questBubbleAttachmentPoint);
            }
        }

        private void HideQuestBubble()
        {
            if(_questBubble != null)
            {
                // Nulled after disposal so a repeated hide does nothing.
                S_VFXManager.DisposeQuestBubble(_questBubble);
                _questBubble = null;
            }
        }
    }
}
