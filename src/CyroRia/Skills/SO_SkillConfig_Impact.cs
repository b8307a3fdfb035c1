/*
 * Configures a proc skill with a fixed effect, range and area, plus a proc chance and a damage
 * multiplier per level that sum when levels are combined.
 */
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Juggernaut_Impact", menuName = "Skills/Fixed/Impact Config")]
    public class SO_SkillConfig_Impact : SO_SkillConfig
    {
        [SerializeField] public ImpactLevel[] Levels;
        [SerializeField] public ImpactLevel ScalingPastMaxLevel;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [SerializeField] public VFXEffect VfxEffect = VFXEffect.TectonicStrike;
        [SerializeField] public float Range = 12f;
        [SerializeField] public float Area = 2f;


        [System.Serializable]
        public class ImpactLevel : S_SkillLevel
        {
            /// <summary>
            /// Both values default to 0.3 for new levels, and Add sums them, so 0.3 plus 0.1 gives
            /// 0.4.
            /// </summary>
            [SerializeField] public float ProcChance = 0.3f;
            [SerializeField] public float DamageMultiplier = 0.3f;

            /// <summary>
            /// The argument must be an ImpactLevel, or the cast throws.
            /// </summary>
            public override void Add(S_SkillLevel level)
            {
                ProcChance += ((ImpactLevel)level).ProcChance;
                DamageMultiplier += ((ImpactLevel)level).DamageMultiplier;
            }

            public override S_SkillLevel Clone()
            {
                return new ImpactLevel
                {
                   ProcChance = ProcChance,
                   DamageMultiplier = DamageMultiplier,
                };
            }

            public override string[] GetLevelValues()
            {
                // ProcChance is formatted as stored, while DamageMultiplier is a fraction that is
                // scaled by 100 first, so 0.3 shows as 30.
                return new string[2]
                {
                    ProcChance.FormatStringPercentage(),
                    (DamageMultiplier * 100).FormatStringPercentage(),
                };
            }
        }
    }
}
