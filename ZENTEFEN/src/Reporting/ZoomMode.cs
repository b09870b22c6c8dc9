/*
 * Zoom settings: actual size, full page, page width, two pages, custom.
 */
namespace ZENTEFEN.Reporting
{
  public enum ZoomMode
  {
    ActualSize, FullPage, PageWidth, TwoPages, Custom
  }
}
