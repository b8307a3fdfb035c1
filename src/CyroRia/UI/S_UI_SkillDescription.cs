/*
 * Fills one skill panel from a skill instance: icon, localized name, group, level, and a
 * description whose numbered placeholders are replaced by the skill's own values. One Init
 * overload builds a plain info panel that also lists kills and damage and activates it
 * immediately. The other is for a choice among skills. It stores the slot index, shows new or
 * level-up markers, listens for input device changes to label the hotkey for keyboard or gamepad,
 * and reveals the panel after a delay. SkillSelectEvent reports the stored index to listeners, and
 * PlayEndAnimation plays the chosen or discarded exit.
 */
using I2.Loc;
using CyroRia.PlayerInput;
using CyroRia.Skills;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.UI
{
    public class S_UI_SkillDescription : MonoBehaviour
    {
        public S_SkillInstance Skill => boundSkill;

        [SerializeField] CanvasGroup cg;
        [SerializeField] Animator anim;
        [SerializeField] S_UI_SkillIcon skillIcon;
        [SerializeField] TextMeshProUGUI skillNameTMP;
        [SerializeField] TextMeshProUGUI skillCategoryNameTMP;
        [SerializeField] TextMeshProUGUI skillLevelTMP;
        [SerializeField] TextMeshProUGUI skillDescriptionTMP;
        [SerializeField] TextMeshProUGUI skillHotkey;
        [SerializeField] TextMeshProUGUI killCountTMP;
        [SerializeField] GameObject selectedBorder;
        [SerializeField] GameObject newSkillIndicator;
        [SerializeField] GameObject levelUpIndicator;
        [SerializeField] Color normalSkillNameColor;
        [SerializeField] Color upgradedSkillNameColor;

        /// <summary>
        /// Zero-based slot index, used for the hotkey label and passed out by SkillSelectEvent.
        /// </summary>
        int skillIndex;
        /// <summary>
        /// Recreated by the indexed Init, so listeners have to be added after that call.
        /// </summary>
        [HideInInspector] public UnityEvent<int> OnSkillSelected;
        S_SkillInstance boundSkill;

        public void Init(S_SkillInstance skill)
        {
            // The icon is forced to a full, ready cooldown after registration, so this panel never
            // shows the skill's live cooldown.
            skillIcon.RegisterSkill(skill);
            skillIcon.SetCooldown(1);
            skillIcon.SetCooldownReady(true);
            boundSkill = skill;
            // Name keys join the skill type and suffix, e.g. suffix _Plus gives
            // SkillName_<type>_Plus.
            skillNameTMP.text = LocalizationManager.GetTranslation("SkillName_" + skill.SkillType.ToString() + skill.NameSuffix);
            // Only the exact suffix _Plus gets the upgraded colour.
            if (skill.NameSuffix == "_Plus")
            {
                skillNameTMP.color = upgradedSkillNameColor;
            }
            else
            {
                skillNameTMP.color = normalSkillNameColor;
            }
            
            // Skills without a group hide the category label instead of showing an empty one.
            if(skill.SkillGroup == SkillGroup.None)
            {
                skillCategoryNameTMP.gameObject.SetActive(false);
            }
            else
            {
                skillCategoryNameTMP.gameObject.SetActive(true);
                skillCategoryNameTMP.text = LocalizationManager.GetTranslation("SkillGroupName_" + skill.SkillGroup.ToString());
            }
            newSkillIndicator.SetActive(false);
            levelUpIndicator.SetActive(false);
            bool skillLevelShowable = true;
            // A skill defined with a single level gets no level label.
            if(skill.MaxDefinedLevel == 1)
            {
                skillLevelShowable = false;
            }
            skillLevelTMP.gameObject.SetActive(skillLevelShowable);
            if (skillLevelShowable)
            {
                skillLevelTMP.text = string.Format(LocalizationManager.GetTranslation("UI/SkillLevel"), skill.CurrentSkillLevel);
            }
                
            string rawDescription = LocalizationManager.GetTranslation("SkillDescription_" + skill.SkillType.ToString() + skill.NameSuffix);
            string[] localizationParams = skill.GetLocalizationParams(true);
            string processedDescription = rawDescription;
            // Placeholders are replaced by plain text substitution rather than string.Format.
            // Surplus placeholders stay visible, and other braces cause no error. For example,
            // params {"10","3"} turn "{0} damage, {1} s" into "10 damage, 3 s".
            for (int i = 0; i < localizationParams.Length; i++)
            {
                processedDescription = processedDescription.Replace("{" + i.ToString() + "}", localizationParams[i]);
            }
            skillDescriptionTMP.text = processedDescription;
            selectedBorder.SetActive(false);
            // Unlike the indexed Init, this panel becomes visible at once, with no delay.
            gameObject.SetActive(true);
            // The kills and damage text is optional; panels without that label skip it.
            if (killCountTMP != null)
            {
                killCountTMP.text = string.Format(LocalizationManager.GetTranslation("UI/EnemiesKilledBySkill"), skill.Kills) +
                    "\n" + string.Format(LocalizationManager.GetTranslation("UI/DamageDoneBySkill"), skill.DamageDone.FormatDecimalValue());
            }
        }

        /// <summary>
        /// Keyboard shows the one-based slot number in white, e.g. index 2 shows 3. On any other
        /// device, indices 0 to 3 get A, B, Y and X in the input manager's colours. A higher index
        /// keeps the previous text and colour.
        /// </summary>
        void UpdateUI(Device currentDevice)
        {
            if(currentDevice == Device.Keyboard)
            {
                skillHotkey.text = (skillIndex + 1).ToString();
                skillHotkey.color = Color.white;
                return;
            }
            else
            {
                if(skillIndex == 0)
                {
                    skillHotkey.text = "A";
                    skillHotkey.color = S_InputManager.ColorA;
                }
                else if(skillIndex == 1)
                {
                    skillHotkey.text = "B";
                    skillHotkey.color = S_InputManager.ColorB;
                }
                else if(skillIndex == 2)
                {
                    skillHotkey.text = "Y";
                    skillHotkey.color = S_InputManager.ColorY;
                }
                else if(skillIndex == 3)
                {
                    skillHotkey.text = "X";
                    skillHotkey.color = S_InputManager.ColorX;
                }
            }
        }

        public void Init(int skillIndex, S_SkillInstance skill, float showDelay)
        {
            skillIcon.RegisterSkill(skill);
            skillIcon.SetCooldown(1);
            skillIcon.SetCooldownReady(true);
            this.skillIndex = skillIndex;
            boundSkill = skill;
            // Keeps the hotkey label correct if the player switches device while the choice is
            // open.
            S_InputManager.OnDeviceChanged.AddListener(UpdateUI);
            UpdateUI(S_InputManager.CurrentDevice);
            OnSkillSelected = new UnityEvent<int>();
            bool skillLevelShowable = true;
            skillNameTMP.text = LocalizationManager.GetTranslation("SkillName_" + skill.SkillType.ToString() + skill.NameSuffix);
            if(skill.SkillGroup == SkillGroup.None)
            {
                skillCategoryNameTMP.gameObject.SetActive(false);
            }
            else
            {
                skillCategoryNameTMP.gameObject.SetActive(true);
                skillCategoryNameTMP.text = LocalizationManager.GetTranslation("SkillGroupName_" + skill.SkillGroup.ToString());
            }
            // Level 1 marks a newly gained skill; any higher level marks an upgrade.
            newSkillIndicator.SetActive(skill.CurrentSkillLevel == 1 ? true : false);
            levelUpIndicator.SetActive(skill.CurrentSkillLevel > 1 ? true : false);
            if(skill.MaxDefinedLevel == 1)
            {
                skillLevelShowable = false;
            }
            skillLevelTMP.gameObject.SetActive(skillLevelShowable);
            if (skillLevelShowable)
            {
                skillLevelTMP.text = string.Format(LocalizationManager.GetTranslation("UI/SkillLevel"), skill.CurrentSkillLevel);
            }
                
            string rawDescription = LocalizationManager.GetTranslation("SkillDescription_" + skill.SkillType.ToString() + skill.NameSuffix);
            string[] localizationParams = skill.GetLocalizationParams(true);
            string processedDescription = rawDescription;
            for (int i = 0; i < localizationParams.Length; i++)
            {
                processedDescription = processedDescription.Replace("{" + i.ToString() + "}", localizationParams[i]);
            }
            skillDescriptionTMP.text = processedDescription;
            selectedBorder.SetActive(false);
            // Replaced by the UpdateUI call below whenever the device is not a keyboard.
            skillHotkey.text = (skillIndex + 1).ToString();
            UpdateUI(S_InputManager.CurrentDevice);
            StartCoroutine(ShowWithDelay(showDelay));
        }

        /// <summary>
        /// Keeps the panel at zero alpha with its animator off for the delay, then turns the
        /// animator back on. Real time is used, so the wait also ends while Time.timeScale is 0.
        /// </summary>
        System.Collections.IEnumerator ShowWithDelay(float delay)
        {
            anim.enabled = false;
            cg.alpha = 0;
            yield return new WaitForSecondsRealtime(delay);
            anim.enabled = true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Tells listeners which slot was picked, using the index stored by the indexed Init.
        /// </summary>
        public void SkillSelectEvent()
        {
            OnSkillSelected.Invoke(skillIndex);
        }

        public void SelectSkill()
        {
            selectedBorder.SetActive(true);
        }

        public void DeselectSkill()
        {
            selectedBorder.SetActive(false);
        }

        /// <summary>
        /// Plays the exit animation: the Selected trigger for the chosen skill, Discarded for the
        /// others.
        /// </summary>
        public void PlayEndAnimation(bool selected)
        {
            if(selected)
            {
                anim.SetTrigger("Selected");
            }
            else
            {
                anim.SetTrigger("Discarded");
            }
        }
    }
}
