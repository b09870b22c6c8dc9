/*
 * Holds a report table as a list of rows of cells plus column definitions, and works out how each
 * cell is styled and sized for layout. Rows are built by MakeRow, which wraps each content value
 * in one cell, marks color-bar columns and sizes rows that hold rotated text; AddRow and AddRowPTF
 * then append the result. A cell's style comes from TableStyle, keyed by the cell type that
 * GetCellTypeFromPosition derives from the header and last-row/column counts. Color-bar extents
 * are computed once per column and cached on that column. GetMinimalHeight uses GetWidths to
 * measure wrapped text at 96 pixels per inch.
 */
using System;

namespace ZENTEFEN.Reporting
{
    [Serializable]
    public class RpItemTable : RpItemBase
    {
        /// <summary>
        /// Backing list for Rows and both indexers; changed only through AddRow, InsertRow,
        /// RemoveRowAt and the column-removal methods.
        /// </summary>
        internal System.Collections.Generic.List<RpTableRow> rows = new System.Collections.Generic.List<RpTableRow>();
        public bool suppressInExcel = false;
        /// <summary>
        /// Table-wide column definitions. MakeRow indexes this list by cell position when it meets
        /// a color bar, so it must be at least as long as any row holding one. A row's own Columns
        /// list, when set, takes its place in GetMinimalHeight.
        /// </summary>
        public System.Collections.Generic.List<RpTableColumn> Columns =
            new System.Collections.Generic.List<RpTableColumn>();
        private RpTableStyle tableStyle;
        public RpTableType type;
        /// <summary>
        /// Used only by GetMinimalHeight when NoPageBreakInside is false: rows 0 through
        /// MinimumRows count, so the default of 3 measures four rows.
        /// </summary>
        public int MinimumRows = 3;
        /// <summary>
        /// These four counts set how many leading and trailing rows and columns
        /// GetCellTypeFromPosition treats as header or result cells.
        /// </summary>
        public int NumHeaderRow;
        public int NumHeaderCol;
        public int NumLastRow;
        public int NumLastCol;
        public bool NoPageBreakInside;
        public bool RenderAsGraphics = false;
        public float XDpi = 600f;
        public float YDpi = 600f;

        public RpItemTable(string name, bool suppressInExcel, RpTableType type)
        {
            Name = name;
            this.suppressInExcel = suppressInExcel;
            this.type = type;
            InitTableStyle(type);
        }

        private void InitTableStyle(RpTableType type)
        {
            // Wraps the default style for the given type in a new RpTableStyle; unlike the setter,
            // the table itself is not passed in.
            tableStyle = new RpTableStyle(Reporting.DefaultStyleCollection.GetTableStyle(type));
        }

        public RpTableStyle TableStyle
        {
            get => tableStyle;
            // An existing style object is reinitialised from value, so the same instance is kept.
            // Only when none exists is a new one built, with this table passed in.
            set
            {
                if (tableStyle != null)
                    tableStyle.InitFromTableStyle(value);
                else
                    tableStyle = new RpTableStyle(value, this);
            }
        }

        public System.Collections.Generic.IEnumerable<RpTableRow> Rows
        {
            get { return rows; }
        }

        /// <summary>
        ///     Indexer to access a table cell. The returned cell can be modified directly using dot-notation
        /// </summary>
        public RpTableCell this[int row, int column]
        {
            // Resolves the row first and then the column. An out-of-range row index throws from
            // the underlying List.
            get { return this[row][column]; }
        }

        /// <summary>
        ///     Indexer to access a table row. The returned row can be modified directly using dot-notation
        /// </summary>
        public RpTableRow this[int row]
        {
            get { return rows[row]; }
        }

        /// <summary>
        ///     The number of rows in the table
        /// </summary>
        public int RowCount
        {
            get { return rows.Count; }
        }

