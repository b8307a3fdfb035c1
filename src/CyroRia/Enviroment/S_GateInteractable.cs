/*
 * Player-operated gate that swings a transform about its local Y axis between closed and opened
 * over activationTime seconds, and shows an interaction prompt while a player stands in its
 * trigger. Interact calls Toggle, which flips the target state and marks the gate as moving.
 * Update advances activation toward that state, fires the end events and re-checks the prompt once
 * motion stops. Trigger enter and exit keep a list of overlapping players, subscribe to their
 * death events, and, while the gate is closed, choose the swing direction from which side the
 * player is on.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_GateInteractable : MonoBehaviour, IInteractable
    {
        public enum GateState { Opened, Closed }
        [SerializeField]
        private GateState startState = GateState.Closed;
        [SerializeField]
        private float rotateAngle = 90;
        /// <summary>
        /// Shapes the opening swing. Closing uses this curve mirrored, as shown in
        /// RotateToCurrentValue.
        /// </summary>
        [SerializeField]
        private AnimationCurve activationCurve;
        /// <summary>
        /// The minimum keeps activationTime above zero, because Update divides by it.
        /// </summary>
        [Min(0.01f)]
        [SerializeField]
        private float activationTime = 2;

        [SerializeField]
        private Transform gate;

        [SerializeField]
        private bool interactiveByDefault = true;

        [SerializeField]
        private bool canBeClosed;

        [SerializeField]
        private Transform attachmentPoint;

        [SerializeField]
        private string showMessageOnUse = string.Empty;

        /// <summary>
        /// Target state. activation is the current progress, from 0 (closed) to 1 (opened).
        /// </summary>
        private GateState state = GateState.Closed;
        private float activation;

        public UnityEvent OnBeginActivation;
        public UnityEvent OnActivated;
        public UnityEvent OnBeginDeactivation;
        public UnityEvent OnDeactivated;
        public UnityEvent OnLoadActivation;

        private System.Collections.Generic.List<S_Character> overlappedCharacters;
        private bool moving;

        /// <summary>
        /// actionTerm starts as the open prompt, and Toggle swaps it between openTerm and closeTerm
        /// so the prompt names the next action.
        /// </summary>
        private string lockedTerm = "UI/ItsLocked";
        private string actionTerm = "UI/Open";
        private string openTerm = "UI/Open";
        private string closeTerm = "UI/Close";
        private S_UI_InteractionActionDisplay interactionDisplay;

        private void Start()
        {
            state = startState;
            activation = state == GateState.Closed ? 0 : 1;
            overlappedCharacters = new List<S_Character>();
            RotateToCurrentValue();
        }

        public void Toggle()
        {
            // Ignored while a swing is in progress, so the gate cannot be reversed mid-motion.
            if (interactiveByDefault && !moving)
            {
                if (state == GateState.Opened)
                {
                    state = GateState.Closed;
                    actionTerm = openTerm;
                    OnBeginDeactivation.Invoke();
                    moving = true;
                }
                else
                {
                    OnBeginActivation.Invoke();
                    actionTerm = closeTerm;
                    state = GateState.Opened;
                    moving = true;
                }
                // moving is already true at this point, so this hides the prompt until the swing
                // ends.
                CheckActivity();
            }
        }

        private void RotateToCurrentValue()
        {
            if (gate == null)
            {
                return;
            }
            // Opening reads curve(activation). Closing reads 1 - curve(1 - activation), the curve
            // mirrored in time and value, so the closing swing retraces the opening one. Example:
            // if curve(0.25) = 0.1, opening at activation 0.25 gives 0.1 of rotateAngle, and
            // closing at activation 0.75 gives 0.9.
            float curvePosition = (state == GateState.Opened) ? activationCurve.Evaluate(activation) : 1 - activationCurve.Evaluate(1 - activation);
            // The sign of rotateAngle, set in OnTriggerEnter, decides which way the gate turns.
            float angle = Mathf.Lerp(0, rotateAngle, curvePosition);
            gate.localRotation = Quaternion.Euler(0, angle, 0);

        }

        private void Update()
        {
            if (state == GateState.Opened)
            {
                // moving the level to active position
                if (activation < 1)
                {
                    moving = true;
                    // With the default activationTime of 2, a full swing takes two seconds.
                    activation += Time.deltaTime / activationTime;
                    if (activation >= 1)
                    {
                        activation = 1;
                        if (OnActivated != null)
                        {
                            OnActivated.Invoke();
                            // The message stays on screen for five seconds. An empty string skips
                            // it.
                            if (showMessageOnUse != string.Empty)
                            {
                                S_UI_OnscreenMessagesCanvas.ShowMessage(showMessageOnUse, 5.0f);
                            }
                        }
                        
                        moving = false;
                        CheckActivity();
                    }
                    RotateToCurrentValue();
                }
            }
            else
            {
                if (activation > 0)
                {
                    moving = true;
                    activation -= Time.deltaTime / activationTime;
                    if (activation <= 0)
                    {
                        activation = 0;
                        if (OnDeactivated != null)
                        {
                            OnDeactivated.Invoke();
                        }
                        moving = false;
                        CheckActivity();
                    }
                    RotateToCurrentValue();
                }
            }
        }
        /// <summary>
        /// The prompt shows only when at least one player overlaps, the gate is at rest, and the
        /// first listed player is alive. One display is taken from the controller and reused until
        /// the gate hides it and drops the reference.
        /// </summary>
        private void CheckActivity()
        {
            bool interaction = true;

            if (overlappedCharacters.Count == 0)
            {
                interaction = false;
            }
            else if (moving)
            {
                interaction = false;
            }
            else if (!overlappedCharacters[0].Alive)
            {
                interaction = false;
            }

            if (interaction)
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

        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger)
            {
                S_Player_Character character = other.GetComponent<S_Player_Character>();
                if (character != null)
                {
                    if (!overlappedCharacters.Contains(character))
                    {
                        overlappedCharacters.Add(character);
                        // Re-checking on death hides the prompt if the player dies inside the
                        // trigger. The listener is removed again on exit.
                        character.OnDeath.AddListener(CheckActivity);
                        CheckActivity();

                        // The direction is chosen only while closed, so an open gate closes back
                        // along the path it opened.
                        if (state == GateState.Closed)
                        {
                            // A player straight ahead gives a dot of 1, which makes the angle
                            // negative. A player behind gives -1, which makes it positive. A
                            // player exactly beside the gate counts as in front.
                            if (CheckCharacterPosition(character.transform) >= 0)
                            {
                                rotateAngle = -Mathf.Abs(rotateAngle);
                            }
                            else
                            {
                                rotateAngle = Mathf.Abs(rotateAngle);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cosine of the angle between the gate's forward and the direction to the
        /// character, in the range -1 to 1. If the positions coincide, normalized yields a zero
        /// vector and the result is 0.
        /// </summary>
        private float CheckCharacterPosition(Transform character)
        {
            Vector3 forward = transform.forward;
            Vector3 toOther = (character.position - transform.position).normalized;

            return Vector3.Dot(forward, toOther);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger)
            {
                S_Player_Character character = other.GetComponent<S_Player_Character>();
                if (character != null)
                {
                    if (overlappedCharacters.Contains(character))
                    {
                        overlappedCharacters.Remove(character);
                        character.OnDeath.RemoveListener(CheckActivity);
                        CheckActivity();
                    }
                }
            }
        }

        public void Interact(S_Character instigator)
        {
            Toggle();
        }

        public Transform GetAttachmentPoint()
        {
            return attachmentPoint;
        }

        public string GetActionTerm()
        {
            return actionTerm;
        }

        public string GetLockedTerm()
        {
            return lockedTerm;
        }

        /// <summary>
        /// A closed gate can be used whenever interactiveByDefault is set. An opened one can be
        /// used only when canBeClosed is also set.
        /// </summary>
        public bool IsInteractable()
        {
            return interactiveByDefault && (state == GateState.Closed || (state == GateState.Opened && canBeClosed));
        }
    }
}
