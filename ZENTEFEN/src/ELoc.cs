using System.Collections.Generic;

namespace ZENTEFEN
{
    /// <summary>
    /// Localisation of the user interface texts. Every text is given with its key and its default (German) text.
    /// The default text is returned unless a translation for the current language is loaded (LanguageHelper.InitELocGet).
    /// </summary>
    public static class ELoc
    {
        /// <summary>
        /// Holds only the current language. SetTexts empties it each time.
        /// </summary>
        static readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        /// <summary>
        /// Returns the translated text of the key, or the default text if there is no translation.
        /// </summary>
        public static string Get(string key, string defaultText)
        {
            string text;
            // A null key would make TryGetValue throw, so it yields the default text instead.
            if (key != null && texts.TryGetValue(key, out text))
                return text;
            return defaultText;
        }

        /// <summary>
        /// Sets the translations of the current language; null or an empty list gives the default texts.
        /// </summary>
        public static void SetTexts(IDictionary<string, string> translations)
        {
            // Cleared first so that keys from the previous language never survive into the new
            // one.
            texts.Clear();
            if (translations != null)
                foreach (KeyValuePair<string, string> pair in translations)
                    texts[pair.Key] = pair.Value;
        }
    }
}
