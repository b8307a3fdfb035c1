/*
 * Shows an interaction prompt while the player stands in this object's trigger. On interaction it
 * plays a configured dialogue and raises Unity events for the dialogue's start, its end, the
 * option picked and node-named custom events. Trigger enter and exit keep a list of overlapping
 * players and subscribe to their combat and death events. Each such change, and the end of every
 * dialogue, runs CheckActivity, which shows or hides the floating prompt. Interact hooks the
 * dialogue controller's node notifications, starts the dialogue, then runs a coroutine that waits
 * for it to end before unhooking and dispatching the result events.
 */
using CyroRia.Characters;
using CyroRia.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using CyroRia.Dialogue;
using CyroRia.World;
using CyroRia.VFX;
using CyroRia.Controllers;

namespace CyroRia.Enviroment
{

    public class S_PromptedDialogue : MonoBehaviour, IInteractable
    {
        #region Fields
        [SerializeField]
        Collider _trigger = default;

        [SerializeField]
        Transform attachmentPoint;
        [SerializeField]
        string actionTerm = "UI_Read";
        [SerializeField]
        string lockedTerm = "UI_LeverDoesntMove";

        /// <summary>
        /// Consequence that hides the prompt once it exists on the account; leaving it empty skips
        /// the lookup.
        /// </summary>
        [SerializeField]
        string blockingConsequence = default;

        [SerializeField]
        bool interactable = true;

        [SerializeField]
        SO_DialogueDescriptor targetDialogueOnPrompt = default;

        [SerializeField]
        Transform cameraHintPoint = default;

        [SerializeField]
        Transform questBubbleAttachmentPoint = default;

        /// <summary>
        /// With this set, an interaction is recorded in the world manager under the GameObject's
        /// name, so only one interaction per run is allowed and objects sharing a name share that
        /// record.
        /// </summary>
        [SerializeField]
        bool oncePerRun = false;

        /// <summary>
        /// blendable and blendingLayer are only passed through to the quest bubble when it is
        /// spawned.
        /// </summary>
        [SerializeField]
        bool blendable = false; 
        
        [SerializeField]
        float blendingLayer = default;

        public UnityEvent OnLateStart;
        public UnityEvent OnDialogueStarted;
        public UnityEvent OnDialogueCompleted;

        public UnityEvent OnDialogueOption1;
        public UnityEvent OnDialogueOption2;
        public UnityEvent OnDialogueOption3;
        public UnityEvent OnDialogueOption4;

        /// <summary>
        /// Matched by Name against a dialogue node's FireEventByName when that node begins; only
        /// the first entry with a matching name is invoked.
        /// </summary>
        public CustomDialogueEvent[] CustomDialogueEvents;

        /// <summary>
        /// Set by a oncePerRun interaction or read back from the world manager in Start. While
        /// true, Interact does nothing and CheckActivity keeps the prompt hidden.
        /// </summary>
        bool _completed = false;


        /// <summary>
        /// Player characters inside the trigger; only the first entry is tested for combat and life
        /// in CheckActivity. Every method that touches the list creates it lazily, so whichever
        /// runs first finds it non-null.
        /// </summary>
        List<S_Character> _overlappedCharacters;
        S_UI_InteractionActionDisplay _interactionDisplay;
        GameObject _questBubble;
        /// <summary>
        /// Last player seen by a trigger callback; OnDisable uses it to drop that player's
        /// listeners.
        /// </summary>
        S_Character _player;
        #endregion



        void Start()
        {
            InitializeOverlappedCharacters();

            if (interactable)
            {
                ShowQuestBubble();
            }

            _trigger.enabled = true;

            if (oncePerRun) _completed = S_WorldManager.IsCompleted(gameObject.name);

            // Coroutines cannot be started on an inactive GameObject, hence the check; OnLateStart
            // fires one second after Start.
            if (gameObject.activeInHierarchy) StartCoroutine(LateStartIE());
        }

        IEnumerator LateStartIE()
        {
            yield return new WaitForSeconds(1f);
            OnLateStart.Invoke();
        }