        /// <summary>
        /// Classifies a cell for styling. For example, with one header row, one header column, one
        /// last row and 5 rows, the cell at row 2, column 3 is not a header or result cell. Its
        /// column parity is (3-1)%2=0 and its row parity is (2-1)%2=1, so it is DataOddRows.
        /// </summary>
        internal RpTableCellType GetCellTypeFromPosition(RpTableCell cell)
        {
            if (cell.row.table != this)
                throw new Exception("cell must belong to table");
            var x = cell.ColumnIndex;
            var y = cell.RowIndex;

            var row = y < NumHeaderRow;
            var col = x < NumHeaderCol;
            // Last rows are counted against the table's RowCount, but last columns are counted
            // against this cell's own row, so rows of different lengths each get their own result
            // column.
            var rowLast = y >= RowCount - NumLastRow;
            var colLast = x >= cell.row.CellCount - NumLastCol;
            // Parity is counted from the first data row or column, so that row or column is even.
            // For indices before the offset, C#'s % gives a negative result, which never counts as
            // odd.
            var rowOdd = (cell.RowIndex - NumHeaderRow)%2 == 1;
            var colOdd = (cell.ColumnIndex - NumHeaderCol)%2 == 1;
            // Header rows take precedence over header columns, which take precedence over result
            // rows and then result columns. A corner cell that is in both a header row and a
            // header column is therefore a column header.
            if (row)
            {
                if (!colOdd)
                    return RpTableCellType.ColumnHeader;
                return RpTableCellType.ColumnHeaderOddColumns;
            }

            if (col)
            {
                if (!rowOdd)
                    return RpTableCellType.RowHeader;
                return RpTableCellType.RowHeaderOddRows;
            }

            if (rowLast)
            {
                if (!colOdd)
                    return RpTableCellType.ResultRow;
                return RpTableCellType.ResultRowOddColumns;
            }

            if (colLast)
            {
                if (!rowOdd)
                    return RpTableCellType.ResultColumn;
                return RpTableCellType.ResultColumnOddRows;
            }

            // Data cells test column parity before row parity, so a cell that is odd on both axes
            // gets the combined type.
            if (colOdd)
            {
                if (!rowOdd)
                    return RpTableCellType.DataOddColumns;
                return RpTableCellType.DataOddRowsAndColumns;
            }

            if (!rowOdd)
                return RpTableCellType.Data;
            return RpTableCellType.DataOddRows;
        }


        /// <summary>
        ///     Removes a row at a specific position
        /// </summary>
        public void RemoveRowAt(int position)
        {
            // Later rows shift up by one position.
            rows.RemoveAt(position);
        }

        public void SetColumns(params RpTableColumn[] cols)
        {
            // Replaces the whole list, together with any color-bar values cached on the old
            // columns. Calling it with no arguments leaves an empty list.
            Columns = new System.Collections.Generic.List<RpTableColumn>(cols);
        }

        public void AddColumn(RpTableColumn column)
        {
            // Columns is a public field that may have been set to null, so the list is recreated
            // before adding.
            if (Columns == null)
                Columns = new System.Collections.Generic.List<RpTableColumn>();
            Columns.Add(column);
        }

        /// <summary>
        ///     Adds a row to the table. Strings are converted to RpContentText cells, with the isPTF-flag set
        ///     when the string contains a '|'.
        /// </summary>
        public RpTableRow AddRowPTF(params object[] contents)
        {
            // Works on a copy, so the caller's array is unchanged. A string such as "a|b" gets the
            // flag set and "ab" does not. Other values, null included, pass through to MakeRow
            // unchanged.
            var cont = new object[contents.Length];
            for (var i = 0; i < contents.Length; ++i)
            {
                if (contents[i] is string)
                    cont[i] = new RpContentText(contents[i] as string, (contents[i] as string).Contains("|"));
                else
                    cont[i] = contents[i];
            }
            return AddRow(cont);
        }


        /// <summary>
        ///     Adds a row to the table. Strings are converted to RpContentText cells.
        /// </summary>
        public RpTableRow AddRow(params object[] contents)
        {
            // Appends at the end, so the new row's index equals the previous RowCount.
            var row = MakeRow(contents);
            rows.Add(row);
            return row;
        }

        public void InsertRow(int position, RpTableRow row)
        {
            // The row is inserted as given. The color-bar marking and rotated-text sizing happen
            // only when the row comes from MakeRow.
            rows.Insert(position, row);
        }

        /// <summary>
        /// Builds a row without adding it to the table, so the row can also go to InsertRow.
        /// </summary>
        public RpTableRow MakeRow(params object[] contents)
        {
            var row = new RpTableRow(this);
            // i tracks the column position; each content value yields exactly one cell.
            var i = 0;
            double rotatedTextHeight = 0;
            foreach (var con in contents)
            {
                // Null becomes an empty unflagged text cell. Strings become unflagged text. Any
                // other non-content value goes through ToString, so 42 becomes "42".
                if (con == null)
                    row.AddCell(new RpContentText("", false));
                else if (con is string)
                    row.AddCell(new RpContentText(con as string, false));
                else if (con is RpContentBase)
                {
                    // Flags the matching table column for the color-bar extent methods. This
                    // throws if Columns has fewer than i+1 entries.
                    if (con is RpContentColorBar)
                        Columns[i].hasColorBar = true;
                    else if (con is RpContentRotatedText)
                        rotatedTextHeight = Math.Max(rotatedTextHeight, (con as RpContentRotatedText).Height);
                    row.AddCell(con as RpContentBase);
                }
                else
                    row.AddCell(new RpContentText(con.ToString(), false));
                ++i;
            }
            // Padding is always taken from the Fixed default style, whatever this table's type is.
            // For example, a rotated height of 20 with paddings of 1 and 1 gives an absolute row
            // height of 22.
            if (rotatedTextHeight > 0)
            {
                // height of row must be at least as high as the height of the rotated text
                row.Height = rotatedTextHeight + Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.Fixed).TableDefaultStyle.TopPadding +
                                Reporting.DefaultStyleCollection.GetTableStyle(RpTableType.Fixed).TableDefaultStyle.BottomPadding;
                row.RowSizeType = RpRowSizeType.Absolute;
            }
            return row;
        }

