/*
 * Configures a skill that offers choices at the listed levels. Each choice is a bonus set that
 * ties a spirit to base-stat and stat bonuses plus an icon. Cloning copies the spirit and icon
 * references and duplicates both stat arrays through CloneStats.
 */
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Skills
{
    public class SO_SkillConfig_Verdal : SO_SkillConfig
    {

        [System.Serializable]
        public class VerdalBonuses
        {
            public VerdalSpirits Spirit;
            public S_BaseStat[] BaseStatBonuses;
            public S_Stat[] StatBonuses;
            public Sprite Icon;

            public VerdalBonuses Clone()
            {
                return new VerdalBonuses()
                {
                    Spirit = Spirit,
                    Icon = Icon,
                    BaseStatBonuses = this.BaseStatBonuses.CloneStats(),
                    StatBonuses = this.StatBonuses.CloneStats()
                };
            }
        }

        [SerializeField] public int[] LevelsAtWhichChoicesAppear;

        [SerializeField] public VerdalBonuses[] Bonuses;

    }
}
