/*
 * Base item definition asset holding the data shared by the item kinds: naming terms, level,
 * rarity, set membership, stat and attribute ranges split by proficiency tier, variant lists and a
 * prefab. Subclasses override OnValidate to pin ItemType to their kind, and ConsoleDescription
 * relies on that match when it casts this to a subclass. GetVariant picks between the definition
 * and its subvariants. BiasPoints scores how well the item suits the player's proficiencies and
 * owned set pieces, and drop tables reach it through S_DropTableDefinition. ConsoleDescription
 * builds a readable text dump of each filled section.
 */
using System.Collections.Generic;
using CyroRia.Characters;
using CyroRia.Skills;
using CyroRia.Stats;
using UnityEngine;

namespace CyroRia.Inventory
{
    [CreateAssetMenu(fileName = "Item", menuName = "Items/General", order = 1)]
    public class SO_ItemBaseDefinition : ScriptableObject
    {
        /// <summary>
        /// Localization term keys, passed through GetTranslation when ConsoleDescription prints
        /// names.
        /// </summary>
        [HideInInspector] public string ItemNameTerm;
        [HideInInspector] public string ItemDescriptionTerm;
        [HideInInspector] public ItemType ItemType;
        [HideInInspector] public int ItemLevel = 1;
        [HideInInspector] public Sprite ItemIcon;
        /// <summary>
        /// Together with Rarity.Set, makes BiasPoints return 2 once the player owns any item from
        /// BelongingSet.
        /// </summary>
        [HideInInspector] public bool IsPredefined;
        [HideInInspector] public Rarity Rarity;
        /// <summary>
        /// BiasPoints looks up its SetName in the player's inventory for predefined set items.
        /// </summary>
        [HideInInspector] public SO_SetDefinition BelongingSet;
        [HideInInspector] public int AllowedBonusAffixes;
        /// <summary>
        /// When false, BiasPoints stops before summing proficiency levels, so only the earlier
        /// set-related cases can give a non-zero score.
        /// </summary>
        [HideInInspector] public bool ProficiencyRelevant;
        
        
        // BASE STATS
        [HideInInspector] public S_StatRange[] BaseStats;
        // NONE PROFICIENT BASE STATS
        [HideInInspector] public S_StatRange[] NotProficientBaseStats;
        /// <summary>
        /// Stat ranges for the proficient tier. The neighbouring arrays hold the other tiers, and
        /// ConsoleDescription prints each one as its own section.
        /// </summary>
        [HideInInspector] public S_StatRange[] ProficientBaseStats;
        [HideInInspector] public S_StatRange[] HighlyProficientBaseStats;

        // BASE ATTRIBUTES
        [HideInInspector] public S_BaseStatRange[] BaseAttributes;
        // NONE PROFICIENT BASE ATTRIBUTES
        [HideInInspector] public S_BaseStatRange[] NotProficientBaseAttributes;
        [HideInInspector] public S_BaseStatRange[] ProficientBaseAttributes;
        [HideInInspector] public S_BaseStatRange[] HighlyProficientBaseAttributes;

        // ENCHANTED STATS
        [HideInInspector] public S_StatRange[] EnchantedStats;
        
        // UNIQUE SKILL
        [HideInInspector] public SO_SkillConfig UniqueSkill;

        // UNIQUE VARIANT
        [HideInInspector] public SO_ItemBaseDefinition[] UniqueVariants;
        
        // POSSIBLE SET ITEMS
        [HideInInspector] public SO_ItemBaseDefinition[] SetVariants;

        // SUB VARIANTS
        [HideInInspector] public SO_ItemBaseDefinition[] Subvariants;

        // ITEM PREFAB
        [HideInInspector] public GameObject ItemPrefab;
        
        /// <summary>
        /// Empty hook that subclasses override, calling base first. Unity calls it when the asset
        /// is loaded or a value changes in the editor.
        /// </summary>
        protected virtual void OnValidate()
        {
        }

