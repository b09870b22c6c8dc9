/*
 * Holds the climate boundary conditions, surface resistances and result state of a Glaser moisture
 * calculation for one construction. Each climate value comes either from a standard constant or
 * from a stored custom field. Which one is used depends on UseStandardClimate, which every climate
 * getter and setter checks, so that flag must be turned off before custom values can be written.
 * The standard constants are chosen by the effective GlaserNorm and Roof flag. GlaserNorm,
 * ShowSDOnGlaserAbscissa and Roof fall back to DBModuleSettings or DBModule until they are set
 * locally. The result setters mark the evaluation text stale only when a value really changes, and
 * EvaluationFeuchteschutz rebuilds the text on its next read.
 */
using System;
using System.Linq;
using System.Text;
using ZENTEFEN.Tools;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Summary description for GlaserData.
    /// </summary>
    [Serializable]
    public class GlaserData: ZENTEFEN.PDM.EObject
    {
        #region Standardklima
        #region Standard Nutzungsklasse
        public const double standard_t_T_2001 = 1440;
        public const double standard_t_T_2014 = 2160;
        /// <summary>
        /// Picks the value by norm: DIN_4108_3_2014 or DIN_4108_3_2018 yields 2160, the same number
        /// as standard_t_T_2014, and any other norm yields standard_t_T_2001, i.e. 1440. GlaserNorm
        /// may read a global setting, so the result can change without this object being touched.
        /// </summary>
        public double standard_t_T
        {
            get
            {
                return (GlaserNorm == GlaserNorm.DIN_4108_3_2014
                    || GlaserNorm == GlaserNorm.DIN_4108_3_2018)
                    ? 2160 : standard_t_T_2001;
            }
        }
        public const double standard_t_V = 2160;
        public const double standard_theta_iT = 20;
        public const double standard_theta_iV = 12;
        public const double standard_theta_eT_2001 = -10;
        public const double standard_theta_eT_2014 = -5;
        /// <summary>
        /// Same norm switch as standard_t_T: -5 for the 2014 and 2018 norms, -10 for any other.
        /// </summary>
        public double standard_theta_eT
        {
            get
            {
                return (GlaserNorm == GlaserNorm.DIN_4108_3_2014
                    || GlaserNorm == GlaserNorm.DIN_4108_3_2018)
                    ? -5 : standard_theta_eT_2001;
            }
        }
        public const double standard_theta_eV = 12;
        public const double standard_theta_eVS = 20;

        public const double standard_phi_iT = 0.5;
        public const double standard_phi_iV = 0.7;
        public const double standard_phi_eT = 0.8;
        public const double standard_phi_eV = 0.7;
        #endregion

        #region DIN 4108-3:2014-10
        /// <summary>
        /// Pressure constants read through P_iV, P_eV and P_cV and copied by
        /// FillWithStandardClimateValues; the roof value 2000 replaces 1700 when Roof is true.
        /// </summary>
        public const double standard_p_iV = 1200;
        public const double standard_p_eV = 1200;
        public const double standard_p_cV = 1700;
        public const double standard_p_cV_roof = 2000;
        #endregion

        /// <summary>
        /// Stores a DeepCopy of constr in construction. constr.GlaserData is detached while the
        /// copy is made and restored afterwards, so the copy is taken while constr holds no
        /// GlaserData, and the caller's construction ends with the same GlaserData it had before.
        /// </summary>
        public void SetConstruction(EConstruction constr)
        {
            GlaserData glaserData = constr.GlaserData;
            constr.GlaserData = null;

            // make a copy of the construction and store it in construction
            construction = constr.DeepCopy() as EConstruction;

            // set constr.GlaserData to the old value
            constr.GlaserData = glaserData;
        }

        #region Field Deklarations
        [NoDeepCopy] public EConstruction construction = null;

        /// <summary>
        /// useStandardClimate is the flag every climate accessor checks. The UseStandardClimate
        /// getter recomputes it from the stored fields only when useStandardClimateIsInitialized is
        /// false, and both fields start true here.
        /// </summary>
        private bool useStandardClimate = true;
        private bool useStandardClimateIsInitialized = true;

        private double t_T;
        private double t_V;
        private double theta_iT;
        private double theta_eT;
        private double phi_iT;
        private double phi_eT;
        private double theta_iV;
        private double theta_eV;
        private double theta_eVS;
        private double phi_iV;
        private double phi_eV;
        private double p_iV;
        private double p_eV;
        private double p_cV;
        private bool withDryingReserve;

        /// <summary>
        /// Selects the threshold returned by MinimumDryingReserve; any value other than Walls_100
        /// or Roofs_250 makes that property throw.
        /// </summary>
        public DryingReserveType dryingReserveType;
        #endregion

        #region SetGlaserNorm to automaticly change the case between national and international code
        private GlaserNorm glaserNorm;
        /// <summary>
        /// Each value plus Changed flag marks a local override: while the flag is false the
        /// matching property returns the DBModuleSettings value instead of the field.
        /// </summary>
        private bool glaserNormChanged = false;
        private bool showSDOnGlaserAbscissa;
        private bool showSDOnGlaserAbscissaChanged;

        /// <summary>
        /// Same override pattern for Roof, which falls back to DBModule.IsRoof until its setter
        /// runs.
        /// </summary>
        private bool roof = false;
        private bool roofHasBeenSet = false;
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Seeds every custom climate field with the standard values for the norm and roof state in
        /// effect at construction, so turning UseStandardClimate off starts from standard numbers
        /// rather than zeros.
        /// </summary>
        public GlaserData()
        {
            FillWithStandardClimateValues();
        }
        #endregion


        #region UseStandardClimate

        // With this property the user can explicitly choose not to use the
        // standard climate based on the NormType with its predefined fieldvalues
        public bool UseStandardClimate
        {
            get
            {
                // Lazy re-evaluation: standard climate is assumed exactly when the stored fields
                // match the 2001 standard set. The T-period fields, t_V and the pressure fields
                // are then refilled with current standard values, while theta_iV, theta_eV,
                // theta_eVS, phi_iV and phi_eV keep what they held.
                if (!useStandardClimateIsInitialized)
                {
                    useStandardClimate = HasStandardClimate2001();
                    useStandardClimateIsInitialized = true;

                    FillWithStandardClimateValues(for2001: false);
                }
                return useStandardClimate;
            }
            set
            {
                useStandardClimate = value;
            }
        }

        // climate data 
        public double T_T
        {
            // Every climate property follows the same rule: the getter returns the constant while
            // UseStandardClimate is true, and in that state the setter drops the value silently,
            // so values assigned before UseStandardClimate is turned off are lost.
            get { return UseStandardClimate ? standard_t_T : t_T; }
            set { if (!UseStandardClimate) t_T = value; }
        }

        public double T_V
        {
            get { return UseStandardClimate ? standard_t_V : t_V; }
            set { if (!UseStandardClimate) t_V = value; }
        }
        public double Theta_iT
        {
            get { return UseStandardClimate ? standard_theta_iT : theta_iT; }
            set { if (!UseStandardClimate) theta_iT = value; }
        }

        public double Theta_eT
        {
            get { return UseStandardClimate ? standard_theta_eT : theta_eT; }
            set { if (!UseStandardClimate) theta_eT = value; }
        }

        public double Phi_iT
        {
            get { return UseStandardClimate ? standard_phi_iT : phi_iT; }
            set { if (!UseStandardClimate) phi_iT = value; }
        }

        public double Phi_eT
        {
            get { return UseStandardClimate ? standard_phi_eT : phi_eT; }
            set { if (!UseStandardClimate) phi_eT = value; }
        }

        public double Theta_iV
        {
            get { return UseStandardClimate ? standard_theta_iV : theta_iV; }
            set { if (!UseStandardClimate) theta_iV = value; }
        }

        public double Theta_eV
        {
            get { return UseStandardClimate ? standard_theta_eV : theta_eV; }
            set { if (!UseStandardClimate) theta_eV = value; }
        }

        public double Theta_eVS
        {
            get { return UseStandardClimate ? standard_theta_eVS : theta_eVS; }
            set { if (!UseStandardClimate) theta_eVS = value; }
        }

        public double Phi_iV
        {
            get { return UseStandardClimate ? standard_phi_iV : phi_iV; }
            set { if (!UseStandardClimate) phi_iV = value; }
        }

        public double Phi_eV
        {
            get { return UseStandardClimate ? standard_phi_eV : phi_eV; }
            set { if (!UseStandardClimate) phi_eV = value; }
        }

        public double P_iV
        {
            get { return UseStandardClimate ? standard_p_iV : p_iV; }
            set { if (!UseStandardClimate) p_iV = value; }
        }
        public double P_eV
        {
            get { return UseStandardClimate ? standard_p_eV : p_eV; }
            set { if (!UseStandardClimate) p_eV = value; }
        }

        public double P_cV
        {
            get
            {
                // Nested conditional: standard climate on a roof gives 2000, standard climate
                // otherwise gives 1700, and custom climate gives the stored p_cV whatever Roof is.
                return UseStandardClimate
                    ? Roof ? standard_p_cV_roof : standard_p_cV
                    : p_cV;
            }
            set { if (!UseStandardClimate) p_cV = value; }
        }


        public bool WithDryingReserve
        {
            get
            {
                // Only the 2018 norm has a drying reserve. Under any other norm the getter reports
                // false and the setter ignores the value, but a flag stored earlier is kept and
                // reappears if the norm returns to 2018.
                return GlaserNorm == GlaserNorm.DIN_4108_3_2018 && withDryingReserve;
            }
            set
            {
                if (GlaserNorm == GlaserNorm.DIN_4108_3_2018)
                    withDryingReserve = value;
            }
        }
        public double MinimumDryingReserve
        {
            get
            {
                // Example: Roofs_250 yields 250 and Walls_100 yields 100.
                switch (dryingReserveType)
                {
                    case DryingReserveType.Walls_100:
                        return 100;
                    case DryingReserveType.Roofs_250:
                        return 250;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion


        #region GlaserNorm
        public GlaserNorm GlaserNorm
        {
            get
            {
                return glaserNormChanged ? glaserNorm : DBModuleSettings.GlaserNorm;
            }
            set
            {
                // Compares with the effective value, so assigning the value that already comes
                // from DBModuleSettings creates no override and the object keeps following the
                // global setting.
                if (GlaserNorm != value)
                {
                    glaserNorm = value;
                    glaserNormChanged = true;
                }
            }
        }

        public bool ShowSDOnGlaserAbscissa
        {
            get
            {
                return showSDOnGlaserAbscissaChanged ? showSDOnGlaserAbscissa : DBModuleSettings.ShowSDOnGlaserAbscissa;
            }
            set
            {
                // Same rule as GlaserNorm: only a value that differs from the effective one pins a
                // local override.
                if (ShowSDOnGlaserAbscissa != value)
                {
                    showSDOnGlaserAbscissa = value;
                    showSDOnGlaserAbscissaChanged = true;
                }
            }
        }


        public double Rsi
        {
            get
            {
                // The 2014 and 2018 norms fix Rsi at 0.25 whatever the module settings are. For
                // other norms with Use4108_3ForGlaserR on, downward heat flux gives 0.17 and any
                // other direction gives 0.13; otherwise the module's own Rsi is used.
                if (GlaserNorm == GlaserNorm.DIN_4108_3_2014
                    || GlaserNorm == GlaserNorm.DIN_4108_3_2018)
                    return 0.25;
            
                if (DBModule.Use4108_3ForGlaserR)
                {
                    return DBModule.HeatFluxDirection == HeatFluxDirection.Down ? 0.17 : 0.13;
                }
                else
                {
                    return DBModule.Rsi; 
                }
            }
        }

        public double Rse
        {
            get
            {
                // 0.04 for the 2014 and 2018 norms, otherwise the module's Rse.
                if (GlaserNorm == GlaserNorm.DIN_4108_3_2014
                    || GlaserNorm == GlaserNorm.DIN_4108_3_2018)
                    return 0.04;
            
                return DBModule.Rse;
            }
        }
        #endregion



        #region IsRoof
        public bool Roof
        {
            get { return roofHasBeenSet? roof : DBModule.IsRoof; }
            set
            {
                roof = value; 
                roofHasBeenSet = true; 
            }
        }
        #endregion

        #region EvaluationFeuchteschutz
        private System.Drawing.Image imgFeuchteschutz;
        private string evaluationFeuchteschutz;
        private GlaserResultTypes result;
        private double amountOfCondensate;
        private double amountOfEvaporation;
        private int layerNo1;
        private int layerNo2;
        /// <summary>
        /// Starts true so that the first read of EvaluationFeuchteschutz builds the text.
        /// </summary>
        private bool resultIsInvalidated = true;
        public Glaser.GCurves.GlaserCases glaserCase;

        public System.Drawing.Image ImgFeuchteschutz
        {
            get { return imgFeuchteschutz; }
            set { imgFeuchteschutz = value; }
        }

        private ZENTEFEN.PDM.EList<EConstructionLayer> erroneousLayers = new ZENTEFEN.PDM.EList<EConstructionLayer>();

        public ZENTEFEN.PDM.EList<EConstructionLayer> ErroneousLayers
        {
            get
            {
                // Recreates the list when the field is null, so callers and
                // GenerateEvaluationString never receive null.
                if (erroneousLayers == null)
                {
                    erroneousLayers = new ZENTEFEN.PDM.EList<EConstructionLayer>();
                }
                return erroneousLayers;
            }
        }
        
        public string EvaluationFeuchteschutz
        {
            get
            {
                // The text is rebuilt only after a result setter changed a value. A text assigned
                // through the setter stays until then, and for result types that produce no
                // message it also survives the rebuild.
                if (resultIsInvalidated)
                {
                    GenerateEvaluationString();
                }
                return evaluationFeuchteschutz;
            }
            set
            {
                evaluationFeuchteschutz = value;
            }
        }

        public bool HasError
        {
            get
            {
                // Exactly the four error result types count as errors; every other type, unbekannt
                // included, does not.
                switch (Result)
                {
                    case GlaserResultTypes.FehlerTemperaturIntervall:
                    case GlaserResultTypes.FehlerGefachkonstruktion:
                    case GlaserResultTypes.FehlerBaustoff:
                    case GlaserResultTypes.unbekannterFehler:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the user-facing text for the current result. The condensation, region and
        /// unbekannt types write nothing, so evaluationFeuchteschutz keeps its old value, and the
        /// fixed error types assign their text directly. FehlerBaustoff builds a multi-line message
        /// in msg, which replaces the text because msg is then non-empty. resultIsInvalidated is
        /// cleared at the end.
        /// </summary>
        private void GenerateEvaluationString()
        {
            StringBuilder msg = new StringBuilder();

            switch (result)
            {
                case GlaserResultTypes.keinTauwasserausfall:
                    break;
                case GlaserResultTypes.TauwasserausfallAnOberflaeche:
                    break;
                case GlaserResultTypes.TauwasserausfallInEinerSchicht:
                    break;
                case GlaserResultTypes.TauwasserausfallInZweiSchichten:
                    break;
                case GlaserResultTypes.TauwasserausfallZwischenZweiSchichten:
                    break;
                case GlaserResultTypes.FehlerTemperaturIntervall:
                    evaluationFeuchteschutz = "Fehler: Nicht alle Temperaturen " 
                        + "liegen innerhalb des Intervalls [-20°C, +30°C].";
                    break;
                case GlaserResultTypes.FehlerGefachkonstruktion:
                    evaluationFeuchteschutz = "Der Feuchteschutz nach Glaser " 
                        + "kann nicht für Gefachkonstruktionen durchgeführt werden.";
                    break;
                case GlaserResultTypes.FehlerBaustoff:
                        
                    // muWertFehlt is true when a listed layer has sd_gueltig false, and sdWuResult
                    // is true when one has it true; if both hold, the plural message names mu-Wert
                    // and sd-Wert together.
                    bool muWertFehlt = ErroneousLayers.Any(l => !l.Material.sd_gueltig);
                    bool sdWuResult = ErroneousLayers.Any(l => l.Material.sd_gueltig);

                    if (ErroneousLayers.Count == 1)
                    {
                        msg.AppendLine("Die Konstruktion enthält eine Schicht, für die kein " 
                            + (muWertFehlt ? "mu-Wert" : "sd-Wert")
                            + " spezifiziert ist:");
                    }
                    else if (ErroneousLayers.Count > 1)
                    {
                        if (muWertFehlt & sdWuResult)
                        {
                            msg.AppendLine("Die Konstruktion enthält mehrere Schichten, für die kein mu-Wert bzw. sd-Wert spezifiziert ist:");
                        }
                        else
                        {
                            msg.AppendLine("Die Konstruktion enthält mehrere Schichten, für die kein " 
                                + (muWertFehlt ? "mu-Wert" : "sd-Wert")
                                + " spezifiziert ist:");
                        }
                    }
                    else
                    {
                        // A FehlerBaustoff result with an empty ErroneousLayers list ends in this
                        // exception instead of a message.
                        throw new Exception("Debug: erroneousLayers.Count == 0");
                    }
                    msg.AppendLine();
                    // One line per layer: a frame layer prints its layer number and position, e.g.
                    // "3.2 name", and any other layer prints only its layer number, e.g. "3 name".
                    foreach (EConstructionLayer layer in ErroneousLayers)
                    {
                        if (layer.isFrameLayer)
                        {
                            msg.AppendLine($"{layer.layerNo}.{layer.posInLayer} {layer.material.name}");
                        }
                        else
                        {
                            msg.AppendLine($"{layer.layerNo} {layer.material.name}");
                        }
                    }

                    msg.AppendLine();
                    msg.AppendLine("Deshalb kann kein Feuchteschutznachweis erstellt werden.");
                    break;
                case GlaserResultTypes.unbekannterFehler:
                    evaluationFeuchteschutz = "Ein unbekannter Fehler ist aufgetreten.";
                    break;
                case GlaserResultTypes.TauwasserausfallInEinemBereich:
                    break;
                case GlaserResultTypes.unbekannt:
                    break;
                default:
                    // Any enum value not listed above throws, so a new GlaserResultTypes member
                    // needs its own case here.
                    throw new ArgumentOutOfRangeException();
            }
            if (msg.Length > 0)
            {
                evaluationFeuchteschutz = msg.ToString();
            }
            resultIsInvalidated = false;
        }


        public GlaserResultTypes Result
        {
            get { return result; }
            set 
            {
                // Invalidating only on a real change means that writing the same result again does
                // not force a rebuild; the setters below use the same guard.
                if (result != value)
                {
                    result = value;
                    resultIsInvalidated = true;
                }
            }
        }
        public double AmountOfCondensate
        {
            get { return amountOfCondensate; }
            set 
            {
                if (amountOfCondensate != value)
                {
                    amountOfCondensate = value;
                    resultIsInvalidated = true;
                }
            }
        }
        public double AmountOfEvaporation
        {
            get { return amountOfEvaporation; }
            set 
            {
                if (amountOfEvaporation != value)
                {
                    amountOfEvaporation = value;
                    resultIsInvalidated = true;
                }
            }
        }
        public int LayerNo1
        {
            get { return layerNo1; }
            set 
            {
                if (layerNo1 != value)
                {
                    layerNo1 = value;
                    resultIsInvalidated = true;
                }
            }
        }
        public int LayerNo2
        {
            get { return layerNo2; }
            set 
            {
                if (layerNo2 != value)
                {
                    layerNo2 = value;
                    resultIsInvalidated = true;
                }
            }
        }
        #endregion



        /// <summary>
        /// Tests whether the stored custom fields equal the 2001 standard set within
        /// Helpers.EqualsWithTolerance, using the 2001 values for t_T (1440) and theta_eT (-10).
        /// Only one external V-period temperature is checked: theta_eVS on a roof, theta_eV
        /// otherwise. The pressure fields are not compared.
        /// </summary>
        private bool HasStandardClimate2001()
        {
            return
                (  Helpers.EqualsWithTolerance(t_T, standard_t_T_2001)
                && Helpers.EqualsWithTolerance(t_V, standard_t_V)
                && Helpers.EqualsWithTolerance(theta_iT, standard_theta_iT)
                && Helpers.EqualsWithTolerance(theta_iV, standard_theta_iV)
                && Helpers.EqualsWithTolerance(theta_eT, standard_theta_eT_2001)
                && (
                    (!Roof && Helpers.EqualsWithTolerance(theta_eV, standard_theta_eV))
                    || (Roof && Helpers.EqualsWithTolerance(theta_eVS, standard_theta_eVS))
                )
                    
                && (Helpers.EqualsWithTolerance(phi_iT, standard_phi_iT)
                    && Helpers.EqualsWithTolerance(phi_iV, standard_phi_iV)
                    && Helpers.EqualsWithTolerance(phi_eT, standard_phi_eT))
                && Helpers.EqualsWithTolerance(phi_eV, standard_phi_eV));
        }

        /// <summary>
        /// Copies standard constants into the stored fields. The T-period values and t_V are
        /// written when either flag is set, the other 2001 V-period values only with for2001, and
        /// the pressures only with for2014. standard_t_T, standard_theta_eT and the p_cV choice
        /// read GlaserNorm and Roof at call time. Example: for2001 false with for2014 true rewrites
        /// t_T through phi_eT and the three pressures.
        /// </summary>
        private void FillWithStandardClimateValues(
            bool for2001 = true,
            bool for2014 = true
            )
        {
            if (for2001 | for2014)
            {
                t_T = standard_t_T;
                t_V = standard_t_V;
                theta_iT = standard_theta_iT;
                theta_eT = standard_theta_eT;
                phi_iT = standard_phi_iT;
                phi_eT = standard_phi_eT;
            }

            if (for2001)
            {
                theta_iV = standard_theta_iV;
                theta_eV = standard_theta_eV;
                theta_eVS = standard_theta_eVS;
                phi_iV = standard_phi_iV;
                phi_eV = standard_phi_eV;
            }

            if (for2014)
            {
                p_iV = standard_p_iV;
                p_eV = standard_p_eV;
                p_cV = Roof ? standard_p_cV_roof : standard_p_cV;
            }
        }
    }
}
