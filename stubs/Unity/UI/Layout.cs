// Stand-in for UnityEngine.UI's HorizontalLayoutGroup: places its active children side by side, left to right by their widths, each frame.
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
}