        /// <summary>
        /// Returns either this definition or one of its non-null subvariants, picked by
        /// GetRandomItem. Without subvariants it returns this directly.
        /// </summary>
        public SO_ItemBaseDefinition GetVariant()
        {
            if (Subvariants != null && Subvariants.Length > 0)
            {
                List<SO_ItemBaseDefinition> variants = new List<SO_ItemBaseDefinition>();

                for (var i = 0; i < Subvariants.Length; i++)
                {
                    // Null slots are skipped, so an empty entry in the asset is never returned.
                    if (Subvariants[i] != null)
                    {
                        variants.Add(Subvariants[i]);
                    }
                }

                // Adding this keeps the base definition among the candidates; with two non-null
                // subvariants the pick is made among three entries.
                variants.Add(this);
                
                return variants.GetRandomItem();
            }

            return this;
        }

        /// <summary>
        /// Tries its cases in a fixed order and returns at the first that applies: 0 for generic
        /// and currency items, 2 for predefined set items from a set the player already holds, the
        /// largest positive set-variant score, 0 when not proficiency relevant, and otherwise the
        /// sum of the matching proficiency levels.
        /// </summary>
        public int BiasPoints(S_ProficiencyBase[] proficiencies)
        {
            if (ItemType == ItemType.Generic || ItemType == ItemType.Currency)
            {
                return 0;
            }
            
            // If we have set items already dropped, we want to favor more of them
            if (IsPredefined && Rarity == Rarity.Set && S_Player_Character.instance != null && S_Player_Character.instance.Inventory.CountItemsFromSet(BelongingSet.SetName) > 0)
            {
                // Reached only when a player instance exists and its inventory counts at least one
                // item from this set. The score ignores proficiencies.
                return 2;
            }
            
            // If the item has set variants  and it has proper child ones, we need to calculate the biases from those instead
            if (S_ItemGenerator.CanSpawnSetVariants(this))
            {
                // Each set variant is scored recursively with the same proficiencies and the
                // maximum is kept; for example, variant scores 0, 3 and 1 give 3.
                int biggestBias = 0;
                var setVariants = S_ItemGenerator.GetAvailableSetVariants(this);
                for (var i = 0; i < setVariants.Count; i++)
                {
                    biggestBias = Mathf.Max(biggestBias, setVariants[i].BiasPoints(proficiencies));
                }

                // If every variant scores 0, the method falls through and scores the item on its
                // own proficiency fit.
                if (biggestBias > 0)
                {
                    return biggestBias;
                }
            }

            // Only items relevant to proficiency further down this chain
            if (!ProficiencyRelevant)
            {
                return 0;
            }
            
            int bias = 0;
            // Each entry is matched by its runtime type. It adds its level, cast to int, only when
            // this definition is the matching subclass and kind; entries of any other type add
            // nothing.
            for (int i = 0; i < proficiencies.Length; i++)
            {
                if( proficiencies[i] is S_ProficiencyArmor)
                {
                    S_ProficiencyArmor armorProf = proficiencies[i] as S_ProficiencyArmor;
                    // Armor proficiencies count only for protection definitions with the same
                    // ArmorType.
                    if (this is SO_ProtectionBaseDefinition && (this as SO_ProtectionBaseDefinition).ArmorType == armorProf.ArmorType)
                    {
                        bias += (int) armorProf.Proficiency;
                    }
                }
                else if (proficiencies[i] is S_ProficiencyWeapon)
                {
                    S_ProficiencyWeapon weaponProf = proficiencies[i] as S_ProficiencyWeapon;
                    // Matching goes through FitsIntoProficiency, which also checks handedness for
                    // the sword, axe and mace proficiencies.
                    if (this is SO_WeaponBaseDefinition && (this as SO_WeaponBaseDefinition).FitsIntoProficiency(weaponProf.WeaponType))
                    {
                        bias += (int) weaponProf.Proficiency;
                    }
                }
                else if (proficiencies[i] is S_ProficiencyOffHand)
                {
                    S_ProficiencyOffHand weaponProf = proficiencies[i] as S_ProficiencyOffHand;
                    // Weapon definitions derive from the holdable definition, so a weapon whose
                    // HoldableType equals this proficiency's type also scores here.
                    if (this is SO_HoldableBaseDefinition && (this as SO_HoldableBaseDefinition).HoldableType == weaponProf.HoldableType)
                    {
                        bias += (int) weaponProf.Proficiency;
                    }
                }
            }
            
            // Example: a proficiency-relevant one-handed sword, with a Sword1H proficiency whose
            // level casts to 2 and an armor proficiency that does not match, returns 2.
            return bias;
        }

