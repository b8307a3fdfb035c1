/*
 * Reads an extra axe count and an axe damage bonus from its config once and exposes them through
 * read-only properties. Its empty SetCurrentSkillLevel means level changes leave both values
 * untouched.
 */
using CyroRia.Characters;
using CyroRia.Stats;

namespace CyroRia.Skills
{
    public class S_Skill_CarnageReaver : S_SkillInstance
    {
        private int _bonusNumberOfAxes;
        private S_DamageRange _bonusDamage;
        public S_Skill_CarnageReaver(S_Character character, SO_SkillConfig_CarnageReaver config, int desiredLevel = 1)
            : base(character, config, desiredLevel)
        {
            _bonusNumberOfAxes = config.IncreasedNumberOfAxes;
            _bonusDamage = config.AxesDamageIncrease;
        }

        public override void SetCurrentSkillLevel(int level) { }

        public int IncreasedNumberOfAxes => _bonusNumberOfAxes;
        public S_DamageRange BonusDamage => _bonusDamage;
    }
}
