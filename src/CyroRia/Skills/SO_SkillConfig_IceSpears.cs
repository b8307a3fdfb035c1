/*
 * Configures a missile skill with a missile type, a range and a flag for shooting below max
 * stacks, plus per-level damage, cooldown and spear cap. In Add, damage and spear count sum, but
 * cooldown keeps the lower value. GetLevelValues formats the cooldown through a localized
 * template.
 */
using I2.Loc;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    [CreateAssetMenu(fileName = "Skill_Cryomancer_IceSpears", menuName = "Skills/Fixed/Ice Spears Config")]
    public class SO_SkillConfig_IceSpears : SO_SkillConfig
    {
        [SerializeField] public MissileType MissileType;
        [SerializeField] public float Range;
        [SerializeField] public IceSpearsLevel[] Levels;
        [SerializeField] public IceSpearsLevel ScalingPastMaxLevel;
        [SerializeField] public bool ShootEvenWhenNotAtMaxStacks;

        public override S_SkillLevel[] SkillLevels => Levels;
        public override S_SkillLevel SkillScalingPastMastLevel => ScalingPastMaxLevel;

        [System.Serializable]
        public class IceSpearsLevel : S_SkillLevel
        {
            [SerializeField] public S_DamageRange Damage;
            [SerializeField] public float Cooldown;
            [SerializeField] public int MaxSpears;

            public override void Add(S_SkillLevel level)
            {
                Damage += ((IceSpearsLevel)level).Damage;
                // Cooldown takes the smaller of the two values instead of summing, so merging a 3
                // second level with a 2.5 second one gives 2.5.
                Cooldown = Mathf.Min(Cooldown, ((IceSpearsLevel)level).Cooldown);
                // Spear caps add, so 2 plus 1 gives 3.
                MaxSpears += ((IceSpearsLevel)level).MaxSpears;
            }

            public override S_SkillLevel Clone()
            {
                return new IceSpearsLevel
                {                
                    Damage = Damage,
                    Cooldown = Cooldown,
                    MaxSpears = MaxSpears,
                };
            }

            public override string[] GetLevelValues()
            {
                return new string[3]
                {
                    Damage.ToStringWithDamageType(),
                    string.Format(LocalizationManager.GetTranslation("UI/SkillDurationDisplay"), Cooldown.FormatDecimalValue()),
                    MaxSpears.ToString()
                };
            }
        }
    }
}
