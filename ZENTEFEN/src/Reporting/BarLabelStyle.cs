/*
 * Placement choices for bar chart labels, plus an Undefined value.
 */
namespace ZENTEFEN.Reporting
{
  public enum BarLabelStyle
  {
    Outside,
    Left,
    Right,
    Center,
    Undefined
  }
}
