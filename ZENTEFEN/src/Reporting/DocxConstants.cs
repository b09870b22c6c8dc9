/*
 * Internal set of unit factors and A4 dimensions with the same values as C.
 */
namespace ZENTEFEN.Reporting
{
  internal static class DocxConstants
  {
    public const double EmuPerPoint = 12700;
    /// <summary>
    /// Follows from 914400 EMU per inch (12700 × 72) divided by 25.4 mm per inch.
    /// </summary>
    public const double EmuPerMm = 36000;

    public const double PointPerInch = 72;
    public const double MmPerInch = 25.4;
    public const double PointPerMm = PointPerInch / MmPerInch;
    public const double TwentiethPointPerMm = 1440 / MmPerInch;
    public const double MmPerTwentiethPoint = 1.0 / TwentiethPointPerMm;

    public const double TwipsPerMm = TwentiethPointPerMm;
    public const double MmPerTwips = MmPerTwentiethPoint;

    public const double A4PageWidthInMm = 210.0;
    public const double A4PageHeightInMm = 297.0;
  }
}
