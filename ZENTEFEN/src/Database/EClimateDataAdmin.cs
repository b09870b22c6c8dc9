/*
 * Extends the climate record with fields used only for managing climates, and with per-language
 * names and info texts. Setting LangId switches name and description to that language's entries.
 */
using System;
using System.Collections.Generic;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EClimateDataAdmin : EClimateData
    {
        #region Felder nur fuer Verwaltung des Klimas, nicht ins Rechenkernmodul uebertragen!

        public double ta;

        public double Gt_19_19;

        public double tHP15;

        public double Gt_19_15;

        public double tHP12;
        public double Gt_19_12;

        public double tHP10;
        public double Gt_19_10;

        public string Dateiname = "";

        public bool fuer_Demo;

        public bool fuer_Esther;

        public bool fuer_Helena;

        public bool Externe_Datei;

        public int Format;

        public double[] Humidity = new double[12];

        public double dUTC;

        public int posX;
        public int posY;

        public int posX_EPH;
        public int posY_EPH;
        #endregion

        /// <summary>
        /// Hides rather than overrides the base property, so only references typed as
        /// EClimateDataAdmin run this setter; it throws KeyNotFoundException if the language is
        /// missing from dctName or dctInfoText, after the language has already been stored.
        /// </summary>
        public string LangId
        {
            get
            {
                return base.LangId;
            }
            set
            {
                base.LangId = value;
                name = dctName[base.LangId];
                description = dctInfoText[base.LangId];
            }
        }

        public Dictionary<string, string> dctName = new Dictionary<string, string>();

        public Dictionary<string, string> dctInfoText = new Dictionary<string, string>();

        public Dictionary<string, bool> newLanguage = new Dictionary<string, bool>();
    }
}
