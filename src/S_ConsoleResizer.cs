/*
 * Lets the user drag this handle to resize the console. Pointer down tints the image and starts
 * resizing, pointer up stops it. While resizing, each frame sets the console height from the mouse
 * and clamps it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class S_ConsoleResizer : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    Color activeColor;
    [SerializeField]
    Color inactiveColor;
    [SerializeField]
    float minHeight = 150;

    [SerializeField]
    Image image;
    [SerializeField]
    RectTransform consoleRect;

    float height;
    bool isResizing;

    void Update()
    {
        if (isResizing)
        {
            var thisHeight = ((RectTransform)transform).rect.height;
            // Height is measured down from the screen top on a 1080-tall scale and offset by half
            // the handle; e.g. Screen.height 1080, mouse y 800 and handle 20 give (1080 - 790) /
            // 1080 * 1080 = 290.
            var mouseHeight = (Screen.height - (Input.mousePosition.y - (thisHeight / 2))) / Screen.height * 1080;

            // Keeps at least minHeight and leaves room for the handle under the 1080 top.
            height = Mathf.Clamp(mouseHeight, minHeight, 1080 - thisHeight);
            consoleRect.sizeDelta = new Vector2(consoleRect.sizeDelta.x, height);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        image.color = activeColor;
        isResizing = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        image.color = inactiveColor;
        isResizing = false;
    }
}
