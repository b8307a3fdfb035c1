/*
 * Lets a player toggle a two-state switch by interacting with it, firing OnActivated or
 * OnDeactivated and optionally recording the state in world progress (keyed by this GameObject's
 * name) or as an account consequence. Start restores an earlier activation from either store and
 * fires OnLoadActivation instead of OnActivated. Trigger enter and exit keep a list of overlapping
 * player characters. CheckActivity uses that list, the first player's Alive flag and the
 * activation state to claim or release a floating interaction prompt. IsInteractable combines the
 * lock, the deactivation rule and an optional required consequence.
 */
using System.Collections.Generic;
using CyroRia.UI;
using CyroRia.Characters;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.Enviroment
{
    public class S_Interractor : MonoBehaviour, IInteractable
    {
        #region Private Variables
        /// <summary>
        /// When set, activation is checked and recorded in the world completed list under this
        /// GameObject's name.
        /// </summary>
        [SerializeField] private bool saved;
        [SerializeField] private bool locked;
        [SerializeField] private bool canBeDeactivated;
        [SerializeField] private string actionTerm = "UI_Use";
        [SerializeField] private string lockedTerm = "UI_NothingHappens";
        [SerializeField] private Transform attachmentPoint;
        /// <summary>
        /// When set, Toggle adds or removes premanentConsequence, and Start treats its presence as
        /// already activated.
        /// </summary>
        [SerializeField] private bool permanent;
        [SerializeField] private string premanentConsequence = "leverpulled";
        [SerializeField] private string requiredConsequence = string.Empty;
        private bool _activated;
        #endregion
        #region Public Variables
        public UnityEvent OnActivated;
        public UnityEvent OnDeactivated;
        public UnityEvent OnLoadActivation;
        #endregion
        #region Others
        private List<S_Character> overlappedCharacters;
        private S_UI_InteractionActionDisplay interactionDisplay;
        #endregion

        public enum LeverState
        {
            Actived,
            Deactivated
        }

        void Start()
        {
            // The two restore checks are independent; a restored state fires OnLoadActivation
            // rather than OnActivated, so listeners can tell a restored state from a fresh use.
            if (saved && S_WorldManager.IsCompleted(gameObject.name))
            {
                _activated = true;
                OnLoadActivation.Invoke();
            }

            if (permanent && S_AccountManager.ConsequenceExists(premanentConsequence))
            {
                _activated = true;
                OnLoadActivation.Invoke();
            }

            overlappedCharacters = new List<S_Character>();
        }

        /// <summary>
        /// Flips the state and mirrors it into whichever stores are enabled, so deactivating
        /// removes the consequence and completed entry that activating added; locked is not checked
        /// here, only IsInteractable reads it.
        /// </summary>
        public void Toggle()
        {
            if (!_activated)
            {
                _activated = true;
                OnActivated.Invoke();
                if (permanent)
                {
                    S_AccountManager.AddConsequence(premanentConsequence);
                }

                if (saved)
                {
                    S_WorldManager.AddToCompletedList(gameObject.name);
                }
            }
            else
            {
                _activated = false;
                OnDeactivated.Invoke();
                if (permanent)
                {
                    S_AccountManager.RemoveConsequence(premanentConsequence);
                }
                if (saved)
                {
                    S_WorldManager.RemoveFromCompletedList(gameObject.name);
                }
            }

            // Refreshing the prompt afterwards hides it once the switch is on and canBeDeactivated
            // is false.
            CheckActivity();
        }

        /// <summary>
        /// The prompt is shown only when a player overlaps, the first listed player is alive, and
        /// the switch is not stuck on. A display is fetched from the shared pool only when none is
        /// held and is re-initialised on each call; hiding drops the reference, so the next show
        /// fetches one again.
        /// </summary>
        void CheckActivity()
        {
            bool show = true;

            if (overlappedCharacters.Count == 0)
            {
                show = false;
            }
            else if (!overlappedCharacters[0].Alive)
            {
                show = false;
            }

            if (_activated && !canBeDeactivated)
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
                    // Subscribing to OnDeath hides the prompt when the overlapping player dies;
                    // the Contains check keeps a player from being listed or subscribed twice.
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
                    // The listener is removed on exit so a later death does not refresh this
                    // prompt.
                    player.OnDeath.RemoveListener(CheckActivity);
                    CheckActivity();
                }
            }
        }

        public void Unlock()
        {
            locked = false;
        }

        public void Interact(S_Character instigator)
        {
            // The instigator is ignored; any interaction simply toggles.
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

        public bool IsInteractable()
        {
            // Example: unlocked, activated and canBeDeactivated false gives false whatever the
            // consequence; an empty requiredConsequence skips the account lookup.
            return !locked &&
                   ((!_activated || _activated && canBeDeactivated) &&
                    (requiredConsequence == string.Empty || S_AccountManager.ConsequenceExists(requiredConsequence)));
        }
    }
}
