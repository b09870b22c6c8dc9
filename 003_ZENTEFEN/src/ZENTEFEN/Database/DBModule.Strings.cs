using System.Collections.Generic;

namespace ZENTEFEN.Database
{
    public partial class DBModule
    {
        private static readonly Dictionary<string, string> defaultTexts = new Dictionary<string, string>
        {
            { "Installations", "Heizungssystem" },
            { "HeatGenerator", "Wärmeerzeuger" },
            { "HeatStorage", "Speicher" },
            { "AirSystem", "Lüftungsanlage" },
        };

        /// <summary>
        /// Übersetzter Text des DBModuls zum Schlüssel (ELoc "DBModule." + key, deutscher Standardtext).
        /// </summary>
        public static string GetString(string key)
        {
            string defaultText;
            if (!defaultTexts.TryGetValue(key, out defaultText))
                defaultText = key;
            return ELoc.Get("DBModule." + key, defaultText);
        }
    }
}
