/*
 * Models a building construction as numbered layers and computes thermal and moisture values from
 * it. A layer number holds either one plain layer or several side-by-side frame pieces ordered by
 * posInLayer. For U-values, ExtendToCompleteness drops ignored layers and every layer number from
 * the first strongly ventilated air layer on, then repeats each frame pattern through Extend to a
 * common width using dictShift. GetLayerArray cuts that result into a grid of chunks,
 * RValue_UpperLimit and RValue_LowerLimit combine the chunks by column and by slice, and
 * CalculateUValue averages the two limits. Renumbering steps are wrapped in
 * PrepareDictShiftCorrection and DoDictShiftCorrection so that dictShift follows the new numbers.
 * The class also maps WTA requirement flags to tri-state dialog results, prints itself through an
 * EPanel, and writes and reads a reduced XML form.
 */
namespace ZENTEFEN.Database;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using PDM;

[Serializable]
public class EConstruction : EDBObject, Output.IEPrintable, IXmlExport
{
    /// <summary>
    ///     Gibt an, ob die Konstruktion Rahmenschichten mit mehr als einem Element enthält.
    /// </summary>
    public bool HasFrameLayers => layerList.Any(l => l.isFrameLayer && l.posInLayer > 1);
    /// <summary>
    /// Written by CalculateUValue when setValuesInConstruction is true, and by FromXml. TotalRValue
    /// and TotalRValueUnrounded are derived from it and treat zero or negative values as no value.
    /// </summary>
    public double        uValue;
    public double        uValueAddition;
    /// <summary>
    /// Mean of the upper and lower R limit, surface resistances included; only CalculateUValue
    /// writes it, and only when asked to.
    /// </summary>
    public double        rValue;
    /// <summary>
    /// Overwritten by every call of RValue_UpperLimit with the largest column R without surface
    /// resistances, or with 0 when no column was found.
    /// </summary>
    public double        RvalueGefach;
    /// <summary>
    /// Also overwritten by RValue_UpperLimit: the area-weighted sum of rho times thickness, divided
    /// by 1000.
    /// </summary>
    public double        specificWeight;
    /// <summary>
    /// Plain layers have one entry per layer number. Frame layers share a number and are told apart
    /// by posInLayer, counted from 1. Many methods use posInLayer == 1 to visit each layer number
    /// only once.
    /// </summary>
    public EList<EConstructionLayer> layerList;
    public string shortName;
    public bool   isBorderConstruction;
    /// <summary>
    /// Offset per frame layer number, which Extend uses to shift that layer's repeating pattern.
    /// After DoDictShiftCorrection the values are relative to the first frame layer of each
    /// orientation, and that first layer's own key is removed.
    /// </summary>
    public Dictionary<int, double> dictShift;
    public bool isPartialConstruction;
    /// <summary>
    /// Packed RGB value; ColorR, ColorG and ColorB read bits 16–23, 8–15 and 0–7.
    /// </summary>
    private int  color;
    public bool strongAbsorbent;
    public bool withVapourAbsorber;
    /// <summary>
    /// True only between PrepareDictShiftCorrection and DoDictShiftCorrection; not serialized, so a
    /// deserialized object starts with it false.
    /// </summary>
    [NonSerialized] protected bool dictShiftCorrectionPrepared;
    /// <summary>
    /// Maps each posInLayer 1 entry to its layer number before a renumbering; filled by
    /// PrepareDictShiftCorrection and cleared by DoDictShiftCorrection.
    /// </summary>
    [NonSerialized] protected Dictionary<EConstructionLayer, int> oldLayerNumbers;
    public string commentWTAAbsorbent;
    /// <summary>
    /// 0 means none is chosen. The R and sd properties treat layer numbers below this value as the
    /// insulation side and this number and above as the brick wall side.
    /// </summary>
    public int innermostLayerNo = 0;
    /// <summary>
    /// Each requirement pairs a result flag with an IsChecked flag. The DialogResult properties
    /// below turn each pair into Yes, No or None.
    /// </summary>
    public bool requirementWTABasic1          = false;
    public bool requirementWTABasic1IsChecked = false;
    public string requirementWTABasic1Comment;
    public bool requirementWTABasic2 = false;
    public bool requirementWTABasic2IsChecked     = false;
    public string requirementWTABasic2Comment;
    public bool requirementWTABasic3 = false;
    public bool requirementWTABasic3IsChecked     = false;
    public string requirementWTABasic3Comment;
    public bool requirementWTAExtended1 = false;
    public bool requirementWTAExtended1IsChecked     = false;
    public string requirementWTAExtended1Comment;
    public bool requirementWTAExtended2 = false;
    public bool requirementWTAExtended2IsChecked     = false;
    public string requirementWTAExtended2Comment;
    public bool requirementWTAExtended3 = false;
    public bool requirementWTAExtended3IsChecked     = false;
    public string requirementWTAExtended3Comment;
    /// <summary>
    /// Can only be changed through CheckWTA while DBModuleSettings.ExtendedFeuchteschutzForZH is
    /// on.
    /// </summary>
    public bool checkWTA                             = false;
    /// <summary>
    /// These aggregate results replace the three single requirements in the checks below while
    /// ExtendedFeuchteschutzForZH is on.
    /// </summary>
    public bool requirementsWTABasic                 = false;
    public bool requirementsWTABasicAreChecked       = false;
    public string requirementsWTABasicComment;
    public bool requirementsWTAExtended              = false;
    public bool requirementsWTAExtendedAreChecked = false;
    public string requirementsWTAExtendedComment;
    public string commentWTAEvaluation;
    /// <summary>
    /// Stored negated and exposed positively by PrintFeuchteschutz, so the default false means
    /// printing is on.
    /// </summary>
    protected bool noPrintingOfFS;
    /// <summary>
    ///     Beschreibung dieser Konstruktion unter WTA-Gesichtspunkten
    /// </summary>
    public string description = "";
    /// <summary>
    /// Created on first access through GlaserData, so code inside the class should read it through
    /// the property; GetMuValue does so.
    /// </summary>
    protected GlaserData glaserData;
    /// <summary>
    /// Optional. When null, Print and OnPrintToWord fall back to a 2D construction drawing at scale
    /// 1 with the automatic view plane.
    /// </summary>
    public PrintArgs printArgs;

    /// <summary>
    /// Creates only the two collections; glaserData is created lazily and printArgs stays null.
    /// </summary>
    public EConstruction()
    {
        layerList = new EList<EConstructionLayer>();
        dictShift = new Dictionary<int, double>();
    }

    public int Color
    {
        get => color;
        set => color = value;
    }

    /// <summary>
    /// Example: color 0x336699 gives R = 0x33 = 51, G = 0x66 = 102, B = 0x99 = 153.
    /// </summary>
    public byte ColorR => (byte)((color >> 16) & 0xFF);

    public byte ColorG => (byte)((color >> 8) & 0xFF);

    public byte ColorB => (byte)(color & 0xFF);

