/*
 * Wraps one page button. Bind stores a page number, sets the label and makes a click report that
 * number to a callback, and SetActiveColor switches the label between the two inspector colours.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyroRia.UI
{
    [RequireComponent(typeof(Button), typeof(TextMeshProUGUI))]
    public class S_UI_PaginationButton : MonoBehaviour
    {
        #region Inspector Fields

        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Color _colorActive;
        [SerializeField] private Color _colorInactive;

        #endregion

        #region Public Properties

        public Button Button => _button;
        public TextMeshProUGUI Text => _text;
        public UnityEvent OnClick => _button.onClick;
        public int PageNumber => _pageNumber;

        #endregion

        #region Private Fields

        private int _pageNumber;

        #endregion

        #region MonoBehaviour Callbacks

        /// <summary>
        /// Falls back to components on this object when the inspector references are left empty;
        /// RequireComponent ensures both exist.
        /// </summary>
        private void Awake()
        {
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }

            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The label is one-based, so page 0 shows 1.
        /// </summary>
        public void Bind(int pageNumber, UnityAction<int> onClick)
        {
            Bind(pageNumber, (pageNumber + 1).ToString(), onClick);
        }

        public void Bind(int pageNumber, string text, UnityAction<int> onClick)
        {
            _pageNumber = pageNumber;
            _text.text = text;

            // Clearing first makes a rebind replace the previous callback; the lambda reads
            // _pageNumber at click time, so it reports the page most recently bound.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => { onClick(_pageNumber); });

            // Binding also shows the button, which Init hides beforehand.
            gameObject.SetActive(true);
        }

        public void SetActiveColor(bool active)
        {
            _text.color = active ? _colorActive : _colorInactive;
        }

        #endregion
    }
}
