// Stand-in for UnityEngine.UI's HorizontalLayoutGroup and VerticalLayoutGroup: place their active children side by side, left to right by
// their widths, or one under another, top to bottom by their heights, each frame.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        void LateUpdate()
        {
            float x = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                child.localPosition = new Vector3(x, 0, 0);
                x += child is RectTransform rect ? rect.Size.x : 0;
            }
        }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        void LateUpdate()
        {
            float y = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                child.localPosition = new Vector3(0, y, 0);
                y -= child is RectTransform rect ? rect.Size.y : 0;
            }
        }
    }
}
