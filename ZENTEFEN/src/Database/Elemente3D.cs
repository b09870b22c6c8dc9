/*
 * Maps 3D geometry to 2D screen points and draws it with GDI+. Point3D holds single-precision
 * coordinates and projects itself by rotating with the three Euler angles from
 * EConstructionDrawingParameters, then scaling and offsetting by the control centre. Vector and
 * Rectangle3D use that projection to draw a captioned line and a filled or outlined quadrilateral.
 * Cuboid keeps eight corners and six Rectangle3D faces, rebuilt whenever its centre or an extent
 * is set. On each Draw it paints one face of every opposite pair, chosen by the rotated face
 * midpoint's Z, with the axis arrows drawn before or after the faces.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ZENTEFEN.Database
{
public class Point3D {
  public float X;
  public float Y;
  public float Z;
  
  /// <summary>
  /// Doubles are narrowed to float, so every later calculation works on single-precision values.
  /// </summary>
  public Point3D(double X, double Y, double Z) {
    this.X = (float)X;
    this.Y = (float)Y;
    this.Z = (float)Z;
  }

  /// <summary>
  /// Computes X' = Z·cos φ − X·sin φ and Z' = Z·sin φ + X·cos φ, with Y unchanged; at φ = 0 this
  /// swaps X and Z.
  /// </summary>
  static Point3D RotateY(Point3D p, float phi) {
    return new Point3D(
      p.Z * Math.Cos(phi) - p.X * Math.Sin(phi),
      p.Y,
      p.Z * Math.Sin(phi) + p.X * Math.Cos(phi)
    );
  }
  /// <summary>
  /// Computes X' = X·sin φ + Y·cos φ and Y' = X·cos φ − Y·sin φ, with Z unchanged; at φ = 0 this
  /// swaps X and Y.
  /// </summary>
  static Point3D RotateZ(Point3D p, float phi) {
    return new Point3D(
      p.X * Math.Sin(phi) + p.Y * Math.Cos(phi),
      p.X * Math.Cos(phi) - p.Y * Math.Sin(phi),
      p.Z
    );
  }

  /// <summary>
  /// Projects a 3D point into the 2D drawing space (picbDraw)
  /// </summary>
  internal PointF Project(EConstructionDrawingParameters drawingParameters) {
    // Takes the angles from drawingParameters, so every point drawn in one pass shares the same
    // view.
    return ProjectEuler(this, drawingParameters.alphaEuler, drawingParameters.betaEuler, drawingParameters.gammaEuler, drawingParameters);
  }



  static PointF ProjectEuler(  
    Point3D p,
    float alpha, float beta, float gamma,   // Drehwinkel in Bogenmaß
    EConstructionDrawingParameters drawingParameters
  ) {
    // Only X and Y of the rotated point are kept and Z is dropped, giving a parallel projection.
    // Example: rotated X = 10, scaleX = 2, scaleXUser = 1.5 and centerX = 100 give 10 × 2 × 1.5 +
    // 100 = 130.
    Point3D p1 = RotateEuler(p,alpha,beta,gamma);
    return new PointF(
      (float)(p1.X * drawingParameters.scaleX * drawingParameters.scaleXUser + drawingParameters.centerX),
      (float)(p1.Y * drawingParameters.scaleY * drawingParameters.scaleYUser + drawingParameters.centerY)
    );
  }

  /// <summary>
  /// Rotates a 3D point by gamma around the z-axis, then by beta around the y-axis, then by alpha around the z-axis.
  /// </summary>
  public static Point3D RotateEuler(
    Point3D p,
    float alpha, float beta, float gamma
  ) {
    Point3D p2;
    Point3D p1;

    // Order matters: gamma first, beta second, alpha last. With all three angles 0 the point (0,
    // 0, 0.5) stays (0, 0, 0.5), then becomes (0.5, 0, 0), then (0, 0.5, 0).
    p2 = RotateZ(p,gamma);
    p1 = RotateY(p2,  beta);
    p2 = RotateZ(p1,alpha);
    return p2;
  }

  /// <summary>
  /// Rotates Point3D p around Arrow arrow by theta (rad).
  /// </summary>
  /// <param name="p">point to be rotated</param>
  /// <param name="arrow">axis around which to rotate</param>
  /// <param name="theta">angle in rad</param>
  public static Point3D RotateAxis(
    Point3D p,
    Arrow arrow,
    double theta
  ) {
    // Applies the axis-angle rotation matrix row by row; it is a pure rotation only when arrow has
    // unit length, and nothing here scales it. Example: arrow (0, 0, 1) and theta = π/2 turn (1,
    // 0, 0) into about (0, 1, 0).
    Point3D p2 = new Point3D(0,0,0);
    float ct = (float)(Math.Cos(theta));
    float st = (float)(Math.Sin(theta));

    p2.X = (float)((ct + arrow.X * arrow.X * (1-ct))) * p.X;
    p2.X += (float)((arrow.X * arrow.Y * (1-ct) - arrow.Z * st)) * p.Y;
    p2.X += (float)((arrow.X * arrow.Z * (1-ct) + arrow.Y * st)) * p.Z;

    p2.Y = (float)((arrow.X * arrow.Y * (1-ct) + arrow.Z * st)) * p.X;
    p2.Y += (float)((ct + arrow.Y * arrow.Y * (1-ct))) * p.Y;
    p2.Y += (float)((arrow.Y * arrow.Z * (1-ct) - arrow.X * st)) * p.Z;

    p2.Z = (float)((arrow.X * arrow.Z * (1-ct) - arrow.Y * st)) * p.X;
    p2.Z += (float)((arrow.Y * arrow.Z * (1-ct) + arrow.X * st)) * p.Y;
    p2.Z += (float)((ct + arrow.Z * arrow.Z * (1-ct))) * p.Z;

    return p2;
  }

  /// <summary>
  /// Offsets a point by an Arrow and returns a new point, leaving both operands unchanged.
  /// </summary>
  public static Point3D operator +(Point3D p1, Arrow p2) {
    return new Point3D(
      p1.X + p2.X,
      p1.Y + p2.Y,
      p1.Z + p2.Z
    );
  }

  /// <summary>
  /// Returns the difference of two points as an Arrow; Cuboid uses it to derive face sides from
  /// corners.
  /// </summary>
  public static Arrow operator -(Point3D p1, Point3D p2) {
    return new Arrow(
      p1.X - p2.X,
      p1.Y - p2.Y,
      p1.Z - p2.Z
    );
  }
}

/// <summary>
/// Vektor im dreidimensionalen Raum
/// </summary>
public class Vector {
  /// <summary>
  /// Position des Fußpunkts des Vektors
  /// </summary>
  public Point3D Position;
  /// <summary>
  /// Richtung des Vektors
  /// </summary>
  public Arrow Direction;
  /// <summary>
  /// Stift für die Darstellung
  /// </summary>
  public Pen pen = Pens.Pink;
  /// <summary>
  /// Text am Kopf des Vektors
  /// </summary>
  public string  text = "";

  /// <summary>
  /// Constructor
  /// </summary>
  public Vector() {
    Position = new Point3D(0,0,0);
    Direction = new Arrow(0,0,0);
  }
  /// <summary>
  /// Both ends are projected on each call, and the caption is placed at the projected head using
  /// the shared captionFont and a black brush.
  /// </summary>
  internal void Draw(System.Drawing.Graphics gr, EConstructionDrawingParameters drawingParameters) {
    gr.DrawLine(
      pen,
      Position.Project(drawingParameters),
      (Position + Direction).Project(drawingParameters)
    );
    gr.DrawString(text, drawingParameters.captionFont, Brushes.Black, (Position + Direction).Project(drawingParameters));
  }
}



public class Rectangle3D {
  public Point3D Position;
  public Arrow xSide;
  public Arrow ySide;
  public Brush brush;
  public Color color3DBorder = Color.Black;

  /// <summary>
  /// Fills the parallelogram Position, +xSide, +xSide+ySide, +ySide in screen space. FillPolygon
  /// rejects a null brush, and the faces built by Cuboid start with brush set to null.
  /// </summary>
  internal void Draw(Graphics gr, EConstructionDrawingParameters drawingParameters) {
    PointF[] Surface = new PointF[] {
      Position.Project(drawingParameters),
      (Position + xSide).Project(drawingParameters),
      (Position + xSide + ySide).Project(drawingParameters),
      (Position + ySide).Project(drawingParameters)
    };
    gr.FillPolygon(brush, Surface);
  }
  internal void DrawBorder(Graphics gr, EConstructionDrawingParameters drawingParameters) {
    // A new pen is created on every call and disposed when the using block ends.
    using(Pen pen = new Pen(color3DBorder)) { 
      PointF[] Surface = new PointF[] {
        Position.Project(drawingParameters),
        (Position + xSide).Project(drawingParameters),
        (Position + xSide + ySide).Project(drawingParameters),
        (Position + ySide).Project(drawingParameters)
      };
      gr.DrawPolygon(pen, Surface);
    }
  }

  /// <summary>
  /// Returns the face centre after the Euler rotation but before scaling and offset, so its Z can
  /// be compared for depth. The scale and centre in drawingParameters play no part. Example: the +Z
  /// face of a unit cuboid gives (0, 0, 0.5) before rotation.
  /// </summary>
  public Point3D MidPoint(EConstructionDrawingParameters drawingParameters) {
    return Point3D.RotateEuler(
      new Point3D(
        Position.X + xSide.X/2  + ySide.X/2,
        Position.Y + xSide.Y/2  + ySide.Y/2,
        Position.Z + xSide.Z/2  + ySide.Z/2
      ),
      drawingParameters.alphaEuler,
      drawingParameters.betaEuler,
      drawingParameters.gammaEuler
    );
  }


  
}


/// <summary>
/// Regularly shaped 3D solid (cuboid) around its symmetrical center, with arrows for its axes
/// </summary>
public class Cuboid {
  public bool draw3DBorders = false;
  public Color color3DBorders = Color.Black;

  #region Private variables

  /// <summary>
  /// Backing fields; writing them directly skips CreateEdges, and only the constructor does so.
  /// </summary>
  private Point3D _center = new Point3D(0,0,0);
  private double _xExtent;
  private double _yExtent;
  private double _zExtent;

  #endregion

  /// <summary>
  /// 3D-coordinates of the 8 edges of the cuboid
  /// </summary>
  public Point3D[] edges;
  /// <summary>
  /// Each setter of center and of the extents rebuilds all corners, faces and axes, so the faces
  /// always match the current size.
  /// </summary>
  public Point3D center {
    get {
      return _center;
    }
    set {
      _center = value;
      CreateEdges();
    }
  }
  /// <summary>
  /// Size of the cuboid in x-direction
  /// </summary>
  public double xExtent {
    get {
      return _xExtent;
    }
    set {
      _xExtent = value;
      CreateEdges();
    }
  }

  /// <summary>
  /// Size of the cuboid in y-direction
  /// </summary>
  public double yExtent {
    get {
      return _yExtent;
    }
    set {
      _yExtent = value;
      CreateEdges();
    }
  }

  /// <summary>
  /// Size of the cuboid in z-direction
  /// </summary>
  public double zExtent {
    get {
      return _zExtent;
    }
    set {
      _zExtent = value;
      CreateEdges();
    }
  }

  Vector xAxis = new Vector();
  Vector yAxis = new Vector();
  Vector zAxis = new Vector();
  /// <summary>
  /// if true, draw axes accross the cuboid
  /// </summary>
  public bool axes = true;
  /// <summary>
  /// Read only inside CreateEdges, so a new value shows only after an extent or the centre is set
  /// again.
  /// </summary>
  public double axesRelativeLength = 1.2;

  Pen arrowPen = new Pen(Brushes.Black);

  Rectangle3D _faceXYposZ;
  Rectangle3D _faceXYnegZ;
  Rectangle3D _faceYZposX;
  Rectangle3D _faceYZnegX;
  Rectangle3D _faceZXposY;
  Rectangle3D _faceZXnegY;

  /// <summary>
  /// Each face has its own VirtualDrawingArea, created in the constructor with the same drawing
  /// parameters; Draw hands the matching Rectangle3D to it.
  /// </summary>
  public VirtualDrawingArea paintFaceXYposZ;
  public VirtualDrawingArea paintFaceXYnegZ;
  public VirtualDrawingArea paintFaceYZposX;
  public VirtualDrawingArea paintFaceYZnegX;
  public VirtualDrawingArea paintFaceZXposY;
  public VirtualDrawingArea paintFaceZXnegY;
  

  /// <summary>
  /// Constructor for a cuboid.
  /// Specify the center of the cuboid and its length in x-y-z direction to create the cuboid.
  /// </summary>
  public Cuboid(Point3D center, double xExtent, double yExtent, double zExtent, EConstructionDrawingParameters drawingParameters) {
    _center = center;
    _xExtent = xExtent;
    _yExtent = yExtent;
    _zExtent = zExtent;
    // The array and the paint areas must exist before CreateEdges, which writes into edges.
    edges = new Point3D[8];
    paintFaceXYposZ = new VirtualDrawingArea(drawingParameters);
    paintFaceXYnegZ = new VirtualDrawingArea(drawingParameters);
    paintFaceYZposX = new VirtualDrawingArea(drawingParameters);
    paintFaceYZnegX = new VirtualDrawingArea(drawingParameters);
    paintFaceZXposY = new VirtualDrawingArea(drawingParameters);
    paintFaceZXnegY = new VirtualDrawingArea(drawingParameters);
    CreateEdges();
  }

  /// <summary>
  /// constructor for a unit cuboid
  /// </summary>
  public Cuboid(EConstructionDrawingParameters drawingParameters) : this( new Point3D(0, 0, 0), 1, 1, 1, drawingParameters) { }

  /// <summary>
  /// fill edges array; xAxis, yAxis and zAxis arrows
  /// </summary>
  private void CreateEdges() {
    
    // Corners are laid out around the origin, not around _center. Corners 0–3 lie at −z/2 and
    // corners 4–7 at +z/2, each ring running (−x,−y), (+x,−y), (+x,+y), (−x,+y). For extents 2, 4
    // and 6, corner 6 is (1, 2, 3).
    edges[0] = new Point3D(-_xExtent / 2, -_yExtent / 2, -_zExtent / 2);
    edges[1] = new Point3D(+_xExtent / 2, -_yExtent / 2, -_zExtent / 2);
    edges[2] = new Point3D(+_xExtent / 2, +_yExtent / 2, -_zExtent / 2);
    edges[3] = new Point3D(-_xExtent / 2, +_yExtent / 2, -_zExtent / 2);
    edges[4] = new Point3D(-_xExtent / 2, -_yExtent / 2, +_zExtent / 2);
    edges[5] = new Point3D(+_xExtent / 2, -_yExtent / 2, +_zExtent / 2);
    edges[6] = new Point3D(+_xExtent / 2, +_yExtent / 2, +_zExtent / 2);
    edges[7] = new Point3D(-_xExtent / 2, +_yExtent / 2, +_zExtent / 2);
    
    // Each face is anchored at one corner, with two side arrows to neighbouring corners, so its
    // midpoint sits at the centre of that face; e.g. _faceXYposZ gives (0, 0, +z/2).
    _faceXYposZ = new Rectangle3D();
    _faceXYposZ.Position = edges[4];
    _faceXYposZ.xSide = edges[5] - edges[4];
    _faceXYposZ.ySide = edges[7] - edges[4];
    _faceXYposZ.brush = null;
    
    _faceXYnegZ = new Rectangle3D();
    _faceXYnegZ.Position = edges[2];
    _faceXYnegZ.xSide = edges[3] - edges[2];
    _faceXYnegZ.ySide = edges[1] - edges[2];
    _faceXYnegZ.brush = null;
    
    _faceYZposX = new Rectangle3D();
    _faceYZposX.Position = edges[1];
    _faceYZposX.xSide = edges[2] - edges[1];
    _faceYZposX.ySide = edges[5] - edges[1];
    _faceYZposX.brush = null;
    
    _faceYZnegX = new Rectangle3D();
    _faceYZnegX.Position = edges[3];
    _faceYZnegX.xSide = edges[0] - edges[3];
    _faceYZnegX.ySide = edges[7] - edges[3];
    _faceYZnegX.brush = null;
    
    _faceZXposY = new Rectangle3D();
    _faceZXposY.Position = edges[2];
    _faceZXposY.xSide = edges[3] - edges[2];
    _faceZXposY.ySide = edges[6] - edges[2];
    _faceZXposY.brush = null;
    
    _faceZXnegY = new Rectangle3D();
    _faceZXnegY.Position = edges[0];
    _faceZXnegY.xSide = edges[1] - edges[0];
    _faceZXnegY.ySide = edges[4] - edges[0];
    _faceZXnegY.brush = null;
    
    arrowPen.EndCap = LineCap.ArrowAnchor;

    // All three axes start at corner 0 and run along one axis for axesRelativeLength times that
    // extent. With the default 1.2 and xExtent 2, the X arrow is 2.4 long.
    xAxis = new Vector();
    xAxis.Direction = new Arrow(axesRelativeLength * xExtent, 0, 0);
    xAxis.Position = new Point3D(-xExtent / 2,-yExtent / 2,-zExtent / 2);
    xAxis.pen = arrowPen;
    xAxis.text = "X";

    yAxis = new Vector();
    yAxis.Direction = new Arrow(0, axesRelativeLength * yExtent, 0);
    yAxis.Position = new Point3D(-xExtent / 2,-yExtent / 2,-zExtent / 2);
    yAxis.pen = arrowPen;
    yAxis.text = "Y";

    zAxis = new Vector();
    zAxis.Direction = new Arrow(0, 0, axesRelativeLength * zExtent);
    zAxis.Position = new Point3D(-xExtent / 2,-yExtent / 2,-zExtent / 2);
    zAxis.pen = arrowPen;
    zAxis.text = "Z";

  }

  internal void Draw(Graphics gr, EConstructionDrawingParameters drawingParameters) {
    // An axis whose linked face is in front (rotated midpoint Z above center.Z) is drawn here, so
    // the faces painted next cover it. The others are drawn after the faces, so each axis is drawn
    // exactly once.
    if (axes) {
      if (_faceZXposY.MidPoint(drawingParameters).Z > this.center.Z) xAxis.Draw(gr, drawingParameters);
      if (_faceXYposZ.MidPoint(drawingParameters).Z > this.center.Z) yAxis.Draw(gr, drawingParameters);
      if (_faceYZposX.MidPoint(drawingParameters).Z > this.center.Z) zAxis.Draw(gr, drawingParameters);
    }

    // Only one face of each opposite pair is painted: the positive face when its rotated midpoint
    // Z exceeds center.Z, otherwise the negative one. With all Euler angles 0, the +Z face
    // midpoint rotates to Z = 0, so for a cuboid at the origin the −Z face is painted.
    if (_faceXYposZ.MidPoint(drawingParameters).Z > this.center.Z) {
      paintFaceXYposZ.Draw3D(gr, _faceXYposZ, draw3DBorders, color3DBorders);
    }
    else {
      paintFaceXYnegZ.Draw3D(gr, _faceXYnegZ, draw3DBorders, color3DBorders);
    }
    
    if (_faceYZposX.MidPoint(drawingParameters).Z > this.center.Z) {
      paintFaceYZposX.Draw3D(gr, _faceYZposX, draw3DBorders, color3DBorders);
    }
    else {
      paintFaceYZnegX.Draw3D(gr, _faceYZnegX, draw3DBorders, color3DBorders);
    }
    
    if (_faceZXposY.MidPoint(drawingParameters).Z > this.center.Z) {
      paintFaceZXposY.Draw3D(gr, _faceZXposY, draw3DBorders, color3DBorders);
    }
    else {
      paintFaceZXnegY.Draw3D(gr, _faceZXnegY, draw3DBorders, color3DBorders);
    }
    
    if (axes) {
      if (!(_faceZXposY.MidPoint(drawingParameters).Z > this.center.Z)) xAxis.Draw(gr, drawingParameters);
      if (!(_faceXYposZ.MidPoint(drawingParameters).Z > this.center.Z)) yAxis.Draw(gr, drawingParameters);
      if (!(_faceYZposX.MidPoint(drawingParameters).Z > this.center.Z)) zAxis.Draw(gr, drawingParameters);
    }
  }
}

}
