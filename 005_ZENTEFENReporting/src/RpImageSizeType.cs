namespace ZENTEFEN.Reporting
{
  public enum RpImageSizeType
  {
    Width, Height, WidthAndHeight
  }
}
