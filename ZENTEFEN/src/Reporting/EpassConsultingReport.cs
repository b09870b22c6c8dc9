using System;
using System.IO;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Beratungsbericht: die Word-Textmodule (mit den Parametern ihrer Platzhalter) in ihrer Reihenfolge und die
    /// Vorlagendatei für Kopf-/Fußzeile und Formatvorlagen. FormConsultingReport2 bearbeitet ihn,
    /// ReportMergerDocX erzeugt daraus das Word-Dokument.
    /// (ReportParameterization und ReportingApiType nennen ihn SyberiaConsultingReport.)
    /// </summary>
    [Serializable]
    public class EpassConsultingReport : EObject
    {
        /// <summary>
        /// The list order is the order of the text modules in the report.
        /// </summary>
        public EList<Module> modules = new EList<Module>();
        public SyberiaPicture templateFile = new SyberiaPicture();
        public bool suppressInvalidTokenErrors;
        public bool noHeaderFooterOnFirstPage;
        public bool LockTokensForUpdate;

        /// <summary>
        /// Ein Word-Textmodul (.docx) mit den Parametern der Platzhalter, die in ihm vorkommen
        /// </summary>
        [Serializable]
        public class Module : EObject
        {
            public SyberiaPicture fileBuffer = new SyberiaPicture();
            public EList<Parameter> parameters = new EList<Parameter>();
            public int numTokens;
            public DateTime lastParameterCheckTime;

            /// <summary>Dateiname des Textmoduls</summary>
            public string Name
            {
                // A missing original path yields an empty name instead of an exception.
                get { return Path.GetFileName(fileBuffer.origFilePath ?? ""); }
            }
        }

        /// <summary>
        /// Parameter eines Platzhalters ({ept:token:name}): Typ (vom Hostprogramm vergeben), Name und die gewählten Werte
        /// (Variante, zweite Spalte)
        /// </summary>
        [Serializable]
        public class Parameter : EObject
        {
            /// <summary>Parametertypen; die Hostprogramme vergeben ab 1 ihre eigenen</summary>
            public enum ParameterType
            {
                None = 0
            }

            /// <summary>
            /// Compare against ParameterType. 0 means none, and host programs use values from 1
            /// upward.
            /// </summary>
            public int type;
            public string typeName;
            [XmlSerial("value1", addTypeName = true)]
            public object value1;
            public string value1Name;
            [XmlSerial("value2", addTypeName = true)]
            public object value2;
            public string value2Name;
        }
    }
}
