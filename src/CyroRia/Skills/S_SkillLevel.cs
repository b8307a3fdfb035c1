/*
 * Per-level skill data that can be cloned, summed for scaling, and listed as strings.
 */
namespace CyroRia.Skills
{
    public abstract class S_SkillLevel
    {
        public abstract S_SkillLevel Clone();
        public abstract void Add(S_SkillLevel level);
        public abstract string[] GetLevelValues();
    }
}
