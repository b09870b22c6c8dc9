/*
 * Holds process-wide, mutable switches for the database module in static members that any caller
 * can read and set at any time, with no validation or change notification.
 */
using ZENTEFEN.Tools;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Hält die Einstellungen fest für das Verhalten vom DBModul.
    /// </summary>
    public static class DBModuleSettings
    {
        /// <summary>
        /// Unit used until LengthUnit is set; SD values have their own default of centimetres.
        /// </summary>
        public const LengthUnits defaultLengthUnit = LengthUnits.Metres;
        public const LengthUnits defaultLengthUnitSD = LengthUnits.Centimeters;

        private static LengthUnits lengthUnit = defaultLengthUnit;

        public static LengthUnits LengthUnit
        {
            get => lengthUnit;

            set => lengthUnit = value;
        }

        public static bool WithEstherData { get; set; }

        public static bool WithLcaData { get; set; }

        public static bool ShowOnlyEntriesInCurrentCatalog { get; set; }

        public static GlaserNorm GlaserNorm { get; set; }

        public static bool ShowSDOnGlaserAbscissa { get; set; }

        public static bool IsDebug { get; set; }

        public static bool ExtendedFeuchteschutz { get; set; }

        public static bool ExtendedFeuchteschutzForZH { get; set; }

        /// <summary>
        /// ShowGlaser alone starts true; the other boolean switches start false, and GlaserNorm
        /// starts at its enum's default value.
        /// </summary>
        private static bool showGlaser = true;

        public static bool ShowGlaser
        {
            get => showGlaser;
            set => showGlaser = value;
        }


        public static bool ShowGlaserConditions { get; set; }

        public static bool ShowFVIDLogo { get; set; }

        public static bool ShowECAD { get; set; }
    }
}
