/*
 * Unit conversion factors between EMU, points, twentieth points and millimetres, plus the A4 page
 * size in mm. For example, 10 mm × TwipsPerMm ≈ 566.93 twips.
 */
namespace ZENTEFEN.Reporting
{
  public static class C
  {
    public const double EmuPerPoint = 12700;
    public const double EmuPerMm = 36000;

    public const double PointPerInch = 72;
    public const double MmPerInch = 25.4;
    public const double PointPerMm = PointPerInch / MmPerInch; // = 2,834645669291339
    /// <summary>
    /// 1440 twentieth points per inch (72 × 20), divided by 25.4 mm per inch.
    /// </summary>
    public const double TwentiethPointPerMm = 1440 / MmPerInch; // = 56,69291338582678
    public const double MmPerTwentiethPoint = 1.0 / TwentiethPointPerMm; // = 0,017638888888888888

    // NOTE: YES, this is INTENTIONALLY the same thing as twentiethpoints because twips are twentiethpoints
    public const double TwipsPerMm = TwentiethPointPerMm;
    public const double MmPerTwips = MmPerTwentiethPoint;

    public const double A4PageWidthInMm = 210.0;
    public const double A4PageHeightInMm = 297.0;
  }
}
