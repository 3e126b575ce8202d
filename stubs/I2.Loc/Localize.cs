// Stands in for I2 Localization's Localize component and LocalizedString (namespace I2.Loc):
// Localize writes its term's translation into the text component on its object (any component with
// a writable string "text", such as TMPro's TMP_Text or UI.Text) when enabled and when the language
// changes; LocalizedString is a term whose ToString is its translation. Written for this project.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        internal static readonly List<Localize> s_Live = new List<Localize>();

        public string mTerm = string.Empty;

        [NonSerialized]
        string m_LastLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            mTerm = primary ?? string.Empty;
            OnLocalize(true);
        }

        /// <summary>
        /// Writes the translation into the text component; unless forced, only when the language
        /// changed since the last time. An unknown term leaves the text as it is.
        /// </summary>
        public void OnLocalize(bool Force = false)
        {
            if (!isActiveAndEnabled) return;
            string language = LocalizationManager.CurrentLanguage;
            if (!Force && language == m_LastLanguage) return;
            m_LastLanguage = language;
            if (string.IsNullOrEmpty(mTerm)) return;
            if (!LocalizationManager.TryGetTranslation(mTerm, out string translation)) return;
            SetTargetText(translation);
        }

        void OnEnable()
        {
            if (!s_Live.Contains(this)) s_Live.Add(this);
            OnLocalize(true);
        }

        void OnDisable()
        {
            s_Live.Remove(this);
        }

        void SetTargetText(string value)
        {
            foreach (var c in GetComponents<Component>())
            {
                if (c == this) continue;
                for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                {
                    var property = t.GetProperty("text", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (property == null || property.PropertyType != typeof(string) || !property.CanWrite) continue;
                    property.SetValue(c, value);
                    return;
                }
            }
        }
    }

    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        public LocalizedString(string term)
        {
            mTerm = term;
        }

        /// <summary>The translation in the current language (empty for an unknown term).</summary>
        public override string ToString() => LocalizationManager.GetTranslation(mTerm);
    }
}
