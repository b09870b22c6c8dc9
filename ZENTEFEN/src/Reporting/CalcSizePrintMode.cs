/*
 * Three modes for size calculation when printing: Always, Individually, Never.
 */
namespace ZENTEFEN.Reporting
{
  public enum CalcSizePrintMode
  {
    Always,
    Individually,
    Never
  }
}
