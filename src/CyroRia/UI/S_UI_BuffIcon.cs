/*
 * Shows one active buff as an icon with a radial cooldown fill, a stack counter and an optional
 * hover description. RegisterBuff binds the buff and shows the icon. Tick must then be called to
 * refresh the fill and stack count from that buff, and Hide deactivates the icon.
 */
using CyroRia.Buffs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
	public class S_UI_BuffIcon : MonoBehaviour
	{
		[SerializeField]
		private Image icon = null;
		[SerializeField]
		private Image iconCD = null;
		[SerializeField]
		private Image cooldownBorder = null;
		[SerializeField]
		private GameObject stacksHolder = null;
		[SerializeField]
		private TextMeshProUGUI stacksText = null;
        
        [SerializeField]
        private TextMeshProUGUI buffDescriptionText = null;
        [SerializeField]
        private GameObject hoverObject = null;

        public S_BaseBuffInstance Buff
		{
			get;
			private set;
		}

		public void Hide()
		{
			this.gameObject.SetActive(false);
		}

		public void SetTime(float time)
		{
			// The border and the greyed icon share the same fraction, expected between 0 and 1, as
			// their fill amount.
			this.cooldownBorder.fillAmount = this.iconCD.fillAmount = time;
		}

		public void SetStacks(int stacks)
		{
			// Zero stacks hides the counter instead of showing "0".
			if (stacks == 0)
			{
				this.stacksHolder.SetActive(false);
				return;
			}

			this.stacksHolder.SetActive(true);
			this.stacksText.text = stacks.ToString();
		}

        public void RegisterBuff(S_BaseBuffInstance buff)
		{
			this.Buff = buff;
			this.icon.sprite = this.iconCD.sprite = buff.Icon;
			this.SetTime(buff.PercentRemaining);
			this.SetStacks(buff.CurrentStacks);

			this.gameObject.SetActive(true);

            // The description is set only when a hover object exists, and that object starts
            // hidden.
            if(this.hoverObject != null)
            {
                this.hoverObject.SetActive(false);
                this.buffDescriptionText.text = I2.Loc.LocalizationManager.GetTranslation("Buffs/BuffDescription_" + buff.BuffType.ToString());
            }
		}

		public void Tick()
		{
			this.SetTime(this.Buff.PercentRemaining);
			this.SetStacks(this.Buff.CurrentStacks);
		}
	}
}
