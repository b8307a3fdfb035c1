/*
 * Shows a timed speech bubble that follows a world object. Init sets the localized text, caches
 * the parent RectTransform, starts a fade in and out over five seconds, and rotates the pointer
 * triangle to the given angle. Update then projects the target's world position through the active
 * camera into the parent's local space each frame, and Hide fades the bubble out early.
 */
using CyroRia.Controllers;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_DialogueBark : MonoBehaviour
    {
        [SerializeField] private RectTransform _rtHolder;
        [SerializeField] private S_UI_FadeInOut _holder;
        [SerializeField] private I2.Loc.Localize _barkText;
        [SerializeField] private RectTransform _triangle;

        private Transform _target;
        private RectTransform _parentRT;

        public void Init(Transform target, string term, float showAngle = 270)
        {
            _barkText.SetTerm(term);
            // The parent is looked up only on the first Init and reused afterwards.
            if (_parentRT == null)
            {
                _parentRT = _rtHolder.parent.GetComponent<RectTransform>();
            }

            gameObject.SetActive(false);
            _holder.FadeInAndOutOver(5f);
            _target = target;

            _triangle.localRotation = Quaternion.Euler(0f, 0f, showAngle);
        }

        private void Update()
        {
            if (_target != null)
            {
                // A null camera argument makes ScreenPointToLocalPointInRectangle treat the canvas
                // as screen-space overlay.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRT, S_CameraController.ActiveCamera.WorldToScreenPoint(_target.position), null, out Vector2 pos);
                _rtHolder.anchoredPosition = pos;
            }
        }

        public void Hide()
        {
            _holder.FadeOut();
        }
    }
}