        private void InitializeOverlappedCharacters()
        {
            if (_overlappedCharacters == null)
            {
                _overlappedCharacters = new List<S_Character>();
            }
        }

        public string GetActionTerm()
        {
            return actionTerm;
        }

        public Transform GetAttachmentPoint()
        {
            return attachmentPoint;
        }

        public string GetLockedTerm()
        {
            return lockedTerm;
        }

        public void Interact(S_Character instigator)
        {
            // A completed once-per-run interaction is ignored outright, so no events fire and the
            // dialogue is not replayed.
            if (_completed) return;

            HideQuestBubble();

            if (OnDialogueStarted != null) OnDialogueStarted.Invoke();

            // Marked as soon as the interaction begins, not when the dialogue ends.
            if (oncePerRun)
            {
                _completed = true;
                S_WorldManager.AddToCompletedList(gameObject.name);
            }


            // The node listener is attached before the dialogue starts, so no node that begins
            // from here on is missed; DelayedInteractIE removes it again.
            S_UI_DialogueController.OnDialogueNodeBegin.AddListener(OnDialogueNodeBegan);
            S_UI_DialogueController.StartDialogue(targetDialogueOnPrompt);

            // The prompt is hidden for the dialogue; CheckActivity may show it again once the
            // dialogue ends.
            if (_interactionDisplay != null) _interactionDisplay.Hide();
            _interactionDisplay = null;

            StartCoroutine(DelayedInteractIE());
        }


        private IEnumerator DelayedInteractIE()
        {
            // The hint transform is registered with the camera controller only for the dialogue's
            // duration.
            if (cameraHintPoint != null) S_CameraController.RegisterTransform(cameraHintPoint, 0.3f);

            yield return new WaitUntil(() => !S_UI_DialogueController.DialogueRunning);

            if (cameraHintPoint != null) S_CameraController.UnregisterTransform(cameraHintPoint);

            // Re-evaluates the prompt now that DialogueRunning is false. For example, it shows the
            // prompt again for a repeatable dialogue while the player is still inside, or keeps it
            // hidden once _completed is set.
            CheckActivity();

            S_UI_DialogueController.OnDialogueNodeBegin.RemoveListener(OnDialogueNodeBegan);

            if (OnDialogueCompleted != null) OnDialogueCompleted.Invoke();

            // LastOptionPicked is -1 when no option was chosen. Indices 0 to 3 map to
            // OnDialogueOption1 to 4, and any other value raises no option event. For example,
            // picking the third option gives 2 and invokes OnDialogueOption3.
            if (S_UI_DialogueController.LastOptionPicked != -1)
            {
                switch (S_UI_DialogueController.LastOptionPicked)
                {
                    case 0:
                        if (OnDialogueOption1 != null) OnDialogueOption1.Invoke();
                        break;
                    case 1:
                        if (OnDialogueOption2 != null) OnDialogueOption2.Invoke();
                        break;
                    case 2:
                        if (OnDialogueOption3 != null) OnDialogueOption3.Invoke();
                        break;
                    case 3:
                        if (OnDialogueOption4 != null) OnDialogueOption4.Invoke();
                        break;
                }
            }
        }

        private void OnDialogueNodeBegan(S_DialogueNode node)
        {
            // Nodes without an event name are ignored.
            if (string.IsNullOrEmpty(node.FireEventByName)) return;
            foreach (CustomDialogueEvent customEvent in CustomDialogueEvents)
            {
                if (customEvent.Name == node.FireEventByName)
                {
                    customEvent.Event.Invoke();
                    return;
                }
            }

        }

        /// <summary>
        /// False during any running dialogue, not just this one.
        /// </summary>
        public bool IsInteractable()
        {
            return !S_UI_DialogueController.DialogueRunning && interactable;
        }

