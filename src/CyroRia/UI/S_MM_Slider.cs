/*
 * Presents a Slider as a whole-number setting from 0 to 10, shown as a percentage label between
 * left and right arrow images that dim at either end. Changes from the slider, from SetValue or
 * from the arrow click handlers are rounded and reported through OnChanged as an int. An optional
 * CanvasGroup controls interaction and fading; without one the control counts as always enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace CyroRia.UI
{
    public class S_MM_Slider : S_MM_Button
    {
        [SerializeField]
        private CanvasGroup cg = null;
        
        [SerializeField]
        private Slider _slider = null;
        [SerializeField]
        private Image _arrowLeft = null;
        [SerializeField]
        private Image _arrowRight = null;
        [SerializeField]
        private TextMeshProUGUI _valueLabel = null;

        public UnityEvent<int> OnChanged;
        public bool IsEnabled
        {
            get
            {
                // A missing canvas group counts as enabled.
                return this.cg == null || this.cg.interactable;
            }
        }

        protected override void Start()
        {
            base.Start();
            // Brings the label and arrows in line with the serialized starting value; this also
            // raises OnChanged once with that value.
            OnSliderValueChanged();
        }

        public void SetValue(int value)
        {
            this._slider.value = value;
        }

        public void OnSliderValueChanged()
        {
            // The float value is rounded, so 7.4 becomes 7 and the label reads "70%".
            int _value = Mathf.RoundToInt(_slider.value);
            this._valueLabel.text = (_value * 10).ToString() + "%";

            // Both arrows are reset to full opacity first, so an arrow dimmed at an end brightens
            // again once the value moves away from it.
            _arrowLeft.color = new Color(1, 1, 1, 1);
            _arrowRight.color = new Color(1, 1, 1, 1);

            if (_value == 0)
            {
                this._arrowLeft.color = new Color(1, 1, 1, .2f);
            }
            if (_value == 10)
            {
                this._arrowRight.color = new Color(1, 1, 1, .2f);
            }

            OnChanged?.Invoke(_value);
        }

        public void LeftClicked()
        {
            int _value = Mathf.RoundToInt(_slider.value);
            // Stops at 0: at the lower bound the click changes nothing and raises no event.
            if (_value > 0)
            {
                _slider.value = _value - 1;
                OnChanged?.Invoke(_value - 1);
            }
        }

        public void RightClicked()
        {
            int _value = Mathf.RoundToInt(_slider.value);
            // Stops at 10: at the upper bound the click changes nothing and raises no event.
            if (_value < 10)
            {
                _slider.value = _value + 1;
                OnChanged?.Invoke(_value + 1);
            }
        }

        public void SetEnabled(bool enabled)
        {
            if (this.cg == null)
            {
                return;
            }

            this.cg.interactable = enabled;
            // A disabled control fades to a quarter of full opacity.
            this.cg.alpha = enabled ? 1 : 0.25f;
        }

        public override bool IsActive
        {
            get
            {
                return base.IsActive && (this.cg == null || this.cg.interactable);
            }
        }

        public Slider Slider
        {
            get
            {
                return _slider;
            }
        }
    }
}
