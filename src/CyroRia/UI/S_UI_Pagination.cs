/*
 * Drives a page-number strip with previous and next arrows. Init hides the buttons and arrows.
 * When there are at least two pages, it binds page buttons and connects the arrows and the public
 * OnButtonClicked event to the caller's handler. Clicks on page buttons or arrows never change the
 * shown page themselves; they only raise OnButtonClicked with the requested zero-based page.
 * _activePage and the highlight change only in Refresh, after Init resets them. When pages
 * outnumber buttons, Refresh also rebinds the buttons to a window around the active page and
 * toggles the delimiters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_Pagination : MonoBehaviour
    {
        #region Inspector Fields

        [SerializeField] private Button _nextButton;
        [SerializeField] private Button _previousButton;
        [SerializeField] private S_UI_PaginationButton[] _pageButtons;
        [SerializeField] private GameObject _firstDelimiter;
        [SerializeField] private GameObject _lastDelimiter;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with the requested zero-based page by page buttons and arrows; Init replaces its
        /// listeners with the caller's handler.
        /// </summary>
        [HideInInspector] public UnityEvent<int> OnButtonClicked = new UnityEvent<int>();

        #endregion

        #region Private Fields

        /// <summary>
        /// Zero-based page last passed to Refresh; the arrow handlers step from it and page clicks
        /// compare against it.
        /// </summary>
        private int _activePage;
        private int _numberOfPages;
        /// <summary>
        /// Refresh clears this button's colour before highlighting the new one, which is why Init
        /// points it at the first button.
        /// </summary>
        private S_UI_PaginationButton _activeButton;
        /// <summary>
        /// Maps a page number to the button bound to it, so Refresh can find which button to
        /// highlight.
        /// </summary>
        private readonly Dictionary<int, S_UI_PaginationButton> _buttonMap = new Dictionary<int, S_UI_PaginationButton>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets to page 0 and hides every page button; a button is shown again only when Bind
        /// activates it, so unbound buttons stay hidden.
        /// </summary>
        public void Init(int numberOfPages, UnityAction<int> onPageButtonClicked)
        {
            _numberOfPages = numberOfPages;
            _activePage = 0;
            _activeButton = _pageButtons[0];

            _firstDelimiter.SetActive(false);
            // The trailing delimiter shows only when some pages cannot get their own button.
            _lastDelimiter.SetActive(numberOfPages > _pageButtons.Length);

            _nextButton.gameObject.SetActive(numberOfPages > 1);
            _previousButton.gameObject.SetActive(numberOfPages > 1);

            for (int i = 0; i < _pageButtons.Length; i++)
            {
                _pageButtons[i].gameObject.SetActive(false);
            }

            // With zero or one page the strip stays hidden and no listeners are connected; Refresh
            // returns early for the same case.
            if (numberOfPages <= 1)
            {
                return;
            }

            // Listeners are cleared before adding, so repeated Init calls do not stack handlers.
            OnButtonClicked.RemoveAllListeners();
            OnButtonClicked.AddListener(onPageButtonClicked);

            _nextButton.onClick.RemoveAllListeners();
            _nextButton.onClick.AddListener(OnNextButtonClicked);

            _previousButton.onClick.RemoveAllListeners();
            _previousButton.onClick.AddListener(OnPreviousButtonClicked);

            _buttonMap.Clear();

            if (numberOfPages <= _pageButtons.Length)
            {
                for (int j = 0; j < numberOfPages; j++)
                {
                    _pageButtons[j].Bind(j, OnPageButtonClicked);
                    _buttonMap.Add(_pageButtons[j].PageNumber, _pageButtons[j]);
                }

                return;
            }

            // Overflow layout: with 10 pages and 4 buttons the buttons read 1, 2, 3 and 10, the
            // last button taking the final page.
            for (int k = 0; k < _pageButtons.Length; k++)
            {
                if (k == _pageButtons.Length - 1)
                {
                    _pageButtons[k].Bind(numberOfPages - 1, OnPageButtonClicked);
                    _buttonMap.Add(_pageButtons[k].PageNumber, _pageButtons[k]);
                }
                else
                {
                    _pageButtons[k].Bind(k, OnPageButtonClicked);
                    _buttonMap.Add(_pageButtons[k].PageNumber, _pageButtons[k]);
                }
            }
        }

        public void Refresh(int activePage)
        {
            if (_numberOfPages <= 1)
            {
                return;
            }

            _activePage = activePage;
            _activeButton.SetActiveColor(false);

            if (_pageButtons.Length < _numberOfPages)
            {
                _buttonMap.Clear();

                // nearEnd holds for the last two pages, which pins the first page at the start
                // behind the leading delimiter instead of pinning the last page at the end.
                bool nearEnd = activePage >= _numberOfPages - 2;

                _firstDelimiter.SetActive(nearEnd);
                _lastDelimiter.SetActive(!nearEnd);

                // With 10 pages: active 0 gives 0,1,2,9; active 5 gives 4,5,6,9; active 8 gives
                // 0,7,8,9; active 9 gives 0,7,8,9.
                int[] pageMap = new int[] { 0, 1, 2, _numberOfPages - 1 };

                if (!nearEnd)
                {
                    if (activePage > 0)
                    {
                        pageMap = new int[] { activePage - 1, activePage, activePage + 1, _numberOfPages - 1 };
                    }
                }
                else
                {
                    if (activePage < _numberOfPages - 1)
                    {
                        pageMap = new int[] { 0, activePage - 1, activePage, activePage + 1 };
                    }
                    else
                    {
                        pageMap = new int[] { 0, activePage - 2, activePage - 1, activePage };
                    }
                }

                // Each button takes the page at its index in pageMap, and the lookup map is
                // rebuilt to match.
                for (int i = 0; i < _pageButtons.Length; i++)
                {
                    _pageButtons[i].Bind(pageMap[i], OnPageButtonClicked);
                    _buttonMap.Add(pageMap[i], _pageButtons[i]);
                }
            }

            // When every page has a button, the map built by Init is reused, so this finds the
            // button bound directly to activePage.
            S_UI_PaginationButton button = _buttonMap[activePage];

            button.SetActiveColor(true);
            _activeButton = button;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Clicking the page that is already active raises nothing.
        /// </summary>
        private void OnPageButtonClicked(int page)
        {
            if (page == _activePage)
            {
                return;
            }

            OnButtonClicked.Invoke(page);
        }

        /// <summary>
        /// Next stops at the last page and previous stops at page zero, so neither arrow requests a
        /// page outside the range.
        /// </summary>
        private void OnNextButtonClicked()
        {
            if (_activePage >= _numberOfPages - 1)
            {
                return;
            }

            OnButtonClicked.Invoke(_activePage + 1);
        }

        private void OnPreviousButtonClicked()
        {
            if (_activePage == 0)
            {
                return;
            }

            OnButtonClicked.Invoke(_activePage - 1);
        }

        #endregion
    }
}
