/*
 * Fills a skill details panel from a compendium config with its icon, localized name and localized
 * title. The description text is set only when the config is a skill config; for any other config
 * it keeps its previous text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CyroRia.Compendium;
using I2.Loc;

namespace CyroRia.UI
{
    public class S_UI_CompendiumSkillDetails : MonoBehaviour
    {
        public Image skillIcon;
        [SerializeField] private TextMeshProUGUI skillNameTMP;
        [SerializeField] private TextMeshProUGUI skillCategoryNameTMP;
        [SerializeField] private TextMeshProUGUI skillDescriptionTMP;
        [SerializeField] private RectTransform detailsHolder;
        [SerializeField] private GameObject detailsPrefab;
        [SerializeField] private GameObject[] skillTags;

        public void Init(SO_CompendiumConfig config)
        {
            skillIcon.sprite = config.Icon;
            skillNameTMP.text = LocalizationManager.GetTranslation(config.Name);
            skillCategoryNameTMP.text = LocalizationManager.GetTranslation(config.Title);

            if (config is SO_CompendiumConfig_Skill element)
            {
                skillDescriptionTMP.text = LocalizationManager.GetTranslation(element.DescriptionCard);
            }
        }

    }
}
