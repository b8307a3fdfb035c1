/*
 * Tracks the player's stats, experience and level, and keeps the derived stat totals in step as
 * base attributes, perks, equipment and item sets change. Base attributes (equipment and level-ups
 * plus perk grants) are turned into ordinary stats through per-point scaling rates. Any change to
 * a base attribute or rate first removes the old contribution, changes the value, then adds the
 * contribution back, so the totals never need a full rebuild. Level-ups replay through the same
 * path when saved experience loads, and equipping weapons rebuilds the two attack slots and
 * applies item set bonuses as piece-count thresholds are crossed.
 */
using CyroRia.Combat;
using CyroRia.Buffs;
using CyroRia.Characters;
using CyroRia.Stars;
using CyroRia.World;
using CyroRia.Inventory;
using UnityEngine.Events;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace CyroRia.Stats
{
    /// <summary>
    /// Player version of the stats controller, adding base attributes, experience, perks, equipment
    /// and skill-level tracking on top of the base controller's Stats table.
    /// </summary>
    public class S_StatsController_Player : S_StatsController
    {
        /// <summary>
        /// Extra experience added to a single AddExp call when one Potion of Insight stack is used
        /// up; one call uses one stack, however large the gain.
        /// </summary>
        private const int BONUS_XP_PER_INSIGHT = 2;

        public UnityEvent OnLevelUp;
        public UnityEvent<int, bool> OnExpChanged;
        public UnityEvent OnCritRolled;
        public UnityEvent OnSkillsChanged;

        protected SO_StatScaling statScaling;
        /// <summary>
        /// Base attributes from starting values, equipment, set bonuses and level-ups, indexed by
        /// (int)BaseStatType; the four-slot arrays assume the enum values run 0 to 3.
        /// </summary>
        protected S_BaseStat[] baseStats;
        /// <summary>
        /// Amount each base attribute grows by on every level-up; perks may raise it, which affects
        /// only later level-ups.
        /// </summary>
        protected S_BaseStat[] baseStatsPerLevel;
        /// <summary>
        /// Per-point scaling rates: for each base attribute, the stats that gain attribute value
        /// times rate. The constructor clones the rates from the scaling asset so that perks can
        /// change them without touching the shared asset.
        /// </summary>
        protected Dictionary<BaseStatType, List<S_Stat>> statsPerBaseStats;
        /// <summary>
        /// Base attribute points granted by perks, kept apart from baseStats so GetBaseStat leaves
        /// them out while conversion and TotalBaseStatValue still count them.
        /// </summary>
        protected S_BaseStat[] baseStatsFromPerks;
        /// <summary>
        /// Flat stats added on every level-up, cloned from the scaling asset and adjusted by perks
        /// with per-level stats.
        /// </summary>
        protected List<S_Stat> statsPerLevelUp;
        /// <summary>
        /// Perk ids whose effects are currently applied, compared against the account's allocated
        /// perks to find what to add or remove.
        /// </summary>
        protected List<int> appliedPerks;

        private int level;
        private int currentExp;
        private int requiredExp;
        private float outOfCombatRunSpeed;
        Dictionary<SkillGroup, int> skillGroupLevels;
        Dictionary<SkillType, int> bonusSkillLevels;
        EnemyType _killedByEnemy;
        /// <summary>
        /// Item set name mapped to the piece count whose bonuses are currently applied, so later
        /// equips and unequips only apply or remove the thresholds crossed since then.
        /// </summary>
        Dictionary<string, int> _setActiveEffects;

        /// <summary>
        /// Holds the ongoing state of an attack removed by UnequipItem so the replacement attack
        /// built by the next weapon EquipItem resumes it.
        /// </summary>
        private bool _isPreviousAttackOngoing;

        private int _bonusXPStacks;

        /// <summary>
        /// Total rerolls are the rounded stat plus rerolls bought from the save data; the remaining
        /// count subtracts the ones used.
        /// </summary>
        public int RerollsAmount => Mathf.RoundToInt(GetStatAmount(StatType.Rerolls)) + S_WorldManager.WorldData.PlayerSaveData.RerollsBought;
        public int RerollsRemaining => RerollsAmount - S_WorldManager.WorldData.PlayerSaveData.RerollsUsed;

        /// <summary>
        /// Banishes follow the same rule as rerolls: rounded stat plus bought, minus used for the
        /// remaining count.
        /// </summary>
        public int BanishesAmount => Mathf.RoundToInt(GetStatAmount(StatType.Banishes)) + S_WorldManager.WorldData.PlayerSaveData.BanishesBought;
        public int BanishesRemaining => BanishesAmount - S_WorldManager.WorldData.PlayerSaveData.BanishesUsed;

        public int BonusXPStacksRemaining => _bonusXPStacks;

        public EnemyType KilledByEnemy => _killedByEnemy;

        public override int Level => level;
        public int CurrentXP => currentExp;
        public int RequiredExp => requiredExp;

        /// <summary>
        /// Order matters here. The scaling tables and starting stats exist before base attributes
        /// are converted once, which adds their initial contribution. The skill dictionaries and
        /// OnSkillsChanged exist before OnPerksChanged(null), because ApplyPerk calls the AddStat
        /// override that uses them. Saved experience is replayed last so each level-up adds its
        /// stats on top of the perk-adjusted rates.
        /// </summary>
        public S_StatsController_Player(S_CharacterStatsSaveData statsSaveData, SO_CharacterStats startingStats, SO_StatScaling statScaling, S_Character character) : base(character)
        {
            //Instantiation
            baseStats = new S_BaseStat[4];
            for (int i = 0; i < startingStats.BaseStats.Length; i++)
                baseStats[i] = new S_BaseStat(startingStats.BaseStats[i]);
            baseStatsPerLevel = new S_BaseStat[4];
            for (int i = 0; i < startingStats.BaseStatsPerLevel.Length; i++)
                baseStatsPerLevel[i] = new S_BaseStat(startingStats.BaseStatsPerLevel[i]);
            baseStatsFromPerks = new S_BaseStat[4];
            for (int i = 0; i < baseStatsFromPerks.Length; i++)
                baseStatsFromPerks[i] = new S_BaseStat((BaseStatType)i);

            this.statScaling = statScaling;
            statsPerBaseStats = new Dictionary<BaseStatType, List<S_Stat>>();

            // Clones the scaling rates for each of the four base attributes so perk edits stay
            // local to this controller.
            for (int i = 0; i < 4; i++)
            {
                BaseStatType bt = ((BaseStatType)i);
                S_Stat[] scalings = statScaling.GetScalingForBaseStat(bt);
                statsPerBaseStats.Add(bt, new List<S_Stat>());
                for (int j = 0; j < scalings.Length; j++)
                    statsPerBaseStats[bt].Add(scalings[j].Clone());
            }

            statsPerLevelUp = new List<S_Stat>();
            for (int i = 0; i < statScaling.StatsPerLevel.Length; i++)
                statsPerLevelUp.Add(statScaling.StatsPerLevel[i].Clone());

            runSpeed = (character as S_Player_Character).Config.RunSpeed;
            walkSpeed = (character as S_Player_Character).Config.WalkSpeed;
            outOfCombatRunSpeed = (character as S_Player_Character).Config.OutOfCombatSpeed;
            acceleration = (character as S_Player_Character).Config.Acceleration;

            // Starting stats and global stats go straight into the table; the single
            // ConvertBaseStatsToStats(true) call then adds the first attribute contribution, which
            // every later change removes and re-adds.
            SetBaseValuesBeforeStats(startingStats);
            AddStats(statScaling.GlobalStartingStats);
            ConvertBaseStatsToStats(true);

            level = 1;
            requiredExp = GetRequiredXPToLevelUp();
            OnLevelUp = new UnityEvent();
            OnExpChanged = new UnityEvent<int, bool>();
            OnCritRolled = new UnityEvent();
            skillGroupLevels = new Dictionary<SkillGroup, int>();
            bonusSkillLevels = new Dictionary<SkillType, int>();

            OnSkillsChanged = new UnityEvent();

            S_StarsManager.OnPerksChanged.AddListener(OnPerksChanged);
            // With null, only newly allocated perks are applied; nothing is removed.
            OnPerksChanged(null);

            // Replays the saved total as a gain with rewards suppressed: levels and their stats
            // are rebuilt, but no heal, level-up event or bonus stack use happens.
            if(statsSaveData != null)
                AddExp(statsSaveData.TotalExp, true);

            _availableAttacks = new S_Attack[2];

            _setActiveEffects = new Dictionary<string, int>();
        }

        /// <summary>
        /// Matches applied perks to the account's allocated list in two passes. The first applies
        /// every allocated perk not yet applied and deletes its id from the caller's changedPerks
        /// list. The second pass then unapplies any id left in changedPerks that is still in
        /// appliedPerks.
        /// </summary>
        private void OnPerksChanged(List<int> changedPerks)
        {
            if (appliedPerks == null)
                appliedPerks = new List<int>();

            List<int> perks = S_AccountManager.CurrentCharacterAllAllocatedPerks();

            for (int i = 0; i < perks.Count; i++)
            {
                int perk = perks[i];
                if (!appliedPerks.Contains(perk))
                {
                    appliedPerks.Add(perk);
                    // Removing the id here keeps the second pass from unapplying a perk that was
                    // just added.
                    changedPerks?.Remove(perk);

                    SO_Star_Perk perkData = S_StarsManager.GetPerkWithID(perk);
                    ApplyPerk(perkData, true);
                }
            }

            if (changedPerks != null)
            {
                for (int i = 0; i < changedPerks.Count; i++)
                {
                    int perk = changedPerks[i];
                    if (appliedPerks.Contains(perk))
                    {
                        appliedPerks.Remove(perk);
                        SO_Star_Perk perkData = S_StarsManager.GetPerkWithID(perk);
                        ApplyPerk(perkData, false);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a perk's effects, or reverses them when add is false, through five groups: flat
        /// base attributes, flat stats, scaling-rate changes, per-level base attributes and
        /// per-level stats. Base attribute and rate changes are wrapped in remove and re-add
        /// conversion calls because the converted amount depends on both the attribute total and
        /// the rate.
        /// </summary>
        private void ApplyPerk(SO_Star_Perk perk, bool add)
        {
            for (int i = 0; i < perk.FlatBaseStats.Length; i++)
            {
                S_BaseStat baseStat = perk.FlatBaseStats[i];

                // The old contribution must be removed before the perk points change. Otherwise
                // the later re-add would stack on top of it instead of replacing it.
                ConvertBaseStatToStats(baseStat.Type, false);
                baseStatsFromPerks[(int)baseStat.Type].Amount += add ? baseStat.Amount : -baseStat.Amount;
                ConvertBaseStatToStats(baseStat.Type, true);
            }

            if (add)
                AddStats(perk.FlatStats);
            else
                RemoveStats(perk.FlatStats);

            if (perk.BaseStatScalings.Length > 0)
            {
                for (int i = 0; i < perk.BaseStatScalings.Length; i++)
                {
                    SO_Star_Perk.BaseStatScaling scaling = perk.BaseStatScalings[i];

                    // Changing a rate affects every point already held. For example, 10 Strength
                    // at rate 2 gives 20; raising the rate to 3 removes 20 and adds 30.
                    ConvertBaseStatToStats(scaling.BaseStat, false);
                    if (!statsPerBaseStats.ContainsKey(scaling.BaseStat))
                        statsPerBaseStats.Add(scaling.BaseStat, new List<S_Stat>());

                    for (int j = 0; j < scaling.PerStatBonuses.Length; j++)
                    {
                        S_Stat stat = scaling.PerStatBonuses[j];
                        // If the stat already has an entry, its rate is adjusted. Otherwise an
                        // entry is created only when adding; removing a missing entry changes
                        // nothing.
                        if (statsPerBaseStats[scaling.BaseStat].ContainsType(stat.Type))
                            statsPerBaseStats[scaling.BaseStat].GetByType(stat.Type).Amount += add ? stat.Amount : -stat.Amount;
                        else if(add)
                            statsPerBaseStats[scaling.BaseStat].Add(stat.Clone());
                    }
                    ConvertBaseStatToStats(scaling.BaseStat, true);
                }
            }

            for (int i = 0; i < perk.PerLevelBaseStats.Length; i++)
            {
                S_BaseStat bs = perk.PerLevelBaseStats[i];
                // Per-level base attributes only affect future level-ups; points already gained
                // are not changed.
                baseStatsPerLevel[(int)bs.Type].Amount += add ? bs.Amount : -bs.Amount;
            }

            for (int i = 0; i < perk.PerLevelStats.Length; i++)
            {
                S_Stat stat = perk.PerLevelStats[i];
                // Per-level stats act both ways: the rate in statsPerLevelUp changes for future
                // levels, and amount times current Level is applied now. At level 5, a perk giving
                // 1 per level adds 5 immediately and 1 more on each later level-up.
                S_Stat cumulativeStat = stat.Clone();
                cumulativeStat.Amount *= Level;
                if (statsPerLevelUp.ContainsType(stat.Type))
                    statsPerLevelUp.GetByType(stat.Type).Amount += add ? stat.Amount : -stat.Amount;
                else if (add)
                    statsPerLevelUp.Add(stat.Clone());

                if(add)
                    AddStat(cumulativeStat);
                else
                    RemoveStat(cumulativeStat);
            }
        }

        /// <summary>
        /// Changes a base attribute without leaving stale scaled stats, by removing its
        /// contribution, changing the value and adding the new contribution. Negative amounts are
        /// used for unequipping.
        /// </summary>
        public void AddBaseStat(BaseStatType type, float amount)
        {
            ConvertBaseStatToStats(type, false);
            baseStats[(int)type].Amount += amount;
            ConvertBaseStatToStats(type, true);
        }

        private int BaseStatValue(BaseStatType statType)
        {
            // Base attributes are floats but convert as rounded integers, and Mathf.RoundToInt
            // rounds halves to even. For example, 11.5 counts as 12.
            return Mathf.RoundToInt(baseStats[(int)statType].Amount);
        }

        private int BaseStatsFromPerks(BaseStatType statType)
        {
            return Mathf.RoundToInt(baseStatsFromPerks[(int)statType].Amount);
        }

        /// <summary>
        /// Attribute value used for conversion: rounded equipment and level points plus rounded
        /// perk points.
        /// </summary>
        public int TotalBaseStatValue(BaseStatType statType)
        {
            return BaseStatValue(statType) + BaseStatsFromPerks(statType);
        }

        public float BaseStatPerLevel(BaseStatType statType)
        {
            return baseStatsPerLevel[(int)statType].Amount;
        }

        public S_BaseStat GetBaseStat(BaseStatType statType)
        {
            return baseStats[(int)statType];
        }

        /// <summary>
        /// Returns fresh copies of the rates for one base attribute, merging any entries of the
        /// same stat type into one. Editing the result does not change the live rates.
        /// </summary>
        public S_Stat[] GetStatsPerBaseStat(BaseStatType baseType)
        {
            List<S_Stat> stats = new List<S_Stat>();

            // Without the dictionary, the unmodified rates are read from the scaling asset.
            if (statsPerBaseStats == null)
            {
                S_Stat[] scalings = statScaling.GetScalingForBaseStat(baseType);
                for (int i = 0; i < scalings.Length; i++)
                    stats.Add(scalings[i].Clone());
            }
            else if (statsPerBaseStats.ContainsKey(baseType))
            {
                List<S_Stat> statsPerBaseStat = statsPerBaseStats[baseType];
                for (int i = 0; i < statsPerBaseStat.Count; i++)
                {
                    S_Stat stat = statsPerBaseStat[i];
                    if (stats.ContainsType(stat.Type))
                        stats.GetByType(stat.Type).Amount += stat.Amount;
                    else
                        stats.Add(stat.Clone());
                }
            }

            return stats.ToArray();
        }

        /// <summary>
        /// Writes starting amounts straight into the Stats table, skipping the AddStat override, so
        /// skill-level tracking and OnSkillsChanged do not see them.
        /// </summary>
        private void SetBaseValuesBeforeStats(SO_CharacterStats startingStats)
        {
            foreach (S_Stat stat in startingStats.StartingStats)
            {
                Stats[stat.Type].Amount += stat.Amount;
            }
        }

        protected void ConvertBaseStatsToStats(bool add)
        {
            ConvertBaseStatToStats(BaseStatType.Strength, add);
            ConvertBaseStatToStats(BaseStatType.Dexterity, add);
            ConvertBaseStatToStats(BaseStatType.Intelligence, add);
            ConvertBaseStatToStats(BaseStatType.Stamina, add);
        }

        /// <summary>
        /// Adds or subtracts attribute value times rate for each scaled stat. With Dexterity 8 and
        /// a rate of 0.5 on one stat, add puts 4 on that stat and remove takes the same 4 off,
        /// provided the value and rate have not changed in between.
        /// </summary>
        protected void ConvertBaseStatToStats(BaseStatType type, bool add)
        {
            int baseValue = BaseStatValue(type) + BaseStatsFromPerks(type);

            if (statsPerBaseStats.ContainsKey(type))
            {
                List<S_Stat> statsPerBase = statsPerBaseStats[type];
                for (int i = 0; i < statsPerBase.Count; i++)
                {
                    S_Stat stat = statsPerBase[i];
                    if (add)
                        Stats[stat.Type].Amount += baseValue * stat.Amount;
                    else
                        Stats[stat.Type].Amount -= baseValue * stat.Amount;
                }
            }
        }

        /// <summary>
        /// Removes all four attribute contributions, grows each base attribute by its per-level
        /// amount, then re-adds the contributions at the new values. For example, 10 Strength at
        /// 1.5 per level becomes 11.5, which counts as 12.
        /// </summary>
        protected void AddStatsFromLevelUp()
        {
            ConvertBaseStatsToStats(false);

            for (int i = 0; i < baseStats.Length; i++)
                baseStats[i].Amount += baseStatsPerLevel[i].Amount;

            ConvertBaseStatsToStats(true);

            // Per-level flat stats are written straight to Stats, so skill-level dictionaries and
            // OnSkillsChanged are not updated by them.
            for (int i = 0; i < statsPerLevelUp.Count; i++)
            {
                S_Stat perLevelStat = statsPerLevelUp[i];
                Stats[perLevelStat.Type].Amount += perLevelStat.Amount;
            }
        }

        public void AddBonusXPStacks(int amount)
        {
            _bonusXPStacks += amount;
            UpdateBonusXPStacks();
        }

        /// <summary>
        /// Adds experience and levels up as many times as the total allows, subtracting each
        /// level's requirement. With a requirement of 10 at level 1 and 15 at level 2, gaining 30
        /// from 0 reaches level 3 with 5 left over. When ignoreLevelUpRewards is true, bonus stacks
        /// are not used and no heal or OnLevelUp happens, but level stats are still added.
        /// </summary>
        public void AddExp(int exp, bool ignoreLevelUpRewards = false)
        {
            if(_bonusXPStacks > 0 && !ignoreLevelUpRewards)
            {
                exp += BONUS_XP_PER_INSIGHT;
                _bonusXPStacks--;
                UpdateBonusXPStacks();
            }

            currentExp += exp;
            // The requirement is read again on each pass because level changes inside the loop.
            while (currentExp >= GetRequiredXPToLevelUp())
            {
                currentExp -= GetRequiredXPToLevelUp();
                level++;
                requiredExp = GetRequiredXPToLevelUp();
                AddStatsFromLevelUp();
                if (!ignoreLevelUpRewards)
                {
                    OnLevelUp.Invoke();
                    // Heals 20% of current max HP plus the BonusHealOnLevelUp stat on each level
                    // gained; 150 max HP with a bonus of 5 heals 35. Totals of 0.5 or less are
                    // skipped.
                    float healAmount = currentMaxHP * 0.2f;
                    healAmount += GetStatAmount(StatType.BonusHealOnLevelUp);
                    if (healAmount > 0.5f)
                        Heal(healAmount);
                }
            }

            // Reports the gain including any insight bonus, once per call, even when several
            // levels were gained.
            OnExpChanged.Invoke(exp, ignoreLevelUpRewards);
        }

        /// <summary>
        /// Keeps the Potion of Insight buff matching the stack count: existing buffs get new
        /// stacks, a missing one is created from the combat manager's template on the owner, and
        /// zero or fewer stacks remove it.
        /// </summary>
        private void UpdateBonusXPStacks()
        {
            if(_bonusXPStacks > 0)
            {
                if (_owner.HasBuffOfType(BuffType.PotionOfInsight))
                    _owner.GetBuffOfType(BuffType.PotionOfInsight).CurrentStacks = _bonusXPStacks;
                else
                {
                    S_BaseBuffInstance potionBuff = S_CombatManager.GetBuffOfType(BuffType.PotionOfInsight).GetBuffInstance(SkillType.None, _owner, _owner);
                    potionBuff.CurrentStacks = _bonusXPStacks;
                    potionBuff.ApplyBuff();
                }
            }
            else
            {
                _owner.RemoveBuffOfType(BuffType.PotionOfInsight);
            }
        }

        public int GetRequiredXPToLevelUp()
        {
            // Threshold for leaving the current level, read from the level curve at the current
            // level and rounded.
            return CalculateLevelRequirement(level);
        }

        public int CalculateRequiredXPToLevelUp()
        {
            // Experience still needed: threshold minus current experience. With a threshold of 15
            // and 9 gathered, it returns 6.
            return CalculateLevelRequirement(level) - currentExp;
        }

        private int CalculateLevelRequirement(int lvl)
        {
            return Mathf.RoundToInt(statScaling.LevelCurve.Evaluate(lvl));
        }

        /// <summary>
        /// Adds an item's base attributes, flat, enchanted, shop and corrupted stats. When
        /// affectAttacks is true, it also handles unique skills, weapon attack slots and set
        /// bonuses. Passing false changes only stats, which CalculateAttackRanges uses for a
        /// temporary swap.
        /// </summary>
        public void EquipItem(S_InventoryItem item, bool affectAttacks = true)
        {
            if (item.BaseAttributes != null)
            {
                for (int i = 0; i < item.BaseAttributes.Length; i++)
                {
                    S_BaseStat baseStat = item.BaseAttributes[i];
                    AddBaseStat(baseStat.Type, baseStat.Amount);
                }
            }

            if (item.EnchantedBaseStats != null)
            {
                for (int i = 0; i < item.EnchantedBaseStats.Length; i++)
                {
                    S_BaseStat enchantedBaseStat = item.EnchantedBaseStats[i];
                    AddBaseStat(enchantedBaseStat.Type, enchantedBaseStat.Amount);
                }
            }

            AddStats(item.BaseStats);
            AddStats(item.EnchantedStats);
            AddStats(item.ShopStats);
            // Corrupted stats count only when the item is corrupted, while corrupted positive
            // stats count whenever present; UnequipItem uses the same conditions so the removal
            // matches.
            if(item.IsCorrupted && item.CorruptedStats != null)
            {
                AddStats(item.CorruptedStats);
            }
            if(item.CorruptedPositiveStats != null)
            {
                AddStats(item.CorruptedPositiveStats);
            }

            if (!affectAttacks)
                return;

            if (item.UniqueSKill != SkillType.None)
            {
                _owner.Skills.AddSkillOfType(item.UniqueSKill);
                _owner.Skills.GetSkillOfType(item.UniqueSKill, true).SetOwnerItem(item);
            }

            // Slot 0 holds the one-handed attack and slot 1 the two-handed attack. The new attack
            // becomes current and takes over any ongoing state saved by the last weapon unequip,
            // after which the saved flag is cleared.
            if (item.Type == ItemType.Holdable)
            {
                if (item.HoldableType == HoldableType.OneHandedWeapon)
                {
                    if (_availableAttacks[0] != null)
                        _availableAttacks[0].UnsubscribeListeners();
                    _availableAttacks[0] = new S_Attack(_owner, item, 0);
                    _availableAttacks[0].SetOngoing(_isPreviousAttackOngoing);
                    _currentAttack = _availableAttacks[0];
                }
                else if (item.HoldableType == HoldableType.TwoHandedWeapon)
                {
                    if (_availableAttacks[1] != null)
                        _availableAttacks[1].UnsubscribeListeners();
                    _availableAttacks[1] = new S_Attack(_owner, item, 1);
                    _availableAttacks[1].SetOngoing(_isPreviousAttackOngoing);
                    _currentAttack = _availableAttacks[1];
                }
                _isPreviousAttackOngoing = false;
            }

            // The set count is read from the inventory and compared against thresholds. For
            // bonuses at 2 and 4 pieces, a stored count of 1 and a new count of 2 apply only the
            // 2-piece bonus.
            if (item.IsSetItem())
            {
                var pChar = _owner as S_Player_Character;
                int numberInInventory = pChar.Inventory.CountItemsFromSet(item.BelongingSet);
                SO_SetDefinition setDef = S_ItemGenerator.GetItemSet(item.ItemTermName);
                // First piece seen for this set: every bonus whose threshold the current count
                // already meets is applied, and the count is recorded.
                if (!_setActiveEffects.ContainsKey(item.BelongingSet))
                {
                    _setActiveEffects.Add(item.BelongingSet, numberInInventory);

                    //apply all unapplied effects
                    for (int i = 0; i < setDef.ItemSetBonuses.Length; i++)
                    {
                        SO_SetDefinition.ItemSetBonus bonus = setDef.ItemSetBonuses[i];

                        if(numberInInventory >= bonus.ItemsRequired)
                        {
                            foreach(S_BaseStat bs in bonus.BaseAttributes)
                            {
                                AddBaseStat(bs.Type, bs.Amount);
                            }
                            foreach(S_Stat stat in bonus.Stats)
                            {
                                AddStat(stat);
                            }
                        }
                    }

                    for (int i = 0; i < setDef.SetBonuses.Length; i++)
                    {
                        SO_SetDefinition.SetBonus bonus = setDef.SetBonuses[i];
                        if (numberInInventory >= bonus.ItemsRequired)
                        {
                            foreach (S_BaseStat bs in bonus.BaseAttributes)
                            {
                                AddBaseStat(bs.Type, bs.Amount);
                            }
                            foreach (S_Stat stat in bonus.Stats)
                            {
                                AddStat(stat);
                            }
                            if (bonus.Skill != SkillType.None)
                            {
                                _owner.Skills.AddSkillOfType(bonus.Skill);
                                // The granted skill is linked to the item just equipped.
                                _owner.Skills.GetSkillOfType(bonus.Skill, true).SetOwnerItem(item);
                            }
                        }
                    }
                }
                else
                {
                    int prevNumberInInventory = _setActiveEffects[item.BelongingSet];
                    //apply all unapplied effects
                    //Since we have already added the item, I will only apply the effects that are needed for the new item count
                    //I won't add all effects for the item count, as it will be incorrect since there is already the new item in the inventory!
                    for (int i = 0; i < setDef.ItemSetBonuses.Length; i++)
                    {
                        SO_SetDefinition.ItemSetBonus bonus = setDef.ItemSetBonuses[i];

                        // Applies only bonuses whose threshold lies above the stored count and at
                        // or below the new count, so bonuses already active are not added again.
                        if (numberInInventory >= bonus.ItemsRequired && prevNumberInInventory < bonus.ItemsRequired)
                        {
                            foreach (S_BaseStat bs in bonus.BaseAttributes)
                            {
                                AddBaseStat(bs.Type, bs.Amount);
                            }
                            foreach (S_Stat stat in bonus.Stats)
                            {
                                AddStat(stat);
                            }
                        }
                    }

                    for (int i = 0; i < setDef.SetBonuses.Length; i++)
                    {
                        SO_SetDefinition.SetBonus bonus = setDef.SetBonuses[i];
                        if (numberInInventory >= bonus.ItemsRequired && prevNumberInInventory < bonus.ItemsRequired)
                        {
                            foreach (S_BaseStat bs in bonus.BaseAttributes)
                            {
                                AddBaseStat(bs.Type, bs.Amount);
                            }
                            foreach (S_Stat stat in bonus.Stats)
                            {
                                AddStat(stat);
                            }
                            if (bonus.Skill != SkillType.None)
                            {
                                _owner.Skills.AddSkillOfType(bonus.Skill);
                                _owner.Skills.GetSkillOfType(bonus.Skill, true).SetOwnerItem(item);
                            }
                        }
                    }

                    _setActiveEffects[item.BelongingSet] = numberInInventory;
                }
            }
        }

        /// <summary>
        /// Reverses EquipItem in the same groups and with the same conditions, so one equip
        /// followed by one unequip leaves the stat totals where they were.
        /// </summary>
        public void UnequipItem(S_InventoryItem item, bool affectAttacks = true)
        {
            if (item.BaseAttributes != null)
            {
                for (int i = 0; i < item.BaseAttributes.Length; i++)
                {
                    S_BaseStat baseStat = item.BaseAttributes[i];
                    AddBaseStat(baseStat.Type, -baseStat.Amount);
                }
            }

            if (item.EnchantedBaseStats != null)
            {
                for (int i = 0; i < item.EnchantedBaseStats.Length; i++)
                {
                    S_BaseStat enchantedBaseStat = item.EnchantedBaseStats[i];
                    AddBaseStat(enchantedBaseStat.Type, -enchantedBaseStat.Amount);
                }
            }

            RemoveStats(item.BaseStats);
            RemoveStats(item.EnchantedStats);
            RemoveStats(item.ShopStats);
            if (item.IsCorrupted && item.CorruptedStats != null)
            {
                RemoveStats(item.CorruptedStats);
            }
            if (item.CorruptedPositiveStats != null)
            {
                RemoveStats(item.CorruptedPositiveStats);
            }

            if (!affectAttacks)
                return;

            if (item.UniqueSKill != SkillType.None)
            {
                _owner.Skills.RemoveSkillOfType(item.UniqueSKill);
            }

            if (item.Type == ItemType.Holdable)
            {
                // The flag is reset first, then set from the removed attack, so only a weapon
                // attack that was ongoing is carried into the next weapon equip.
                _isPreviousAttackOngoing = false;

                if (item.HoldableType == HoldableType.OneHandedWeapon)
                {
                    if (_availableAttacks[0] != null)
                    {
                        _availableAttacks[0].UnsubscribeListeners();
                        _isPreviousAttackOngoing = _availableAttacks[0].Ongoing;
                    }

                    _availableAttacks[0] = null;
                }
                else if (item.HoldableType == HoldableType.TwoHandedWeapon)
                {
                    if (_availableAttacks[1] != null)
                    {
                        _availableAttacks[1].UnsubscribeListeners();
                        _isPreviousAttackOngoing = _availableAttacks[1].Ongoing;
                    }

                    _availableAttacks[1] = null;
                }
            }

            if (item.IsSetItem())
            {
                var pChar = _owner as S_Player_Character;
                int numberInInventory = pChar.Inventory.CountItemsFromSet(item.BelongingSet);
                SO_SetDefinition setDef = S_ItemGenerator.GetItemSet(item.ItemTermName);
                // Removes only bonuses whose threshold the stored count met and the new count no
                // longer meets; a stored 4 and new 3 removes the 4-piece bonus and keeps the
                // 2-piece one. The set entry stays even at zero pieces, so the next equip uses the
                // threshold-crossing branch.
                if (_setActiveEffects.ContainsKey(item.BelongingSet))
                {
                    int prevNumberInInventory = _setActiveEffects[item.BelongingSet];
                    //remove all effects that no longer apply
                    //Since we have already removed the item, I will only remove the effects that are needed for the new item count
                    //I won't remove all effects for the item count, as it will be incorrect since there is already no item in the inventory!
                    for (int i = 0; i < setDef.ItemSetBonuses.Length; i++)
                    {
                        SO_SetDefinition.ItemSetBonus bonus = setDef.ItemSetBonuses[i];

                        if (prevNumberInInventory >= bonus.ItemsRequired && numberInInventory < bonus.ItemsRequired)
                        {
                            foreach (S_BaseStat bs in bonus.BaseAttributes)
                            {
                                AddBaseStat(bs.Type, -bs.Amount);
                            }
                            foreach (S_Stat stat in bonus.Stats)
                            {
                                RemoveStat(stat);
                            }
                        }
                    }

                    for (int i = 0; i < setDef.SetBonuses.Length; i++)
                    {
                        SO_SetDefinition.SetBonus bonus = setDef.SetBonuses[i];
                        if (prevNumberInInventory >= bonus.ItemsRequired && numberInInventory < bonus.ItemsRequired)
                        {
                            //revert base stat bonus
                            foreach (S_BaseStat bs in bonus.BaseAttributes)
                            {
                                AddBaseStat(bs.Type, -bs.Amount);
                            }
                            //revert flat bonuses
                            foreach (S_Stat stat in bonus.Stats)
                            {
                                RemoveStat(stat);
                            }
                            if (bonus.Skill != SkillType.None)
                            {
                                _owner.Skills.RemoveSkillOfType(bonus.Skill);
                            }
                        }
                    }

                    _setActiveEffects[item.BelongingSet] = numberInInventory;
                }
            }
        }

        /// <summary>
        /// Beyond the base table, keeps per-group and per-skill level bonuses keyed by the stat's
        /// Specifier. Each call's amount is rounded on its own, so adding 0.6 and later removing
        /// 0.6 moves the level by 1 and back by 1.
        /// </summary>
        public override void AddStat(S_Stat stat)
        {
            base.AddStat(stat);
            if (stat.Type == StatType.SkillGroup)
            {
                var skillGroup = (SkillGroup)stat.Specifier;
                if (skillGroupLevels.ContainsKey(skillGroup))
                    skillGroupLevels[skillGroup] += Mathf.RoundToInt(stat.Amount);
                else
                    skillGroupLevels.Add(skillGroup, Mathf.RoundToInt(stat.Amount));
            }
            else if (stat.Type == StatType.SpecificSkill)
            {
                var skillType = (SkillType)stat.Specifier;
                if (bonusSkillLevels.ContainsKey(skillType))
                    bonusSkillLevels[skillType] += Mathf.RoundToInt(stat.Amount);
                else
                    bonusSkillLevels.Add(skillType, Mathf.RoundToInt(stat.Amount));
            }

            switch (stat.Type)
            {
                case StatType.SkillGroup:
                case StatType.SpecificSkill:
                // AllSkills is not tracked in the dictionaries but still raises OnSkillsChanged.
                case StatType.AllSkills:
                    OnSkillsChanged.Invoke();
                    break;
            }
        }

        public override void RemoveStat(S_Stat stat)
        {
            base.RemoveStat(stat);
            if (stat.Type == StatType.SkillGroup)
            {
                var skillGroup = (SkillGroup)stat.Specifier;
                // Removing a bonus with no entry records it as a negative level, so a later add of
                // the same amount returns it to zero.
                if (skillGroupLevels.ContainsKey(skillGroup))
                    skillGroupLevels[skillGroup] -= Mathf.RoundToInt(stat.Amount);
                else
                    skillGroupLevels.Add(skillGroup, -Mathf.RoundToInt(stat.Amount));
            }
            else if (stat.Type == StatType.SpecificSkill)
            {
                var skillType = (SkillType)stat.Specifier;
                if (bonusSkillLevels.ContainsKey(skillType))
                    bonusSkillLevels[skillType] -= Mathf.RoundToInt(stat.Amount);
                else
                    bonusSkillLevels.Add(skillType, -Mathf.RoundToInt(stat.Amount));
            }

            switch (stat.Type)
            {
                case StatType.SkillGroup:
                case StatType.SpecificSkill:
                case StatType.AllSkills:
                    OnSkillsChanged.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Returns the summed group bonus, or 0 when the group has never been touched.
        /// </summary>
        public int GetSkillGroupModifier(SkillGroup group)
        {
            if (skillGroupLevels.ContainsKey(group))
                return skillGroupLevels[group];
            return 0;
        }

        public int GetSkillLevelModifier(SkillType skill)
        {
            if (bonusSkillLevels.ContainsKey(skill))
                return bonusSkillLevels[skill];
            return 0;
        }

        /// <summary>
        /// Records the type of the enemy behind each hit before applying it; hits from anything
        /// that is not an enemy reset it to Unspecified, so KilledByEnemy reflects the last
        /// damaging source.
        /// </summary>
        public override S_DamageInstance[] TakeDamage(S_Damage damage, out bool crit, out bool blocked, out bool dodged, S_StatsController fromProxy = null)
        {
            _killedByEnemy = EnemyType.Unspecified;
            if(damage.Source != null && damage.Source is S_Character_EnemyBase)
            {
                _killedByEnemy = (damage.Source as S_Character_EnemyBase).EnemyType;
            }
            return base.TakeDamage(damage, out crit, out blocked, out dodged, fromProxy);
        }

        /// <summary>
        /// Builds the damage ranges the weapon in slot 0 (one-handed) or any other index
        /// (two-handed) would deal, with the player's flat, per-level and percentage bonuses
        /// applied, sorted from highest to lowest.
        /// </summary>
        public S_DamageRange[] CalculateAttackRanges(int index)
        {
            List<S_DamageRange> totalDamageRanges = new List<S_DamageRange>();

            var inv = ((S_Player_Character)_owner).Inventory;
            var targetWeapon = index == 0 ? inv.OneHandWeapon : inv.TwoHandWeapon;
            var replacedWeapon = false;
            // If the chosen weapon is not equipped, the current weapon's stats are swapped out for
            // it, with affectAttacks false so attacks, skills and set bonuses stay as they are,
            // and swapped back after the calculation.
            if(targetWeapon != inv.CurrentlyEquipedWeapon)
            {
                replacedWeapon = true;
                UnequipItem(inv.CurrentlyEquipedWeapon, false);
                EquipItem(targetWeapon, false);
            }

            totalDamageRanges.AddRange(targetWeapon.DamageRanges);

            // Walks the damage types by casting 0 to count-1. True damage keeps whatever the
            // weapon lists, with no bonuses.
            for (int i = 0; i < Enum.GetValues(typeof(DamageType)).Length; i++)
            {
                var dTyp = (DamageType)i;
                if (dTyp == DamageType.True)
                    continue;

                //gather the damage ranges
                S_DamageRange currentDmgRange = null;
                for (int j = 0; j < totalDamageRanges.Count; j++)
                {
                    if (totalDamageRanges[j].Type == dTyp)
                    {
                        currentDmgRange = totalDamageRanges[j];
                        break;
                    }
                }
                //is the damage range not found, then create one
                if (currentDmgRange == null)
                {
                    currentDmgRange = new S_DamageRange(dTyp);
                    totalDamageRanges.Add(currentDmgRange);
                }

                //then add the flat damages to it
                var flatDmg = GetAttackBonusStat(dTyp);
                // Bonuses of 0.1 or less are ignored. A per-level bonus of 2 at level 6 adds 12 to
                // both ends of the range.
                if (flatDmg.Amount > 0.1f)
                    currentDmgRange += flatDmg.Amount;
                var flatPerLevelDmg = GetPerLevelAttackBonusStat(dTyp);
                if (flatPerLevelDmg != null && flatPerLevelDmg.Amount > 0.1f)
                    currentDmgRange += flatPerLevelDmg.Amount * Level;

                // The percentage multiplier is applied after all flat additions, so it scales them
                // too.
                currentDmgRange *= CalculateDamageIncreaseMultiplier(dTyp);

                //lastly, replace the damage range in the list
                for (int j = 0; j < totalDamageRanges.Count; j++)
                {
                    // Every entry of this type in the list is set to the computed range.
                    if (totalDamageRanges[j].Type == dTyp)
                        totalDamageRanges[j] = currentDmgRange;
                }
            }

            //remove empty damages
            for (int i = 0; i < totalDamageRanges.Count; i++)
            {
                // Drops ranges whose bounds are both below 0.1, such as types created above that
                // got no bonus. Stepping i back keeps the entry that moved into the freed slot
                // from being skipped.
                if (totalDamageRanges[i].MinValue < 0.1f && totalDamageRanges[i].MaxValue < 0.1f)
                {
                    totalDamageRanges.RemoveAt(i);
                    i--;
                }
            }

            if (replacedWeapon)
            {
                UnequipItem(targetWeapon, false);
                EquipItem(inv.CurrentlyEquipedWeapon, false);
            }

            //lastly we sort the damages based on their range
            //the higher the average, the lower index, basically sort from highest to lowest
            totalDamageRanges.Sort((x, y) => -(x.MinValue + x.MaxValue).CompareTo(y.MinValue + y.MaxValue));
            return totalDamageRanges.ToArray();
        }

        public override float CalculateCriticalMultiplier()
        {
            // Converts the percentage stat into a multiplier: 150 becomes 1.5.
            return GetStatAmount(StatType.CriticalStrikeDamage) / 100;
        }

        /// <summary>
        /// Player movement speed is based on the out-of-combat speed. While attacking, it is scaled
        /// by the equipped weapon's MovespeedWhileActive percentage, so a speed of 6 at 50 gives 3.
        /// While using the off-hand, the off-hand item's percentage applies, or full speed if none
        /// is equipped.
        /// </summary>
        public override float CurrentRunSpeed
        {
            get
            {
                var inv = ((S_Player_Character)_owner).Inventory;
                if (_owner.IsAttacking)
                {
                    float attackModifier = (inv.CurrentlyEquipedWeapon.MovespeedWhileActive / 100f);
                    return outOfCombatRunSpeed * attackModifier;
                }
                else if (_owner.AnimationController.IsUsingOffHand)
                {
                    float attackModifier = (inv.CurrentlyEquippedOffhand != null ? (inv.CurrentlyEquippedOffhand.MovespeedWhileActive / 100f) : 1);
                    return outOfCombatRunSpeed * attackModifier;
                }
                return outOfCombatRunSpeed;
            }
        }

        /// <summary>
        /// Overwrites the stack count instead of adding to it, then syncs the buff; zero or less
        /// removes it.
        /// </summary>
        public void SetBonusXPStacks(int newStacks)
        {
            _bonusXPStacks = newStacks;
            UpdateBonusXPStacks();
        }
    }
}
