/*
 * Moves this object from one RectTransform's position to another's over a set duration in unscaled
 * time, fading it along an opacity curve, and then deactivates it. TravelTo starts a run, and
 * Update advances it each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_ProphecyCardTravelingBorder : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve _opacityCurve = null;
        [SerializeField]
        private float _duration = 0f;
        [SerializeField]
        private CanvasGroup _canvasGroup = null;

        private RectTransform _startRT;
        private RectTransform _endRT;
        private float _timer;

        public void TravelTo(RectTransform start, RectTransform end)
        {
            this.gameObject.SetActive(true);
            this.transform.position = start.position;
            this._startRT = start;
            this._endRT = end;
            this._timer = _duration;
        }

        private void Update()
        {
            if (_timer > 0)
            {
                _timer -= Time.unscaledDeltaTime;
                // t runs from 0 to 1 as the timer falls; with a duration of 0.5 and 0.2 left, t is
                // 0.6. Both endpoints are read every frame, so targets that move are followed.
                float _t = 1f - (_timer / _duration);
                this.transform.position = Vector3.Lerp(_startRT.position, _endRT.position, _t);
                float _opacity = _opacityCurve.Evaluate(_t);
                _canvasGroup.alpha = _opacity;

                // Deactivates the object once the run ends, so Update stops being called.
                if (_timer <= 0)
                {
                    this.gameObject.SetActive(false);
                }
            }
        }
    }
}
