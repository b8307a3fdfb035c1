/*
 * A toggle built on S_MM_Button whose checked state is held only in the active flag of an
 * indicator object. Toggle flips that flag and reports the new state through OnChanged, while
 * SetChecked sets it without raising the event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyroRia.UI
{
	public class S_MM_ToggleButton : S_MM_Button
	{
		[SerializeField]
		private GameObject checkboxIndicator = null;

		[SerializeField]
		private CanvasGroup cg = null;

		public UnityEvent<bool> OnChanged;

		public bool IsEnabled
		{
			get
			{
				return this.cg == null || this.cg.interactable;
			}
		}

		public void SetChecked(bool active)
		{
			this.checkboxIndicator.SetActive (active);
		}

		public void SetEnabled(bool enabled)
		{
			if (this.cg == null)
			{
				return;
			}
			this.cg.interactable = enabled;
			this.cg.alpha = enabled ? 1 : 0.25f;
		}

		public void Toggle()
		{
			this.checkboxIndicator.SetActive (!this.checkboxIndicator.activeSelf);
			OnChanged?.Invoke(this.checkboxIndicator.activeSelf);
		}

		public override bool IsActive
		{
			get
			{
				// Also requires the optional canvas group to be interactable.
				return base.IsActive && (this.cg == null || this.cg.interactable);
			}
		}
	}
}
