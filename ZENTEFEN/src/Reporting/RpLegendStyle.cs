/*
 * Legend layouts: entries in a column, a row or a table.
 */
namespace ZENTEFEN.Reporting
{
  public enum RpLegendStyle
  {
    Column,
    Row,
    Table
  }
}
