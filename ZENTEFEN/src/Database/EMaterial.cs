/*
 * Holds a building-material record and derives values from it. These include R-values from
 * conductivity or air-layer rules, sums over compound layers, and conversion to and from a layered
 * EConstruction. The class also provides equivalence checks, XML output and seven Esther function
 * tables. BuildGeneratedEstherFunctionValues runs F1 to F7 in order. Each step either keeps the
 * stored detailed points, generates points from the scalar parameters when its Gener flag allows,
 * or writes minimal fallback points, and records which in EstherGenerMode. EMaterialAdmin adds
 * per-language texts and editing fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EMaterial : EDBObject, IXmlExport
    {
        public double lambda;
        public double rho;
        public double c;
        public double mueMin;
        public double mueMax;
        public List<double> thicknessList;
        public int colorId;
        public int hatchId;
        public string description;
        public bool isWufi;
        public double lambda_10;
        public double Typical_Water_Content;
        public double mueWufi;
        public int TypeId;
        public bool isAirLayer;			// kein Wärmeleitwert für Luftschicht!
        public AirLayerVentilation ventilation;
        public MaterialCategory category;

        public bool isCompoundMaterial;
        public ECompoundMaterialData compoundMaterialData;

        /// <summary>
        /// Indexed by Esther function number; only indices 1 to 7 are written by the generation
        /// methods.
        /// </summary>
        public EstherGenerModeType[] EstherGenerMode = new EstherGenerModeType[8];
        /// <summary>
        /// Created lazily through the EstherMaterialData property; read it through that property
        /// rather than this field.
        /// </summary>
        private EstherMaterialData estherMaterialData;
        public double sd_Wert;
        public bool sd_gueltig;
        public double Porositaet;
        public double w80;
        public double wf;
        public double w_Wert;
        public double A_Wert;
        public bool Approxim_F1;
        public bool Gener_F2;
        public bool Gener_F3;
        public bool Gener_F4;
        public bool Gener_F1;
        public int Gener_Methode_F1;
        public int Gener_Methode_F23;
        public bool Ver_0;
        public bool Ver_1;
        public bool Ver_2;
        public bool WUFI_2D;
        public int Change_Nr;
        public bool Prog_M_Wufi;
        public bool Wufi_Mat;
        public bool IsProduct;
        public int Manufacturer_Nr;
        public string ProductInfo;
        public System.DateTime Date;
        public System.DateTime Update;
        public bool Gener_F6;
        public int Kind;
        public double Reference_Water_Content;
        public double Additional_RH;
        public double Additional_Water_Content;
        public double Drying_Factor;
        public double Thermal_Conductivity_Supplement_T;
        public double Thermal_Conductivity_Designvalue;

        public EMaterial()
        {
            this.thicknessList = new List<double>();
            this.name = "";
            this.description = "";
        }

        public override bool IsValidEDBObject()
        {
            // A material without positive lambda is still valid if it is an air layer or a
            // compound material.
            return (lambda > 0) || isAirLayer || isCompoundMaterial;
        }
        public override bool IsObjectEquivalentTo(EDBObject obj)
        {
            EMaterial m = obj as EMaterial;
            if (m == null)
                return false;

            bool bEqual = base.IsObjectEquivalentTo(obj);
            // Values are compared as float, so differences below single precision count as equal.
            bEqual &= (float)c == (float)m.c;
            bEqual &= this.isCompoundMaterial == m.isCompoundMaterial;
            // Flags were already compared, so checking only this object's flag is enough for these
            // conditional fields.
            if (isCompoundMaterial)
            {
                bEqual &= (float)RValueCompound == (float)m.RValueCompound;
            }
            bEqual &= description == m.description;
            bEqual &= this.isAirLayer == m.isAirLayer;
            if(isAirLayer)
                bEqual &= ventilation == m.ventilation;
            bEqual &= (float)lambda == (float)m.lambda;
            bEqual &= sd_gueltig == m.sd_gueltig;
            // When sd_gueltig holds, the sd value decides equivalence and the mu range is ignored;
            // otherwise the reverse applies.
            if (sd_gueltig)
            {
                bEqual &= (float)sd_Wert == (float)m.sd_Wert;
            }
            else
            {
                bEqual &= (float)mueMax == (float)m.mueMax;
                bEqual &= (float)mueMin == (float)m.mueMin;
            }
            bEqual &= (float)rho == (float)m.rho;
            return bEqual;
        }
        /// <summary>
        /// Returns R-Value in [m²K/W}
        /// </summary>
        /// <param name="thickness">thickness in mm</param>
        /// <returns>R-Value of this material with given thickness.
        /// If this material is a locked airlayer the R-Value depending on the thickness is returned.
        /// For a non airlayer material the (thickness_mm / 1000) / lambda is returned.
        /// Please note: For R-values of compound materials see property RValueCompound.
        /// </returns>
        public double GetRValue(double thickness, HeatFluxDirection heatFluxDirection)
        {
            if (isAirLayer)
                return DIN6946.RValueAirlayer(thickness, heatFluxDirection, ventilation);
            else
                return (lambda > 0) ? (.001 * thickness) / lambda : 0;
        }
        public override ZENTEFEN.PDM.EObject DeepCopyOrCloneInternal(bool doCopy, ZENTEFEN.PDM.DeepCopyContext dce)
        {
            EMaterial result = (EMaterial)base.DeepCopyOrCloneInternal(doCopy, dce);

            // The result gets its own list holding the same values, so editing one object's
            // thickness list leaves the other's unchanged.
            result.thicknessList = new List<double>();
            foreach (double d in this.thicknessList)
                result.thicknessList.Add(d);

            return result;
        }

        public double RValueCompound
        {
            get
            {
                // Returns 0 for non-compound materials or when no compound data is set. Otherwise
                // it sums the layer R-values.
                if (!this.isCompoundMaterial || this.compoundMaterialData == null)
                    return 0;
                double RValue = 0;
                foreach (ECompoundMaterialLayer layer in this.compoundMaterialData.layerList)
                {
                    RValue += layer.RValue;
                }
                return RValue;
            }
        }

        public double ThicknessCompound
        {
            get
            {
                if (!this.isCompoundMaterial || this.compoundMaterialData == null)
                    return 0;
                double thickness = 0;
                foreach (ECompoundMaterialLayer layer in this.compoundMaterialData.layerList)
                {
                    thickness += layer.thickness;
                }
                return thickness;
            }
        }

        public override bool DumpAsXml(ZENTEFEN.PDM.DeepCopyContext dce, string name, string attribObj, bool doEnd)
        {
            // dump base
            bool wasBackRef = base.DumpAsXml(dce, name, attribObj, false);
            if (!wasBackRef)
            {
                // dump list
                dce.stringBuilder.Append(GetIndentXml(dce) + "<thicknessList>\n");
                dce.nestingLevel++;
                foreach (double d in thicknessList)
                {
                    this.WriteItemXml(dce, "thickness", "double", "", d, true);
                }
                dce.nestingLevel--;
                dce.stringBuilder.Append(GetIndentXml(dce) + "</thicknessList>\n");
            }

            // end dump self
            if (doEnd)
            {
                // Steps back out of the element's content level before writing the closing tag.
                dce.nestingLevel--;
                dce.stringBuilder.Append(GetIndentXml(dce) + "</" + ZENTEFEN.PDM.EObject.xmlify(name) + ">\n");
            }

            return wasBackRef;
        }

        /// <returns>GeneratedConstruction or null if this isn't a compound material</returns>
        internal EConstruction GetCompoundConstruction()
        {
            // Returns null unless this is a compound material with layer data.
            if (!this.isCompoundMaterial || this.compoundMaterialData == null || this.compoundMaterialData.layerList == null)
                return null;

            EConstruction oCompoundConstruction = new EConstruction();

            oCompoundConstruction.dbId = this.dbId;
            oCompoundConstruction.description = this.description;
            oCompoundConstruction.isBorderConstruction = false;
            oCompoundConstruction.isPartialConstruction = false;
            oCompoundConstruction.LangId = this.LangId;
            oCompoundConstruction.name = this.name;
            int maxLayerNo = 0;
            foreach (var oCompoundMaterialLayer in this.compoundMaterialData.layerList)
            {
                EConstructionLayer newLayer = new EConstructionLayer();
                newLayer.isFrameLayer = false;
                newLayer.layerNo = oCompoundMaterialLayer.layerNo;
                newLayer.material = oCompoundMaterialLayer.material;
                // Each compound layer becomes a single non-frame layer at position 1 that shares
                // the same material reference.
                newLayer.posInLayer = 1;
                newLayer.thickness = oCompoundMaterialLayer.thickness;
                oCompoundConstruction.layerList.Add(newLayer);
                maxLayerNo = Math.Max(oCompoundMaterialLayer.layerNo, maxLayerNo);
            }

            if (this.compoundMaterialData.reversed)
            {
                foreach (var oLayer in oCompoundConstruction.layerList)
                {
                    // Mirrors the layer numbering. With a maximum of 3, layers 1, 2 and 3 become
                    // 3, 2 and 1.
                    oLayer.layerNo = maxLayerNo + 1 - oLayer.layerNo;
                }
            }

            return oCompoundConstruction;
        }
        internal static EMaterial FromEConstruction(EConstruction constr)
        {
            // Border constructions, null input and a missing layer list give null.
            if (constr == null || constr.isBorderConstruction || constr.layerList == null)
                return null;
            var mat = new EMaterial();
            mat.dbId = constr.dbId;
            mat.description = constr.description;
            mat.isCompoundMaterial = true;
            mat.LangId = constr.LangId;
            mat.name = constr.name;
            mat.compoundMaterialData = new ECompoundMaterialData();
            foreach (EConstructionLayer layer in constr.layerList)
            {
                // Each construction layer's number, material and thickness are copied into a new
                // compound layer.
                mat.compoundMaterialData.AddLayer(new ECompoundMaterialLayer(layer.layerNo, layer.material, layer.thickness));
            }
            return mat;
        }

        /// <summary>
        /// Creates the data object on first access, so callers never get null here.
        /// </summary>
        public EstherMaterialData EstherMaterialData { get { return this.estherMaterialData ?? (this.estherMaterialData = new EstherMaterialData()); } }

        /// <summary>
        /// Treats any non-air material with lambda in (0, 0.1] as insulation. For example, 0.035
        /// qualifies and 0.12 does not.
        /// </summary>
        public bool IsProbablyInsulation { get { return !this.isAirLayer && this.lambda > 0 && this.lambda <= 0.100; } }

        /// <summary>
        /// sd-Wert of material in [mm]
        /// </summary>
        public double sd_Wert_mm
        {
            get
            {
                // Scales the stored sd_Wert by 1000; for example, 0.5 reads as 500.
                return sd_Wert * 1000;
            }

            set
            {
                sd_Wert = value / 1000;
            }
        }

        public XmlElement AddToXml(XmlDocument xml, XmlNode parentNode)
        {
            XmlElement nodeMat = XmlHelper.AddNode(xml, parentNode, "Material");
            XmlHelper.AddNode(xml, nodeMat, "Name", name);
            XmlHelper.AddNode(xml, nodeMat, "DatabaseId", dbId);
            XmlHelper.AddNode(xml, nodeMat, "ColorId", colorId);
            XmlHelper.AddNode(xml, nodeMat, "HatchId", hatchId);
            
            // Thermal and diffusion values are written only for non-air materials. Air layers get
            // their ventilation level instead.
            if (!isAirLayer)
            {
                XmlHelper.AddNode(xml, nodeMat, "Lambda", lambda);
                XmlHelper.AddNode(xml, nodeMat, "rho", rho);
                XmlHelper.AddNode(xml, nodeMat, "c", c);
                XmlHelper.AddNode(xml, nodeMat, "MuMin", mueMin);
                XmlHelper.AddNode(xml, nodeMat, "MuMax", mueMax);
            }

            XmlHelper.AddNode(xml, nodeMat, "IsAirLayer", isAirLayer);

            if (isAirLayer)
            {
                XmlHelper.AddNode(xml, nodeMat, "ventilation", 
                    XmlHelper.GetStringFromValue(ventilation, EMaterial.airLayerVentilations));
            }

            return nodeMat;
        }

        public string GetIdentifier()
        {
            return "ZH-DB Material";
        }

        public bool GetGenerFx (int functionIndex)
        {
            // Only indices 1, 2, 3, 4 and 6 have flags. Any other index reads as false.
            switch (functionIndex)
            {
                case 1: return this.Gener_F1;
                case 2: return this.Gener_F2;
                case 3: return this.Gener_F3;
                case 4: return this.Gener_F4;
                case 6: return this.Gener_F6;
                default: return false;
            }
        }

        public void SetGenerFx(int functionIndex, bool value)
        {
            switch (functionIndex)
            {
                case 1: Gener_F1 = value; break;
                case 2: Gener_F2 = value; break;
                case 3: Gener_F3 = value; break;
                case 4: Gener_F4 = value; break;

                // Indices without a flag, including 5 and 7, are ignored.
                case 6: Gener_F6 = value; break;
            }
        }

        #region Generation of Esther function values

        /// <summary>
        /// Maps each ventilation value to the text used in XML output.
        /// </summary>
        static readonly ZENTEFEN.ChoiceItem[] airLayerVentilations = new ZENTEFEN.ChoiceItem[]
            {
                new ZENTEFEN.ChoiceItem(AirLayerVentilation.None, "None"),
                new ZENTEFEN.ChoiceItem(AirLayerVentilation.Weak, "Weak"),
                new ZENTEFEN.ChoiceItem(AirLayerVentilation.Strong, "Strong")
            };


        /// <summary>
        /// True only if no argument is exactly zero. Negative values and NaN pass.
        /// </summary>
        bool IsValidPara(params double[] dbls) { return !dbls.Any(d => d == 0); }

        /// <summary>
        /// If a step throws, for example on a NaN value, the later functions are not generated.
        /// </summary>
        internal void BuildGeneratedEstherFunctionValues()
        {
            GenerationFunc_F1();
            GenerationFunc_F2();
            GenerationFunc_F3();
            GenerationFunc_F4();
            GenerationFunc_F5();
            GenerationFunc_F6();
            GenerationFunc_F7();
        }

        void SetGeneratedFunctionValue(int functionIdx, double xVal, double yVal)
        {
            // A NaN value aborts generation with EBaseException.
            if (double.IsNaN(yVal))
            {
                yVal = 0;
                throw new EBaseException("Generated Esther function value is NaN, function:" + functionIdx + " x:" + xVal);
            }
            // Rounds to four significant digits. For 123.456, floor(log10) is 2, giving 1 decimal
            // and 123.5. For 1.001e-7, floor(log10) is -7, giving 10 decimals, so all digits are
            // kept. Zero and negative values are rounded to whole numbers.
            int valDecimals = (yVal <= 0) ? 0 : Math.Max(0, 3 - (int)Math.Floor(Math.Log10(yVal)));
            try
            {
                double valuesRounded = Math.Round(yVal, valDecimals); //  3 relevant digits are too few for small numbers such as 1.001e-007   
                EstherMaterialData.SetValue(functionIdx, xVal, valuesRounded);
            }
            catch (Exception)
            {
                // Math.Round rejects more than 15 decimals, which happens for values below about
                // 1e-12; such values are then stored unrounded.
                EstherMaterialData.SetValue(functionIdx, xVal, yVal);
            }
        }

        /// <summary>
        /// Generate values for F7: Enthalpie (Klebung frostfrei)
        /// </summary>
        void GenerationFunc_F7()
        {
            int functionIdx = 7;
            // With zero or one point, the table is replaced by the single point (0,0) and marked
            // FALLBACK; otherwise the stored data is kept.
            if (EstherMaterialData.enthalpieTemperaturabhaengig.Count <= 1)
            {
                EstherMaterialData.enthalpieTemperaturabhaengig.Clear();
                SetGeneratedFunctionValue(functionIdx, 0, 0);
                EstherGenerMode[functionIdx] = EstherGenerModeType.FALLBACK;
            }
            else
                EstherGenerMode[functionIdx] = EstherGenerModeType.DETAILED;
        }

        /// <summary>
        /// Generate values for F6: Wärmeleitung temperaturabhängig
        /// </summary>
        void GenerationFunc_F6()
        {
            int functionIdx = 6;
            // Regenerates when generation is requested or when fewer than two detailed points
            // exist.
            if (this.Gener_F6 || this.EstherMaterialData.waermeleitfaehigkeitTemperaturabhaengig.Count < 2)
            {
                // generate values
                this.EstherMaterialData.waermeleitfaehigkeitTemperaturabhaengig.Clear();
                if (IsValidPara(Thermal_Conductivity_Supplement_T) && this.Gener_F6)
                {
                    // Conductivity is linear in temperature around the 10 °C value. For
                    // lambda_10=0.04 and a supplement of 0.0002, this gives 0.034 at -20 and 0.054
                    // at 80.
                    Func<double, double> Thermal_Conductivity_Function =
                        t => lambda_10 + Thermal_Conductivity_Supplement_T * (t - 10);

                    foreach (double temp in new[] { -20, 80.0 })
                    {
                        SetGeneratedFunctionValue(functionIdx, temp, Thermal_Conductivity_Function(temp));
                    }
                    this.EstherGenerMode[functionIdx] = EstherGenerModeType.GENERATED;
                }
                else
                {
                    // Without generation, or with a zero supplement, only the single point (10,
                    // lambda_10) is stored.
                    SetGeneratedFunctionValue(functionIdx, 10, lambda_10);
                    EstherGenerMode[functionIdx] = EstherGenerModeType.FALLBACK;
                }
            }
            else
            {
                this.EstherGenerMode[functionIdx] = EstherGenerModeType.DETAILED;
            }
        }
        /// <summary>
        /// Generate values for F5: WDD-Zahl, Schritt(e)
        /// </summary>
        void GenerationFunc_F5()
        {
            int functionIdx = 5;
            // With zero or one point, a single point at x=0 with value mueWufi replaces the table.
            if (this.EstherMaterialData.wasserdampfdiffusionswiderstandszahl.Count <= 1)
            {
                this.EstherMaterialData.wasserdampfdiffusionswiderstandszahl.Clear();
                SetGeneratedFunctionValue(functionIdx, 0, mueWufi);
                EstherGenerMode[functionIdx] = EstherGenerModeType.FALLBACK;
            }
            else
                EstherGenerMode[functionIdx] = EstherGenerModeType.DETAILED;
        }
        /// <summary>
        /// Generate values for F4: Wärmeleitung
        /// </summary>
        void GenerationFunc_F4()
        {
            int functionIdx = 4;
            if (this.Gener_F4 || this.EstherMaterialData.waermeleitfaehigkeit.Count < 2)
            {
                this.EstherMaterialData.waermeleitfaehigkeit.Clear();
                // The point (0, lambda_10) is always written first, so a fallback keeps at least
                // one point.
                SetGeneratedFunctionValue(functionIdx, 0, lambda_10);
                double Porositaet_xval = Porositaet * 1000;
                if (c > 0 && this.Gener_F4)
                {
                    // Example: lambda_10=0.5, Porositaet=0.3 (x=300), A_Wert=8 and rho=1500 give
                    // 0.5·(1+8·300/1500)=1.3.
                    SetGeneratedFunctionValue(functionIdx, Porositaet_xval, lambda_10 * (1 + A_Wert * Porositaet_xval / rho));
                    EstherGenerMode[functionIdx] = EstherGenerModeType.GENERATED;
                }
                else
                {
                    EstherGenerMode[functionIdx] = EstherGenerModeType.FALLBACK;
                }
            }
            else
                EstherGenerMode[functionIdx] = EstherGenerModeType.DETAILED;

        }
        /// <summary>
        /// Generate values for F3: Flüssigtransportkoeffizient Weiterverteilung
        /// </summary>
        void GenerationFunc_F3()
        {
            // F3 shares the generator with F2 but divides the value at wf by 10.
            Generate_F2_F3(Gener_F3, 3, 10, EstherMaterialData.fluessigtransportkoeffizientWeiterverteilung);
        }
        /// <summary>
        /// Generate values for F2: Flüssigtransportkeffizient Saugen
        /// </summary>
        void GenerationFunc_F2()
        {
            Generate_F2_F3(Gener_F2, 2, 1, EstherMaterialData.fluessigtransportkoeffizientSaugen);
        }

        /// <summary>
        /// The generator starts every regenerated table with (0,0). When w80, wf and w_Wert are all
        /// nonzero and the flag is set, it adds points at w80 and wf. Otherwise the table is left
        /// with the single fallback point.
        /// </summary>
        private void Generate_F2_F3(bool Gener_Fx, int functionIdx, double div_wf, Dictionary<double, double> valueDict)
        {
            if (Gener_Fx || valueDict.Count < 2)
            {
                valueDict.Clear();
                SetGeneratedFunctionValue(functionIdx, 0, 0);
                if (IsValidPara(w80, wf, w_Wert) && Gener_Fx)
                {
                    Func<double, double> CalcFunction =
                        w => 3.8 * Math.Pow(w_Wert / wf, 2) * Math.Pow(1000, w / wf - 1);
                    SetGeneratedFunctionValue(functionIdx, w80, CalcFunction(w80));
                    SetGeneratedFunctionValue(functionIdx, wf, CalcFunction(wf) / div_wf);
                    EstherGenerMode[functionIdx] = EstherGenerModeType.GENERATED;
                }
                else
                {
                    EstherGenerMode[functionIdx] = EstherGenerModeType.FALLBACK;
                }
            }
            else
                EstherGenerMode[functionIdx] = EstherGenerModeType.DETAILED;
        }

        /// <summary>
        /// Generate values for F1: Feuchtespeicher
        /// </summary>
        void GenerationFunc_F1()
        {
            bool IsInvalid = false;
            int functionIdx = 1;
            if (this.Gener_F1)
            {
                if (IsValidPara(w80, wf))
                {
                    // generate values
                    EstherMaterialData.feuchtespeicherfunktion.Clear();
                    // Wert is chosen so that the curve below passes through (0,0), (0.8,w80) and
                    // (1,wf). At i=0.8, the factor (Wert-1)/(Wert-0.8) reduces to 1.25·w80/wf.
                    double Wert = 0.8 * (w80 - wf) / (w80 - (wf * 0.8));
                    double i = 0;
                    // The small margin above 1 lets the last step reach x≈1 despite floating-point
                    // accumulation in i.
                    const double maxX = 1.00001;
                    while (i <= maxX)
                    {
                        double w = wf * (Wert - 1) * i / (Wert - i);
                        SetGeneratedFunctionValue(functionIdx, i, w);

                        // Steps get finer toward 1: 0.1 up to 0.5, then 0.05 up to 0.9, 0.01 up to
                        // 0.99, and 0.005 after that.
                        if (i < .5) i += 0.1;
                        else if (i < 0.9) i += 0.05;
                        else if (i < 0.99) i += 0.01;
                        else i += 0.005;
                    }
                    EstherGenerMode[functionIdx] = EstherGenerModeType.GENERATED;
                }
                else
                {
                    // Generation was requested but w80 or wf is zero, so the fallback curve is
                    // used.
                    IsInvalid = true;
                }
            }
            else
            {
                this.EstherGenerMode[functionIdx] = EstherGenerModeType.DETAILED;
                if (this.EstherMaterialData.feuchtespeicherfunktion.Count < 2)
                {
                    // Without generation, stored data is kept only if at least two points exist.
                    IsInvalid = true;
                }
            }

            if (IsInvalid)
            {
                EstherMaterialData.feuchtespeicherfunktion.Clear();
                double Ea = 1.0105;
                double k = 1.01;
                double wl_Porositaet = Porositaet * 1000;
                const double maxX = 1.00001;
                for (double i = 0; i <= maxX; )
                {
                    // Fallback sorption curve scaled by Porositaet·1000. At i=1 it gives about
                    // 0.0471·Porositaet·1000.
                    double w = wl_Porositaet * ((i / (Ea - i)) * (Ea - k) / k);
                    SetGeneratedFunctionValue(functionIdx, i, w);

                    // The fallback starts with a single step from 0 to 0.5, then uses the step
                    // sizes shown.
                    if (i < .5) i += 0.5;
                    else if (i < 0.8) i += 0.1;
                    else if ( i <= 0.9) i += 0.05;
                    else if (i < 0.99) i += 0.01;
                    else i += 0.005;
                }
                EstherGenerMode[functionIdx] = EstherGenerModeType.FALLBACK;
            }
        }
        #endregion Generation of Esther function values

    }

    /// <summary>
    /// DETAILED keeps the stored points, FALLBACK writes minimal default points, and GENERATED
    /// derives the points from the material's scalar parameters.
    /// </summary>
    public enum EstherGenerModeType
    {
        DETAILED, FALLBACK, GENERATED
    }

    [Serializable]
    public class EMaterialAdmin : EMaterial
    {
        #region Properties
        /// <summary>
        /// Switching language copies that language's texts into the shared fields. A language
        /// missing from a dictionary leaves the corresponding field null, because TryGetValue
        /// writes null on a miss.
        /// </summary>
        public new string LangId
        {
            get { return base.LangId; }
            set
            {
                string langId = base.LangId = value;
                dctName.TryGetValue(langId, out name);
                dctInfoText.TryGetValue(langId, out description);
                dctDataAddition.TryGetValue(langId, out dataAddition);
                dctDataDescription.TryGetValue(langId, out dataDescription);
            }
        }
        #endregion

        #region Data members
        /// <summary> "Bulk density" -- please see http://en.wikipedia.org/wiki/Bulk_density </summary>
        public double B_Rohdichte;
        public bool GH_Baustoff;
        public bool GH_Produkt;
        public System.DateTime Erfassungsdatum;
        public int ApplicationsId;
        public bool kapillar_aufnahmefaehig;
        public double dyn_E_Modul;
        public double LongWellengeschw_cL;
        public double int_Verlustfaktor_Eta;
        public double Querkontraktionszahl;
        public System.DateTime Anfang_Datum;
        public System.DateTime Ende_Datum;
        public string Erfasser = "";
        public string Land_Nr = "1";
        public bool fuer_Demo;
        public double R_Schicht;

        /// <summary>
        /// Per-language texts, keyed by language id, that the LangId setter reads from.
        /// </summary>
        public Dictionary<string, string> dctName = new Dictionary<string, string>();
        public Dictionary<string, string> dctInfoText = new Dictionary<string, string>();
        public Dictionary<string, string> dctDataAddition = new Dictionary<string, string>();
        public Dictionary<string, string> dctDataDescription = new Dictionary<string, string>();
        /// <summary> Holds a dictionary (Key=LangId) of flags which determine if this entity is new for its language. </summary>
        public Dictionary<string, bool> newLanguage = new Dictionary<string, bool>();
        public string dataAddition = "";
        public string dataDescription = "";
        #endregion

        public void SetEstherFunctionValue(int functionId, double x, double y)
        {
            // Stores the value as given, without rounding. A duplicate x throws EBaseException.
            EstherMaterialData.SetValue(functionId, x, y);
        }
    }
}
