/*
 * Tracks a character's skills in two lists: active skills that take slots, and ghost skills that
 * run without a slot because stat modifiers or AddSkillOfType grant them. Adding, removing,
 * loading and stat changes all go through UpdateSkillLevels, which recomputes each skill's current
 * level, re-subscribes its actions and updates group counts and max-level records for prophecy
 * progress. Any level change follows the order unsubscribe, set level, subscribe. The owner must
 * drive TickActions and TickActionsFixed so the skills run. Changes are announced through
 * OnSkillsChanged, whose bool tells listeners whether to write save data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyroRia.Characters;
using CyroRia.ProphecyCards;
using CyroRia.Stats;
using CyroRia.World;
using UnityEngine;

namespace CyroRia.Skills
{
    public class S_SkillsController 
    {
        private S_Character owner;
        
        /// <summary>
        /// Slot-holding skills, at most one instance per SkillType; the index doubles as the slot
        /// position written out by SKillsInSlots.
        /// </summary>
        private List<S_SkillInstance> _activeSkills;
        /// <summary>
        /// Skills held without a slot; their current level comes only from modifiers, never from a
        /// base level.
        /// </summary>
        private List<S_SkillInstance> _ghostSkills;
        private S_SkillInstance dashSkill;
        
        public UnityEngine.Events.UnityEvent<bool> OnSkillsChanged;
        public UnityEngine.Events.UnityEvent<S_SkillInstance> OnSkillRemoved;

        /// <summary>
        /// Highest current level seen per skill type, kept across removals so a skill reaching
        /// MAX_SKILL_LEVEL is reported to prophecies once.
        /// </summary>
        private Dictionary<SkillType, int> _maxLevelReachedForSkills;
        /// <summary>
        /// Number of skills per group, cleared and rebuilt on every player UpdateSkillLevels; only
        /// the largest count is reported.
        /// </summary>
        private Dictionary<SkillGroup, int> _skillGroupsCount;

        //Bonus skill Slots
        private int _additionallyUnlockedSkillSlots = 0;
        public S_Skill_Dash DashSkill => dashSkill as S_Skill_Dash;
        public int AdditionalSkillSlots => _additionallyUnlockedSkillSlots;
        /// <summary>
        /// Prophecies subtract and add slots, then the result is capped at MAX_SKILLS; for example
        /// 2 limited, 1 prophecy unlock and 0 bonus give min(6, 6-2+1+0) = 5, while 3 bonus slots
        /// would give min(6, 8) = 6.
        /// </summary>
        public int CurrentMaxSkills => Mathf.Min(MAX_SKILLS, MAX_SKILLS - S_PropheciesManager.SkillSlotsLimitedByProphecies + S_PropheciesManager.UnlockedSkillSlots + _additionallyUnlockedSkillSlots);
        /// <summary>
        /// Can be negative if prophecies shrink the cap below the number of skills already held.
        /// </summary>
        public int RemainingSkillSlots => CurrentMaxSkills - _activeSkills.Count;

        public bool CanGainSkillChoices
        {
            get
            {
                // A choice is possible if a slot is free, or failing that if some active skill can
                // still level up.
                if (RemainingSkillSlots > 0)
                    return true;

                for (int i = 0; i < _activeSkills.Count; i++)
                {
                    if (_activeSkills[i].BaseSkillLevel < _activeSkills[i].MaxDefinedLevel)
                        return true;
                }

                return false;
            }
        }

        private const int MAX_SKILLS = 6;
        public const int MAX_SKILL_LEVEL = 5;
        
        //============================================================
        //Additional Helpers
        //============================================================

        private List<SkillType> _uniqueSkillsFromItems = new List<SkillType>();
        
        /// <summary>
        /// Raising the bonus count notifies the prophecy manager so UI and CurrentMaxSkills
        /// consumers can refresh.
        /// </summary>
        public void UnlockAdditionalSkillSlot()
        {
            _additionallyUnlockedSkillSlots++;
            S_PropheciesManager.OnMaxSkillSlotsChanged.Invoke();
        }
        
        public void UnlockAdditionalSkillSlots(int amount)
        {
            _additionallyUnlockedSkillSlots += amount;
            S_PropheciesManager.OnMaxSkillSlotsChanged.Invoke();
        }

        /// <summary>
        /// Sets the current level directly without re-subscribing; the next UpdateSkillLevels
        /// recomputes and replaces this value.
        /// </summary>
        public bool SetSkillInSlotToLevel(int slot, int level)
        {
            if (slot < 0 || slot >= _activeSkills.Count)
                return false;

            _activeSkills[slot].SetCurrentSkillLevel(level);
            return true;
        }

        //============================================================
        //SkillController
        //============================================================
        
        public S_SkillsController(S_Character character)
        {
            // The ghost list is created before the dash skill and listeners so callbacks fired
            // during setup find valid lists.
            owner = character;

            //create skills list
            _activeSkills = new List<S_SkillInstance>();
            _ghostSkills = new List<S_SkillInstance>();
            
            //Assign events
            OnSkillsChanged = new UnityEngine.Events.UnityEvent<bool>();
            OnSkillRemoved = new UnityEngine.Events.UnityEvent<S_SkillInstance>();
            
            //Setup stats delegates
            if (character is S_Player_Character)
            {
                ((S_StatsController_Player)character.Stats).OnSkillsChanged.AddListener(UpdateSkillLevels);
                
                // Only players get a dash skill; it is kept outside both lists and ticked only in
                // TickActionsFixed.
                dashSkill = S_SkillsGenerator.CreateDashSkillInstance(owner);
                dashSkill.SubscribeActions();
            }

            //For character skill progression
            S_SkillsGenerator.OnUpgradedSkillsChanged.AddListener(UpgradeSkills);

            _maxLevelReachedForSkills = new Dictionary<SkillType, int>();
            _skillGroupsCount = new Dictionary<SkillGroup, int>();
            
            _uniqueSkillsFromItems = new List<SkillType>();
            
            //Bind to the death event to unsubscribe all skills on death
            character.OnDeath.AddListener(UnsubscribeAllSkills);
            // Upgrade notifications are dropped while dead and re-attached on revive, so dead
            // characters do not rebuild skill instances.
            character.OnDeath.AddListener(() => S_SkillsGenerator.OnUpgradedSkillsChanged.RemoveListener(UpgradeSkills));
            character.OnRevive.AddListener(() => S_SkillsGenerator.OnUpgradedSkillsChanged.AddListener(UpgradeSkills));
        }

        /// <summary>
        /// Credits the kill to the active skill of that type if present, otherwise to a ghost of
        /// that type; never both.
        /// </summary>
        public void EnemyKilledBySkill(SkillType skill)
        {
            var activeSkill = _activeSkills.Find(x => x.SkillType == skill);
            if (activeSkill != null)
            {
                activeSkill.Kills++;
                return;
            }

            var ghostSkill = _ghostSkills.Find(x => x.SkillType == skill);
            if (ghostSkill != null)
            {
                ghostSkill.Kills++;
            }
        }

        public void SkillDidDamage(SkillType skill, float amount)
        {
            var activeSkill = _activeSkills.Find(x => x.SkillType == skill);
            if (activeSkill != null)
            {
                activeSkill.DamageDone += amount;
                return;
            }

            var ghostSkill = _ghostSkills.Find(x => x.SkillType == skill);
            if (ghostSkill != null)
            {
                ghostSkill.DamageDone += amount;
            }
        }
        
        //=========Save and Load==========
        
        public void LoadSavedSkills(S_WorldData worldData)
        {
            //Set saved skill slots
            _additionallyUnlockedSkillSlots = worldData.PlayerSaveData.Skills.AdditionalSkillSlots;
            S_PropheciesManager.OnMaxSkillSlotsChanged.Invoke();
            
            //Map the saved skills
            foreach (var skillSaveData in worldData.PlayerSaveData.Skills.SkillData)
            {
                //If the skill is active
                if (_activeSkills.Contains(skillSaveData.Key))
                {
                    // An active skill already in the list keeps its level; only its counters and
                    // stored data are restored.
                    var skill = _activeSkills.Find(x => x.SkillType == skillSaveData.Key);
                    skill.Kills = skillSaveData.Value.Kills;
                    skill.DamageDone = skillSaveData.Value.DamageDone;
                    skill.LoadStoredData(skillSaveData.Value.StoredData);
                    continue;
                }
                //If the skill would be active
                if (skillSaveData.Value.CurrentlyActive)
                {
                    // The base level is set before AddSkill so the level recompute inside AddSkill
                    // uses the saved value; false keeps this load from triggering a save.
                    var skill = S_SkillsGenerator.GenerateSkillOfType(skillSaveData.Key);
                    if (skill != null)
                    {
                        skill.Kills = skillSaveData.Value.Kills;
                        skill.DamageDone = skillSaveData.Value.DamageDone;
                        skill.LoadStoredData(skillSaveData.Value.StoredData);
                        skill.SetBaseLevel(skillSaveData.Value.Level);
                        AddSkill(skill, false);
                    }
                    // Entries whose type is unknown to the generator are skipped without error.
                    continue;
                }
                //If the skill is a ghost
                if (_ghostSkills.Contains(skillSaveData.Key))
                {
                    var skill = _ghostSkills.Find(x => x.SkillType == skillSaveData.Key);
                    skill.Kills = skillSaveData.Value.Kills;
                    skill.DamageDone = skillSaveData.Value.DamageDone;
                    skill.LoadStoredData(skillSaveData.Value.StoredData);
                }
            }
        }

        /// <summary>
        /// Grants a ghost skill, typically from an item, and records the type in
        /// _uniqueSkillsFromItems so UpdateSkillLevels does not remove it when its stat modifier is
        /// zero.
        /// </summary>
        public void AddSkillOfType(SkillType type)
        {
            if (HasSkillOfType(type))
                return;

            //create the new skill instance
            if (!_uniqueSkillsFromItems.Contains(type))
                _uniqueSkillsFromItems.Add(type);
            else
                return;

            // The type stays recorded even when a ghost already exists, so that existing ghost is
            // also protected from removal.
            if (HasSkillOfType(type, true))
                return;
            
            var newGhostSkill = S_SkillsGenerator.GenerateSkillOfType(type);
            // Ghosts created here are subscribed right away, unlike those created inside
            // UpdateSkillLevels, which are subscribed later in the same call.
            newGhostSkill.SubscribeActions();
            
            //add to list of ghost skills
            _ghostSkills.Add(newGhostSkill);
            OnSkillsChanged.Invoke(false);
        }
        
        /// <summary>
        /// Only removes ghosts; an active skill of the same type is left untouched and its item
        /// record is kept.
        /// </summary>
        public void RemoveSkillOfType(SkillType type)
        {
            if (_ghostSkills.Contains(type))
            {
                _uniqueSkillsFromItems.Remove(type);
                var ghostSkill = _ghostSkills.Find(x => x.SkillType == type);
                ghostSkill.UnsubscribeIfSubscribed();
                _ghostSkills.Remove(ghostSkill);
                OnSkillsChanged.Invoke(false);
            }
        }

        /// <summary>
        /// Adds a skill to a slot or, if one of that type is active, raises that skill's base level
        /// by one and discards the passed instance. Player additions also advance compendium
        /// entries keyed by skill name and group.
        /// </summary>
        public void AddSkill(S_SkillInstance skill, bool addToSaveData = true)
        {
            if (owner.IsPlayer)
            {
                S_AccountManager.IncrementCompendiumEntryProgress("SkillName_" + skill.SkillType);
                S_AccountManager.IncrementCompendiumEntryProgress("SkillGroup_" + skill.SkillGroup);
            }

            var existingSkill = false;

            // A Verdal bonus never takes a slot: it is handed to the Verdal skill, which must sit
            // in slot 0, and no level recompute happens.
            if (skill is S_Skill_VerdalBonus verdalBonus)
            {
                //check if right skill is first
                if (_activeSkills[0].SkillType != SkillType.Verdal)
                    return;

                (_activeSkills[0] as S_Skill_Verdal).AddSpirit(verdalBonus);
            }
            else
            {
                // A ghost of the same type is retired because the skill is becoming active; its
                // level would otherwise be counted twice.
                if (_ghostSkills.Contains(skill.SkillType))
                {
                    var ghostSkill = _ghostSkills.Find(x => x.SkillType == skill.SkillType);
                    ghostSkill.UnsubscribeIfSubscribed();
                    _ghostSkills.Remove(ghostSkill);
                }
                
                //check if there is a duplicate skill, in which case increase the level of that skill instead
                for (int i = 0; i < _activeSkills.Count; i++)
                {
                    if (_activeSkills[i].SkillType == skill.SkillType)
                    {
                        existingSkill = true;
                        // For example an active skill at base level 2 picked again becomes base
                        // level 3; its current level is then recomputed below.
                        _activeSkills[i].SetBaseLevel(_activeSkills[i].BaseSkillLevel + 1);
                        break;
                    }
                }

                if (!existingSkill)
                {
                    _activeSkills.Add(skill);
                }
                
                // UpdateSkillLevels raises OnSkillsChanged(false) itself, so listeners see two
                // events on this path: one without and one with the save flag.
                UpdateSkillLevels();
            }

            OnSkillsChanged.Invoke(addToSaveData);
        }

        /// <summary>
        /// True if any active skill has neither the Character nor the Unique tag, meaning the
        /// player holds at least one ordinary skill.
        /// </summary>
        public bool HasNonChracterSkills()
        {
            for (int i = 0; i < _activeSkills.Count; i++)
            {
                if (!_activeSkills[i].SkillTags.Contains(SkillTags.Character) &&
                    !_activeSkills[i].SkillTags.Contains(SkillTags.Unique))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches by type, not by reference, so any instance of the same type removes the active
        /// one. Group counts are not rebuilt until the next UpdateSkillLevels.
        /// </summary>
        public void RemoveSkill(S_SkillInstance skill)
        {
            var foundSkill = _activeSkills.Find(x => x.SkillType == skill.SkillType);
            if (foundSkill == null)
                return;

            foundSkill.UnsubscribeIfSubscribed();
            _activeSkills.Remove(foundSkill);
            
            OnSkillRemoved.Invoke(foundSkill);
            S_WorldManager.OnSkillRemoved.Invoke();
        }

        /// <summary>
        /// For players: rebuilds ghosts from per-skill stat modifiers, then sets each current level
        /// from modifiers and re-subscribes, and recounts groups. For other characters the current
        /// level simply equals the base level.
        /// </summary>
        private void UpdateSkillLevels()
        {
            if (owner is S_Player_Character playerCharacter)
            {
                _skillGroupsCount.Clear();
                
                //update ghost skills first
                S_StatsController_Player statController = (S_StatsController_Player) owner.Stats;
                // Casts each index from 1 to the count of SkillType values minus one to a
                // SkillType, so value 0 is never checked and values beyond that range are never
                // reached.
                var maxLength = Enum.GetValues(typeof(SkillType)).Length;
                for (int i = 1; i < maxLength; i++)
                {
                    var skill = (SkillType) i;
                    // A positive per-skill modifier grants a ghost unless the skill is already
                    // active or ghosted; these new ghosts are subscribed in the ghost loop below.
                    if (statController.GetSkillLevelModifier(skill) > 0)
                    {
                        if (!_activeSkills.Contains(skill) && !_ghostSkills.Contains(skill))
                        {
                            var skillInstance = S_SkillsGenerator.GenerateSkillOfType(skill);
                            _ghostSkills.Add(skillInstance);
                        }
                        continue;
                    }
                    
                    // Ghosts whose modifier dropped to zero or below are removed unless an item
                    // granted them through AddSkillOfType.
                    if (_ghostSkills.Contains(skill) && !_uniqueSkillsFromItems.Contains(skill))
                    {
                        var ghostSkill = _ghostSkills.Find(x => x.SkillType == skill);
                        ghostSkill.UnsubscribeIfSubscribed();
                        _ghostSkills.Remove(ghostSkill);
                    }
                }
                
                // The AllSkills stat is a float rounded to the nearest int; 1.4 adds 1 level and
                // 1.6 adds 2.
                var allSkillsModifier = Mathf.RoundToInt(statController.GetStatAmount(StatType.AllSkills));
                
                for (int i = 0; i < _activeSkills.Count; i++)
                {
                    var skill = _activeSkills[i];
                    
                    var skillGroup = skill.SkillGroup;
                    var groupModifier = statController.GetSkillGroupModifier(skillGroup);
                    
                    var levelModifier = statController.GetSkillLevelModifier(skill.SkillType);
                    
                    skill.UnsubscribeIfSubscribed();
                    // Current level is base + all-skills + group + per-skill modifiers; for
                    // example base 2, AllSkills 1, group 1, per-skill 0 gives 4.
                    skill.SetCurrentSkillLevel(_activeSkills[i].BaseSkillLevel + allSkillsModifier + groupModifier + levelModifier);
                    skill.SubscribeActions();
                    
                    SetMaxLevelOfSkill(skill.SkillType, skill.CurrentSkillLevel);
                    
                    if (skill.SkillGroup != SkillGroup.None)
                        IncrementGroupCount(skill.SkillGroup);
                }
                
                for (int i = 0; i < _ghostSkills.Count; i++)
                {
                    var skill = _ghostSkills[i];
                    var skillGroup = skill.SkillGroup;
                    var groupModifier = statController.GetSkillGroupModifier(skillGroup);
                    
                    var levelModifier = statController.GetSkillLevelModifier(skill.SkillType);
                    
                    skill.UnsubscribeIfSubscribed();
                    // Ghosts have no base level, so the same modifiers as in the example above
                    // give a ghost level 2.
                    skill.SetCurrentSkillLevel(allSkillsModifier + groupModifier + levelModifier);
                    skill.SubscribeActions();
                    
                    SetMaxLevelOfSkill(skill.SkillType, skill.CurrentSkillLevel);
                    
                    if (skill.SkillGroup != SkillGroup.None)
                        IncrementGroupCount(skill.SkillGroup);
                }
                

                //Update prophecy progress
                ReportMaxGroupCount();
            }
            else
            {
                for (int i = 0; i < _activeSkills.Count; i++)
                {
                    var skill = _activeSkills[i];
                    skill.UnsubscribeIfSubscribed();
                    skill.SetCurrentSkillLevel(_activeSkills[i].BaseSkillLevel);
                    skill.SubscribeActions();
                }
            }
            
            OnSkillsChanged.Invoke(false);
        }

        private void IncrementGroupCount(SkillGroup group)
        {
            if (_skillGroupsCount.ContainsKey(group))
            {
                _skillGroupsCount[group]++;
                return;
            }
            
            _skillGroupsCount.Add(group, 1);
        }

        private void ReportMaxGroupCount()
        {
            var maxGroupCount = 0;

            foreach (var value in _skillGroupsCount.Values)
            {
                if (value > maxGroupCount)
                    maxGroupCount = value;
            }
            
            S_PropheciesManager.SetSkillsOfTheSameGroup(maxGroupCount);
        }

        /// <summary>
        /// Records the highest level per type and reports SkillMaxedOut when a level reaches
        /// MAX_SKILL_LEVEL. Once the stored value is 5 or more, later calls change nothing, so each
        /// type is reported at most once; e.g. stored 3 then level 5 reports, and a later 5 does
        /// not.
        /// </summary>
        private void SetMaxLevelOfSkill(SkillType type, int level)
        {
            if (_maxLevelReachedForSkills.ContainsKey(type))
            {
                if (_maxLevelReachedForSkills[type] < MAX_SKILL_LEVEL)
                {
                    _maxLevelReachedForSkills[type] = Mathf.Max(_maxLevelReachedForSkills[type], level);
                    if (level >= MAX_SKILL_LEVEL)
                    {
                        if (owner.IsPlayer)
                            S_PropheciesManager.SkillMaxedOut();
                    }
                }
            }
            else
            {
                _maxLevelReachedForSkills.Add(type, level);
                if (level >= MAX_SKILL_LEVEL)
                {
                    if (owner.IsPlayer)
                        S_PropheciesManager.SkillMaxedOut();
                }
            }
        }

        /// <summary>
        /// Replaces each listed skill with a fresh generated instance so upgraded behaviour takes
        /// effect, copying the current level, and for active skills also the base level, onto the
        /// new one. The old instance is unsubscribed before the new one subscribes.
        /// </summary>
        private void UpgradeSkills(List<SkillType> upgrades)
        {
            for (var i = 0; i < _ghostSkills.Count; i++)
            {
                var skill = _ghostSkills[i];
                if (upgrades.Contains(skill.SkillType))
                {
                    var levelToResetTo = skill.CurrentSkillLevel;
                    skill.UnsubscribeIfSubscribed();
                    var newInstance = S_SkillsGenerator.GenerateSkillOfType(skill.SkillType);
                    _ghostSkills[i] = newInstance;
                    newInstance.SetCurrentSkillLevel(levelToResetTo);
                    newInstance.SubscribeActions();
                }
            }

            for (int i = 0; i < _activeSkills.Count; i++)
            {
                var skill = _activeSkills[i];
                if (upgrades.Contains(skill.SkillType))
                {
                    var levelToResetTo = skill.CurrentSkillLevel;
                    skill.UnsubscribeIfSubscribed();
                    var newInstance = S_SkillsGenerator.GenerateSkillOfType(skill.SkillType);
                    _activeSkills[i] = newInstance;
                    newInstance.SetBaseLevel(skill.BaseSkillLevel);
                    newInstance.SetCurrentSkillLevel(levelToResetTo);
                    newInstance.SubscribeActions();
                }
            }
        }

        /// <summary>
        /// Clears subscriptions of both lists on death; the dash skill is not touched here.
        /// </summary>
        public void UnsubscribeAllSkills()
        {
            foreach (var skill in _activeSkills)
            {
                skill.UnsubscribeIfSubscribed();
            }

            foreach (var ghostSkill in _ghostSkills)
            {
                ghostSkill.UnsubscribeIfSubscribed();
            }
        }

        /// <summary>
        /// Active skills are searched first, so an active skill wins over a ghost of the same type;
        /// returns null if neither matches.
        /// </summary>
        public S_SkillInstance GetSkillOfType(SkillType type, bool includeGhostSkills = false)
        {
            for (int i = 0; i < _activeSkills.Count; i++)
            {
                if (_activeSkills[i].SkillType == type)
                {
                    return _activeSkills[i];
                }
            }

            if (includeGhostSkills)
            {
                for (int i = 0; i < _ghostSkills.Count; i++)
                {
                    if (_ghostSkills[i].SkillType == type)
                    {
                        return _ghostSkills[i];
                    }
                }
            }

            return null;
        }
        
        public bool HasSkillOfType(SkillType type, bool includeGhostSkills = false)
        {
            for (int i = 0; i < _activeSkills.Count; i++)
            {
                if (_activeSkills[i].SkillType == type)
                {
                    return true;
                }
            }

            if (includeGhostSkills)
            {
                for (int i = 0; i < _ghostSkills.Count; i++)
                {
                    if (_ghostSkills[i].SkillType == type)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at active skills, so a type held only as a ghost reports 0, the same as an
        /// absent type.
        /// </summary>
        public int GetBaseLevelOfSkill(SkillType type)
        {
            var skill = GetSkillOfType(type);
            if (skill == null)
                return 0;

            return skill.BaseSkillLevel;
        }

        /// <summary>
        /// Per-frame ticks go to active and ghost skills only; the dash skill receives just fixed
        /// ticks.
        /// </summary>
        public void TickActions(float timeDelta)
        {
            foreach (var skill in _activeSkills)
            {
                skill.Tick(timeDelta);
            }

            foreach (var skill in _ghostSkills)
            {
                skill.Tick(timeDelta);
            }
        }
        
        public void TickActionsFixed(float fixedTimeDelta)
        {
            foreach (var skill in _activeSkills)
            {
                skill.FixedTick(fixedTimeDelta);
            }

            foreach (var skill in _ghostSkills)
            {
                skill.FixedTick(fixedTimeDelta);
            }

            if (dashSkill != null)
            {
                dashSkill.FixedTick(fixedTimeDelta);
            }
        }

        public List<S_SkillInstance> ActiveSkills => _activeSkills;
        public List<S_SkillInstance> GhostSkills => _ghostSkills;

        public Dictionary<SkillType, int> MaxLevelReachedForSkills => _maxLevelReachedForSkills;
        
        //Used for saving slot positions for skills
        public string[] SKillsInSlots
        {
            get
            {
                var names = new string[MAX_SKILLS];

                for (int i = 0; i < MAX_SKILLS; i++)
                {
                    if (_activeSkills.Count > i && _activeSkills[i] != null)
                        names[i] = _activeSkills[i].SkillType.ToString();
                    else
                        names[i] = String.Empty;
                }
                
                return names;
            }
        }
    }
}
