namespace ZENTEFEN.Database
{
    public partial class DBModule
    {
        /// <summary>
        /// Übersetzter Text des DBModuls zum Schlüssel (ELoc "DBModule." + key, deutscher Standardtext).
        /// Ohne statisches Feld: statische Initialisierer des DBModuls (instComponentTypeChoices) rufen es auf.
        /// </summary>
        public static string GetString(string key)
        {
            string defaultText;
            switch (key)
            {
                case "Installations": defaultText = "Heizungssystem"; break;
                case "HeatGenerator": defaultText = "Wärmeerzeuger"; break;
                case "HeatStorage": defaultText = "Speicher"; break;
                case "AirSystem": defaultText = "Lüftungsanlage"; break;
                // An unknown key is its own default text, so a missing translation shows the key
                // itself.
                default: defaultText = key; break;
            }
            // Every key is looked up under the "DBModule." prefix.
            return ELoc.Get("DBModule." + key, defaultText);
        }
    }
}
