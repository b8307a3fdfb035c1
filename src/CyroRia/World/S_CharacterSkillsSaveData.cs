/*
 * Keeps one save record per skill, keyed by SkillType, and the records persist across updates.
 * UpdateSkills first marks every stored skill inactive. It then inserts or updates the
 * controller's active skills as active and its ghost skills as inactive, and finally copies the
 * extra skill slot count. A skill the controller no longer lists keeps its last saved level, kills
 * and damage but ends up inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyroRia.Skills;
using UnityEngine;

namespace CyroRia.World
{
    [Serializable]
    public class S_CharacterSkillsSaveData
    {
        Dictionary<SkillType, S_SkillSaveData> _skills;
        int _additionallyUnlockedSkillSlots = 0;

        public S_CharacterSkillsSaveData()
        {
            _skills = new Dictionary<SkillType, S_SkillSaveData>();
        }

        public void UpdateSkills(S_SkillsController controller)
        {
            // Keys are copied to an array first, because writing into the dictionary while
            // enumerating its Keys would invalidate the enumerator.
            foreach (var key in _skills.Keys.ToArray())
            {
                // The record is read, changed and written back whole, so the change sticks whether
                // S_SkillSaveData is a value type or a reference type.
                S_SkillSaveData skillSaveData = _skills[key];
                skillSaveData.CurrentlyActive = false;
                _skills[key] = skillSaveData;
            }
            
            // A skill seen for the first time gets a new record. A known one has its level, kills,
            // damage and stored data refreshed, and is marked active again.
            foreach (var controllerSkill in controller.ActiveSkills)
            {
                if (!_skills.ContainsKey(controllerSkill.SkillType))
                {
                    _skills.Add(controllerSkill.SkillType, new S_SkillSaveData()
                    {
                        Type = controllerSkill.SkillType,
                        Level = controllerSkill.BaseSkillLevel,
                        Kills = controllerSkill.Kills,
                        DamageDone = controllerSkill.DamageDone,
                        StoredData = controllerSkill.GetStoredData(),
                        CurrentlyActive = true
                    });
                }
                else
                {
                    S_SkillSaveData skillSaveData = _skills[controllerSkill.SkillType];
                    skillSaveData.Level = controllerSkill.BaseSkillLevel;
                    skillSaveData.Kills = controllerSkill.Kills;
                    skillSaveData.DamageDone = controllerSkill.DamageDone;
                    skillSaveData.StoredData = controllerSkill.GetStoredData();
                    skillSaveData.CurrentlyActive = true;

                    _skills[controllerSkill.SkillType] = skillSaveData;
                }
            }

            // Ghost skills are handled after active ones. A SkillType present in both lists
            // therefore ends with the ghost's values and CurrentlyActive false.
            foreach (var ghostSkill in controller.GhostSkills)
            {
                if (!_skills.ContainsKey(ghostSkill.SkillType))
                {
                    _skills.Add(ghostSkill.SkillType, new S_SkillSaveData()
                    {
                        Type = ghostSkill.SkillType,
                        Level = ghostSkill.BaseSkillLevel,
                        Kills = ghostSkill.Kills,
                        DamageDone = ghostSkill.DamageDone,
                        StoredData = ghostSkill.GetStoredData(),
                        CurrentlyActive = false
                    });
                }
                else
                {
                    S_SkillSaveData skillSaveData = _skills[ghostSkill.SkillType];
                    skillSaveData.Level = ghostSkill.BaseSkillLevel;
                    skillSaveData.Kills = ghostSkill.Kills;
                    skillSaveData.DamageDone = ghostSkill.DamageDone;
                    skillSaveData.StoredData = ghostSkill.GetStoredData();
                    skillSaveData.CurrentlyActive = false;

                    _skills[ghostSkill.SkillType] = skillSaveData;
                }
            }

            // Overwritten rather than added to, so it mirrors the controller's current count.
            _additionallyUnlockedSkillSlots = controller.AdditionalSkillSlots;
        }

        public Dictionary<SkillType, S_SkillSaveData> SkillData
        {
            get { return _skills; }
        }

        public int AdditionalSkillSlots
        {
            get { return _additionallyUnlockedSkillSlots; }
        }
    }
}
