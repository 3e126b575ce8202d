// Stands in for I2 Localization (namespace I2.Loc): the languages and terms come from one small
// data file, I2.Loc/Languages.json (built into the stand-in assembly as a resource, or read from
// the I2.Loc folder beside it). LocalizationManager keeps the current language and translates
// terms; a term with no text in a language falls back to its English text. Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        /// <summary>Raised after the current language changes and every Localize has been updated.</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        sealed class LanguageData
        {
            public string name;
            public string code;
        }

        static List<LanguageData> s_Languages;
        static Dictionary<string, Dictionary<string, string>> s_Terms;
        static string s_Current;

        static LocalizationManager()
        {
            EngineHost.s_ResetHooks.Add(() =>
            {
                s_Current = null;
                OnLocalizeEvent = null;
                Localize.s_Live.Clear();
            });
        }

        // ---------------------------------------------------------------- languages

        /// <summary>
        /// The current language's name. It starts as the system language when that is in the
        /// data, else the first language. Setting it accepts a name or a code, loosely (see
        /// HasLanguage); an unknown language leaves it as it was.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                EnsureCurrent();
                return s_Current;
            }
            set
            {
                var found = Find(value, true);
                if (found == null) return;
                EnsureCurrent();
                if (found.name == s_Current) return;
                s_Current = found.name;
                LocalizeAll(true);
            }
        }

        /// <summary>
        /// Matches a language name or code: exactly, then ignoring case, then (when allowed) with the
        /// region dropped ("Spanish (Mexico)" finds "Spanish", "pt" finds "pt-BR"). No language here
        /// is disabled, so SkipDisabled changes nothing.
        /// </summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            return Find(Language, AllowDiscartingRegion) != null;
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            var list = new List<string>();
            foreach (var l in Languages()) list.Add(l.name);
            return list;
        }

        // ---------------------------------------------------------------- terms

        /// <summary>
        /// The term's text in overrideLanguage (when given and known) or the current language;
        /// the English text when that language has none; empty for an unknown term. The RTL and
        /// parameter options have nothing to do here.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            TryGetTranslation(Term, out string translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
            return translation;
        }

        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            Translation = string.Empty;
            Load();
            if (string.IsNullOrEmpty(Term) || !s_Terms.TryGetValue(Term, out var texts)) return false;
            string language = (overrideLanguage != null ? Find(overrideLanguage, true)?.name : null) ?? CurrentLanguage;
            if (texts.TryGetValue(language, out string text) && !string.IsNullOrEmpty(text))
            {
                Translation = text;
                return true;
            }
            if (s_Languages.Count > 0 && texts.TryGetValue(s_Languages[0].name, out text) && !string.IsNullOrEmpty(text))
            {
                Translation = text;
                return true;
            }
            return false;
        }

        /// <summary>Updates every enabled Localize; Force also runs when the language is unchanged.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            foreach (var l in Localize.s_Live.ToArray())
                if (l != null) l.OnLocalize(Force);
            OnLocalizeEvent?.Invoke();
        }

        // ---------------------------------------------------------------- data

        static void EnsureCurrent()
        {
            if (s_Current != null) return;
            var languages = Languages();
            var system = Find(Application.systemLanguage.ToString(), true);
            s_Current = system != null ? system.name : languages.Count > 0 ? languages[0].name : string.Empty;
        }

        static List<LanguageData> Languages()
        {
            Load();
            return s_Languages;
        }

        static LanguageData Find(string language, bool allowDiscardingRegion)
        {
            if (string.IsNullOrEmpty(language)) return null;
            var languages = Languages();
            foreach (var l in languages)
                if (l.name == language) return l;
            foreach (var l in languages)
                if (string.Equals(l.name, language, StringComparison.OrdinalIgnoreCase) || string.Equals(l.code, language, StringComparison.OrdinalIgnoreCase))
                    return l;
            if (!allowDiscardingRegion) return null;
            string bare = DropRegion(language);
            foreach (var l in languages)
                if (string.Equals(l.name, bare, StringComparison.OrdinalIgnoreCase) || string.Equals(DropRegion(l.code), bare, StringComparison.OrdinalIgnoreCase))
                    return l;
            return null;
        }

        // "Spanish (Mexico)" -> "Spanish", "es-MX" -> "es".
        static string DropRegion(string language)
        {
            int cut = language.IndexOf(" (", StringComparison.Ordinal);
            if (cut < 0) cut = language.IndexOf('-');
            return (cut > 0 ? language.Substring(0, cut) : language).Trim();
        }

        static void Load()
        {
            if (s_Languages != null) return;
            var languages = new List<LanguageData>();
            var terms = new Dictionary<string, Dictionary<string, string>>();
            string json = ReadDataFile();
            if (json == null)
            {
                Debug.LogError("I2.Loc: the language data file I2.Loc/Languages.json was not found.");
            }
            else
            {
                using (var doc = JsonDocument.Parse(json))
                {
                    foreach (var l in doc.RootElement.GetProperty("languages").EnumerateArray())
                        languages.Add(new LanguageData { name = l.GetProperty("name").GetString(), code = l.GetProperty("code").GetString() });
                    foreach (var term in doc.RootElement.GetProperty("terms").EnumerateObject())
                    {
                        var texts = new Dictionary<string, string>();
                        foreach (var text in term.Value.EnumerateObject()) texts[text.Name] = text.Value.GetString();
                        terms[term.Name] = texts;
                    }
                }
            }
            s_Terms = terms;
            s_Languages = languages;
        }

        static string ReadDataFile()
        {
            var assembly = typeof(LocalizationManager).Assembly;
            using (var stream = assembly.GetManifestResourceStream("I2.Loc.Languages.json"))
            {
                if (stream != null)
                    using (var reader = new StreamReader(stream))
                        return reader.ReadToEnd();
            }
            foreach (string dir in new[] { Path.GetDirectoryName(assembly.Location), AppContext.BaseDirectory })
            {
                if (string.IsNullOrEmpty(dir)) continue;
                string path = Path.Combine(dir, "I2.Loc", "Languages.json");
                if (File.Exists(path)) return File.ReadAllText(path);
            }
            return null;
        }
    }
}
