/*
 * Base tab button for the navigation bar: SetHighlighted shows or hides the highlight object and
 * swaps the label between its regular and highlighted colors. Subclasses may override the empty
 * Init, which the bar's Init calls for each button.
 */
using TMPro;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_NavigationButton : MonoBehaviour
    {
        [SerializeField] private GameObject _highlight = null;
        [SerializeField] private TextMeshProUGUI _label = null;

        [SerializeField] private Color _regularColor = new Color();
        [SerializeField] private Color _highlightedColor = new Color();

        /// <summary>
        /// For inheriting classes
        /// </summary>
        public virtual void Init()
        {

        }


        public void SetHighlighted(bool active)
        {
            _highlight.SetActive(active);

            _label.color = active ? _highlightedColor : _regularColor;
        }


    }
}
