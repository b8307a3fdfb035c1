// Stand-in for UnityEngine.EventSystems: selection tracking, event data, handler interfaces and EventTrigger; no raycasting.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static GameObject s_Selected;

        public static EventSystem current { get; set; }

        /// <summary>
        /// Only Selectable components hear OnSelect and OnDeselect, and the selection is one static
        /// field; Unity's EventSystem sends them to every select or deselect handler and keeps the
        /// selection per event system.
        /// </summary>
        internal static void SelectObject(GameObject selected)
        {
            if (s_Selected == selected) return;
            GameObject previous = s_Selected;
            s_Selected = selected;
            var data = new BaseEventData(current);
            if (previous != null)
                foreach (Selectable s in previous.GetComponents<Selectable>()) s.OnDeselect(data);
            if (selected != null)
                foreach (Selectable s in selected.GetComponents<Selectable>()) s.OnSelect(data);
        }

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// Drops the event system it is given; Unity's keeps it to expose the selected object and
        /// input module.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler { void OnScroll(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
        }

        public void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
    }
}
