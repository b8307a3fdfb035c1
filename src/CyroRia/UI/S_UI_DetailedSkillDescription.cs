/*
 * Fills one card in a skill choice screen: icon, localized name and group, level text,
 * description, one detail line per localization parameter, tags, and kill and damage totals. Init
 * must run before the selection methods, because it binds the skill and index and recreates
 * OnSkillSelected. A stripped display shows the card at once without select or deselect controls.
 * Otherwise the card starts deselected and appears after a realtime delay. The state methods
 * switch the borders and buttons, and once PlayEndAnimation marks the card discarded, they all
 * return early.
 */
using I2.Loc;
using CyroRia.PlayerInput;
using CyroRia.Skills;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CyroRia.UI
{
    public class S_UI_DetailedSkillDescription : MonoBehaviour
    {
        [SerializeField] private CanvasGroup cg;
        [SerializeField] private Animator anim;

        [SerializeField] private S_UI_SkillIcon skillIcon;
        [SerializeField] private TextMeshProUGUI skillNameTMP;
        [SerializeField] private TextMeshProUGUI skillCategoryNameTMP;
        [SerializeField] private TextMeshProUGUI skillLevelTMP;
        [SerializeField] private TextMeshProUGUI skillDescriptionTMP;

        [SerializeField] private S_UI_Hotkey skillHotkey;
        [SerializeField] private S_UI_Hotkey deselectHotkey;

        [SerializeField] private TextMeshProUGUI killCountTMP;

        [SerializeField] private GameObject selectedBorder;
        [SerializeField] private GameObject banishingBorder;

        [SerializeField] private GameObject newSkillIndicator;
        [SerializeField] private GameObject levelUpIndicator;

        [SerializeField] private Color normalSkillNameColor;
        [SerializeField] private Color upgradedSkillNameColor;

        [SerializeField] private RectTransform detailsHolder;
        [SerializeField] private GameObject detailsPrefab;
        [SerializeField] private GameObject[] skillTags;
        [SerializeField] private GameObject selectButton;
        [SerializeField] private GameObject deselectButton;
        /// <summary>
        /// When set, the card is shown for information only: no new or level-up badges, select
        /// controls hidden, and shown immediately.
        /// </summary>
        [SerializeField] private bool strippedDisplay;
        /// <summary>
        /// Passed to the skill's parameter builder, and makes detail lines prefer their
        /// "c"-suffixed terms.
        /// </summary>
        [SerializeField] private bool showIncreasedStats;

        [SerializeField] private Animator cantBanishAnim;

        [SerializeField] private GameObject[] selectableStuff;

        /// <summary>
        /// The card's position among the offered skills. It chooses which selection hotkey is shown
        /// and is the value OnSkillSelected reports.
        /// </summary>
        private int _skillIndex;
        private S_SkillInstance _boundSkill;

        [HideInInspector]
        public UnityEvent<int> OnSkillSelected;

        /// <summary>
        /// Set only by PlayEndAnimation(false) and never cleared here, so it locks out every later
        /// state change.
        /// </summary>
        private bool _discarded;

        public void Init(S_SkillInstance skill)
        {
            // Index 0, no delay and not removing.
            Init(0, skill, 0f);
        }

        public void Init(int skillIndex, S_SkillInstance skill, float showDelay, bool removing = false)
        {
            skillIcon.RegisterSkill(skill);
            skillIcon.SetCooldown(1f);
            skillIcon.SetCooldownReady(true);

            _skillIndex = skillIndex;
            _boundSkill = skill;

            // Only indices 0 to 3 have a hotkey; any other index leaves skillHotkey unchanged.
            switch (skillIndex)
            {
                case 0:
                    skillHotkey.ShowHotkey(S_InputManager.IngameRewardsContext.Selection1); break;
                case 1:
                    skillHotkey.ShowHotkey(S_InputManager.IngameRewardsContext.Selection2); break;
                case 2:
                    skillHotkey.ShowHotkey(S_InputManager.IngameRewardsContext.Selection3); break;
                case 3:
                    skillHotkey.ShowHotkey(S_InputManager.IngameRewardsContext.Selection4); break;
            }

            // The deselect hint shows the same action as the select hint.
            deselectHotkey.ShowHotkey(skillHotkey.BoundAction);

            // Recreated on every Init, which drops listeners from an earlier binding, so subscribe
            // after Init.
            OnSkillSelected = new UnityEvent<int>();

            bool showSkillLevel = true;


            skillNameTMP.text = LocalizationManager.GetTranslation("SkillName_" + skill.SkillType + skill.NameSuffix);

            if (skill.SkillGroup == SkillGroup.None)
            {
                skillCategoryNameTMP.gameObject.SetActive(false);
            }
            else
            {
                skillCategoryNameTMP.gameObject.SetActive(true);
                skillCategoryNameTMP.text = LocalizationManager.GetTranslation("SkillGroupName_" + skill.SkillGroup);
            }

            if (!strippedDisplay)
            {
                newSkillIndicator.SetActive(skill.CurrentSkillLevel == 1);
                levelUpIndicator.SetActive(skill.CurrentSkillLevel > 1);
            }

            // Skills with only one defined level show no level line.
            if (skill.MaxDefinedLevel == 1)
            {
                showSkillLevel = false;
            }

            skillLevelTMP.gameObject.SetActive(showSkillLevel);

            if (showSkillLevel)
            {
                // The first level, or a stripped card, shows "level N". Otherwise removing shows
                // N-1, and upgrading shows N-1 to N; for example, a skill now at level 3 reads 2
                // to 3 through the UI/SkillLevelUpgrade format.
                if (skill.CurrentSkillLevel == 1 || strippedDisplay)
                {
                    skillLevelTMP.text = string.Format(LocalizationManager.GetTranslation("UI/SkillLevel"), skill.CurrentSkillLevel);
                }
                else
                {
                    if (removing)
                    {
                        skillLevelTMP.text = string.Format(LocalizationManager.GetTranslation("UI/SkillLevel"), skill.CurrentSkillLevel - 1);
                    }
                    else
                    {
                        skillLevelTMP.text = string.Format(LocalizationManager.GetTranslation("UI/SkillLevelUpgrade"), skill.CurrentSkillLevel - 1, skill.CurrentSkillLevel);
                    }
                }
            }

            skillDescriptionTMP.text = LocalizationManager.GetTranslation("Skills/SkillDescriptionFlat_" + skill.SkillType + skill.NameSuffix);

            detailsHolder.Clear();
            string[] localizationParams = skill.GetLocalizationParams(!strippedDisplay, showIncreasedStats);
            if (localizationParams != null)
            {
                for (int i = 0; i < localizationParams.Length; i++)
                {
                    // Detail terms are numbered by parameter index; index 1 looks up "..._1", or
                    // first "..._1c" when increased stats are shown.
                    string term = "Skills/SkillDescriptionDetails_" + skill.SkillType + "_" + i;
                    string detailText = string.Empty;
                    if (showIncreasedStats && LocalizationManager.GetTermData(term + "c") != null)
                    {
                        detailText = LocalizationManager.GetTranslation(term + "c");
                    }

                    // Falls back to the plain term when no "c" variant exists or it translated to
                    // empty. A parameter with neither translation gets no line, but the index
                    // still advances, so numbering stays aligned with the parameters.
                    if (detailText == string.Empty && LocalizationManager.GetTermData(term) != null)
                    {
                        detailText = LocalizationManager.GetTranslation(term);
                    }

                    if (detailText != string.Empty)
                    {
                        GameObject go = Instantiate(detailsPrefab, detailsHolder);
                        string t = string.Format(detailText, localizationParams[i]);
                        go.GetComponent<TextMeshProUGUI>().text = t;
                        RectTransform rt = go.GetComponent<RectTransform>();
                        // Height is 25 units per text line, so a detail containing one line break
                        // gets 50.
                        rt.sizeDelta = new Vector2(rt.sizeDelta.x, 25 * t.Split('\n').Length);
                    }
                }
            }

            // Tag slots beyond the skill's tag count are hidden, and skill tags beyond the number
            // of slots are never shown.
            for (int i = 0; i < skillTags.Length; i++)
            {
                if (i >= skill.SkillTags.Count)
                {
                    skillTags[i].SetActive(false);
                    continue;
                }

                skillTags[i].GetComponentInChildren<Localize>().SetTerm("Skills/SkillTag_" + skill.SkillTags[i]);
                skillTags[i].SetActive(true);
            }

            if (!strippedDisplay)
            {
                DeselectSkill();
            }
            else
            {
                selectButton.SetActive(false);
                deselectButton.SetActive(false);
                selectedBorder.SetActive(false);
            }

            // Coroutines cannot start on an inactive object, so the delayed show runs only if the
            // card is already active in the hierarchy.
            if (!strippedDisplay && gameObject.activeInHierarchy)
            {
                StartCoroutine(ShowWithDelay(showDelay));
            }

            if (strippedDisplay)
            {
                gameObject.SetActive(true);
            }

            if (killCountTMP != null)
            {
                // The kills line appears only when kills are above zero, and the damage line only
                // when damage exceeds epsilon. The two are joined by a newline only when both
                // appear.
                string killCount = skill.Kills > 0 ? string.Format(LocalizationManager.GetTranslation("UI/EnemiesKilledBySkill"), skill.Kills) : string.Empty;
                if (!string.IsNullOrEmpty(killCount) && skill.DamageDone > Mathf.Epsilon)
                {
                    killCount += "\n";
                }

                killCount += skill.DamageDone > Mathf.Epsilon ? string.Format(LocalizationManager.GetTranslation("UI/DamageDoneBySkill"), skill.DamageDone.FormatDecimalValue()) : string.Empty;

                killCountTMP.text = killCount;
            }

            banishingBorder.SetActive(false);
        }

        public void SetUnselectable()
        {
            if (selectableStuff == null)
            {
                return;
            }

            selectableStuff.SetActive(false);

            // Also turns off the card's Button component so it no longer reacts to clicks.
            gameObject.GetComponent<UnityEngine.UI.Button>().enabled = false;
        }

        private IEnumerator ShowWithDelay(float delay)
        {
            // With the animator off and alpha at 0, the card stays invisible during the delay. The
            // realtime wait ignores Time.timeScale, and afterwards the animator resumes.
            anim.enabled = false;
            cg.alpha = 0f;
            yield return new WaitForSecondsRealtime(delay);
            anim.enabled = true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SkillSelectEvent()
        {
            // Listeners receive the bound index, not the skill.
            OnSkillSelected.Invoke(_skillIndex);
        }

        public void SelectSkill()
        {
            if (_discarded)
            {
                return;
            }

            selectedBorder.SetActive(true);
            banishingBorder.SetActive(false);
            selectButton.SetActive(false);
            deselectButton.SetActive(true);
        }

        public void BlinkLevel()
        {
            cantBanishAnim.SetTrigger("BlinkCorrupted");
        }

        public void ShowBanishingSelection()
        {
            if (_discarded)
            {
                return;
            }

            selectedBorder.SetActive(false);
            // Banishing and removing share these visuals; removing additionally rewrites the level
            // text.
            banishingBorder.SetActive(true);
            selectButton.SetActive(false);
            deselectButton.SetActive(true);
        }

        public void ShowRemovingSelection()
        {
            if (_discarded)
            {
                return;
            }

            selectedBorder.SetActive(false);
            banishingBorder.SetActive(true);
            selectButton.SetActive(false);
            deselectButton.SetActive(true);
            // Shows the skill's base level in place of the upgrade text Init may have written.
            skillLevelTMP.text = string.Format(LocalizationManager.GetTranslation("UI/SkillLevel"), _boundSkill.BaseSkillLevel);
        }

        public void DeselectSkill()
        {
            if (_discarded)
            {
                return;
            }

            selectedBorder.SetActive(false);
            banishingBorder.SetActive(false);
            selectButton.SetActive(true);
            deselectButton.SetActive(false);
        }

        public void PlayEndAnimation(bool selected)
        {
            if (_discarded)
            {
                return;
            }

            // A selected card stays responsive after its animation. A discarded card is flagged
            // first, so every later state call, including another PlayEndAnimation, is ignored.
            if (selected)
            {
                anim.SetTrigger("Selected");
            }
            else
            {
                _discarded = true;
                anim.SetTrigger("Discarded");
            }
        }

        public S_SkillInstance Skill => _boundSkill;
        public int SkillIndex => _skillIndex;

        public bool Discarded => _discarded;
    }
}
