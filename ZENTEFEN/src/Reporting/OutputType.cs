/*
 * Target output formats: RTF, PDF or HTML.
 */
namespace ZENTEFEN.Reporting
{
  public enum OutputType
  {
    Rtf,
    Pdf,
    Html
  }
}
