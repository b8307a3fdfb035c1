/*
 * Row of category tab buttons that pass their own index to a single callback and highlight the
 * current tab.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyroRia.UI
{
    public class S_UI_CompendiumNavBar : MonoBehaviour
    {
        public S_UI_CompendiumNavButton[] _navigationButtons;

        [SerializeField] private TextMeshProUGUI _previousButton;
        [SerializeField] private TextMeshProUGUI _nextButton;

        public void Init(Action<int> buttonAction) {
            InitButtons(buttonAction);
        }

        /// <summary>
        /// Each listener calls buttonAction with a copied index, so button 2 always passes 2; the
        /// first button starts highlighted. Calling this again adds a second listener to every
        /// button.
        /// </summary>
        public void InitButtons(Action<int> buttonAction)
        {
            for (int i = 0; i < _navigationButtons.Length; i++)
            {
                var j = i;
                _navigationButtons[i].Button.onClick.AddListener(() =>
                {
                    buttonAction(j);
                });

                if (i == 0)
                    _navigationButtons[i].SetHighlighted(true);
                else
                    _navigationButtons[i].SetHighlighted(false);

            }
        }

        /// <summary>
        /// Highlights only the button at index; any other value clears them all.
        /// </summary>
        public void SetHighlights(int index)
        {
            for (int i = 0; i < _navigationButtons.Length; i++)
            {
                if (i == index) _navigationButtons[i].SetHighlighted(true);
                else _navigationButtons[i].SetHighlighted(false);
            }
        }
    }
}
