/*
 * Draws a skill's icon and mirrors its state: cooldown fill, ready tint, in-use marker, stack
 * count and level. RegisterSkill with a config shows a preview in the ready state. RegisterSkill
 * with an instance binds the skill, copies its current state and resets the hover events. Tick
 * then refreshes the icon from the bound skill on each call, and Hovered forwards hover changes to
 * OnHovered or OnLostFocus.
 */
using UnityEngine.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CyroRia.Inventory;
using CyroRia.Skills;

namespace CyroRia.UI
{
    public class S_UI_SkillIcon : MonoBehaviour
    {
        public S_SkillInstance Skill { get; private set; }

        [SerializeField] Image icon;
        [SerializeField] Image highlightIcon;
        [SerializeField] Image backgroundBorder;
        [SerializeField] Image cooldownBorder;
        [SerializeField] GameObject inUseIndicator;
        [SerializeField] Color cooldownReadyIconColor;
        [SerializeField] Color onCooldownIconColor;
        [SerializeField] GameObject stacksHolder;
        [SerializeField] TextMeshProUGUI stacksText;
        [SerializeField] bool coloredBorder;
        [SerializeField] bool fixedImageSprite;
        [SerializeField] GameObject levelHolder;
        [SerializeField] TextMeshProUGUI levelText;

        [SerializeField] GameObject hotkey;

        public UnityEvent<S_UI_SkillIcon> OnHovered;
        public UnityEvent OnLostFocus;

        /// <summary>
        /// Icons with a highlight layer skip the tint, so this only affects icons without one.
        /// </summary>
        public void SetCooldownReady(bool ready)
        {
            if(highlightIcon != null)
            {
                return;
            }
            icon.color = ready ? cooldownReadyIconColor : onCooldownIconColor;
        }

        /// <summary>
        /// progress is a fill fraction, e.g. 1 draws the full border and highlight.
        /// </summary>
        public void SetCooldown(float progress)
        {
            if(highlightIcon != null)
            {
                highlightIcon.fillAmount = progress;
            }
            cooldownBorder.fillAmount = progress;
        }

        public void SetInUse(bool inUse)
        {
            inUseIndicator.SetActive(inUse);
        }

        public void SetStacks(int stacks)
        {
            // Zero stacks hides the counter rather than showing 0.
            if(stacks == 0)
            {
                stacksHolder.SetActive(false);
                return;
            }
            stacksHolder.SetActive(true);
            stacksText.text = stacks.ToString();
        }

        public void SetSprite(Sprite sprite)
        {
            // Icons marked with a fixed sprite ignore every sprite change.
            if(fixedImageSprite)
            {
                return;
            }
            if(highlightIcon != null)
            {
                highlightIcon.sprite = sprite;
            }
            icon.sprite = sprite;
        }

        /// <summary>
        /// Leaves Skill unchanged, so Tick still reads whatever instance was registered before, if
        /// any.
        /// </summary>
        public void RegisterSkill(SO_SkillConfig config)
        {
            SetSprite(config.Icon);
            if(coloredBorder)
            {
                // Multiplying a Color by 0.75 scales every channel, alpha included, e.g. (1, 0.5,
                // 0, 1) becomes (0.75, 0.375, 0, 0.75).
                backgroundBorder.color = S_ItemGenerator.GetRarityColor(config.SkillRarity) * 0.75f;
                cooldownBorder.color = S_ItemGenerator.GetRarityColor(config.SkillRarity);
            }
            SetCooldown(1);
            SetCooldownReady(true);
            SetInUse(false);
            SetStacks(0);
        }

        public void RegisterSkill(S_SkillInstance skill)
        {
            Skill = skill;
            SetSprite(Skill.Icon);
            if(coloredBorder)
            {
                backgroundBorder.color = S_ItemGenerator.GetRarityColor(skill.SkillRarity) * 0.75f;
                cooldownBorder.color = S_ItemGenerator.GetRarityColor(skill.SkillRarity);
            }
            SetCooldownReady(skill.IsReady);
            SetCooldown(skill.FillAmount);
            SetInUse(skill.InUse);
            SetStacks(skill.TotalStacks);
            if(hotkey != null)
            {
                if(skill.IsActiveSkill)
                {
                    hotkey.SetActive(true);
                }
                else
                {
                    hotkey.SetActive(false);
                }
            }
            // Replaces both events and drops listeners added before registration, so subscribe
            // afterwards.
            InitEvents();
        }

        public void InitEvents()
        {
            OnHovered = new UnityEvent<S_UI_SkillIcon>();
            OnLostFocus = new UnityEvent();
        }

        public void Hovered(bool hovered)
        {
            if(hovered)
            {
                OnHovered.Invoke(this);
            }
            else
            {
                OnLostFocus.Invoke();
            }
        }

        /// <summary>
        /// Needs Skill set by RegisterSkill(S_SkillInstance). When present, the level holder is
        /// re-shown and its text refreshed on every tick.
        /// </summary>
        public void Tick()
        {
            SetCooldownReady(Skill.IsReady);
            SetCooldown(Skill.FillAmount);
            SetInUse(Skill.InUse);
            SetStacks(Skill.TotalStacks);
            if(levelHolder != null)
            {
                levelHolder.SetActive(true);
                levelText.text = Skill.CurrentSkillLevel.ToString();
            }
        }
    }
}
