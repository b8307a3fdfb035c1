/*
 * A revive-or-die popup. Confirm raises OnRevive and Cancel raises OnDie, and either one then
 * hides the popup. Show binds these input handlers and Hide unbinds them, so the two calls must be
 * paired.
 */
using UnityEngine;
using UnityEngine.Events;
using CyroRia.PlayerInput;
using UnityEngine.InputSystem;

namespace CyroRia.UI
{
    public class S_UI_RevivePopup : MonoBehaviour
    {
        [SerializeField]
        private S_UI_FadeInOut _holder;

        public UnityEvent OnRevive;
        public UnityEvent OnDie;

        public void Init()
        {
            OnRevive = new UnityEvent();
            OnDie = new UnityEvent();
        }

        public void Show()
        {
            _holder.FadeIn();
            AddInput();
        }

        public void Hide()
        {
            _holder.FadeOut();
            RemoveInput();
        }

        /// <summary>
        /// Switches input to the popup context before binding, so Confirm and Cancel arrive from
        /// that action map.
        /// </summary>
        public void AddInput()
        {
            S_InputManager.SwitchContext( InputContext.IngamePopup );
            S_InputManager.IngamePopupContext.Confirm.performed += onConfirm;
            S_InputManager.IngamePopupContext.Cancel.performed += onReturn;
        }

        public void RemoveInput()
        {
            S_InputManager.IngamePopupContext.Confirm.performed -= onConfirm;
            S_InputManager.IngamePopupContext.Cancel.performed -= onReturn;
        }

        private void onConfirm( InputAction.CallbackContext context )
        {
            Revive( true );
        }

        private void onReturn( InputAction.CallbackContext context )
        {
            Revive( false );
        }

        /// <summary>
        /// The event fires before Hide, so listeners run while the input handlers are still bound.
        /// Hide then fades the popup and removes the handlers.
        /// </summary>
        public void Revive( bool enabled )
        {
            if( enabled )
            {
                OnRevive.Invoke();
            }
            else
            {
                OnDie.Invoke();
            }
            Hide();
        }
    }
}
