/*
 * Draws one line between two stars and colors it by how many of its ends are allocated.
 * ConnectPerks places the line once; UpdateConnection is called again by the stars whenever one of
 * them changes status.
 */
using CyroRia.Stars;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CyroRia.UI
{
	public class S_UI_StarPerk_Link : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _holder;
		[SerializeField]
		private Image _line;
		[SerializeField]
		private Color _unavailableColor;
		[SerializeField]
		private Color _unlinkedColor;
		[SerializeField]
		private Color _linkedColor;
		public S_UI_StarPerk PerkA;
		public S_UI_StarPerk PerkB;
		public void ConnectPerks(S_UI_StarPerk start, S_UI_StarPerk end)
		{
			//Set position
			_holder.anchoredPosition = start.RT.anchoredPosition;

			//Set rotation
			float angle = Vector2.SignedAngle(Vector2.up, end.RT.anchoredPosition - start.RT.anchoredPosition);
			// SignedAngle from up turns the holder so its local up axis points from start to end;
			// an end straight to the right gives -90 degrees.
			_holder.localRotation = Quaternion.Euler(0, 0, angle);

			//Set height
			float heigth = Vector2.Distance(start.RT.anchoredPosition, end.RT.anchoredPosition);
			// Height becomes the distance between the stars, and width is kept.
			_holder.sizeDelta = new Vector2(_holder.sizeDelta.x, heigth);

			//Set color
			_line.color = _unavailableColor;

			PerkA = start;
			PerkB = end;
			// Overrides the unavailable color set just above if either end is already allocated.
			UpdateConnection();
		}
		/// <summary>
		/// Both ends allocated gives the linked color, one end gives the unlinked color, and
		/// neither gives the unavailable color. Nothing changes until both ends are set.
		/// </summary>
		public void UpdateConnection()
		{
			if (PerkA == null || PerkB == null)
				return;

			if(PerkA.Allocated && PerkB.Allocated)
			{
				_line.color = _linkedColor;
			}
			else if(PerkA.Allocated || PerkB.Allocated)
			{
				_line.color = _unlinkedColor;
			}
			else
			{
				_line.color = _unavailableColor;
			}
		}
	}
}
