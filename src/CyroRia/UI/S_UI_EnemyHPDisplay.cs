/*
 * Shows a health bar for one character, either following that character on screen or placed in a
 * fixed slot. Init colors it as friendly or hostile, builds the translated name with an elite
 * prefix, subscribes once to the settings toggles and registers the target. After that, Update
 * resizes the bar by notch count every frame and scales the current-HP, reserved-HP and barrier
 * fills. It also drains a trailing followup bar down to current HP and refreshes the poise bar.
 * When the target dies or is cleared, the display fades out and deactivates once the fade reaches
 * zero. Its screen position comes only from calls to UpdatePosition.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CyroRia.Characters;
using CyroRia.MainMenu;
using I2.Loc;
using CyroRia.Controllers;
using System.Collections.Generic;

namespace CyroRia.UI
{
    public class S_UI_EnemyHPDisplay : MonoBehaviour
    {
        private const float NOTCH_EVERY_HP = 50f;
        
        [SerializeField] S_UI_FadeInOut holder;
        [SerializeField] TextMeshProUGUI nameText;
        [SerializeField] GameObject barsHolder;

        [Header("HP Bar")]
        [SerializeField] RectTransform HPHolder;
        /// <summary>
        /// Base bar width. A moving enemy bar widens by 10 per notch, and a fixed-position bar uses
        /// this width as its full length.
        /// </summary>
        [SerializeField] private float hpSize = 80;
        [SerializeField] RectTransform CurrentHPIndicator;
        [SerializeField] RectTransform CurrentDOTIndicator;
        [SerializeField] RectTransform CurrentBarrierIndicator;
        /// <summary>
        /// Trails the current-HP fill: it jumps up at once when HP rises and drains slowly after
        /// damage.
        /// </summary>
        [SerializeField] RectTransform CurrentHPFollowup;
        [SerializeField] GameObject NotchPrefab;
        /// <summary>
        /// When set, UpdatePosition does nothing, the bar always has 10 notches and its fill is
        /// measured against hpSize alone.
        /// </summary>
        [SerializeField] bool fixedPosition;
        /// <summary>
        /// Optional; UpdateVisibility skips the alpha change when it is missing.
        /// </summary>
        [SerializeField] CanvasGroup CG;

        [Header("Stagger Bar")]
        [SerializeField] RectTransform StaggerHolder;
        [SerializeField] RectTransform CurrentStaggerIndicator;
        [SerializeField] RectTransform StaggerHolderSecondary;
        [SerializeField] RectTransform CurrentStaggerIndicatorSecondary;

        [Header("Colors")]
        [SerializeField] Image mainColorImage;
        [SerializeField] Image underlayColorImage;
        [SerializeField] Color mainColor;
        [SerializeField] Color underlayColor;
        [SerializeField] Color friendlyMainColor;
        [SerializeField] Color friendlyUnderlayColor;
        [SerializeField] Color normalTextColor;
        [SerializeField] Color eliteTextColor;
        private Color _staggerIndicatorColor = Color.white;
        private Color _staggerIndicatorBossColor = new Color(207f / 255f, 184f / 255f, 138f / 255f);
        private Color _staggerDisabledColor = Color.gray;
        
        // Properties
        Characters.S_Character targetCharacter;
        /// <summary>
        /// Pool of notch objects that only grows; notches beyond the current count are deactivated
        /// rather than destroyed.
        /// </summary>
        List<RectTransform> hpNotchesInstances;
        /// <summary>
        /// Drain speed of the followup bar; reset to 0 whenever HP drops and ramped up again by
        /// Update.
        /// </summary>
        float desiredHPSpeed;
        /// <summary>
        /// Rect in which the screen point is converted to a local anchored position.
        /// </summary>
        RectTransform parentRT;
        /// <summary>
        /// Caps the notch count and with it the width of a moving bar.
        /// </summary>
        const int MAX_NOTCHES = 12;

        /// <summary>
        /// Prevents a repeated Init on the same display from adding duplicate settings listeners;
        /// OnDestroy removes them only when they were added.
        /// </summary>
        bool _subscribedToSettingsEvents;

        /// <summary>
        /// Player bars get the friendly colors, and a moving player bar keeps the constant
        /// PLAYER_HP_FIXED_SIZE width.
        /// </summary>
        public void Init(Characters.S_Character target)
        {
            _fixedSize = target.IsPlayer;

            mainColorImage.color = target.IsPlayer ? friendlyMainColor : mainColor;
            underlayColorImage.color = target.IsPlayer ? friendlyUnderlayColor : underlayColor;
            nameText.text = target.CharacterName.GetTranslation();
            nameText.color = normalTextColor;
            if (target.IsElite)
            {
                nameText.text = "Elite".GetTranslation() + " " + nameText.text;
                nameText.color = eliteTextColor;
            }

            // Uses the enemy settings at first; UpdateBarsVisibility at the end applies the player
            // setting when the target is the player.
            nameText.gameObject.SetActive(S_MM_Settings.EnemyNameTagsEnabled);
            barsHolder.SetActive(S_MM_Settings.EnemyHPBarsEnabled);

            if (!_subscribedToSettingsEvents)
            {
                _subscribedToSettingsEvents = true;
                S_MM_Settings.OnNameTagsToggled.AddListener(UpdateNameTagsVisibility);
                S_MM_Settings.OnHPBarsToggled.AddListener(UpdateBarsVisibility);
                S_MM_Settings.OnPlayerHPBarToggled.AddListener(UpdateBarsVisibility);
            }

            if (hpNotchesInstances == null)
            {
                hpNotchesInstances = new List<RectTransform>();
            }

            if (parentRT == null)
            {
                parentRT = HPHolder.parent.GetComponent<RectTransform>();
            }

            gameObject.SetActive(false);
            holder.FadeIn();
            RegisterCharacter(target);
            gameObject.SetActive(true);

            UpdateBarsVisibility();
        }

        private void OnDestroy()
        {
            if (_subscribedToSettingsEvents)
            {
                S_MM_Settings.OnNameTagsToggled.RemoveListener(UpdateNameTagsVisibility);
                S_MM_Settings.OnHPBarsToggled.RemoveListener(UpdateBarsVisibility);
                S_MM_Settings.OnPlayerHPBarToggled.RemoveListener(UpdateBarsVisibility);
            }
        }

        void UpdateNameTagsVisibility()
        {
            nameText.gameObject.SetActive(S_MM_Settings.EnemyNameTagsEnabled);
        }
        /// <summary>
        /// The player's bar follows PlayerHPBarEnabled and every other bar follows
        /// EnemyHPBarsEnabled, and both bar toggles lead here.
        /// </summary>
        void UpdateBarsVisibility()
        {
            if (targetCharacter == null)
            {
                return;
            }

            bool value = true;
            if (targetCharacter.IsPlayer)
            {
                value = S_MM_Settings.PlayerHPBarEnabled;
            }
            else
            {
                value = S_MM_Settings.EnemyHPBarsEnabled;
            }
            barsHolder.SetActive(value);
        }

        /// <summary>
        /// Projects the world point with the active camera, then maps that screen point into
        /// parentRT with a null camera. The position changes only while the object is active.
        /// </summary>
        public void UpdatePosition(Vector3 worldPosition)
        {
            if (fixedPosition)
            {
                return;
            }

            if (gameObject.activeSelf)
            {
                Vector2 ScreenPos = Vector2.zero;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, S_CameraController.ActiveCamera.WorldToScreenPoint(worldPosition), null, out ScreenPos);
                HPHolder.anchoredPosition = ScreenPos;
            }
        }

        public void UpdateVisibility(float visibility)
        {
            if (CG != null)
            {
                CG.alpha = visibility;
            }
        }

        /// <summary>
        /// Registering the same character again does nothing. For a new character the followup is
        /// matched to the current fill, so the bar does not start with a drain.
        /// </summary>
        void RegisterCharacter(Characters.S_Character targetCharacter)
        {
            if (this.targetCharacter != targetCharacter)
            {
                this.targetCharacter = targetCharacter;
                UpdateMaxHP();
                UpdateCurrentHP();
                CurrentHPFollowup.sizeDelta = CurrentHPIndicator.sizeDelta;
                CurrentDOTIndicator.localScale = new Vector3(targetCharacter.Stats.GetPercentageOfReservedHP(), 1, 1);
                if (CurrentBarrierIndicator != null)
                {
                    CurrentBarrierIndicator.localScale = new Vector3(targetCharacter.Stats.GetPercentageOfBarrier(), 1, 1);
                }
                gameObject.SetActive(true);
                UpdateStagger();
            }
        }
        /// <summary>
        /// Called every frame while there is no target, so the object stays active until the fade
        /// reports zero and is then deactivated.
        /// </summary>
        public void UnregisterCharacter()
        {
            if (this.targetCharacter != null)
            {
                this.targetCharacter = null;
            }
            holder.FadeOut();
            if (holder.FadeValue <= 0)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// After a dead target is unregistered, UpdateCurrentHP returns early and UpdateStagger
        /// hides the stagger bars, because the target is now null.
        /// </summary>
        private void Update()
        {
            if (targetCharacter != null)
            {
                if (!targetCharacter.Alive)
                {
                    UnregisterCharacter();
                }
                else
                {
                    UpdateMaxHP();
                }
                UpdateCurrentHP();
                UpdateStagger();
                if (CurrentHPIndicator.sizeDelta.x > CurrentHPFollowup.sizeDelta.x)
                {
                    CurrentHPFollowup.sizeDelta = CurrentHPIndicator.sizeDelta;
                }
                else
                {
                    // The speed rises by 10 per second up to about 100, and the drain is max(0,
                    // speed - 3) * 3 units per second. For example, nothing drains for the first
                    // 0.3 s, 1 s after damage the bar drains about 21 units per second, and at
                    // full speed about 291.
                    if (desiredHPSpeed < 100)
                    {
                        desiredHPSpeed += Time.deltaTime * 10f;
                    }
                    CurrentHPFollowup.sizeDelta -= new Vector2(Mathf.Max(0, desiredHPSpeed - 3) * Time.deltaTime * 3, 0);
                    if (CurrentHPFollowup.sizeDelta.x < 0)
                    {
                        CurrentHPFollowup.sizeDelta = new Vector2(0, CurrentHPFollowup.sizeDelta.y);
                    }
                }
            }
            else
            {
                UnregisterCharacter();
            }
        }

        bool _fixedSize;
        const float PLAYER_HP_FIXED_SIZE = 120;
        /// <summary>
        /// Skipped when max HP is below 0.1. Notches are fixed at 10 for a fixed-position bar and
        /// otherwise follow HPNotches up to 12. The width is hpSize for a fixed-position bar, 120
        /// for the player and otherwise hpSize plus 10 per notch, for example 80 + 5 * 10 = 130.
        /// </summary>
        void UpdateMaxHP()
        {
            if (targetCharacter.Stats.MaxHitPoints < 0.1f)
            {
                return;
            }

            float newSize = hpSize;

            int newNotches;
            if (fixedPosition)
            {
                newNotches = 10;
            }
            else
            {
                newNotches = targetCharacter.HPNotches;
                newNotches = Mathf.Min(newNotches, MAX_NOTCHES);
            }
            while (newNotches > hpNotchesInstances.Count)
            {
                RectTransform rt = Instantiate(NotchPrefab, barsHolder.transform).GetComponent<RectTransform>();
                rt.gameObject.name = string.Format("HPNotch ({0})", hpNotchesInstances.Count);
                hpNotchesInstances.Add(rt);
            }
            // A negative notch count skips this deactivation, and the placement loop below then
            // positions nothing.
            if (newNotches < hpNotchesInstances.Count && newNotches >= 0)
            {
                for (int i = newNotches; i < hpNotchesInstances.Count; i++)
                {
                    hpNotchesInstances[i].gameObject.SetActive(false);
                }
            }

            if (!fixedPosition)
            {
                if (_fixedSize)
                {
                    newSize = PLAYER_HP_FIXED_SIZE;
                }
                else
                {
                    newSize += newNotches * 10;
                }
            }
            HPHolder.sizeDelta = new Vector2(newSize, HPHolder.sizeDelta.y);
            
            for (int ii = 0; ii < newNotches; ii++)
            {
                // Spaces the notches evenly inside the bar, for example 3 notches sit at 0.25, 0.5
                // and 0.75 of its width.
                Vector2 anchor = new Vector2((ii + 1f)/(newNotches + 1f), 0.5f);
                hpNotchesInstances[ii].anchorMin = anchor;
                hpNotchesInstances[ii].anchorMax = anchor;
                hpNotchesInstances[ii].anchoredPosition = Vector2.zero;
                hpNotchesInstances[ii].gameObject.SetActive(true);
            }

            UpdateBarsVisibility();
        }
        /// <summary>
        /// A fixed-position bar uses current/max times hpSize, with only the lower bound held at 0.
        /// A moving bar clamps the ratio to the range 0 to 1 and multiplies it by the same width
        /// that UpdateMaxHP chose. For example, with an 80 base, 4 notches and 30 of 60 HP, the
        /// fill is 120 * 0.5 = 60.
        /// </summary>
        void UpdateCurrentHP()
        {
            if (targetCharacter == null || targetCharacter.Stats.MaxHitPoints < 0.1f)
            {
                return;
            }
            float hpSizeValue = 0;
            if (fixedPosition)
            {
                hpSizeValue = Mathf.Max(0, targetCharacter.Stats.CurrentHP / targetCharacter.Stats.MaxHitPoints * hpSize);
            }
            else
            {
                if (_fixedSize)
                {
                    hpSizeValue = PLAYER_HP_FIXED_SIZE;
                }
                else
                {
                    int newNotches = targetCharacter.HPNotches;
                    newNotches = Mathf.Min(newNotches, MAX_NOTCHES);
                    hpSizeValue = hpSize + newNotches * 10;
                }
                hpSizeValue = Mathf.Max(0, Mathf.Clamp01(targetCharacter.Stats.CurrentHP / targetCharacter.Stats.MaxHitPoints) * hpSizeValue);
            }

            // A shrinking fill means damage, so the followup drain restarts from zero speed.
            if (CurrentHPIndicator.sizeDelta.x > hpSizeValue)
            {
                desiredHPSpeed = 0;
            }
            CurrentHPIndicator.sizeDelta = new Vector2(hpSizeValue, CurrentHPIndicator.sizeDelta.y);
            CurrentDOTIndicator.localScale = new Vector3(targetCharacter.Stats.GetPercentageOfReservedHP(), 1, 1);
            if (CurrentBarrierIndicator != null)
            {
                CurrentBarrierIndicator.localScale = new Vector3(targetCharacter.Stats.GetPercentageOfBarrier(), 1, 1);
            }
        }

        /// <summary>
        /// Without a target, or with MaxPoise at 0 or below, both stagger bars are hidden.
        /// Otherwise each indicator that is present is scaled by PoisePercent. Its fill turns gray
        /// while the target is stunned or unstunnable, and otherwise shows the boss color for
        /// bosses and white for everyone else.
        /// </summary>
        void UpdateStagger()
        {
            if (targetCharacter == null || targetCharacter.Stats.MaxPoise <= 0)
            {
                if (StaggerHolder != null)
                {
                    StaggerHolder.gameObject.SetActive(false);
                }
                if (StaggerHolderSecondary != null)
                {
                    StaggerHolderSecondary.gameObject.SetActive(false);
                }
                return;
            }
            if (StaggerHolder != null)
            {
                StaggerHolder.gameObject.SetActive(true);
            }
            if (StaggerHolderSecondary != null)
            {
                StaggerHolderSecondary.gameObject.SetActive(true);
            }

            if (CurrentStaggerIndicator != null)
            {
                CurrentStaggerIndicator.localScale = new Vector3(targetCharacter.Stats.PoisePercent, 1, 1);
            }
            if (CurrentStaggerIndicatorSecondary != null)
            {
                CurrentStaggerIndicatorSecondary.localScale = new Vector3(targetCharacter.Stats.PoisePercent, 1, 1);
            }

            bool isDisabled = targetCharacter.IsStunned || targetCharacter.IsUnstunnable;
            if (CurrentStaggerIndicator != null)
            {
                CurrentStaggerIndicator.GetComponent<Image>().color = isDisabled ? _staggerDisabledColor : (targetCharacter.IsBoss ? _staggerIndicatorBossColor : _staggerIndicatorColor);
            }
            if (CurrentStaggerIndicatorSecondary != null)
            {
                CurrentStaggerIndicatorSecondary.GetComponent<Image>().color = isDisabled ? _staggerDisabledColor : (targetCharacter.IsBoss ? _staggerIndicatorBossColor : _staggerIndicatorColor);
            }
        }
    }
}
