/*
 * A prophecy card asset for a kill-count requirement. KillCount is the target, and the specifier
 * and array fields filter which kills qualify: by enemy type or tags, weapon, skill, damage type
 * and enemy status effects. ResetCondition and OneShot are stored alongside them.
 */
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.ProphecyCards
{
    [CreateAssetMenu(fileName = "Kill Count Prophecy Card", menuName = "Prophecy/Prophecy Card Kill Count", order = 2)]
    public class SO_ProphecyCard_KillCount : SO_ProphecyCard
    {
        public int KillCount;
        public int StartingKillCount;
        public KillCountEnemyType EnemySpecifier;
        public EnemyType[] AllowedEnemyTypes;
        public EnemyTags[] AllowedEnemyTags;

        public KillCountWeaponSpecifier WeaponSpecifier;
        public SO_ItemBaseDefinition[] AllowedWeaponBases;
        public WeaponTypeSpecifier[] AllowedWeaponTypeSpecifiers;

        public KillCountSkillSpecifier SkillSpecifier;
        public SkillType[] AllowedSkillTypes;
        public DamageDealtTypeSpecifier DeathDamageType;
        public DamageType[] AllowedDamageTypes;
        public EnemyStatusSpecifier EnemyStatusSpecifier;
        public StatusEffect[] RequiredStatusEffects;
        public ProphecyResetCondition ResetCondition;
        public bool OneShot;
        public override string GetRequirementText()
        {
            // Only counts above 1 are formatted in: KillCount 10 turns {0} into 10, while 1 or
            // less returns the base translation unchanged, so single-kill texts need no
            // placeholder.
            if (KillCount > 1)
                return string.Format(I2.Loc.LocalizationManager.GetTranslation(CardPrerequisite), KillCount);
            else
                return base.GetRequirementText();
        }
    }
}
