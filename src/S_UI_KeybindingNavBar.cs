/*
 * Wires a row of key-binding navigation buttons. Init stores the elements and hooks each button to
 * the given action with its index. SetHighlights marks one button highlighted with its indicator
 * while clearing the rest.
 */
using System;
using CyroRia.MainMenu;
using UnityEngine;

public class S_UI_KeybindingNavBar : MonoBehaviour
{
    private KeyBindingElement[] keyBindingElement;
    
    public void Init(Action<int> buttonAction, KeyBindingElement[] keyBindingElement)
    {
        this.keyBindingElement = keyBindingElement;
        InitButtons(buttonAction);
    }

    public void InitButtons(Action<int> buttonAction)
    {
        for (int i = 0; i < keyBindingElement.Length; i++)
        {
            // Copied so each listener passes its own index, not the final loop value.
            int index = i;
            keyBindingElement[i].button.Button.onClick.AddListener(delegate { buttonAction(index); });
            keyBindingElement[i].button.Init();
            keyBindingElement[i].button.SetHighlighted(false);
            keyBindingElement[i].button.SetIndicatorState(false);
        }
    }

    public void SetHighlights(int index)
    {
        for (int i = 0; i < keyBindingElement.Length; i++)
        {
            // An index outside the array clears every button.
            if (i == index)
            {
                keyBindingElement[i].button.SetHighlighted(true);
                keyBindingElement[i].button.SetIndicatorState(true);
                continue;
            }
            
            keyBindingElement[i].button.SetHighlighted(false);
            keyBindingElement[i].button.SetIndicatorState(false);
        }

    }
}
