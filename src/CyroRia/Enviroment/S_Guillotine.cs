/*
 * Interactable guillotine that fires the "Execute" animator trigger when the player uses it, and
 * shows a prompt while the player is inside its trigger. The first use recorded under this object
 * name increments the darkness counter and adds the name to the completed list in S_WorldManager.
 * DisableInteract and EnableInteract set and clear isOpen, which blocks the prompt and use;
 * EnableInteract also sets the HeadChopped animator bool. BloodSplatter switches on the blood
 * effect.
 */
using CyroRia.Characters;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;
using UnityEngine.VFX;

namespace CyroRia.Enviroment
{
    public class S_Guillotine : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private string actionTerm = "UI_Use";
        [SerializeField]
        private Animator animator;

        /// <summary>
        /// While true, trigger events and Interact do nothing and IsInteractable returns false.
        /// </summary>
        private bool isOpen;

        S_UI_InteractionActionDisplay interactionDisplay;
        [SerializeField]
        private Transform attachmentPoint;

        [SerializeField]
        private VisualEffect bloodEffect;

        private bool _completed;

        private void Start()
        {
            // Read once at start and then set locally, so repeated uses do not raise the counter
            // again.
            _completed = S_WorldManager.IsCompleted(gameObject.name);
        }

        private void OnTriggerEnter(Collider other)
        {
            // getting out if it's already open
            if (isOpen) return;

            if (!other.isTrigger)
            {
                S_Player_Character character = other.GetComponent<S_Player_Character>();
                if (character != null)
                {
                    // A fresh display is taken on every player entry. Exit or use hides it and
                    // drops the reference.
                    interactionDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableInteractionAction();
                    interactionDisplay.Init(this);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // getting out if it's already open
            if (isOpen) return;

            if (!other.isTrigger)
            {
                S_Player_Character character = other.GetComponent<S_Player_Character>();
                if (character != null && interactionDisplay != null)
                {
                    interactionDisplay.Hide();
                    interactionDisplay = null;
                }
            }
        }

        public void BloodSplatter()
        {
            bloodEffect.gameObject.SetActive(true);
        }

        public bool IsInteractable()
        {
            return !isOpen;
        }

        public void Interact(S_Character instigator)
        {
            if (isOpen)
                return;

            // The reward applies only once per object name. Later uses still play the animation.
            if (!_completed)
            {
                S_WorldManager.IncrementDarknessCounter();
                S_WorldManager.AddToCompletedList(gameObject.name);
                _completed = true;
            }

            // The prompt is hidden right after the trigger fires.
            animator.SetTrigger("Execute");

            if (interactionDisplay != null)
            {
                interactionDisplay.Hide();
                interactionDisplay = null;
            }
        }

        public void DisableInteract()
        {
            isOpen = true;
        }

        public void EnableInteract()
        {
            // HeadChopped is set before interaction is re-enabled.
            HeadChopped();
            isOpen = false;
        }

        private void HeadChopped()
        {
            animator.SetBool("HeadChopped", true);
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
            return string.Empty;
        }
    }
}
