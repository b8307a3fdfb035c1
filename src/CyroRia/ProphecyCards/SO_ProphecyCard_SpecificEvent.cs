/*
 * A prophecy card asset tied to one event type and status effect, with Amount as the number of
 * times needed.
 */
using UnityEngine;

namespace CyroRia.ProphecyCards
{
    [CreateAssetMenu(fileName = "Specific Event Prophecy Card", menuName = "Prophecy/Prophecy Card Specific Event", order = 5)]
    public class SO_ProphecyCard_SpecificEvent : SO_ProphecyCard
    {
        public int Amount;
        public SpecificProphecyEventType EventType;
        public StatusEffect StatusEffect;
        public override string GetRequirementText()
        {
            // Amount 3 turns {0} into 3, while 0 or 1 falls back to the unformatted base
            // translation.
            if (Amount > 1)
                return string.Format(I2.Loc.LocalizationManager.GetTranslation(CardPrerequisite), Amount);
            else return base.GetRequirementText();
        }
    }
}
