/*
 * Keeps the history of finished runs in one binary file under the persistent data folder. Init
 * loads the cache through Load, which lets RunDataBinder limit the types that can be read and
 * removes a file that fails to read. If nothing loads, Init saves an empty cache, then
 * ValidateData drops incomplete entries and rewrites the file if any were removed.
 * GenerateCurrentRunData captures the player's stats, world counters and active skills as a new
 * entry, appends it and saves the whole cache. Init must run before RunData, RunHistoryExists or
 * GenerateCurrentRunData, since they read the cache it sets.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using I2.Loc;
using CyroRia.Characters;
using CyroRia.Skills;
using CyroRia.Stats;
using CyroRia.World;
using UnityEngine;

namespace CyroRia
{
    public class S_RunDataManager : MonoBehaviour
    {
        S_RunDataCache _runDataCache;
        public S_RunDataCache RunData => _runDataCache;

        /// <summary>
        /// True only when at least one entry survived validation in Init.
        /// </summary>
        public bool RunHistoryExists => _runDataCache.Cache.Count > 0;

        /// <summary>
        /// Starts with a slash because it is appended directly to Application.persistentDataPath.
        /// </summary>
        private static readonly string filePath = "/smplrpg_rundata.gd";

        #region Init & Loading

        // load existing file or create new, validate data
        public void Init()
        {
            // Passing true means a file that fails to deserialize is deleted, so the save below
            // starts a new one.
            _runDataCache = Load<S_RunDataCache>(filePath, true);
            // Null when no file exists or deserialization threw.
            if (_runDataCache == null)
            {
                Debug.Log("RunDataManager - run data cache is null, creating new run data...");
                _runDataCache = new S_RunDataCache();
                // Writing the empty cache at once means a file exists from the first launch
                // onward.
                Save(_runDataCache, filePath);
            }
            ValidateData();
        }

        public S_RunData GenerateCurrentRunData(bool victory)
        {
            S_RunData data = new S_RunData();
            S_CharacterSaveData saveData = S_WorldManager.WorldData.PlayerSaveData;
            S_StatsController_Player s_stats = S_Player_Character.instance.Stats as S_StatsController_Player;
            DateTime curDateTime = DateTime.Now;
            
            data.RunDate = curDateTime.ToShortDateString() + " - " + curDateTime.ToShortTimeString();
            data.Victory = victory;
            data.CharacterName = LocalizationManager.GetTranslation(string.Format("Characters/Name_{0}", S_AccountManager.SelectedCharacter()));
            data.CharacterClass = LocalizationManager.GetTranslation(string.Format("Characters/Class_{0}", S_AccountManager.SelectedCharacter()));
            data.CharacterLevel = s_stats.Level.ToString();
            data.CharacterXP = s_stats.CurrentXP.ToString();
            data.TotalXP = saveData.Stats.TotalExp.ToString();
            data.XPToLevelUp = s_stats.GetRequiredXPToLevelUp().ToString();
            // Only the minutes, seconds and hundredths parts are formatted, e.g. 125.5 seconds
            // gives "2:05.50".
            data.RunTime = TimeSpan.FromSeconds(S_WorldManager.RunTime).ToString(@"m\:ss\.ff");
            data.EnemiesSlain = S_WorldManager.Kills.ToString();
            data.TotalCrossings = S_AccountManager.TotalCrossings.ToString();
            data.LastEquippedWeapon = S_Player_Character.instance.Inventory.EquippedWeapon.ItemTermName;
            data.AttackDamageDone = (saveData.WeaponDamageDone).FormatDecimalValue();
            // Attack kills are the sum of one-handed and two-handed weapon kills from the save
            // data.
            data.AttackKillCount = (saveData.OneHandWeaponKills + saveData.TwoHandWeaponKills).ToString();

            // Data for each of the active skills
            List<S_SkillInstance> activeSkills = new List<S_SkillInstance>(S_Player_Character.instance.Skills.ActiveSkills.Where(s => s.SkillType != SkillType.Dash));
            // Each active skill left after the Dash filter becomes one entry, in ActiveSkills
            // order.
            data.Skills = new List<S_RunSkillData>();
            for (int i = 0; i < activeSkills.Count; i++)
            {
                data.Skills.Add(new S_RunSkillData(activeSkills[i]));
            }
            
            // The whole cache is rewritten after the append, so the file holds every run including
            // this one.
            _runDataCache.Cache.Add(data);
            Save(_runDataCache, filePath);

            Debug.Log(String.Format("RunDataManager - Generated current run data - Victory: {0}", victory));
            return data;
        }

        // load a save file from targeted path
        T Load<T>(string path, bool deleteOnError = true) where T : class
        {
            // For a class type this is null, which is what callers get when the file is missing or
            // unreadable.
            T data = default(T);
            
            string fullPath = Application.persistentDataPath + path;

            if (FileExists(fullPath))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The binder throws for any type outside its allowed set, and the catch below
                // turns that into a logged error and a null result.
                bf.Binder = new RunDataBinder();
                FileStream file = File.Open(fullPath, FileMode.Open);
                try
                {
                    data = (T) bf.Deserialize(file);
                    file.Close();
                }
                catch (Exception e)
                {
                    file.Close();
                    Debug.LogError(string.Format("RunDataManager.Load - error when deserializing file -\nType: {0}; Path: {1};\n{2}", typeof(T).Name, fullPath, e));
                    if (deleteOnError)
                    {
                        // DeleteFile takes the relative path and adds persistentDataPath itself,
                        // so the full path is not passed here.
                        DeleteFile(path);
                    }
                }
            }
            
            Debug.Log("RunDataManager - loading run data cache...");
            return data;
        }

        void Save(object data, string path)
        {
            if (data == null)
            {
                Debug.Log("RunDataManager.Save - data is null, path: " + path + ".");
                return;
            }
            
            BinaryFormatter bf = new BinaryFormatter();
            // FileMode.Create truncates an existing file, so each save replaces the whole previous
            // content.
            FileStream file = new FileStream(Application.persistentDataPath + path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            bf.Serialize(file, data);
            file.Close();
            
            Debug.Log("RunDataManager - Saving run data cache...");
        }

        // only lets the run data types be read back from the file
        sealed class RunDataBinder : SerializationBinder
        {
            /// <summary>
            /// List&lt;T&gt; is serialized together with its backing array, so both the list and
            /// array types must be allowed, and SkillType is needed for the enum field of
            /// S_RunSkillData.
            /// </summary>
            static readonly HashSet<Type> AllowedTypes = new HashSet<Type>
            {
                typeof(S_RunDataCache),
                typeof(S_RunData),
                typeof(S_RunSkillData),
                typeof(SkillType),
                typeof(List<S_RunData>),
                typeof(List<S_RunSkillData>),
                typeof(S_RunData[]),
                typeof(S_RunSkillData[])
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // A type or assembly that cannot be resolved gives null and is rejected the same
                // way as a type not in the set.
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
                if (type == null || !AllowedTypes.Contains(type))
                {
                    throw new SerializationException("RunDataManager.Load - unexpected type in run data file: " + typeName);
                }

                return type;
            }
        }

        #endregion

        #region Validation

        void ValidateData()
        {
            Debug.Log("RunDataManager - validating existing data...");
            // An empty cache has nothing to check and needs no rewrite.
            if (_runDataCache.Cache.Count == 0)
            {
                return;
            }
            
            List<S_RunData> validData = new List<S_RunData>();
            for (int i = 0; i < _runDataCache.Cache.Count; i++)
            {
                if (_runDataCache.Cache[i].Validate())
                {
                    validData.Add(_runDataCache.Cache[i]);
                }
                else
                {
                    Debug.LogError(String.Format("RunDataManager - data corrupted at cache index: {0}, removing entry...", i));
                }
            }

            // The file is only rewritten when something was dropped, e.g. five entries with one
            // invalid leave four and trigger a save.
            if (validData.Count != _runDataCache.Cache.Count)
            {
                Debug.Log("RunDataManager - rebuilding data cache after validation...");
                _runDataCache.Cache = validData;
                Save(_runDataCache, filePath);
            }
        }
        
        #endregion
        
        #region File utility

        static void DeleteFile(string path)
        {
            string fullPath = Application.persistentDataPath + path;
            if (FileExists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        /// <summary>
        /// Expects a full path, unlike DeleteFile, which builds it from a relative one.
        /// </summary>
        static bool FileExists(string path)
        {
            return File.Exists(path);
        }
        
        #endregion
    }
}
