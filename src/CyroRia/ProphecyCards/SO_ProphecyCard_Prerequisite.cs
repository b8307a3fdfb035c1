/*
 * A prophecy card asset that adds only a PrerequisiteConsequence string and keeps the base
 * requirement text.
 */
using UnityEngine;

namespace CyroRia.ProphecyCards
{
    [CreateAssetMenu(fileName = "Prerequisite Prophecy Card", menuName = "Prophecy/Prophecy Card Prerequisite", order = 1)]
    public class SO_ProphecyCard_Prerequisite : SO_ProphecyCard
    {
        public string PrerequisiteConsequence;
    }
}
