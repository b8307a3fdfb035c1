/*
 * Models one item as a set of fields filled once from a definition and then changed by affix,
 * enchantment, shop and corruption calls. The obsolete constructor reads the owner's proficiency
 * arrays first, then uses them to choose which stat, attribute and damage tables to copy.
 * SetRarity, AddPrefix and AddSuffix, AddAffix, AddShopAffix and AddCorruption then append to the
 * stat arrays by building a new array on each call. Queries such as ContributesToStat, Compare,
 * FinalItemName and GetSlot read these arrays and the shared subtype and typeDescriptor fields.
 * Those two uints mean different things depending on itemType, so every getter that casts them
 * assumes the matching kind of item.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Skills;
using CyroRia.Stats;
using UnityEngine;
using static CyroRia.Stats.StatsExtensions;
using Random = UnityEngine.Random;

namespace CyroRia.Inventory
{
    [Serializable]
    public class S_InventoryItem : IReward
    {
        /// <summary>
        /// Read by FinalItemName to choose a naming scheme. Only Rare makes SetRarity draw random
        /// prefix and suffix terms.
        /// </summary>
        private Rarity rarity;

        /// <summary>
        /// Localization term for the base name. It is translated in FinalItemName and is also the
        /// only key ComesFromWeaponBases matches on.
        /// </summary>
        private string itemNameTerm;

        /// <summary>
        /// Returned untranslated by ItemDescription.
        /// </summary>
        private string itemDescriptionTerm;

        /// <summary>
        /// Holds a set name, or stays null when the definition has no set. IsSetItem treats null
        /// and empty alike as "no set".
        /// </summary>
        private string belongingSet;

        /// <summary>
        /// Decides how subtype and typeDescriptor are read, and which branch GetSlot and
        /// GetPlayersProficiency take.
        /// </summary>
        private ItemType itemType;

        //only appliccable for missile weapon types
        private MissileType missileType;

        // Weaponry only.
        private SwingType swingType;

        /// <summary>
        /// Copied from weapon definitions only. For other items it keeps its default value.
        /// </summary>
        private AttackAvailability attackAvailability;

        /// <summary>
        /// Stores an enum value cast through byte by the constructor: CurrencyType, ConsumableType,
        /// QuestItemType, HoldableType or WearableType, depending on itemType. Getters such as
        /// HoldableType cast it back without checking itemType.
        /// </summary>
        private uint subtype;

        /// <summary>
        /// Holds the coin amount for currency, the WeaponType for one- and two-handed weapons, and
        /// the ArmorType for protection wearables. Any other item leaves it at 0.
        /// </summary>
        private uint typeDescriptor;

        /// <summary>
        /// Only assigned for one- and two-handed weapons, so it is null for everything else. Clone
        /// copies each range into a new array.
        /// </summary>
        private S_DamageRange[] damageRanges;

        /// <summary>
        /// Base attribute contributions chosen by proficiency. They are stored through
        /// SetBaseAttributes, which ignores null.
        /// </summary>
        private S_BaseStat[] itemAttributes;

        /// <summary>
        /// Base stats after rounding. They are stored through SetBaseStats and stay null when the
        /// definition supplies none, as with currency and quest items.
        /// </summary>
        private S_Stat[] itemStats;

        /// <summary>
        /// Affix and enchant stats. The constructor sets it to an empty array at least, and
        /// AddAffix, AddEnchantedStat and CoinWorth all need it non-null.
        /// </summary>
        private S_Stat[] enchantedStats;

        /// <summary>
        /// Stats added through AddShopAffix or AddShopStat. Both of those start from an empty array
        /// when this is null.
        /// </summary>
        private S_Stat[] shopStats;

        /// <summary>
        /// Negative corruption stats. ContributesToStat and ContributesToSkill do not scan them,
        /// and CleanseItem clears them.
        /// </summary>
        private S_Stat[] corruptionDetriments;

        /// <summary>
        /// Positive corruption stats. Unlike the detriments, ContributesToStat and
        /// ContributesToSkill count these as contributions.
        /// </summary>
        private S_Stat[] corruptionPositiveStats;

        /// <summary>
        /// Base-stat affixes from SO_ItemBaseStatsTable entries land here rather than in
        /// enchantedStats. The constructor starts it empty so AddAffix can copy it into a list.
        /// </summary>
        private S_BaseStat[] enchantedBaseStats;

        /// <summary>
        /// Chooses the value-range tier in AddAffix and AddShopAffix, is added into CoinWorth, and
        /// must match in Compare.
        /// </summary>
        private uint itemLevel;

        /// <summary>
        /// Set only by AddPrefix. It is consulted only when naming Magic items.
        /// </summary>
        private bool hasPrefix;

        /// <summary>
        /// Set only by AddSuffix. It is consulted only when naming Magic items.
        /// </summary>
        private bool hasSuffix;

        /// <summary>
        /// Localization term. It comes from an affix name, a "SkillName_" term, or the rare-suffix
        /// generator.
        /// </summary>
        private string suffixString;

        /// <summary>
        /// Localization term, filled the same three ways as suffixString but from the prefix side.
        /// </summary>
        private string prefixString;
        
        private AttackSpeedType attackSpeed;

        /// <summary>
        /// Defaults to 100 and is overwritten only by weapon and off-hand definitions.
        /// </summary>
        private float movespeedWhileActive = 100.0f;

        /// <summary>
        /// Copied from weapon definitions only; otherwise 0.
        /// </summary>
        private float attackRange;

        /// <summary>
        /// Copied from weapon definitions only; otherwise 0.
        /// </summary>
        private float areaOfEffect;

        /// <summary>
        /// Copied from weapon definitions only; otherwise 0.
        /// </summary>
        private float attackKnockback;

        #region Proficiencies

        /// <summary>
        /// Owner's armor proficiencies, read by the constructor's lookups. Clone shares this
        /// reference instead of copying the array.
        /// </summary>
        private S_ProficiencyArmor[] _ownerArmorProficiencies;

        /// <summary>
        /// Owner's off-hand proficiencies, matched by HoldableType in the off-hand lookups.
        /// </summary>
        private S_ProficiencyOffHand[] _ownerOffHandProficiencies;

        /// <summary>
        /// Owner's weapon proficiencies, matched through the definition's FitsIntoProficiency in
        /// the weapon lookups.
        /// </summary>
        private S_ProficiencyWeapon[] _ownerWeaponProficiencies;

        #endregion

        /// <summary>
        /// Adds the translated "Corrupted" word in front of FinalItemName. It is toggled only by
        /// CorruptItem and CleanseItem.
        /// </summary>
        private bool _isCorrupted;

        /// <summary>
        /// Copied from the definition's UniqueSkill when present; otherwise it keeps the enum
        /// default.
        /// </summary>
        private SkillType _uniqueSkill;

        /// <summary>
        /// Leaves every array field null, so methods that read Length on those arrays need them
        /// assigned first, as Clone does.
        /// </summary>
        public S_InventoryItem()
        {
        }

        /// <summary>
        /// Returns true if the stat is contributed to by this item.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool ContributesToStat(StatType type)
        {
            // None of these four loops checks for null, so itemStats, enchantedStats, shopStats
            // and corruptionPositiveStats must all be assigned. The scan stops at the first stat
            // whose Type matches.
            for (int i = 0; i < itemStats.Length; i++)
            {
                if (itemStats[i].Type == type) return true;
            }

            for (int i = 0; i < enchantedStats.Length; i++)
            {
                if (enchantedStats[i].Type == type) return true;
            }

            for (int i = 0; i < shopStats.Length; i++)
            {
                if (shopStats[i].Type == type) return true;
            }

            for (int i = 0; i < corruptionPositiveStats.Length; i++)
            {
                if (corruptionPositiveStats[i].Type == type) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the base stat is contributed to by this item.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool ContributesToBaseStat(BaseStatType type)
        {
            // Unlike ContributesToStat, both arrays here are null-checked, so a missing array
            // simply contributes nothing.
            if (itemAttributes != null)
            {
                for (int i = 0; i < itemAttributes.Length; i++)
                {
                    if (itemAttributes[i].Type == type) return true;
                }
            }

            if (enchantedBaseStats != null)
            {
                for (int i = 0; i < enchantedBaseStats.Length; i++)
                {
                    if (enchantedBaseStats[i].Type == type) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the skill is contributed to by this item.
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public bool ContributesToSkill(S_SkillInstance skill)
        {
            // A null skill can never match, so it returns false before any array is touched.
            if (skill == null) return false;

            // Merges the four positive stat sources into one list. Building the list or calling
            // AddRange on a null array throws.
            List<S_Stat> stats = new List<S_Stat>(itemStats);
            stats.AddRange(enchantedStats);
            stats.AddRange(shopStats);
            stats.AddRange(corruptionPositiveStats);

            for (int i = 0; i < stats.Count; i++)
            {
                // An AllSkills stat matches any skill. A SkillGroup or SpecificSkill stat matches
                // only when its Specifier equals the skill's group or type cast to int. For
                // example, Specifier 3 matches a skill whose SkillGroup casts to 3.
                if (stats[i].Type == StatType.AllSkills) return true;
                if (stats[i].Type == StatType.SkillGroup && (int)skill.SkillGroup == stats[i].Specifier)
                    return true;
                if (stats[i].Type == StatType.SpecificSkill && (int)skill.SkillType == stats[i].Specifier)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Produces a clone of the calling object.
        /// </summary>
        /// <returns></returns>
        public S_InventoryItem Clone()
        {
            // Value fields and strings are assigned directly, and the three proficiency arrays are
            // shared by reference. Damage ranges and stat arrays are rebuilt below, each only when
            // the source is non-null.
            S_InventoryItem newItem = new S_InventoryItem();

            newItem.rarity = rarity;
            newItem.itemNameTerm = itemNameTerm;
            newItem.itemDescriptionTerm = itemDescriptionTerm;
            newItem.belongingSet = belongingSet;
            newItem.itemType = itemType;
            newItem.missileType = missileType;
            newItem.swingType = swingType;
            newItem.attackAvailability = attackAvailability;
            newItem.subtype = subtype;
            newItem.typeDescriptor = typeDescriptor;
            newItem.itemLevel = itemLevel;
            newItem.hasPrefix = hasPrefix;
            newItem.hasSuffix = hasSuffix;
            newItem.suffixString = suffixString;
            newItem.prefixString = prefixString;
            newItem.attackSpeed = attackSpeed;
            newItem.movespeedWhileActive = movespeedWhileActive;
            newItem.attackRange = attackRange;
            newItem.areaOfEffect = areaOfEffect;
            newItem.attackKnockback = attackKnockback;
            newItem._ownerArmorProficiencies = _ownerArmorProficiencies;
            newItem._ownerOffHandProficiencies = _ownerOffHandProficiencies;
            newItem._ownerWeaponProficiencies = _ownerWeaponProficiencies;
            newItem._isCorrupted = _isCorrupted;
            newItem._uniqueSkill = _uniqueSkill;

            // A null source array leaves the clone's field null too, keeping the same null state
            // as the original.
            if (damageRanges != null)
            {
                S_DamageRange[] newDamageRanges = new S_DamageRange[damageRanges.Length];

                for (int i = 0; i < damageRanges.Length; i++)
                {
                    // Each range is copied through its own Clone, so the new array holds separate
                    // range objects.
                    newDamageRanges[i] = damageRanges[i].Clone();
                }

                newItem.damageRanges = newDamageRanges;
            }

            if (itemStats != null)
            {
                newItem.itemStats = itemStats.CloneStats<S_Stat>();
            }

            if (itemAttributes != null)
            {
                newItem.itemAttributes = itemAttributes.CloneStats<S_BaseStat>();
            }

            if (enchantedStats != null)
            {
                newItem.enchantedStats = enchantedStats.CloneStats<S_Stat>();
            }

            if (shopStats != null)
            {
                newItem.shopStats = shopStats.CloneStats<S_Stat>();
            }

            if (enchantedBaseStats != null)
            {
                newItem.enchantedBaseStats = enchantedBaseStats.CloneStats<S_BaseStat>();
            }

            if (corruptionDetriments != null)
            {
                newItem.corruptionDetriments = corruptionDetriments.CloneStats<S_Stat>();
            }

            if (corruptionPositiveStats != null)
            {
                newItem.corruptionPositiveStats = corruptionPositiveStats.CloneStats<S_Stat>();
            }

            return newItem;
        }

        /// <summary>
        /// Compares the name, stats and attributes of the calling object with the specified item.  Returns true if a match is found.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Compare(S_InventoryItem item)
        {
            // A null item never matches. Names are compared after translation, so equal base terms
            // with different affixes or corruption state do not match.
            if (item == null) return false;
            if (FinalItemName != item.FinalItemName)
            {
                return false;
            }

            if (itemType != item.itemType) return false;
            // Only type and level are compared among the scalar fields. Rarity, subtype and
            // typeDescriptor are not checked.
            if (itemLevel != item.itemLevel) return false;
            //Can extend this comparison by other values later.
            if (itemStats != null)
            {
                // The other item only needs at least as many stats, so extra trailing entries on
                // it are ignored and the check is not symmetric. If this item has 2 stats and the
                // other has 3 with the same first two, the result is true; swapped, it is false.
                if (item.itemStats == null || item.itemStats.Length < itemStats.Length) return false;
                for (int i = 0; i < itemStats.Length; i++)
                {
                    S_Stat baseStat = itemStats[i];
                    S_Stat otherBaseStat = item.itemStats[i];
                    // Entries are matched by index, so the same stats in a different order fail.
                    // Amounts are compared for exact equality.
                    if (baseStat.Type != otherBaseStat.Type || baseStat.Amount != otherBaseStat.Amount) return false;
                }
            }

            // Attributes follow the same prefix-length rule as the stats above. When this item's
            // array is null, nothing is required of the other item.
            if (itemAttributes != null)
            {
                if (item.itemAttributes == null || item.itemAttributes.Length < itemAttributes.Length) return false;
                for (int i = 0; i < itemAttributes.Length; i++)
                {
                    S_BaseStat attribute = itemAttributes[i];
                    S_BaseStat otherAttribute = item.itemAttributes[i];
                    if (attribute.Type != otherAttribute.Type || attribute.Amount != otherAttribute.Amount) return false;
                }
            }

            // Enchanted stats are the last array checked. Shop, corruption and enchanted base
            // stats do not take part in the comparison.
            if (enchantedStats != null)
            {
                if (item.enchantedStats == null || item.enchantedStats.Length < enchantedStats.Length) return false;
                for (int i = 0; i < enchantedStats.Length; i++)
                {
                    S_Stat enchantedStat = enchantedStats[i];
                    S_Stat otherEnchantedStat = item.enchantedStats[i];
                    if (enchantedStat.Type != otherEnchantedStat.Type || enchantedStat.Amount != otherEnchantedStat.Amount)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Don't use this. Use generation instead.
        /// </summary>
        /// <param name="itemDefinition"></param>
        [Obsolete(
            "You should never use this as it will not link item prefabs and icons from configs to S_InventoryItems. Use S_ItemGenerator.GenerateItem(config) instead.")]
        public S_InventoryItem(SO_ItemBaseDefinition itemDefinition, S_Player_Character player)
        {
            // player is tested through its bool conversion. Without a player the three arrays stay
            // null, so stat and attribute lookups fall back to NotProficient tables and damage
            // ranges stay unscaled.
            _ownerArmorProficiencies = player ? player.ArmorProficiencies : null;
            _ownerOffHandProficiencies = player ? player.OffHandProficiencies : null;
            _ownerWeaponProficiencies = player ? player.WeaponProficiencies : null;
            // Starts as Normal. SetRarity further down overrides it only for predefined
            // definitions and currency.
            rarity = Rarity.Normal;

            itemNameTerm = itemDefinition.ItemNameTerm;
            itemDescriptionTerm = itemDefinition.ItemDescriptionTerm;

            if (itemDefinition.BelongingSet != null)
            {
                belongingSet = itemDefinition.BelongingSet.SetName;
            }

            ItemType type = itemDefinition.ItemType;
            // ItemLevel is cast to uint, so a negative level would wrap to a very large value.
            itemLevel = (uint)itemDefinition.ItemLevel;
            // These stay null unless a branch below fills them, and SetBaseStats and
            // SetBaseAttributes then leave the fields untouched.
            S_Stat[] baseStats = null; //not used for currency.
            S_BaseStat[] baseAttributes = null; //not used for currency.
            itemType = type;

            // Each case checks the definition's concrete type before reading type-specific data. A
            // mismatched definition type leaves subtype, typeDescriptor and the stats at their
            // defaults.
            switch (type)
            {
                case ItemType.Currency:
                    if (itemDefinition is SO_CurrencyBaseDefinition curDef)
                    {
                        // The byte cast keeps only the low eight bits of the enum value.
                        subtype = (byte)curDef.CurrencyType;
                        // The coin amount is kept in typeDescriptor and read back by
                        // CurrencyAmount as an int.
                        typeDescriptor = (uint)curDef.Amount;
                    }
                    break;
                case ItemType.Consumable:
                    if (itemDefinition is SO_ConsumableBaseDefinition consDef)
                    {
                        subtype = (byte)consDef.ConsumableType;
                        baseStats = consDef.BaseStats.GetValues();
                        baseAttributes = consDef.BaseAttributes.GetValues();
                    }
                    break;
                case ItemType.QuestItem:
                    if (itemDefinition is SO_QuestItemDefinition questDef)
                    {
                        subtype = (byte)questDef.QuestItemType;
                    }
                    break;
                case ItemType.Holdable:
                    if (itemDefinition is SO_HoldableBaseDefinition holdableBaseDefinition)
                    {
                        // General base stats are taken first. Off-hand and weapon subtypes replace
                        // them with the proficiency-dependent table below.
                        baseStats = holdableBaseDefinition.BaseStats.GetValues();
                        HoldableType holdableType = holdableBaseDefinition.HoldableType;
                        subtype = (byte)holdableType;
                        switch (holdableType)
                        {
                            case HoldableType.Shield:
                            case HoldableType.MagicOffhand:
                                if (itemDefinition is SO_OffHandBaseDefinition offHandBaseDef)
                                {
                                    // These lookups depend on the owner proficiency arrays
                                    // assigned at the top of the constructor, so that assignment
                                    // must stay ahead of this switch.
                                    baseStats = GetBaseStatsByProficiency(offHandBaseDef);
                                    baseAttributes = GetBaseAttributesByProficiency(offHandBaseDef);
                                    movespeedWhileActive = offHandBaseDef.MovespeedWhileActive;
                                }

                                break;
                            case HoldableType.OneHandedWeapon:
                            case HoldableType.TwoHandedWeapon:
                                if (itemDefinition is SO_WeaponBaseDefinition weaponBaseDef)
                                {
                                    baseStats = GetBaseStatsByProficiency(weaponBaseDef);
                                    baseAttributes = GetBaseAttributesByProficiency(weaponBaseDef);
                                    WeaponType weaponType = weaponBaseDef.WeaponType;
                                    missileType = weaponBaseDef.MissileType;
                                    swingType = weaponBaseDef.SwingType;
                                    // Weapons store their WeaponType here, which
                                    // FitsIntoWeaponProficiency and FitsWeaponSpecifier later
                                    // read.
                                    typeDescriptor = (uint)weaponType;
                                    attackKnockback = weaponBaseDef.AttackKnockback;
                                    movespeedWhileActive = weaponBaseDef.MovespeedWhileActive;
                                    // Apart from the NotProficient case, this returns the
                                    // definition's own DamageRanges array, so damageRanges then
                                    // refers to that same array.
                                    S_DamageRange[] newRanges = GetDamageRangesByProficiency(weaponBaseDef);
                                    damageRanges = newRanges;
                                    attackSpeed = weaponBaseDef.AttackSpeed;
                                    attackRange = weaponBaseDef.AttackRange;
                                    areaOfEffect = weaponBaseDef.AreaOfEffect;
                                    attackAvailability = weaponBaseDef.AttackAvailability;
                                }

                                break;
                        }
                    }

                    break;
                case ItemType.Wearable:
                    {
                        if (itemDefinition is SO_WearableBaseDefinition wearableBaseDefinition)
                        {
                            // Every wearable gets the general base stats. Only the protection
                            // pieces listed below switch to proficiency tables.
                            baseStats = wearableBaseDefinition.BaseStats.GetValues();
                            WearableType wearableType = wearableBaseDefinition.WearableType;
                            subtype = (byte)wearableType;
                            // Necklace, Ring and any other wearable fall through this switch,
                            // keeping the general stats, no attributes and typeDescriptor 0.
                            switch (wearableType)
                            {
                                case WearableType.Helmet:
                                case WearableType.Armor:
                                case WearableType.Gloves:
                                case WearableType.Boots:
                                case WearableType.Cape:
                                    if (itemDefinition is SO_ProtectionBaseDefinition protBaseDefinition)
                                    {
                                        baseStats = GetBaseStatsByProficiency(protBaseDefinition);
                                        typeDescriptor = (uint)protBaseDefinition.ArmorType;
                                        baseAttributes = GetBaseAttributesByProficiency(protBaseDefinition);
                                    }

                                    break;
                            }
                        }

                        break;
                    }
                default:
                    itemType = type;
                    break;
            }

            // Only stats flagged ShouldBeRounded are rounded. Mathf.Round returns the even
            // neighbour at .5, so 2.5 becomes 2 and 3.5 becomes 4.
            if (baseStats != null)
            {
                //Round all item values only (unique & base items can have abstract values)
                for (int i = 0; i < baseStats.Length; i++)
                {
                    if (baseStats[i].ShouldBeRounded)
                    {
                        baseStats[i].Amount = Mathf.Round(baseStats[i].Amount);
                    }
                }
            }

            // Both setters ignore null, so items without base stats keep those fields null.
            SetBaseStats(baseStats);
            SetBaseAttributes(baseAttributes);

            // Enchanted stats get the same selective rounding. When the definition has none, an
            // empty array is stored, so enchantedStats is never null after this constructor.
            if (itemDefinition.EnchantedStats != null)
            {
                //Round all item values only (unique & base items can have abstract values)
                S_Stat[] enchStats = itemDefinition.EnchantedStats.GetValues();
                for (int i = 0; i < enchStats.Length; i++)
                {
                    if (enchStats[i].ShouldBeRounded)
                    {
                        enchStats[i].Amount = Mathf.Round(enchStats[i].Amount);
                    }
                }

                SetEnchantedStats(enchStats);
            }
            else
            {
                SetEnchantedStats(Array.Empty<S_Stat>());
            }

            // An empty array here lets AddAffix copy enchantedBaseStats into a list without a null
            // check.
            SetEnchantedBaseStats(Array.Empty<S_BaseStat>());
            if (itemDefinition.IsPredefined ||
                itemDefinition.ItemType ==
                ItemType
                    .Currency) //Is Predefined covers LootGen items (which can gain affixes using Extensions), but in this case coins don't have an affix block.
            {
                // This runs after stats and level are stored, so a Rare roll hands
                // GetRandomRareSuffix an item that already carries its data.
                SetRarity(itemDefinition.Rarity);
            }

            if (itemDefinition.UniqueSkill != null)
            {
                _uniqueSkill = itemDefinition.UniqueSkill.SkillType;
            }

            // Shop and positive corruption stats start empty. corruptionDetriments stays null
            // until AddCorruption or CleanseItem sets it.
            shopStats = Array.Empty<S_Stat>();
            corruptionPositiveStats = Array.Empty<S_Stat>();
        }

        /// <summary>
        /// This method also calls generation methods for prefixes/suffixes. Don't use this unless you are bossgen.
        /// </summary>
        /// <param name="newRarity"></param>
        public void SetRarity(Rarity newRarity)
        {
            // Normal and Magic only set the field. Rare replaces both name terms with random
            // generator picks, so calling it again on a Rare item rerolls the name. hasPrefix and
            // hasSuffix are left unchanged.
            rarity = newRarity;
            if (newRarity == Rarity.Rare)
            {
                prefixString = S_ItemGenerator.GetRandomRarePrefix();
                suffixString = S_ItemGenerator.GetRandomRareSuffix(this);
            }
        }

        /// <summary>
        /// A null argument keeps the current itemStats. Otherwise the stored array comes from
        /// CloneStats rather than being the caller's array.
        /// </summary>
        public void SetBaseStats(S_Stat[] baseStats)
        {
            if (baseStats != null)
            {
                itemStats = baseStats.CloneStats<S_Stat>();
            }
        }

        /// <summary>
        /// Same null rule as SetBaseStats, applied to itemAttributes.
        /// </summary>
        public void SetBaseAttributes(S_BaseStat[] baseAttributes)
        {
            if (baseAttributes != null)
            {
                itemAttributes = baseAttributes.CloneStats<S_BaseStat>();
            }
        }

        /// <summary>
        /// I am deeply sorry for this.
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        public ProficiencyType GetPlayersProficiency(S_Player_Character player)
        {
            // Unlike the constructor's lookups, this reads the given player's current
            // proficiencies, so the answer can change after the item is built.
            if (itemType == ItemType.Wearable)
            {
                // Passes when subtype shares any of the low five bits (mask 31). For example,
                // subtype 4 passes and 32 does not. Armor entries then match on typeDescriptor
                // equal to the cast ArmorType.
                if ((subtype & 31) > 0)
                {
                    //First bit 1, 2, 4, 8, 16 other bits 0
                    foreach (var armorProficiency in player.ArmorProficiencies)
                    {
                        if ((uint)armorProficiency.ArmorType == typeDescriptor)
                            return armorProficiency.Proficiency;
                    }
                }
            }

            if (itemType == ItemType.Holdable)
            {
                // Mask 3 tests the two lowest bits. Because this test runs first, a subtype that
                // also matches mask 12 checks weapon proficiencies before off-hand ones.
                if ((subtype & 3) > 0)
                {
                    //One/Two Handed weapon
                    foreach (var weaponProficiency in player.WeaponProficiencies)
                    {
                        // The first weapon proficiency whose category fits this item's handedness
                        // and weapon type decides the result.
                        if (FitsIntoWeaponProficiency(weaponProficiency.WeaponType))
                            return weaponProficiency.Proficiency;
                    }
                }

                // Mask 12 tests the third and fourth bits. Matching then needs exact equality
                // between subtype and the proficiency's HoldableType.
                if ((subtype & 12) > 0)
                {
                    //Shield/Magic Offhand
                    foreach (var offHandProficiency in player.OffHandProficiencies)
                    {
                        if (subtype == (uint)offHandProficiency.HoldableType)
                            return offHandProficiency.Proficiency;
                    }
                }
            }

            // With no match this returns Proficient, while the constructor-time lookups fall back
            // to NotProficient in the same situation.
            return ProficiencyType.Proficient;
        }

        /// <summary>
        /// When proficiency is irrelevant, the plain BaseAttributes table is used. Otherwise the
        /// first owner entry with the same ArmorType picks a tier, and a missing owner or no
        /// matching entry yields the NotProficient table.
        /// </summary>
        public S_BaseStat[] GetBaseAttributesByProficiency(SO_ProtectionBaseDefinition protectionItemDefinition)
        {
            if (!protectionItemDefinition.ProficiencyRelevant)
                return protectionItemDefinition.BaseAttributes.GetValues();
            if (_ownerArmorProficiencies is not null)
            {
                foreach (var proficiency in _ownerArmorProficiencies)
                {
                    if (proficiency.ArmorType == protectionItemDefinition.ArmorType)
                    {
                        switch (proficiency.Proficiency)
                        {
                            case(ProficiencyType.NotProficient):
                                return protectionItemDefinition.NotProficientBaseAttributes.GetValues();
                            case(ProficiencyType.Proficient):
                                return protectionItemDefinition.ProficientBaseAttributes.GetValues();
                            case(ProficiencyType.HighlyProficient):
                                return protectionItemDefinition.HighlyProficientBaseAttributes.GetValues();
                            default:
                                return protectionItemDefinition.NotProficientBaseAttributes.GetValues();
                        }
                    }
                }
            }
            return protectionItemDefinition.NotProficientBaseAttributes.GetValues();
        }

        

        /// <summary>
        /// Same tier selection as the armor overload, but entries match on the off-hand's
        /// HoldableType.
        /// </summary>
        public S_BaseStat[] GetBaseAttributesByProficiency(SO_OffHandBaseDefinition offHandItemDefinition)
        {
            if (!offHandItemDefinition.ProficiencyRelevant)
                return offHandItemDefinition.BaseAttributes.GetValues();
            if (_ownerOffHandProficiencies is not null)
            {
                foreach (var proficiency in _ownerOffHandProficiencies)
                {
                    if (proficiency.HoldableType == offHandItemDefinition.HoldableType)
                    {
                        switch (proficiency.Proficiency)
                        {
                            case(ProficiencyType.NotProficient):
                                return offHandItemDefinition.NotProficientBaseAttributes.GetValues();
                            case(ProficiencyType.Proficient):
                                return offHandItemDefinition.ProficientBaseAttributes.GetValues();
                            case(ProficiencyType.HighlyProficient):
                                return offHandItemDefinition.HighlyProficientBaseAttributes.GetValues();
                            default:
                                return offHandItemDefinition.NotProficientBaseAttributes.GetValues();
                        }
                    }
                }
            }
            return offHandItemDefinition.NotProficientBaseAttributes.GetValues();
        }

        

        /// <summary>
        /// Same tier selection, with matching delegated to the definition's FitsIntoProficiency for
        /// each owner weapon proficiency.
        /// </summary>
        public S_BaseStat[] GetBaseAttributesByProficiency(SO_WeaponBaseDefinition weaponItemDefinition)
        {
            if (!weaponItemDefinition.ProficiencyRelevant)
                return weaponItemDefinition.BaseAttributes.GetValues();
            if (_ownerWeaponProficiencies is not null)
            {
                foreach (var proficiency in _ownerWeaponProficiencies)
                {
                    if (weaponItemDefinition.FitsIntoProficiency(proficiency.WeaponType))
                    {
                        switch (proficiency.Proficiency)
                        {
                            case(ProficiencyType.NotProficient):
                                return weaponItemDefinition.NotProficientBaseAttributes.GetValues();
                            case(ProficiencyType.Proficient):
                                return weaponItemDefinition.ProficientBaseAttributes.GetValues();
                            case(ProficiencyType.HighlyProficient):
                                return weaponItemDefinition.HighlyProficientBaseAttributes.GetValues();
                            default:
                                return weaponItemDefinition.NotProficientBaseAttributes.GetValues();
                        }
                    }
                }
            }
            return weaponItemDefinition.NotProficientBaseAttributes.GetValues();
        }

        /// <summary>
        /// Stat counterpart of the armor attribute lookup. For example, a HighlyProficient entry
        /// for this ArmorType returns HighlyProficientBaseStats, while no owner array returns
        /// NotProficientBaseStats.
        /// </summary>
        public S_Stat[] GetBaseStatsByProficiency(SO_ProtectionBaseDefinition protectionItemDefinition)
        {
            if (!protectionItemDefinition.ProficiencyRelevant)
                return protectionItemDefinition.BaseStats.GetValues(); 
            if (_ownerArmorProficiencies is not null)
            {
                foreach (var proficiency in _ownerArmorProficiencies)
                {
                    if (proficiency.ArmorType == protectionItemDefinition.ArmorType)
                    {
                        switch (proficiency.Proficiency)
                        {
                            case(ProficiencyType.NotProficient):
                                return protectionItemDefinition.NotProficientBaseStats.GetValues();
                            case(ProficiencyType.Proficient):
                                return protectionItemDefinition.ProficientBaseStats.GetValues();
                            case(ProficiencyType.HighlyProficient):
                                return protectionItemDefinition.HighlyProficientBaseStats.GetValues();
                            default:
                                return protectionItemDefinition.NotProficientBaseStats.GetValues();
                        }
                    }
                }
            }
            return protectionItemDefinition.NotProficientBaseStats.GetValues();
        }

        

        /// <summary>
        /// Stat counterpart of the off-hand attribute lookup, again matching on HoldableType.
        /// </summary>
        public S_Stat[] GetBaseStatsByProficiency(SO_OffHandBaseDefinition offHandItemDefinition)
        {
            if (!offHandItemDefinition.ProficiencyRelevant)
                return offHandItemDefinition.BaseStats.GetValues(); 
            if (_ownerOffHandProficiencies is not null)
            {
                foreach (var proficiency in _ownerOffHandProficiencies)
                {
                    if (proficiency.HoldableType == offHandItemDefinition.HoldableType)
                    {
                        switch (proficiency.Proficiency)
                        {
                            case(ProficiencyType.NotProficient):
                                return offHandItemDefinition.NotProficientBaseStats.GetValues();
                            case(ProficiencyType.Proficient):
                                return offHandItemDefinition.ProficientBaseStats.GetValues();
                            case(ProficiencyType.HighlyProficient):
                                return offHandItemDefinition.HighlyProficientBaseStats.GetValues();
                            default:
                                return offHandItemDefinition.NotProficientBaseStats.GetValues();
                        }
                    }
                }
            }
            return offHandItemDefinition.NotProficientBaseStats.GetValues();
        }

        

        /// <summary>
        /// Stat counterpart of the weapon attribute lookup, using FitsIntoProficiency for matching.
        /// </summary>
        public S_Stat[] GetBaseStatsByProficiency(SO_WeaponBaseDefinition weaponItemDefinition)
        {
            if (!weaponItemDefinition.ProficiencyRelevant)
                return weaponItemDefinition.BaseStats.GetValues(); 
            if (_ownerWeaponProficiencies is not null)
            {
                foreach (var proficiency in _ownerWeaponProficiencies)
                {
                    if (weaponItemDefinition.FitsIntoProficiency(proficiency.WeaponType))
                    {
                        switch (proficiency.Proficiency)
                        {
                            case(ProficiencyType.NotProficient):
                                return weaponItemDefinition.NotProficientBaseStats.GetValues();
                            case(ProficiencyType.Proficient):
                                return weaponItemDefinition.ProficientBaseStats.GetValues();
                            case(ProficiencyType.HighlyProficient):
                                return weaponItemDefinition.HighlyProficientBaseStats.GetValues();
                            default:
                                return weaponItemDefinition.NotProficientBaseStats.GetValues();
                        }
                    }
                }
            }
            return weaponItemDefinition.NotProficientBaseStats.GetValues();
        }

        /// <summary>
        /// Ignores ProficiencyRelevant. Without an owner array or a matching entry, it returns the
        /// definition's own array unchanged.
        /// </summary>
        public S_DamageRange[] GetDamageRangesByProficiency(SO_WeaponBaseDefinition weaponItemDefinition)
        {
            if (_ownerWeaponProficiencies is not null)
            {
                foreach (var proficiency in _ownerWeaponProficiencies)
                {
                    if (weaponItemDefinition.FitsIntoProficiency(proficiency.WeaponType))
                    {
                        switch (proficiency.Proficiency)
                        {
                            //Reduced Damage
                            case(ProficiencyType.NotProficient):
                                // Builds a separate array so the definition's ranges stay
                                // unscaled. If the * operator scales both bounds, a 7–12 range
                                // becomes 4.2–7.2 and is rounded to 4–7.
                                S_DamageRange[] newDmgArray = new S_DamageRange[weaponItemDefinition.DamageRanges.Length];
                                for (int i = 0; i < weaponItemDefinition.DamageRanges.Length; i++)
                                {
                                    newDmgArray[i] = weaponItemDefinition.DamageRanges[i] * .6f;
                                    newDmgArray[i].MinValue = Mathf.Round(newDmgArray[i].MinValue);
                                    newDmgArray[i].MaxValue = Mathf.Round(newDmgArray[i].MaxValue);
                                }
                                return newDmgArray;
                            //Normal Damage
                            case(ProficiencyType.Proficient):
                                // Proficient and HighlyProficient both return the definition's
                                // array itself rather than a copy.
                                return weaponItemDefinition.DamageRanges;
                            //Normal Damage
                            case(ProficiencyType.HighlyProficient):
                                return weaponItemDefinition.DamageRanges;
                            default:
                                return weaponItemDefinition.DamageRanges;
                        }
                    }
                }
            }
            return weaponItemDefinition.DamageRanges;
        }

        /// <summary>
        /// Replaces all enchanted stats at once. A null argument leaves the existing array in
        /// place.
        /// </summary>
        public void SetEnchantedStats(S_Stat[] newStats)
        {
            if (newStats != null)
            {
                enchantedStats = newStats.CloneStats<S_Stat>();
            }
        }

        /// <summary>
        /// Replaces all enchanted base stats. A null argument is ignored.
        /// </summary>
        public void SetEnchantedBaseStats(S_BaseStat[] newBaseStats)
        {
            if (newBaseStats != null)
            {
                enchantedBaseStats = newBaseStats.CloneStats<S_BaseStat>();
            }
        }

        /// <summary>
        /// First uses the affix's name as the prefix term. If the rolled stat is a SpecificSkill,
        /// the term becomes "SkillName_" plus that skill's enum name. Base-stat tables return null,
        /// so their AffixName stays.
        /// </summary>
        public void AddPrefix(SO_ItemStatsTable affix)
        {
            hasPrefix = true;
            prefixString = affix.AffixName;
            S_Stat newSkillStat = AddAffix(affix);
            if (newSkillStat != null && newSkillStat.Type == StatType.SpecificSkill)
            {
                prefixString = $"SkillName_{((SkillType)newSkillStat.Specifier).ToString()}";
            }
        }

        /// <summary>
        /// Mirror of AddPrefix for the suffix term and flag.
        /// </summary>
        public void AddSuffix(SO_ItemStatsTable affix)
        {
            hasSuffix = true;
            suffixString = affix.AffixName;
            S_Stat newSkillStat = AddAffix(affix);
            if (newSkillStat != null && newSkillStat.Type == StatType.SpecificSkill)
            {
                suffixString = $"SkillName_{((SkillType)newSkillStat.Specifier).ToString()}";
            }
        }

        /// <summary>
        /// Appends one rolled affix to enchantedStats, or to enchantedBaseStats for base-stat
        /// tables. It returns the new S_Stat, or null for base stats. An empty ValueRanges array
        /// throws on the first index.
        /// </summary>
        public S_Stat AddAffix(SO_ItemStatsTable affix)
        {
            // --- Determine which value range is applicable.
            SO_ItemStatsTable.ValueRange rangeToUse = affix.ValueRanges[0];
            // Scans from the last range back and takes the first whose ItemLevelRequired is at
            // most itemLevel. With tiers 1, 10 and 20, item level 15 picks the middle tier. If
            // none qualify, index 0 stays.
            if (affix.ValueRanges.Length > 1)
            {
                for (int i = affix.ValueRanges.Length - 1; i >= 0; i--)
                {
                    if (affix.ValueRanges[i].ItemLevelRequired <= itemLevel)
                    {
                        rangeToUse = affix.ValueRanges[i];
                        break;
                    }
                }
            }

            // Base-stat affixes are always rounded and return null, which keeps AddPrefix and
            // AddSuffix from renaming for them.
            if (affix is SO_ItemBaseStatsTable)
            {
                //Added to Enchantment, so that enchanting may disable it
                SO_ItemBaseStatsTable bsTable = affix as SO_ItemBaseStatsTable;
                // Copying into a list throws if enchantedBaseStats is null. The obsolete
                // constructor always sets it to at least an empty array.
                List<S_BaseStat> list = new List<S_BaseStat>(enchantedBaseStats);
                S_BaseStat stat = new S_BaseStat(bsTable.BaseStatType)
                    {
                        Amount = rangeToUse.ValueInRange
                    };
                stat.Amount = Mathf.Round(stat.Amount);
                list.Add(stat);
                enchantedBaseStats = list.ToArray();
                return null;
            }

            S_Stat baseStat = null;
            // --- Create instance of this affix.
            List<S_Stat> enchantedTempList = new List<S_Stat>(enchantedStats);
            if (affix.StatType == StatType.SpecificSkill)
            {
                baseStat = new S_Stat(affix.StatType)
                {
                    Amount = rangeToUse.ValueInRange
                };
                if (baseStat.ShouldBeRounded)
                {
                    baseStat.Amount = Mathf.Round(baseStat.Amount);
                }

                // For SpecificSkill the Specifier is a random skill from the pool, and the affix's
                // own Specifier is ignored.
                SkillType skillType = S_SkillsGenerator.GetRandomSkillFromPool();

                baseStat.Specifier = (int)skillType;

                enchantedTempList.Add(baseStat);
            }
            else
            {
                // All other stat types take their Specifier directly from the affix.
                baseStat = new S_Stat(affix.StatType)
                {
                    Amount = rangeToUse.ValueInRange,
                    Specifier = affix.Specifier
                };
                if (baseStat.ShouldBeRounded)
                {
                    baseStat.Amount = Mathf.Round(baseStat.Amount);
                }

                enchantedTempList.Add(baseStat);
            }

            // A new array replaces the field on each call, so arrays fetched earlier through
            // EnchantedStats do not see the addition.
            enchantedStats = enchantedTempList.ToArray();

            return baseStat;
        }

        /// <summary>
        /// Stores the given stat as-is, with no rounding or cloning, so later changes to that
        /// object show up on the item.
        /// </summary>
        public void AddEnchantedStat(S_Stat newStat)
        {
            List<S_Stat> enchantedTempList = new List<S_Stat>(enchantedStats);
            enchantedTempList.Add(newStat);
            enchantedStats = enchantedTempList.ToArray();
        }

        /// <summary>
        /// Uses the same level-based tier choice as AddAffix but writes to shopStats. It has no
        /// base-stat branch, so every affix becomes an S_Stat.
        /// </summary>
        public S_Stat AddShopAffix(SO_ItemStatsTable affix)
        {
            // --- Determine which value range is applicable.
            SO_ItemStatsTable.ValueRange rangeToUse = affix.ValueRanges[0];
            if (affix.ValueRanges.Length > 1)
            {
                for (int i = affix.ValueRanges.Length - 1; i >= 0; i--)
                {
                    if (affix.ValueRanges[i].ItemLevelRequired <= itemLevel)
                    {
                        rangeToUse = affix.ValueRanges[i];
                        break;
                    }
                }
            }

            S_Stat baseStat = null;
            // --- Create instance of this affix.
            List<S_Stat> shopTempList = new List<S_Stat>(shopStats ?? Array.Empty<S_Stat>());
            if (affix.StatType == StatType.SpecificSkill)
            {
                baseStat = new S_Stat(affix.StatType)
                {
                    Amount = rangeToUse.ValueInRange
                };
                if (baseStat.ShouldBeRounded)
                {
                    baseStat.Amount = Mathf.Round(baseStat.Amount);
                }

                // Shop skill affixes roll a random skill the same way AddAffix does.
                SkillType skillType = S_SkillsGenerator.GetRandomSkillFromPool();

                baseStat.Specifier = (int)skillType;

                shopTempList.Add(baseStat);
            }
            else
            {
                baseStat = new S_Stat(affix.StatType)
                {
                    Amount = rangeToUse.ValueInRange,
                    Specifier = affix.Specifier
                };
                if (baseStat.ShouldBeRounded)
                {
                    baseStat.Amount = Mathf.Round(baseStat.Amount);
                }

                shopTempList.Add(baseStat);
            }

            // As in AddAffix, the field is replaced by a new array each call.
            shopStats = shopTempList.ToArray();

            return baseStat;
        }

        /// <summary>
        /// Starts from an empty array when needed and appends the stat without rounding or cloning.
        /// </summary>
        public void AddShopStat(S_Stat newStat)
        {
            shopStats ??= new S_Stat[0];
            List<S_Stat> shopTempList = new List<S_Stat>(shopStats);
            shopTempList.Add(newStat);
            shopStats = shopTempList.ToArray();
        }

        /// <summary>
        /// Always uses the first value range, whatever the item level. It does not set
        /// _isCorrupted; CorruptItem does that separately.
        /// </summary>
        public S_Stat AddCorruption(SO_ItemStatsTable affix)
        {
            S_Stat baseStat = null;
            corruptionDetriments ??= new S_Stat[0];
            List<S_Stat> corrDetList = new List<S_Stat>(corruptionDetriments);
            SO_ItemStatsTable.ValueRange rangeToUse = affix.ValueRanges[0];
            if (affix.StatType == StatType.SpecificSkill)
            {
                baseStat = new S_Stat(affix.StatType)
                {
                    Amount = rangeToUse.ValueInRange
                };
                if (baseStat.ShouldBeRounded)
                {
                    baseStat.Amount = Mathf.Round(baseStat.Amount);
                }

                // Corruption skill detriments target a random pool skill, not the affix's
                // Specifier.
                SkillType skillType = S_SkillsGenerator.GetRandomSkillFromPool();

                baseStat.Specifier = (int)skillType;

                corrDetList.Add(baseStat);
            }
            else
            {
                baseStat = new S_Stat(affix.StatType)
                {
                    Amount = rangeToUse.ValueInRange,
                    Specifier = affix.Specifier
                };
                if (baseStat.ShouldBeRounded)
                {
                    baseStat.Amount = Mathf.Round(baseStat.Amount);
                }

                corrDetList.Add(baseStat);
            }

            // Detriments are kept out of ContributesToStat and ContributesToSkill and are the only
            // stats CleanseItem removes.
            corruptionDetriments = corrDetList.ToArray();
            return baseStat;
        }

        /// <summary>
        /// Same construction as AddCorruption, first range included, but it appends to
        /// corruptionPositiveStats and returns nothing.
        /// </summary>
        public void AddCorruptionPositiveAffix(SO_ItemStatsTable affix)
        {
            S_Stat baseStat = null;
            corruptionPositiveStats ??= new S_Stat[0];
            List<S_Stat> corrDetList = new List<S_Stat>(corruptionPositiveStats);
            SO_ItemStatsTable.ValueRange rangeToUse = affix.ValueRanges[0];
            if (affix.StatType == StatType.SpecificSkill)
            {
                baseStat = new S_Stat(affix.StatType)
                {
                    Amount = rangeToUse.ValueInRange
                };
                if (baseStat.ShouldBeRounded)
                {
                    baseStat.Amount = Mathf.Round(baseStat.Amount);
                }

                SkillType skillType = S_SkillsGenerator.GetRandomSkillFromPool();

                baseStat.Specifier = (int)skillType;

                corrDetList.Add(baseStat);
            }
            else
            {
                baseStat = new S_Stat(affix.StatType)
                {
                    Amount = rangeToUse.ValueInRange,
                    Specifier = affix.Specifier
                };
                if (baseStat.ShouldBeRounded)
                {
                    baseStat.Amount = Mathf.Round(baseStat.Amount);
                }

                corrDetList.Add(baseStat);
            }

            // CleanseItem keeps these stats, so they remain after the corruption flag is cleared.
            corruptionPositiveStats = corrDetList.ToArray();
        }

        /// <summary>
        /// Builds the displayed name from translated terms. The corruption word comes first, then
        /// the rarity decides the pattern. Normal items and Magic items without affixes fall
        /// through to the plain base name.
        /// </summary>
        public string FinalItemName
        {
            get
            {
                string corruptedString = string.Empty;
                if (IsCorrupted)
                {
                    corruptedString = Extensions.GetTranslation("AffixName_Corrupted") + " ";
                }

                if (rarity == Rarity.Magic)
                {
                    if (hasPrefix && hasSuffix)
                    {
                        // The "Both" pattern receives the base name, prefix and suffix as format
                        // arguments 0, 1 and 2.
                        string terms = Extensions.GetTranslation("AffixConnector_Both");
                        return corruptedString +
                               string.Format(terms, Extensions.GetTranslation(itemNameTerm),
                                   Extensions.GetTranslation(prefixString), Extensions.GetTranslation(suffixString));
                    }

                    // Reads the HasPrefix property, which returns the same hasPrefix field checked
                    // above.
                    if (HasPrefix)
                    {
                        string terms = Extensions.GetTranslation("AffixConnector_Prefix");
                        return corruptedString +
                               string.Format(terms, Extensions.GetTranslation(itemNameTerm),
                                   Extensions.GetTranslation(prefixString));
                    }

                    if (hasSuffix)
                    {
                        // The suffix pattern receives the base name as argument 0 and the suffix
                        // as argument 1.
                        string terms = Extensions.GetTranslation("AffixConnector_Suffix");
                        return corruptedString +
                               string.Format(terms, Extensions.GetTranslation(itemNameTerm),
                                   Extensions.GetTranslation(suffixString));
                    }
                    //else go to return value
                }
                else if (rarity == Rarity.Rare)
                {
                    //Coins should not be called Leathernhelm
                    if (Type == ItemType.Currency)
                    {
                        return corruptedString + Extensions.GetTranslation(itemNameTerm);
                    }

                    // Rare names use only the prefix and suffix terms, so the base name does not
                    // appear.
                    string terms = Extensions.GetTranslation("AffixConnector_Rare");
                    return corruptedString +
                           string.Format(terms, Extensions.GetTranslation(prefixString),
                               Extensions.GetTranslation(suffixString));
                }

                return corruptedString + Extensions.GetTranslation(itemNameTerm);
            }
        }

        public string ItemDescription
        {
            get { return itemDescriptionTerm; }
        }

        /// <summary>
        /// Is this item a weapon that the LeatherLeague uses for quests?
        /// </summary>
        /// <param name="baseItems"></param>
        /// <returns></returns>
        public bool ComesFromWeaponBases(SO_ItemBaseDefinition[] baseItems)
        {
            // Matches on the name term alone, so affixes, rarity and level do not matter. A null
            // array throws.
            for (int i = 0; i < baseItems.Length; i++)
            {
                if (baseItems[i].ItemNameTerm == itemNameTerm)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the item is of the specified HoldableType and WeaponType.
        /// </summary>
        /// <param name="specifier"></param>
        /// <returns></returns>
        public bool FitsWeaponSpecifier(ProphecyCards.WeaponTypeSpecifier specifier)
        {
            // All three must hold: Holdable kind, the same HoldableType in subtype, and the same
            // WeaponType in typeDescriptor.
            if (itemType != ItemType.Holdable)
                return false;
            if (subtype != (uint)specifier.HoldableType)
                return false;
            if (typeDescriptor != (uint)specifier.WeaponType)
                return false;
            return true;
        }

        /// <summary>
        /// Checks if the item belongs to the specified Set.
        /// </summary>
        /// <param name="setName"></param>
        /// <returns></returns>
        public bool BelongsToASet(string setName)
        {
            // String equality, so an item with no set also matches a null setName.
            return belongingSet == setName;
        }

        /// <summary>
        /// Checks if the item is a set item.
        /// </summary>
        /// <returns></returns>
        public bool IsSetItem()
        {
            return !string.IsNullOrEmpty(belongingSet);
        }

        public void CorruptItem()
        {
            // Only flips the flag. Corruption stats are added through AddCorruption and
            // AddCorruptionPositiveAffix.
            _isCorrupted = true;
        }

        public void CleanseItem()
        {
            // Removes detriments and the flag but leaves corruptionPositiveStats in place.
            _isCorrupted = false;
            corruptionDetriments = Array.Empty<S_Stat>();
        }

        /// <summary>
        /// Reinterprets subtype and typeDescriptor as weapon data, so it is meaningful only for
        /// holdable weapons. Sword, axe and mace categories also require handedness, while the rest
        /// match on weapon type alone. A two-handed Spear fits Spear, and a one-handed Axe fails
        /// Axe2H.
        /// </summary>
        public bool FitsIntoWeaponProficiency(WeaponProficiency proficiency)
        {
            HoldableType hType = (HoldableType)subtype;
            WeaponType wType = (WeaponType)typeDescriptor;
            switch (proficiency)
            {
                case WeaponProficiency.Sword1H:
                    return hType == HoldableType.OneHandedWeapon && wType == WeaponType.Sword;
                case WeaponProficiency.Sword2H:
                    return hType == HoldableType.TwoHandedWeapon && wType == WeaponType.Sword;
                case WeaponProficiency.Axe1H:
                    return hType == HoldableType.OneHandedWeapon && wType == WeaponType.Axe;
                case WeaponProficiency.Axe2H:
                    return hType == HoldableType.TwoHandedWeapon && wType == WeaponType.Axe;
                case WeaponProficiency.Mace1H:
                    return hType == HoldableType.OneHandedWeapon && wType == WeaponType.Mace;
                case WeaponProficiency.Mace2H:
                    return hType == HoldableType.TwoHandedWeapon && wType == WeaponType.Mace;
                case WeaponProficiency.Dagger:
                    return wType == WeaponType.Dagger;
                case WeaponProficiency.Spear:
                    return wType == WeaponType.Spear;
                case WeaponProficiency.Polearm:
                    return wType == WeaponType.Polearm;
                case WeaponProficiency.Bow:
                    return wType == WeaponType.Bow;
                case WeaponProficiency.Wand:
                    return wType == WeaponType.Wand;
                case WeaponProficiency.Staff:
                    return wType == WeaponType.Staff;
                case WeaponProficiency.None:
                default:
                    return false;
            }
        }

        #region Getters

        //In order of class definition.
        public ItemType Type
        {
            get { return itemType; }
        }

        /// <summary>
        /// Meaningful only for currency, where subtype holds the CurrencyType.
        /// </summary>
        public CurrencyType CurrencyType
        {
            get { return (CurrencyType)subtype; }
        }

        /// <summary>
        /// Casts the stored uint to int. A stored value above int.MaxValue would come back
        /// negative.
        /// </summary>
        public int CurrencyAmount
        {
            get { return (int)typeDescriptor; }
        }

        public QuestItemType QuestItemType
        {
            get { return (QuestItemType)subtype; }
        }

        public uint Subtype
        {
            get { return subtype; }
        }

        public HoldableType HoldableType
        {
            get { return (HoldableType)subtype; }
        }

        public WearableType WearableType
        {
            get { return (WearableType)subtype; }
        }

        public uint TypeDescriptor
        {
            get { return typeDescriptor; }
        }

        public string BelongingSet
        {
            get { return belongingSet; }
        }

        public ArmorType ArmorType
        {
            // Meaningful only for protection wearables; other items return whatever typeDescriptor
            // holds.
            get { return (ArmorType)typeDescriptor; }
        }

        public uint ItemLevel
        {
            get { return itemLevel; }
        }

        public MissileType MissileType
        {
            get { return missileType; }
        }

        public SwingType SwingType
        {
            get { return swingType; }
        }

        public int CoinWorth
        {
            // One plus the item level plus the count of enchanted stats. Level 12 with 3 enchanted
            // stats is worth 16. Shop and corruption stats add nothing, and a null enchantedStats
            // throws.
            get { return 1 + (int)itemLevel + enchantedStats.Length; }
        }

        public S_Stat[] BaseStats
        {
            // Returns the live array, so changing its elements changes the item.
            get { return itemStats; }
        }

        public S_BaseStat[] BaseAttributes
        {
            get { return itemAttributes; }
        }

        public S_Stat[] EnchantedStats
        {
            get { return enchantedStats; }
        }

        public S_BaseStat[] EnchantedBaseStats
        {
            get { return enchantedBaseStats; }
        }

        public S_Stat[] ShopStats
        {
            get { return shopStats; }
        }

        public S_Stat[] CorruptedStats
        {
            get { return corruptionDetriments; }
        }

        public S_Stat[] CorruptedPositiveStats
        {
            get { return corruptionPositiveStats; }
        }

        public bool IsCorrupted
        {
            get { return _isCorrupted; }
        }

        public bool HasPrefix
        {
            get { return hasPrefix; }
        }

        public bool HasSuffix
        {
            get { return hasSuffix; }
        }

        public string ItemTermName
        {
            get { return itemNameTerm; }
        }

        public S_DamageRange[] DamageRanges
        {
            get { return damageRanges; }
        }

        public Rarity Rarity
        {
            get { return rarity; }
        }

        public AttackSpeedType AttackSpeed
        {
            get { return attackSpeed; }
        }

        public float AttackRange
        {
            get { return attackRange; }
        }

        public float AreaOfEffect
        {
            get { return areaOfEffect; }
        }

        public float AttackKnockback
        {
            get { return attackKnockback; }
        }

        public float MovespeedWhileActive
        {
            get { return movespeedWhileActive; }
        }

        public AttackAvailability AttackAvailability
        {
            get { return attackAvailability; }
        }

        public SkillType UniqueSKill
        {
            get { return _uniqueSkill; }
        }

        /// <summary>
        /// Maps holdable and wearable subtypes to equipment slots. Anything unmatched, including
        /// currency, consumables and quest items, falls through to Helmet.
        /// </summary>
        public InventorySlots GetSlot()
        {
            if (itemType == ItemType.Holdable)
            {
                HoldableType holdableType = (HoldableType)subtype;
                if (holdableType == HoldableType.OneHandedWeapon)
                {
                    return InventorySlots.MainHand;
                }
                else if (holdableType == HoldableType.TwoHandedWeapon)
                {
                    return InventorySlots.TwoHand;
                }
                else if (holdableType == HoldableType.Shield || holdableType == HoldableType.MagicOffhand)
                {
                    return InventorySlots.OffHand;
                }
            }
            else if (itemType == ItemType.Wearable)
            {
                WearableType wearableType = (WearableType)subtype;
                if (wearableType == WearableType.Helmet)
                {
                    return InventorySlots.Helmet;
                }
                else if (wearableType == WearableType.Armor)
                {
                    return InventorySlots.Armor;
                }
                else if (wearableType == WearableType.Gloves)
                {
                    return InventorySlots.Gloves;
                }
                else if (wearableType == WearableType.Boots)
                {
                    return InventorySlots.Boots;
                }
                else if (wearableType == WearableType.Necklace)
                {
                    return InventorySlots.Necklace;
                }
                else if (wearableType == WearableType.Ring)
                {
                    // Reads the global player's inventory, so this needs
                    // S_Player_Character.instance to exist.
                    S_InventoryItem equippedRingSlot1 =
                        S_Player_Character.instance.Inventory.EquippedItems[InventorySlots.Ring1];
                    // If the item in Ring1 matches this one through Compare, Ring1 is returned. A
                    // different ring, or an empty slot that Compare treats as null, sends the item
                    // to Ring2.
                    if (!Compare(equippedRingSlot1)) return InventorySlots.Ring2;
                    return InventorySlots.Ring1;
                }
                else if (wearableType == WearableType.Cape)
                {
                    return InventorySlots.Cape;
                }
            }

            // Default for every item type and subtype not handled above.
            return InventorySlots.Helmet;
        }

        #endregion
    }
}