        private void OnTriggerEnter(Collider other)
        {
            InitializeOverlappedCharacters();

            // Trigger colliders are skipped so only a character's solid collider counts.
            if (!other.isTrigger)
            {
                _player = other.GetComponent<S_Player_Character>();
                // The Contains check keeps a player from being added or subscribed twice.
                if (_player != null && !_overlappedCharacters.Contains(_player))
                {
                    _overlappedCharacters.Add(_player);
                    // Combat and death changes can flip the prompt while the player stays inside,
                    // so each one re-runs CheckActivity.
                    _player.OnCombatEnter.AddListener(CheckActivity);
                    _player.OnCombatLeave.AddListener(CheckActivity);
                    _player.OnDeath.AddListener(CheckActivity);
                    CheckActivity();
                }
            }
        }



        private void OnTriggerExit(Collider other)
        {
            InitializeOverlappedCharacters();

            if (!other.isTrigger)
            {
                _player = other.GetComponent<S_Player_Character>();
                if (_player != null && _overlappedCharacters.Contains(_player))
                {
                    _overlappedCharacters.Remove(_player);
                    _player.OnCombatEnter.RemoveListener(CheckActivity);
                    _player.OnCombatLeave.RemoveListener(CheckActivity);
                    _player.OnDeath.RemoveListener(CheckActivity);
                    CheckActivity();
                }
            }
        }

        /// <summary>
        /// Decides whether the prompt may show by testing, in order: not completed, interactable,
        /// someone overlapping, no dialogue running, the first overlapped character out of combat,
        /// the blocking consequence absent, and that character alive. When all pass, it claims a
        /// floating display if it holds none and initializes it with this object; otherwise it
        /// hides and releases the held display.
        /// </summary>
        void CheckActivity()
        {
            InitializeOverlappedCharacters();

            bool valid = true;

            if (_completed)
            {
                valid = false;
            }
            else if (!interactable)
            {
                valid = false;
            }
            else if (_overlappedCharacters.Count == 0)
            {
                valid = false;
            }
            else if (S_UI_DialogueController.DialogueRunning)
            {
                valid = false;
            }
            else if (_overlappedCharacters[0].InCombat)
            {
                valid = false;
            }
            else if (blockingConsequence != string.Empty && S_AccountManager.ConsequenceExists(blockingConsequence))
            {
                valid = false;
            }
            else if (!_overlappedCharacters[0].Alive)
            {
                valid = false;
            }

            if (valid)
            {
                // The held display is reused across checks, so repeated valid checks do not claim
                // further displays.
                if (_interactionDisplay == null)
                {
                    _interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
                }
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
        /// Unlocks a prompt that started non-interactable: it refreshes the prompt at once and
        /// spawns the quest bubble.
        /// </summary>
        public void BecomeTalkable()
        {
            interactable = true;
            CheckActivity();

            ShowQuestBubble();
        }

        private void ShowQuestBubble()
        {
            if (questBubbleAttachmentPoint == null) return;

            // At most one bubble exists at a time; parenting it to the attachment point makes it
            // follow that transform.
            if (_questBubble == null)
            {
                _questBubble = S_VFXManager.ShowQuestBubbleAt(questBubbleAttachmentPoint.position, 0.0f, blendable, blendingLayer);
                _questBubble.transform.SetParent(questBubbleAttachmentPoint);
            }
        }

        private void HideQuestBubble()
        {
            if (_questBubble != null) S_VFXManager.DisposeQuestBubble(_questBubble);
            // Clearing the reference lets ShowQuestBubble spawn a new bubble later.
            _questBubble = null;
        }

        /// <summary>
        /// When the object is disabled, the last-seen player is removed and unsubscribed, and
        /// CheckActivity then runs so the prompt reflects the change.
        /// </summary>
        void OnDisable()
        {
            InitializeOverlappedCharacters();

            if (_player != null)
            {
                if (_overlappedCharacters.Contains(_player))
                {
                    _overlappedCharacters.Remove(_player);
                }
                _player.OnCombatEnter.RemoveListener(CheckActivity);
                _player.OnCombatLeave.RemoveListener(CheckActivity);
                _player.OnDeath.RemoveListener(CheckActivity);
                CheckActivity();
                _player = null;
            }
        }

        /// <summary>
        /// Serializable so the name and event pairs can be edited in the Inspector.
        /// </summary>
        [System.Serializable]
        public struct CustomDialogueEvent
        {
            public string Name;
            public UnityEvent Event;
        }
    }
}
