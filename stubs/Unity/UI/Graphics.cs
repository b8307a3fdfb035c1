// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage), Canvas, CanvasGroup and RectTransformUtility: values kept, nothing drawn.

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        /// <summary>
        /// A null material stays null; Unity's Graphic gives its defaultMaterial when none is set.
        /// </summary>
        public virtual Material material { get => m_Material; set => m_Material = value; }
    }

    public class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>
        /// Empty body: no layout is rebuilt, as Unity's does for every canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public static class RectTransformUtility
    {
        // No canvas geometry: the local point is the screen point relative to the rect's world position.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect != null ? rect.position : Vector3.zero;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            return rect != null;
        }
    }
}
