// Stand-in for UnityEngine's PlayerPrefs: typed key/values kept in "playerprefs.txt" under Application.persistentDataPath,
// read on first use (again if that path changes), written by Save() (StandInEngine.Quit calls it).
// File format: one entry per line, "<i|f|s>\t<key>\t<value>", with \\, \t, \n and \r escaped in key and value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.txt";
        static Dictionary<string, object> prefs;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static Dictionary<string, object> Prefs
        {
            get
            {
                // Reloading on a path change drops values set but not saved; Unity keeps them in
                // one fixed store.
                if (prefs == null || loadedFrom != FilePath) Load();
                return prefs;
            }
        }

        static void Load()
        {
            prefs = new Dictionary<string, object>();
            loadedFrom = FilePath;
            if (!File.Exists(loadedFrom)) return;
            foreach (string line in File.ReadAllLines(loadedFrom))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), text = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "i": if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) prefs[key] = i; break;
                    case "f": if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) prefs[key] = f; break;
                    case "s": prefs[key] = text; break;
                }
            }
        }

        public static void Save()
        {
            if (prefs == null) return;
            var sb = new StringBuilder();
            foreach (var pair in prefs)
            {
                string type, text;
                switch (pair.Value)
                {
                    case int i: type = "i"; text = i.ToString(CultureInfo.InvariantCulture); break;
                    case float f: type = "f"; text = f.ToString("R", CultureInfo.InvariantCulture); break;
                    default: type = "s"; text = (string)pair.Value; break;
                }
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
            File.WriteAllText(loadedFrom, sb.ToString());
        }

        static string Escape(string s)
            => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n switch { 't' => '\t', 'n' => '\n', 'r' => '\r', _ => n });
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static int GetInt(string key, int defaultValue = 0)
            => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f)
            => Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "")
            => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() => Prefs.Clear();
    }
}
