/*
 * Holds impact and collision damage, plus cooldown, area, delay, duration and speed for a ball
 * skill; there is no logic.
 */
using CyroRia.Stats;
namespace CyroRia.Skills
{
    public class SO_SkillConfig_MatronCrushingBall : SO_SkillConfig
    {
        public S_DamageRange DamageOnImpact;
        public S_DamageRange DamageOnCollision;
        public float Cooldown;
        public float AreaOfEffect;
        public float Delay;
        public float BallDuration;
        public float BallSpeed;
    }
}
