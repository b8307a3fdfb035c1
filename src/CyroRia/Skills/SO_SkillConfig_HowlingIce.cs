/*
 * Configures a nova skill. Timing, area and nova-center movement values are fixed on the asset,
 * while the frost nova damage range varies by level. Each level can add another level's damage,
 * clone itself, and present its damage as a single display string.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Cryomancer_Howling Ice", menuName = "Skills/Fixed/Howling Ice Config")]
    public class SO_SkillConfig_HowlingIce : SO_SkillConfig
    {
        [SerializeField] public HowlingIceLevel[] Levels;
        [SerializeField] public HowlingIceLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        /// <summary>
        /// These fields are the same at every level; only FrostNovaDamage below is leveled.
        /// </summary>
        [SerializeField] public float Cooldown = 5;
        [SerializeField] public float ActivationDelay = 0.5f;
        [SerializeField] public float CooldownBetweenNovas = 1;
        [SerializeField] public float AreaOfEffect = 6;
        [SerializeField] public float NovaCenterLifetime = 3;
        [SerializeField] public float NovaCenterSpeed = 0.5f;
        [SerializeField] public float IncreasedChilledChance = 25;

        [System.Serializable]
        public class HowlingIceLevel : S_SkillLevel
        {
            [SerializeField] public S_DamageRange FrostNovaDamage;

            public override void Add(S_SkillLevel level)
            {
              // The argument must be a HowlingIceLevel or the cast throws; only the damage range
              // is combined, through its type's += operator.
              FrostNovaDamage += ((HowlingIceLevel)level).FrostNovaDamage;
            }

            public override S_SkillLevel Clone()
            {
               return new HowlingIceLevel
               {
                  FrostNovaDamage = FrostNovaDamage.Clone(),
               };
            }

            public override string[] GetLevelValues()
            {
               return new string[]
               {
                  FrostNovaDamage.ToStringWithDamageType(),
               };
            }
        }
    }
}
