/*
 * Serializable groupings that link a settings or key binding panel to its navigation button and
 * category, so they can be filled in the Inspector.
 */
using CyroRia.UI;
using UnityEngine;
using System;

namespace CyroRia.MainMenu
{
    [Serializable]
    public class SettingsElement
    {
        public GameObject element;
        public S_UI_SettingsNavButton button;
        public SettingsCategory category;
    }

    [Serializable]
    public class KeyBindingElement
    {
        public GameObject element;
        public S_UI_InputBindingNavButton button;
        public KeybindingCategory category;
    }
}
