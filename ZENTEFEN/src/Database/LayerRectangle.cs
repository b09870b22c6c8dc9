/*
 * Stores one rectangle of the 2D construction drawing together with the layer it stands for.
 * DrawingInfo holds position, size, colour, hatch and a pale flag. LayerInfo copies the layer's
 * number, position, dimensions and material. Two LayerInfo instances are kept, originalLayerInfo
 * and layerInfo; SetOriginalLayer fills both, after which layerInfo can be changed on its own.
 */
using System;
using System.Drawing;
using HatchStyle = ZENTEFEN.Database.Hatches;

namespace ZENTEFEN.Database {
public class LayerRectangle {
  #region Innere Klassen

  /// <summary>
  /// readonly keeps the three parts attached for the object's lifetime, while their fields stay
  /// writable.
  /// </summary>
  public readonly DrawingInfo drawingInfo = new DrawingInfo();
  public readonly LayerInfo layerInfo = new LayerInfo();
  public readonly LayerInfo originalLayerInfo = new LayerInfo();

  public class DrawingInfo {
    public double left;
    public double top;
    public double width;
    public double height;
    public Color color;
    public HatchStyle hatch;
    public bool pale; // Soll der Rahmen "blass" gezeichnet werden? (zur Markierung von Rahmen/Platten, damit diese durch den Benutzer verändert werden können) 

    /// <summary>
    /// Right = left + width and Bottom = top + height; e.g. top 10 with height 25 gives Bottom 35.
    /// </summary>
    public double Right { get { return left + width; } }
    public double Bottom { get { return top + height; } }

    public override string ToString() {
      return String.Format("Location=({0};{1}), Size=({2},{3})", left, top, width, height);
    }
  }

  public class LayerInfo {
    public int layerNo;
    public int posInLayer;
    public bool isFrameLayer;
    public bool isOrthogonal;
    public double width;
    public double thickness;
    public bool compoundMaterial;
    public double thicknessCompound;

    /// <summary>y-Koordinate des Layer-Starts, z.B. bei trapezförmigem Dämmschiff</summary>
    public double yStart_mm;
    /// <summary>y-Koordinate des Layer-Endes, z.B. bei trapezförmigem Dämmschiff</summary>
    public double yEnd_mm;

    private EMaterial material;

    /// <summary>
    /// True only for layer numbers above 0, so a LayerInfo reset by SetLayer(null) reports no
    /// layer.
    /// </summary>
    public bool HasLayer { get { return layerNo > 0; } }
    public EMaterial Material { get { return material; } set { material = value; } }
    /// <summary>
    /// Copies the layer's values, including the compound flag and compound thickness from its
    /// material, so layer.material must be non-null. A null layer clears every field except
    /// yStart_mm and yEnd_mm.
    /// </summary>
    public void SetLayer(EConstructionLayer layer) {
      if (layer != null) {
        layerNo = layer.layerNo;
        posInLayer = layer.posInLayer;
        isFrameLayer = layer.isFrameLayer;
        isOrthogonal = layer.isOrthogonal;
        width = layer.width;
        thickness = layer.thickness;
        compoundMaterial = layer.material.isCompoundMaterial;
        thicknessCompound = layer.material.ThicknessCompound;
        material = layer.material;
      } else {
        layerNo = posInLayer = 0;
        isFrameLayer = compoundMaterial = isOrthogonal = false;
        thickness = width = thicknessCompound = 0;
        material = null;
      }
    }

    public override string ToString() {
      return String.Format("Position=({0},{1}), Dicke={2}", layerNo, posInLayer, thickness) + (isFrameLayer ? " (Gefachschicht: Breite=" + width.ToString() : "");
    }

  }

  #endregion

  public LayerRectangle() { }

  /// <summary>
  /// Colour, hatch and pale keep their default values.
  /// </summary>
  public LayerRectangle(double left, double top, double width, double height)
    : this() {
    drawingInfo.left = left;
    drawingInfo.top = top;
    drawingInfo.width = width;
    drawingInfo.height = height;
  }

  public LayerRectangle(double left, double top, double width, double height, Color color)
    : this(left, top, width, height) {
    Color = color;
  }

  /// <summary>
  /// Copies each field one by one, so the three parts stay separate from rect's. Material is
  /// assigned as is, and yStart_mm and yEnd_mm are not copied.
  /// </summary>
  public LayerRectangle(LayerRectangle rect) {
    drawingInfo.left = rect.drawingInfo.left;
    drawingInfo.top = rect.drawingInfo.top;
    drawingInfo.width = rect.drawingInfo.width;
    drawingInfo.height = rect.drawingInfo.height;
    drawingInfo.color = rect.drawingInfo.color;
    drawingInfo.hatch = rect.drawingInfo.hatch;
    drawingInfo.pale = rect.drawingInfo.pale;

    layerInfo.layerNo = rect.layerInfo.layerNo;
    layerInfo.posInLayer = rect.layerInfo.posInLayer;
    layerInfo.isFrameLayer = rect.layerInfo.isFrameLayer;
    layerInfo.isOrthogonal = rect.layerInfo.isOrthogonal;
    layerInfo.width = rect.layerInfo.width;
    layerInfo.thickness = rect.layerInfo.thickness;
    layerInfo.compoundMaterial = rect.layerInfo.compoundMaterial;
    layerInfo.thicknessCompound = rect.layerInfo.thicknessCompound;
    layerInfo.Material = rect.layerInfo.Material;

    originalLayerInfo.layerNo = rect.originalLayerInfo.layerNo;
    originalLayerInfo.posInLayer = rect.originalLayerInfo.posInLayer;
    originalLayerInfo.isFrameLayer = rect.originalLayerInfo.isFrameLayer;
    originalLayerInfo.isOrthogonal = rect.originalLayerInfo.isOrthogonal;
    originalLayerInfo.width = rect.originalLayerInfo.width;
    originalLayerInfo.thickness = rect.originalLayerInfo.thickness;
    originalLayerInfo.compoundMaterial = rect.originalLayerInfo.compoundMaterial;
    originalLayerInfo.thicknessCompound = rect.originalLayerInfo.thicknessCompound;
    originalLayerInfo.Material = rect.originalLayerInfo.Material;
  }


  public override string ToString() {
    return String.Format("Layer: {0}, Rectangle: {1}", originalLayerInfo, drawingInfo);
  }

  /// <summary>
  /// Writes both copies from the same layer.
  /// </summary>
  public void SetOriginalLayer(EConstructionLayer layer) {
    originalLayerInfo.SetLayer(layer);
    layerInfo.SetLayer(layer);
  }

  /// <summary>
  /// The getter passes the stored colour through DBTools.MakeLightGray when pale is set. The setter
  /// stores the raw colour, so clearing pale gives back the original colour.
  /// </summary>
  public Color Color {
    get { return drawingInfo.pale ? DBTools.MakeLightGray(drawingInfo.color) : drawingInfo.color; }
    set { drawingInfo.color = value; }
  }
}
}
