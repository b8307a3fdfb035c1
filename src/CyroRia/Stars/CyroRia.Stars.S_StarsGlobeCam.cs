/*
 * Renders a camera into a RawImage and rotates that camera to follow a scroll view's position, so
 * scrolling the UI turns the view. Init must run before the object is enabled, since Update reads
 * the scroll rect that Init stores.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.Stars
{
	public class S_StarsGlobeCam : MonoBehaviour
	{
		[SerializeField] private FloatRange HorizontalRange;
		[SerializeField] private FloatRange VerticalRange;
		[SerializeField] private Camera _cam;
		private ScrollRect _content;

		public void Init(ScrollRect contentRect, RawImage rawImage)
		{
			_content = contentRect;
			Rect rect = rawImage.GetComponent<RectTransform>().rect;
			// The texture matches the RawImage's rect size, truncated to whole pixels, with a
			// 16-bit depth buffer.
			RenderTexture texture = new RenderTexture((int)rect.width, (int)rect.height, 16);
			_cam.targetTexture = texture;
			rawImage.texture = texture;
			rawImage.color = Color.white;

			Disable();
		}

		public void Enable()
		{
			this.gameObject.SetActive(true);
		}

		public void Disable()
		{
			this.gameObject.SetActive(false);
		}

		private void Update()
		{
			// Pitch is negated: with VerticalRange 0 to 60 and a normalized position of 0.5, the
			// camera pitches to -30 degrees.
			_cam.transform.rotation = Quaternion.Euler(-UpscaleVertical(_content.verticalNormalizedPosition), UpscaleHorizontal(_content.horizontalNormalizedPosition), 0);
		}

		private float UpscaleHorizontal(float floatin01range)
        {
			return HorizontalRange.Min + (HorizontalRange.Max - HorizontalRange.Min) * floatin01range;
        }

		private float UpscaleVertical(float floatin01range)
        {
			return VerticalRange.Min + (VerticalRange.Max - VerticalRange.Min) * floatin01range;
        }
	}
}
