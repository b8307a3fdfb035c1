/*
 * A prophecy card asset for a goal met within a time limit. Amount, TimeInSeconds and Repetitions
 * set the goal, and the remaining fields filter status effects, damage types and weapons by base
 * or type.
 */
using CyroRia.Characters;
using CyroRia.Inventory;
using UnityEngine;

namespace CyroRia.ProphecyCards
{
    [CreateAssetMenu(fileName = "Timed Event Prophecy Card", menuName = "Prophecy/Prophecy Card Timed Event", order = 3)]
    public class SO_ProphecyCard_TimedEvent : SO_ProphecyCard
    {
        public int TimeInSeconds;
        public int Amount;
        public int Repetitions;
        public TimedProphecyEventType TimedEventType;
        
        public StatusEffect[] AllowedStatusEffect;
        public DamageDealtTypeSpecifier DamageDealtTypeSpecifier;
        public DamageType[] AllowedDamageTypes;
        
        public KillCountWeaponSpecifier WeaponSpecifier;
        public SO_ItemBaseDefinition[] AllowedWeaponBases;
        public WeaponTypeSpecifier[] AllowedWeaponTypeSpecifiers;

        public override string GetRequirementText()
        {
            // The arguments map as {0} Amount, {1} TimeInSeconds and {2} Repetitions, but only
            // when Amount is above 1. With 1 or less, the time and repetitions are not inserted
            // either.
            if (Amount > 1)
                return string.Format(I2.Loc.LocalizationManager.GetTranslation(CardPrerequisite), Amount,TimeInSeconds,Repetitions);
            else 
                return base.GetRequirementText();
        }
    }
}
