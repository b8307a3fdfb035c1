/*
 * A navigation button with an indicator and a hotkey object, which Init hides and
 * SetIndicatorState shows or hides together.
 */
using CyroRia.UI;
using UnityEngine;
using UnityEngine.UI;

public class S_UI_InputBindingNavButton : S_UI_NavigationButton
{
    public Button Button;
    public GameObject Indicator;
    public GameObject hotkey;
    
    public override void Init()
    {
        Indicator.SetActive(false);
        hotkey.SetActive(false);
    }

    public void SetIndicatorState(bool state)
    {
        Indicator.SetActive(state);
        hotkey.SetActive(state);
    }
}
