/*
 * Drives a story NPC whose dialogue and pose follow saved progress. Start picks one entry from an
 * ordered list of story states, or from a filler list when no story state is ready, and sets the
 * animator pose for before or after that state's dialogue. On the player's first entry, the NPC
 * plays the state's dialogue if it has one and stores the object's name as completed. When the
 * dialogue ends, it records a consequence named after the state so the next search passes over it.
 * While that dialogue runs, node custom data can switch the pose, and the interaction prompt opens
 * the ruin popup.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Compendium;
using CyroRia.Controllers;
using CyroRia.Dialogue;
using CyroRia.ProphecyCards;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;

namespace CyroRia.NPC
{
    public class S_AbsalomNPC : MonoBehaviour, IInteractable
    {
        [Space]
        [SerializeField] private Transform _attachmentPoint;
        [SerializeField] private string _interactActionTerm = "UI/Ruin";

        [SerializeField] private Animator _anim;

        /// <summary>
        /// Ordered story states. A state counts as seen once the prefix plus its Name exists as a
        /// consequence, and the search stops at the first unseen one.
        /// </summary>
        [SerializeField] private AbsalomState[] _states;
        /// <summary>
        /// Fallback states used when no story state is ready; the first whose RequiredConsequence
        /// is empty or already exists wins.
        /// </summary>
        [SerializeField] private AbsalomState[] _fillerStates;

        [SerializeField] private SO_CompendiumConfig _compendiumConfig;

        [SerializeField] private Transform _referenceTransform;

        /// <summary>
        /// Starts as a default struct, so if nothing matches, Name and DialogueOnEnter are null and
        /// both behaviours are Idle, the enum's first value.
        /// </summary>
        private AbsalomState _currentState;

        private const string IS_CRYING = "IsCrying";
        private const string IS_PRAYING = "IsPraying";
        private const string CONSEQUENCE_PREFIX = "Absalom_";

        /// <summary>
        /// True only while this NPC's own entry dialogue runs, so shared node events from other
        /// conversations are ignored.
        /// </summary>
        private bool _dialogueRunning;
        /// <summary>
        /// Read from the world manager by object name, so a later Start shows the after-dialogue
        /// pose and the dialogue is not started again.
        /// </summary>
        private bool _alreadyTriggered;

        private GameObject _questBubble;

        S_UI_InteractionActionDisplay interactionDisplay;

        [System.Serializable]
        public enum AbsalomBehavior
        {
            Idle,
            Praying,
            Sobbing
        }

        [System.Serializable]
        public struct AbsalomState
        {
            public string Name;
            public string RequiredConsequence;
            public ProphecyCardType CardClaimedRequired;
            public AbsalomBehavior BehaviorBeforeDialogue;
            public AbsalomBehavior BehaviorAfterDialogue;
            public SO_DialogueDescriptor DialogueOnEnter;
        }

        private void Start()
        {
            _alreadyTriggered = S_WorldManager.IsCompleted(gameObject.name);
            _currentState = new AbsalomState();

            FindCurrentState();

            if(_alreadyTriggered)
            {
                ApplyBehavior(_currentState.BehaviorAfterDialogue);
            }
            else
            {
                ApplyBehavior(_currentState.BehaviorBeforeDialogue);
            }

            S_UI_DialogueController.OnDialogueNodeBegin.AddListener(OnDialogueNodeBegan);

            // Independent of the chosen state: whenever that consequence already exists, the
            // Repentance prophecy is started at Start.
            if(S_AccountManager.ConsequenceExists(CONSEQUENCE_PREFIX + "AfterClearing"))
            {
                ProphecyCards.S_PropheciesManager.StartProphecy(ProphecyCardType.Repentance, true);
            }
        }

        private void FindCurrentState()
        {
            // Worked case: states A, B, C, with A seen and B needing a missing consequence. The
            // loop breaks at B, so C is never considered even if it qualifies, and the filler list
            // decides.
            foreach(AbsalomState state in _states)
            {
                // Always run in order:  See if there is a state already that hasn't been seen
                if(!S_AccountManager.ConsequenceExists(CONSEQUENCE_PREFIX + state.Name))
                {
                    // An empty RequiredConsequence counts as met; a card requirement other than
                    // None must also be completed.
                    bool consequenceExists = string.IsNullOrEmpty(state.RequiredConsequence);
                    if(!string.IsNullOrEmpty(state.RequiredConsequence))
                        consequenceExists = S_AccountManager.ConsequenceExists(state.RequiredConsequence);

                    if(state.CardClaimedRequired != ProphecyCardType.None)
                        consequenceExists = consequenceExists && S_AccountManager.IsProphecyCardCompleted(state.CardClaimedRequired);

                    if(!consequenceExists)
                        break;
                    
                    _currentState = state;
                    return;
                }
            }

            foreach (AbsalomState state in _fillerStates)
            {
                if (string.IsNullOrEmpty(state.RequiredConsequence) || S_AccountManager.ConsequenceExists(state.RequiredConsequence))
                {
                    _currentState = state;
                    break;
                }
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            if(other.isTrigger)
                return;
            if(other.CompareTag("Player"))
            {
                // The prompt depends only on IsInteractable, so it can appear on any entry, even
                // after the dialogue has played.
                if(IsInteractable())
                {
                    // Fetched once and kept; OnTriggerExit only hides it, so later entries reuse
                    // it with a fresh Init.
                    if(interactionDisplay == null)
                        interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();

                    interactionDisplay.Init(this);
                }

                if(_alreadyTriggered)
                    return;

                // Set before the dialogue starts, so leaving and re-entering mid-dialogue cannot
                // start it twice.
                _alreadyTriggered = true;

                S_WorldManager.AddToCompletedList(gameObject.name);

                SO_DialogueDescriptor nodes = _currentState.DialogueOnEnter;

                if (nodes != null)
                {
                    S_CameraController.RegisterTransform(_referenceTransform);
                    _dialogueRunning = true;
                    S_UI_DialogueController.StartDialogue(nodes);

                    ApplyBehavior(AbsalomBehavior.Idle);

                    StartCoroutine(WaitToFinish());
                }
                else
                {
                    // With no dialogue the state is marked seen at once; no compendium progress or
                    // after-pose is applied in this branch.
                    S_AccountManager.AddConsequence(CONSEQUENCE_PREFIX + _currentState.Name);
                }
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if(other.isTrigger)
                return;

            if (other.CompareTag("Player"))
            {
                if(interactionDisplay != null)
                    interactionDisplay.Hide();
            }
        }

        private IEnumerator WaitToFinish()
        {
            yield return new WaitUntil(() =>
            {
                return !S_UI_DialogueController.DialogueRunning;
            });

            // Cleared first so later node events stop changing the pose; the seen consequence,
            // camera release, compendium step and after-pose follow.
            _dialogueRunning = false;
            S_AccountManager.AddConsequence(CONSEQUENCE_PREFIX + _currentState.Name);

            S_CameraController.UnregisterTransform(_referenceTransform);

            S_AccountManager.IncrementCompendiumEntryProgress(_compendiumConfig);

            ApplyBehavior(_currentState.BehaviorAfterDialogue);
        }

        private void OnDialogueNodeBegan(S_DialogueNode node)
        {
            if (!_dialogueRunning)
                return;
            // Only the exact strings Idle, Praying and Sobbing change the pose; other custom data
            // leaves it unchanged.
            if (!string.IsNullOrEmpty(node.CustomData))
            {
                if (node.CustomData == "Idle")
                {
                    ApplyBehavior(AbsalomBehavior.Idle);
                }
                else if (node.CustomData == "Praying")
                {
                    ApplyBehavior(AbsalomBehavior.Praying);
                }
                else if (node.CustomData == "Sobbing")
                {
                    ApplyBehavior(AbsalomBehavior.Sobbing);
                }
            }
            // Runs for every node of this NPC's dialogue, with or without custom data.
            Audio.S_COTF_FmodAudioManager.instance.onAbsalomInterraction();
        }

        private void ApplyBehavior(AbsalomBehavior behavior)
        {
            // Each case sets both bools, so crying and praying are never true together.
            switch(behavior)
            {
                case AbsalomBehavior.Idle:
                    _anim.SetBool(IS_CRYING, false);
                    _anim.SetBool(IS_PRAYING, false);
                    break;
                case AbsalomBehavior.Praying:
                    _anim.SetBool(IS_CRYING, false);
                    _anim.SetBool(IS_PRAYING, true);
                    break;
                case AbsalomBehavior.Sobbing:
                    _anim.SetBool(IS_CRYING, true);
                    _anim.SetBool(IS_PRAYING, false);
                    break;
            }
        }

        public void Interact(S_Character instigator)
        {
            S_UI_IngameUI.OpenRuinPopup();
        }

        public Transform GetAttachmentPoint()
        {
            return _attachmentPoint;
        }

        public string GetActionTerm()
        {
            return _interactActionTerm;
        }

        public string GetLockedTerm()
        {
            return string.Empty;
        }

        /// <summary>
        /// Depends only on the ThreadsOfFate card, not on the current state or whether the dialogue
        /// has played.
        /// </summary>
        public bool IsInteractable()
        {
            return S_AccountManager.IsProphecyCardCompleted(ProphecyCardType.ThreadsOfFate);
        }
    }
}
