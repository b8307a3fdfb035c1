/*
 * An input field whose ProcessEvent drops Up and Down arrow key events and passes every other key
 * to KeyPressed.
 */
using TMPro;
using UnityEngine;
public class TMP_InputFieldNoArrows : TMP_InputField
{
    public void ProcessEvent(Event e)
    {
        switch (e.keyCode)
        {
            case KeyCode.UpArrow:
                break;
            case KeyCode.DownArrow:
                break;
            default:
                KeyPressed(e);
                break;
        }
    }
}
