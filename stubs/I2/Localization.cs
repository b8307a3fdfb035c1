// Stand-in for I2 Localization (I2.Loc): terms looked up in the language sources held here.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace I2.Loc
{
    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
        public byte Flags; // bits of eLanguageDataFlags
    }

    [Serializable]
    public class TermData
    {
        public string Term;
        // One translation per language, in the order of the source's Languages.
        public string[] Languages = new string[0];
    }

    [Serializable]
    public class LanguageSourceData
    {
        public List<LanguageData> Languages = new List<LanguageData>();
        public List<TermData> Terms = new List<TermData>();

        public TermData GetTermData(string term) => term == null ? null : Terms.Find(t => t != null && t.Term == term);

        public int GetLanguageIndex(string language) => Languages.FindIndex(l => l != null && l.Name == language);
    }

    public static class LocalizationManager
    {
        public static readonly List<LanguageSourceData> Sources = new List<LanguageSourceData>();

        static string current;
        const byte DisabledFlag = 1; // eLanguageDataFlags.DISABLED, declared in src

        // Without a choice, the first language of the sources; "English" when no source has one.
        public static string CurrentLanguage
        {
            get
            {
                if (current != null) return current;
                List<string> all = GetAllLanguages();
                return all.Count > 0 ? all[0] : "English";
            }
            set
            {
                if (value == null || value == current || !GetAllLanguages().Contains(value)) return;
                current = value;
                Localize.LocalizeAll();
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            var names = new List<string>();
            foreach (LanguageSourceData source in Sources)
                foreach (LanguageData language in source.Languages)
                    if (language != null && !names.Contains(language.Name)
                        && !(SkipDisabled && (language.Flags & DisabledFlag) != 0))
                        names.Add(language.Name);
            return names;
        }

        public static TermData GetTermData(string term)
        {
            foreach (LanguageSourceData source in Sources)
            {
                TermData data = source.GetTermData(term);
                if (data != null) return data;
            }
            return null;
        }

        // A term with no translation in the current language comes back as the term itself.
        // The right-to-left arguments change nothing: no language here is written right to left.
        public static string GetTranslation(string term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
            Dictionary<string, object> localParameters = null, bool overrideRTLfix = true)
        {
            string text = null;
            string language = CurrentLanguage;
            foreach (LanguageSourceData source in Sources)
            {
                TermData data = source.GetTermData(term);
                int index = source.GetLanguageIndex(language);
                if (data != null && index >= 0 && index < data.Languages.Length && !string.IsNullOrEmpty(data.Languages[index]))
                {
                    text = data.Languages[index];
                    break;
                }
            }
            text ??= term;
            if (applyParameters && localParameters != null && text != null)
                text = Regex.Replace(text, @"\{\[(.*?)\]\}",
                    m => localParameters.TryGetValue(m.Groups[1].Value, out object v) ? v?.ToString() ?? "" : m.Value);
            return text;
        }
    }

    // Shows the translation of its term in the text component beside it, again when the language changes.
    public class Localize : MonoBehaviour
    {
        public string mTerm;

        // Set before LocalizeEvent runs, so a listener can rewrite it before it is shown.
        public static string MainTranslation;

        public UnityEvent LocalizeEvent = new UnityEvent();

        static readonly List<Localize> enabledOnes = new List<Localize>();

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize();
        }

        public void OnLocalize()
        {
            if (string.IsNullOrEmpty(mTerm)) return;
            MainTranslation = LocalizationManager.GetTranslation(mTerm);
            LocalizeEvent?.Invoke();
            TMP_Text label = GetComponent<TMP_Text>();
            if (label != null) label.text = MainTranslation;
        }

        internal static void LocalizeAll()
        {
            foreach (Localize l in enabledOnes.ToArray()) l.OnLocalize();
        }

        void OnEnable()
        {
            enabledOnes.Add(this);
            OnLocalize();
        }

        void Start() => OnLocalize();

        void OnDisable() => enabledOnes.Remove(this);
    }
}
