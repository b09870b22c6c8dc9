using System;

namespace ZENTEFEN.Database
{
  /// <summary>
  /// Richtungsvektor im dreidimensionalen Raum (ohne Fußpunkt).
  /// Wird zusammen mit <see cref="Point3D"/> verwendet: Point3D + Arrow = Point3D, Point3D - Point3D = Arrow.
  /// </summary>
  public class Arrow
  {
    /// <summary>x-Komponente</summary>
    public float X;
    /// <summary>y-Komponente</summary>
    public float Y;
    /// <summary>z-Komponente</summary>
    public float Z;

    public Arrow(double x, double y, double z)
    {
      X = (float)x;
      Y = (float)y;
      Z = (float)z;
    }

    /// <summary>
    /// Länge des Vektors
    /// </summary>
    public double Length
    {
      get { return Math.Sqrt((double)X * X + (double)Y * Y + (double)Z * Z); }
    }

    /// <summary>
    /// Streckung des Vektors um den Faktor f.
    /// </summary>
    public static Arrow operator *(double f, Arrow a)
    {
      return new Arrow(f * a.X, f * a.Y, f * a.Z);
    }

    public static Arrow operator +(Arrow a, Arrow b)
    {
      return new Arrow(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    }

    public override string ToString()
    {
      return String.Format("({0}; {1}; {2})", X, Y, Z);
    }
  }
}
