/*
 * A prophecy card asset whose requirement is a set of stat thresholds. Its text is built from each
 * required amount.
 */
using UnityEngine;

namespace CyroRia.ProphecyCards
{
    [CreateAssetMenu(fileName = "Stat Requirement Prophecy Card", menuName = "Prophecy/Prophecy Card Stat Requirement", order = 4)]
    public class SO_ProphecyCard_StatRequirement : SO_ProphecyCard
    {
        public  CyroRia.Stats.S_Stat[] RequiredStats;

        public override string GetRequirementText()
        {
            string text = I2.Loc.LocalizationManager.GetTranslation(CardPrerequisite);
            for(int i = 0; i < RequiredStats.Length; ++i)
            {
                // Each {i} is replaced with plain string replacement rather than string.Format, so
                // RequiredStats[0].Amount 12.6 turns {0} into 13. A placeholder without a matching
                // stat stays literal.
                text = text.Replace("{"+i+"}", Mathf.RoundToInt( RequiredStats[i].Amount).ToString());
            }
            return text;
        }
    }
}