        /// <summary>
        /// Builds a multi-line text of the definition. It adds each section only when its data is
        /// present and ends with the predefined flag.
        /// </summary>
        public string ConsoleDescription()
        {
            string description = "";

            description += "Name: " + ItemNameTerm.GetTranslation() + "\n";
            
            description += "Level: " + ItemLevel.ToString() + "\n";
            
            description += "Type: " + ItemType.ToString() + "\n";
            
            // The subtype casts below rely on ItemType matching the concrete subclass, which the
            // subclasses' Reset and OnValidate set.
            if (ItemType == ItemType.Holdable)
            {
                var holdableType = (this as SO_HoldableBaseDefinition).HoldableType;
                description += "Holdable Type: " + holdableType.ToString() + "\n";
                // Only these two holdable kinds are cast to the weapon definition to read and
                // print WeaponType.
                if (holdableType == HoldableType.OneHandedWeapon ||
                    holdableType == HoldableType.TwoHandedWeapon)
                {
                    var weaponType = (this as SO_WeaponBaseDefinition).WeaponType;
                    description += "Weapon Type: " + weaponType.ToString() + "\n";
                }
            }
            else if (ItemType == ItemType.Wearable)
            {
                var wearableType = (this as SO_WearableBaseDefinition).WearableType;
                description += "Wearable Type: " + wearableType.ToString() + "\n";
                // Armor type is read from the protection definition for the four listed wearable
                // kinds; other wearables show only their wearable type.
                if (wearableType == WearableType.Armor ||
                    wearableType == WearableType.Helmet ||
                    wearableType == WearableType.Gloves ||
                    wearableType == WearableType.Boots)
                {
                    var armorType = (this as SO_ProtectionBaseDefinition).ArmorType;
                    description += "Armor Type: " + armorType.ToString() + "\n";
                }
            }

            // Every stat and attribute section below uses the same layout: a header, then one line
            // per entry with its type, then the minimum and maximum joined by " - " and formatted
            // through FormatDecimalValue.
            if (BaseStats != null && BaseStats.Length > 0)
            {
                description += "\nBase stats:\n";
                for (int i = 0; i < BaseStats.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", BaseStats[i].Type,
                        BaseStats[i].MinValue.FormatDecimalValue(), BaseStats[i].MaxValue.FormatDecimalValue());
                }
            }

            if (BaseAttributes != null && BaseAttributes.Length > 0)
            {
                description += "\nBase attributes:\n";
                for (int i = 0; i < BaseAttributes.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", BaseAttributes[i].Type,
                        BaseAttributes[i].MinValue.FormatDecimalValue(), BaseAttributes[i].MaxValue.FormatDecimalValue());
                }
            }

