/*
 * A passive skill that only passes its character, passive stat increase config and desired level
 * to the base skill.
 */
using CyroRia.Characters;

namespace CyroRia.Skills
{
    public class S_Skill_AncientKnowledge : S_SkillInstance
    {
        public S_Skill_AncientKnowledge(S_Character character, SO_SkillConfig_PassiveStatIncrease config, int desiredLevel) 
            : base(character, config, desiredLevel)
        {
            
        }
    }
}
