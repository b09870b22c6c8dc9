/*
 * Chart kinds; Columns is an alias with Column's value.
 */
namespace ZENTEFEN.Reporting
{
  public enum RpChartType
  {
    Pie,
    Bar,
    Column,
    Columns = Column,
    StackedColumn,
    GroupedBar,
  }
}
