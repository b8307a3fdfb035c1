/*
 * Builds and hands out skill instances for the player. It keeps a filtered list of skill configs
 * that may currently be offered, draws level-up and verdal choices from it, and maps each skill
 * type to its concrete instance class. Init must run first: it sets the single static instance
 * that the static members read, and it builds the offer list. RegisterPlayer then hooks the
 * player's level-up event and rebuilds the list so that owned skills are counted. The list is also
 * rebuilt whenever the prophecy manager reports a change to locked or upgraded skills. Shown
 * choices and banishes are written to the world save data, so a pending offer is restored rather
 * than drawn again.
 */
#region

using System;
using System.Collections.Generic;
using FMODUnity;
using CyroRia.Characters;
using CyroRia.Inventory;
using CyroRia.ProphecyCards;
using CyroRia.Stats;
using CyroRia.UI;
using CyroRia.World;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

#endregion

namespace CyroRia.Skills
{
    public class S_SkillsGenerator : MonoBehaviour
    {
        /// <summary>
        /// Set by Init. Every static accessor and static method except CreateSkillInstance
        /// dereferences it, so calling them before Init throws.
        /// </summary>
        private static S_SkillsGenerator _instance;

        /// <summary>
        /// Config used only by CreateDashSkillInstance. It is not part of any offer pool.
        /// </summary>
        [SerializeField] private SO_SkillConfig dashConfig;
        /// <summary>
        /// Base configs for the offerable skills. UpdateAvailableSkillsPool, GenerateSkills,
        /// GetAllRegisteredSkills and the base-instance creators walk this array in order, and on
        /// each path the first match for a type wins.
        /// </summary>
        [SerializeField] private SO_SkillConfig[] skillsPool;
        /// <summary>
        /// Configs searched only as a fallback, by GetConfigForSkill and GenerateSkillOfType, after
        /// skillsPool has no match. They never enter the offer pool.
        /// </summary>
        [SerializeField] private SO_SkillConfig[] itemsSkillsPool;
        /// <summary>
        /// Replacement configs. One of these takes the place of the base config of the same
        /// SkillType in the offer pool once the prophecy manager lists that type as upgraded.
        /// </summary>
        [SerializeField] private SO_SkillConfig[] upgradedSkillsPool;
        /// <summary>
        /// Shared config given to every S_Skill_VerdalBonus built in GetVerdalOptions. The spirit
        /// passed alongside it tells the bonuses apart.
        /// </summary>
        [SerializeField] private SO_SkillConfig_Verdal verdalConfig;
        [SerializeField] private SO_SkillConfig[] startingSkillsPool;

        private S_Player_Character _playerCharacter;

        /// <summary>
        /// Stays null when Init receives no UI. In that case no confirmation listener is attached.
        /// </summary>
        private S_UI_IngameUI ingameUI;
        
        /// <summary>
        /// Holds the prophecy manager's list itself rather than a copy. It is reassigned whenever
        /// OnLockedSkillsChanged fires.
        /// </summary>
        private List<SkillType> _lockedSkills;
        /// <summary>
        /// Types removed from level-up draws and from GetRandomAvailableSkillFromPool.
        /// OverrideBanishedSkills can replace it with a list loaded from elsewhere, and BanishSkill
        /// appends to it without checking for duplicates.
        /// </summary>
        private List<SkillType> _banishedSkills;
        private List<VerdalSpirits> _banishedVerdals;
        /// <summary>
        /// Snapshot of the prophecy manager's upgraded list, taken during the last rebuild.
        /// UpdateAvailableSkillsPool compares against it to find which types were newly upgraded.
        /// </summary>
        private List<SkillType> _upgradedSkills;

        /// <summary>
        /// Recomputed from scratch by UpdateAvailableSkillsPool. It holds each base config that is
        /// owned or not locked, or the upgraded config in its place, and it is the source for
        /// level-up draws and group-unlock queries.
        /// </summary>
        private List<SO_SkillConfig> _availableSkillsPool;

        /// <summary>
        /// Invoked only with the types upgraded since the previous rebuild, never with the full
        /// list.
        /// </summary>
        private UnityEvent<List<SkillType>> _onSkillsUpgraded;
        
        public static UnityEvent<List<SkillType>> OnUpgradedSkillsChanged => _instance._onSkillsUpgraded;
        public static List<SkillType> BanishedSkills => _instance._banishedSkills;
        public static List<VerdalSpirits> BanishedVerdals => _instance._banishedVerdals;
        
        /// <summary>
        /// Sets the singleton and wires the prophecy listeners. The order matters: _upgradedSkills,
        /// _onSkillsUpgraded and _lockedSkills must all exist before the final
        /// UpdateAvailableSkillsPool call, because that method copies the first, may invoke the
        /// second and calls Contains on the third.
        /// </summary>
        public void Init(S_UI_IngameUI ingameUI)
        {
            _instance = this;
            
            _upgradedSkills = new List<SkillType>();
            _onSkillsUpgraded = new UnityEvent<List<SkillType>>();

            if (ingameUI != null)
            {
                this.ingameUI = ingameUI;
                this.ingameUI.LevelUpController.OnSkillConfirmed.AddListener(OnSkillConfirmedSelection);
            }
            
            _lockedSkills = S_PropheciesManager.LockedSkills;
            _banishedSkills = new List<SkillType>();
            _banishedVerdals = new List<VerdalSpirits>();
            
            // Locked changes re-read the manager's list before rebuilding, since the manager may
            // hand out a different list object. Upgrade changes only need a rebuild, because the
            // rebuild reads UpgradedSkills itself.
            S_PropheciesManager.OnLockedSkillsChanged.AddListener(() =>
            {
                _lockedSkills = S_PropheciesManager.LockedSkills;
                UpdateAvailableSkillsPool();
            });

            S_PropheciesManager.OnUpgradedSkillsChanged.AddListener(UpdateAvailableSkillsPool);

            UpdateAvailableSkillsPool();
        }
        
        
        /// <summary>
        /// The cast requires the player's Stats to be an S_StatsController_Player, otherwise it
        /// throws. The rebuild afterwards lets skills the player already owns pass the locked
        /// filter.
        /// </summary>
        public void RegisterPlayer(S_Player_Character player)
        {
            _playerCharacter = player;
            ((S_StatsController_Player) player.Stats).OnLevelUp.AddListener(OnPlayerLevelUp);
            UpdateAvailableSkillsPool();
        }

