/*
 * Header for a group of skills; SetTitle shows the translation of "SkillGroupName_" joined with
 * the group's enum name.
 */
using UnityEngine;
using CyroRia;
using TMPro;

namespace CyroRia.UI
{
    public class S_UI_CompendiumElement_SkillGroup : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Title;
        public GameObject Content;
        [HideInInspector]
        public SkillGroup SkillGroup;

        public void SetTitle(SkillGroup skillGroup)
        {
            Title.text = ("SkillGroupName_"+skillGroup).GetTranslation();
        }
    }
}
