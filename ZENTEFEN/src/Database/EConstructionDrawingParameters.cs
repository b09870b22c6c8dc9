/*
 * Holds the view and layout settings for drawing a construction on one Windows Forms control: the
 * Euler angles and scale factors read by the 3D projection, caption settings, and dimensioning
 * values for the 2D model. The control is fixed at construction, and size and background colour
 * are read from it on every access. The other values are public fields or setters that callers
 * change before drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using HatchStyle = ZENTEFEN.Database.Hatches;

namespace ZENTEFEN.Database
{
  public class EConstructionDrawingParameters
  {
    public double alpha;
    public double gamma;
    /// <summary>
    /// Read by Point3D.Project for every projected point, so a change takes effect on the next
    /// draw.
    /// </summary>
    public float alphaEuler;
    public float betaEuler;
    public float gammaEuler;
    public double phi;
    public double theta;
    public Arrow axis;
    /// <summary>
    /// Pixel offset added after scaling, so the model origin lands at (centerX, centerY).
    /// </summary>
    public int centerX;
    public int centerY;
    public bool isReversed;
    public int maxLayerNo;

    public readonly System.Windows.Forms.Control control;
    private DrawingStyle drawingStyle = DrawingStyle.None;
    private bool plain2D = false;

    public Font captionFont = new Font("Courier New", 8);
    public Color captionColor = Color.Gray;
    public bool showCaptions = true;
    public int captionDigits = 2;

    /// <summary>
    /// The projection multiplies scaleX by scaleXUser (and scaleY by scaleYUser); e.g. 2 × 1.5
    /// gives 3 pixels per model unit.
    /// </summary>
    public double scaleX = 1;
    public double scaleXUser = 1;
    public double scaleY = 1;
    public double scaleYUser = 1;

    public double angleForDraw2DConstruction = 0;
    
    /// <summary>
    /// Bemaßungsanzahl für das 2D Modell.
    /// Allgemein wird folgendes verwendet:
    /// 1 = Breite,
    /// 2 = Dicke aller Schichten
    /// 3 = Gefachhöhe
    /// 4 = Gefachabstand
    /// </summary>
    public int maxGefachbemaßungsanzahl = 3;
    public int gefachbemaßungsbreite    = 50;
    public int gefachbemaßungsabstand   = 0;

    /// <summary>
    /// Creates new drawing parameters for the chosen control, and sets default values.
    /// </summary>
    /// <param name="control"></param>
    public EConstructionDrawingParameters(System.Windows.Forms.Control control) {
      // A null control is rejected at once, because BackColor, Width and Height dereference it on
      // every read.
      if (control == null) {
        throw new NullReferenceException();
      }
      this.control = control;
    }

    public DrawingStyle DrawingStyle { get { return drawingStyle; } set { drawingStyle = value; } }
    public bool Plain2D { get { return plain2D; } set { plain2D = value; } }
    public Color BackColor { get { return control.BackColor; } }
    public int Width { get { return control.Width; } }
    public int Height { get { return control.Height; } }

    public void SetHeatFluxDirection(HeatFluxDirection heatFluxDirection) {
      // Die Richtung des Wärmestroms wird durch das Chart für horizontale, aufsteigende oder absteigende Wärmeströme angezeigt
      switch (heatFluxDirection) {
        case HeatFluxDirection.Up:
          this.angleForDraw2DConstruction = 90;
          break;
        case HeatFluxDirection.Down:
          this.angleForDraw2DConstruction = 90;
          break;
        case HeatFluxDirection.Horizontal:
        // Horizontal and any undefined enum value share this branch: the angle is reset to 0
        // first, then an undefined value throws ArgumentOutOfRangeException. Up and Down both
        // select 90.
        default:
          this.angleForDraw2DConstruction = 0;
          if (heatFluxDirection != HeatFluxDirection.Horizontal) {
            throw new ArgumentOutOfRangeException("heatFluxDirection", heatFluxDirection, null);
          }
          break;

      }
    }
    /// <summary>
    /// Sets the reversal flag and the highest layer number together in one call.
    /// </summary>
    public void SetReversed(bool reversed, int maximumLayerNo) {
      isReversed = reversed;
      maxLayerNo = maximumLayerNo;
    }
  }
}
