/*
 * Base ScriptableObject for a skill's authored data. Its icon, type, group, rarity, suffix and
 * tags are copied into each S_SkillInstance, and subclasses supply the per-level table. It also
 * decides whether the skill may be offered to a character.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Compendium;
using CyroRia.VFX;
using UnityEngine;

namespace CyroRia.Skills
{
    public abstract class SO_SkillConfig : ScriptableObject
    {
        [SerializeField]
        public Sprite Icon;
        [SerializeField]
        public SkillType SkillType;
        [SerializeField]
        public SkillGroup SkillGroup;
        [SerializeField]
        public Rarity SkillRarity;
        [SerializeField]
        public string NameSuffix;
        [SerializeField]
        public List<SkillTags> SkillTags;
        [SerializeField]
        public bool AvailableInTheDemo;
        [SerializeField]
        public bool LockedFromLevelUp;
        public SO_CompendiumConfig CompendiumConfig;
        public SO_CompendiumConfig_SkillGroup CompendiumSkillGroupConfig;
        /// <summary>
        /// Subclasses override this with their authored levels. The base returns a new empty array
        /// on every read, and S_SkillInstance then leaves CurrentSkillLevel at 0.
        /// </summary>
        public virtual S_SkillLevel[] SkillLevels => new S_SkillLevel[0];
        public virtual S_SkillLevel SkillScalingPastMastLevel => null;
        
        public virtual string[] GetDescriptionDetails()
        {
            return new string[0];
        }

        public virtual bool CanSpawnForCharacter(S_Character target)
        {
            var skill = target.Skills.ActiveSkills.Find(x => x.SkillType == SkillType);
            var atMax = skill == null || skill.BaseSkillLevel >= S_SkillsController.MAX_SKILL_LEVEL;
            // Because && binds tighter than ||, this reads as (not owned and a free slot) or
            // (owned below MAX_SKILL_LEVEL). For example, with 4 of 4 slots filled, an unowned
            // skill returns false, while an owned one under the cap still returns true.
            return skill == null && target.Skills.ActiveSkills.Count < target.Skills.CurrentMaxSkills || !atMax;
        }
    }
}
