/*
 * Adds administrative window data, text properties and per-language names and info texts to
 * EWindow; setting LangId loads name and description for that language.
 */
using System;
using System.Collections.Generic;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EWindowAdmin : EWindow
    {

        public string LICHTREFLE = "";
        public string ENERTRANS = "";
        public string ENERREFLEX = "";
        public string SCHALLDAEM = "";
        public string SICHERHEIT = "";

        public double kVBundesanzeiger;
        public double kF;
        public double kVHersteller;
        public double a;
        public bool fuer_Demo;

        /// <summary>
        /// Hides the base LangId, so only calls on an EWindowAdmin reference switch the texts; a
        /// language missing from either dictionary throws KeyNotFoundException.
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
