/*
 * Holds the damage dealt outside the area, a tick interval, and an area with its minimum size.
 */
using CyroRia.Stats;
namespace CyroRia.Skills
{
    public class SO_SkillConfig_MatronArena : SO_SkillConfig
    {
        public S_DamageRange DamageOutsideOfArea;
        public float TickInterval;
        public float Area;
        public float MinArea;
    }
}
