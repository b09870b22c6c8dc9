/*
 * Only two distinct values: Fix, Mm and Fixed alias Absolute, and Auto aliases Percent.
 */
namespace ZENTEFEN.Reporting
{
  public enum RpSizeType
  {
    Absolute, Percent,
    Fix = Absolute, Mm = Absolute, Fixed = Absolute, Auto = Percent
  }
}
