/*
 * Connects a row of settings tab buttons so that each click passes its index to a callback, with
 * one button highlighted at a time. Init stores the elements and calls InitButtons, which
 * highlights the first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CyroRia.MainMenu;

namespace CyroRia.UI
{
    public class S_UI_SettingsNavBar : MonoBehaviour
    {
        private SettingsElement[] settingsElement;

        public void Init(Action<int> buttonAction, SettingsElement[] settingsElement)
        {
            this.settingsElement = settingsElement;
            InitButtons(buttonAction);
        }

        public void InitButtons(Action<int> buttonAction)
        { 
            for (int i = 0; i < settingsElement.Length; i++)
            {
                // Copying the loop index gives each listener its own value instead of the last
                // one.
                int _i = i;
                // Listeners are added rather than replaced, so calling InitButtons again makes
                // each click run the callback once more.
                settingsElement[i].button.Button.onClick.AddListener(() => buttonAction(_i));

                if (i == 0)
                {
                    settingsElement[i].button.SetHighlighted(true);
                }
                else
                {
                    settingsElement[i].button.SetHighlighted(false);
                }
            }
        }

        public void SetHighlights(int index)
        {
            for(int i = 0; i < settingsElement.Length; i++)
            {
                // An index out of range leaves every button unhighlighted.
                if (i == index)
                {
                    settingsElement[i].button.SetHighlighted(true);
                }
                else
                {
                    settingsElement[i].button.SetHighlighted(false);
                }
            }
        }
    }
}
