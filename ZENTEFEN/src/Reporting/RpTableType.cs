/*
 * Three table kinds; HeaderLeft, NonFixed and PageFit alias them.
 */
namespace ZENTEFEN.Reporting
{
  public enum RpTableType
  {
    Fixed,
    InputData,
    Results,
    HeaderLeft = Results, NonFixed = InputData, PageFit = Fixed
  }
}
