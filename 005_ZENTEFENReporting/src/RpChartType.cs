namespace ZENTEFEN.Reporting
{
  public enum RpChartType
  {
    Pie,
    Bar,
    Column,
    StackedColumn,
    GroupedBar,
  }
}
