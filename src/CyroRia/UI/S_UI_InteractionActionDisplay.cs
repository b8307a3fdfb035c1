/*
 * Shows a localized interaction prompt above an IInteractable. Each frame, Update projects the
 * target's attachment point into the parent rect, and the prompt fades out once the target or its
 * point is gone. The shared Interact input action calls the target, but only while the prompt is
 * visible and the run is not paused. A locked target shows its locked message instead.
 */
using I2.Loc;
using CyroRia.Characters;
using CyroRia.PlayerInput;
using CyroRia.World;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_InteractionActionDisplay : MonoBehaviour
    {
        [SerializeField] S_UI_FadeInOut holder;
        [SerializeField] RectTransform rtHolder;
        [SerializeField] Localize actionTermText;

        UnityEngine.InputSystem.InputAction interract;

        IInteractable target;

        Camera mainCam;
        RectTransform parentRT;

        /// <summary>
        /// Sets the target last. Until then, Update finds no target and calls Hide.
        /// </summary>
        public void Init(IInteractable interactable)
        {
            mainCam = Camera.main;
            InitInput();

            actionTermText.SetTerm(interactable.GetActionTerm());

            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            UpdateUI(S_InputManager.CurrentDevice);

            if (parentRT == null)
                parentRT = rtHolder.parent.GetComponent<RectTransform>();

            gameObject.SetActive(false);
            holder.FadeIn();
            target = interactable;
        }

        void InitInput()
        {
            // Subscribes only once, so calling Init again on the same object does not add a second
            // Interact handler.
            if (interract == null)
            {
                interract = S_InputManager.IngameContext.Interract;
                interract.performed += Interact;
            }
        }

        private void OnDestroy()
        {
            if (interract != null)
                interract.performed -= Interact;

            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        private void UpdateUI(Device currentDevice)
        {

        }

        private void Update()
        {
            if (target != null && target.GetAttachmentPoint() != null)
            {
                Vector2 screenPos;
                // A null camera is the Unity convention for a screen-space overlay canvas, so the
                // projected screen point maps straight into parentRT's local space.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, mainCam.WorldToScreenPoint(target.GetAttachmentPoint().position), null, out screenPos);

                rtHolder.anchoredPosition = screenPos;
            }
            else
            { 
                Hide();
            }
        }

        private void Interact(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // Faded-out prompts ignore the input, even though the handler stays subscribed.
            if (!holder.Visible)
                return;

            if (S_RunManager.IsPaused)
                return;

            if (target.IsInteractable())
            {
                target.Interact(S_Player_Character.instance);
            }
            else
            {
                // The locked term comes from the target, so each interactable supplies its own
                // message.
                S_UI_OnscreenMessagesCanvas.ShowMessage(target.GetLockedTerm(), 3.5f);
            }
        }

        public void Hide() => holder.FadeOut();
    }
}