        /// <summary>
        /// Combines the per-column extents of every flagged column, taking the largest maxima and
        /// the smallest minimum width. If no column is flagged, all three outputs are 0.
        /// </summary>
        public void GetCellColorBarExtents(System.Drawing.Graphics graphics, out double maxValue,
            out double maxTextExtent, out double minWidth)
        {
            maxValue = 0;
            maxTextExtent = 0;
            minWidth = Double.MaxValue;

            var i = 0;
            foreach (var col in Columns)
            {
                if (col.hasColorBar)
                {
                    double maxV;
                    double maxT;
                    double minW;
                    GetCellColorBarExtents(i, graphics, out maxV, out maxT, out minW);
                    maxValue = Math.Max(maxV, maxValue);
                    maxTextExtent = Math.Max(maxT, maxTextExtent);
                    minWidth = Math.Min(minWidth, minW);
                }
                ++i;
            }

            // Resets the sentinel so callers never receive Double.MaxValue.
            if (minWidth == Double.MaxValue)
                minWidth = 0;
        }

        public void GetCellColorBarExtents(int col, System.Drawing.Graphics graphics, out double maxValue,
            out double maxTextExtent, out double minWidth)
        {
            maxValue = 0;
            maxTextExtent = 0;
            minWidth = Double.MaxValue;
            // Only the upper bound is checked here; a negative index throws from the list access.
            if (col >= Columns.Count)
                throw new EBaseException("GetCellColorBarExtents: col too large");
            var c = Columns[col];
            // The flag is set before the loop, so these values are computed only on the first call
            // for this column. Nothing in this class clears the flag.
            if (!c.cellColorBarMaxValuesSet)
            {
                c.cellColorBarMaxValuesSet = true;
                c.cellColorBarMinWidth = Double.MaxValue;
                for (var r = 0; r < RowCount; ++r)
                {
                    var row = rows[r];
                    // Rows too short to reach this column, and cells that hold other content, are
                    // skipped.
                    if (row.CellCount > col && row[col].Content is RpContentColorBar)
                    {
                        var cell = row[col];
                        var content = cell.Content as RpContentColorBar;
                        c.cellColorBarMaxValue = Math.Max(c.cellColorBarMaxValue, content.Value);
                        var text = content.LabelText;
                        var cellStyle = cell.Style;
                        var extent = graphics.MeasureString(text, RpFont.GetSystemFont(cellStyle));
                        c.cellColorBarMaxTextExtent = Math.Max(c.cellColorBarMaxTextExtent, extent.Width);
                        // The space left for the bar is the column width minus both paddings and
                        // the text-to-bar distance. For example, width 40 with paddings of 2 and 2
                        // and a distance of 3 gives 33.
                        c.cellColorBarMinWidth = Math.Min(
                            c.Width - cellStyle.LeftPadding - cellStyle.RightPadding - content.textBarDistance,
                            c.cellColorBarMinWidth);
                    }
                }
                // With no color-bar cells, the minimum width falls back to 0.
                if (c.cellColorBarMinWidth == Double.MaxValue)
                    c.cellColorBarMinWidth = 0;
            }
            maxValue = c.cellColorBarMaxValue;
            maxTextExtent = c.cellColorBarMaxTextExtent;
            minWidth = c.cellColorBarMinWidth;
        }

        public static double ConvertPxToMillimeter(double value, double dpi)
        {
            // For example, 96 px at 96 dpi gives 25.4 mm.
            return value*25.4/dpi; // 25.4 mm = 1 inch
        }

        public static double ConvertMillimeterToPx(double value, double dpi)
        {
            return value*dpi/25.4;
        }

