/*
 * Runs the Glaser condensation calculation for a layered construction, draws its diagram and
 * writes a German evaluation text. DrawFeuchteschutz drives the whole process. It validates the
 * GlaserData and turns the construction into GLayerLists with one diffusion factor mu per layer.
 * GCurves.Calculate then builds temperature, saturation and vapour pressure curves over the sd
 * axis, picks the contact case and computes condensate, evaporation and drying reserve. Curves are
 * built over s (thickness times mu) and mapped back to real thickness through x_of_s for display.
 * The static pens, the brush and the temperature legend are shared by all calls and rebuilt when
 * GlaserSettings change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;

namespace ZENTEFEN.Database
{
  /// <summary>
  /// Holds no state except the cached drawing objects and the temperature legend, which every call
  /// to DrawFeuchteschutz reuses.
  /// </summary>
  public static class Glaser
  {
    #region static und readonly-Felder

    #region Color

    /// <summary>
    /// Legendeneintrag für den Temperaturverlauf.
    /// </summary>
    private static DrawingPanel.Legend legendTempCurve;

    /// <summary>
    /// Pen für rote Flächen (Tauwasser).
    /// </summary>
    private static Pen penRed;

    /// <summary>
    /// Pen für rote Flächen (Tauwasser).
    /// </summary>
    private static Pen penRed1;

    /// <summary>
    /// Pen für grüne Flächen (Sättigungsdampfdruck).
    /// </summary>
    private static Pen penGreen;

    /// <summary>
    /// Pen für blaue Flächen (Dampfdruck).
    /// </summary>
    private static Pen penBlue;

    /// <summary>
    /// Pinsel für die Schraffur der Tauwasserbereiche.
    /// </summary>
    private static HatchBrush hatchBrushFeuchteschutz =
      new HatchBrush(HatchStyle.DarkUpwardDiagonal,
        GlaserSettings.colorTauwasserausfall, Color.Empty);

    /// <summary>
    /// Pen für den Temperaturverlauf.
    /// </summary>
    private static Pen penTemp;

    /// <summary>
    /// Pen für die Schichtgrenzen.
    /// </summary>
    private static Pen penMarker;

    #endregion

    #region layerId

    /// <summary>
    /// Keys of the five DrawingPanel layers; InitDrawingPanel creates them and DrawFeuchteschutz
    /// clears, fills and shows or hides them by these names.
    /// </summary>
    internal const string layerId_pCurve = "layerId_pCurve";
    internal const string layerId_pSCurve = "layerId_pSCurve";
    internal const string layerId_Layers = "layerId_Layers";
    internal const string layerId_Marker = "layerId_Marker";
    internal const string layerId_TempCurve = "layerId_TempCurve";

    #endregion

    #endregion

    #region Hilfsdatenstrukturen

    /// <summary>
    /// <para>Abbildung der Schichten auf einer eindimensionalen Achse (x-Achse). Die Schichtdicken
    /// werden hierbei aufsummiert (jeweils mit entsprechendem Faktor multipliziert).
    /// Damit ist die eindeutige Zuordnung von x-Koordinaten zu Schichten möglich.
    /// Die Schichtdicken werden mit einem Faktor gewichtet (Wasserdampfdiffusions-Äquivalenzgröße, sd-Wert).
    /// </para>
    /// <para>Die zugehörige Funktion x_of_s ist monoton wachsend (bijektiv) und liefert für einen 
    /// sd-Wert (in Metern) die zugehörige Stelle auf der x-Achse. </para>
    /// </summary>
    public class GLayer
    {
      /// <summary>
      /// <para>Der Zahlenwert für den Faktor, den man mit der realen Dicke der Schicht
      /// multipliziert um die reale Position in der Schicht zu berechnen.</para>
      /// <para>Da das Modul bijektiv ist, kann man auch den Faktor umdeuten, so dass sich
      /// k = 1/m ergibt (Kehrwert von mu), d.h. man kann mu entsprechende Schicht auch
      /// in die entsprechenden Formeln einsetzen.</para>
      /// </summary>
      public double mu;

      /// <summary>
      /// The construction layer this entry describes; its thickness is the real extent, and
      /// thickness times mu is its extent on the sd axis.
      /// </summary>
      public EConstructionLayer layer;
    }

    /// <summary>
    /// <para>Abbildung der Schichten auf einer eindimensionalen Achse (x-Achse). </para>
    /// </summary>
    public class GLayerList
    {
      /// <summary>
      /// <para>Schichten, sortiert nach Schichtnummer.</para>
      /// </summary>
      public SortedList<int, GLayer> layerList;

      public GLayerList()
      {
        layerList = new SortedList<int, GLayer>();
      }

      /// <summary>
      /// Keys the entry by layerNo, so a second layer with the same number replaces the first. mu
      /// stays 0 until the caller sets it.
      /// </summary>
      public void AddLayer(EConstructionLayer layer)
      {
        GLayer gLayer = new GLayer();
        gLayer.layer = layer;
        layerList[layer.layerNo] = gLayer;
      }

      /// <summary>
      /// Total thermal resistance: Rsi plus Rse plus each material's resistance at its thickness,
      /// summed in layer-number order. CreateTemperatureCurveS divides the temperature difference
      /// by this sum to get the heat flux.
      /// </summary>
      internal double CalculateRValue(double Rsi, 
                                      double Rse, HeatFluxDirection heatFluxDirection)
      {
        double r = Rsi + Rse;
        for (int curLayer = 0; curLayer < layerList.Count; curLayer++)
          r += layerList.Values[curLayer].layer.material.GetRValue(
            layerList.Values[curLayer].layer.thickness, heatFluxDirection);
        return r;
      }

      /// <summary>
      /// Sums the real thicknesses; DrawFeuchteschutz uses it as the x range when the abscissa
      /// shows real position.
      /// </summary>
      internal double GetTotalThickness()
      {
        double thickness = 0.0;
        for (int curLayer = 0; curLayer < layerList.Count; curLayer++)
          thickness += layerList.Values[curLayer].layer.thickness;
        return thickness;
      }

      /// <summary>
      /// Sums thickness times mu, i.e. the length of the sd axis. Layers whose mu is still 0 add
      /// nothing.
      /// </summary>
      internal double GetTotalSThickness()
      {
        double sThickness = 0.0;
        for (int curLayer = 0; curLayer < layerList.Count; curLayer++)
          sThickness += layerList.Values[curLayer].layer.thickness *
                        layerList.Values[curLayer].mu;
        return sThickness;
      }

      /// <summary>
      /// Ermittelt die Schichten, die an der Position <paramref name="x"/> anfangen oder
      /// aufhören. An der Position <paramref name="x"/> können demnach 1 oder 2
      /// Schichten liegen. Gibt es 2 Schichten, wird die äußere Schicht zuerst angegeben.
      /// </summary>
      /// <param name="x"></param>
      /// <returns></returns>
      internal List<int> GetLayerFromX(double x)
      {
        // Walks the layers in key order using real thicknesses, not sd values, so x must be a real
        // position such as x_of_s returns. Key 0 marks the inner or outer surface. Example with
        // layer 1 of 100 and layer 2 of 50: x = 0 gives [0, 1], x = 30 gives [1], x = 100 gives
        // [1, 2], x = 150 gives [2, 0], and x = 200 gives [0].
        var layers = new List<int>();

        double curStartX = 0.0;
        int lastLayer = 0;
        foreach (int curLayer in layerList.Keys)
        {
          GLayer gLayer = layerList[curLayer];
          // Exact floating-point equality. A point only hits a boundary when x equals the running
          // sum of thicknesses bit for bit; otherwise it falls inside one layer.
          if (x == curStartX)
          {
            layers.Add(lastLayer);
            layers.Add(curLayer);
            return layers;
          }
          // Both ends are open, so a value exactly on a boundary is handled by the equality test
          // of the next iteration.
          if (x > curStartX && x < curStartX + gLayer.layer.thickness)
          {
            layers.Add(curLayer);
            return layers;
          }
          curStartX += gLayer.layer.thickness;
          lastLayer = curLayer;
        }
        // Der letzte Punkt fehlt in der vorherigen Schleife.
        if (x == curStartX)
        {
          // The boundary after the last layer pairs the last key with 0, the outer surface.
          layers.Add(lastLayer);
          layers.Add(0);
        }
        // A position before 0 or beyond the total thickness matches nothing and yields the single
        // entry 0.
        if (layers.Count == 0)
        {
          layers.Add(0);
        }
        return layers;
      }

    }

    #endregion

    #region Berechnung Glaser

    /// <summary>
    /// Holds every curve and result of one Glaser run. Construct it, assign gLayerList, optionally
    /// call SetRse, then call Calculate; the public curves and masses are read afterwards. Curves
    /// ending in _s use the sd axis; p, pS and tempTau use the real thickness axis.
    /// </summary>
    public class GCurves
    {
      #region Felder

      /// <summary>
      /// Glaser-Daten, als deren Erweiterung diese Klasse gesehen werden kann.
      /// </summary>
      private GlaserData glaserData;

      /// <summary>
      /// Must be assigned before Calculate, because the constructor leaves it null and every curve
      /// builder reads it.
      /// </summary>
      internal GLayerList gLayerList;

      /// <summary>
      /// Kurve mit Sättigungsdampfdruck-Funktionswerten über der Position in der Konstruktion. 
      /// </summary>
      public NodeFunction pS_s;

      /// <summary>
      /// Dampfdruck im Bauteil.
      /// Zusammensetzung von 2 Geraden.
      /// </summary>
      public NodeFunction p_s;

      /// <summary>
      /// Kurve mit Sättigungsdampfdruck-Funktionswerten über der Position in der Konstruktion.
      /// Ausgedrückt über "absolute Länge".
      /// </summary>
      public NodeFunction pS;

      /// <summary>
      /// Dampfdruck im Bauteil.
      /// Zusammensetzung von 2 Geraden.
      /// Ausgedrückt über sd-Wert.
      /// </summary>
      public NodeFunction p;

      /// <summary>
      /// Temperature of the condensation period over real thickness, derived from curveTT.
      /// </summary>
      public NodeFunction tempTau;

      /// <summary>
      /// Set by DrawFeuchteschutz when the calculation list stops at a strongly ventilated air
      /// layer. In that case the outer surface resistance is overridden through SetRse.
      /// </summary>
      internal bool containsSWAirLayer;

      /// <summary>
      /// Filled by DetermineGlaserCase with the start of each run of sd positions where vapour
      /// pressure equals saturation pressure. The value is null for a single touching point and the
      /// boxed end position for a range.
      /// </summary>
      public SortedList<double, object> tangentPoints;

      /// <summary>
      /// Condensate mass of the condensation period and evaporation mass of the evaporation period;
      /// both are 0 in case a and in the undefined case.
      /// </summary>
      public double m_T;
      public double m_V;

      /// <summary>
      /// Parts of the drying reserve, computed only in case a with WithDryingReserve. The
      /// condensation part is negated, so a net outward flow gives a positive value.
      /// </summary>
      public double m_T_dryingReserve;
      public double m_V_dryingReserve;

      /// <summary>
      /// Set only by CalculateCondensate2014_2018: 0 without WithDryingReserve, otherwise m_V minus
      /// m_T, or the case-a sum of the two drying reserve parts.
      /// </summary>
      public double dryingReserve;
      /// <summary>
      /// True only when x_of_s has fewer than three points, i.e. fewer than two layers, in case a.
      /// </summary>
      public bool dryingReserve_could_not_be_calculated;
      #endregion
      
      /// <summary>
      /// Maps an sd position to a real position; its keys are the sd values at the layer
      /// boundaries.
      /// </summary>
      public NodeFunction x_of_s;
      /// <summary>
      /// Temperature of the condensation period over the sd axis, reused for the saturation values
      /// and for display.
      /// </summary>
      public NodeFunction curveTT;
      #region Konstanten

      /// <summary>
      /// Upper limit on sampled saturation points; when the initial sampling exceeds it, Calculate
      /// stops before any vapour curve or mass is computed.
      /// </summary>
      private const int maxPoints = 5000;

      #endregion

      /// <summary>
      /// Only stores the data; no curve exists until gLayerList is set and Calculate runs.
      /// </summary>
      public GCurves(GlaserData data)
      {
        if (data == null)
          throw new ArgumentNullException("data");
        glaserData = data;
      }

      #region Eigenschaften

      /// <summary>
      /// Gibt die Glaser-Daten an.
      /// </summary>
      public GlaserData GlaserData
      {
        get { return glaserData; }
      }

      /// <summary>
      /// A negative value means no override, so Rse falls back to GlaserData.Rse; SetRse with any
      /// value of 0 or more replaces it.
      /// </summary>
      private double rse = -1;

      private double Rse
      {
        get { return rse >= 0 ? rse : glaserData.Rse; }
      }

      /// <summary>
      /// Setzt den Rse-Wert (Wärmeübergangswiderstand der Aussenoberfläche).
      /// Gültig (nur für diese Instanz der Glasergleichung) auch nur, wenn
      /// eine Luftschicht mit starker Ventilation vorhanden ist, denn
      /// dann ersetzt der Rse-Wert den Rsi-Wert.
      /// </summary>
      /// <param name="R_se"></param>
      public void SetRse(double R_se)
      {
        rse = R_se;
      }
      #endregion

      #region Berechnungsmethoden

      /// <summary>
      /// Samples saturation pressure over the sd axis with sStepsPerLayer points per layer. Rse is
      /// used here, so an override from SetRse shifts the temperatures.
      /// </summary>
      public void Create_pS_sStep(int sStepsPerLayer)
      {
        pS_s = CreateSaturationVaporCurveS2(gLayerList, glaserData.Theta_iT,
          glaserData.Theta_eT, glaserData.Rsi, Rse, sStepsPerLayer, glaserData.GlaserNorm);
      }

      /// <summary>
      /// Needs pS_s from Create_pS_sStep, since the vapour line is clipped to that curve and bends
      /// onto it where they touch.
      /// </summary>
      public void Create_p()
      {
        p_s = CreateTangentVaporCurveS(pS_s, gLayerList, glaserData.Theta_iT,
          glaserData.Theta_eT, glaserData.Phi_iT, glaserData.Phi_eT, glaserData.GlaserNorm);
      }

      /// <summary>
      /// Builds x_of_s and the temperature curve, samples the saturation curve, and refines it near
      /// the contact edges. It then hands over to the norm-specific condensate method, which also
      /// sets the case and the real-axis curves.
      /// </summary>
      public void Calculate(int sSteps)
      {
        x_of_s = Glaser.x_of_s(gLayerList);

        NodeFunction TempCurveS =
          CreateTemperatureCurveS(gLayerList, glaserData.Theta_iT,
            glaserData.Theta_eT, glaserData.Rsi, Rse);

        Create_pS_sStep(sSteps);
        // Leaves p_s, p, pS, tempTau and all masses unset, so callers see null curves and zero
        // masses.
        if (pS_s.points.Count > maxPoints)
          return;

        #region Feinheit verbessern

        // Refines the saturation curve where the vapour line starts or stops touching it. Each
        // pass rebuilds p_s, inserts a midpoint between neighbouring keys wherever the difference
        // switches between positive and zero, and repeats until half the key spacing there is at
        // most eps. Example: keys 100 and 120 with differences 5 and 0 get a point at 110 and give
        // maxDiff 10; later passes narrow that gap.
        double maxDiff = Double.PositiveInfinity;
        double eps = 0.1;
        double keyDistanceWithoutStep = Double.NegativeInfinity;
        while (maxDiff > eps)
        {
          Create_p();
          double last = Double.NegativeInfinity;
          // Difference at the first position of the vapour line; the first key visited only
          // records its position, so this value takes part in the first comparison.
          double lastdiff = pS_s.GetValue(p_s.MinXValue) - p_s.GetValue(p_s.MinXValue);
          maxDiff = 0.0;

          List<double> keys = new List<double>();
          foreach (double key in pS_s.points.Keys)
          {
            // Later passes start at the first key inserted in the previous pass, so already
            // settled regions before it are not checked again.
            if (key < keyDistanceWithoutStep)
              continue;

            if (last > Double.NegativeInfinity)
            {
              double val_tan = p_s.GetValue(key);
              double val_sat = pS_s.GetValue(key);
              double diff = val_sat - val_tan;
              // Only a switch between a gap and exact contact counts; a change between two
              // positive differences inserts nothing.
              if ((lastdiff > 0 && diff == 0)
                  || (diff > 0 && lastdiff == 0))
              {
                // The new point sits halfway between the two keys, and maxDiff records the half
                // distance, which halves with each pass.
                keys.Add((key + last) / 2);
                maxDiff = Math.Max(maxDiff, (key - last) / 2);
              }
              lastdiff = diff;
            }

            last = key;
          }
          // New points take the same temperature curve and norm formula as the initial sampling,
          // so the curve stays consistent.
          foreach (double key in keys)
            pS_s.AddPoint(key, SaturationVaporPressure(TempCurveS.GetValue(key), glaserData.GlaserNorm));
          // If no key is inserted, maxDiff stays 0 and the loop ends.
          if (keys.Count > 0)
            keyDistanceWithoutStep = keys[0];
        }
        #endregion

        // The 2014 and 2018 norms share one condensate method; any other norm uses the 2011
        // method.
        if (this.GlaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2014 || this.GlaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2018)
        {
          CalculateCondensate2014_2018();
        } else {
          CalculateCondensate2011();
        }
      }

      /// <summary>
      /// Gemäß der Bestimmung von Kennlinie und Tangente ist die Kondensatmasse über
      /// die zugehörige Fläche zu bestimmen. Besser gelingt das durch Integration: m_T = integral(t(s) - v(s), s, from, to)
      /// m_V = integral(v(x) - t(x), x, from, to)
      /// </summary>
      private void CalculateCondensate2011()
      {
        // sMin and sMax are the first and last sd position of the contact run. In case a and in
        // the undefined case they remain double.MaxValue and double.MinValue and are not used.
        double sMin, sMax;

        var curGlaserCase = DetermineGlaserCase(out sMin, out sMax);
        glaserData.glaserCase = curGlaserCase;

        curveTT =
          CreateTemperatureCurveS(gLayerList, glaserData.Theta_iT,
                                  glaserData.Theta_eT, glaserData.Rsi, Rse);
        // Temperature curve of the evaporation period; for a roof it uses Theta_eVS and no outer
        // surface resistance.
        NodeFunction curveVS = CreateTemperatureCurveS(gLayerList, glaserData.Theta_iV,
                           glaserData.Roof ? glaserData.Theta_eVS :
                           glaserData.Theta_eV,
                           glaserData.Rsi, glaserData.Roof ? 0 : Rse);

        if (curGlaserCase == GlaserCases.b ||
            curGlaserCase == GlaserCases.d)
        {
          // Case b or d: one contact run, divided into an inner section up to sMin and an outer
          // section from sMax. Each section length is scaled by 1.5 before the pressure
          // differences are divided by it.
          double sMinT = sMin * 1.5;
          double sMaxT = (p_s.MaxXValue - sMax) * 1.5;
          double sMinV = sMinT;
          double sMaxV = sMaxT;

          // All pressures here use the 2001 formula, because this method is reached only for norms
          // other than 2014 and 2018.
          double p_iV =
            SaturationVaporPressure(glaserData.Theta_iV,
              GlaserNorm.DIN_4108_3_2001) * glaserData.Phi_iV;
          double p_eV =
            SaturationVaporPressure(glaserData.Roof ? glaserData.Theta_eVS : glaserData.Theta_eV, GlaserNorm.DIN_4108_3_2001) *
            glaserData.Phi_eV;

          double p_iT =
            SaturationVaporPressure(glaserData.Theta_iT, GlaserNorm.DIN_4108_3_2001) * glaserData.Phi_iT;
          double p_eT =
            SaturationVaporPressure(glaserData.Theta_eT,GlaserNorm.DIN_4108_3_2001) *
            glaserData.Phi_eT;

          double pS_tMin = SaturationVaporPressure(curveTT.GetValue(sMin), GlaserNorm.DIN_4108_3_2001);
          double pS_vMin = SaturationVaporPressure(curveVS.GetValue(sMin), GlaserNorm.DIN_4108_3_2001);

          double pS_tMax = SaturationVaporPressure(curveTT.GetValue(sMax), GlaserNorm.DIN_4108_3_2001);
          double pS_vMax = SaturationVaporPressure(curveVS.GetValue(sMax), GlaserNorm.DIN_4108_3_2001);

          // Evaporation terms: saturation pressure at the contact edges of the evaporation period
          // minus the inner or outer vapour pressure, each divided by its section length.
          double vMin = (pS_vMin - p_iV) / sMinT;
          double tMax = (pS_tMax - p_eT) / sMaxT;

          // Condensation terms: tMin is the flow from the inside towards the contact run, tMax the
          // flow from the run to the outside.
          double tMin = -(pS_tMin - p_iT) / sMinV;
          double vMax = (pS_vMax - p_eV) / sMaxV;

          // Condensate is inflow minus outflow times T_T; evaporation is the sum of both outward
          // terms times T_V.
          m_T = glaserData.T_T * (tMin - tMax);
          m_V = glaserData.T_V * (vMin + vMax);
        }
        else if (curGlaserCase == GlaserCases.c)
        {
          // Case c: two separate contact points at sMin and sMax, giving three sections (inner,
          // between, outer). Each section length is scaled by 1.5.
          double sMinT = sMin*1.5;
          double sMaxT = (sMax - sMin)*1.5;
          double sMinV = (p_s.MaxXValue - sMax)*1.5;
          double sMaxV = sMinT;
          double sMinV2 = sMinV;

          double p_iV =
            SaturationVaporPressure(glaserData.Theta_iV, GlaserNorm.DIN_4108_3_2001)*
            glaserData.Phi_iV;
          double p_eV =
            SaturationVaporPressure(glaserData.Roof ? glaserData.Theta_eVS : glaserData.Theta_eV, GlaserNorm.DIN_4108_3_2001)*
            glaserData.Phi_eV;

          double p_iT =
            SaturationVaporPressure(glaserData.Theta_iT, GlaserNorm.DIN_4108_3_2001)*glaserData.Phi_iT;
          double p_eT =
            SaturationVaporPressure(glaserData.Theta_eT, GlaserNorm.DIN_4108_3_2001)*
            glaserData.Phi_eT;

          double pS_tMin = SaturationVaporPressure(curveTT.GetValue(sMin), GlaserNorm.DIN_4108_3_2001);
          double pS_vMin = SaturationVaporPressure(curveVS.GetValue(sMin), GlaserNorm.DIN_4108_3_2001);

          double pS_tMax = SaturationVaporPressure(curveTT.GetValue(sMax), GlaserNorm.DIN_4108_3_2001);
          double pS_vMax = SaturationVaporPressure(curveVS.GetValue(sMax), GlaserNorm.DIN_4108_3_2001);

          double pS_vSMid = SaturationVaporPressure(curveVS.GetValue((sMin + sMax)/2),
                                                    GlaserNorm.DIN_4108_3_2001);
          double vMin = (pS_vMin - p_iV)/sMinT;
          double vMax = (pS_vMax - p_eV)/sMinV;

          double tMin = -(pS_tMin - p_iT)/sMaxV;
          
          double p_sMin = p_s.GetValue(sMin);
          var p_sMax = p_s.GetValue(sMax);
          // Flow between the two planes, taken from the vapour line values at sMin and sMax.
          double vMaxV2 = (p_sMin - p_sMax)/sMaxT;
          double tMinV2 = (pS_tMax - p_eT)/sMinV2;
          
          // The first plane collects inflow minus the flow to the second plane; the second
          // collects that flow minus its outflow. Their sum is m_T.
          m_T1 = glaserData.T_T * (tMin - vMaxV2);
          m_T2 = glaserData.T_T * (vMaxV2 - tMinV2);

          m_T = m_T1 + m_T2;

          // Each plane's condensate divided by its own evaporation term. The smaller ratio decides
          // which plane dries first: its term holds for that part of T_V, and the rest of T_V uses
          // an evaporation term through the mid-point pressure.
          double fac1 = m_T1/vMin;
          double fac2 = m_T2/vMax;

          if (fac1 < fac2)
            m_V = (fac1 * (vMin + vMax)
                   + (glaserData.T_V - fac1) * ((pS_vSMid - p_iV) / (sMinT + sMaxT) + vMax));
          else
            m_V = (fac2 * (vMin + vMax)
                   + (glaserData.T_V - fac2) * (vMin + (pS_vSMid - p_eV) / (sMinV + sMaxT)));
        }
        else
        {
          m_T = 0;
          m_V = 0;
        }

        // Rebuilt here so the real-axis curves match the final layer list; p, pS and tempTau are
        // what the non-sd diagram shows.
        x_of_s = Glaser.x_of_s(gLayerList);

        p = p_s.Shrink(x_of_s);
        pS = pS_s.Shrink(x_of_s);
        tempTau = curveTT.Shrink(x_of_s);
      }

      /// <summary>
      /// Gemäß der Bestimmung von Kennlinie und Tangente ist die Kondensatmasse über
      /// die zugehörige Fläche zu bestimmen. Besser gelingt das durch Integration: m_T = integral(t(s) - v(s), s, from, to)
      /// m_V = integral(v(x) - t(x), x, from, to)
      /// </summary>
      private void CalculateCondensate2014_2018()
      {
        #region Bestimmung der Tauwasser- und der Verdunstungsmasse

        double sMin, sMax;

        // Same classification as the 2011 method; it also fills tangentPoints, which
        // DrawFeuchteschutz reads for the markers.
        var curGlaserCase = DetermineGlaserCase(out sMin, out sMax);
        glaserData.glaserCase = curGlaserCase;

        curveTT =
          CreateTemperatureCurveS(gLayerList, glaserData.Theta_iT,
                                  glaserData.Theta_eT, glaserData.Rsi, Rse);

        if (curGlaserCase == GlaserCases.b ||
            curGlaserCase == GlaserCases.d)
        {
          // eq. (7) aus DIN 4108-3:2016-11-26[1], Abschnitt 5.2.3, Punkt j) und l)
          double p_iT = SaturationVaporPressure(glaserData.Theta_iT, GlaserNorm.DIN_4108_3_2014) * glaserData.Phi_iT;
          double p_eT = SaturationVaporPressure(glaserData.Theta_eT, GlaserNorm.DIN_4108_3_2014) * glaserData.Phi_eT;

          double phi_i = glaserData.P_iV;
          double phi_e = glaserData.P_eV;

          double pS_i = SaturationVaporPressure(curveTT.GetValue(sMin), GlaserNorm.DIN_4108_3_2014);
          double pS_e = SaturationVaporPressure(curveTT.GetValue(sMax), GlaserNorm.DIN_4108_3_2014);

          // Flow in minus flow out across the contact run, scaled by 0.720. Example: 0.720 *
          // ((1200 - 600) / 2 - (600 - 300) / 3) = 0.720 * (300 - 100) = 144, which T_T then
          // multiplies.
          double m_T_2 = 0.720 * ((p_iT - pS_i) / sMin - (pS_e - p_eT) / (p_s.MaxXValue - sMax));

          m_T = glaserData.T_T * m_T_2;

          // Sonderfall auch in DIN 4108-3:2016-11-26[1], dort aber nicht genauer in Text beschrieben.
          double phi_mid = glaserData.P_cV;  // innere Knoten an der Minimumsstelle
          double s_mid = (sMin + sMax) / 2;

          // Evaporation from the centre of the contact run, using P_cV there and P_iV and P_eV at
          // the surfaces, to both sides.
          double m_V_2 = 0.720 * ((phi_mid - phi_i) / (s_mid) + (phi_mid - phi_e) / (p_s.MaxXValue - s_mid) );

          m_V = glaserData.T_V * m_V_2;
        }
        else if (curGlaserCase == GlaserCases.c)
        { 
          // Bestimmt über die Schnittwerte aus pS_s.GetValue(s) und p_s.GetValue(s);
          double p_iT = SaturationVaporPressure(glaserData.Theta_iT, GlaserNorm.DIN_4108_3_2014) * glaserData.Phi_iT;
          // For case c the surface vapour pressures feed the condensation terms of both planes
          // below.
          double p_eT = SaturationVaporPressure(glaserData.Theta_eT, GlaserNorm.DIN_4108_3_2014) * glaserData.Phi_eT;

          double pS1 = SaturationVaporPressure(curveTT.GetValue(sMin), GlaserNorm.DIN_4108_3_2014);
          double pS2 = SaturationVaporPressure(curveTT.GetValue(sMax), GlaserNorm.DIN_4108_3_2014);

          // DIN 4108-3:2016-11-26[1], Abschnitt 5.2.3, Punkt j) + l)

          double phi_i = p_iT;
          double phi_e = p_eT;
          double pS_1 = pS1;
          double pS_2 = pS2;

          double l_1 = sMin;
          double l_2 = sMax;
          double l_3 = p_s.MaxXValue;

          // The first plane's term is inflow minus flow between the planes, the second's is that
          // flow minus outflow; each is multiplied by T_T.
          double m_T_2_neginv3 = 0.72 * ((phi_i - pS_1)/l_1 - (pS_1 - pS_2)/(l_2 - l_1));
          double m_T_2_neginv3c = 0.72 * ((pS_1 - pS_2)/(l_2 - l_1) - (pS_2 - phi_e)/(l_3 - l_2));

          double m_T_2_a = m_T_2_neginv3 * glaserData.T_T;
          double m_T_2_b = m_T_2_neginv3c * glaserData.T_T;

          m_T1 = m_T_2_a;
          m_T2 = m_T_2_b;
          m_T = m_T_2_a + m_T_2_b;

          // DIN 4108-3:2016-11-26[1], Abschnitt 5.2.3, Punkt g) + h) + i)
          double phi_x2 = glaserData.P_cV;  // innere Knoten an der Minimumsstelle

          // The evaporation period reuses these variables with its own values; both plane
          // pressures become P_cV.
          phi_i = glaserData.P_iV;
          phi_e = glaserData.P_eV;
          pS_1 = phi_x2;
          pS_2 = phi_x2;

          double m_V_i = 0.72 * (phi_x2 - phi_i) / (l_1);
          double m_V_ne = 0.72 * (phi_x2 - phi_e) / (l_3 - l_2);

          double T_V = glaserData.T_V;

          // Ratio of each plane's condensate to its evaporation rate, capped at T_V so the period
          // split below never exceeds the evaporation period.
          double f_i_2 = m_T_2_a / m_V_i;
          double f_ne_2 = m_T_2_b / m_V_ne;

          if (f_i_2 > T_V)
            f_i_2 = T_V;
          if (f_ne_2 > T_V)
            f_ne_2 = T_V;

          // The plane with the smaller ratio dries first. It evaporates only for that time; the
          // other plane evaporates at its own rate for that time and then at a raised rate, with
          // an extra term across the dried plane, for the rest of T_V.
          if (f_i_2 < f_ne_2)
          {
            m_V1 =    m_V_i * f_i_2;
            m_V2 =    m_V_ne * f_i_2 + (0.72 * ((pS_2 - phi_i) / l_2) + m_V_ne) * (T_V - f_i_2);
          }
          else
          {
            m_V2 =    m_V_ne * f_ne_2;
            m_V1 =    m_V_i * f_ne_2 + (m_V_i + 0.72 * ((pS_1 - phi_e) / (l_3 - l_1))) * (T_V - f_ne_2);
          }

          m_V = m_V1 + m_V2;
        }
        else // case a oder undefiniert
        {
          m_T = 0;
          m_V = 0;
        }
        #endregion


        #region Berechnung der Trocknungsreserve

        // Siehe DIN 4108-3:2016-11-26 oder DIN 4108-3:2014-11]

        if (this.GlaserData.WithDryingReserve)
        {
          // Reset on each run; set again below only when the layer count is too small.
          dryingReserve_could_not_be_calculated = false;

          // Without condensation, the position where saturation comes closest to the vapour
          // pressure acts as a virtual condensation plane for the drying reserve.
          if (curGlaserCase == GlaserCases.a)
          {
            // Bestimme das Kondensatfenster.
            var d = new List<double>();
            // Any real gap below this starting value replaces it at the first sampled point inside
            // the limits.
            double minDiff = 1e9;  // Minimaler Abstand zum Sättigungsdampfdruck wird gesucht.

            var pKeys = x_of_s.points.Keys;

            if (x_of_s.points.Count >= 3)  // Es gibt immer die Schichtdicken 0 und die Gesamtkonstruktionsdicke; d.h. x_of_s hat mindestens 2 Punkte. Wenn man die Schichtdicke 0 vergisst, dann hat die Funktion nur einen Punkt und das Programm stürzt ab.
            {
              // Einschränkung der Auswertung auf den inneren Bereich (-> siehe DIN 4108-3:2016-11-26[1], Abschnitt 5.2.6).
              double aLimit = pKeys[1];
              // Together with aLimit, which is the sd position at the end of the first layer, this
              // bounds the search to sd values from the end of the first layer to the start of the
              // last one. Example: boundaries 0, 500, 2500, 2600 give the range 500 to 2500.
              double bLimit = pKeys[pKeys.Count - 2];

              foreach (var thisPoint in pS_s.points)
              {
                double s = thisPoint.Key;
                if (s >= aLimit && s <= bLimit)
                {
                  double p_SD = thisPoint.Value;
                  double p_D = p_s.GetValue(s);

                  // Es gibt kein Tauwasser, dh. p_SD > p_D !: Nach DIN 4108-3:2016-11-26m[1], Abschnitt 5.2.2, Bild 3
                  System.Diagnostics.Debug.Assert(p_SD > p_D, "p_SD <= p_D; der Sättigungsdampfdruck ist kleiner oder gleich als der Dampfdruck im Bauteil, obwohl es keinen Tauwasserausfall gibt.");

                  // Collects every position with the smallest gap; the comparison is exact, so
                  // ties occur only for identical differences.
                  if (p_SD - p_D < minDiff)
                  {
                    minDiff = p_SD - p_D;
                    d.Clear();
                    d.Add(s);
                  }
                  else if (p_SD - p_D == minDiff)
                  {
                    d.Add(s);
                  }
                }

              }
            }
            else
            {
              dryingReserve_could_not_be_calculated = true;
            }

            // No positions are found when the list is too short or no sampled key lies inside the
            // limits; the reserve is then 0.
            if (d.Count > 0)
            {
              var minD = d.Min();
              var maxD = d.Max();
              // With several tied positions their span gives the condensation edges and its centre
              // the evaporation point; a single position serves for all three.
              var mid = d.Count > 1 ? (d.Min() + d.Max())/2 : d[0];

              // Wert direkt an Tauebene verwenden: siehe DIN 4108-3:2016-11-26[1], Abschnitt 5.2.2, Bild 3 und Abschnitt 5.2.3, Seite 7 oben rechts.

              double p_iT = SaturationVaporPressure(glaserData.Theta_iT, GlaserNorm.DIN_4108_3_2014) * glaserData.Phi_iT;
              double p_eT = SaturationVaporPressure(glaserData.Theta_eT, GlaserNorm.DIN_4108_3_2014) * glaserData.Phi_eT;

              double pS1 = SaturationVaporPressure(curveTT.GetValue(minD), GlaserNorm.DIN_4108_3_2014);
              double pS2 = SaturationVaporPressure(curveTT.GetValue(maxD), GlaserNorm.DIN_4108_3_2014);

              // Same formula as case b and d, applied at the virtual plane. Without condensation
              // the value is usually negative, and the sign flip below makes it a positive
              // potential.
              double m_T_2 = 0.720*((p_iT - pS1)/minD - (pS2 - p_eT)/(p_s.MaxXValue - maxD));

              m_T_dryingReserve = -glaserData.T_T*m_T_2;

              double phi_i = glaserData.P_iV;
              double phi_e = glaserData.P_eV;
              double phi_Mid = glaserData.P_cV;

              var m_V_2 = 0.720*((phi_Mid - phi_i)/mid + (phi_Mid - phi_e)/(p_s.MaxXValue - mid));

              m_V_dryingReserve = glaserData.T_V * m_V_2;


              // eq.(8) und (9) aus DIN 4108-3:2016-11-26[1], Abschnitt 5.2.3, Punkt k) und l)
              // m_T == 0. also muss die Norm zur Berechnung der Trocknungsreserve heranziehen
              // Durch einfaches Umstellen der eqs (7) und (8) ergibt sich:
              // ---> eq. (3b), Abschntt 5.2.2 für die Trocknungsreserve
              dryingReserve = m_T_dryingReserve + m_V_dryingReserve;
              }
            else
            {
              // In this branch the flag may still be false when the limits held no sampled key.
              dryingReserve = 0;
              m_T_dryingReserve = m_V_dryingReserve = 0;
            }
          }
          else
          {
            // eq.(8) und (9) aus DIN 4108-3:2016-11-26[1]
            dryingReserve = (m_V - m_T);
          }
        }
        else
        {
          dryingReserve = 0.0;
        }
        #endregion

        // Rebuilt after the calculation so p, pS and tempTau use the same sd-to-thickness mapping
        // as the markers.
        x_of_s = Glaser.x_of_s(gLayerList);

        p = p_s.Shrink(x_of_s);
        pS = pS_s.Shrink(x_of_s);
        tempTau = curveTT.Shrink(x_of_s);
      }

      private GlaserCases DetermineGlaserCase(out double sMin, out double sMax)
      {
        // Scans the vapour line nodes in order and records each run of exact equality with the
        // saturation curve. An entry is written only when an unequal node follows the run.
        tangentPoints = new SortedList<double, object>();
        bool inTangentArea = false;
        double start = 0.0;
        double end = 0.0;
        foreach (double key in p_s.points.Keys)
        {
          double value1 = p_s.points[key];
          double value2 = pS_s.GetValue(key);
          if (value1 == value2 && !inTangentArea)
          {
            start = end = key;
            inTangentArea = true;
          }
          else if (value1 == value2 && inTangentArea)
          {
            end = key;
          }
          else if (value1 != value2 && inTangentArea)
          {
            if (start == end)
              tangentPoints.Add(start, null);
            else
              tangentPoints.Add(start, end);
            inTangentArea = false;
          }
        }

        // Groups consecutive equal nodes again, this time as lists, so the number of runs and the
        // size of each can be counted.
        var l = new List<List<double>>();
        List<double> sublist = null;
        foreach (double key in p_s.points.Keys)
        {
          double value1 = p_s.points[key];
          double value2 = pS_s.GetValue(key);
          bool result = value1 == value2;
          if (result)
          {
            if (sublist == null)
            {
              sublist = new List<double>();
              l.Add(sublist);
            }
            sublist.Add(key);
          }
          else if (sublist != null)
          {
            sublist = null;
          }
        }
        // More than one contact run stays undefined and is treated like case a by the condensate
        // methods.
        GlaserCases glaserCase = GlaserCases.undefined;
        sMin = double.MaxValue;
        sMax = double.MinValue;
        if (l.Count == 0)
        { // nach 4108-3 gibt es 4 prinzipiell mögliche Fälle.
          glaserCase = GlaserCases.a;
        }
        else if (l.Count > 1)
        { // nach 4108-3 gibt es 4 prinzipiell mögliche Fälle.
          System.Diagnostics.Debug.Assert(false, "Dieser Fall ist nicht in der DIN enthalten.");
        }
        else
        {
          sublist = l[0];
          // One touching node is case b. Two nodes are case c when the vapour line at their
          // midpoint stays more than 0.1 % below saturation, otherwise case d. Three or more nodes
          // are always case d.
          if (sublist.Count == 1)
            glaserCase = GlaserCases.b;
          else if (sublist.Count == 2)
          {
            double test = (sublist[0]+sublist[1])/2;
            var v1 = p_s.GetValue(test);
            var v2 = pS_s.GetValue(test);
            if (v1 < v2*0.999)
              glaserCase = GlaserCases.c;
            else
              glaserCase = GlaserCases.d;
          }
          else
            glaserCase = GlaserCases.d;
          // The extremes of the single run become the contact edges used by the condensate
          // methods.
          foreach (double s in sublist)
          {
            if (sMin > s)
              sMin = s;
            if (sMax < s)
              sMax = s;
          }
        }
        return glaserCase;
      }

      /// <summary>
      /// a: no contact; b: one touching plane; c: two separate planes; d: a contact range;
      /// undefined: several runs.
      /// </summary>
      public enum GlaserCases
      {
        undefined,
        a,
        b,
        c,
        d
      }

      /// <summary>
      /// Per-plane condensate and evaporation masses; they are written only in case c and keep
      /// earlier values otherwise.
      /// </summary>
      public double m_T1;
      public double m_T2;
      public double m_V1;
      public double m_V2;
      #endregion
    }

    #endregion

    #region Hilfsmethoden

    /// <summary>
    /// Returns saturation vapour pressure in Pa. For 2014 and 2018 an exponential formula with
    /// separate constants above and below 0 °C is used, e.g. 20 °C gives about 2337 Pa and 0 °C
    /// gives 610.5 Pa.
    /// </summary>
    public static double SaturationVaporPressure(double temperature, GlaserNorm glaserNorm)
    {
      if (glaserNorm == GlaserNorm.DIN_4108_3_2014 || glaserNorm == GlaserNorm.DIN_4108_3_2018)
      {
        if (temperature >= 0)
          return 610.5*Math.Exp(17.269*temperature/(237.3 + temperature));
        else return 610.5*Math.Exp(21.875*temperature/(265.5 + temperature));
      }
      else
      {
        double a, b, c;
        // Every other norm uses the power law a·(b + 0.01·θ)^c with two constant sets and accepts
        // only −20 to 30 °C; outside that range it throws.
        if (temperature >= -20 && temperature <= 0)
        {
          a = 4.689;
          b = 1.486;
          c = 12.3;
        }
        else if (temperature > 0 && temperature <= 30)
        {
          a = 288.68;
          b = 1.098;
          c = 8.02;
        }
        else
        {
          throw new ArgumentOutOfRangeException("temperature",
            "Temperatur liegt außerhalb des erlaubten Bereiches [-20°C, 30°C]");
        }
        return a*Math.Pow(b + 0.01*temperature, c);
      }
    }

    /// <summary>
    /// Builds the steady-state temperature profile over the sd axis. Nodes sit at each layer
    /// boundary, so the line is linear inside a layer.
    /// </summary>
    public static NodeFunction CreateTemperatureCurveS(GLayerList gLayerList,
                                                       double theta_i, double theta_e,
                                                       double Rsi, double Rse)
    {
      // Heat flux density, always for horizontal heat flow. Example: 20 °C inside, −10 °C outside
      // and a total resistance of 3.0 give q = 10.
      double q = (theta_i - theta_e)/gLayerList.CalculateRValue(Rsi, Rse, HeatFluxDirection.Horizontal);
      
      NodeFunction tempCurve = new NodeFunction();
      double x = 0.0;
      // Inner surface temperature; with Rsi 0.13 and q 10 this is 20 − 1.3 = 18.7 °C. After the
      // last layer the value ends at θe + Rse·q.
      double y = theta_i - Rsi*q;
      tempCurve.AddPoint(x, y);
      for (int cur = 0; cur < gLayerList.layerList.Count; cur++)
      {
        x += gLayerList.layerList.Values[cur].layer.thickness * gLayerList.layerList.Values[cur].mu;
        y -= gLayerList.layerList.Values[cur].layer.material.GetRValue(
          gLayerList.layerList.Values[cur].layer.thickness, HeatFluxDirection.Horizontal) * q;
        tempCurve.AddPoint(x, y);
      }
      return tempCurve;
    }


    /// <summary>
    /// Samples saturation pressure at equal sd steps inside each layer and then makes sure every
    /// layer boundary and the end are nodes too.
    /// </summary>
    public static NodeFunction CreateSaturationVaporCurveS2(GLayerList gLayerList,
                                                            double theta_i, double theta_e,
                                                            double Rsi, double Rse, int sStepsPerLayer, GlaserNorm glaserNorm)
    {
      NodeFunction curveT = CreateTemperatureCurveS(gLayerList, theta_i, theta_e, Rsi, Rse);
      NodeFunction curve = new NodeFunction();
      double mustySum;
      double mustySum2 = 0.0;
      foreach (int curLayer in gLayerList.layerList.Keys)
      {
        GLayer gLayer = gLayerList.layerList[curLayer];

        mustySum = mustySum2;
        mustySum2 = mustySum + gLayer.layer.thickness*gLayer.mu;

        // A layer with zero thickness or mu has zero sd length and adds no samples, since the loop
        // condition fails at once.
        double step = gLayer.layer.thickness*gLayer.mu/sStepsPerLayer;
        for (double j = mustySum; j < mustySum2; j += step)
        {
          curve.AddPoint(j, SaturationVaporPressure(curveT.GetValue(j), glaserNorm));
        }
      }
      // The end of the sd axis is added explicitly because the loops stop before each layer's end.
      curve.AddPoint(mustySum2, SaturationVaporPressure(curveT.GetValue(mustySum2), glaserNorm));

      // Adds the boundary positions of the temperature curve that the step accumulation missed
      // through rounding.
      foreach (double s in curveT.points.Keys)
      {
        if (!curve.points.ContainsKey(s))
          curve.AddPoint(s, SaturationVaporPressure(curveT.GetValue(s), glaserNorm));
      }

      return curve;
    }

    /// <summary>
    /// Adaptive variant: the step at x grows with the square of curve(x) divided by 10, plus
    /// minSStep. Example: curve(x) = 100 gives a step of 100 + minSStep. Every node of curve is
    /// added as well.
    /// </summary>
    public static NodeFunction CreateSaturationVaporCurveS2(GLayerList gLayerList,
                                                            double theta_i, double theta_e,
                                                            double Rsi, double Rse,
                                                            NodeFunction curve, double minSStep, GlaserNorm glaserNorm)
    {
      NodeFunction curveT = CreateTemperatureCurveS(gLayerList, theta_i, theta_e, Rsi, Rse);
      NodeFunction curve2 = new NodeFunction();

      double firstX = curveT.points.Keys[0];
      double lastX = curveT.points.Keys[curveT.points.Count - 1];
      double usedEps = 1;
      double usedWurz = 1;
      {
        usedEps = 10;
        usedWurz = 2;
      }
      // minSStep keeps the step positive where curve(x) is 0, so the loop advances.
      for (double x = firstX; x < lastX;
           x += Math.Pow(Math.Abs(curve.GetValue(x) / usedEps), usedWurz) + minSStep)
      {
        curve2.AddPoint(x, SaturationVaporPressure(curveT.GetValue(x), glaserNorm));
      }
      curve2.AddPoint(lastX, SaturationVaporPressure(curveT.GetValue(lastX), glaserNorm));

      foreach (double s in curve.points.Keys)
      {
        if (!curve2.points.ContainsKey(s))
          curve2.AddPoint(s, SaturationVaporPressure(curveT.GetValue(s), glaserNorm));
      }

      return curve2;
    }

    /// <summary>
    /// Builds the vapour pressure line from the inside to the outside value. Wherever the straight
    /// line rises above the saturation curve, it is pulled down onto that curve node by node, which
    /// gives a chain of tangents.
    /// </summary>
    public static NodeFunction CreateTangentVaporCurveS(NodeFunction curvePS, GLayerList gLayerList,
                                                        double theta_i, double theta_e,
                                                        double phi_i, double phi_e, GlaserNorm glaserNorm)
    {
      double start = phi_i*SaturationVaporPressure(theta_i, glaserNorm);
      double end = phi_e*SaturationVaporPressure(theta_e, glaserNorm);
      double sTotal = gLayerList.GetTotalSThickness();
      // Surface values above saturation are limited to saturation, so the line can touch but never
      // start above the curve.
      if (start > curvePS.GetValue(0))
        start = curvePS.GetValue(0);
      if (end > curvePS.GetValue(sTotal))
        end = curvePS.GetValue(sTotal);

      NodeFunction addCurve = new NodeFunction();
      addCurve.AddPoint(0.0, start);
      addCurve.AddPoint(sTotal, end);

      // Candidate nodes are the saturation keys plus both ends, sorted, so the line can only bend
      // at these positions.
      List<double> keys = new List<double>();
      keys.AddRange(curvePS.points.Keys);
      if (!keys.Contains(0.0))
        keys.Add(0.0);
      if (!keys.Contains(sTotal))
        keys.Add(sTotal);
      keys.Sort();
      double x = 0.0;
      double last = x;

      int keysPos = 0;
      while (true)
      {
        // When NextIntersect reports no further crossing after last, the construction is finished.
        double newX = addCurve.NextIntersect(curvePS, last, keys);
        if (double.IsNaN(newX))
          break;

        // Moves keysPos to the first key greater than newX, or to the last key, so keys[keysPos −
        // 1] is at or before the crossing.
        while (keysPos >= keys.Count || keys[keysPos] > newX)
          keysPos--;
        while (keysPos < keys.Count - 1 && keys[keysPos] <= newX)
          keysPos++;

        System.Diagnostics.Debug.Assert(keys[keysPos - 1] <= newX);

        double curX = keys[keysPos];
        x = keys[keysPos - 1];
        last = x;

        while (true)
        {                    
          // Pins the line to saturation at curX, then tries the next key. If the line still lies
          // above saturation there, the pinned node is removed and the contact slides on until the
          // line from the node passes at or below the curve.
          addCurve.AddPoint(curX, curvePS.GetValue(curX));
          x = curX;
          if (keysPos < keys.Count - 1)
            curX = keys[++keysPos];
          else break;

          double vall = addCurve.GetValue(curX);
          double vall1 = curvePS.GetValue(curX);
          if (vall <= vall1)
            break;

          addCurve.points.Remove(x);

          if (keysPos == keys.Count)
            break;
        }

        // Stops once the contact has reached the last key; otherwise the search continues behind
        // the last fixed node.
        if (keysPos >= keys.Count - 1)
          break;
      }

      return addCurve;
    }

    /// <summary>
    /// Real position to sd position, one node per layer boundary; the inverse of x_of_s.
    /// </summary>
    public static NodeFunction s_of_x(GLayerList gLayerList)
    {
      NodeFunction curveX = new NodeFunction();
      curveX.AddPoint(0.0, 0.0);
      double x = 0.0;
      double sum = 0.0;
      foreach (GLayer gLayer in gLayerList.layerList.Values)
      {
        x += gLayer.layer.thickness;
        sum += gLayer.layer.thickness*gLayer.mu;
        curveX.AddPoint(x, sum);
      }
      return curveX;
    }

    /// <summary>
    /// sd position to real position, one node per layer boundary plus the origin, so n layers give
    /// n + 1 nodes.
    /// </summary>
    public static NodeFunction x_of_s(GLayerList gLayerList)
    {
      NodeFunction curveS = new NodeFunction();
      curveS.AddPoint(0.0, 0.0);
      double x = 0.0;
      double sum = 0.0;
      foreach (GLayer gLayer in gLayerList.layerList.Values)
      {
        // Writes mu = 1 back into the layer list for any layer with mu at or below 0, so later
        // sums over the same list see the corrected value.
        if (gLayer.mu <= 0)
          gLayer.mu = 1;
        x += gLayer.layer.thickness;
        sum += gLayer.layer.thickness * gLayer.mu;
        System.Diagnostics.Debug.Assert(gLayer.mu > 0, "µ ist nicht positiv");
        curveS.AddPoint(sum, x);
      }
      return curveS;
    }

    #region Erstellen der Layerliste
    /// <summary>
    /// Erstellt die GLayerList von einem EConstruction aus.
    /// </summary>
    /// <param name="eConstr"></param>
    /// <param name="stopAtSWAirLayer">
    /// Wenn in der eConstr eine Luftschicht mit strker Ventilation enthalten ist,
    /// ist diese für Glaser nicht von Interesse und stört die Berechnung.
    /// Wenn "stopAtSWAirLayer" gesetzt ist, wird nur der Bereich auf der 
    /// Innenseite zurückgegeben, falls eine Luftschicht vorhanden ist.
    /// </param>
    /// <returns></returns>
    public static GLayerList CreateGLayerListFromEConstructionX(
      EConstruction eConstr, bool stopAtSWAirLayer)
    {
      // Constructions flagged as border constructions are reported and yield null.
      if (eConstr.isBorderConstruction)
      {
        DBTools.Error("CreateTemperatureCurve");
        return null;
      }

      var gLayerList = new GLayerList();
      foreach (var layer in eConstr.layerList)
      {
        // A strongly ventilated air layer and everything after it are left out when
        // stopAtSWAirLayer is set.
        if (stopAtSWAirLayer && layer.material.isAirLayer &&
            layer.material.ventilation == AirLayerVentilation.Strong)
          break;
        gLayerList.AddLayer(layer);
      }
      int muNumber = 0;
      foreach (var gLayer in gLayerList.layerList.Values)
      {
        EConstructionLayer conLayer = gLayer.layer;
        EMaterial material = conLayer.material;
        if (material.isAirLayer)
        {
          if (eConstr.GlaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2014 || eConstr.GlaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2018)
          {
            // Under 2014 and 2018 an air layer gets mu·thickness = 10, in the units of sd_Wert_mm;
            // otherwise mu is 1.
            gLayer.mu = 10 / conLayer.thickness;
          }
          else
          {
            gLayer.mu = 1;
          }
        }
        else if (material.sd_gueltig)
        {
          // A valid sd value is turned into mu so that mu times thickness equals sd_Wert_mm.
          gLayer.mu = material.sd_Wert_mm / conLayer.thickness;
        }
        else
        {
          // The layer whose number equals the layer count gets mueMax, floored at 1e-8, the same
          // limit DrawFeuchteschutz checks; every other layer gets mueMin and is flagged with
          // UseMuMin.
          if (conLayer.layerNo == gLayerList.layerList.Count)
          {
            gLayer.mu = material.mueMax;
            if (gLayer.mu <= 0)
              gLayer.mu = 0.00000001;
          }
          else
          {
            gLayer.mu = material.mueMin;
            conLayer.UseMuMin = true;
          }
        }
        muNumber = Math.Max(muNumber, conLayer.layerNo);
      }
      // For more than one layer, the highest-numbered layer is raised to mu·thickness = 100 if its
      // product is smaller.
      if (gLayerList.layerList.ContainsKey(muNumber) &&
          gLayerList.layerList[muNumber].mu * gLayerList.layerList[muNumber].layer.thickness < 100 && muNumber > 1)
        gLayerList.layerList[muNumber].mu = 100 / gLayerList.layerList[muNumber].layer.thickness;
      // Each mu is finally replaced by EConstruction.GetMuValue, so the returned list carries
      // those values; the UseMuMin flags set above remain on the layers.
      foreach (var curr in gLayerList.layerList.Values)
      {
        curr.mu = EConstruction.GetMuValue(eConstr, curr.layer);
      }
      return gLayerList;
    }
    #endregion

    #region Zeichnen der Flächen

    #region Getter der Stifte

    /// <summary>
    /// Creates the pen lazily and rebuilds it when GlaserSettings change color or width; the other
    /// pen getters follow the same pattern.
    /// </summary>
    private static Pen PenRed
    {
      get
      {
        if (penRed == null || penRed.Color != GlaserSettings.colorTauwasserausfall ||
            penRed.Width != GlaserSettings.widthTauwasserausfall)
          penRed = new Pen(GlaserSettings.colorTauwasserausfall, GlaserSettings.widthTauwasserausfall);
        return penRed;
      }
    }

    private static Pen PenRed1
    {
      get
      {
        if (penRed1 == null || penRed1.Color != GlaserSettings.colorTauwasserausfall)
          penRed1 = new Pen(GlaserSettings.colorTauwasserausfall);
        return penRed1;
      }
    }

    /// <summary>
    /// Rebuilt only on a change of the foreground color; the background stays transparent.
    /// </summary>
    private static HatchBrush HatchBrushFeuchteschutz
    {
      get
      {
        if (hatchBrushFeuchteschutz == null || hatchBrushFeuchteschutz.ForegroundColor != GlaserSettings.colorTauwasserausfall)
          hatchBrushFeuchteschutz = new HatchBrush(HatchStyle.DarkUpwardDiagonal,
            GlaserSettings.colorTauwasserausfall, Color.Empty);
        return hatchBrushFeuchteschutz;
      }
    }

    private static Pen PenGreen
    {
      get
      {
        if (penGreen == null || penGreen.Color != GlaserSettings.colorSaettigungsdampfdruck ||
            penGreen.Width != GlaserSettings.widthSaettigungsdampfdruck)
          penGreen = new Pen(GlaserSettings.colorSaettigungsdampfdruck, GlaserSettings.widthSaettigungsdampfdruck);
        return penGreen;
      }
    }

    private static Pen PenBlue
    {
      get
      {
        if (penBlue == null || penBlue.Color != GlaserSettings.colorDampfdruck ||
              penBlue.Width != GlaserSettings.widthDampfdruck)
          penBlue = new Pen(GlaserSettings.colorDampfdruck, GlaserSettings.widthDampfdruck);
        return penBlue;
      }
    }

    private static Pen PenTemp
    {
      get
      {
        if (penTemp == null || penTemp.Color != GlaserSettings.colorTemperatur ||
              penTemp.Width != GlaserSettings.widthTemperatur)
          penTemp = new Pen(GlaserSettings.colorTemperatur, GlaserSettings.widthTemperatur);
        return penTemp;
      }
    }

    private static Pen PenMarker
    {
      get
      {
        if (penMarker == null || penMarker.Color != GlaserSettings.colorMarker ||
              penMarker.Width != GlaserSettings.widthMarker)
          penMarker = new Pen(GlaserSettings.colorMarker, GlaserSettings.widthMarker);
        return penMarker;
      }
    }
    #endregion

    #region Eigene DrawingPanel initialisieren

    /// <summary>
    /// Registers the five named layers; only the temperature layer gets true as the second
    /// argument.
    /// </summary>
    public static void InitDrawingPanel(DrawingPanel drawingPanel)
    {
      drawingPanel.AddNewLayer(layerId_pCurve, false);
      drawingPanel.AddNewLayer(layerId_pSCurve, false);
      drawingPanel.AddNewLayer(layerId_Layers, false);
      drawingPanel.AddNewLayer(layerId_Marker, false);
      drawingPanel.AddNewLayer(layerId_TempCurve, true);
    }

    #endregion
    /// <summary>
    /// Löscht den Inhalt des DrawingPanel, zeichnet das Feuchteschutz-Diagramm und erstellt die Auswertung.
    /// </summary>
    public static void DrawFeuchteschutz(DrawingPanel drawingPanel, GlaserData glaserData)
    {
      // A null panel is replaced by a local one, so the caller sees only the results written into
      // glaserData.
      if (drawingPanel == null)
        drawingPanel = new DrawingPanel();
      InitDrawingPanel(drawingPanel);
      drawingPanel.ShowEmptyPanel = false;
      drawingPanel.PaintCoordinateSystemOnTop = true;
      glaserData.Result = GlaserResultTypes.unbekannt;
      // Auswertung der Eingabe
      if (glaserData.construction.isBorderConstruction)
      {
        drawingPanel.ShowEmptyPanel = true;
        glaserData.Result = GlaserResultTypes.FehlerGefachkonstruktion;
        return;
      }
      if (glaserData.construction.layerList.Count == 0)
      {
        drawingPanel.ShowEmptyPanel = true;
        glaserData.Result = GlaserResultTypes.unbekannterFehler;
        return;
      }
      bool TemperatureInRange;
      // Under 2001 the evaporation temperatures are checked too, since that norm's formula throws
      // outside −20 to 30 °C. Other norms check only the condensation period temperatures.
      if (glaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2001)
      {
        TemperatureInRange =
          TemperaturesAreAllowedForGlaser(glaserData.Theta_eT, 
          glaserData.Roof ? glaserData.Theta_eVS : glaserData.Theta_eV, glaserData.Theta_iT, glaserData.Theta_iV);
      }
      else
      {
        TemperatureInRange =
          TemperaturesAreAllowedForGlaser(glaserData.Theta_eT, glaserData.Theta_iT);
      }
      if (!TemperatureInRange)
      {
        drawingPanel.ShowEmptyPanel = true;
        glaserData.Result = GlaserResultTypes.FehlerTemperaturIntervall;
        return;
      }
      var curves = new GCurves(glaserData);
      EConstruction eConstruction = EConstruction.GetSimpleEConstruction(glaserData.construction);
      // Maps the 1-based running index of simple layers to display labels; compound materials add
      // one entry per sublayer. Example: plain, compound with three parts, plain gives 1→"1",
      // 2→"2.1", 3→"2.2", 4→"2.3", 5→"3".
      var oigl = new Dictionary<int, string>();
      int oglr = 1;
      foreach (var l in glaserData.construction.layerList)
      {
        if (l.material.isCompoundMaterial)
        {
          int ssublayer = 1;
          foreach (var v in l.material.compoundMaterialData.GetLayers)
          {
            oigl.Add(oglr, String.Format("{0}.{1}", l.layerNo, ssublayer));
            oglr++;
            ssublayer++;
          }
        }
        else
        {
          oigl.Add(oglr, l.layerNo.ToString());
          oglr++;
        }
      }

      // The calculation list stops at a strongly ventilated air layer; the full list is kept for
      // the material check, the x range and the sd scale.
      curves.gLayerList = CreateGLayerListFromEConstructionX(eConstruction, true);
      GLayerList gLayerList2 = CreateGLayerListFromEConstructionX(eConstruction, false);
      glaserData.ErroneousLayers.Clear();
      // Ergebnis-Anzeigen
      foreach (GLayer gLayer in gLayerList2.layerList.Values)
      {
        // A mu at or below 1e-8 marks a layer without usable diffusion data, and the whole
        // evaluation is cancelled.
        if (gLayer.mu <= 1e-8)
          glaserData.ErroneousLayers.Add(gLayer.layer);
      }
      if (glaserData.ErroneousLayers.Count > 0)
      {
        drawingPanel.ShowEmptyPanel = true;
        glaserData.Result = GlaserResultTypes.FehlerBaustoff;
        return;
      }
      curves.containsSWAirLayer = false;
      // A shorter calculation list means a ventilated layer was cut off. Rse then becomes 0.08
      // under 2001 with Use4108_3ForGlaserR, otherwise Rsi.
      if (curves.gLayerList.layerList.Count < gLayerList2.layerList.Count)
      {
        curves.containsSWAirLayer = true;
        if (glaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2001 && DBModule.Use4108_3ForGlaserR)
          curves.SetRse(curves.containsSWAirLayer ? 0.08 : glaserData.Rse);
        else
          curves.SetRse(curves.containsSWAirLayer ? glaserData.Rsi : glaserData.Rse);
      }
      // Twenty saturation samples per layer before refinement.
      curves.Calculate(20);
      bool showsdOnAbscissa = glaserData.ShowSDOnGlaserAbscissa;
      // p_D is the saturation curve and pD below the vapour curve, each on the sd or real axis
      // depending on the setting.
      NodeFunction p_D = showsdOnAbscissa ? curves.pS_s : curves.pS;
      if (p_D == null)
      {
        drawingPanel.ShowEmptyPanel = true;
        glaserData.Result = GlaserResultTypes.unbekannterFehler;
        return;
      }
      // The vapour axis reaches 10 % above the highest saturation value.
      float maxy = (float)(p_D.MaxValue * 1.1);
      drawingPanel.SetXCoordinateRange(
        0, (float)(showsdOnAbscissa ? gLayerList2.GetTotalSThickness() : gLayerList2.GetTotalThickness()));
      drawingPanel.SetYCoordinateRange(0, maxy);
      
      drawingPanel.leftMargin = 55;
      drawingPanel.bottomMargin = 40;
      drawingPanel.rightMargin = GlaserSettings.drawTemperatureCurve ? 55 : 10;

      drawingPanel.XAxis.MinTicks = 5;
      drawingPanel.XAxis.MaxTicks = 10;
      drawingPanel.YAxis.MinTicks = 5;
      drawingPanel.YAxis.MaxTicks = 10;

      drawingPanel.XAxis.Text = ELoc.Get("Glaser.YAxis.Position", "Position") + " [mm]";
      drawingPanel.YAxis.Text = ELoc.Get("Glaser.XAxis.VaporPressure", "Dampfdruck") + " [Pa]";
      drawingPanel.YAxis2.Text = "Temperatur [°C]";
      drawingPanel.YAxis2.Visible = GlaserSettings.drawTemperatureCurve;
      drawingPanel.YAxis2.FixedStepSize = 10;
      drawingPanel.YAxis2.MinTicks = 5;
      drawingPanel.YAxis2.MaxTicks = 10;
      drawingPanel.YAxis2.Color = GlaserSettings.colorTemperatur;
      drawingPanel.XAxis.ShowScaleRelative = showsdOnAbscissa;
      if (showsdOnAbscissa)
      {
        drawingPanel.XAxis.Unity = gLayerList2.GetTotalSThickness();
        drawingPanel.XAxis.Text = "relative Position bzgl. sd [-]";
      }

      drawingPanel.ClearLayer(layerId_Layers);
      drawingPanel.ClearLayer(layerId_pCurve);
      drawingPanel.ClearLayer(layerId_pSCurve);
      drawingPanel.ClearLayer(layerId_TempCurve);
      drawingPanel.ClearLayer(layerId_Marker);

      float lastX = 0;

      foreach (GLayer gLayer in curves.gLayerList.layerList.Values)
      {
        EConstructionLayer eLayer = gLayer.layer;
        // Only layers with posInLayer 1 draw a boundary and advance lastX; on the sd axis the step
        // is thickness times mu.
        if (eLayer.posInLayer == 1)
        {
          drawingPanel.DrawLine(layerId_Layers, PenMarker, lastX, 0, lastX, maxy);
          lastX += (float)(eLayer.thickness * (showsdOnAbscissa ? gLayer.mu : 1));

        }
      }

      drawingPanel.DrawLine(layerId_Layers, PenMarker, lastX, 0, lastX, maxy);

      NodeFunction pD = showsdOnAbscissa ? curves.p_s : curves.p;

      drawingPanel.DrawNodeFunction(layerId_pCurve, PenBlue, pD);
      drawingPanel.DrawNodeFunction(layerId_pSCurve, PenGreen, p_D);
      NodeFunction ttF = showsdOnAbscissa ? curves.curveTT : curves.tempTau;
      drawingPanel.DrawNodeFunction(layerId_TempCurve, PenTemp, ttF);
      double minTempTau = ttF.MinValue;
      double maxTempTau = ttF.MaxValue;
      // Widens the temperature range by 10 % outwards on both ends. Example: −8 and 18 become −8.8
      // and 19.8.
      drawingPanel.SetY2CoordinateRange(
        minTempTau * (minTempTau < 0 ? 1.1 : 0.9),
        maxTempTau * (maxTempTau < 0 ? 0.9 : 1.1));
      drawingPanel.MakeLayerVisible(layerId_TempCurve, GlaserSettings.drawTemperatureCurve);

      // Legends are added only on the first call for a panel, so legendTempCurve keeps the
      // instance from that call.
      if (drawingPanel.legendList.Count == 0)
      {
        drawingPanel.legendList.Add(new DrawingPanel.Legend(
          ELoc.Get("Glaser.VaporPressure.Saturation", "Sättigungsdampfdruck"),
          PenGreen));

        drawingPanel.legendList.Add(new DrawingPanel.Legend(
                                      ELoc.Get("Glaser.VaporPressure.Component", "Dampfdruck im Bauteil"),
                                      PenBlue));
        legendTempCurve = new DrawingPanel.Legend("Temperaturverlauf Tauperiode", PenTemp);
        drawingPanel.legendList.Add(
          legendTempCurve);
      }
      legendTempCurve.Visible = GlaserSettings.drawTemperatureCurve;
      drawingPanel.MakeLayerVisible(layerId_Layers, GlaserSettings.drawLayers);

      var sb = new StringBuilder();
      double minPFull = pD.MinXValue;
      double maxPFull = pD.MaxXValue;

      bool emergency = false;

      sb.AppendLine("Fall " + glaserData.glaserCase.ToString());
      // Text length after the case line; a longer text later shows that a condensation message was
      // added.
      int caseTextLength = sb.Length;
      // Vapour pressure at or above saturation at either surface means surface condensation.
      // Markers are still drawn, but the per-plane texts and mass evaluation are skipped.
      if (pD.GetValue(minPFull) >= p_D.GetValue(minPFull) ||
          pD.GetValue(maxPFull) >= p_D.GetValue(maxPFull))
      {
        // es gibt auf jeden Fall Tauwasserausfall an der Bauteilaussenseite
        sb.Append(ELoc.Get("Glaser.Evaluation1", "Tauwasserbildung an der Bauteiloberfläche!"));

        sb.AppendLine();
        sb.AppendLine();
        sb.Append(ELoc.Get("Glaser.Evaluation2",
                           "Der Schichtaufbau erfüllt nicht die Mindestanforderungen an den Feuchteschutz."));

        glaserData.Result = GlaserResultTypes.TauwasserausfallAnOberflaeche;
        emergency = true;
      }
      // Keys are sd positions, converted through x_of_s for real positions and for the layer
      // lookup.
      foreach (double curDouble in curves.tangentPoints.Keys)
      {
        double xRounded = Math.Round(curves.x_of_s.GetValue(curDouble), 2, MidpointRounding.AwayFromZero);
        // A null value is a single condensation plane, marked by a vertical line and described by
        // the layers at that point.
        if (curves.tangentPoints[curDouble] == null)
        {
          
          float x = (float)(showsdOnAbscissa ? 
                            curDouble : curves.x_of_s.GetValue(curDouble));
          drawingPanel.DrawLine(layerId_Marker, PenRed, x, 0, x, maxy);
          if (!emergency)
          {
            // Layer numbers from the lookup are translated through oigl; numbers without an entry,
            // such as 0, are printed as they are.
            List<int> layers = curves.gLayerList.GetLayerFromX(curves.x_of_s.GetValue(curDouble));
            if (layers.Count == 1)
            {
              string layer1 = oigl.ContainsKey(layers[0]) ? oigl[layers[0]] : layers[0].ToString();
              sb.Append(String.Format(
                ELoc.Get("Glaser.Evaluation3", "Tauwasserausfall in Schicht {0}"), layer1));
              glaserData.Result = GlaserResultTypes.TauwasserausfallInEinerSchicht;
            }
            else if (layers.Count == 2)
            {
              string layer1 = oigl.ContainsKey(layers[0]) ? oigl[layers[0]] : layers[0].ToString();
              string layer2 = oigl.ContainsKey(layers[1]) ? oigl[layers[1]] : layers[1].ToString();
              if (layers[0] == 0) // Punkt auf der Bauteiloberfläche
              {
                sb.Append(String.Format(
                  ELoc.Get("Glaser.Evaluation4", "Tauwasserausfall vor Schicht {0}"), layer2));
                glaserData.Result = GlaserResultTypes.TauwasserausfallInEinerSchicht;
              }
              else if (layers[1] == 0) // Punkt auf der Bauteiloberfläche
              {
                sb.Append(String.Format(
                  ELoc.Get("Glaser.Evaluation5", "Tauwasserausfall hinter Schicht {0}"), layer1));
                glaserData.Result = GlaserResultTypes.TauwasserausfallInEinerSchicht;
              }
              else if (glaserData.glaserCase == GCurves.GlaserCases.c)
              {
                sb.Append(String.Format(ELoc.Get("Glaser.Evaluation6c",
                                                 "Tauwasserausfall in den Schichten {0} und {1}"),
                                        layer1, layer2));
                glaserData.Result = GlaserResultTypes.TauwasserausfallZwischenZweiSchichten;
              }
              else
              {
                sb.Append(String.Format(ELoc.Get("Glaser.Evaluation6",
                                                 "Tauwasserausfall zwischen Schicht {0} und Schicht {1}"),
                                        layer1, layer2));
                glaserData.Result = GlaserResultTypes.TauwasserausfallInEinemBereich;
              }
            }
            sb.Append(" (x = ");
            sb.Append(xRounded);
            sb.Append(" mm)");
            sb.AppendLine();
            System.Diagnostics.Debug.Assert(layers.Count == 1 || layers.Count == 2);
          }
        }
        else
        {
          double x = showsdOnAbscissa ? 
            curDouble : curves.x_of_s.GetValue(curDouble);
          // Width of the condensation range, taken on the same axis as x.
          double dif = (showsdOnAbscissa ?
            (double)curves.tangentPoints[curDouble] - curDouble :
            curves.x_of_s.GetValue((double)curves.tangentPoints[curDouble]) -
            curves.x_of_s.GetValue(curDouble));

          // Case c marks its two planes with separate lines; other ranges are drawn as a hatched,
          // outlined rectangle.
          if (glaserData.glaserCase == GCurves.GlaserCases.c)
          {
            drawingPanel.DrawLine(layerId_Marker, PenRed, x, 0, x, maxy);
            drawingPanel.DrawLine(layerId_Marker, PenRed, x + dif, 0, x + dif, maxy);
          }
          else
          {
            drawingPanel.FillRectangle(layerId_Marker, HatchBrushFeuchteschutz, x, 0, dif, maxy);
            drawingPanel.DrawRectangle(layerId_Marker, PenRed1, x, 0, dif, maxy);
          }
          if (!emergency)
          {
            List<int> layers = curves.gLayerList.GetLayerFromX(curves.x_of_s.GetValue(curDouble));
            // The start layer is the one containing the start, or the layer after it when the
            // start lies on the inner surface.
            int toLayer = 0;
            if (layers.Count == 1)
              toLayer = layers[0];
            else if (layers.Count == 2)
              toLayer = layers[0] == 0 ? 
                layers[1] : layers[0];
            List<int> layers2 =
              curves.gLayerList.GetLayerFromX(
              curves.x_of_s.GetValue((double)curves.tangentPoints[curDouble]));
            // On a boundary the end maps to the number one below the layer starting there, or one
            // below the last layer at the outer surface.
            int toLayer2 = 0;
            if (layers2.Count == 1)
              toLayer2 = layers2[0];
            else if (layers2.Count == 2)
              toLayer2 = layers2[1] == 0 ? 
                layers2[0] - 1 : layers2[1] - 1;
            string layer1 = oigl.ContainsKey(toLayer) ? oigl[toLayer] : toLayer.ToString();
            string layer2 = oigl.ContainsKey(toLayer2) ? oigl[toLayer2] : toLayer2.ToString();
            // Equal labels mean the whole range lies in one layer.
            if (layer1 == layer2)
            {
              sb.Append(String.Format(
                ELoc.Get("Glaser.Evaluation3", "Tauwasserausfall in Schicht {0}"), layer1));
              glaserData.Result = GlaserResultTypes.TauwasserausfallInEinerSchicht;
            }
            else
            {
              string nextLayer1 = oigl.ContainsKey(toLayer + 1) ? oigl[toLayer + 1] : (toLayer + 1).ToString();
              if (glaserData.glaserCase == GCurves.GlaserCases.c)
              {
                string nextLayer2 = oigl.ContainsKey(toLayer2 + 1) ? oigl[toLayer2 + 1] : (toLayer2 + 1).ToString();
                sb.Append(String.Format(
                  ELoc.Get("Glaser.Evaluation7",
                           "Tauwasserausfall zwischen den Schichten {0} und {1} und den Schichten {2} und {3}"
                           ), layer1, nextLayer1, layer2, nextLayer2));
              }
              else
              {
                // Example: start boundary 1|2 and end boundary 3|4 give toLayer 1 and toLayer2 3,
                // so the text reads layers 2 to 3; a difference of exactly 1 names one layer.
                if (toLayer2 - toLayer == 1)
                  sb.Append(String.Format(
                    ELoc.Get("Glaser.Evaluation7d",
                             "Tauwasserausfall in einem Bereich in Schicht {0}"
                             ), nextLayer1));
                else
                  sb.Append(String.Format(
                    ELoc.Get("Glaser.Evaluation8d",
                             "Tauwasserausfall in einem Bereich in den Schichten {0} bis {1}"
                             ), nextLayer1, layer2));
              }
              glaserData.Result = GlaserResultTypes.TauwasserausfallInZweiSchichten;

            }
            double xTangentRounded = Math.Round(curves.x_of_s.GetValue((double)curves.tangentPoints[curDouble]), 2, MidpointRounding.AwayFromZero);
            if (glaserData.glaserCase == GCurves.GlaserCases.c)
              sb.Append(" (x = " + xRounded + " mm und x = " + xTangentRounded + " mm)");
            else
              sb.Append(" (x = " + xRounded + " ... " + xTangentRounded + " mm)");
            sb.AppendLine();
            System.Diagnostics.Debug.Assert(toLayer <= toLayer2);
            System.Diagnostics.Debug.Assert(toLayer != 0 && toLayer2 != 0);
            System.Diagnostics.Debug.Assert(layers.Count == 1 || layers.Count == 2);
            System.Diagnostics.Debug.Assert(layers2.Count == 1 || layers2.Count == 2);
          }
        }
      }
      if (!emergency)
      {
        // Without condensation text and without drying reserve the construction passes at once;
        // otherwise masses, limits and the drying reserve are evaluated.
        if (sb.Length != caseTextLength || glaserData.WithDryingReserve)
        {

          // Nach DIN 4108-3:2016-11-26, Abschnitt 5.2.7, steht, dass man im Falle einer Berechnung nach Abschnitt 5.2.2 (Normalfall für Leichtbau) zusätzlich berechnen muss: "trocknungsreserve <= 138 g/(m²a)" (Gleichung 10)

          if (glaserData.WithDryingReserve && sb.Length == caseTextLength) // Kein Tauwasserausfall (ergänzt für DIN 4108-3:2016-11-26)
          {
            sb.Append("Es findet kein Tauwasserausfall statt.");
            sb.AppendLine();
            sb.AppendLine();

            if (!curves.dryingReserve_could_not_be_calculated)
            {
              sb.Append(String.Format(
                ELoc.Get("Glaser.Evaluation9a", "Verdunstungspotential (Tauperiode) = {0} g/m²"),
                Math.Round(curves.m_T_dryingReserve, 0, MidpointRounding.AwayFromZero)));
              sb.AppendLine();

              sb.Append(String.Format(
                ELoc.Get("Glaser.Evaluation10a", "Verdunstungspotential (Verdunstungsperiode) = {0} g/m²"),
                Math.Round(curves.m_V_dryingReserve, 0, MidpointRounding.AwayFromZero)));
              sb.AppendLine();
              sb.AppendLine();
            }

          }
          else
          {
            sb.AppendLine();
            sb.Append(String.Format(
              ELoc.Get("Glaser.Evaluation9", "Tauwassermasse = {0} g/m²"), 
              Math.Round(curves.m_T, 0, MidpointRounding.AwayFromZero)));
            sb.AppendLine();
            sb.Append(String.Format(
              ELoc.Get("Glaser.Evaluation10", "Verdunstungsmasse = {0} g/m²"), 
              Math.Round(curves.m_V, 0, MidpointRounding.AwayFromZero)));
            sb.AppendLine();
            sb.AppendLine();

          }

          // Passes only when condensate is at most 500 and evaporation is at least the condensate.
          bool bMessage = true;
          if (curves.m_T > 500)
          {
            bMessage = false;
          }
          else
          {
            if (curves.m_T > curves.m_V)
              bMessage = false;
          }

          if (glaserData.WithDryingReserve)
          {
            if (!curves.dryingReserve_could_not_be_calculated)
            {
              var dryingReserveMin = glaserData.MinimumDryingReserve;
              // With a drying reserve the minimum from GlaserData must also be met; the
              // construction's value is printed only when it is not negative.
              bMessage &= curves.dryingReserve >= dryingReserveMin;
              sb.AppendLine("Die Trocknungsreserve von " + dryingReserveMin.ToString("N0") +
                            " g/(m²a) wird hierbei " + (curves.dryingReserve >= dryingReserveMin ? "" : "nicht ") + "eingehalten." +
                            (curves.dryingReserve >= 0 ? 
                              " (Trocknungsreserve dieser Konstruktion: " +
                              curves.dryingReserve.ToString("N0") +
                              " g/(m²a))" : ""));
              sb.AppendLine();
            }
            else
            {
              sb.AppendLine("Die Trocknungsreserve dieser Konstruktion konnte nicht ermittelt werden, da für eine sinnvolle Berechnung mindestens zwei Schichten vorhanden sein müssen.");
            }
          }


          if (bMessage)
          {
            sb.Append(ELoc.Get("Glaser.Evaluation11",
                               "Der Schichtaufbau erfüllt die Anforderungen an den Feuchteschutz."));
          }
          else
          {
            sb.Append(ELoc.Get("Glaser.Evaluation12",
                               "Der Schichtaufbau erfüllt nicht die Anforderungen an den Feuchteschutz."));
          }
          sb.AppendLine(" " + String.Format(ELoc.Get("Glaser.Evaluation13a",
                                                     "Die insgesamt zulässige flächenbezogene Tauwassermasse beträgt 500 g/m², die berechnete Tauwassermasse beträgt {0} g/m² und ist somit {1}zulässig."), Math.Round(curves.m_T, 0, MidpointRounding.AwayFromZero),
                           curves.m_T > 500 ? "nicht " : ""));
          if (curves.m_T > 500)
          {
            sb.AppendLine();
            sb.AppendLine();

            switch (glaserData.GlaserNorm)
            {
              case GlaserNorm.DIN_4108_3_2001:
                sb.AppendLine(
                  ELoc.Get("Glaser.Evaluation13",
                           "Es wurde nicht überprüft, ob der Tauwasserausfall in kapillar aktiven Schichten erfolgt. In diesem Fall ist ein Tauwasserausfall bis zu 1000 g/m² zulässig, sofern die Feuchtigkeit in der Verdunstungsperiode wieder abgegeben werden kann (siehe DIN 4108-3:2001-07, Abschnitt 4.2.1d)."));
                break;

              case GlaserNorm.DIN_4108_3_2014:
                sb.AppendLine(
                  ELoc.Get("Glaser.Evaluation13_2014",
                           "Es wurde nicht überprüft, ob der Tauwasserausfall in kapillar aktiven Schichten erfolgt. In diesem Fall ist ein Tauwasserausfall bis zu 1000 g/m² zulässig, sofern die Feuchtigkeit in der Verdunstungsperiode wieder abgegeben werden kann (siehe DIN 4108-3:2014-11, Abschnitt 5.2.1c)."));
                break;

              case GlaserNorm.DIN_4108_3_2018:
                sb.AppendLine(
                  ELoc.Get("Glaser.Evaluation13_2018",
                           "Es wurde nicht überprüft, ob der Tauwasserausfall in kapillar aktiven Schichten erfolgt. In diesem Fall ist ein Tauwasserausfall bis zu 1000 g/m² zulässig, sofern die Feuchtigkeit in der Verdunstungsperiode wieder abgegeben werden kann (siehe DIN 4108-3:2018-10, Abschnitt 5.2.2c)."));
                    break;
              default:
                throw new ArgumentOutOfRangeException();
            }
          }
        }
        else
        {
          sb.Append(ELoc.Get("Glaser.Evaluation11",
                             "Der Schichtaufbau erfüllt die Anforderungen an den Feuchteschutz."));
        }
      }

      sb.AppendLine();
      sb.AppendLine();
      sb.AppendLine(ELoc.Get("Glaser.Evaluation14", "Hinweise zur Berechnung:"));
      sb.AppendLine();
      // Prints the Rsi and Rse stored in GlaserData, not a value set through SetRse.
      sb.AppendLine(string.Format("Die Auswertung fand mit den Wärmeübergangswiderständen Rsi = {0:N2} m²K/W und Rse = {1:N2} m²K/W statt.", glaserData.Rsi, glaserData.Rse));
      sb.AppendLine();
      sb.AppendLine(ELoc.Get("Glaser.Evaluation15",
                             "Als Wasserdampf-Diffusionswiderstandszahl (µ) wurde für alle innenliegenden Schichten der kleinstmögliche, für die äußerste Schicht hingegen der größtmögliche Wert angesetzt."));
      // The wood moisture note depends on the norm and is printed only when condensate occurs; any
      // other norm throws.
      if (curves.m_T > 0)
      {
        sb.AppendLine();
        switch (glaserData.GlaserNorm)
        {
          case GlaserNorm.DIN_4108_3_2001:
            sb.AppendLine(ELoc.Get("Glaser.Evaluation16",
                                   "Bei Holz ist eine Erhöhung des massebezogenen Feuchtegehaltes um mehr als 5%, bei Holzwerkstoffen um mehr als 3% nicht zulässig. Ausgenommen sind hierbei Holzwolle-Leichtbauplatten und Mehrschicht-Leichtbauplatten nach DIN 1101. (Siehe DIN 4108-3:2001-07, Abschnitt 4.2.1e.)"));
            break;
            
            case GlaserNorm.DIN_4108_3_2014:
            sb.AppendLine(ELoc.Get("Glaser.Evaluation16_2014",
                                   "Bei Holz ist eine Erhöhung des massebezogenen Feuchtegehaltes um mehr als 5%, bei Holzwerkstoffen um mehr als 3% nicht zulässig. Ausgenommen sind hierbei Holzwolle-Leichtbauplatten und Mehrschicht-Leichtbauplatten nach DIN 1101. (Siehe DIN 4108-3:2014-11, Abschnitt 5.2.1d.)"));
            break;
            case GlaserNorm.DIN_4108_3_2018:
            sb.AppendLine(ELoc.Get("Glaser.Evaluation16_2018",
                                   "Bei Holz ist eine Erhöhung des massebezogenen Feuchtegehaltes um mehr als 5%, bei Holzwerkstoffen um mehr als 3% nicht zulässig. Ausgenommen sind hierbei Holzwolle-Leichtbauplatten und Mehrschicht-Leichtbauplatten nach DIN 1101. (Siehe DIN 4108-3:2018-10, Abschnitt 5.2.2d.)"));
                break;
            default:
            throw new ArgumentOutOfRangeException();
        }
        sb.AppendLine(ELoc.Get("Glaser.Evaluation17",
                     "Diese Bedingung wurde hier nicht überprüft."));
      }
      
      drawingPanel.Invalidate();
      
      glaserData.EvaluationFeuchteschutz = sb.ToString();
    }

    #endregion

    #region Hilfsmethoden

    /// <summary>
    /// True only when every value lies in the range; an empty argument list yields true.
    /// </summary>
    private static bool TemperaturesAreAllowedForGlaser(params double[] T)
    {
      foreach (double t in T)
        if (!TemperatureIsAllowedForGlaser(t))
          return false;
      return true;
    }

    /// <summary>
    /// Both limits are inclusive, matching the range accepted by the 2001 saturation formula.
    /// </summary>
    private static bool TemperatureIsAllowedForGlaser(double T)
    {
      return T >= -20 && T <= 30;
    }
    #endregion

    #endregion


  }
}