            if (NotProficientBaseStats != null && NotProficientBaseStats.Length > 0)
            {
                description += "\nNon Proficient Base stats:\n";
                for (int i = 0; i < NotProficientBaseStats.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", NotProficientBaseStats[i].Type,
                        NotProficientBaseStats[i].MinValue.FormatDecimalValue(), NotProficientBaseStats[i].MaxValue.FormatDecimalValue());
                }
            }
            
            if (NotProficientBaseAttributes != null && NotProficientBaseAttributes.Length > 0)
            {
                description += "\nNon Proficient Base attributes:\n";
                for (int i = 0; i < NotProficientBaseAttributes.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", NotProficientBaseAttributes[i].Type,
                        NotProficientBaseAttributes[i].MinValue.FormatDecimalValue(), NotProficientBaseAttributes[i].MaxValue.FormatDecimalValue());
                }
            }
            
            if (ProficientBaseStats != null && ProficientBaseStats.Length > 0)
            {
                description += "\nProficient Base stats:\n";
                for (int i = 0; i < ProficientBaseStats.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", ProficientBaseStats[i].Type,
                        ProficientBaseStats[i].MinValue.FormatDecimalValue(), ProficientBaseStats[i].MaxValue.FormatDecimalValue());
                }
            }
            
            if (ProficientBaseAttributes != null && ProficientBaseAttributes.Length > 0)
            {
                description += "\nProficient Base attributes:\n";
                for (int i = 0; i < ProficientBaseAttributes.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", ProficientBaseAttributes[i].Type,
                        ProficientBaseAttributes[i].MinValue.FormatDecimalValue(), ProficientBaseAttributes[i].MaxValue.FormatDecimalValue());
                }
            }
            
            if (HighlyProficientBaseStats != null && HighlyProficientBaseStats.Length > 0)
            {
                description += "\nHighly Proficient Base stats:\n";
                for (int i = 0; i < HighlyProficientBaseStats.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", HighlyProficientBaseStats[i].Type,
                        HighlyProficientBaseStats[i].MinValue.FormatDecimalValue(), HighlyProficientBaseStats[i].MaxValue.FormatDecimalValue());
                }
            }
            
            if (HighlyProficientBaseAttributes != null && HighlyProficientBaseAttributes.Length > 0)
            {
                description += "\nHighly Proficient Base attributes:\n";
                for (int i = 0; i < HighlyProficientBaseAttributes.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", HighlyProficientBaseAttributes[i].Type,
                        HighlyProficientBaseAttributes[i].MinValue.FormatDecimalValue(), HighlyProficientBaseAttributes[i].MaxValue.FormatDecimalValue());
                }
            }
            
            if (EnchantedStats != null && EnchantedStats.Length > 0)
            {
                description += "\nEnchanted stats:\n";
                for (int i = 0; i < EnchantedStats.Length; i++)
                {
                    description += string.Format("{0} {1} - {2}\n", EnchantedStats[i].Type,
                        EnchantedStats[i].MinValue.FormatDecimalValue(), EnchantedStats[i].MaxValue.FormatDecimalValue());
                }
            }

            // The as cast gives null for non-weapons, so the damage section appears only for
            // weapon definitions with at least one range.
            var weapon = this as SO_WeaponBaseDefinition;
            if (weapon != null && weapon.DamageRanges != null && weapon.DamageRanges.Length > 0)
            {
                description += "\nDamage ranges:\n";
                for (int i = 0; i < weapon.DamageRanges.Length; i++)
                {
                    description += string.Format("{0} {1}\n", weapon.DamageRanges[i].Type, weapon.DamageRanges[i].ToString());
                }
            }

            // Variant sections list the translated names of the referenced definitions.
            if (UniqueVariants != null && UniqueVariants.Length > 0)
            {
                description += "\nUnique Variants:\n";
                for (int i = 0; i < UniqueVariants.Length; i++)
                {
                    description += UniqueVariants[i].ItemNameTerm.GetTranslation() + "\n";
                }
            }
            
            if (SetVariants != null && SetVariants.Length > 0)
            {
                description += "\nSet Variants:\n";
                for (int i = 0; i < SetVariants.Length; i++)
                {
                    description += SetVariants[i].ItemNameTerm.GetTranslation() + "\n";
                }
            }
            
            if (Subvariants != null && Subvariants.Length > 0)
            {
                description += "\nSubvariants:\n";
                for (int i = 0; i < Subvariants.Length; i++)
                {
                    description += Subvariants[i].ItemNameTerm.GetTranslation() + "\n";
                }
            }

            if (ItemPrefab != null)
            {
                description += "\nPrefab:\n";
                description += ItemPrefab.name + "\n";
            }

            description += IsPredefined ? "Predefined" : "Not Predefined";
            description += "\n";
            return description;
        }
    }
}
