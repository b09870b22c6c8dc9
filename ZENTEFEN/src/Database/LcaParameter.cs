using System;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Klasse für Baustoff-Kenndaten (econh, Optifox, GBÖ, etc.)
    /// </summary>
    [Serializable]
    public class LcaParameter : ZENTEFEN.PDM.EObject
    {
        /// <summary>
        /// Beispiel: 2d9c92e3-c67f-4e69-bc9a-aa6216ca0391
        /// </summary>
        public string uuid;

        /// <summary>
        /// DataSource-Zeichenfolge der Quelle der Daten (Datensatz aus der der UUID).
        /// Default ist UDataSource der Datenbank. Für econhNben wird hier "eco" angegeben. 
        /// </summary>
        public string dataSource;

        /// <summary>
        /// Zeichenkette für die Kategorie  (Beispiele: 2.1.1, 3.3.1, 3.3.2  (Masterformat, etc.))
        /// </summary>
        public string categoryId;

        /// <summary>
        /// Beispiel PE, EPD, etc.
        /// </summary>
        public string typeId;

        /// <summary>
        /// Beispiele PE, EPD, etc.
        /// </summary>
        public string declarationOwner;

        /// <summary>
        /// Yahr der Datenbasis (Beispiel: 2018)
        /// </summary>
        public int referenzjahr;

        /// <summary>
        /// Letztes Jahr bis die Daten gültig sein sollen (Beispiel: 2032)
        /// </summary>
        public int gueltigBis;

        // "Bezugsgröße" von ÖKOBAUDAT (Beispiel: 1m², 1kg)
        public double bezugsgroesse;

        // "Bezugseinheit" von ÖKOBAUDAT  (Beispiel: m²)
        public string bezugseinheit;             

        // Schüttdichte (kg/m³)
        public double schuettdichte;         

        // Flächengewicht (kg / m²)
        public double flaechengewicht;           

        // Rohdichte (kg/m³)
        public double rohdichte;        

        // Schichtdicke (mm)
        public double schichtdicke;              

        // Ergiebigkeit (m²/kg)
        public double ergiebigkeit;                   

        // Längengewicht (kg/m)
        public double laengengewicht;                   

        // Umrechnungsfaktor auf ÖKOBAUDAT (bei thermischer Nutzung)
        public double umrechnungsfaktor;               

        #region ÖKOBAUDAT-Parameter - Nach Lebenszyklus-Diagramm

        #region GWP-Parameter - Global-Warming-Potential

        /// <summary>
        /// Herstellung
        /// GWP-Parameter (Global-Warming-Potential) ÖKOBAUDAT-Datensatz, Nach Lebenszyklus A1-A3
        /// </summary>
        public double GWP_A1_A2_A3;
        /// <summary>
        /// Ersatz 
        /// GWP-Parameter (Global-Warming-Potential) ÖKOBAUDAT-Datensatz, Nach Lebenszyklus B4
        /// </summary>
        public double GWP_B4;

        /// <summary>
        /// Betrieb
        /// GWP-Parameter (Global-Warming-Potential) ÖKOBAUDAT-Datensatz, Nach Lebenszyklus B6
        /// </summary>
        public double GWP_B6;
        /// <summary>
        /// Abriss
        /// GWP-Parameter (Global-Warming-Potential) ÖKOBAUDAT-Datensatz, Nach Lebenszyklus C3
        /// </summary>
        public double GWP_C3;

        /// <summary>
        /// Entsorgung
        /// GWP-Parameter (Global-Warming-Potential) ÖKOBAUDAT-Datensatz, Nach Lebenszyklus C4
        /// </summary>
        public double GWP_C4;

        /// <summary>
        /// Nutzen/Lasten
        /// GWP-Parameter (Global-Warming-Potential) ÖKOBAUDAT-Datensatz, Nach Lebenszyklus D
        /// </summary>
        public double GWP_D;


        #endregion

        #region PENRT-Parameter - 
        /// <summary>
        /// Herstellung
        /// PENRT-Paramter ÖKOBAUDAT-Datensatz, Nach Lebenszyklus A1-A3
        /// </summary>
        public double PENRT_A1_A2_A3;

        /// <summary>
        /// Ersatz
        /// PENRT-Paramter ÖKOBAUDAT-Datensatz, Nach Lebenszyklus B4
        /// </summary>
        public double PENRT_B4;

        /// <summary>
        /// Betrieb
        /// PENRT-Paramter ÖKOBAUDAT-Datensatz, Nach Lebenszyklus B6
        /// </summary>
        public double PENRT_B6;

        /// <summary>
        /// Abriss
        /// PENRT-Paramter ÖKOBAUDAT-Datensatz, Nach Lebenszyklus C3
        /// </summary>
        public double PENRT_C3;

        /// <summary>
        /// Entsorgung
        /// PENRT-Paramter ÖKOBAUDAT-Datensatz, Nach Lebenszyklus C4
        /// </summary>
        public double PENRT_C4;

        /// <summary>
        /// Nutzen/Lasten
        /// PENRT-Paramter ÖKOBAUDAT-Datensatz, Nach Lebenszyklus D
        /// </summary>
        public double PENRT_D;
        #endregion
        #endregion

        /// <summary>
        /// Geschätzte Nutzungsdauer in Jahren (LcaUsagePeriod-Spreadsheet)
        /// </summary>
        public double usagePeriod;

        /// <summary>
        /// Kommentar zu usagePeriod
        /// </summary>
        public string usagePeriodComment;

        /// <summary>
        /// Geschätzte Nutzungsdauer in Jahren, Standardwert, der von der Baustoff-Tabelle kommt
        /// (kommt aus Spreadsheet, nur lesend, wird nicht zurückgeschrieben)
        /// </summary>
        public double usagePeriodDefault;

        /// <summary>
        /// Nutzungsdauer wurde verändert
        /// </summary>
        public bool UsagePeriodModified => HasUsagePeriodDefault && Math.Abs(usagePeriodDefault - usagePeriod) > 0.01;

        /// <summary>
        /// Es gibt einen Standard-Wert für die Nutzungsdauer
        /// </summary>
        public bool HasUsagePeriodDefault => usagePeriodDefault > 0;
    }

    /// <summary>
    /// Materialzuordnung der Ökobaudat-Parameter
    /// Habe vorgesehen, dass ein Buildup/Material aus mehreren Lca-Parametern bestehen kann
    /// (101-Holz und 107-Dämmung z.B. im User-Data/Buildup______Material Zuordnung Database/LcaParameter.dbf)
    /// </summary>
    [Serializable]
    public class LcaMaterialPart : ZENTEFEN.PDM.EObject, ZENTEFEN.PDM.IESimpleContainer
    {
        /// <summary>
        /// The copy shares this material instead of duplicating it. Copy passes the same reference,
        /// or null when the type needs conversion.
        /// </summary>
        [NoDeepCopy]
        public EMaterial material;
        /// <summary>
        /// This part owns its parameter set. Copy deep-copies it rather than sharing it.
        /// </summary>
        public LcaParameter lcaParameter;
        /// <summary>
        /// ToString shows this times 100 with no decimals, so 0.333 displays as "33%".
        /// </summary>
        public double fraction;
        public bool ignoreMaterial;

        /// <summary>
        /// Through IESimpleContainer, the material is the contained object.
        /// </summary>
        public ZENTEFEN.PDM.EObject Get()
        {
            return material;
        }

        /// <summary>
        /// An argument that is not an EMaterial leaves material null.
        /// </summary>
        public void Replace(ZENTEFEN.PDM.EObject eObj)
        {
            material = eObj as EMaterial;
        }

        /// <summary>
        /// Fields are set by name through SetFieldValueNonPublic. The strings "material",
        /// "lcaParameter", "fraction" and "ignoreMaterial" must match the field names, or renaming
        /// a field breaks the copy.
        /// </summary>
        public ZENTEFEN.PDM.EObject Copy(ZENTEFEN.PDM.DeepCopyContext dce)
        {
            // When needsConfig is true, material and lcaParameter stay null in the copy. fraction
            // and ignoreMaterial are copied in either case.
            Type tNew = dce.TypeNeedsConversion(this.GetType(), out bool needsConfig);

            // Kopieren
            ZENTEFEN.PDM.EObject ret = ZENTEFEN.PDM.EObject.CreateInstance(tNew, dce);

            // Materials
            ZENTEFEN.PDM.EObject.SetFieldValueNonPublic(tNew, ret, "material",
                needsConfig ? null : material); // zweite Runde, da erzeugt!

            // LcaParameter
            ZENTEFEN.PDM.EObject.SetFieldValueNonPublic(tNew, ret, "lcaParameter",
                needsConfig || lcaParameter == null ? null : lcaParameter.DeepCopy(dce));

            // Fraction
            ZENTEFEN.PDM.EObject.SetFieldValueNonPublic(tNew, ret, "fraction", fraction);

            // IgnoreMaterial
            ZENTEFEN.PDM.EObject.SetFieldValueNonPublic(tNew, ret, "ignoreMaterial", ignoreMaterial);

            // ret is an instance of tNew, which may differ from LcaMaterialPart.
            return ret;
        }

        public override string ToString()
        {
            // A null material or lcaParameter prints as an empty value. N0 rounds and follows the
            // current culture's number format.
            return $"Material: {material?.dbId}, LcaParameter: {lcaParameter?.uuid}, {fraction*100.0:N0}%";
        }
    }
}
