using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace ZENTEFEN.Database
{
  /// <summary>
  /// Virtuelle Zeichenfläche einer Konstruktion: eine Liste von Rechtecken (<see cref="LayerRectangle"/>) in relativen
  /// Koordinaten (0..1 in x- und y-Richtung). Beim Zeichnen wird die Fläche auf ein Rechteck in Pixeln
  /// (2D-Schnitt durch die Konstruktion bzw. durch eine Schicht) oder auf eine Seitenfläche des Quaders (3D) abgebildet.
  /// </summary>
  public class VirtualDrawingArea
  {
    #region Felder

    private readonly EConstructionDrawingParameters drawingParameters;

    /// <summary>
    /// Rechtecke der Zeichenfläche (Koordinaten relativ zur Fläche, 0..1).
    /// </summary>
    public List<LayerRectangle> lstRectangles = new List<LayerRectangle>();

    /// <summary>
    /// Gefachbemaßung im 2D-Schnitt: Schlüssel sind die Startpositionen (in mm, durch ';' getrennt) der Gefachrechtecke
    /// einer Schicht, Wert ist die Schichtnummer. Gleiche Abstände (vor und hinter einem Gefach) werden nur einmal bemaßt.
    /// </summary>
    public readonly Dictionary<string, int> dictGefachCaptionInfo = new Dictionary<string, int>();

    /// <summary>
    /// Farbe, mit der die markierte Schicht umrandet wird.
    /// </summary>
    private static readonly Color markColor = Color.Red;

    #endregion

    public VirtualDrawingArea(EConstructionDrawingParameters drawingParameters)
    {
      this.drawingParameters = drawingParameters;
    }

    #region Spiegeln

    /// <summary>
    /// Liefert eine an der senkrechten Mittelachse gespiegelte Kopie (links und rechts vertauscht).
    /// </summary>
    public VirtualDrawingArea MirrorX()
    {
      return Mirror(true, false);
    }

    /// <summary>
    /// Liefert eine an beiden Mittelachsen gespiegelte Kopie (links/rechts und oben/unten vertauscht).
    /// </summary>
    public VirtualDrawingArea MirrorXY()
    {
      return Mirror(true, true);
    }

    /// <summary>
    /// Each rectangle goes through the LayerRectangle copy constructor before its position is
    /// changed. The caption dictionary is copied entry by entry rather than shared.
    /// </summary>
    private VirtualDrawingArea Mirror(bool mirrorX, bool mirrorY)
    {
      var vda = new VirtualDrawingArea(drawingParameters);
      foreach (LayerRectangle rect in lstRectangles)
      {
        var r = new LayerRectangle(rect);
        // The left edge becomes 1 minus the right edge and the width is kept. For example, left
        // 0.2 and width 0.3 becomes left 0.5.
        if (mirrorX) r.drawingInfo.left = 1.0 - rect.drawingInfo.left - rect.drawingInfo.width;
        if (mirrorY) r.drawingInfo.top = 1.0 - rect.drawingInfo.top - rect.drawingInfo.height;
        vda.lstRectangles.Add(r);
      }
      foreach (var kv in dictGefachCaptionInfo)
        vda.dictGefachCaptionInfo[kv.Key] = kv.Value;
      return vda;
    }

    #endregion

    #region 2D

    /// <summary>
    /// Zeichnet den Schnitt durch die Konstruktion (alle Schichten nebeneinander) in das Rechteck area.
    /// </summary>
    /// <param name="dashedLabelsForLayers">Schichtnummern dünner Schichten, deren Beschriftung versetzt und mit
    /// gestrichelter Hinweislinie gezeichnet wird</param>
    public void Draw2DConstruction(Graphics gr, Rectangle area, List<int> dashedLabelsForLayers)
    {
      Draw2DConstruction(gr, area, 0, 0, dashedLabelsForLayers);
    }

    /// <summary>
    /// Zeichnet den Schnitt durch die Konstruktion und markiert die Schicht layerNo (posInLayer 0: die ganze Schicht).
    /// </summary>
    public void Draw2DConstruction(Graphics gr, Rectangle area, int layerNo, int posInLayer, List<int> dashedLabelsForLayers)
    {
      // An empty or inverted target area draws nothing at all, including captions and the mark.
      if (area.Width <= 0 || area.Height <= 0) return;

      foreach (LayerRectangle rect in lstRectangles)
        DrawRectangle2D(gr, area, rect);

      if (drawingParameters.showCaptions)
      {
        // A null list from the caller means no thin layers.
        DrawLayerCaptions(gr, area, dashedLabelsForLayers ?? new List<int>());
        DrawGefachCaptions(gr, area);
      }

      // The mark is drawn last so its red frame lies over fills and captions. A layerNo of 0 draws
      // no mark.
      MarkLayer(gr, area, layerNo, posInLayer, true);
    }

    /// <summary>
    /// Zeichnet eine einzelne Schicht (z.B. Gefachschicht mit Balken und Dämmung) in das Rechteck area.
    /// </summary>
    public void Draw2DLayer(Graphics gr, Rectangle area)
    {
      // Passing layerNo 0 and posInLayer 0 means nothing is marked.
      Draw2DLayer(gr, area, 0, 0);
    }

    /// <summary>
    /// Zeichnet eine einzelne Schicht und markiert die Position posInLayer der Schicht layerNo.
    /// </summary>
    public void Draw2DLayer(Graphics gr, Rectangle area, int layerNo, int posInLayer)
    {
      if (area.Width <= 0 || area.Height <= 0) return;

      foreach (LayerRectangle rect in lstRectangles)
        DrawRectangle2D(gr, area, rect);

      // Position captions need at least two positions, so a single rectangle gets none.
      if (drawingParameters.showCaptions && lstRectangles.Count > 1)
        DrawPositionCaptions(gr, area);

      // Here posInLayer 0 marks nothing. In the construction view, 0 marks the whole layer.
      if (posInLayer > 0)
        MarkLayer(gr, area, layerNo, posInLayer, false);
    }

    /// <summary>
    /// Pixelrechteck eines Rechtecks der Zeichenfläche innerhalb von area.
    /// </summary>
    private static Rectangle ToPixel(Rectangle area, LayerRectangle rect)
    {
      // Each edge is rounded on its own instead of the width. A right edge and the next left edge
      // with the same relative value therefore always land on the same pixel and leave no gap.
      int left = area.Left + (int)Math.Round(rect.drawingInfo.left * area.Width);
      int top = area.Top + (int)Math.Round(rect.drawingInfo.top * area.Height);
      int right = area.Left + (int)Math.Round(rect.drawingInfo.Right * area.Width);
      int bottom = area.Top + (int)Math.Round(rect.drawingInfo.Bottom * area.Height);
      return new Rectangle(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Zeichnet ein Rechteck mit Farbe und Schraffur des Baustoffs.
    /// </summary>
    private void DrawRectangle2D(Graphics gr, Rectangle area, LayerRectangle rect)
    {
      Rectangle r = ToPixel(area, rect);
      // Rectangles that round to zero pixels are skipped, so thin layers can disappear at small
      // sizes.
      if (r.Width <= 0 || r.Height <= 0) return;

      Color color = rect.Color;
      if (color.IsEmpty) color = Color.White;
      Hatches hatch = rect.drawingInfo.hatch;

      using (var pen = new Pen(rect.drawingInfo.pale ? Color.Gray : Color.Black, 1))
      {
        var pr = new PatternRectangle(pen, r)
        {
          fontHeight = Math.Max(8, drawingParameters.captionFont.Height),
          foreColor = rect.drawingInfo.pale ? Color.Gray : Color.Black
        };
        // Hatch values outside the enum are drawn like Plain, as a solid fill in the material
        // colour.
        if (hatch == Hatches.None || hatch == Hatches.Plain || !Enum.IsDefined(typeof(Hatches), hatch))
        {
          // ohne Schraffur: Fläche in der Farbe des Baustoffs
          pr.pattern = Hatches.Plain;
          pr.foreColor = color;
        }
        else
        {
          pr.pattern = hatch;
          // Hintergrund der Schraffur in der Farbe des Baustoffs (sonst Standardhintergrund der Schraffur)
          if (color.ToArgb() != Color.White.ToArgb())
            pr.backColor = color;
        }
        pr.Draw(gr);
        // Rahmen (Plain füllt ohne Rahmen in Schraffurfarbe)
        gr.DrawRectangle(pen, r.Left, r.Top, r.Width, r.Height);
      }
    }

    /// <summary>
    /// Beschriftung des Konstruktionsschnitts: Schichtnummern oberhalb, Schichtdicken und Gesamtdicke unterhalb.
    /// </summary>
    private void DrawLayerCaptions(Graphics gr, Rectangle area, List<int> dashedLabelsForLayers)
    {
      Font font = drawingParameters.captionFont;
      int fh = font.Height;

      // Schichten von links nach rechts: x-Bereich und Dicke
      var layers = new SortedDictionary<int, (double left, double right, double thickness)>();
      foreach (LayerRectangle rect in lstRectangles)
      {
        int no = rect.layerInfo.layerNo;
        // Rectangles with a layer number of 0 or below are neither labelled nor dimensioned.
        if (no <= 0) continue;
        // The original layer's thickness is preferred, so a split rectangle still shows its
        // layer's own thickness.
        double thickness = rect.originalLayerInfo.HasLayer ? rect.originalLayerInfo.thickness : rect.layerInfo.thickness;
        if (rect.layerInfo.compoundMaterial && rect.originalLayerInfo.HasLayer)
          thickness = rect.originalLayerInfo.thickness;
        // Several rectangles of one layer widen its x-range to their union. The thickness of the
        // first rectangle seen is kept.
        if (layers.TryGetValue(no, out var l))
          layers[no] = (Math.Min(l.left, rect.drawingInfo.left), Math.Max(l.right, rect.drawingInfo.Right), l.thickness);
        else
          layers[no] = (rect.drawingInfo.left, rect.drawingInfo.Right, thickness);
      }
      if (layers.Count == 0) return;

      using (var brush = new SolidBrush(drawingParameters.captionColor))
      using (var pen = new Pen(drawingParameters.captionColor, 1))
      using (var dashedPen = new Pen(drawingParameters.captionColor, 1) { DashStyle = DashStyle.Dash })
      using (var center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far })
      using (var vertical = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
      {
        // The dimension line sits half a font height below the drawing.
        int dimY = area.Bottom + fh / 2;
        gr.DrawLine(pen, area.Left, dimY, area.Right, dimY);
        int dashedIndex = 0;
        double total = 0;
        foreach (var kv in layers)
        {
          int x1 = area.Left + (int)Math.Round(kv.Value.left * area.Width);
          int x2 = area.Left + (int)Math.Round(kv.Value.right * area.Width);
          float xm = (x1 + x2) / 2f;
          // Each layer number appears once in the dictionary, so each thickness is added to the
          // total only once.
          total += kv.Value.thickness;

          // Schichtnummer oberhalb der Schicht
          string no = kv.Key.ToString(CultureInfo.CurrentCulture);
          float yNo = area.Top - 2;
          if (dashedLabelsForLayers.Contains(kv.Key))
          {
            // dünne Schicht: Beschriftung abwechselnd höher, gestrichelte Hinweislinie bis zur Schicht
            yNo = area.Top - 2 - (dashedIndex % 2) * fh * 0.8f;
            gr.DrawLine(dashedPen, xm, yNo, xm, area.Top);
            dashedIndex++;
          }
          gr.DrawString(no, font, brush, xm, yNo, center);

          // Maßlinie mit Schichtdicke unterhalb
          gr.DrawLine(pen, x1, dimY - fh / 4, x1, dimY + fh / 4);
          gr.DrawLine(pen, x2, dimY - fh / 4, x2, dimY + fh / 4);
          // Save and Restore keep the 90-degree rotation from affecting later drawing. The
          // thickness text runs downward from the dimension line.
          var state = gr.Save();
          gr.TranslateTransform(xm, dimY + fh / 2f);
          gr.RotateTransform(90);
          gr.DrawString(FormatLength(kv.Value.thickness), font, brush, 0, 0, vertical);
          gr.Restore(state);
        }

        // Gesamtdicke
        float yTotal = dimY + fh / 2f + MaxTextWidth(gr, font, layers.Values.Select(v => FormatLength(v.thickness))) + fh / 2f;
        gr.DrawLine(pen, area.Left, yTotal, area.Right, yTotal);
        gr.DrawLine(pen, area.Left, yTotal - fh / 4f, area.Left, yTotal + fh / 4f);
        gr.DrawLine(pen, area.Right, yTotal - fh / 4f, area.Right, yTotal + fh / 4f);
        using (var below = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near })
          gr.DrawString(FormatLength(total) + " mm", font, brush, (area.Left + area.Right) / 2f, yTotal + 1, below);
      }
    }

    /// <summary>
    /// Gefachbemaßung rechts neben dem Schnitt (Abstände der Gefachrechtecke einer Schicht in mm).
    /// </summary>
    private void DrawGefachCaptions(Graphics gr, Rectangle area)
    {
      if (dictGefachCaptionInfo.Count == 0) return;
      Font font = drawingParameters.captionFont;
      int fh = font.Height;
      int count = 0;
      using (var brush = new SolidBrush(drawingParameters.captionColor))
      using (var pen = new Pen(drawingParameters.captionColor, 1))
      using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far })
      {
        foreach (int layerNo in dictGefachCaptionInfo.Values)
        {
          // At most maxGefachbemaßungsanzahl columns are drawn. Layers without matching rectangles
          // use no column.
          if (count >= drawingParameters.maxGefachbemaßungsanzahl) break;
          // Only frame-layer rectangles of this layer are dimensioned; those covering the full
          // height are left out. They are sorted top to bottom.
          var rects = lstRectangles.Where(r => r.layerInfo.layerNo == layerNo && r.layerInfo.isFrameLayer && r.drawingInfo.height < 1.0)
            .OrderBy(r => r.drawingInfo.top).ToList();
          if (rects.Count == 0) continue;
          // Each column is gefachbemaßungsbreite pixels further right, starting
          // gefachbemaßungsabstand plus one font height past the area.
          int x = area.Right + drawingParameters.gefachbemaßungsabstand + fh + count * drawingParameters.gefachbemaßungsbreite;
          gr.DrawLine(pen, x, area.Top, x, area.Bottom);
          foreach (LayerRectangle r in rects)
          {
            int y1 = area.Top + (int)Math.Round(r.drawingInfo.top * area.Height);
            int y2 = area.Top + (int)Math.Round(r.drawingInfo.Bottom * area.Height);
            gr.DrawLine(pen, x - fh / 4, y1, x + fh / 4, y1);
            gr.DrawLine(pen, x - fh / 4, y2, x + fh / 4, y2);
            var state = gr.Save();
            gr.TranslateTransform(x - 1, (y1 + y2) / 2f);
            gr.RotateTransform(-90);
            // The label is the mm length from the layer data, not the pixel height.
            gr.DrawString(FormatLength(r.layerInfo.yEnd_mm - r.layerInfo.yStart_mm), font, brush, 0, 0, sf);
            gr.Restore(state);
          }
          count++;
        }
      }
    }

    /// <summary>
    /// Beschriftung einer einzelnen Schicht: Breiten der Positionen in der Schicht.
    /// </summary>
    private void DrawPositionCaptions(Graphics gr, Rectangle area)
    {
      Font font = drawingParameters.captionFont;
      int fh = font.Height;
      using (var brush = new SolidBrush(drawingParameters.captionColor))
      using (var pen = new Pen(drawingParameters.captionColor, 1))
      using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near })
      {
        foreach (LayerRectangle rect in lstRectangles)
        {
          Rectangle r = ToPixel(area, rect);
          // The original layer's width is preferred. Positions of zero or negative width get no
          // dimension.
          double width = rect.originalLayerInfo.HasLayer ? rect.originalLayerInfo.width : rect.layerInfo.width;
          if (width <= 0) continue;
          // Orthogonal positions lie side by side and are dimensioned below. All others are
          // stacked and dimensioned on the left.
          if (rect.layerInfo.isOrthogonal)
          {
            // Positionen nebeneinander: Maß unterhalb
            int y = area.Bottom + fh / 2;
            gr.DrawLine(pen, r.Left, y, r.Right, y);
            gr.DrawLine(pen, r.Left, y - fh / 4, r.Left, y + fh / 4);
            gr.DrawLine(pen, r.Right, y - fh / 4, r.Right, y + fh / 4);
            gr.DrawString(FormatLength(width), font, brush, (r.Left + r.Right) / 2f, y + 1, sf);
          }
          else
          {
            // Positionen übereinander: Maß links
            int x = area.Left - fh / 2;
            gr.DrawLine(pen, x, r.Top, x, r.Bottom);
            gr.DrawLine(pen, x - fh / 4, r.Top, x + fh / 4, r.Top);
            gr.DrawLine(pen, x - fh / 4, r.Bottom, x + fh / 4, r.Bottom);
            var state = gr.Save();
            gr.TranslateTransform(x - 1, (r.Top + r.Bottom) / 2f);
            gr.RotateTransform(-90);
            using (var sfUp = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far })
              gr.DrawString(FormatLength(width), font, brush, 0, 0, sfUp);
            gr.Restore(state);
          }
        }
      }
    }

    /// <summary>
    /// Umrandet die Rechtecke der Schicht layerNo (bei posInLayer 0 bzw. wholeLayer alle Positionen der Schicht).
    /// </summary>
    private void MarkLayer(Graphics gr, Rectangle area, int layerNo, int posInLayer, bool wholeLayerIfZero)
    {
      // A layer number of 0 or below marks nothing.
      if (layerNo <= 0) return;
      using (var pen = new Pen(markColor, 2))
      {
        foreach (LayerRectangle rect in lstRectangles)
        {
          var info = rect.originalLayerInfo.HasLayer ? rect.originalLayerInfo : rect.layerInfo;
          if (info.layerNo != layerNo) continue;
          // With wholeLayerIfZero and posInLayer 0, every position of the layer is framed.
          // Otherwise only the matching position is framed.
          if (!(wholeLayerIfZero && posInLayer == 0) && info.posInLayer != posInLayer) continue;
          Rectangle r = ToPixel(area, rect);
          // The frame is inset by one pixel so the 2-pixel pen stays mostly inside the rectangle.
          // Width and height never drop below 1.
          gr.DrawRectangle(pen, r.Left + 1, r.Top + 1, Math.Max(1, r.Width - 2), Math.Max(1, r.Height - 2));
        }
      }
    }

    private string FormatLength(double mm)
    {
      // Decimal places are clamped to 0..6. With 1 digit, 12.25 becomes 12.3 and 12.0 becomes 12,
      // because '#' drops trailing zeros. The separator follows the current culture.
      int digits = Math.Max(0, Math.Min(6, drawingParameters.captionDigits));
      return Math.Round(mm, digits, MidpointRounding.AwayFromZero).ToString("0." + new string('#', digits), CultureInfo.CurrentCulture);
    }

    private static float MaxTextWidth(Graphics gr, Font font, IEnumerable<string> texts)
    {
      float max = 0;
      foreach (string t in texts)
        max = Math.Max(max, gr.MeasureString(t, font).Width);
      return max;
    }

    #endregion

    #region 3D

    /// <summary>
    /// Zeichnet die Zeichenfläche auf eine Seitenfläche des Quaders: (0,0) liegt in face.Position,
    /// die x-Richtung der Fläche entlang face.xSide, die y-Richtung entlang face.ySide.
    /// </summary>
    /// <param name="borders">Schichtgrenzen und Kanten der Fläche zeichnen</param>
    /// <param name="borderColor">Farbe der Kanten</param>
    public void Draw3D(Graphics gr, Rectangle3D face, bool borders, Color borderColor)
    {
      // Smoothing is switched off while filling and restored at the end, so the caller's setting
      // is unchanged.
      SmoothingMode smB4 = gr.SmoothingMode;
      gr.SmoothingMode = SmoothingMode.None;
      using (var borderPen = new Pen(borderColor, 1))
      {
        foreach (LayerRectangle rect in lstRectangles)
        {
          PointF[] polygon = Project(face, rect.drawingInfo.left, rect.drawingInfo.top, rect.drawingInfo.width, rect.drawingInfo.height);
          Color color = rect.Color;
          if (color.IsEmpty) color = Color.White;
          using (var brush = new SolidBrush(color))
            gr.FillPolygon(brush, polygon);
          if (borders)
            gr.DrawPolygon(borderPen, polygon);
        }
      }
      if (borders)
      {
        // This changes the face object itself: its border colour stays set to borderColor after
        // the call.
        face.color3DBorder = borderColor;
        face.DrawBorder(gr, drawingParameters);
      }
      gr.SmoothingMode = smB4;
    }

    /// <summary>
    /// Projiziert das Teilrechteck (left, top, width, height) der Fläche (relative Koordinaten) auf den Bildschirm.
    /// </summary>
    private PointF[] Project(Rectangle3D face, double left, double top, double width, double height)
    {
      // The corners go top-left, top-right, bottom-right, bottom-left in face coordinates, so the
      // polygon never crosses itself.
      Point3D p0 = face.Position + (left * face.xSide) + (top * face.ySide);
      Arrow dx = width * face.xSide;
      Arrow dy = height * face.ySide;
      return new PointF[]
      {
        p0.Project(drawingParameters),
        (p0 + dx).Project(drawingParameters),
        (p0 + dx + dy).Project(drawingParameters),
        (p0 + dy).Project(drawingParameters)
      };
    }

    #endregion
  }
}
