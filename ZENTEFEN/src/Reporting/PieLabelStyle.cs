/*
 * Pie chart label modes: disabled, inside, outside or ellipse.
 */
namespace ZENTEFEN.Reporting
{
  public enum PieLabelStyle
  {
    Disabled,
    Inside,
    Outside,
    Ellipse
  }
}