        /// <summary>
        /// Sums the row heights. Absolute rows add their fixed Height. Other rows add the tallest
        /// cell, measured as its padding plus its content height.
        /// </summary>
        public override double GetMinimalHeight()
        {
            var height = 0.0;
            for (var i = 0; i < RowCount; ++i)
            {
                var row = rows[i];
                // The loop breaks once i exceeds MinimumRows, so without NoPageBreakInside only
                // the first MinimumRows+1 rows count. With it, every row is summed.
                if ((!NoPageBreakInside) && (MinimumRows < i))
                    break;
                if (row.RowSizeType == RpRowSizeType.Absolute)
                    height += row.Height;
                else
                {
                    var maxHeight = 0.0;
                    var p = 96; // pixel per inch
                    var maxTableWidth = ConvertMillimeterToPx(Reporting.MaximumWidth, p);
                    // The row's own column definitions take precedence over the table's.
                    var widths = GetWidths(maxTableWidth, row.Columns ?? Columns);
                    foreach (var cell in row.Cells)
                    {
                        var cellStyle = cell.Style;
                        // Only non-PTF text is measured with wrapping: its width is capped at the
                        // column width and its height is unbounded. PTF text and all other content
                        // count as one line at the style's font size.
                        if ((cell.Content is RpContentText) && (!(cell.Content as RpContentText).IsPTF))
                        {
                            // cell is text with wrapping, calculate height considering wrapping
                            var paddedWidth = ConvertMillimeterToPx(widths[cell.ColumnIndex], p);
                            var size = System.Windows.Forms.TextRenderer.MeasureText((cell.Content as RpContentText).Text,
                                RpFont.GetSystemFont(cellStyle), new System.Drawing.Size((int) paddedWidth, int.MaxValue),
                                System.Windows.Forms.TextFormatFlags.NoPadding);
                            maxHeight = Math.Max(maxHeight,
                                cellStyle.TopPadding + cellStyle.BottomPadding + ConvertPxToMillimeter(size.Height, p));
                        }
                        else
                            maxHeight = Math.Max(maxHeight,
                                cellStyle.TopPadding + cellStyle.BottomPadding +
                                    RenderEngineTools.ConvertPointsToMillimeters(cellStyle.FontSizePt));
                    }
                    height += maxHeight;
                }
            }
            return height;
        }

        /// <summary>
        /// Absolute columns keep their width. Percent columns share what remains in proportion to
        /// their values. For example, with a total of 100 and columns Absolute 20, Percent 30 and
        /// Percent 10, the remainder of 80 is split 60 and 20. Columns of any other size type stay
        /// 0.
        /// </summary>
        public double[] GetWidths(double totalWidth, System.Collections.Generic.List<RpTableColumn> columns)
        {
            var widths = new double[columns.Count];
            var totalRelative = 0.0;
            var totalAbsolute = 0.0;
            var usesRelative = false;
            for (var i = 0; i < columns.Count; ++i)
            {
                if (columns[i].SizeType == RpSizeType.Absolute)
                {
                    totalAbsolute += columns[i].Width;
                    widths[i] = columns[i].Width;
                }
                else if (columns[i].SizeType == RpSizeType.Percent)
                {
                    usesRelative = true;
                    totalRelative += columns[i].Width;
                }
            }

            var totalRelativeWidth = totalWidth - totalAbsolute;
            // Guarding on totalRelative avoids dividing by zero.
            if (usesRelative && totalRelative > 0 && totalRelativeWidth > 0)
                // if there are relative columns but not enough space, widths stay 0
                for (var i = 0; i < columns.Count; ++i)
                {
                    if (columns[i].SizeType == RpSizeType.Percent)
                        widths[i] = totalRelativeWidth*columns[i].Width/totalRelative;
                }
            return widths;
        }

        internal RpBaseStyle GetCellStyle(RpTableCell cell)
        {
            // Looks up the style by the cell's type, which comes from its position.
            return TableStyle.GetCellStyle(cell.CellType);
        }

        public void RemoveLastColumn()
        {
            // Throws when Columns is empty. For each row, a last cell that spans several columns
            // loses one column of span and keeps its content; otherwise the cell and the row's own
            // last column definition are removed. A row with no cells throws.
            Columns.RemoveAt(Columns.Count - 1);
            foreach (var row in rows)
            {
                if (row.cells[row.cells.Count - 1].ColSpan > 1)
                    row.cells[row.cells.Count - 1].ColSpan--;
                else
                {
                    row.cells.RemoveAt(row.cells.Count - 1);
                    if (row.Columns != null)
                        row.Columns.RemoveAt(row.Columns.Count - 1);
                }
            }
        }


        /// <summary>
        /// c is treated as a cell index in each row, and ColSpan is not taken into account. Rows
        /// listed in rowsToIgnore, and rows too short to reach c, keep all their cells.
        /// </summary>
        public void RemoveColumn(int c, params int[] rowsToIgnore)
        {
            // Copied into a list so Contains can be used; duplicate entries have no effect.
            var rowsI = new System.Collections.Generic.List<int>(rowsToIgnore);
            for (var i = 0; i < rows.Count; ++i)
            {
                if (!rowsI.Contains(i))
                {
                    var r = rows[i];
                    if (r.CellCount > c)
                        r.RemoveCellAt(c);
                    if ((r.Columns != null) && (r.Columns.Count > c))
                        r.Columns.RemoveAt(c);
                }
            }
            if ((Columns != null) && (Columns.Count > c))
                Columns.RemoveAt(c);
        }
    }
}