        /// <summary>
        /// Queues a level-up reward only while the player can still take skill choices. Level-ups
        /// past that point give nothing here.
        /// </summary>
        private void OnPlayerLevelUp()
        {
            if (_playerCharacter.Skills.CanGainSkillChoices)
            {
                S_LevelUp levelUp = new S_LevelUp();
                ingameUI.AddRewardToQueue(levelUp);
            }
        }
        
        /// <summary>
        /// Clears the saved shown choices first, so the next level-up draws fresh options instead
        /// of restoring these. A null skill, meaning nothing was picked, still clears them.
        /// </summary>
        private void OnSkillConfirmedSelection(S_SkillInstance skill)
        {
            S_WorldManager.WorldData.ResetSkillsShown();

            if (skill != null)
            {
                _playerCharacter.Skills.AddSkill(skill, true);
            }
        }

        /// <summary>
        /// Draws level-up choices by weighted sampling without replacement from the available
        /// configs that suit the character and are not banished. Each choice is offered one level
        /// above the player's base level of that skill, so an unowned skill presumably starts at
        /// base level plus one.
        /// </summary>
        public S_SkillInstance[] GenerateLevelUpSkills(bool playerDependant)
        {
            if (_playerCharacter == null)
                _playerCharacter = S_Player_Character.instance;
            
            List<S_DropTableDefinition> pool = new List<S_DropTableDefinition>(_availableSkillsPool.Count);
            for (int i = 0; i < _availableSkillsPool.Count; i++)
            {
                if (_availableSkillsPool[i].CanSpawnForCharacter(_playerCharacter) && !_banishedSkills.Contains(_availableSkillsPool[i].SkillType))
                {
                    // Every entry gets the same weight, so each draw is uniform over what remains
                    // in the pool.
                    int frequency = 100;
                    S_DropTableDefinition element = new S_DropTableDefinition
                    {
                        Item = _availableSkillsPool[i],
                        Frequency = frequency
                    };
                    pool.Add(element);
                }
            }

            List<S_SkillInstance> result = new List<S_SkillInstance>();
            // With playerDependant false the count is a fixed three, even if the pool is smaller.
            // Once the pool is empty the inner loop finds nothing and the result just comes out
            // shorter. With playerDependant true the count is the smaller of SkillsPerLevelUp and
            // the pool size.
            int instancesCount = 3;
            if (playerDependant)
                instancesCount = _playerCharacter.SkillsPerLevelUp < pool.Count ? _playerCharacter.SkillsPerLevelUp : pool.Count;
            
            for (int i = 0; i < instancesCount; i++)
            {
                // The total is recomputed on every draw because the previous pick was removed.
                // Example: four entries give 400, and after one pick the total drops to 300.
                int totalFrequency = 0;
                for (int j = 0; j < pool.Count; j++)
                {
                    totalFrequency += pool[j].Frequency;
                }

                int random = Random.Range(0, totalFrequency);

                int cumulativeFrequency = 0;
                // Walks the pool as consecutive ranges of width Frequency. Example: with four
                // entries and random = 250, the ranges are [0,100), [100,200), [200,300) and
                // [300,400), so index 2 is chosen.
                for (int j = 0; j < pool.Count; j++)
                {
                    int frequency = pool[j].Frequency;
                    int start = cumulativeFrequency;
                    int end = cumulativeFrequency + frequency;

                    if (start <= random && end > random && pool[j].Item != null)
                    {
                        SO_SkillConfig config = (SO_SkillConfig) pool[j].Item;
                        S_SkillInstance instance = CreateSkillInstance(_playerCharacter, config, _playerCharacter.Skills.GetBaseLevelOfSkill(config.SkillType) + 1);
                        
                        result.Add(instance);
                        // Removing the pick stops the same skill from appearing twice among one
                        // set of choices.
                        pool.RemoveAt(j);
                        break;
                    }

                    cumulativeFrequency += frequency;
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Rebuilds instances for previously shown skill types so that a pending level-up offer
        /// looks the same after a reload. Each level is recomputed from the player's current base
        /// level plus one.
        /// </summary>
        public S_SkillInstance[] GetSkillInstancesForLevelUp(List<SkillType> types)
        {
            if (_playerCharacter == null)
                _playerCharacter = S_Player_Character.instance;

            // With free slots any shown type can still be taken. Without them, only types the
            // player already owns can be taken, because picking one would level it up.
            bool addNewSkills = _playerCharacter.Skills.RemainingSkillSlots > 0;

            S_SkillInstance[] result = new S_SkillInstance[types.Count];
            
            if (!addNewSkills)
            {
                bool generateNew = false;
                
                // Finding a single unowned type among the shown ones is enough to throw the whole
                // saved offer away and draw a new one.
                for (int i = 0; i < types.Count; i++)
                {
                    if (!_playerCharacter.Skills.HasSkillOfType(types[i], false))
                    {
                        generateNew = true;
                        break;
                    }
                }

                if (generateNew)
                {
                    // Uses the player-dependent count. The passed list is cleared and refilled
                    // with the new types, so the caller's list changes too, and is then saved as
                    // the shown set.
                    result = GenerateLevelUpSkills(true);
                    types.Clear();

                    for (int i = 0; i < result.Length; i++)
                    {
                        types.Add(result[i].SkillType);
                    }

                    S_WorldManager.WorldData.SetSkillsShown(types);

                    return result;
                }
            }
            
            for (int i = 0; i < types.Count; ++i)
            {
                // The lookup is in the available pool, so an upgraded config is used when one is
                // in effect. A type no longer in the pool, for example one that is now locked and
                // not owned, leaves a null slot at that index.
                SO_SkillConfig config = _availableSkillsPool.Find(x =>
                 x.SkillType == types[i]);

                if (config != null)
                {
                    S_SkillInstance instance = CreateSkillInstance(_playerCharacter, config, _playerCharacter.Skills.GetBaseLevelOfSkill(config.SkillType) + 1);
                    
                    result[i] = instance;
                }
            }

            return result;
        }

        /// <summary>
        /// Offers skills for removal. It copies each active skill not tagged Character at its base
        /// level, then keeps the lowest-levelled ones. Example: levels 3, 1 and 2 with number 2 are
        /// sorted to 1, 2, 3 and trimmed to 1 and 2. A number of zero or less returns an empty
        /// array.
        /// </summary>
        public S_SkillInstance[] GenerateRemovableSkills(int number)
        {
            if (_playerCharacter == null)
                _playerCharacter = S_Player_Character.instance;

            List<S_SkillInstance> pool = new List<S_SkillInstance>();

            foreach(S_SkillInstance skill in _playerCharacter.Skills.ActiveSkills)
            {
                if (!skill.SkillTags.Contains(SkillTags.Character))
                {
                    S_SkillInstance newInstance = CreateSkillInstance(_playerCharacter, skill.GetConfig(),
                        _playerCharacter.Skills.GetBaseLevelOfSkill(skill.GetConfig().SkillType));
                    pool.Add(newInstance);
                }
            }
            
            // List.Sort is not stable, so skills of equal level may come out in any order. That
            // can change which ones survive the trim.
            pool.Sort((a, b) => a.CurrentSkillLevel.CompareTo(b.CurrentSkillLevel));

            while (pool.Count > number)
            {
                pool.RemoveAt(pool.Count - 1);
            }
            
            return pool.ToArray();
        }

        /// <summary>
        /// Counts a group as unlocked only when one of its configs is in the available pool. A
        /// locked, unowned skill therefore does not unlock its group.
        /// </summary>
        public static bool SkillGroupUnlocked(SkillGroup group)
        {
            for (int i = 0; i < _instance._availableSkillsPool.Count; i++)
            {
                if (_instance._availableSkillsPool[i].SkillGroup == group)
                {
                    return true;
                }
            }

            return false;
        }
        
        public static int SkillGroupUnlockedCount(SkillGroup group)
        {
            int result = 0;
            for (int i = 0; i < _instance._availableSkillsPool.Count; i++)
            {
                if (_instance._availableSkillsPool[i].SkillGroup == group)
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Lets other systems force a rebuild of the offer pool, for example after the player's
        /// skills change, since ownership affects the pool.
        /// </summary>
        public static void ForceUpdateAvailableSkillsPool()
        {
            _instance.UpdateAvailableSkillsPool();
        }
        
        /// <summary>
        /// Rebuilds the offer pool. Owned skills always enter. Unowned skills enter only when not
        /// locked. An upgraded config replaces the base one when the type is upgraded and such a
        /// config exists. Example: an owned but locked type goes in as its base config and is
        /// swapped for its upgraded config if it has been upgraded. Afterwards the method reports
        /// which types became upgraded since the last rebuild.
        /// </summary>
        private void UpdateAvailableSkillsPool()
        {
            _availableSkillsPool = new List<SO_SkillConfig>();
            
            List<SkillType> newUpgraded = new List<SkillType>();
            // Copied before the reassignment below. If the manager returns the same list object it
            // has changed in place, the copy is the only record of what was upgraded at the last
            // rebuild.
            List<SkillType> tempLastUpgraded = new List<SkillType>(_upgradedSkills);
            _upgradedSkills = S_PropheciesManager.UpgradedSkills;
            
            for (int i = 0; i < skillsPool.Length; i++)
            {
                SO_SkillConfig config = skillsPool[i];
                
                bool shouldSkipChecks = false;

                // Before RegisterPlayer, and while the player instance is unknown, no skill counts
                // as owned. At that point only the locked filter applies.
                if (_playerCharacter != null && _playerCharacter.Skills.HasSkillOfType(config.SkillType, false))
                {
                    _availableSkillsPool.Add(config);
                    shouldSkipChecks = true;
                }

                if (shouldSkipChecks || !_lockedSkills.Contains(config.SkillType))
                {
                    bool hasUpgradedVersion = false;

                    if (_upgradedSkills.Contains(config.SkillType))
                    {
                        for (int j = 0; j < upgradedSkillsPool.Length; j++)
                        {
                            if (upgradedSkillsPool[j].SkillType == config.SkillType)
                            {
                                // Remove is there for the owned case, where the base config was
                                // already added above. For an unowned skill it finds nothing, and
                                // the upgraded config is simply added.
                                _availableSkillsPool.Remove(config);
                                _availableSkillsPool.Add(upgradedSkillsPool[j]);
                                hasUpgradedVersion = true;
                                break;
                            }
                        }
                    }

                    // Skipped when the skill is owned, because it was already added, and when an
                    // upgraded version took its place.
                    if (!hasUpgradedVersion && !shouldSkipChecks)
                    {
                        _availableSkillsPool.Add(config);
                    }
                }
            }

            // Any type in the new list that was not in the snapshot counts as newly upgraded. On
            // the call from Init the snapshot is empty, so every current upgrade counts.
            for (int i = 0; i < _upgradedSkills.Count; i++)
            {
                if (!tempLastUpgraded.Contains(_upgradedSkills[i]))
                {
                    newUpgraded.Add(_upgradedSkills[i]);
                }
            }

            if (newUpgraded.Count > 0)
            {
                _onSkillsUpgraded.Invoke(newUpgraded);
            }
        }

        /// <summary>
        /// Looks up the base pool first and then the item pool, never the upgraded pool. It returns
        /// null when the type is in neither.
        /// </summary>
        public static SO_SkillConfig GetConfigForSkill(SkillType type)
        {
            for (int i = 0; i < _instance.skillsPool.Length; i++)
            {
                if (_instance.skillsPool[i].SkillType == type)
                {
                    return _instance.skillsPool[i];
                }
            }

            for (int i = 0; i < _instance.itemsSkillsPool.Length; ++i)
            {
                if (_instance.itemsSkillsPool[i].SkillType == type)
                {
                    return _instance.itemsSkillsPool[i];
                }
            }

            return null;
        }

        public static SO_SkillConfig GetStartingSkillConfig(SkillType type)
        {
            for (int i = 0; i < _instance.startingSkillsPool.Length; i++)
            {
                if (_instance.startingSkillsPool[i].SkillType == type)
                {
                    return _instance.startingSkillsPool[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers the available pool, so an upgraded config is used when one is in effect. It
        /// falls back to the base pool and then the item pool. The instance is created at level 1,
        /// owned by the player, and the result is null if nothing matches.
        /// </summary>
        public static S_SkillInstance GenerateSkillOfType(SkillType type)
        {
            if (_instance._playerCharacter == null)
            {
                _instance._playerCharacter = S_Player_Character.instance;
            }

            for (int i = 0; i < _instance._availableSkillsPool.Count; i++)
            {
                if (_instance._availableSkillsPool[i].SkillType == type)
                {
                    return CreateSkillInstance(_instance._playerCharacter, _instance._availableSkillsPool[i]);
                }
            }
            
            for (int i = 0; i < _instance.skillsPool.Length; ++i)
            {
                if (_instance.skillsPool[i].SkillType == type)
                {
                    return CreateSkillInstance(_instance._playerCharacter, _instance.skillsPool[i]);
                }
            }

            for (int i = 0; i < _instance.itemsSkillsPool.Length; ++i)
            {
                if (_instance.itemsSkillsPool[i].SkillType == type)
                {
                    return CreateSkillInstance(_instance._playerCharacter, _instance.itemsSkillsPool[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// The result follows skillsPool order, not the order of skillTypes. Requested types with
        /// no base config are silently left out.
        /// </summary>
        public static List<SO_SkillConfig> GetSkillDefinitions(SkillType[] skillTypes)
        {
            List<SO_SkillConfig> result = new List<SO_SkillConfig>();
            
            for (int i = 0; i < _instance.skillsPool.Length; i++)
            {
                var skill = _instance.skillsPool[i];
                
                if (skillTypes.Contains(skill.SkillType))
                {
                    result.Add(skill);
                    continue;
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Same filter as GetSkillDefinitions, applied to the upgraded configs instead of the base
        /// ones.
        /// </summary>
        public static List<SO_SkillConfig> GetSkillUpgrades(SkillType[] skillTypes)
        {
            List<SO_SkillConfig> result = new List<SO_SkillConfig>();

            for (int i = 0; i < _instance.upgradedSkillsPool.Length; i++)
            {
                var skill = _instance.upgradedSkillsPool[i];

                if (skillTypes.Contains(skill.SkillType))
                {
                    result.Add(skill);
                    continue;
                }
            }

            return result;
        }
        
        /// <summary>
        /// With shown true, restores the saved offer if there is one; otherwise it draws a
        /// player-dependent number of choices and saves them as shown. With shown false it draws
        /// three choices and saves nothing, so the saved offer is left as it was.
        /// </summary>
        public static S_SkillInstance[] GetLevelUpSkills(bool shown = true)
        {
            if (shown && S_WorldManager.WorldData.LastShownSkills.Count > 0)
            { 
                // Passes the saved list itself. GetSkillInstancesForLevelUp may clear and refill
                // it when it replaces the offer.
                return _instance.GetSkillInstancesForLevelUp(S_WorldManager.WorldData.LastShownSkills);
            }
            else
            {
                S_SkillInstance[] skillInstances = _instance.GenerateLevelUpSkills(shown);
                
                List<SkillType> skillTypes = new List<SkillType>();
                for (int i = 0; i < skillInstances.Length; i++)
                {
                    skillTypes.Add(skillInstances[i].SkillType);
                }

                if (shown)
                {
                    S_WorldManager.WorldData.SetSkillsShown(skillTypes);
                }
                
                return skillInstances;
            }
        }
        
        public static S_SkillInstance[] GetRemovableSkills(int number)
        {
            return _instance.GenerateRemovableSkills(number);
        }

        /// <summary>
        /// Only queues the reward. The actual options come from GetVerdalOptions, which the queued
        /// choice presumably calls with the same list.
        /// </summary>
        public static void GenerateVerdalChoices(List<VerdalSpirits> availableChoices)
        {
            _instance.ingameUI.AddRewardToQueue(new S_VerdalChoice(availableChoices));
        }
        
        /// <summary>
        /// Removes banished spirits from the caller's list in place. It then either reuses the
        /// saved verdal offer or draws up to three distinct spirits at random from a copy of that
        /// list. Example: five choices with one banished leave four, and three of them are drawn.
        /// </summary>
        public static S_SkillInstance[] GetVerdalOptions(List<VerdalSpirits> availableChoices)
        {
            for (int i = 0; i < _instance._banishedVerdals.Count; i++)
            {
                availableChoices.Remove(_instance._banishedVerdals[i]);
            }
            
            // The result size comes from the current choices, or from the saved verdals when they
            // are reused, and the choices are saved again so the offer survives sessions.
            S_SkillInstance[] result = new S_SkillInstance[Mathf.Min(3, availableChoices.Count)];
            
            // When a saved offer exists, this list is replaced by the save data's own list. That
            // same list is then passed back to SetVerdalBonusesShown.
            List<VerdalSpirits> verdals = new List<VerdalSpirits>(3);

            if (S_WorldManager.WorldData.LastShownVerdals.Count > 0)
            {
                verdals = S_WorldManager.WorldData.LastShownVerdals;
            }
            else
            {
                List<VerdalSpirits> tempAvailableChoices = new List<VerdalSpirits>(availableChoices);
                
                for (int i = 0; i < result.Length; i++)
                {
                    VerdalSpirits type = tempAvailableChoices.GetRandomItemAndRemove();
                    verdals.Add(type);
                }
            }

            if (result.Length != verdals.Count)
            {
                // Only happens when saved verdals are reused and their count differs from the
                // current number of choices, for example after a banish.
                Array.Resize(ref result, verdals.Count);
            }

            for (int i = 0; i < verdals.Count; i++)
            {
                // Verdal bonuses are created with no owner and all share verdalConfig; only the
                // spirit differs.
                result[i] = new S_Skill_VerdalBonus(null, _instance.verdalConfig, verdals[i]);
            }

            S_WorldManager.WorldData.SetVerdalBonusesShown(verdals);
            return result;
        }

        /// <summary>
        /// Builds instances only from skillsPool, one level above the player's base level. A type
        /// with no base config leaves null at its index. If several base configs share a type, the
        /// inner loop keeps going and the last match wins.
        /// </summary>
        public static S_SkillInstance[] GenerateSkills(List<SkillType> skillTypes)
        {
            if (_instance._playerCharacter == null)
                _instance._playerCharacter = S_Player_Character.instance;
            
            S_SkillInstance[] result = new S_SkillInstance[skillTypes.Count];
            
            for (int j = 0; j < skillTypes.Count; j++)
            {
                for (int i = 0; i < _instance.skillsPool.Length; i++)
                {
                    if (_instance.skillsPool[i].SkillType == skillTypes[j])
                    {
                        SO_SkillConfig config = _instance.skillsPool[i];

                        S_SkillInstance instance = CreateSkillInstance(_instance._playerCharacter, config,
                            _instance._playerCharacter.Skills.GetBaseLevelOfSkill(config.SkillType) + 1);
                        result[j] = instance;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Banishing drops the type from future draws and from the saved shown list, uses up one
        /// banish, and saves the world at once so the change persists.
        /// </summary>
        public static void BanishSkill(SkillType skillType)
        {
            _instance._banishedSkills.Add(skillType);
            S_WorldManager.WorldData.RemoveSkillFromShownList(skillType);
            S_WorldManager.WorldData.PlayerSaveData.BanishUsed();
            S_WorldManager.SaveWorld();
        }
        
        /// <summary>
        /// A null argument keeps the current list. Otherwise the given list is stored by reference,
        /// so later banishes append to the caller's list.
        /// </summary>
        public void OverrideBanishedSkills(List<SkillType> banishedSkills)
        {
            if (banishedSkills != null)
                _banishedSkills = banishedSkills;
        }
        
        public static void BanishVerdal(VerdalSpirits spirit)
        {
            _instance._banishedVerdals.Add(spirit);
            S_WorldManager.WorldData.RemoveVerdalFromShownList(spirit);
            S_WorldManager.WorldData.PlayerSaveData.BanishUsed();
            S_WorldManager.SaveWorld();
        }
        
        public void OverrideBanishedVerdals(List<VerdalSpirits> banishedVerdals)
        {
            if (banishedVerdals != null)
                _banishedVerdals = banishedVerdals;
        }

        /// <summary>
        /// Draws from the whole available pool, banished skills included. Compare
        /// GetRandomAvailableSkillFromPool.
        /// </summary>
        public static SkillType GetRandomSkillFromPool()
        {
            return _instance._availableSkillsPool.GetRandomItem().SkillType;
        }
        
        public static SkillType GetRandomAvailableSkillFromPool()
        {
            // Works on a copy so that removing banished types leaves the real pool untouched.
            List<SO_SkillConfig> options = new List<SO_SkillConfig>(_instance._availableSkillsPool);

            for (int i = 0; i < _instance._banishedSkills.Count; i++)
            {
                // RemoveAll runs immediately, so capturing i in the lambda is only read during
                // that call.
                options.RemoveAll(x => x.SkillType == _instance._banishedSkills[i]);
            }
            
            // SkillType.None signals that every available skill is banished or the pool is empty.
            if (options.Count == 0)
            {
                return SkillType.None;
            }
            
            return options.GetRandomItem().SkillType;
        }

        /// <summary>
        /// The owner can be any character, not only the player. The dash is created at level 1.
        /// </summary>
        public static S_SkillInstance CreateDashSkillInstance(S_Character owner)
        {
            return CreateSkillInstance(owner, _instance.dashConfig);
        }
        
        /// <summary>
        /// Creates an instance with no owner from the base config, ignoring upgrades. It returns
        /// null if Init has not run or the type has no base config.
        /// </summary>
        public static S_SkillInstance CreateBaseSkillInstance(SkillType type)
        {
            if (_instance == null)
            {
                return null;
            }
            
            for (int i = 0; i < _instance.skillsPool.Length; i++)
            {
                if (_instance.skillsPool[i].SkillType == type)
                {
                    return CreateSkillInstance(null, _instance.skillsPool[i]);
                }
            }

            return null;
        }
        
        /// <summary>
        /// Same lookup as CreateBaseSkillInstance, but the player is the owner.
        /// </summary>
        public static S_SkillInstance CreateSkillInstanceOfTypeForPlayer(SkillType type)
        {
            if (_instance == null)
            {
                return null;
            }
            
            for (int i = 0; i < _instance.skillsPool.Length; i++)
            {
                if (_instance.skillsPool[i].SkillType == type)
                {
                    return CreateSkillInstance(S_Player_Character.instance, _instance.skillsPool[i]);
                }
            }

            return null;
        }
        
        /// <summary>
        /// Unlike the base-config creators, this uses the available pool, so an upgraded config is
        /// picked when one applies. A locked, unowned type yields null.
        /// </summary>
        public static S_SkillInstance CreateSkillInstanceFromAvailablePool(SkillType type)
        {
            if (_instance == null)
            {
                return null;
            }
            
            for (int i = 0; i < _instance._availableSkillsPool.Count; i++)
            {
                if (_instance._availableSkillsPool[i].SkillType == type)
                {
                    return CreateSkillInstance(S_Player_Character.instance, _instance._availableSkillsPool[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// Creates an instance with no owner from the upgraded config, whether or not that upgrade
        /// is currently in effect.
        /// </summary>
        public static S_SkillInstance CreateUpgradedSkillInstance(SkillType type)
        {
            if (_instance == null)
            {
                return null;
            }

            for (int i = 0; i < _instance.upgradedSkillsPool.Length; i++)
            {
                if (_instance.upgradedSkillsPool[i].SkillType == type)
                {
                    return CreateSkillInstance(null, _instance.upgradedSkillsPool[i]);
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a SkillType to its concrete instance class. Any new skill type needs a case here.
        /// Each config is converted with as, so a config asset of the wrong subclass reaches the
        /// constructor as null instead of throwing at this point.
        /// </summary>
        public static S_SkillInstance CreateSkillInstance(S_Character owner, SO_SkillConfig config, int desiredLevel = 1)
        {
            switch (config.SkillType)
            {
                case SkillType.ToxicTrap:
                    return new S_Skill_ToxicTrap(owner, config as SO_SkillConfig_ToxicTrap, desiredLevel);

                case SkillType.VenomousCoating:
                    return new S_Skill_VenomousCoating(owner, config as SO_SkillConfig_VenomousCoating, desiredLevel);

                case SkillType.CausticBomb:
                    return new S_Skill_CausticBomb(owner, config as SO_SkillConfig_CausticBomb, desiredLevel);

                case SkillType.ThundergodsWrath:
                    return new S_Skill_ThundergodsWrath(owner, config as SO_SkillConfig_ThundergodsWrath, desiredLevel);

                case SkillType.CycloneStrike:
                    return new S_Skill_CycloneStrike(owner, config as SO_SkillConfig_CycloneStrike, desiredLevel);

                case SkillType.Windfury:
                    return new S_Skill_Windfury(owner, config as SO_SkillConfig_Windfury, desiredLevel);

                case SkillType.Spark:
                    return new S_Skill_Spark(owner, config as SO_SkillConfig_Spark, desiredLevel);

                case SkillType.Tornado:
                    return new S_Skill_Tornado(owner, config as SO_SkillConfig_Tornado, desiredLevel);

                case SkillType.BurningBlood:
                    return new S_Skill_BurningBlood(owner, config as SO_SkillConfig_BurningBlood, desiredLevel);

                case SkillType.Execute:
                    return new S_Skill_Execute(owner, config as SO_SkillConfig_Execute, desiredLevel);

                case SkillType.Charge:
                return new S_Skill_Charge(owner, config as SO_SkillConfig_Charge, desiredLevel);
                
                case SkillType.Berserk:
                    return new S_Skill_Berserk(owner, config as SO_SkillConfig_Berserk, desiredLevel);

                // Both types share one instance class and config type. They differ only through
                // the config asset passed in.
                case SkillType.SwirlingCarnage:
                case SkillType.SwirlingArcana:
                    return new S_Skill_SwirlingCarnage(owner, config as SO_SkillConfig_SwirlingCarnage, desiredLevel);

                case SkillType.Retribution:
                    return new S_Skill_Retribution(owner, config as SO_SkillConfig_Retribution, desiredLevel);

                case SkillType.HoldingGrudges:
                    return new S_Skill_HoldingGrudges(owner, config as SO_SkillConfig_HoldingGrudges, desiredLevel);

                case SkillType.Trample:
                    return new S_Skill_Trample(owner, config as SO_SkillConfig_Trample, desiredLevel);

                case SkillType.Impact:
                    return new S_Skill_Impact(owner, config as SO_SkillConfig_Impact, desiredLevel);

                case SkillType.Meteor:
                    return new S_Skill_Meteor(owner, config as SO_SkillConfig_Meteor, desiredLevel);

                case SkillType.EmberTrail:
                    return new S_Skill_EmberTrail(owner, config as SO_SkillConfig_EmberTrail, desiredLevel);

                case SkillType.MagmaOrb:
                    return new S_Skill_MagmaOrb(owner, config as SO_SkillConfig_MagmaOrb, desiredLevel);

                case SkillType.DragonsBreath:
                    return new S_Skill_DragonsBreath(owner, config as SO_SkillConfig_DragonsBreath, desiredLevel);

                case SkillType.FrozenArmor:
                    return new S_Skill_FrozenArmor(owner, config as SO_SkillConfig_FrozenArmor, desiredLevel);

                case SkillType.PlagueBreath:
                    return new S_Skill_PlagueBreath(owner, config as SO_SkillConfig_PlagueBreath, desiredLevel);

                case SkillType.ShieldBash:
                    return new S_Skill_ShieldBash(owner, config as SO_SkillConfig_ShieldBash, desiredLevel);

                case SkillType.ElementalOverload:
                    return new S_Skill_ElementalOverload(owner,
                        config as SO_SkillConfig_ElementalOverload, desiredLevel);

                case SkillType.HowlingIce:
                    return new S_Skill_HowlingIce(owner, config as SO_SkillConfig_HowlingIce, desiredLevel);

                case SkillType.Frostbite:
                    return new S_Skill_Frostbite(owner, config as SO_SkillConfig_Frostbite, desiredLevel);

                case SkillType.DeathsGamble:
                    return new S_Skill_DeathsGamble(owner, config as SO_SkillConfig_DeathsGamble, desiredLevel);

                case SkillType.TectonicStrike:
                    return new S_Skill_TectonicStrike(owner, config as SO_SkillConfig_TectonicStrike, desiredLevel);

                case SkillType.RatAlphaAura:
                    return new S_Skill_Aura(owner, config as SO_SkillConfig_Aura, desiredLevel);

                case SkillType.Ricochet:
                    // Ricochet and AncientKnowledge both take the generic passive stat config
                    // instead of a dedicated subclass.
                    return new S_Skill_Ricochet(owner, config as SO_SkillConfig_PassiveStatIncrease, desiredLevel);
                
                case SkillType.Deadeye:
                    return new S_Skill_Deadeye(owner, config as SO_SkillConfig_Deadeye, desiredLevel);

                // These two types share the on-demand buff implementation, each with its own
                // config asset.
                case SkillType.ChampionEnrage:
                case SkillType.Enshroud:
                    return new S_Skill_BuffOnDemand(owner, config as SO_SkillConfig_BuffOnDemand, desiredLevel);

                case SkillType.ClericHeal:
                    return new S_Skill_HealOnDemand(owner, config as SO_SkillConfig_HealOnDemand, desiredLevel);

                case SkillType.AncientKnowledge:
                    return new S_Skill_AncientKnowledge(owner, config as SO_SkillConfig_PassiveStatIncrease, desiredLevel);

                case SkillType.Dash:
                    return new S_Skill_Dash(owner, config as SO_SkillConfig_Dash, desiredLevel);

                case SkillType.IceSpears:
                    return new S_Skill_IceSpears(owner, config as SO_SkillConfig_IceSpears, desiredLevel);

                case SkillType.RatKingEruption:
                    return new S_Skill_RatKingErupt(owner, config as SO_SkillConfig_RatKingErupt, desiredLevel);
                
                case SkillType.Verdal:
                    return new S_Skill_Verdal(owner, config as SO_SkillConfig_Verdal, desiredLevel);
                
                case SkillType.RegulatorAttack:
                    return new S_Skill_RegulatorAttack(owner, config as SO_SkillConfig_RegulatorAttack, desiredLevel);
                
                case SkillType.Stormseeker:
                    return new S_Skill_Stormseeker(owner, config as SO_SkillConfig_Stormseeker, desiredLevel);

                case SkillType.HeraldStomp:
                    return new S_Skill_HeraldStomp(owner, config as SO_SkillConfig_HeraldStomp, desiredLevel);

                case SkillType.IstwanHolyJump:
                    return new S_Skill_IstwanHolyJump(owner, config as SO_SkillConfig_IstwanHolyJump, desiredLevel);

                case SkillType.IstwanLightningStrikes:
                    return new S_Skill_IstwanLightningStrikes(owner, config as SO_SkillConfig_IstwanLightningStrikes, desiredLevel);

                case SkillType.MatronArena:
                    return new S_Skill_MatronArena(owner, config as SO_SkillConfig_MatronArena, desiredLevel);

                case SkillType.CarnageReaver:
                    return new S_Skill_CarnageReaver(owner, config as SO_SkillConfig_CarnageReaver, desiredLevel);

                case SkillType.Executioner:
                    return new S_Skill_Executioner(owner, config as SO_SkillConfig_Executioner, desiredLevel);

                case SkillType.BoulderBreaker:
                    return new S_Skill_BoulderBreaker(owner, config as SO_SkillConfig_BoulderBreaker, desiredLevel);

                case SkillType.TwistedCrowEffigy:
                    return new S_Skill_StackOnDeath(owner, config as SO_SkillConfig_StackOnDeath, desiredLevel);

                case SkillType.MatronCrushingBall:
                    return new S_Skill_MatronCrushingBall(owner, config as SO_SkillConfig_MatronCrushingBall, desiredLevel);

                case SkillType.MudmanArmor:
                    return new S_Skill_MudmanArmor(owner, config as SO_SkillConfig_MudmanArmor, desiredLevel);

                case SkillType.MudmanBurn:
                    return new S_Skill_MudmanBurn(owner, config as SO_SkillConfig_MudmanBurn, desiredLevel);

                case SkillType.MonstrosityVenom:
                    return new S_Skill_MonstrosityVenom(owner, config as SO_SkillConfig_MonstrosityVenom, desiredLevel);

                case SkillType.MonstrosityCharge:
                    return new S_Skill_MonstrosityCharge(owner, config as SO_SkillConfig_MonstrosityCharge, desiredLevel);

                case SkillType.MonstrosityCausticSpray:
                    return new S_Skill_MonstrosityCausticSpray(owner, config as SO_SkillConfig_MonstrostiyCausticSpray, desiredLevel);

                case SkillType.SoulDecay:
                    return new S_Skill_SoulDecay(owner, config as SO_SkillConfig_SoulDecay, desiredLevel);

                case SkillType.NecrosisAura:
                    return new S_Skill_NecrosisAura(owner, config as SO_SkillConfig_NecrosisAura, desiredLevel);

                case SkillType.SoulHarvest:
                    return new S_Skill_SoulHarvest(owner, config as SO_SkillConfig_SoulHarvest, desiredLevel);

                case SkillType.Servitor:
                    return new S_Skill_Servitor(owner, config as SO_SkillConfig_Servitor, desiredLevel);

                case SkillType.Corruption:
                    return new S_Skill_Corruption(owner, config as SO_SkillConfig_Corruption, desiredLevel);

                case SkillType.LudwigFrostWave:
                    return new S_Skill_LudwigFrostWave(owner, config as SO_SkillConfig_LudwigFrostWave, desiredLevel);

                case SkillType.ElderAttack:
                    return new S_Skill_ElderAttack(owner, config as SO_SkillConfig_ElderAttack, desiredLevel);

                case SkillType.ElderArcaneSphere:
                    return new S_Skill_ElderArcaneSphere(owner, config as SO_SkillConfig_ElderArcaneSphere, desiredLevel);

                case SkillType.Porcupine:
                    return new S_Skill_Porcupine(owner, config as SO_SkillConfig_Porcupine, desiredLevel);
                
                case SkillType.SaintsKeepsakes:
                    return new S_Skill_SaintsKeepsakes(owner, config as SO_SkillConfig_SaintsKeepsakes, desiredLevel);
                
                case SkillType.Rosethorn:
                    return new S_Skill_Rosethorn(owner, config as SO_SkillConfig_Rosethorn, desiredLevel);
                
                case SkillType.BuffOnChannel:
                    return new S_Skill_BuffOnChannel(owner, config as SO_SkillConfig_BuffOnChannel, desiredLevel);
                
                case SkillType.OccultSacrifice:
                    return new S_Skill_OccultSacrifice(owner, config as SO_SkillConfig_OccultSacrifice, desiredLevel);

                case SkillType.TentacleSpikes:
                    return new S_Skill_TentacleSpikes(owner, config as SO_SkillConfig_TentacleSpikes, desiredLevel);

                case SkillType.PulsarOrb:
                    return new S_Skill_PulsarOrb(owner, config as SO_SkillConfig_PulsarOrb, desiredLevel);
                
                case SkillType.GoreEye:
                    return new S_Skill_GoreEye(owner, config as SO_SkillConfig_GoreEye, desiredLevel);
                
                case SkillType.AstralShower:
                    return new S_Skill_AstralShower(owner, config as SO_SkillConfig_AstralShower, desiredLevel);
                
                case SkillType.DeerCallDead:
                    return new S_Skill_DeerCallDead(owner, config as SO_SkillConfig_DeerCallDead, desiredLevel);
                
                case SkillType.DeerAstralStomp:
                    return new S_Skill_DeerAstralStomp(owner, config as SO_SkillConfig_DeerAstralStomp, desiredLevel);
                
                case SkillType.Cinderstrike:
                    return new S_Skill_Cinderstrike(owner, config as SO_SkillConfig_Cinderstrike, desiredLevel);

                case SkillType.IstwanRevive:
                    return new S_Skill_IstwanRevive(owner, config as SO_SkillConfig_IstwanRevive, desiredLevel);

                case SkillType.TreadsOfVoyage:
                    return new S_Skill_TreadsOfVoyage(owner, config as SO_SkillConfig_TreadsOfVoyage, desiredLevel);
                
                case SkillType.VoidStep:
                    return new S_Skill_VoidStep(owner, config as SO_SkillConfig_VoidStep, desiredLevel);

                // An unmapped type logs an error and returns null. Callers then store or return
                // that null, for example in a level-up result array.
                default:
                    Debug.LogError("Trying to create skill instance of type " + config.SkillType + " but no such skill exists. Ping Valranex to resolve this.");
                    return null;
            }
        }

        /// <summary>
        /// Lists only base-pool types, in pool order. Item and upgraded configs are not included.
        /// </summary>
        public static SkillType[] GetAllRegisteredSkills()
        {
            List<SkillType> types = new List<SkillType>();

            for (int i = 0; i < _instance.skillsPool.Length; i++)
            {
                types.Add(_instance.skillsPool[i].SkillType);
            }

            return types.ToArray();
        }
        
        
        
    }
}
