/*
 * Relays pointer enter and exit from Unity's EventSystem as two UnityEvents that other components
 * can listen to.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CyroRia.UI
{
    public class S_UI_PointerHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEvent OnMouseEnter;
        public UnityEvent OnMouseExit;

        /// <summary>
        /// Replaces both events, which drops any listeners attached before this call.
        /// </summary>
        public void Init()
        {
            OnMouseEnter = new UnityEvent();
            OnMouseExit = new UnityEvent();
        }

        public void OnPointerEnter( PointerEventData eventData )
        {
            OnMouseEnter?.Invoke();
        }

        public void OnPointerExit( PointerEventData eventData )
        {
            OnMouseExit?.Invoke();
        }
    }
}
