/*
 * Drives an animated lever that swings between two states over activationTime seconds, firing
 * begin events at once and completion events when the swing ends. Toggle only flips the target
 * state and sets moving. Update advances activation from 0 toward 1 (or back), rotates the lever
 * through activationCurve, and on arrival fires OnActivated or OnDeactivated and updates the
 * account consequence. Trigger callbacks track overlapping player characters, and CheckActivity
 * shows the floating prompt only when a live player is near and the lever is still. A glint object
 * mirrors IsInteractable and is refreshed when the required consequence appears.
 */
using System.Collections.Generic;
using CyroRia.UI;
using CyroRia.Characters;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_Lever : MonoBehaviour, IInteractable
    {
        #region Private Variables
        /// <summary>
        /// Start copies this into state and may invert it when the stored consequence exists.
        /// </summary>
        [SerializeField] private LeverState startState = LeverState.Deactivated;
        [SerializeField] private AnimationCurve activationCurve;
        [SerializeField] private Transform lever;
        [SerializeField] private float rotateAngle = 90f;
        [SerializeField] [Min(0.01f)] private float activationTime = 2f;
        [SerializeField] private bool interactiveByDefault = true;
        [SerializeField] private bool canBeDeactivated;
        [SerializeField] private string actionTerm = "UI_Use";
        [SerializeField] private string lockedTerm = "UI_LeverDoesntMove";
        [SerializeField] private Transform attachmentPoint;
        [SerializeField] private string showMessageOnUse = string.Empty;
        [SerializeField] private bool permanent;
        /// <summary>
        /// With this set, the consequence is added when either swing completes and is never
        /// removed, so the first full use is remembered.
        /// </summary>
        [SerializeField] private bool permanentOnFirstUse;
        [SerializeField] private string premanentConsequence = "leverpulled";
        [SerializeField] private GameObject glint;
        [SerializeField] private string requiredConsequence = string.Empty;
        private LeverState state = LeverState.Deactivated;
        /// <summary>
        /// Swing progress: 0 is fully deactivated, 1 fully activated; Update moves it toward the
        /// end that matches state.
        /// </summary>
        private float activation;
        #endregion
        #region Public Variables
        public UnityEvent OnBeginActivation;
        public UnityEvent OnActivated;
        public UnityEvent OnBeginDeactivation;
        public UnityEvent OnDeactivated;
        public UnityEvent OnLoadActivation;
        #endregion
        #region Others
        private List<S_Character> overlappedCharacters;
        /// <summary>
        /// True while a swing is under way; Toggle ignores input and CheckActivity hides the prompt
        /// while it is set.
        /// </summary>
        private bool moving;
        private S_UI_InteractionActionDisplay interactionDisplay;
        #endregion

        public enum LeverState
        {
            Activated,
            Deactivated
        }

        void Start()
        {
            state = startState;

            if ((permanent || permanentOnFirstUse) && S_AccountManager.ConsequenceExists(premanentConsequence))
            {
                // A stored consequence inverts the configured start state: a lever set to start
                // Deactivated loads Activated and fires OnLoadActivation, while one set to start
                // Activated loads Deactivated with no event.
                state = state != LeverState.Deactivated ? LeverState.Deactivated : LeverState.Activated;

                if (state == LeverState.Activated)
                {
                    OnLoadActivation.Invoke();
                }
            }

            // Snapping activation to the end of the swing keeps Update from animating on load;
            // RotateToCurrentValue then poses the lever.
            activation = state == LeverState.Deactivated ? 0 : 1;
            overlappedCharacters = new List<S_Character>();

            RotateToCurrentValue();
            SetGlint();
            // Unsubscribed in OnDestroy.
            S_AccountManager.OnConsequenceAdded.AddListener(OnConsequenceAdded);
        }

        private void OnConsequenceAdded(string consequence)
        {
            // Only the required consequence can change IsInteractable's result, so other
            // consequences are ignored.
            if (consequence == requiredConsequence)
            {
                SetGlint();
            }
        }

        void SetGlint()
        {
            if (glint == null) return;

            if (IsInteractable())
            {
                glint.SetActive(true);
            }
            else
            {
                glint.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing when interactiveByDefault is false or a swing is running. Activation fires
        /// OnBeginActivation before state changes, deactivation fires OnBeginDeactivation after;
        /// completion events come later from Update. canBeDeactivated and the required consequence
        /// are not checked here, only in IsInteractable.
        /// </summary>
        public void Toggle()
        {
            if (!interactiveByDefault || moving) return;
            if (state == LeverState.Activated)
            {
                state = LeverState.Deactivated;
                OnBeginDeactivation.Invoke();
                moving = true;
                SetGlint();
            }
            else
            {
                OnBeginActivation.Invoke();
                state = LeverState.Activated;
                moving = true;
                SetGlint();
            }

            CheckActivity();
        }

        /// <summary>
        /// Maps activation to an angle between -rotateAngle/2 and +rotateAngle/2 about local X. The
        /// deactivating branch mirrors the curve, so the return swing plays its shape in reverse.
        /// Example: rotateAngle 90 with a linear curve gives -45 at activation 0, 0 at 0.5 and 45
        /// at 1.
        /// </summary>
        private void RotateToCurrentValue()
        {
            if (lever == null) return;
            float value = state == LeverState.Activated
                ? activationCurve.Evaluate(activation)
                : 1 - activationCurve.Evaluate(1 - activation);
            float newAngle = Mathf.Lerp(-rotateAngle / 2, rotateAngle / 2, value);
            lever.localRotation = Quaternion.Euler(newAngle, 0, 0);
        }

        private void Update()
        {
            if (state == LeverState.Activated)
            {
                if (activation < 1)
                {
                    moving = true;
                    // Progress is time-based: with activationTime 2, a 60 fps frame adds about
                    // 0.0083, so the swing lasts about 2 seconds; the inspector Min of 0.01 keeps
                    // the divisor above zero.
                    activation += Time.deltaTime / activationTime;
                    if (activation >= 1)
                    {
                        // Clamping removes overshoot so the final pose and later comparisons use
                        // exactly 1.
                        activation = 1;
                        if (OnActivated != null)
                        {
                            OnActivated.Invoke();
                            if (permanent)
                            {
                                S_AccountManager.AddConsequence(premanentConsequence);
                            }
                            if (permanentOnFirstUse)
                            {
                                S_AccountManager.AddConsequence(premanentConsequence);
                            }
                            // The on-screen message appears for 5 seconds only when text is set
                            // and the lever is one of the remembering kinds.
                            if(showMessageOnUse != string.Empty){
                                if(permanent || permanentOnFirstUse){
                                    S_UI_OnscreenMessagesCanvas.ShowMessage(showMessageOnUse, 5f);
                                }
                            }
                        }

                        // Clearing moving before CheckActivity lets the prompt return if a player
                        // is still in range.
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
                            if (permanent) S_AccountManager.RemoveConsequence(premanentConsequence);
                            // A first-use lever records the consequence on deactivation too, so a
                            // lever that started Activated is remembered after being pushed back.
                            if (permanentOnFirstUse) S_AccountManager.AddConsequence(premanentConsequence);
                        }

                        moving = false;
                        CheckActivity();
                    }

                    RotateToCurrentValue();
                }
            }
        }

        /// <summary>
        /// The prompt is shown only if a player overlaps, no swing is running and the first listed
        /// player is alive; otherwise the display is hidden and its reference dropped so it can be
        /// fetched again later.
        /// </summary>
        void CheckActivity()
        {
            bool show = true;

            if (overlappedCharacters.Count == 0)
            {
                show = false;
            }
            else if (moving)
            {
                show = false;
            }
            else if (!overlappedCharacters[0].Alive)
            {
                show = false;
            }

            if (show)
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
                var player = other.GetComponent<S_Player_Character>();
                if (player != null && !overlappedCharacters.Contains(player))
                {
                    overlappedCharacters.Add(player);
                    // OnDeath refreshes the prompt when the overlapping player dies; Contains
                    // keeps the listener from being added twice.
                    player.OnDeath.AddListener(CheckActivity);
                    CheckActivity();
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger)
            {
                var player = other.GetComponent<S_Player_Character>();
                if (player != null && overlappedCharacters.Contains(player))
                {
                    overlappedCharacters.Remove(player);
                    player.OnDeath.RemoveListener(CheckActivity);
                    CheckActivity();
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
        /// True when the lever is enabled, is either deactivated or allowed to go back, and any
        /// required consequence exists. state is the target state, so this result changes as soon
        /// as Toggle runs, before the swing ends.
        /// </summary>
        public bool IsInteractable()
        {
            return interactiveByDefault && (state == LeverState.Deactivated ||
                                            (state == LeverState.Activated && canBeDeactivated)) &&
                   (requiredConsequence == string.Empty || S_AccountManager.ConsequenceExists(requiredConsequence));
        }

        private void OnDestroy()
        {
            // Drops the static subscription so the account manager no longer calls into a
            // destroyed lever.
            S_AccountManager.OnConsequenceAdded.RemoveListener(OnConsequenceAdded);
        }
    }
}
