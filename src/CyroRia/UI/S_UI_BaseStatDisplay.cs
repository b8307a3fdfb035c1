/*
 * Shows one base stat's value and, when selected, a localized hover description listing the
 * derived stats it grants and its gain per level. Initialize sets the stat type, the displayed
 * value and the per-level gain. If RegisterCharacter was called, Select takes the stat list from
 * the player's stat controller; otherwise the list comes from the SO_StatScaling asset. Select and
 * Deselect switch the description and border on and off and raise OnHovered or OnLostFocus.
 */
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Stats;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.UI
{
	public class S_UI_BaseStatDisplay : MonoBehaviour, ISelectable
	{
        [SerializeField]
		private TextMeshProUGUI value = null;
		[SerializeField]
		private GameObject hoverDescription = null;
        [SerializeField]
        private TextMeshProUGUI hoverDescriptionText = null;

		[SerializeField]
		private SO_StatScaling statScaling = null;
        
		[SerializeField]
		private GameObject selectedBroder = null;

		private BaseStatType type = BaseStatType.Strength;
		private float gainPerLevel = 0f;
        /// <summary>
        /// The derived stats this base stat grants. Select fills it, and Initialize fills it too
        /// when a player is registered. ContributesToStat reads it, so it expects one of those
        /// calls to have run first.
        /// </summary>
        private S_Stat[] statsPerLevel = null;

        private S_Player_Character _player = null;

		public UnityEvent<S_UI_BaseStatDisplay> OnHovered;
        public UnityEvent<S_UI_BaseStatDisplay> OnLostFocus;

		public void Initialize(BaseStatType type, int value, float perLevel)
		{
			this.type = type;
			this.value.text = value.ToString();
			this.gainPerLevel = perLevel;

            if (this._player != null)
            {
                // The explicit cast requires the player's stats to be an S_StatsController_Player;
                // any other type throws.
                this.statsPerLevel = ((S_StatsController_Player)_player.Stats).GetStatsPerBaseStat(this.type);

            }
			// Fresh events replace any existing listeners, so subscribers must register after
			// Initialize.
			OnHovered = new UnityEvent<S_UI_BaseStatDisplay>();
			OnLostFocus = new UnityEvent<S_UI_BaseStatDisplay>();

            // The display starts hidden; this also raises OnLostFocus on the new, empty event.
            this.Deselect();
        }

        public void RegisterCharacter(S_Player_Character player)
        {
            this._player = player;
        }

		public void Select()
		{
            if (this._player != null)
            {
                // The list is read again on every select, so it follows the player's current
                // stats.
                this.statsPerLevel = ((S_StatsController_Player)_player.Stats).GetStatsPerBaseStat(this.type);
            }

            this.hoverDescription.SetActive(true);

			string _baseStatDescriptionTermTemplate = LocalizationManager.GetTranslation("Stats/BaseStatDescription");

			string _statDescription = string.Empty;
            // Without a registered player, the list is taken from the scaling asset according to
            // the stat type.
            if (this.statsPerLevel == null)
            {
                switch (this.type)
                {
                    case BaseStatType.Strength:
                        this.statsPerLevel = statScaling.StrengthStats;
                        break;
                    case BaseStatType.Dexterity:
                        this.statsPerLevel = statScaling.DexterityStats;
                        break;
                    case BaseStatType.Intelligence:
                        this.statsPerLevel = statScaling.IntelligenceStats;
                        break;
                    case BaseStatType.Stamina:
                        this.statsPerLevel = statScaling.StaminaStats;
                        break;
                }
            }

            for (int i = 0; i < statsPerLevel.Length; i++)
			{
				S_Stat _stat = statsPerLevel[i];
				string _statDescTerm = LocalizationManager.GetTranslation("StatDescription_" + _stat.Type.ToString());
				string _statLine = string.Format(_statDescTerm, _stat.Amount.FormatDecimalValue());

				// Lines are joined with newlines and none is placed before the first, so two stats
				// give "line1\nline2".
				if (_statDescription != string.Empty)
				{
					_statDescription += "\n";
				}

				_statDescription += _statLine;
			}

			string _statName = LocalizationManager.GetTranslation("Stats/BaseStatName_" + this.type.ToString());

			// The template receives the stat name as arguments 0 and 3, the joined stat lines as 1
			// and the per-level gain as 2.
			this.hoverDescriptionText.text = string.Format(_baseStatDescriptionTermTemplate, _statName, _statDescription, this.gainPerLevel.FormatDecimalValue(), _statName);

            if (this.selectedBroder != null)
            {
                this.selectedBroder.SetActive(true);
            }

			this.OnHovered.Invoke(this);
		}

        public bool ContributesToStat(StatType type)
        {
            foreach (S_Stat stat in this.statsPerLevel)
            {
                if (stat.Type == type)
                {
                    return true;
                }
            }
            return false;
        }


		public void Deselect()
		{
            if (this.selectedBroder != null)
            {
                this.selectedBroder.SetActive(false);
            }
			this.hoverDescription.SetActive(false);
			// Raises OnLostFocus even when the display was not selected before.
			this.OnLostFocus.Invoke(this);
		}

		public void ShowSelectedBorder(bool show)
		{
            if (this.selectedBroder != null)
            {
                this.selectedBroder.SetActive(show);
            }
		}

		public RectTransform Transform
		{
			get
			{
				return this.transform as RectTransform;
			}
		}

		public BaseStatType Type
		{
			get
			{
				return this.type;
			}
		}
	}
}
