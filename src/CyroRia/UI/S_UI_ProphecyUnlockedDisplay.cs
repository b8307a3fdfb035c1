/*
 * A pop-up banner that announces a prophecy was unlocked or completed, or shows plain text, along
 * with optional currency icons. Init hides the banner and creates OnFinished. Each Show method
 * fills its labels and activates the object, and Finished raises OnFinished.
 */
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;
using TMPro;

namespace CyroRia.UI
{
    public class S_UI_ProphecyUnlockedDisplay : MonoBehaviour
    {
        [SerializeField]
        private GameObject _prophecyUnlockedLabel = null;
        [SerializeField]
        private GameObject _prophecyCompletedLabel = null;
        [SerializeField]
        private Localize _prophecyNameLabel = null;
        [SerializeField]
        private TextMeshProUGUI _plainTextLabel = null;
        [SerializeField]
        private GameObject _strayStarIcon;
        [SerializeField]
        private GameObject _strayStartingGoldIcon;

        public UnityEvent OnFinished;

        public void Init()
        {
            this.gameObject.SetActive(false);
            // Creating the event here drops any earlier listeners, so subscribe after Init.
            OnFinished = new UnityEvent();
        }

        public void ShowProphecyUnlocked(string prophecyName)
        {
            this._prophecyUnlockedLabel.SetActive(true);
            this._prophecyCompletedLabel.SetActive(false);
            // The name is passed as a localization term, not as display text.
            this._prophecyNameLabel.SetTerm(prophecyName);
            this.gameObject.SetActive(true);
        }

        public void ShowProphecyCompleted(string prophecyName)
        {
            this._prophecyUnlockedLabel.SetActive(false);
            this._prophecyCompletedLabel.SetActive(true);
            this._prophecyNameLabel.SetTerm(prophecyName);
            this.gameObject.SetActive(true);
        }

        public void ShowPlainText(string text)
        {
            // The prophecy methods leave this label's state unchanged, so it stays shown once it
            // has been switched on.
            this._plainTextLabel.gameObject.SetActive(true);
            this._plainTextLabel.text = text;
            this.gameObject.SetActive(true);
        }

        public void ShowCurrencyIcon(CurrencyType currency)
        {
            // At most one icon shows; any other currency hides both.
            _strayStarIcon.SetActive(currency == CurrencyType.StrayStar);
            _strayStartingGoldIcon.SetActive(currency == CurrencyType.PermanentGold);
        }

        public void AddOffset(float offset)
        {
            RectTransform rt = this.GetComponent<RectTransform>();
            // Each call shifts the banner vertically and the shifts add up, so two calls with 40
            // move it 80 up.
            rt.anchoredPosition += new Vector2(0f, offset);
        }

        public void Finished()
        {
            this.OnFinished.Invoke();
        }
    }
}