    public SubsurfaceTypes SubsurfaceType
    {
        // Absorbent takes priority: when strongAbsorbent is true, withVapourAbsorber is not
        // consulted.
        get => strongAbsorbent ? SubsurfaceTypes.Absorbent : withVapourAbsorber ? SubsurfaceTypes.NonAbsorbentWithVapourAbsorber : SubsurfaceTypes.NonAbsorbent;
        set
        {
            switch (value) {
                // Leaves withVapourAbsorber as it is, which does not matter while strongAbsorbent
                // is true because the getter checks that flag first.
                case SubsurfaceTypes.Absorbent:
                    strongAbsorbent = true;
                    break;
                case SubsurfaceTypes.NonAbsorbent:
                    strongAbsorbent = false;
                    withVapourAbsorber = false;
                    break;
                case SubsurfaceTypes.NonAbsorbentWithVapourAbsorber:
                    strongAbsorbent = false;
                    withVapourAbsorber = true;
                    break;
                default:
                    // Any value outside the three enum members throws instead of leaving the flags
                    // half set.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    public EConstructionLayer InnermostLayer
    {
        // Returns the entry at posInLayer 1 of innermostLayerNo. It returns null when
        // innermostLayerNo is 0 or below, or when no such entry exists.
        get => innermostLayerNo > 0 ? GetLayer(innermostLayerNo, 1) : null;
        set { }
    }

    /// <summary>
    ///     R-Wert einer einzelnen (nicht Rahmen-)Schicht.
    /// </summary>
    public static double GetRValueOfLayer(EConstructionLayer l, HeatFluxDirection heatFluxDirection = HeatFluxDirection.Horizontal)
    {
        // Frame layers and null yield 0, so callers that sum over posInLayer 1 entries get no
        // contribution from a frame layer group.
        if (l != null && !l.isFrameLayer) {
            if (l.material != null && l.material.isAirLayer) {
                // For air layers the material computes R from thickness and heat flux direction
                // instead of from lambda.
                return l.material.GetRValue(l.thickness, heatFluxDirection);
            }
            double lambda = (l.material != null && !l.material.isAirLayer) ? l.material.lambda : 0.0;
            if (lambda > 0.0 && l.thickness > 0.0) {
                // Thickness is in mm, so 0.001 converts it to metres. Example: 240 mm with lambda
                // 0.8 gives 0.24 / 0.8 = 0.300; the result is rounded to three decimals.
                return Math.Round(0.001 * l.thickness / lambda, 3);
            }
        }
        return 0.0;
    }

    /// <summary>
    ///     R-Wert der Schichten außerhalb der innersten Schicht.
    /// </summary>
    public double RValueOfInsulationLayers
    {
        get
        {
            double rSum = 0.0;
            foreach (EConstructionLayer l in layerList) {
                // Example: with innermostLayerNo 3, layers 1 and 2 are summed. With
                // innermostLayerNo 0, nothing qualifies and the sum is 0.
                if (l.layerNo < innermostLayerNo && l.posInLayer == 1) {
                    rSum += GetRValueOfLayer(l, HeatFluxDirection.Horizontal);
                }
            }
            return rSum;
        }
        private set { }
    }

    /// <summary>
    ///     sd-Wert der Schichten außerhalb der innersten Schicht.
    /// </summary>
    public double SdValueOfInsulationLayers
    {
        get
        {
            double sdSum = 0.0;
            foreach (EConstructionLayer l in layerList) {
                // Same selection as RValueOfInsulationLayers: one entry per layer number below
                // innermostLayerNo.
                if (l.layerNo < innermostLayerNo && l.posInLayer == 1) {
                    sdSum += GetSdValueOfLayer(l);
                }
            }
            return sdSum;
        }
        private set { }
    }

    /// <summary>
    /// Returns sd in metres for thickness in mm. Frame layers and null give 0.
    /// </summary>
    public double GetSdValueOfLayer(EConstructionLayer layer)
    {
        if (layer != null && !layer.isFrameLayer) {
            if (layer.material != null && layer.material.isAirLayer) {
                // An air layer counts as mu 1, so 40 mm gives 0.04.
                return 0.001 * layer.thickness;
            }
            // GetMuValue also sets UseMuMin, UseMuMax and feuchteschutzMu on the layer. Negative
            // mu is clamped to 0. Example: mu 10 and 200 mm give 10 × 0.2 = 2.0.
            double mu = Math.Max(0.0, (layer.material != null && !layer.material.isAirLayer) ? GetMuValue(this, layer) : 0.0);
            return mu * 0.001 * layer.thickness;
        }
        return 0.0;
    }

    public double TotalRValue
    {
        // Example: uValue 0.27 gives 1 / 0.27 = 3.7037…, rounded to 3.70. Zero or negative uValue
        // gives 0.
        get => Math.Round(uValue > 0.0 ? 1.0 / uValue : 0.0, 2);
        private set { }
    }

    public double TotalRValueUnrounded
    {
        get => uValue > 0.0 ? 1.0 / uValue : 0.0;
        private set { }
    }

    /// <summary>
    /// Returns a new list on every call, empty but never null when the number is missing, so
    /// callers can test Count to find the end of the numbering.
    /// </summary>
    public EList<EConstructionLayer> GetLayer(int layerNo)
    {
        EList<EConstructionLayer> layer = new EList<EConstructionLayer>();
        foreach (EConstructionLayer l in layerList) {
            if (l.layerNo == layerNo)
                layer.Add(l);
        }
        // Orders the entries by posInLayer, because all of them share the same layerNo.
        layer.Sort(new SortEConstructionLayer());
        return layer;
    }

    /// <summary>
    ///     R-Wert der Schichten ab und einschl. der Innenseite der Ziegelwand.
    /// </summary>
    public double BrickWallRValue
    {
        get
        {
            double rSum = 0.0;
            foreach (EConstructionLayer l in layerList) {
                // Complement of RValueOfInsulationLayers. With innermostLayerNo 0, every layer
                // number qualifies.
                if (l.layerNo >= innermostLayerNo && l.posInLayer == 1) {
                    rSum += GetRValueOfLayer(l, HeatFluxDirection.Horizontal);
                }
            }
            return rSum;
        }
        private set { }
    }

    public bool CheckWTA
    {
        // While the extended setting is off, the check always counts as on and the stored flag is
        // ignored.
        get => (checkWTA) || (!DBModuleSettings.ExtendedFeuchteschutzForZH);
        set
        {
            // With the extended setting off, writes are dropped, so the getter keeps returning
            // true.
            if (DBModuleSettings.ExtendedFeuchteschutzForZH) {
                checkWTA = value;
            }
        }
    }

    public bool RequirementWTABasicAreNotAllFulfilled
    {
        get
        {
            // Extended mode looks only at the aggregate flag, and an unchecked aggregate does not
            // count as failed.
            if(DBModuleSettings.ExtendedFeuchteschutzForZH)
                return (requirementsWTABasicAreChecked && !requirementsWTABasic);
            // True if any single requirement was checked and failed. An unchecked requirement
            // never counts as failed here; RequirementsBasicAreNotAllChecked reports that case
            // separately.
            return (requirementWTABasic1IsChecked && !requirementWTABasic1)||(requirementWTABasic2IsChecked && !requirementWTABasic2)|| (requirementWTABasic3IsChecked && !requirementWTABasic3);
        }
    }

    public bool RequirementsBasicAreNotAllChecked
    {
        get
        {
            if(DBModuleSettings.ExtendedFeuchteschutzForZH)
                return (!requirementsWTABasicAreChecked);
            // True as soon as one of the three single requirements is unchecked.
            return !requirementWTABasic1IsChecked || !requirementWTABasic2IsChecked || !requirementWTABasic3IsChecked;
        }
    }

    public bool RequirementWTAExtendedAreNotAllFulfilled
    {
        get
        {
            // Same rule as the basic variant, applied to the extended flags.
            if(DBModuleSettings.ExtendedFeuchteschutzForZH)
                return (requirementsWTAExtendedAreChecked && !requirementsWTAExtended);
            else
                return (requirementWTAExtended1IsChecked  && !requirementWTAExtended1) || (requirementWTAExtended2IsChecked  && !requirementWTAExtended2) || (requirementWTAExtended3IsChecked  && !requirementWTAExtended3);
        }
    }

    public bool RequirementsExtendedAreNotAllChecked
    {
        get
        {
            // Same rule as RequirementsBasicAreNotAllChecked, applied to the extended flags.
            if(DBModuleSettings.ExtendedFeuchteschutzForZH)
                return (!requirementsWTAExtendedAreChecked);
            else
                return !requirementWTAExtended1IsChecked || !requirementWTAExtended2IsChecked || !requirementWTAExtended3IsChecked;
        }
    }

    public DialogResult RequirementWTABasic1
    {
        // Unchecked maps to None. Otherwise the stored flag picks Yes or No.
        get => (requirementWTABasic1IsChecked) ? (requirementWTABasic1) ? DialogResult.Yes : DialogResult.No : DialogResult.None;
        set
        {
            // Setting None marks the requirement unchecked but leaves the stored result as it is.
            // That result shows again once a later Yes or No checks it. Any value other than None
            // and Yes, such as Cancel, counts as checked and not fulfilled.
            requirementWTABasic1IsChecked = value!=DialogResult.None;
            if(requirementWTABasic1IsChecked)
                requirementWTABasic1 = value == DialogResult.Yes;
        }
    }

    public DialogResult RequirementWTABasic2
    {
        get => (requirementWTABasic2IsChecked) ? (requirementWTABasic2) ? DialogResult.Yes : DialogResult.No : DialogResult.None;
        set
        {
            requirementWTABasic2IsChecked = value!=DialogResult.None;
            if(requirementWTABasic2IsChecked)
                requirementWTABasic2 = value == DialogResult.Yes;
        }
    }

    public DialogResult RequirementWTABasic3
    {
        get => (requirementWTABasic3IsChecked) ? (requirementWTABasic3) ? DialogResult.Yes : DialogResult.No : DialogResult.None;
        set
        {
            requirementWTABasic3IsChecked = value!=DialogResult.None;
            if(requirementWTABasic3IsChecked)
                requirementWTABasic3 = value == DialogResult.Yes;
        }
    }

    public DialogResult RequirementWTAExtended1
    {
        get => (requirementWTAExtended1IsChecked) ? (requirementWTAExtended1) ? DialogResult.Yes : DialogResult.No : DialogResult.None;
        set
        {
            requirementWTAExtended1IsChecked = value!=DialogResult.None;
            if(requirementWTAExtended1IsChecked)
                requirementWTAExtended1 = value == DialogResult.Yes;
        }
    }

    public DialogResult RequirementWTAExtended2
    {
        get => (requirementWTAExtended2IsChecked) ? (requirementWTAExtended2) ? DialogResult.Yes : DialogResult.No : DialogResult.None;
        set
        {
            requirementWTAExtended2IsChecked = value!=DialogResult.None;
            if(requirementWTAExtended2IsChecked)
                requirementWTAExtended2 = value == DialogResult.Yes;
        }
    }

    public DialogResult RequirementWTAExtended3
    {
        get => (requirementWTAExtended3IsChecked) ? (requirementWTAExtended3) ? DialogResult.Yes : DialogResult.No : DialogResult.None;
        set
        {
            requirementWTAExtended3IsChecked = value!=DialogResult.None;
            if(requirementWTAExtended3IsChecked)
                requirementWTAExtended3 = value == DialogResult.Yes;
        }
    }

    public DialogResult RequirementsWTABasic
    {
        // Aggregate counterpart used in extended mode; same tri-state rules as the single
        // requirements.
        get => (requirementsWTABasicAreChecked) ? (requirementsWTABasic) ? DialogResult.Yes : DialogResult.No : DialogResult.None;
        set
        {
            requirementsWTABasicAreChecked = value!=DialogResult.None;
            if(requirementsWTABasicAreChecked)
                requirementsWTABasic = value == DialogResult.Yes;
        }
    }
    public DialogResult RequirementsWTAExtended
    {
        // Same tri-state mapping for the aggregate extended result.
        get => (requirementsWTAExtendedAreChecked) ? (requirementsWTAExtended) ? DialogResult.Yes : DialogResult.No : DialogResult.None;
        set
        {
            requirementsWTAExtendedAreChecked = value!=DialogResult.None;
            if(requirementsWTAExtendedAreChecked)
                requirementsWTAExtended = value == DialogResult.Yes;
        }
    }

    public bool PrintFeuchteschutz
    {
        get => !noPrintingOfFS;
        set => noPrintingOfFS = !value;
    }

    public GlaserData GlaserData
    {
        // Creates a default GlaserData on first read, so the getter never returns null unless null
        // is assigned and nobody reads it afterwards.
        get => glaserData ??= new GlaserData();
        set => glaserData = value;
    }

    /// <summary>
    ///     Prüft, ob die Konstruktion inhaltliche Fehler enthält, also falsch definiert ist.
    /// </summary>
    /// <returns></returns>
    public override bool IsValidEDBObject()
    {
        // Counts as valid when at least one layer exists. Layer contents are not checked.
        return (layerList != null) && (layerList.Count > 0);
    }

    /// <summary>
    ///     Sorgt beim Kopieren oder Klonen einer Konstruktion für die notwendigen Anpassungen
    ///     bei dictShift.
    /// </summary>
    /// <param name="doCopy">
    ///     Spricht aus, ob kopiert werden soll (true) oder geklont werden (false).
    /// </param>
    /// <param name="dce">
    ///     Der Kopierkontext.
    /// </param>
    /// <returns>
    ///     Die Kopie bzw. den Klon.
    /// </returns>
    public override EObject DeepCopyOrCloneInternal(bool doCopy, DeepCopyContext dce)
    {
        EObject    res = base.DeepCopyOrCloneInternal(doCopy, dce);
        // The result's dictShift is replaced by a fresh dictionary with the same entries, so later
        // renumbering on either object does not change the other's dictionary.
        FixUpDictShift(res as EConstruction);
        return res;
    }

    /// <summary>
    ///     Erzeugt für die Konstruktion eine neue Instanz des Dictionary dictShift mit denselben Einträgen,
    ///     damit Kopie und Original nicht dasselbe Dictionary verwenden.
    /// </summary>
    /// <param name="c">
    /// </param>
    public static void FixUpDictShift(EConstruction c)
    {
        // A null construction or a null dictShift is left as it is.
        if ((c != null) && (c.dictShift != null)) {
            Dictionary<int, double> old = c.dictShift;
            c.dictShift = new Dictionary<int, double>();
            foreach (KeyValuePair<int, double> entry in old) {
                c.dictShift.Add(entry.Key, entry.Value);
            }
        }
    }

    /// <summary>
    ///     Testet bei zwei Konstruktionen, ob diese als äquivalent angesehen werden können.
    /// </summary>
    /// <param name="obj">
    ///     Das zu vergleichende EDBObjekt.
    /// </param>
    /// <returns>
    ///     Wahr, wenn Beschreibung, Schichten und Materialien übereinstimmen.
    /// </returns>
    public override bool IsObjectEquivalentTo(EDBObject obj)
    {
        // Any object that is not an EConstruction, including null, is not equivalent.
        if (!(obj is EConstruction otherConstruction))
            return false;

        bool res = base.IsObjectEquivalentTo(obj);
        {
            // The description is part of the equivalence, so two constructions with equal layers
            // but different WTA texts differ.
            res &= description == otherConstruction.description;
        }
        // layerList:
        if (layerList.Count == otherConstruction.layerList.Count) {
            foreach (EConstructionLayer l1 in layerList) {
                // Layers are matched by layer number and position, not by list index, so the two
                // lists may be in different order.
                EConstructionLayer l2 = otherConstruction.GetLayer(l1.layerNo, l1.posInLayer);
                if (l2 != null) {
                    res &= l1.isFrameLayer == l2.isFrameLayer;
                    if (l1.isFrameLayer) {
                        // Widths and thicknesses are compared after conversion to float, so double
                        // differences below float precision still count as equal.
                        res &= (float)l1.width == (float)l2.width;
                        res &= l1.isOrthogonal == l2.isOrthogonal;
                    }
                    // Material equivalence is delegated to EMaterial, so a null material on this
                    // side throws here.
                    res &= l1.material.IsObjectEquivalentTo(l2.material);
                    res &= (float)l1.thickness == (float)l2.thickness;
                }
                else {
                    res = l1 == null;
                }
            }
        }
        else {
            res = false;
        }

        // dictShift:
        if (dictShift != null && otherConstruction.dictShift != null && dictShift.Count == otherConstruction.dictShift.Count) {
            // for the moment that should be sufficient
        }
        else {
            // When both dictionaries exist and have equal size, their contents are not compared.
            // Otherwise they only match by reference, which holds when both are null.
            res &= dictShift == otherConstruction.dictShift;
        }
        return res;
    }

    /// <summary>
    ///     Diese Konstruktion wird in eine neue Konstruktion überführt, in der die Compound-Baustoffe
    ///     in einzelne Schichten aufgelöst sind.
    /// </summary>
    /// <returns>
    ///     solch ein EConstruction-Objekt.
    /// </returns>
    public static EConstruction GetSimpleEConstruction(EConstruction constr)
    {
        // Gives every material a compoundMaterialData if it has none. This changes the materials
        // of the passed construction, not of a copy.
        foreach (EConstructionLayer l in constr.layerList)
        {
            if (l.material.compoundMaterialData == null)
            {
                l.material.compoundMaterialData = new ECompoundMaterialData();
            }
        }

        EConstruction simpleConstr = new EConstruction();
        // false means the copy does not keep the id of constr. The copied layer list is replaced
        // right after.
        simpleConstr.CopyConstructionData(constr, false);
        // arrange the layers (remove compound materials)
        simpleConstr.layerList = new EList<EConstructionLayer>();
        // newLayerNo counts numbers in the result and oldLayerNo walks constr. A compound layer
        // takes one new number per sublayer, so the two drift apart.
        int		newLayerNo = 1;
        int		oldLayerNo = 1;
        EList<EConstructionLayer> layer;
        do
        {
            // Numbering is walked from 1 upwards and the loop stops at the first number without
            // entries, so layers after a gap in the numbering are not taken over.
            layer = constr.GetLayer(oldLayerNo);
            if (layer != null && layer.Count > 0)
            {
                int count = 0;
                foreach (EConstructionLayer l in layer)
                {
                    count++;
                    // Compound materials are split into one plain layer per sublayer. Frame
                    // information is dropped and posInLayer is set to 1.
                    if(l.material.isCompoundMaterial)
                    {
                        // maxLayer is the highest sublayer number, at least 1. The reversed
                        // numbering below is based on it.
                        int maxLayer = 1;
                        foreach(ECompoundMaterialLayer cml in l.material.compoundMaterialData.layerList)
                        {
                            maxLayer = Math.Max(maxLayer, cml.layerNo);
                        }

                        int compoundLayerCounter = newLayerNo;
                        foreach (ECompoundMaterialLayer cml in l.material.compoundMaterialData.layerList)
                        {
                            EConstructionLayerSimple cl = new EConstructionLayerSimple();
                            cl.isFrameLayer = false;
                            // Reversed order counts down from the top. Example: maxLayer 3 and
                            // compoundLayerCounter 4 give sublayer numbers 4+3−1 = 6, 5+(3−2)−1 =
                            // 5 and 6+(3−4)−1 = 4.
                            cl.layerNo = l.material.compoundMaterialData.reversed ? newLayerNo + (maxLayer - 2 * (newLayerNo - compoundLayerCounter)) - 1 : newLayerNo;
                            cl.material = cml.material;
                            cl.name = l.name + " - " + cml.name;
                            // oldLayerNo keeps the number the layer had in constr, so results can
                            // be traced back to the source layer.
                            cl.oldLayerNo = l.layerNo;
                            cl.posInLayer = 1;
                            cl.Tag = l.Tag;
                            cl.thickness = cml.thickness;
                            newLayerNo++; //increments on every loop
                            if (l.material.compoundMaterialData.reversed)
                            {
                                // Each sublayer is inserted at the same index, so later sublayers
                                // land before earlier ones and the list order matches the reversed
                                // numbers.
                                simpleConstr.layerList.Insert(compoundLayerCounter - 1, cl);
                            }
                            else
                            {
                                simpleConstr.layerList.Add(cl); //add to construction list right away
                            }
                        }
                    }
                    else
                    {
                        EConstructionLayerSimple cl = new EConstructionLayerSimple();
                        // Copies the layer fields, then gives the copy its new number and its own
                        // deep copy of the material.
                        cl.ShallowCopyData(l);
                        cl.layerNo = newLayerNo;
                        if (l.material != null)
                            cl.material = l.material.DeepCopy() as EMaterial;
                        cl.Tag = l.Tag;
                        simpleConstr.layerList.Add(cl);

                        // increase for new construction only when iterator has iterated all
                        // EConstructionLayers for oldLayerNo
                        if(count == layer.Count)
                        {
                            // Frame pieces of one old layer number share a single new number, so
                            // the counter only moves after the last piece of the group.
                            newLayerNo++;
                        }
                    }
                }

                // Only advanced when the current number had entries; otherwise the do-while
                // condition ends the loop.
                oldLayerNo++;
            }

            // Hier wird gecheckt, ob es noch weitere Schichten gibt; sonst wird die Schleife beendet
        } while (layer != null && layer.Count > 0);

        return simpleConstr;
    }

    /// <summary>
    ///     Sortiert die Schichten einer Konstruktion nach Schichtnummer.
    /// </summary>
    public void SortLayerList()
    {
        // In-place exchange sort by layerNo, then posInLayer. The cost grows quadratically, and
        // entries that compare equal keep no particular order.
        for (int i = 0; i < layerList.Count; i++) {
            for (int j = i + 1; j < layerList.Count; j++) {
                if ((layerList[j].layerNo < layerList[i].layerNo) ||
                    ((layerList[j].layerNo == layerList[i].layerNo) && (layerList[j].posInLayer < layerList[i].posInLayer))) {
                    EConstructionLayer l = layerList[i];
                    layerList[i] = layerList[j];
                    layerList[j] = l;
                }
            }
        }
    }

    /// <summary>
    /// Sums the widths of every entry with that number. A plain layer gives its own width value; a
    /// frame group gives its pattern width.
    /// </summary>
    public double GetLayerWidth(int layerNo)
    {
        double layerWidth = 0.0;
        EList<EConstructionLayer> layer = GetLayer(layerNo);
        foreach (EConstructionLayer cl in layer) {
            layerWidth += cl.width;
        }
        return layerWidth;
    }
    /// <summary>
    ///     Fügt in diese EConstruction eine weitere hinzu. Dabei werden die kompletten Layer der einen Konstruktion
    ///     an der angegebenen Schichtnummer der anderen Konstruktion eingefügt.
    /// </summary>
    /// <param name="eConstrWork">
    ///     Die Originalkonstruktion
    /// </param>
    /// <param name="partialConstr">
    ///     Die anzufügende Konstruktion
    /// </param>
    /// <param name="layerNo">
    ///     Die Position der Anfügung.
    /// </param>
    /// <param name="append">
    ///     true: die Schichten werden hinter der Schicht layerNo eingefügt,
    ///     false: vor der Schicht layerNo.
    /// </param>
    public static void AddLayersToEConstruction(EConstruction eConstrWork, EConstruction partialConstr, int layerNo, bool append)
    {
        // Forwards to the instance overload, so eConstrWork is changed in place and the layer
        // objects of partialConstr become part of it.
        eConstrWork.AddLayersToEConstruction(partialConstr, layerNo, append);
    }

    /// <summary>
    ///     Überladen s.o..
    /// </summary>
    /// <param name="partialConstr">
    /// </param>
    /// <param name="layerNo">
    /// </param>
    /// <param name="append">
    /// </param>
    public void AddLayersToEConstruction(EConstruction partialConstr, int layerNo, bool append)
    {
        // Old numbers are recorded before anything is renumbered. Only this construction's own
        // posInLayer 1 entries are recorded, not those of partialConstr.
        PrepareDictShiftCorrection();
        // Taken before the shift below, so it is the count of numbers partialConstr occupies,
        // assuming it is numbered from 1.
        int oldMaxLayerNo = partialConstr.GetMaxLayerNo();
        foreach (EConstructionLayer l in partialConstr.layerList) {
            // Example with four layers here, a two-layer part and layerNo 2. append = true gives
            // the part numbers 3–4, keeps 1–2 and moves 3–4 to 5–6. append = false gives the part
            // numbers 2–3, keeps 1 and moves 2–4 to 4–6.
            if (append) {
                // Renumbers the layer objects of partialConstr itself; they are not copied.
                l.layerNo += layerNo;
            }
            else {
                l.layerNo += layerNo - 1;
            }
        }
        EList<EConstructionLayer> layerListWork = new EList<EConstructionLayer>();
        foreach (EConstructionLayer l in layerList) {
            // The target layer stays in front of the insertion when appending and moves behind it
            // otherwise.
            if ((l.layerNo < layerNo) || (append && (l.layerNo == layerNo))) {
                layerListWork.Add(l);
            }
        }
        foreach (EConstructionLayer l in partialConstr.layerList) {
            layerListWork.Add(l);
        }
        foreach (EConstructionLayer l in layerList) {
            if ((l.layerNo > layerNo) || (!append && (l.layerNo == layerNo))) {
                // Shifts every later layer by the number of inserted layer numbers, so no number
                // is used twice.
                l.layerNo += oldMaxLayerNo;
                layerListWork.Add(l);
            }
        }
        // The merged list is in ascending order only per segment, so SortLayerList orders it by
        // number and position before dictShift is remapped.
        layerList = layerListWork;
        // Sort layerList
        SortLayerList();
        // Moves each shift value to its layer's new number and adds 0 for new frame layers.
        // dictShift is only replaced when the key count stays the same.
        DoDictShiftCorrection();
    }

    /// <summary>
    ///     Ermittelt die absolute Breite der Rahmenkonstruktion in der angegebenen Richtung.
    /// </summary>
    /// <returns>
    /// </returns>
    public double GetTotalWidth(bool isOrthogonal)
    {
        double totalWidth = 0.0;
        Dictionary<int, double> widthDict = new Dictionary<int, double>();
        foreach (EConstructionLayer l in layerList) {
            // Only frame layers of the requested orientation count. Their widths are summed per
            // layer number.
            if (l.isFrameLayer && (l.isOrthogonal == isOrthogonal)) {
                if (!widthDict.ContainsKey(l.layerNo)) {
                    widthDict[l.layerNo] = 0.0;
                }
                widthDict[l.layerNo] += l.width;
            }
        }
        // Example: layer 2 with pieces 60 + 540 = 600 and layer 4 with 80 + 620 = 700 give 700.
        // Without matching frame layers the result is 0.
        foreach (double w in widthDict.Values) {
            totalWidth = Math.Max(totalWidth, w);
        }
        return totalWidth;
    }

    /// <summary>
    ///     Berechnet den U-Wert der Konstruktion (auch für Rahmenkonstruktionen).
    /// </summary>
    /// <param name="Rsi">
    /// </param>
    /// <param name="Rse">
    /// </param>
    /// <returns>
    /// </returns>
    public double CalculateUValue(double Rsi, double Rse, HeatFluxDirection heatFluxDirection, bool setValuesInConstruction = false)
    {
        // RValue_UpperLimit also overwrites RvalueGefach and specificWeight, whether or not
        // setValuesInConstruction is set. Example: upper 4.2 and lower 3.8 average to 4.0, which
        // gives U = 0.25.
        double rVal = (RValue_UpperLimit(Rsi, Rse, heatFluxDirection) + RValue_LowerLimit(Rsi, Rse, heatFluxDirection)) / 2.0;
        if (setValuesInConstruction) {
            rValue = rVal;
            uValue = rVal > 0.0 ? 1.0 / rVal : 0.0;
        }

        // An average of 0, which happens when neither limit finds a grid, returns U 0 instead of
        // dividing by zero.
        if (rVal != 0.0) {
            return 1.0 / rVal;
        }
        return 0.0;
    }

    public double SpecificWeight
    {
        get
        {
            // Air layers count with density 0.
            Func<EMaterial, double> getRho = m => m.isAirLayer ? 0.0 : m.rho;
            double weightSum = 0;
            foreach (EConstructionLayer l in layerList) {
                if (!l.isFrameLayer) {
                    weightSum += l.thickness * getRho(l.material);
                }
                else {
                    // A frame piece is weighted by its share of the layer width. Example: a 60 mm
                    // piece in a 600 mm layer contributes a tenth of its full-area mass.
                    weightSum += l.width / GetLayerWidth(l.layerNo) * l.thickness * getRho(l.material);
                }
            }
            // Thickness in mm times rho gives the mass per area times 1000, hence the division.
            // Example: 200 mm at rho 1000 give 200.
            double sw = weightSum / 1000d;
            return sw;
        }
    }

    /// <summary>
    ///     Prüft, ob diese Konstruktion fehlerhafte Rohdichtewerte enthält.
    /// </summary>
    public bool SpecificWeightIsWrong
    {
        // Flags any non-air layer whose rho is zero or negative.
        get { return layerList.Any(layer => !layer.Material.isAirLayer && layer.material.rho <= 0); }
    }

    /// <summary>
    ///     Berechnet die untere Grenze des R-Wertes (obere Grenze des U-Wertes) der Konstruktion.
    /// </summary>
    /// <param name="Rsi">
    /// </param>
    /// <param name="Rse">
    /// </param>
    /// <returns>
    /// </returns>
    public double RValue_LowerLimit(double Rsi, double Rse, HeatFluxDirection heatFluxDirection)
    {
        EConstructionChunk[,,] layer;    // Die einzelnen "Kisten"
        bool containsStronglyVentilatedAirLayer;
        // When compound materials are present they are first split by GetSimpleEConstruction.
        // ExtendToCompleteness then removes irrelevant layers and widens frame patterns to a
        // common width.
        EConstruction extendedConstr = HasCompoundMaterial ? ExtendToCompleteness(GetSimpleEConstruction(this), out containsStronglyVentilatedAirLayer)
                                                : ExtendToCompleteness(this, out containsStronglyVentilatedAirLayer);
        layer = extendedConstr.GetLayerArray();
        // A null grid means no relevant layers remain, and the lower limit is then 0.
        if (layer != null) {
            bool isVentilatedLayer = false;
            double rValueGroup = 0.0f;
            // Index i runs through the layer slices in order of layer number. Each slice is
            // combined in parallel, and the slices are then added in series.
            for (int i = 0; i <= layer.GetUpperBound(0); i++) {
                double rValue = 0.0f;
                double totalArea = 0.0f;
                for (int j = 0; j <= layer.GetUpperBound(1); j++) {
                    for (int k = 0; k <= layer.GetUpperBound(2); k++) {
                        EConstructionChunk a = layer[i, j, k];
                        EMaterial m = a.material;
                        if (m != null && !a.ignoreForUValueCalculation) {
                            // A strongly ventilated air chunk is not combined. It marks the slice,
                            // and the loop stops after that slice.
                            if (!m.isAirLayer || (m.ventilation != AirLayerVentilation.Strong)) {
                                double lR = m.GetRValue(a.xThickness, heatFluxDirection);
                                // Sums area / R for the slice. Example: area 0.9 at R 5 and area
                                // 0.1 at R 1.3 give 0.18 + 0.0769 = 0.2569, and the slice R is 1.0
                                // / 0.2569 ≈ 3.89.
                                rValue += a.yWidth * a.zWidth / lR;
                                totalArea += a.yWidth * a.zWidth;
                            }
                            else {
                                isVentilatedLayer = true;
                            }
                        }
                    }
                }
                if (isVentilatedLayer) {
                    break;
                }
                // A slice without usable chunks adds nothing instead of dividing by zero.
                if (rValue != 0.0)
                    rValueGroup += totalArea / rValue;
            }
            // Rsi is applied on both sides when a strongly ventilated air layer cut the
            // construction, and Rsi + Rse otherwise.
            return rValueGroup + Rsi + ((isVentilatedLayer || containsStronglyVentilatedAirLayer) ? Rsi : Rse);
        }
        return 0.0;
    }

    public bool HasCompoundMaterial
    {
        get
        {
            foreach (EConstructionLayer l in layerList) {
                // Layers with a null material are skipped, so they never count as compound.
                if ((l.material != null) && l.material.isCompoundMaterial)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    ///     Berechnet die obere Grenze des R-Wertes (untere Grenze des U-Wertes) der Konstruktion.
    ///     Dabei werden auch RvalueGefach und specificWeight gesetzt.
    /// </summary>
    /// <returns>
    /// </returns>
    public double RValue_UpperLimit(double Rsi, double Rse, HeatFluxDirection heatFluxDirection)
    {
        EConstructionChunk[,,] layer;    // Die einzelnen "Kisten"
        bool containsStronglyVentilatedAirLayer;
        // Uses the same preparation as RValue_LowerLimit, so both limits see the same grid.
        EConstruction extendedConstr = HasCompoundMaterial ? ExtendToCompleteness(GetSimpleEConstruction(this), out containsStronglyVentilatedAirLayer)
                                                : ExtendToCompleteness(this, out containsStronglyVentilatedAirLayer);
        layer = extendedConstr.GetLayerArray();
        // Starts below every possible value, so the first column always replaces it. It is reset
        // to 0 if no column was seen.
        RvalueGefach = double.MinValue;
        specificWeight = 0.0f;
        bool isVentilatedLayer = false;
        if (layer != null) {
            int rigth = layer.GetUpperBound(0);
            int upper = layer.GetUpperBound(1);
            int width = layer.GetUpperBound(2);
            double totalArea = 0.0f;
            double rvaluetotal = 0.0f;
            double upperlimit = 0.0f;
            double relevantArea = 0.0f;
            // Each (j, k) column runs through all slices. Its R values are added in series, and
            // the columns are then combined in parallel.
            for (int j = 0; j <= upper; j++) {
                for (int k = 0; k <= width; k++) {
                    double tmpRValue = 0.0f;
                    // Width and height are taken from slice 0, because every slice of a column has
                    // the same cell size.
                    double width1 = layer[0, j, k].yWidth;
                    double height = layer[0, j, k].zWidth;
                    double area = width1 * height;
                    totalArea += area;
                    for (int i = 0; i <= rigth; i++) {
                        EMaterial m = layer[i, j, k].material;
                        if (m != null && !layer[i, j, k].ignoreForUValueCalculation) {
                            double thickness = layer[i, j, k].xThickness;
                            if (!m.isAirLayer || (m.ventilation != AirLayerVentilation.Strong)) {
                                double lr = layer[i, j, k].material.GetRValue(thickness, heatFluxDirection);
                                tmpRValue += lr;
                            }
                            else {
                                // stark belüftete Luftschicht: die weiteren Schichten werden nicht berücksichtigt
                                isVentilatedLayer = true;
                                // Slices behind a strongly ventilated air layer neither add R nor
                                // count towards the weight of this column.
                                break;
                            }
                        }

                        // Mass is counted even for chunks flagged ignoreForUValueCalculation, as
                        // long as a material is present.
                        if (m != null) {
                            double eps = layer[i, j, k].xThickness;
                            specificWeight += m.rho * area * eps;
                        }
                    }

                    // Keeps the largest column R before the surface resistances are added.
                    if (RvalueGefach < tmpRValue) {
                        RvalueGefach = tmpRValue;
                    }

                    // Same surface rule as the lower limit: Rsi twice behind a strongly ventilated
                    // layer, otherwise Rsi + Rse.
                    if (isVentilatedLayer || containsStronglyVentilatedAirLayer) {
                        tmpRValue += 2.0 * Rsi;
                    }
                    else {
                        tmpRValue += Rsi + Rse;
                    }
                    if (tmpRValue != 0.0) {
                        // Sums area / R over the columns. Example: area 0.9 at R 5.17 and area 0.1
                        // at R 1.47 give 0.174 + 0.068 = 0.242, so the result is 1.0 / 0.242 ≈
                        // 4.13.
                        upperlimit += (layer[0, j, k].yWidth * layer[0, j, k].zWidth) / tmpRValue;
                        relevantArea += layer[0, j, k].yWidth * layer[0, j, k].zWidth;
                    }
                }
            }
            // The division by totalArea turns the mass into a mean per area; 1000 converts from mm
            // thickness, as in SpecificWeight.
            specificWeight /= (totalArea * 1000.0);
            rvaluetotal = relevantArea / upperlimit;
            if (RvalueGefach == double.MinValue) {
                RvalueGefach = 0;
            }

            return rvaluetotal;
        }
        return 0;
    }

    /// <summary>
    /// Runs after deserialization. It closes gaps in the layer numbering and swallows any
    /// exception, so loading goes on even if renumbering fails.
    /// </summary>
    [OnDeserialized]
    private void FixUp(StreamingContext context)
    {
        try {
            FixLayerList();
        }
        catch {
        }
    }

    public void FixLayerList()
    {
        // Brackets the renumbering so dictShift follows it.
        PrepareDictShiftCorrection();
        int layerNoCounter = 1;
        int maxLayerNo = GetMaxLayerNo();
        // Example: layers numbered 1, 3 and 4 become 1, 2 and 3, and every frame piece of a group
        // gets the same new number.
        for (int i = 1; i <= maxLayerNo; i++) {
            EList<EConstructionLayer> layer = GetLayer(i);
            if (layer != null && layer.Count > 0) {
                foreach (EConstructionLayer l in layer) {
                    l.layerNo = layerNoCounter;
                }
                layerNoCounter++;
            }
        }
        DoDictShiftCorrection();
    }

    /// <summary>
    ///     Erzeugt ein dreidimensionales Array aus "Chunks",
    ///     indem die "Layers" in kleine Teile zerlegt werden.
    /// </summary>
    /// <returns>
    /// </returns>
    internal EConstructionChunk[,,] GetLayerArrayOld()
    {
        // Builds the same grid as GetLayerArray, but walks layer numbers 1 to the highest and
        // keeps every one, ignored layers included. A number without entries leaves its slice of
        // the array null.
        if (layerList.Count > 0) {
            List<double> lowerEdges = new List<double>();
            List<double> upperEdges = new List<double>();
            int numberOfLayers = 0;
            foreach (EConstructionLayer l in layerList) {
                numberOfLayers = Math.Max(numberOfLayers, l.layerNo);
            }
            lowerEdges.Add(0.0);
            upperEdges.Add(0.0);
            for (int i = 1; i <= numberOfLayers; i++) {
                EList<EConstructionLayer> layer = GetLayer(i);
                double totalWidth1 = 0.0;
                double totalWidth2 = 0.0;
                // A layer number with more than one entry is treated as a frame layer; a single
                // entry is treated as plain even if it is flagged as frame.
                bool isRahmenConstr = layer.Count > 1;
                foreach (EConstructionLayer l in layer) {
                    double width = isRahmenConstr ? l.width : 0.0;
                    if (isRahmenConstr && l.isOrthogonal) {
                        totalWidth1 += width;
                        if (!lowerEdges.Contains(totalWidth1)) {
                            lowerEdges.Add(totalWidth1);
                        }
                    }
                    else {
                        totalWidth2 += width;
                        if (!upperEdges.Contains(totalWidth2)) {
                            upperEdges.Add(totalWidth2);
                        }
                    }
                }
            }
            // Without any frame edges, a single cell of width 100 spans that direction, so a
            // construction of plain layers gives one cell per slice.
            if (lowerEdges.Count == 1) {
                lowerEdges.Add(100.0);
            }
            if (upperEdges.Count == 1) {
                upperEdges.Add(100.0);
            }
            lowerEdges.Sort();
            upperEdges.Sort();

            EConstructionChunk[,,] res = new EConstructionChunk[numberOfLayers, lowerEdges.Count - 1, upperEdges.Count - 1];
            for (int i = 0; i < numberOfLayers; i++) {
                EList<EConstructionLayer> layer = GetLayer(i + 1);
                double totalWidth1 = 0.0;
                double totalWidth2 = 0.0;
                int i1 = 0;
                int j1 = 0;
                bool isRahmenConstr = layer.Count > 1;
                foreach (EConstructionLayer l in layer) {
                    double width = isRahmenConstr ? l.width : 0.0;
                    if (isRahmenConstr && l.isOrthogonal) {
                        Debug.Assert(j1 == 0, "z != 0");
                        while ((i1 < lowerEdges.Count - 1) && (lowerEdges[i1] < totalWidth1 + width)) {
                            for (j1 = 0; j1 < upperEdges.Count - 1; j1++) {
                                res[i, i1, j1] = new EConstructionChunk();
                                res[i, i1, j1].material = l.material;
                                res[i, i1, j1].ignoreForUValueCalculation = l.IgnoreForUValueCalculation;
                                res[i, i1, j1].xThickness = l.thickness;
                                res[i, i1, j1].yWidth = lowerEdges[i1 + 1] - lowerEdges[i1];
                                res[i, i1, j1].zWidth = upperEdges[j1 + 1] - upperEdges[j1];
                            }
                            i1++;
                        }
                        totalWidth1 += width;
                        j1 = 0;
                    }
                    else {
                        Debug.Assert(i1 == 0, "y != 0");
                        if (!isRahmenConstr)
                            width = upperEdges[upperEdges.Count - 1];
                        while ((j1 < upperEdges.Count - 1) && (upperEdges[j1] < totalWidth2 + width)) {
                            for (i1 = 0; i1 < lowerEdges.Count - 1; i1++) {
                                res[i, i1, j1] = new EConstructionChunk();
                                res[i, i1, j1].material = l.material;
                                res[i, i1, j1].ignoreForUValueCalculation = l.IgnoreForUValueCalculation;
                                res[i, i1, j1].xThickness = l.thickness;
                                res[i, i1, j1].yWidth = lowerEdges[i1 + 1] - lowerEdges[i1];
                                res[i, i1, j1].zWidth = upperEdges[j1 + 1] - upperEdges[j1];
                            }
                            j1++;
                        }
                        totalWidth2 += width;
                        i1 = 0;
                    }
                }
            }
            return res;
        }
        return null;
    }

    internal EConstructionChunk[,,] GetLayerArray(bool includeAllLayers = false)
    {
        // An empty layer list gives null, and callers treat null as "no result".
        if (layerList.Count > 0) {
            List<double> lowerEdges = [];
            List<double> upperEdges = [];
            List<int> layerNumbers;
            Dictionary<int, List<EConstructionLayer>> layerNumberToLayerList;

            // we either include all layers or just the ones relevant for the U-value calculation
            if (includeAllLayers)
            {
                layerNumbers = [];
                layerNumberToLayerList = [];
                foreach (EConstructionLayer l in layerList)
                {
                    int layerNo = l.layerNo;
                    if (!layerNumbers.Contains(layerNo))
                        layerNumbers.Add(layerNo);
                    if (!layerNumberToLayerList.ContainsKey(layerNo))
                        layerNumberToLayerList.Add(layerNo, new List<EConstructionLayer>());

                    layerNumberToLayerList[layerNo].Add(l);
                }
            }
            else
            {
                // By default only the numbers from GetRelevantLayers are used, sorted ascending.
                // The dictionary holds fresh lists of the original layer objects, including
                // excluded numbers.
                layerNumbers = GetRelevantLayers(layerList, out layerNumberToLayerList, out _);
            }
            // When every layer is filtered out there is nothing to grid, so null is returned.
            if (layerNumbers.Count == 0)
                return null;
            lowerEdges.Add(0.0d);
            upperEdges.Add(0.0d);
            // Collects the cut positions. Orthogonal frame pieces add their cumulative ends to
            // lowerEdges (y), and every other entry adds to upperEdges (z). A plain layer adds
            // width 0, which is already present.
            foreach (int layerNo in layerNumbers)
            {
                List<EConstructionLayer> layerListForLayerNo = layerNumberToLayerList[layerNo];
                // Sorting by posInLayer makes the cumulative widths follow the order of the
                // pieces. It sorts the dictionary lists, not layerList.
                layerListForLayerNo.Sort(new SortEConstructionLayer());
                double totalWidth1 = 0.0d;
                double totalWidth2 = 0.0d;
                bool isRahmenConstr = layerListForLayerNo.Count > 1;
                foreach (EConstructionLayer l in layerListForLayerNo)
                {
                    double width = isRahmenConstr ? l.width : 0.0d;
                    if (isRahmenConstr && l.isOrthogonal)
                    {
                        totalWidth1 += width;
                        if (!lowerEdges.Contains(totalWidth1))
                            lowerEdges.Add(totalWidth1);
                    }
                    else
                    {
                        totalWidth2 += width;
                        if (!upperEdges.Contains(totalWidth2))
                            upperEdges.Add(totalWidth2);
                    }
                }
            }

            // Without frame edges in a direction, one cell of width 100 spans it.
            if (lowerEdges.Count == 1)
                lowerEdges.Add(100.0d);
            if (upperEdges.Count == 1)
                upperEdges.Add(100.0d);

            lowerEdges.Sort();  //sorts the List lowerEdges
            upperEdges.Sort();

            // The first index is the position in layerNumbers, not the layer number itself.
            // Example: pieces of 60 and 540 in one orthogonal layer give lowerEdges {0, 60, 600}
            // and two y-cells of 60 and 540.
            EConstructionChunk[,,] res = new EConstructionChunk[layerNumbers.Count, lowerEdges.Count - 1, upperEdges.Count - 1];
            for (int n = 0; n < layerNumbers.Count; n++)
            {
                List<EConstructionLayer> layerListForLayerNo = layerNumberToLayerList[layerNumbers[n]];
                double totalWidth1 = 0.0d;
                double totalWidth2 = 0.0d;
                int i1 = 0;
                int j1 = 0;
                bool isRahmenConstr = layerListForLayerNo.Count > 1;
                foreach (EConstructionLayer l in layerListForLayerNo)
                {
                    double width = isRahmenConstr ? l.width : 0.0d;
                    if (isRahmenConstr && l.isOrthogonal)
                    {
                        // A slice is expected to hold only orthogonal pieces or only other
                        // entries. Mixing both trips these debug assertions.
                        Debug.Assert(j1 == 0, "z != 0");
                        // Fills every y-cell whose start lies before the end of the current piece,
                        // across all z-cells. Example: the 60 piece covers cell 0 (0 < 60), and
                        // the 540 piece then covers cell 1 (60 < 600).
                        while ((i1 < lowerEdges.Count - 1) && (lowerEdges[i1] < totalWidth1 + width))
                        {
                            for (j1 = 0; j1 < upperEdges.Count - 1; j1++)
                            {
                                res[n, i1, j1] = new EConstructionChunk
                                {
                                    material = l.material, 
                                    ignoreForUValueCalculation = l.IgnoreForUValueCalculation, 
                                    xThickness = l.thickness, 
                                    yWidth = lowerEdges[i1 + 1] - lowerEdges[i1], 
                                    zWidth = upperEdges[j1 + 1] - upperEdges[j1]
                                };
                            }
                            i1++;
                        }
                        totalWidth1 += width;
                        j1 = 0;
                    }
                    else
                    {
                        Debug.Assert(i1 == 0, "y != 0");
                        // A plain layer gets the full z extent as its width, so it fills every
                        // cell of the slice.
                        if (!isRahmenConstr)
                            width = upperEdges[upperEdges.Count - 1];
                        // Same filling rule as the orthogonal branch, with the roles of y and z
                        // swapped.
                        while ((j1 < upperEdges.Count - 1) && (upperEdges[j1] < totalWidth2 + width))
                        {
                            for (i1 = 0; i1 < lowerEdges.Count - 1; i1++)
                            {
                                res[n, i1, j1] = new EConstructionChunk
                                {
                                    material = l.material,
                                    ignoreForUValueCalculation = l.IgnoreForUValueCalculation,
                                    xThickness = l.thickness,
                                    yWidth = lowerEdges[i1 + 1] - lowerEdges[i1],
                                    zWidth = upperEdges[j1 + 1] - upperEdges[j1]
                                };
                            }
                            j1++;
                        }
                        totalWidth2 += width;
                        i1 = 0;
                    }
                }
            }
            return res;
        }
        return null;
    }

    /// <summary>
    ///     Liefert die Konstruktionsschicht mit der angegebenen Schichtnummer
    ///     und Position innerhalb der Schicht.
    /// </summary>
    /// <param name="layerNo">
    /// </param>
    /// <returns>
    /// </returns>
    public EConstructionLayer GetLayer(int layerNo, int posInLayer)
    {
        // Linear search; returns the first match or null when no entry has that number and
        // position.
        foreach (EConstructionLayer l in layerList) {
            if (l.layerNo == layerNo && l.posInLayer == posInLayer) {
                return l;
            }
        }
        return null;
    }

    public static EConstruction ExtendToCompleteness(EConstruction constr, out bool containsStronglyVentilatedAirLayer,
                                                     bool includeAllLayers = false)
    {
        List<double> lowerEdges = new List<double>();
        List<double> upperEdges = new List<double>();

        // The deep copy keeps the other construction data, including dictShift, which Extend
        // reads. Its layer list is replaced right away.
        EConstruction constrResult = constr.DeepCopy() as EConstruction;
        constrResult.layerList = new EList<EConstructionLayer>();

        IEnumerable<EConstructionLayer> originalLayerList = constr.layerList;
        containsStronglyVentilatedAirLayer = false;
        // An empty construction returns the copy with no layers, and
        // containsStronglyVentilatedAirLayer stays false.
        if (originalLayerList.Any())
        {
            FilterArgs filterArgs;

            // we either include all layers or just the relevant ones: relevant layers filtering here
            if (includeAllLayers)
            {
                // A null filter list makes LayerNumberIsInFilterList accept every layer.
                filterArgs.layerNumbersToInclude = null;
            }
            else
            {
                // Also reports whether a non-ignored strongly ventilated air layer exists. The
                // U-value methods use this to choose Rsi on both sides.
                filterArgs.layerNumbersToInclude = GetRelevantLayers(originalLayerList, out _, out containsStronglyVentilatedAirLayer);
            }
            
            //now add all relevant layers
            foreach (EConstructionLayer l in originalLayerList)
            {
                if (!LayerNumberIsInFilterList(l, ref filterArgs))
                    continue;

                constrResult.layerList.Add(l.DeepCopy() as EConstructionLayer);

                int layerNo = l.layerNo;
                int posInLayer = l.posInLayer;
                // Records one width per frame group: only its posInLayer 1 entry, and only if
                // another piece shares its number. The width comes from the unfiltered original.
                if (l.isFrameLayer && originalLayerList.Any(other => ((other.layerNo == layerNo) && (other.posInLayer != posInLayer))) && (l.posInLayer == 1)) {
                    if (l.isOrthogonal)
                        lowerEdges.Add(constr.GetLayerWidth(l.layerNo));
                    else
                        upperEdges.Add(constr.GetLayerWidth(l.layerNo));
                }
            }
            // Starting at 1.0 leaves 1.0 when a direction has no frame groups. Extend only touches
            // frame groups, so that value is then never used.
            double lowerLcm = 1.0d;
            double upperLcm = 1.0d;
            foreach (double width in lowerEdges) {
                lowerLcm = EMath.lcm(lowerLcm, width);
            }
            foreach (double width in upperEdges) {
                upperLcm = EMath.lcm(upperLcm, width);
            }
            // With more than one width collected, the combined width is capped at 20 times the
            // last collected width. Example: a last width of 625 caps it at 12500.
            if (lowerEdges.Count > 1 && (lowerLcm > lowerEdges[lowerEdges.Count - 1] * 20))
                lowerLcm = lowerEdges[lowerEdges.Count - 1] * 20;
            if (upperEdges.Count > 1 && (upperLcm > upperEdges[upperEdges.Count - 1] * 20))
                upperLcm = upperEdges[upperEdges.Count - 1] * 20;

            // Extend takes the y width first, so the upperEdges value (non-orthogonal) and the
            // lowerEdges value (orthogonal) each reach the frame layers of their own orientation.
            EConstruction constrDisplaced = constrResult.Extend(upperLcm, lowerLcm);

            return constrDisplaced;
        }

        return constrResult;
    }

    private static List<int> GetRelevantLayers(IEnumerable<EConstructionLayer> originalLayerList, out Dictionary<int, List<EConstructionLayer>> layerDict, out bool containsStronglyVentilatedAirLayer)
    {
        var layerNumbers = new List<int>();
        var layerNumbersWithAirLayerAndWohutauLayerAbove = new List<int>();
        layerDict = new Dictionary<int, List<EConstructionLayer>>();
        int maxLayerNo = 0;

        // Int32.MaxValue stands for "no strongly ventilated layer found", so the later filter
        // removes nothing.
        int stronglyVentilatedAirLayerNo = Int32.MaxValue;
        containsStronglyVentilatedAirLayer = false;

        foreach (EConstructionLayer l in originalLayerList)
        {
            int layerNo = l.layerNo;
            maxLayerNo = Math.Max(maxLayerNo, layerNo);
            if (!layerNumbers.Contains(layerNo))
                layerNumbers.Add(layerNo);

            // A single ignored entry drops its whole layer number.
            if (l.IgnoreForUValueCalculation && !layerNumbersWithAirLayerAndWohutauLayerAbove.Contains(layerNo))
                layerNumbersWithAirLayerAndWohutauLayerAbove.Add(layerNo);

            if (!layerDict.ContainsKey(layerNo))
                layerDict.Add(layerNo, new List<EConstructionLayer>());

            layerDict[layerNo].Add(l);

            // Ignored layers never count as the strongly ventilated cut-off.
            if (!l.IgnoreForUValueCalculation && (l.material != null) && l.material.isAirLayer && l.material.ventilation == AirLayerVentilation.Strong)
            {
                stronglyVentilatedAirLayerNo = Math.Min(stronglyVentilatedAirLayerNo, layerNo);
                containsStronglyVentilatedAirLayer = true;
            }
        }

        // Removes the cut-off number and every higher one. Example: layers 1–5 with a strongly
        // ventilated layer 4 leave 1, 2 and 3; if layer 2 is also ignored, 1 and 3 remain.
        layerNumbersWithAirLayerAndWohutauLayerAbove.AddRange(layerNumbers.Where(ln => ln >= stronglyVentilatedAirLayerNo));

        layerNumbers.RemoveAll(layerNumbersWithAirLayerAndWohutauLayerAbove.Contains);
        // Sorted ascending so the grid slices follow the layer order.
        layerNumbers.Sort();

        return layerNumbers;
    }

    /// <summary>
    ///     Gibt eine auf die angegebenen Breiten erweiterte Konstruktion zurück.
    /// </summary>
    /// <param name="yWidth">
    /// </param>
    /// <param name="zWidth">
    /// </param>
    /// <param name="yShift">
    /// </param>
    /// <param name="zShift">
    /// </param>
    /// <returns>
    /// </returns>
    public EConstruction Extend(double yWidth, double zWidth, double yShift = 0, double zShift = 0)
    {
        // Forwards to the static Extend on this construction; this object's own layers are not
        // changed.
        return Extend(this, yWidth, zWidth, yShift, zShift);
    }

    /// <summary>
    /// Holds the allowed layer numbers; null means no filtering.
    /// </summary>
    private struct FilterArgs
    {
        public List<int> layerNumbersToInclude;
    }

    private static bool LayerNumberIsInFilterList(EConstructionLayer layer, ref FilterArgs args)
    {
        return (args.layerNumbersToInclude == null) || args.layerNumbersToInclude.Contains(layer.layerNo);
    }

    /// <summary>
    ///     Setzt die Rahmenschichten jeder Schichtnummer unter Berücksichtigung der Verschiebung (dictShift)
    ///     periodisch fort, bis die geforderte Breite erreicht ist. Alle übrigen Schichten werden unverändert übernommen.
    /// </summary>
    /// <param name="constr">
    /// </param>
    /// <param name="yWidth">
    /// </param>
    /// <param name="zWidth">
    /// </param>
    /// <param name="yShift">
    /// </param>
    /// <param name="zShift">
    /// </param>
    /// <returns>
    /// </returns>
    private static EConstruction Extend(EConstruction constr, double yWidth, double zWidth, double yShift, double zShift)
    {
        // Works on a deep clone. layerDict below groups the clone's layers, while iteration
        // follows constr.layerList, which has the same numbers.
        EConstruction extendedConstr = constr.DeepClone() as EConstruction;

        // Referenzierende Liste
        Dictionary<int, List<EConstructionLayer>> layerDict = new Dictionary<int, List<EConstructionLayer>>();
        foreach (EConstructionLayer l in extendedConstr.layerList) {
            int layerNo = l.layerNo;
            List<EConstructionLayer> layers;
            if (!layerDict.ContainsKey(layerNo)) {
                layers = [];
                layerDict.Add(layerNo, layers);
            }
            else layers = layerDict[layerNo];
            layers.Add(l);
        }

        extendedConstr.layerList = [];

        for (int i = 0; i < constr.layerList.Count; i++) {
            EConstructionLayer l = constr.layerList[i];
            // Plain layers and frame layers with one entry are cloned unchanged. A frame group is
            // rebuilt as a whole at its posInLayer 1 entry, and its other entries are skipped
            // there.
            if (l.isFrameLayer & layerDict[l.layerNo].Count > 1) {
                if (l.posInLayer == 1) {
                    // Orthogonal groups are widened to zWidth and others to yWidth, each with its
                    // own requested shift.
                    double requiredWidth = l.isOrthogonal ? zWidth : yWidth;
                    double wantedShift = l.isOrthogonal ? zShift : yShift;
                    int layerNo = l.layerNo;
                    double layerWidth = constr.GetLayerWidth(layerNo);
                    double dLayer = 0.0;
                    if (constr.dictShift.ContainsKey(layerNo)) {
                        dLayer = constr.dictShift[layerNo];
                    }
                    // The offset is brought into the range [0, requiredWidth). Example: a shift of
                    // −150 with required width 1200 becomes 1050, and the value is rounded to 8
                    // decimals so float noise does not create slivers.
                    dLayer -= wantedShift;
                    while (dLayer < 0.0) {
                        dLayer += requiredWidth;
                    }
                    dLayer %= requiredWidth;
                    dLayer = Math.Round(dLayer, 8, MidpointRounding.AwayFromZero);
                    List<EConstructionLayer> allWebsInLayer = layerDict[layerNo];	// alle Stege der Ebene
                    List<EConstructionLayer> lWork = [];								// die linken Enden
                    List<EConstructionLayer> rWork = [];								// die rechten Enden

                    double totalWidth = 0.0;
                    int currWidthOneLayerIndex = allWebsInLayer.Count - 1;	// von hinten
                    // The left part covers the offset by taking pieces from the end of the pattern
                    // backwards, cyclically, and trims the last one. Example: pattern A 60, B 540
                    // with offset 100 gives one B cut to 100.
                    while (totalWidth < dLayer) {
                        EConstructionLayer lClone = (EConstructionLayer)allWebsInLayer[currWidthOneLayerIndex].DeepClone();
                        totalWidth += lClone.width;
                        if (totalWidth > dLayer) {
                            lClone.width -= totalWidth - dLayer;
                        }
                        lWork.Add(lClone);
                        if (currWidthOneLayerIndex == 0) {
                            currWidthOneLayerIndex = allWebsInLayer.Count;
                        }
                        currWidthOneLayerIndex--;
                    }
                    // The right part starts where the left part plus one full pattern ends, and
                    // repeats pieces from the start until the required width is reached. Example:
                    // 100 + 600 = 700, then A 60 and B cut to 440 reach 1200.
                    totalWidth = dLayer + constr.GetLayerWidth(layerNo);
                    currWidthOneLayerIndex = 0;
                    while (totalWidth < requiredWidth) {
                        EConstructionLayer rClone = (EConstructionLayer)allWebsInLayer[currWidthOneLayerIndex].DeepClone();
                        totalWidth += rClone.width;
                        if (totalWidth > requiredWidth) {
                            rClone.width -= totalWidth - requiredWidth;
                        }
                        rWork.Add(rClone);
                        currWidthOneLayerIndex++;
                        if (currWidthOneLayerIndex == allWebsInLayer.Count) {
                            currWidthOneLayerIndex = 0;
                        }
                    }

                    totalWidth = 0.0;
                    currWidthOneLayerIndex = 0;
                    // lWork was filled from right to left, so it is appended in reverse.
                    // posInLayer is renumbered 1, 2, … across left, middle and right.
                    for (int j = lWork.Count - 1; j >= 0; j--) {
                        EConstructionLayer lClone = lWork[j];
                        lClone.posInLayer = ++currWidthOneLayerIndex;
                        totalWidth += lClone.width;
                        extendedConstr.layerList.Add(lClone);
                    }

                    // The full pattern is truncated if it would pass the required width. Example:
                    // width 600 with offset 100 keeps B 100, A 60 and B cut to 440, and no right
                    // part follows.
                    double requiredWidthTmp = Math.Min(layerWidth + dLayer, requiredWidth);
                    foreach (EConstructionLayer l2d in allWebsInLayer) {
                        EConstructionLayer lClone = (EConstructionLayer)l2d.DeepClone();
                        // Only the middle pieces get Tag set to the pattern piece they were cloned
                        // from.
                        lClone.Tag = l2d;
                        lClone.posInLayer = ++currWidthOneLayerIndex;
                        totalWidth += lClone.width;
                        if (totalWidth > requiredWidthTmp) {
                            lClone.width -= totalWidth - requiredWidthTmp;
                            totalWidth = requiredWidthTmp;
                            // A piece trimmed to exactly zero width is left out.
                            if (lClone.width != 0.0)
                            {
                                extendedConstr.layerList.Add(lClone);
                            }

                            break;
                        }
                        extendedConstr.layerList.Add(lClone);
                    }

                    foreach (EConstructionLayer lClone in rWork) {
                        lClone.posInLayer = ++currWidthOneLayerIndex;
                        totalWidth += lClone.width;
                        extendedConstr.layerList.Add(lClone);
                    }

                    // Debug check that left, middle and right together fill the required width to
                    // within 0.0001. In the example, 100 + 60 + 540 + 60 + 440 = 1200.
                    Debug.Assert((Math.Abs(Math.Round(totalWidth - requiredWidth, 4)) < 0.0001),
                        $"Gesamtbreite stimmt nicht, mmPos = {totalWidth:N4}, totalWidth = {requiredWidth:N4}");
                }
            }
            else {
                 extendedConstr.layerList.Add((EConstructionLayer)(l.DeepClone()));
             }
        }
        // Groups the new entries by layer number and orders each group by posInLayer.
        extendedConstr.SimplifyLayerList();
        return extendedConstr;
    }

    /// <summary>
    ///     Sortiert die Schichten je Schichtnummer nach ihrer Position in der Schicht.
    /// </summary>
    internal void SimplifyLayerList()
    {
        // Groups are keyed by layer number in order of first appearance. Entries keep their list
        // order within a group until the sort below.
        Dictionary<int, List<EConstructionLayer>> extensionDictionary = [];
        foreach (EConstructionLayer constructionLayer in layerList)
        {
            int constructionLayerNo = constructionLayer.layerNo;
            List<EConstructionLayer> frameConstructionLayers;
            if (!extensionDictionary.ContainsKey(constructionLayerNo))
            {
                frameConstructionLayers = [];
                extensionDictionary.Add(constructionLayerNo, frameConstructionLayers);
            }
            else
                frameConstructionLayers = extensionDictionary[constructionLayerNo];
            frameConstructionLayers.Add(constructionLayer);
        }

        layerList.Clear();
        foreach (KeyValuePair <int, List<EConstructionLayer>> extensionKvp in extensionDictionary)
        {
            List<EConstructionLayer> layerWithEqualLayerNo = extensionKvp.Value;
            // Only the order inside each group changes. The groups themselves follow the
            // dictionary's enumeration order, not a numeric sort.
            layerWithEqualLayerNo.Sort(new SortEConstructionLayer());
            layerList.AddRange(layerWithEqualLayerNo);
        }
    }

    public double GetTotalThickness()
    {
        double th = 0;
        foreach (EConstructionLayer l in layerList) {
            // Counts each layer number once through its posInLayer 1 entry. A compound material
            // contributes ThicknessCompound instead of the layer thickness, and a null material
            // throws.
            if (l.posInLayer == 1)
                th += l.material.isCompoundMaterial ? l.material.ThicknessCompound : l.thickness;
        }
        return th;
    }

    public void Print(Graphics graphics, RectangleF clipRectangleMM)
    {
        // Prints straight into graphics, producing no image.
        Print(graphics, clipRectangleMM, true, EmfType.EmfPlusDual);
    }

    public System.Drawing.Image GetEMF(RectangleF clipRectangleMM, EmfType emfType)
    {
        // Renders into a metafile without a Graphics; the null graphics is never touched because
        // doPrint is false.
        return Print(null, clipRectangleMM, false, emfType);
    }

    private System.Drawing.Image Print(Graphics graphics, RectangleF clipRectangleMM, bool doPrint, EmfType emfType)
    {
        // graphics may be null when doPrint is false, so PageUnit is only read and restored when
        // printing.
        GraphicsUnit	oldPageUnit = doPrint ? graphics.PageUnit : GraphicsUnit.Display;
        System.Drawing.Image emf = null;
        try {
            if (doPrint) {
                // GraphicsUnit.Display is a hundredth of an inch on printers, which matches the
                // conversion below.
                graphics.PageUnit = GraphicsUnit.Display;
            }
            // Converts mm to hundredths of an inch. Example: 210 mm gives 210 × 100 / 25.4 =
            // 826.77, truncated to 826.
            Rectangle clipRectangle = new Rectangle((int)(clipRectangleMM.Left * 100 / 25.4), (int)(clipRectangleMM.Top * 100 / 25.4),
                (int)(clipRectangleMM.Width * 100 / 25.4), (int)(clipRectangleMM.Height * 100 / 25.4));
            // PatternRectangle settings are static and shared. They are switched to printing mode
            // here and reset in the finally block even if drawing throws.
            PatternRectangle.isPrinting = true;
            // The point density scales inversely with the area, so larger prints get
            // proportionally fewer pattern points per unit area. Example: 826 × 1169 gives 5000 /
            // 965594 ≈ 0.0052.
            PatternRectangle.pointDensity = 5000.0f / (clipRectangle.Width * clipRectangle.Height);
            PatternRectangle.pointSize = clipRectangle.Width / 250.0F;
            EPanel printPanel = new EPanel(EPanelPrintMode.PRINT);
            // The static flag sets an automatic view plane first. A PrintArgs whose own
            // automaticPrintDirection is false overrides it below.
            if (automaticPrintDirection) {
                printPanel.draw2DConstructionPlain = GetAutomaticPlainForConstruction();
            }
            printPanel.Width = clipRectangle.Width;
            printPanel.Height = clipRectangle.Height;
            printPanel.captionFont = new Font(printPanel.captionFont.Name, clipRectangle.Width / 35.0F);
            printPanel.minPixelSize = 5;
            printPanel.eConstr = this;
            if (printArgs != null) {
                printPanel.showCaptions = printArgs.withCaptions;
                printPanel.drawingStyle = printArgs.drawingStyle;
                printPanel.scaleX2DConstruction = printArgs.scaleX2DConstruction;
                if (!printArgs.automaticPrintDirection) {
                    printPanel.draw2DConstructionPlain = printArgs.plains;
                }
                // A layerNo of 0 or below leaves the panel's own layer choice unchanged.
                if (printArgs.layerNo > 0) {
                    printPanel.layerNo = printArgs.layerNo;
                }
                printPanel.Gefachbemaßung = printArgs.gefachbemassung;
                // Compartment dimensioning and symmetric display are not used together, so
                // symmetry is switched off.
                if (printPanel.Gefachbemaßung) {
                    printPanel.showSymmetric = false;
                }
            }
            else {
                printPanel.drawingStyle = DrawingStyle.Draw2DConstruction;
                printPanel.scaleX2DConstruction = 1;
            }

            if (printPanel.drawingStyle == DrawingStyle.Draw2DConstruction) {
                var heatFluxDirection = printArgs?.heatFluxDirection ?? HeatFluxDirection.Horizontal;
                printPanel.drawingParameters.SetHeatFluxDirection(heatFluxDirection);
                // For downward heat flux the panel draws a reversed copy, so the stored
                // construction keeps its order.
                if (heatFluxDirection == HeatFluxDirection.Down) {
                    printPanel.drawingParameters.SetReversed(true, GetMaxLayerNo());
                    printPanel.eConstr = GetReversedConstruction(this);
                }
            }

            printPanel.paddingLeft = printPanel.paddingRight = 50;
            printPanel.paddingTop = 60;
            printPanel.paddingBottom = 100;

            if (doPrint) {
                printPanel.Print(graphics, clipRectangle.Left, clipRectangle.Top, clipRectangle.Width, clipRectangle.Height);
            }
            else {
                emf = printPanel.GetEMF(emfType);
            }
        }
        finally {
            // Also runs when drawing throws, so static printing state and page unit never stay
            // changed.
            PatternRectangle.isPrinting = false;
            if (doPrint) {
                graphics.PageUnit = oldPageUnit;
            }
        }

        return emf;
    }

    /// <summary>
    /// Static, so the setting applies to every construction.
    /// </summary>
    public static bool automaticPrintDirection = true;

    /// <summary>
    ///     Liefert eine Kopie der Konstruktion mit umgekehrter Schichtreihenfolge.
    /// </summary>
    /// <param name="constr">
    ///     Die umzukehrende Konstruktion; sie selbst bleibt unverändert.
    /// </param>
    /// <returns>
    /// </returns>
    private EConstruction GetReversedConstruction(EConstruction constr)
    {
        EConstruction reversedConstruction = new EConstruction();
        // Keeps the id of constr, but the copied layers and the shifts are cleared and rebuilt in
        // reversed numbering.
        reversedConstruction.CopyConstructionData(constr, true);
        reversedConstruction.layerList.Clear();
        reversedConstruction.dictShift.Clear();
        int maxLayerNo = constr.GetMaxLayerNo();
        foreach (EConstructionLayer l in Enumerable.Reverse(constr.layerList)) {
            EConstructionLayer rCl = l.DeepClone() as EConstructionLayer;
            // Example with highest number 5: layer 1 becomes 5, 2 becomes 4, and 3 stays 3.
            rCl.layerNo = maxLayerNo - l.layerNo + 1;
            reversedConstruction.layerList.Add(rCl);
            // Shifts move with their layer to the mirrored number.
            if ((constr.dictShift.ContainsKey(l.layerNo))) {
                reversedConstruction.dictShift[rCl.layerNo] = constr.dictShift[l.layerNo];
            }
        }
        // Walking the list backwards also reverses the piece order inside each frame group.
        // Sorting restores ascending order by number and by the unchanged posInLayer.
        reversedConstruction.SortLayerList();
        return reversedConstruction;
    }

    public void OnPrintToWord(PaintEventArgs e)
    {
        try {
            // Same static PatternRectangle handling as Print, with a lower point density of 2000
            // for Word output.
            PatternRectangle.isPrinting = true;
            PatternRectangle.pointDensity = 2000.0f / (e.ClipRectangle.Width * e.ClipRectangle.Height);
            PatternRectangle.pointSize = e.ClipRectangle.Width / 250.0F;
            EPanel printPanel = new EPanel(EPanelPrintMode.WORD);
            printPanel.Width = e.ClipRectangle.Width;
            printPanel.Height = e.ClipRectangle.Height;
            // The font size is divided by the saved auto-scale factor so captions keep their size
            // when the output is scaled. The minimum pixel size is then derived from that font.
            printPanel.captionFont = new Font(printPanel.captionFont.Name, e.ClipRectangle.Width / 35.0F / DBModule.SavedAutoScaleFactor);
            printPanel.minPixelSize = printPanel.captionFont.Height / 3;
            printPanel.eConstr = this;
            // Unlike Print, the automatic plane is set after eConstr; a PrintArgs without
            // automatic direction overrides it in the same way.
            if (automaticPrintDirection) {
                printPanel.draw2DConstructionPlain = GetAutomaticPlainForConstruction();
            }
            if (printArgs != null) {
                printPanel.drawingStyle = printArgs.drawingStyle;
                printPanel.scaleX2DConstruction = printArgs.scaleX2DConstruction;
                if (!printArgs.automaticPrintDirection) {
                    printPanel.draw2DConstructionPlain = printArgs.plains;
                }
                if (printArgs.layerNo > 0) {
                    printPanel.layerNo = printArgs.layerNo;
                }
                printPanel.Gefachbemaßung = printArgs.gefachbemassung;
                printPanel.showCaptions = printArgs.withCaptions;
                // Fixed dimensioning width and spacing are used for Word output whenever PrintArgs
                // exist.
                printPanel.drawingParameters.gefachbemaßungsbreite = 100;
                printPanel.drawingParameters.gefachbemaßungsabstand = 20;
                if (printPanel.Gefachbemaßung) {
                    printPanel.showSymmetric = false;
                }
            }
            else {
                printPanel.drawingStyle = DrawingStyle.Draw2DConstruction;
                printPanel.scaleX2DConstruction = 1;
            }

            // Resolved before the style check, with horizontal as the default when no PrintArgs
            // exist.
            var heatFluxDirection = printArgs?.heatFluxDirection ?? HeatFluxDirection.Horizontal;
            if (printPanel.drawingStyle == DrawingStyle.Draw2DConstruction) {
                printPanel.drawingParameters.SetHeatFluxDirection(heatFluxDirection);
                if (heatFluxDirection == HeatFluxDirection.Down) {
                    printPanel.drawingParameters.SetReversed(true, GetMaxLayerNo());
                    printPanel.eConstr = GetReversedConstruction(this);
                }
            }

            printPanel.paddingLeft = printPanel.paddingRight = 50;
            printPanel.paddingTop = 60;
            printPanel.paddingBottom = 100;

            printPanel.Print(e.Graphics, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Width, e.ClipRectangle.Height);
        }
        finally {
            PatternRectangle.isPrinting = false;
        }
    }

    /// <summary>
    ///     Gibt die Sichtrichtung für das Drucken der Konstruktion an, abhängig von der dicksten Rahmenschicht.
    /// </summary>
    /// <returns>
    /// </returns>
    private EPanel.Plains GetAutomaticPlainForConstruction()
    {
        EConstructionLayer mainLayer = null;
        double thicknessMax = 0;
        foreach (EConstructionLayer l in layerList) {
            // Only frame groups are considered, through their first piece; plain layers never
            // choose the plane.
            if (l.isFrameLayer) {
                if (l.posInLayer == 1) {
                    // Strictly greater, so with equal thicknesses the first frame group in list
                    // order wins.
                    if (l.thickness > thicknessMax) {
                        mainLayer = l;
                        thicknessMax = l.thickness;
                    }
                }
            }
        }
        if (mainLayer != null) {
            // Orthogonal frames are shown in XY and others in XZ; without frame layers XZ is used.
            return mainLayer.isOrthogonal ? EPanel.Plains.XY : EPanel.Plains.XZ;
        }
        return EPanel.Plains.XZ;
    }

    public int GetMaxLayerNo()
    {
        // 0 on an empty list. A null entry throws instead of being skipped.
        int maxLayerNo = 0;
        foreach (EConstructionLayer l in layerList) {
            if (l != null) {
                maxLayerNo = Math.Max(maxLayerNo, l.layerNo);
            }
            else {
                throw new Exception("layer == null");
            }
        }
        return maxLayerNo;
    }

    /// <summary>
    ///     Liefert den Mu-Wert eines Layers einer Konstruktion zurück und setzt dabei
    ///     UseMuMin, UseMuMax und feuchteschutzMu der Schicht.
    /// </summary>
    /// <param name="constr">
    /// </param>
    /// <param name="layer">
    /// </param>
    /// <returns>
    /// </returns>
    internal static double GetMuValue(EConstruction constr, EConstructionLayer layer)
    {
        EMaterial m = layer.material;
        // Both flags are reset first and only one is set below, so a layer never reports both.
        layer.UseMuMin = layer.UseMuMax = false;
        double mu;
        if ((m == null) || m.isAirLayer) {
            // For the two GlaserNorm values checked, an air layer gets mu = 10 / thickness, so mu
            // × thickness is always 10 mm. Example: 40 mm gives mu 0.25. Other norms, or zero
            // thickness, give mu 1.
            if ((constr.GlaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2014 || constr.GlaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2018) && (layer.thickness > 0)) {
                mu = 10.0 / layer.thickness;
            }
            else {
                mu = 1.0;
            }
        }
        else {
            if (m.sd_gueltig) {
                // A fixed sd value in mm overrides the material's mu range. Example: sd 2000 mm on
                // a 200 mm layer gives mu 10; zero thickness gives 0.
                mu = layer.thickness > 0 ? m.sd_Wert_mm / layer.thickness : 0.0;	// Millimeter!!!
            }
            else {
                int maxLayerNo = constr.GetMaxLayerNo();
                // Every layer but the one with the highest number uses the lower mu; that last
                // layer uses the upper mu.
                if (layer.layerNo < maxLayerNo) {
                    layer.UseMuMin = true;
                    mu = m.mueMin;
                }
                else {
                    layer.UseMuMax = true;
                    mu = m.mueMax;
                    // A non-positive upper mu keeps its value but does not report UseMuMax.
                    if (mu <= 0) {
                        layer.UseMuMax = false;
                    }
                    // With more than one layer number, mu × thickness is raised to at least 100
                    // mm. Example: mueMax 5 on 15 mm gives 75 < 100, so mu becomes 100 / 15 ≈ 6.67
                    // and UseMuMax is cleared.
                    if (((mu * layer.thickness) < 100.0) && (layer.thickness > 0) && (maxLayerNo > 1)) {
                        mu = 100.0 / layer.thickness;
                        layer.UseMuMax = false;
                    }
                }
            }
        }

        // The value used is stored on the layer, so later output can show it without recomputing.
        layer.feuchteschutzMu = mu;

        return mu;
    }

    public double GetSDValue(int layerNo, int posInLayer)
    {
        EConstructionLayer layer = GetLayer(layerNo, posInLayer);
        // GetLayer returns null for a missing position, and the private overload then throws on
        // layer.material.
        return GetSDValue(layer);
    }

    private double GetSDValue(EConstructionLayer layer)
    {
        // A compound layer adds the sd of each sublayer, each with its own mu and thickness.
        if (layer.material.isCompoundMaterial) {
            // EN ISO 13788:2012 D.4: V_w = miu_i1 * s_1 + ... + miu_in * s_n
            double sd = 0;
            foreach (ECompoundMaterialLayer cmLayer in layer.material.compoundMaterialData.GetLayers) {
                sd += GetSDValueCompound(layer.layerNo, layer.posInLayer, cmLayer);
            }
            return sd;
        }
        // Returns mu × thickness in the unit of thickness, without the 0.001 factor used by
        // GetSdValueOfLayer.
        return GetMuValue(this, layer) * layer.thickness;
    }

    /// <summary>
    ///     Ermittelt den kleinsten R-Wert der Gefache und die flächenbezogene Masse der Konstruktion.
    /// </summary>
    /// <param name="heatFluxDirection">
    ///     Heat Flow Direction
    /// </param>
    /// <param name="Rsi">
    ///     Rsi
    /// </param>
    /// <param name="Rse">
    ///     Rse
    /// </param>
    /// <param name="RvalueGefach">
    /// </param>
    /// <param name="specificWeight">
    /// </param>
    public void Get4108_2_Values(HeatFluxDirection heatFluxDirection, double Rsi, double Rse, out double RvalueGefach, out double specificWeight)
    {
        // Unlike the U-value limits, compound materials are not split first; only relevant layers
        // are kept and frame patterns are widened.
        var eConstructionExtended = ExtendToCompleteness(this, out _);
        EConstructionChunk[,,] layer = eConstructionExtended.GetLayerArray();       // Die einzelnen "Kisten"
        if (layer == null) {
            RvalueGefach = 0;
            specificWeight = 0;
            return;
        }

        int rigth = layer.GetUpperBound(0);
        int upper = layer.GetUpperBound(1);
        int width = layer.GetUpperBound(2);
        // Starts above every possible value so the smallest column R replaces it; it is reset to 0
        // when no column was seen.
        RvalueGefach = double.MaxValue;
        specificWeight = 0.0;
        // Once a strongly ventilated chunk is met, no further chunk adds R, but the following
        // chunks still count towards the weight.
        bool continueToR = false;
        bool isVentilatedLayer = false;

        if (layer != null) {
            double totalArea = 0.0f;
            for (int j = 0; j <= upper; j++) {
                for (int k = 0; k <= layer.GetUpperBound(2); k++) {
                    double tmpRValue = 0.0f;
                    double width1 = layer[0, j, k].yWidth;
                    double height = layer[0, j, k].zWidth;
                    double area = width1 * height;
                    totalArea += area;

                    for (int i = 0; i <= layer.GetUpperBound(0); i++) {
                        EMaterial m = layer[i, j, k].material;
                        if (m != null) {
                            double thickness = layer[i, j, k].xThickness;

                            if (!m.isAirLayer || (m.ventilation != AirLayerVentilation.Strong)) {
                                if (!continueToR)
                                {
                                    tmpRValue += layer[i, j, k].material.GetRValue(thickness, heatFluxDirection);
                                }
                            }
                            else {
                                isVentilatedLayer = true;
                                continueToR = true;
                            }
                            // Every chunk with a material adds rho × area × thickness, including
                            // strongly ventilated air layers.
                            specificWeight += m.rho * area * thickness;
                        }
                    }

                    // Keeps the smallest column R without surface resistances, unlike
                    // RValue_UpperLimit, which keeps the largest.
                    if (RvalueGefach > tmpRValue) {
                        RvalueGefach = tmpRValue;
                    }
                }
            }
            // Same normalisation as in RValue_UpperLimit: a mean per area, with 1000 for the mm
            // thickness.
            specificWeight /= totalArea * 1000.0;
        }
        if (RvalueGefach == double.MaxValue) {
            RvalueGefach = 0;
        }
    }

    /// <summary>
    /// Returns layerList without layers where IgnoreForUValueCalculation is true.
    /// Renumbers layers starting from 1 to avoid duplicate layerNo values.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<EConstructionLayer> GetLayerListWithoutIgnoredLayers()
    {
        // Works on deep clones, so renumbering never touches the construction's own layers.
        var layerListWithoutIgnored = new EList<EConstructionLayer>(layerList.Select(l => (EConstructionLayer)l.DeepClone()));
        // Removing entries leaves gaps in the numbering, which the mapping below closes.
        layerListWithoutIgnored.RemoveAll(l => l.IgnoreForUValueCalculation);
        layerListWithoutIgnored.Sort(new SortEConstructionLayer());

        // Renumber layers starting from 1
        var layerCounter = 1;
        // Old numbers are mapped in sorted order. Example: 1, 2 (ignored), 3 and 5 become 1, 2 and
        // 3, and frame pieces of one group keep a shared number.
        var layerMapping = new Dictionary<int, int>(); // oldLayerNo -> newLayerNo

        foreach (EConstructionLayer l in layerListWithoutIgnored)
        {
            if (!layerMapping.ContainsKey(l.layerNo))
            {
                layerMapping[l.layerNo] = layerCounter++;
            }
        }

        // Apply renumbering
        foreach (EConstructionLayer l in layerListWithoutIgnored)
        {
            l.layerNo = layerMapping[l.layerNo];
        }

        return layerListWithoutIgnored;
    }

    /// <summary>
    ///     Berechnet den Sd-Wert einer Teilschicht eines Compound-Materials.
    /// </summary>
    /// <param name="layerNo">
    ///     Schicht-Nummer der Haupt-Schicht
    /// </param>
    /// <param name="posInLayer">
    ///     Position in der Ebene der Haupt-Schicht
    /// </param>
    /// <param name="cml">
    ///     Teil-Schicht, die hier analysiert werden soll.
    /// </param>
    /// <returns>
    ///     Den Sd-Wert der Teilschicht.
    /// </returns>
    public double GetSDValueCompound(int layerNo, int posInLayer, ECompoundMaterialLayer cml)
    {
        EConstructionLayer layer = GetLayer(layerNo, posInLayer);
        // The main layer is looked up again by number and position; the sublayer's own thickness
        // gives the sd.
        return GetMuValue(this, layer, cml) * cml.thickness;
    }

    /// <summary>
    ///     Liefert den Mu-Wert einer Teilschicht eines Compound-Materials.
    /// </summary>
    /// <param name="constr">
    /// </param>
    /// <param name="layer">
    /// </param>
    /// <param name="cmLayer">
    /// </param>
    /// <returns>
    /// </returns>
    internal static double GetMuValue(EConstruction constr, EConstructionLayer layer, ECompoundMaterialLayer cmLayer)
    {
        EMaterial m = cmLayer.material;
        // Only flags on the sublayer are changed; unlike the plain overload, this one does not
        // write feuchteschutzMu.
        cmLayer.UseMuMin = cmLayer.UseMuMax = false;
        double mu;
        if ((m == null) || m.isAirLayer) {
            mu = 1.0;
        }
        else {
            int maxLayerNo = constr.GetMaxLayerNo();
            // The lower mu applies unless this is both the last layer number and the last sublayer
            // in the compound's list.
            if ((layer.layerNo < maxLayerNo) ||
                (layer.material.compoundMaterialData.layerList.IndexOf(cmLayer) < (layer.material.compoundMaterialData.layerList.Count - 1))) {
                cmLayer.UseMuMin = true;
                mu = m.mueMin;
            }
            else {
                cmLayer.UseMuMax = true;
                mu = m.mueMax;
                // A non-positive upper mu is replaced by a tiny positive value, and the minimum
                // rule below then usually raises it.
                if (mu <= 0) {
                    mu = 1e-8;
                    cmLayer.UseMuMax = false;
                }

                // The minimum is checked against the thickness of the whole compound layer, not of
                // the sublayer. It applies when the construction has more than one entry or the
                // compound more than one sublayer. Example: a 20 mm layer raises mu to 5.
                if (((mu * layer.thickness) < 100.0) && (layer.thickness > 0) && ((constr.layerList.Count > 1) || (layer.material.compoundMaterialData.layerList.Count > 1))) {
                    mu = 100.0 / layer.thickness;
                    cmLayer.UseMuMax = false;
                }
            }
        }

        return mu;
    }

    public System.Xml.XmlElement AddToXml(XmlDocument xml, System.Xml.XmlNode parentNode)
    {
        // FromXml reads "/Construction", so it finds the element only when it is the document
        // root.
        XmlElement element = XmlHelper.AddNode(xml, parentNode, "Construction");
        XmlHelper.AddNode(xml, element, "Name", name);
        XmlHelper.AddNode(xml, element, "DatabaseId", dbId);
        XmlElement layersElement = XmlHelper.AddNode(xml, element, "Layers");
        foreach (EConstructionLayer layer in layerList) {
            XmlElement layerElement = XmlHelper.AddNode(xml, layersElement, "ConstructionLayer");
            XmlHelper.AddNode(xml, layerElement, "LayerNo", layer.layerNo);
            // Material details are written by the material itself; FromXml reads name, ids, air
            // flag, lambda, rho, c and mu from that node.
            XmlElement materialElement = layer.material.AddToXml(xml, layerElement);
            XmlHelper.AddNode(xml, layerElement, "Thickness", layer.thickness);
            XmlHelper.AddNode(xml, layerElement, "IsFrameLayer", layer.isFrameLayer);
            // Position, orientation and width are only written for frame layers; FromXml gives
            // plain layers posInLayer 1.
            if (layer.isFrameLayer) {
                XmlHelper.AddNode(xml, layerElement, "PositionInLayer", layer.posInLayer);
                XmlHelper.AddNode(xml, layerElement, "IsOrthogonal", layer.isOrthogonal);
                XmlHelper.AddNode(xml, layerElement, "Width", layer.width);
            }
        }
        return element;
    }

    public string GetIdentifier()
    {
        return "CALVADOR-DB Construction";
    }

    public static EConstruction FromXml(XmlDocument xml)
    {
        EConstruction constr = new EConstruction();
        XmlNode rootNode = xml.SelectSingleNode("/Construction");
        string inventoryId = null;
        XmlHelper.GetOptionalValue(rootNode, "id", ref inventoryId);

        constr.name = XmlHelper.GetStringValue(rootNode, "Name");
        int dbId = -1;
        // The same local variable is reused for every optional id read; each target is only
        // assigned when its node is present.
        if (XmlHelper.GetOptionalValue(rootNode, "DatabaseId", ref dbId)) {
            constr.dbId = dbId;
        }
        foreach (XmlNode layerNode in XmlHelper.SelectNodes(XmlHelper.SelectSingleNode(rootNode, "Layers"), "ConstructionLayer")) {
            EConstructionLayer layer = new EConstructionLayer();
            constr.layerList.Add(layer);
            layer.layerNo = XmlHelper.GetIntValue(layerNode, "LayerNo");
            XmlNode materialNode = XmlHelper.SelectSingleNode(layerNode, "Material");
            EMaterial mat = layer.material = new EMaterial();
            mat.name = XmlHelper.GetStringValue(materialNode, "Name");
            if (XmlHelper.GetOptionalValue(materialNode, "DatabaseId", ref dbId)) {
                mat.dbId = dbId;
            }
            if (XmlHelper.GetOptionalValue(materialNode, "ColorId", ref dbId)) {
                mat.colorId = dbId;
            }
            if (XmlHelper.GetOptionalValue(materialNode, "HatchId", ref dbId)) {
                mat.hatchId = dbId;
            }
            // Air layers read only their ventilation. Other materials need a lambda, and their
            // rho, c and mu values stay at their defaults when the nodes are missing.
            mat.isAirLayer = XmlHelper.GetBoolValue(materialNode, "IsAirLayer");
            if (mat.isAirLayer) {
                // The allowed ventilation values come from airLayerVentilations, which pairs each
                // enum value with its text.
                mat.ventilation = (AirLayerVentilation)(object)XmlHelper.GetChoiceValue(materialNode, "ventilation", airLayerVentilations);
            }
            else {
                mat.lambda = XmlHelper.GetDoubleValue(materialNode, "Lambda");
                XmlHelper.GetOptionalValue(materialNode, "rho", ref mat.rho);
                XmlHelper.GetOptionalValue(materialNode, "c", ref mat.c);
                XmlHelper.GetOptionalValue(materialNode, "MuMin", ref mat.mueMin);
                XmlHelper.GetOptionalValue(materialNode, "MuMax", ref mat.mueMax);
            }
            layer.thickness = XmlHelper.GetDoubleValue(layerNode, "Thickness");
            layer.isFrameLayer = XmlHelper.GetBoolValue(layerNode, "IsFrameLayer");
            if (layer.isFrameLayer) {
                layer.posInLayer = XmlHelper.GetIntValue(layerNode, "PositionInLayer");
                layer.isOrthogonal = XmlHelper.GetBoolValue(layerNode, "IsOrthogonal");
                layer.width = XmlHelper.GetDoubleValue(layerNode, "Width");
                // Any frame layer marks the whole construction as a border construction.
                constr.isBorderConstruction = true;
            }
            else {
                layer.posInLayer = 1;
            }
        }
        // Computes the U-value with the DBModule defaults for Rsi, Rse and heat flux direction. As
        // a side effect this also sets RvalueGefach and specificWeight.
        constr.uValue = constr.CalculateUValue(DBModule.Rsi, DBModule.Rse, DBModule.HeatFluxDirection);
        return constr;
    }
    /// <summary>
    /// Maps the three ventilation values to the texts None, Weak and Strong for reading XML.
    /// </summary>
    private static readonly ChoiceItem[] airLayerVentilations = { new(AirLayerVentilation.None, "None"), new(AirLayerVentilation.Weak, "Weak"), new(AirLayerVentilation.Strong, "Strong") };

    /// <summary>
    ///     Merkt sich vor einer Umnummerierung der Schichten die bisherigen Schichtnummern,
    ///     damit dictShift anschließend angepasst werden kann.
    /// </summary>
    public void PrepareDictShiftCorrection()
    {
        // Records only the posInLayer 1 entry per number. Each layer object is a key, so the same
        // object listed twice would throw.
        oldLayerNumbers = new Dictionary<EConstructionLayer, int>();
        foreach (EConstructionLayer l in layerList) {
            if (l.posInLayer == 1) {
                oldLayerNumbers.Add(l, l.layerNo);
            }
        }
        // DoDictShiftCorrection refuses to run unless this flag is set.
        dictShiftCorrectionPrepared = true;
    }

    /// <summary>
    ///     Passt dictShift an die neuen Schichtnummern an, vgl. PrepareDictShiftCorrection.
    /// </summary>
    public void DoDictShiftCorrection()
    {
        // Must follow PrepareDictShiftCorrection, because the old numbers are taken from
        // oldLayerNumbers.
        if (!dictShiftCorrectionPrepared) {
            throw new Exception("!dictShiftCorrectionPrepared");
        }
        Dictionary<int, double> newDictShift = new Dictionary<int, double>();
        foreach (EConstructionLayer l in oldLayerNumbers.Keys) {
            int oldLayerNo = oldLayerNumbers[l];
            // Moves each shift from the layer's old number to its new one; if two layers end on
            // the same number, the first value is kept.
            if (dictShift.ContainsKey(oldLayerNo) && !newDictShift.ContainsKey(l.layerNo)) {
                newDictShift.Add(l.layerNo, dictShift[oldLayerNo]);
            }
        }
        List<int> orthogonalLayerNos = new List<int>();
        List<int> parallelLayerNos = new List<int>();
        foreach (EConstructionLayer l in layerList) {
            // Every frame group without a shift gets 0, so each one has an entry before the values
            // are made relative.
            if (l.posInLayer == 1 && l.isFrameLayer) {
                if (l.isOrthogonal) {
                    orthogonalLayerNos.Add(l.layerNo);
                }
                else {
                    parallelLayerNos.Add(l.layerNo);
                }
                if (!newDictShift.ContainsKey(l.layerNo)) {
                    newDictShift.Add(l.layerNo, 0.0);
                }
            }
        }
        // Shifts become relative to the first orthogonal frame group in list order, whose entry is
        // then removed. Example: groups 2 and 5 with shifts 30 and 150 leave {5: 120}.
        if (orthogonalLayerNos.Count > 1) {
            for (int i = 1; i < orthogonalLayerNos.Count; i++) {
                newDictShift[orthogonalLayerNos[i]] -= newDictShift[orthogonalLayerNos[0]];
            }
            newDictShift.Remove(orthogonalLayerNos[0]);
        }
        // Same relative step for the non-orthogonal frame groups.
        if (parallelLayerNos.Count > 1) {
            for (int i = 1; i < parallelLayerNos.Count; i++) {
                newDictShift[parallelLayerNos[i]] -= newDictShift[parallelLayerNos[0]];
            }
            newDictShift.Remove(parallelLayerNos[0]);
        }
        // The result is only applied when the number of keys is unchanged; otherwise the previous
        // dictShift is kept.
        if (dictShift.Count == newDictShift.Count) {
            dictShift.Clear();
            foreach (int layerNo in newDictShift.Keys) {
                dictShift.Add(layerNo, newDictShift[layerNo]);
            }
        }
        // Resets the bracket state so every later renumbering needs a new
        // PrepareDictShiftCorrection.
        dictShiftCorrectionPrepared = false;
        oldLayerNumbers = null;
    }

    public void CopyConstructionData(EConstruction fromConstr, bool preserveId)
    {
        // Base data is copied shallowly, with or without the id, and the layer list is deep
        // copied; color is taken over as well.
        base.ShallowCopyData(fromConstr, preserveId);
        layerList = fromConstr.layerList.DeepCopy() as EList<EConstructionLayer>;
        color = fromConstr.color;
    }

    public void IgnoreLayerForUValueCalculation(EConstructionLayer layer, bool ignore)
    {
        // Applies the flag to every piece sharing the layer's number, because GetRelevantLayers
        // drops a number as soon as any of its entries is ignored.
        GetLayer(layer.layerNo).ForEach(l => l.IgnoreForUValueCalculation = ignore);
    }

    /// <summary>
    ///     Liefert alle in der Konstruktion verwendeten Materialien, je Datenbank-Id nur einmal.
    /// </summary>
    public IEnumerable<EMaterial> GetAllMaterials()
    {
        Dictionary<int, EMaterial> dict = new Dictionary<int, EMaterial>();
        // The Where clause is evaluated lazily after each Add, so a later material with an id
        // already seen is skipped and only the first one is yielded. Null materials are skipped.
        foreach (EMaterial material in layerList.Select(l => l.material).Where(m => m != null && !dict.ContainsKey(m.dbId))) {
            dict.Add(material.dbId, material);
            yield return material;
        }
    }

    public enum SubsurfaceTypes
    {
        Absorbent,
        NonAbsorbent,
        NonAbsorbentWithVapourAbsorber,
    }

    [Serializable]
    public class PrintArgs
    {
        /// <summary>
        /// Default settings: automatic view direction, horizontal heat flux, all layers (layerNo
        /// 0), captions on and no compartment dimensioning.
        /// </summary>
        public EPanel.Plains plains = EPanel.Plains.XZ;
        public DrawingStyle  drawingStyle;
        public double        scaleX2DConstruction;
        public bool   automaticPrintDirection              = true;
        public HeatFluxDirection heatFluxDirection               = HeatFluxDirection.Horizontal;
        public int    layerNo                              = 0;
        public bool   gefachbemassung                                = false;
        public bool withCaptions = true;

        /// <summary>
        /// The other constructors chain here and then override the drawing style and/or scale.
        /// </summary>
        public PrintArgs() {
            drawingStyle         = DrawingStyle.Draw2DConstruction;
            scaleX2DConstruction = 1.0;
        }

        public PrintArgs(DrawingStyle drawingStyle) : this() {
            this.drawingStyle = drawingStyle;
        }

        public PrintArgs(double scaleX2DConstruction) : this() {
            this.scaleX2DConstruction = scaleX2DConstruction;
        }

        public PrintArgs(DrawingStyle drawingStyle, double scaleX2DConstruction) : this() {
            this.drawingStyle         = drawingStyle;
            this.scaleX2DConstruction = scaleX2DConstruction;
        }
    }

    #region WTA-Lib

    /// <summary>
    ///     Teilstück einer Schicht mit Dicke und Breiten in beiden Richtungen.
    /// </summary>
    [Serializable]
    internal class EConstructionChunk
    {
        /// <summary>
        /// One grid cell of a slice, produced by GetLayerArray; the material may be null for an
        /// empty cell.
        /// </summary>
        public EMaterial material;

        /// <summary>
        /// xThickness is the layer thickness. yWidth comes from the orthogonal cuts and zWidth from
        /// the others; their product is the area weight used in the R limits.
        /// </summary>
        public double xThickness;
        public double yWidth;
        public double zWidth;
        /// <summary>
        /// Copied from the layer. RValue_LowerLimit and RValue_UpperLimit leave such chunks out of
        /// the R sums.
        /// </summary>
        public bool ignoreForUValueCalculation;

        public override string ToString()
        {
            return String.Format("{0}, {1}, {2}: {3}", xThickness, yWidth, zWidth, material.dbId);
        }
    }

    /// <summary>
    /// Orders by layer number first and posInLayer second; 0 only for entries with the same number
    /// and position.
    /// </summary>
    public class SortEConstructionLayer : IComparer<EConstructionLayer>
    {

        /// <param name="layerX">
        ///     Erste EConstructionLayer
        /// </param>
        /// <param name="layerY">
        ///     Zweite EConstructionLayer
        /// </param>
        /// <returns>
        /// </returns>
        public int Compare(EConstructionLayer layerX, EConstructionLayer layerY)
        {
            //return -1 => x before y
            //return 1 => x behind y (y before x)
            //return 0 => keep

            if (layerX.layerNo > layerY.layerNo) {
                return 1;
            }
            else if (layerX.layerNo < layerY.layerNo) {
                return -1;
            }

            if (layerX.posInLayer > layerY.posInLayer) {
                return 1;
            }
            else if (layerX.posInLayer < layerY.posInLayer) {
                return -1;
            }
            return 0;
        }
    }
    #endregion

    /// <summary>
    ///     Zusätzliche Daten zu Konstruktionen, zugeordnet über die Datenbank-Id.
    /// </summary>
    [Serializable]
    public class AdditionalData {
        /// <summary>
        /// The entries are serialized. The lookup is rebuilt from them and is not serialized.
        /// </summary>
        private           List<AdditionalDataEntry>   entries    = [];
        [NonSerialized] private Dictionary<int, AdditionalDataEntry> entryDict = [];

        /// <summary>
        /// Deserialization leaves the lookup empty, and Init must run before GetEntry finds
        /// anything.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedAdditionalData(StreamingContext context) {
            entryDict = [];
        }

        /// <summary>
        ///     Initialisiert die Zuordnungsliste.
        /// </summary>
        public void Init() {
            // Uses the indexer, so duplicate ids do not throw and the last entry wins.
            foreach (AdditionalDataEntry e in entries) {
                entryDict[e.dbId] = e;
            }
        }

        public AdditionalDataEntry GetEntry(int dbId) {
            // Returns null for an unknown id, or for any id before Init has run after loading.
            return entryDict.ContainsKey(dbId) ? entryDict[dbId] : null;
        }

        public AdditionalDataEntry AddEntry(int dbId) {
            AdditionalDataEntry entry = new AdditionalDataEntry(dbId);
            entries.Add(entry);
            // Dictionary.Add throws on a duplicate id, but only after the entry was already added
            // to the entries list.
            entryDict.Add(dbId, entry);
            return entry;
        }
    }

    [Serializable]
    public class AdditionalDataEntry {
        /// <summary>
        /// Fixed at construction, because the lookup is keyed by it.
        /// </summary>
        public readonly          int    dbId;
        public           bool   strongAbsorbent;
        public           bool   withVapourAbsorber;
        public           int    innermostLayerNo                    = 0;
        public           string commentWTAAbsorbent;
        public           bool   requirementWTABasic1             = false;
        public           bool   requirementWTABasic1IsChecked    = false;
        public           string requirementWTABasic1Comment;
        public           bool   requirementWTABasic2             = false;
        public           bool   requirementWTABasic2IsChecked    = false;
        public           string requirementWTABasic2Comment;
        public           bool   requirementWTABasic3             = false;
        public           bool   requirementWTABasic3IsChecked    = false;
        public           string requirementWTABasic3Comment;
        public           bool   requirementWTAExtended1          = false;
        public           bool   requirementWTAExtended1IsChecked = false;
        public           string requirementWTAExtended1Comment;
        public           bool   requirementWTAExtended2          = false;
        public           bool   requirementWTAExtended2IsChecked = false;
        public           string requirementWTAExtended2Comment;
        public           bool   requirementWTAExtended3          = false;
        public           bool   requirementWTAExtended3IsChecked = false;
        public           string requirementWTAExtended3Comment;
        public string commentWTAEvaluation;

        public AdditionalDataEntry(int dbId) {
            this.dbId = dbId;
        }
    }
}
