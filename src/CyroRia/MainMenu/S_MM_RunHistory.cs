/*
 * Shows past runs, newest first, split into pages the size of a fixed pool of row elements.
 * InitHistoryEntries reads the run cache from S_GameFlow.RunDataManager, reverses it, splits it
 * into page lists keyed by page index in _runDataCache and sets up pagination. SetPageData fills
 * rows from the pool for one page, and the pagination callback calls it again when the page
 * changes. Rows are reused: ClearAllElements moves them back under _elementPoolHolder and hides
 * them. EnterState and LeaveState fade the panel and subscribe or unsubscribe Return, which leaves
 * the screen.
 */
using System.Collections.Generic;
using CyroRia.Audio;
using CyroRia.PlayerInput;
using CyroRia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace CyroRia.MainMenu
{
    public class S_MM_RunHistory : MonoBehaviour, IMMState
    {
        [SerializeField] private S_UI_FadeInOut _holder;
        [SerializeField] private RectTransform _rectTransform;

        [Header("Scroll View")]
        [SerializeField] private S_UI_ScrollView _scrollView;
        [SerializeField] private RectTransform _elementPoolHolder;
        /// <summary>
        /// The pool length is the page size; each page fills pool entries from index 0 up.
        /// </summary>
        [SerializeField] private S_MM_RunHistoryElement[] _elementPool;
        [Header("Pagination")]
        [SerializeField] private S_UI_Pagination _pagination;

        [Header("Controls")]
        [SerializeField] private GameObject _gamepadControlsHolder;

        public UnityEvent OnFinished;

        private Dictionary<int, List<S_RunData>> _runDataCache = new Dictionary<int, List<S_RunData>>();
        private List<S_MM_RunHistoryElement> _elements = new List<S_MM_RunHistoryElement>();
        private bool _initialized;
        private int _currentPage;


        public S_MM_Manager.State ScreenState() => S_MM_Manager.State.History;

        public void Init()
        {
            UpdateUI(S_InputManager.CurrentDevice);
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
        }

        private void OnDestroy()
        {
            S_InputManager.OnDeviceChanged.RemoveListener(UpdateUI);
        }

        public void InitHistoryEntries()
        {
            Debug.Log("Run History - populating entries...");
            ClearAllElements();

            List<S_RunData> data = S_GameFlow.RunDataManager.RunData.Cache;
            // With no runs it returns after emptying the rows, before the page cache and
            // pagination are touched.
            if (data.Count == 0) return;

            //Reverse the list
            List<S_RunData> reversedData = new List<S_RunData>();
            for (int i = data.Count - 1; i >= 0; i--)
                reversedData.Add(data[i]);

            int pageLenght = _elementPool.Length;
            // For example, 23 runs with a pool of 10 give 2.3, rounded up to 3 pages, which
            // SplitData fills with 10, 10 and 3 runs.
            int pageCount = Mathf.CeilToInt((float)reversedData.Count / (float)pageLenght);

            _runDataCache.Clear();
            List<List<S_RunData>> dividedData = SplitData(reversedData, pageLenght);
            for (int i = 0; i < dividedData.Count; i++)
                _runDataCache.Add(i, dividedData[i]);


            _pagination.Init(pageCount, OnPageButtonClicked);
            SetPageData(0);
            _initialized = true;
        }

        private void SetPageData(int page)
        {
            ClearAllElements();

            // The page must be a key of _runDataCache. No page holds more runs than the pool
            // length, so _elementPool[i] stays in range.
            List<S_RunData> dataToDisplay = _runDataCache[page];


            for (int i = 0; i < dataToDisplay.Count; i++)
            {
                var g = _elementPool[i];
                g.Init(dataToDisplay[i]);
                _scrollView.AddElement(g);
                _elements.Add(g);
            }

            _scrollView.NormalizedPosition = 0;
            _pagination.Refresh(page);
        }
        private void OnPageButtonClicked(int pageIndex)
        {
            SetPageData(pageIndex);
        }

        private List<List<S_RunData>> SplitData(List<S_RunData> data, int size)
        {
            List<List<S_RunData>> newRunCache = new List<List<S_RunData>>();

            for (int i = 0; i < data.Count; i += size)
            {
                // The last chunk is clamped: at i = 20 with 23 runs, Min(10, 3) takes 3.
                newRunCache.Add(data.GetRange(i, Mathf.Min(size, data.Count - i)));
            }

            return newRunCache;
        }

        private void ClearAllElements()
        {
            if(_elements.Count > 0)
            {
                // Rows are handed back to the pool holder and hidden instead of being destroyed,
                // so the same pool objects serve every page.
                _scrollView.ClearAllElements(false);

                for(int i = 0; i < _elements.Count; i++)
                {
                    _elements[i].transform.SetParent(_elementPoolHolder);
                    _elements[i].gameObject.SetActive(false);
                }
            }
            
            _elements.Clear();
        }

        public void EnterState()
        {
            _scrollView.NormalizedPosition = 0f;
            _holder.FadeIn();
            AddInput();
            UpdateUI(S_InputManager.CurrentDevice);
        }

        public void LeaveState()
        {
            RemoveInput();
            _holder.FadeOut();

            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayButtonNormal();
        }

        public UnityEvent OnStateFinished() => OnFinished;

        private void AddInput()
        {
            S_InputManager.MainMenuContext.Return.performed += OnReturn;
        }
        private void RemoveInput()
        {
            S_InputManager.MainMenuContext.Return.performed -= OnReturn;
        }

        private void OnReturn(InputAction.CallbackContext context)
        {
            LeaveState();
        }

        public void Back()
        {
            LeaveState();

            if (S_FMOD_MM_AudioManager.instance != null)
                S_FMOD_MM_AudioManager.instance.PlayButtonNormal();
        }

        private void UpdateUI(Device currentDevice)
        {
            _gamepadControlsHolder.SetActive(S_InputManager.CurrentDevice == Device.GamePad);
        }
    }
}
