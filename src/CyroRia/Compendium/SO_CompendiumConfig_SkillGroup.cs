/*
 * Standalone asset that pairs a SkillGroup value with its own tiered description. Skill entries
 * reference it through SkillGroupConfig.
 */
using UnityEngine;

namespace CyroRia.Compendium
{
    [CreateAssetMenu(fileName = "SO_Compendium_SkillGroup_", menuName = "Compendium/SkillConfigGroup")]
    public class SO_CompendiumConfig_SkillGroup : ScriptableObject
    {
        public SkillGroup SkillGroup;
        public DescriptionTier[] Description;
    }
}
