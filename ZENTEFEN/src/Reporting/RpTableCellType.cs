/*
 * Table cell roles, each with variants for odd rows or odd columns.
 */
namespace ZENTEFEN.Reporting
{
  public enum RpTableCellType
  {
    ColumnHeader,
    ColumnHeaderOddColumns,
    RowHeader,
    RowHeaderOddRows,
    ResultRow,
    ResultRowOddColumns,
    ResultColumn,
    ResultColumnOddRows,
    Data,
    DataOddRows,
    DataOddColumns,
    DataOddRowsAndColumns
  }
}
