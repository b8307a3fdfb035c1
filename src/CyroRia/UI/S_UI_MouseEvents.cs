/*
 * Turns pointer down and up events on this UI element into two events, one for the left button and
 * one for the right. Each carries true on press and false on release; other buttons are ignored.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine;


namespace CyroRia.UI
{
    public class S_UI_MouseEvents : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [HideInInspector] public UnityEvent<bool> OnLeftMouseButton;
        [HideInInspector] public UnityEvent<bool> OnRightMouseButton;

        /// <summary>
        /// Replaces both events with fresh instances and drops any listeners added earlier, so
        /// listeners must be added after this call.
        /// </summary>
        public void Init()
        {
            OnLeftMouseButton = new UnityEvent<bool>();
            OnRightMouseButton = new UnityEvent<bool>();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnLeftMouseButton.Invoke(true);
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                OnRightMouseButton.Invoke(true);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnLeftMouseButton.Invoke(false);
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                OnRightMouseButton.Invoke(false);
            }
        }
    }
}
