namespace ZENTEFEN.Reporting
{
  public enum RpSizeType
  {
    Absolute, Percent
  }
}
