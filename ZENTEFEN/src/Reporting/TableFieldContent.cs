/*
 * Kinds of content a table field can hold, from text to color bars.
 */
namespace ZENTEFEN.Reporting
{
  public enum TableFieldContent
  {
    Text,
    RTF,
    PTF,
    Image,
    UserDraw,
    ColorBar
  }
}
