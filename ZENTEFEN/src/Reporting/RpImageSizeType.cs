/*
 * Image sizing modes; Fix, AutoSize and ShrinkToFit alias the three base values.
 */
namespace ZENTEFEN.Reporting
{
  public enum RpImageSizeType
  {
    Width, Height, WidthAndHeight,
    Fix = WidthAndHeight, AutoSize = Height, ShrinkToFit = Width
  }
}
