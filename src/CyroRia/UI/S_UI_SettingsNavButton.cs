/*
 * A navigation button that exposes its Button and an indicator object; SetIndicatorState shows or
 * hides the indicator.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_SettingsNavButton : S_UI_NavigationButton
    {
        public Button Button;
        public GameObject Indicator;
        public void SetIndicatorState(bool state)
        {
            Indicator.SetActive(state);
        }
    }
}
