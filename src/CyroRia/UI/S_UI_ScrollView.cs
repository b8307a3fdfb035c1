/*
 * Stacks registered elements top-down inside a holder RectTransform and scrolls the holder
 * vertically inside a viewport with the mouse wheel or a left-button drag. Adding an element
 * subscribes to its enable, disable and size-change events, so any of these marks the layout
 * dirty. The layout is then recomputed once in LateUpdate, which batches several changes made in
 * one frame. The scroll offset is the holder's anchoredPosition.y: 0 shows the top, and larger
 * values move content up within the range CanScroll returns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyroRia.UI
{
    public class S_UI_ScrollView : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        #region Enums

        public enum ScrollDirection
        {
            Vertical,
            Horizontal
        }

        #endregion

        #region Inspector Fields

        [SerializeField] private ScrollDirection direction;
        [SerializeField] private RectTransform holder;
        [SerializeField] private RectTransform viewPort;
        [SerializeField] private float scrollSensitivity;
        [SerializeField] private float spacing;
        [SerializeField] private float paddingTop;
        [SerializeField] private float paddingBottom;
        [SerializeField] private float paddingLeft;
        [SerializeField] private float paddingRight;
        [SerializeField] private bool expandElementWidth;

        #endregion

        #region Private Fields

        /// <summary>
        /// Holder position and viewport-local cursor captured at drag start; OnDrag offsets from
        /// these rather than summing per-frame deltas.
        /// </summary>
        private Vector2 _contentStartPosition = Vector2.zero;
        private Vector2 _pointerStartLocalCursor = Vector2.zero;
        /// <summary>
        /// _elements keeps layout order, while _cache gives fast membership checks so an element is
        /// never added twice.
        /// </summary>
        private List<IScrollViewElement> _elements = new List<IScrollViewElement>();
        private HashSet<IScrollViewElement> _cache = new HashSet<IScrollViewElement>();

        /// <summary>
        /// Set by Rebuild and consumed in LateUpdate.
        /// </summary>
        private bool _markedForRebuild;
        private bool _isDragging;

        #endregion

        #region Public Properties

        /// <summary>
        /// A holder of height 1000 and a viewport of 400 give a range of 600, so y 300 reads 0.5;
        /// content that fits reads 0.
        /// </summary>
        public float NormalizedPosition
        {
            get
            {
                float diff = holder.rect.height - viewPort.rect.height;

                if (diff <= 0f)
                {
                    return 0f;
                }

                return holder.anchoredPosition.y / diff;
            }
            set
            {
                // The setter clamps to 0..1 and always zeroes x.
                value = Mathf.Clamp01(value);

                float diff = holder.rect.height - viewPort.rect.height;

                if (diff <= 0f)
                {
                    holder.anchoredPosition = Vector2.zero;
                }
                else
                {
                    holder.anchoredPosition = new Vector2(0f, value * diff);
                }
            }
        }

        #endregion

        #region Public Methods
        public void AddElement(IScrollViewElement element)
        {
            if (_cache.Contains(element))
            {
                return;
            }

            _cache.Add(element);
            _elements.Add(element);
            if (element.RectTransform.parent != holder)
            {
                element.RectTransform.SetParentAndSnap(holder);
            }

            element.GameObject.SetActive(true);
            // Top-centre anchors and pivot put y 0 at the holder's top, so RebuildInternal places
            // elements at zero or negative y.
            element.RectTransform.anchorMin = new Vector2(0.5f, 1f);
            element.RectTransform.anchorMax = new Vector2(0.5f, 1f);
            element.RectTransform.pivot = new Vector2(0.5f, 1f);
            if (expandElementWidth)
            {
                // Width fills the holder minus the left and right padding.
                element.Width = holder.rect.width - paddingLeft - paddingRight;
            }
            // Runtime listeners on the element are replaced rather than stacked, each one relaying
            // to OnElementModified.
            element.OnEnabled.RemoveAllListeners();
            element.OnDisabled.RemoveAllListeners();
            element.OnSizeChanged.RemoveAllListeners();
            element.OnEnabled.AddListener(OnElementModified);
            element.OnDisabled.AddListener(OnElementModified);
            element.OnSizeChanged.AddListener(OnElementModified);

            Rebuild();
        }

        /// <summary>
        /// Passing rebuild false lets a caller remove several elements and request layout once at
        /// the end; destroy also destroys the element's GameObject.
        /// </summary>
        public void RemoveElement(IScrollViewElement element, bool destroy, bool rebuild = true)
        {
            if (_cache.Contains(element) == false)
            {
                return;
            }

            _cache.Remove(element);
            _elements.Remove(element);

            element.OnEnabled.RemoveAllListeners();
            element.OnDisabled.RemoveAllListeners();
            element.OnSizeChanged.RemoveAllListeners();

            if (destroy)
            {
                Destroy(element.GameObject);
            }

            if (rebuild)
            {
                Rebuild();
            }
        }

        public void ClearAllElements(bool destroy)
        {
            if (destroy)
            {
                for (int i = 0; i < _elements.Count; i++)
                {
                    Destroy(_elements[i].GameObject);
                }
            }

            _elements.Clear();
            _cache.Clear();
            Rebuild();
        }

        #endregion

        #region MonoBehaviour Callbacks

        /// <summary>
        /// Runs the deferred layout at most once per frame.
        /// </summary>
        private void LateUpdate()
        {
            if (_markedForRebuild)
            {
                RebuildInternal();
                _markedForRebuild = false;
            }
        }

        #endregion

        #region Private Methods

        private void Rebuild() => _markedForRebuild = true;

        private void RebuildInternal()
        {
            // An empty list collapses the holder to zero height and scrolls back to the top.
            if (_elements.Count == 0)
            {
                holder.anchoredPosition = Vector2.zero;
                holder.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0f);
                return;
            }

            // Includes spacing between active elements, i.e. spacing times (active count minus one).
            float height = GetDesiredHeight();

            // Padding adds to the holder's height.
            height += paddingBottom + paddingTop;

            holder.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            _elements[0].RectTransform.anchoredPosition = new Vector2(0f, 0f);

            float currentY = 0f;
            float currentHeight = 0f;

            // Each element goes below the last active one. currentY and currentHeight update only
            // from active predecessors, so an inactive element takes no space. Heights 100, 50
            // (inactive) and 80 with spacing 10 give y 0, -110, -110.
            for (int i = 1; i < _elements.Count; i++)
            {
                if (_elements[i - 1].GameObject.activeInHierarchy)
                {
                    currentY = _elements[i - 1].RectTransform.anchoredPosition.y;
                    currentHeight = _elements[i - 1].Height;
                }

                _elements[i].RectTransform.anchoredPosition = new Vector2(0f, currentY - currentHeight - spacing);
            }
        }

        private float GetDesiredHeight()
        {
            float height = 0f;
            int activeCount = 0;

            for (int i = 0; i < _elements.Count; i++)
            {
                if (_elements[i].GameObject.activeInHierarchy)
                {
                    height += _elements[i].Height;
                    activeCount++;
                }
            }

            // Three active heights of 100, 50 and 80 with spacing 10 give 230 + 20 = 250.
            if (activeCount > 1)
            {
                height += spacing * (activeCount - 1);
            }

            return height;
        }

        private void OnElementModified()
        {
            Rebuild();
        }

        #endregion

        #region Event Handlers

        public void OnScroll(PointerEventData eventData)
        {
            Vector2 scrollDelta = eventData.scrollDelta;

            // Negating y makes a positive wheel delta lower y toward the top, and x is dropped.
            // With sensitivity 20, a wheel delta of -1 raises y by 20.
            scrollDelta.y *= -1f;
            scrollDelta.x = 0f;

            if (CanScroll(scrollDelta.y, out float absHeightDiff) == false)
            {
                return;
            }

            Vector2 position = holder.anchoredPosition;

            position += (scrollDelta * scrollSensitivity);

            // The result is clamped to 0..absHeightDiff, with x reset to 0.
            if (position.y < 0f)
            {
                position = Vector2.zero;
            }
            if (position.y > absHeightDiff)
            {
                position = new Vector2(0f, absHeightDiff);
            }

            holder.anchoredPosition = position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Only drags begun with the left button, which sets _isDragging in OnBeginDrag, move
            // the content.
            if (_isDragging == false)
            {
                return;
            }
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(viewPort, eventData.position, eventData.pressEventCamera, out Vector2 localCursor) == false)
            {
                return;
            }
            // The offset is measured from the drag start, so the content follows the cursor
            // directly; CanScroll sees only this frame's delta direction.
            Vector2 pointerDelta = localCursor - _pointerStartLocalCursor;

            if (CanScroll(eventData.delta.y, out float absHeightDiff) == false)
            {
                return;
            }

            Vector2 position = _contentStartPosition + pointerDelta;

            // x is discarded to keep movement vertical, then y is clamped as in OnScroll.
            position = new Vector2(0f, position.y);

            if (position.y < 0f)
            {
                position = Vector2.zero;
            }
            if (position.y > absHeightDiff)
            {
                position = new Vector2(0f, absHeightDiff);
            }

            holder.anchoredPosition = position;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // The start point is taken in viewport space, the same space OnDrag converts the
            // cursor to.
            _pointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewPort, eventData.position, eventData.pressEventCamera, out _pointerStartLocalCursor);
            _contentStartPosition = holder.anchoredPosition;
            _isDragging = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            _isDragging = false;
        }

        /// <summary>
        /// Decides whether a move of the given sign is allowed and returns the range, the absolute
        /// difference between holder and viewport heights, for clamping. Mathf.Sign returns 1 for
        /// zero, so a zero delta counts as not scrolling down.
        /// </summary>
        private bool CanScroll(float delta, out float absHeightDiff)
        {
            absHeightDiff = 0f;

            bool scrollDown = (int)Mathf.Sign(delta) == -1;
            float heightViewPort = viewPort.rect.height;
            float heightHolder = holder.rect.height;
            float position = holder.anchoredPosition.y;
            float diff = heightHolder - heightViewPort;

            // When content fits, movement is refused at position 0 and for non-negative deltas, so
            // only a negative delta can move a displaced holder.
            if (diff <= 0f && position == 0f)
            {
                return false;
            }

            if (diff <= 0f && scrollDown == false)
            {
                return false;
            }

            absHeightDiff = Mathf.Abs(diff);

            // Past the end of the range only a negative delta, which lowers y, is allowed.
            if (position > absHeightDiff && scrollDown == false)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
