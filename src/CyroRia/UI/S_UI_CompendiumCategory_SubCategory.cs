/*
 * Builds one scrollable list of compendium entries from an array of configs and keeps at most one
 * of them highlighted. PopulateCategory spawns one element per config under the root and locks or
 * unlocks each one by the account's recorded progress. It also wires each element's button to
 * SelectElement with that element's index. Elements are added in config order, so _elements[i] and
 * Configs[i] describe the same entry, and SelectFirst depends on that.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CyroRia.Compendium;

namespace CyroRia.UI
{
    public class S_UI_CompendiumCategory_SubCategory : MonoBehaviour
    {
        [SerializeField] private S_UI_CompendiumNavButton _navButton;
        public SO_CompendiumConfig[] Configs;
        [SerializeField] private GameObject _elementPrefab;
        /// <summary>
        /// Filled by PopulateCategory and never cleared here, so populating twice appends a second
        /// set of elements.
        /// </summary>
        [HideInInspector]
        public List<S_UI_CompendiumElement> _elements;
        [SerializeField] private GameObject _root;
        [SerializeField] private ScrollRect _scrollRect;

        public virtual void Init()
        {
            PopulateCategory();
        }

        public void SetScrollRectPosition(float yPos)
        {
            _scrollRect.verticalNormalizedPosition = yPos;
        }

        /// <summary>
        /// Sums the description count of every config: with three configs holding 2, 4 and 1
        /// descriptions, the total is 7.
        /// </summary>
        public int TotalUnlocks
        {
            get
            {
                int totalUnlocks = 0;
                for (int i = 0; i < Configs.Length; i++)
                {
                    totalUnlocks += Configs[i].Description.Length;
                }
                return totalUnlocks;
            }
        }

        public virtual void PopulateCategory()
        {
            for (int i = 0; i < Configs.Length; i++)
            {
                // Copies the loop index so each listener captures its own value; capturing i would
                // hand every button the final count.
                var j = i;
                S_UI_CompendiumElement element = Instantiate(_elementPrefab, _root.transform).GetComponent<S_UI_CompendiumElement>();
                _elements.Add(element);
                element.Init(Configs[i]);
                
                // Any progress above zero counts as unlocked.
                if (S_AccountManager.GetCompendiumEntryProgress(Configs[i].Name) > 0) element.SetUnlocked();
                else element.SetLocked();

                element.Button.onClick.AddListener(() => SelectElement(j));
            }
            
        }

        public List<S_UI_CompendiumElement> GetAllElements()
        {
            return _elements;
        }

        /// <summary>
        /// Turns the navigation button's marker on if any element here still shows its new-info
        /// marker.
        /// </summary>
        public void SetIndicatorOfSubCategoryButton()
        {
            bool hasIndicator = false;

            for (int i = 0; i < _elements.Count; i++)
            {
                if (_elements[i].GetIndicatorState())
                {
                    hasIndicator = true;
                    break;
                }
            }

            _navButton.SetIndicatorState(hasIndicator);
        }

        /// <summary>
        /// Selects the first unlocked element and raises ElementSelected for its config; if none is
        /// unlocked, nothing changes.
        /// </summary>
        public virtual void SelectFirst()
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                if (_elements[i].IsUnlocked)
                {
                    S_CompendiumEvents.ElementSelected(Configs[i]);
                    SelectElement(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Highlights the element at index and unhighlights the rest; an index out of range
        /// deselects all of them.
        /// </summary>
        public virtual void SelectElement(int index)
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                if (i == index)
                {
                    _elements[i].Select();
                }
                else
                {
                    _elements[i].Deselect();
                }
            }
        }
    }
}
