// Stand-in for UnityEngine.UI's HorizontalLayoutGroup and VerticalLayoutGroup: place their active children side by side, left to right by
// their widths, or one under another, top to bottom by their heights, each frame.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        private protected abstract int Axis { get; }

        void LateUpdate()
        {
            float at = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                child.localPosition = Axis == 0 ? new Vector3(at, 0, 0) : new Vector3(0, -at, 0);
                at += child is RectTransform rect ? rect.Size[Axis] : 0;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { private protected override int Axis => 0; }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { private protected override int Axis => 1; }
}
