/*
 * Navigation tab button that can toggle a new-info marker and a hotkey hint, and that holds the
 * compendium category it opens.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroRia.Compendium;

namespace CyroRia.UI
{
    public class S_UI_CompendiumNavButton : S_UI_NavigationButton
    {
        public ICompendiumCategory CompendiumCategory;
        public Button Button;
        public GameObject Indicator;
        public S_UI_Hotkey Hotkey;

        public void SetIndicatorState(bool state)
        {
            Indicator.SetActive(state);
        }

        public void SetHotkeyActive(bool active)
        {
            Hotkey.gameObject.SetActive(active);
        }
    }
}
