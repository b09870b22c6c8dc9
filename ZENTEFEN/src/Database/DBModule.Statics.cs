using System.Collections.Generic;
using System.Data;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Die statischen Einstellungen des DBModuls, die auch das Datenmodell (EConstruction, GlaserData, Glaser) und
    /// DBTools ohne das Fenster verwenden. Aus DBModule.cs und DBModule.Initialization.cs hierher verschoben, damit das Datenmodell
    /// ohne das Fenster übersetzt werden kann.
    /// </summary>
    public partial class DBModule
    {
        //1.18
        private static double rsi = -1;
        private static double rse = -1;
        private static HeatFluxDirection heatFluxDirection;
        private static bool isRoof = false;
        /// <summary>
        /// A negative backing value, including the initial -1, counts as unset and yields 0.13;
        /// assigning -5 therefore resets to the default, while 0 is returned as 0.
        /// </summary>
        public static double Rsi {
            get { return rsi < 0 ? 0.13 : rsi; }
            set { rsi = value; }
        }
        /// <summary>
        /// Same rule as Rsi, with 0.04 as the value returned while rse is negative.
        /// </summary>
        public static double Rse {
            get { return rse < 0 ? 0.04 : rse; }
            set { rse = value; }
        }
        public static HeatFluxDirection HeatFluxDirection {
            get { return heatFluxDirection; }
            set { heatFluxDirection = value; }
        }
        public static bool IsRoof {
            get { return isRoof; }
            set { isRoof = value; }
        }
        private static bool use4108_3ForGlaserR = true;
        public static bool Use4108_3ForGlaserR {
            get {
                // True only when the settings select DIN_4108_3_2014 and the flag is set, so
                // setting true under another norm still reads false.
                return DBModuleSettings.GlaserNorm == GlaserNorm.DIN_4108_3_2014 && DBModule.use4108_3ForGlaserR;
            }
            set {
                DBModule.use4108_3ForGlaserR = value;
            }
        }

        public static bool showAllCatalogs = true;

        public static float SavedAutoScaleFactor = 1f;

        static Dictionary<string, DataTable> _eSourcesTypesEpHTable;

        internal static Dictionary<string, DataTable> eSourcesTypesEpHTable
        {
            get
            {
                // Loaded lazily on first read; if the field is still null after
                // DBTools.ReadESourcesTypesEpHTable, null is returned and the next read calls it
                // again.
                if (_eSourcesTypesEpHTable == null)
                {
                    DBTools.ReadESourcesTypesEpHTable();
                }
                return _eSourcesTypesEpHTable;
            }
            set { _eSourcesTypesEpHTable = value; }
        }
    }
}
