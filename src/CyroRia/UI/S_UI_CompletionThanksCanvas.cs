/*
 * Shows the end-of-demo thanks screen. Init must run first, because it stores the static instance
 * and creates both events. Show fades the holder in, switches input to the popup context with a
 * confirm listener, raises OnCanPanCameraDemo, and triggers the text animation after two seconds.
 * Confirming, or calling ContinueToMainMenu directly, fades out, detaches the listener and raises
 * OnEndDemoClicked.
 */
using CyroRia.PlayerInput;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace CyroRia.UI
{
    public class S_UI_CompletionThanksCanvas : MonoBehaviour
    {
        private static S_UI_CompletionThanksCanvas instance;

        [SerializeField] private S_UI_FadeInOut holder;
        [SerializeField] private Animator _animator;

        [HideInInspector]
        public UnityEvent OnEndDemoClicked;
        [HideInInspector]
        public static UnityEvent OnCanPanCameraDemo;

        public void Init()
        {
            instance = this;
            OnEndDemoClicked = new UnityEvent();
            OnCanPanCameraDemo = new UnityEvent();
        }

        public static void Show()
        {
            instance.holder.FadeIn();
            instance.AddInput();
            OnCanPanCameraDemo.Invoke();
            instance.StartCoroutine(instance.DelayTextDisplay(2f));
        }

        private System.Collections.IEnumerator DelayTextDisplay(float delay)
        {
            // A scaled-time wait, so it is affected by Time.timeScale.
            yield return new WaitForSeconds(delay);
            _animator.SetTrigger("DisplayText");
        }

        public void AddInput()
        {
            S_InputManager.SwitchContext(InputContext.IngamePopup);
            S_InputManager.IngamePopupContext.Confirm.performed += onConfirm;
        }

        public void RemoveInput()
        {
            S_InputManager.IngamePopupContext.Confirm.performed -= onConfirm;
        }

        private void onConfirm(InputAction.CallbackContext context)
        {
            ContinueToMainMenu();
        }

        public void ContinueToMainMenu()
        {
            holder.FadeOut();
            // Unsubscribing stops later confirm presses from running this again.
            RemoveInput();
            OnEndDemoClicked.Invoke();
        }
    }
}
