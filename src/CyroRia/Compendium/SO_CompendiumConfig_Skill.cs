/*
 * Compendium entry asset for skills that adds card text, a skill type and group, and a reference
 * to an SO_CompendiumConfig_SkillGroup asset.
 */
using UnityEngine;

namespace CyroRia.Compendium
{
    [CreateAssetMenu(fileName = "CompendiumConfigSkill", menuName = "Compendium/SkillConfig")]
    public class SO_CompendiumConfig_Skill : SO_CompendiumConfig
    {
        public string DescriptionCard;
        public SkillType SkillType;
        public SkillGroup SkillGroup;
        public SO_CompendiumConfig_SkillGroup SkillGroupConfig;
    }
}
