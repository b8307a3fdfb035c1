/*
 * A prophecy card asset whose requirement is dealing damage. DamageAmount is the target, and the
 * specifier and array fields narrow which hits qualify: by source, damage type, enemy status
 * effects, enemy type, weapon base or type, skill and damage flags. This class only stores the
 * filters; nothing here checks them.
 */
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.ProphecyCards
{
    [CreateAssetMenu(fileName = "Damage Event Prophecy Card", menuName = "Prophecy/Prophecy Card Damage Event", order = 3)]
    public class SO_ProphecyCard_DamageEvent : SO_ProphecyCard
    {
        public int DamageAmount;
        public DamageSourceSpecifier DamageSourceSpecifier;
        public DamageDealtTypeSpecifier DamageDealtTypeSpecifier;
        public DamageType[] AllowedDamageTypes;
        public EnemyStatusSpecifier EnemyStatusSpecifier;
        public StatusEffect[] RequiredStatusEffects;
        public KillCountEnemyType EnemySpecifier;
        public EnemyType[] AllowedEnemyTypes;
        public KillCountWeaponSpecifier WeaponSpecifier;
        public SO_ItemBaseDefinition[] AllowedWeaponBases;
        public WeaponTypeSpecifier[] AllowedWeaponTypeSpecifiers;
        
        public KillCountSkillSpecifier SkillSpecifier;
        public DamageDealtFlagsSpecifier DamageDealtFlagsSpecifier;
        public DamageFlag[] RequiredFlags;
        public SkillType[] AllowedSkillTypes;

        public override string GetRequirementText()
        {
            // DamageAmount fills {0}, so DamageAmount 500 shows as 500. A translation using {1} or
            // higher throws FormatException.
            return string.Format(I2.Loc.LocalizationManager.GetTranslation(CardPrerequisite), DamageAmount);
        }
    }
}
