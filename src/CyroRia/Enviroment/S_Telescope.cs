/*
 * Offers an interaction prompt while a living player stands in the trigger; when used, it
 * refreshes the prompt and shows an onscreen message. Trigger enter and exit maintain the overlap
 * list and the player's death subscription. Each change runs CheckActivity, which shows or hides a
 * floating interaction display. IsInteractable only reflects _interactiveByDefault.
 */
using CyroRia.Characters;
using CyroRia.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using CyroRia.Controllers;
using CyroRia.Combat;
using System;

namespace CyroRia.Enviroment
{
    public class S_Telescope : MonoBehaviour, IInteractable
    {

        #region Fields
        [SerializeField]
        Animator _animator = default;

        [SerializeField]
        Transform _attachmentPoint = default;

        [SerializeField]
        string _actionTerm = "UI_Use";

        /// <summary>
        /// Returned by GetLockedTerm.
        /// </summary>
        [SerializeField]
        string _lockedTerm = "UI/Telescope_Gaze";

        /// <summary>
        /// Shown for five seconds on every use; an empty value skips the message.
        /// </summary>
        [SerializeField]
        string _showMessageOnUse = "UI/Telescope_Gaze";

        [SerializeField]
        bool _interactiveByDefault = true;

        [SerializeField]
        bool _shouldShowTooltip = true;

        S_UI_InteractionActionDisplay _interactionDisplay;
        /// <summary>
        /// Created in Start; the trigger callbacks and CheckActivity use it without a null check.
        /// </summary>
        List<S_Character> _overlappedCharacters;
        /// <summary>
        /// While true, CheckActivity keeps the prompt hidden.
        /// </summary>
        bool moving;

        public UnityEvent OnBeginActivation;
        public UnityEvent OnActivated;
        public UnityEvent OnBeginDeactivation;
        public UnityEvent OnDeactivated;
        public UnityEvent OnLoadActivation;
        #endregion


        void Start()
        {
            _overlappedCharacters = new List<S_Character>();
        }


        public string GetActionTerm()
        {
            return _actionTerm;
        }

        public Transform GetAttachmentPoint()
        {
            return _attachmentPoint;
        }

        public string GetLockedTerm()
        {
            return _lockedTerm;
        }

        /// <summary>
        /// Changes no state here; it only re-runs CheckActivity and shows the message.
        /// </summary>
        public void Interact(S_Character instigator)
        {
            CheckActivity();

            if (_showMessageOnUse != string.Empty)
            {
                S_UI_OnscreenMessagesCanvas.ShowMessage(_showMessageOnUse, 5f);
            }
        }

        /// <summary>
        /// The prompt is valid when someone is in the trigger, moving is false and the first
        /// overlapped character is alive. When valid, it reuses or claims a floating display and
        /// initializes it with this object; otherwise it hides and drops the held display, so at
        /// most one display is held.
        /// </summary>
        void CheckActivity()
        {
            bool valid = true;

            if (_overlappedCharacters.Count == 0) 
            {
                valid = false;
            } else if (moving)
            {
                valid = false;
            } else if (!_overlappedCharacters[0].Alive)
            {
                valid = false;
            }

            if (valid)
            {
                if (_interactionDisplay == null)
                {
                    _interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
                }
                _interactionDisplay.Init(this);
            } else
            {
                if (_interactionDisplay != null)
                {
                    _interactionDisplay.Hide();
                }
                _interactionDisplay = null;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Trigger colliders are skipped so only solid colliders count.
            if (!other.isTrigger) 
            {
                S_Player_Character player = other.GetComponent<S_Player_Character>();
                // Contains keeps the player from being added twice or subscribed to OnDeath twice.
                if (player != null && !_overlappedCharacters.Contains(player))
                {
                    _overlappedCharacters.Add(player);
                    // The death listener lets the prompt disappear if the player dies inside.
                    player.OnDeath.AddListener(CheckActivity);
                    CheckActivity();
                }

            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.isTrigger)
            {
                S_Player_Character player = other.GetComponent<S_Player_Character>();
                if (player != null && _overlappedCharacters.Contains(player))
                {
                    _overlappedCharacters.Remove(player);
                    // Removed on exit so a departed player's death no longer updates this
                    // telescope.
                    player.OnDeath.RemoveListener(CheckActivity);
                    CheckActivity();
                }
            }
        }

        public bool IsInteractable()
        {
            return _interactiveByDefault;
        }
    }
}
