namespace ZENTEFEN.Reporting
{
  public enum RpTableType
  {
    Fixed,
    InputData,
    Results
  }
}
