/*
 * Converts between millimetres, hundredths of an inch and points, and turns report model objects
 * into rendering objects: a report table into a PITable print item and a report chart into a
 * Windows Forms Chart. The table conversion first copies the table-level column styles, margin and
 * break flag. It then walks the rows in order, adding one row style per row and one TableField per
 * cell through MakeTableField, which maps the cell style, the borders via MakeBorderPen and the
 * content kind. The chart conversion builds one chart area, an optional title and legend, then one
 * Series per report series, whose chart type comes from GetChartType.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Hilfsfunktionen der Render-Engines: Einheiten, Tabellen als PrintItem, Diagramme als MS-Chart.
    /// </summary>
    public static class RenderEngineTools
    {
        #region Einheiten
        /// <summary>mm -> 1/100 Zoll (Einheit der PageSettings)</summary>
        public static double ConvertMillimeterToUnit(double mm)
        {
            // Divides by 25.4 mm per inch and scales to hundredths: 25.4 mm gives 100, and 10 mm
            // gives about 39.37.
            return mm / 25.4 * 100.0;
        }

        /// <summary>1/100 Zoll (Einheit der PageSettings) -> mm</summary>
        public static double ConvertUnitToMillimeter(double unit)
        {
            // Inverse of ConvertMillimeterToUnit: 100 units give 25.4 mm, and 50 give 12.7 mm.
            return unit / 100.0 * 25.4;
        }

        /// <summary>
        /// Converts position and size component by component, so a 100 x 200 unit rectangle at the
        /// origin becomes 25.4 x 50.8 mm.
        /// </summary>
        public static RectangleF ConvertUnitToMillimeter(RectangleF rect)
        {
            return new RectangleF((float)ConvertUnitToMillimeter(rect.X), (float)ConvertUnitToMillimeter(rect.Y),
                                  (float)ConvertUnitToMillimeter(rect.Width), (float)ConvertUnitToMillimeter(rect.Height));
        }

        /// <summary>Punkt (1/72 Zoll) -> mm</summary>
        public static double ConvertPointsToMillimeters(double pt)
        {
            // 72 points make one inch, so 72 pt gives 25.4 mm and 12 pt gives about 4.23 mm.
            return pt * 25.4 / 72.0;
        }

        /// <summary>Punkt (1/72 Zoll) -> mm</summary>
        public static float ConvertPtToMM(double pt)
        {
            return (float)ConvertPointsToMillimeters(pt);
        }
        #endregion

        #region Tabelle
        /// <summary>
        /// Spalte einer Zelle: die Spalten der Zeile, falls gesetzt, sonst die der Tabelle.
        /// </summary>
        public static RpTableColumn GetRpTableColumn(RpItemTable table, int row, int column)
        {
            // A row that defines its own columns overrides the table's columns; otherwise the
            // table-level list is used. No columns at all, a negative index or an index past the
            // end yields null instead of throwing.
            var columns = table[row].Columns ?? table.Columns;
            if (columns == null || column < 0 || column >= columns.Count)
                return null;
            return columns[column];
        }

        private static RpColumnStyle MakeColumnStyle(RpTableColumn column)
        {
            // Every size type other than Percent is treated as Absolute; the width is passed
            // through unchanged, only narrowed to float.
            return new RpColumnStyle(column.SizeType == RpSizeType.Percent ? RpSizeType.Percent : RpSizeType.Absolute,
                                     (float)column.Width);
        }

        private static Pen MakeBorderPen(RpBorder border, out bool hasBorder)
        {
            // A border counts only when it exists, has a style other than None and a positive
            // thickness; otherwise hasBorder is false and no pen is created.
            hasBorder = border != null && border.BorderStyle != RpBorderStyle.None && border.Thickness > 0;
            if (!hasBorder)
                return null;
            // An unset color (Color.Empty) falls back to black, so a border with style and
            // thickness but no color still draws.
            return new Pen(border.Color == Color.Empty ? Color.Black : border.Color, (float)border.Thickness);
        }

        /// <summary>
        /// Wandelt eine Report-Tabelle in eine GDI-Tabelle (PITable) um: Spalten, Zeilen, Zellinhalte und -stile.
        /// </summary>
        public static PrintItem ConvertRpItemTableToPrintItem(RpItemTable rpTable)
        {
            PITable printItem = new PITable(rpTable.HeadlineType);
            // Table-level column styles come first; rows with their own columns add per-row styles
            // further down.
            foreach (RpTableColumn column in rpTable.Columns)
                printItem.columnStyles.Add(MakeColumnStyle(column));

            printItem.headerLines = rpTable.NumHeaderRow;
            // DefaultDouble marks an unset distance: an unset left distance becomes 0, and an
            // unset upper distance becomes DefaultDistanceBetweenTables, which keeps consecutive
            // tables apart.
            printItem.Margin = new RpPadding(
                (float)(rpTable.LeftDistance != Reporting.DefaultDouble ? rpTable.LeftDistance : 0),
                (float)(rpTable.UpperDistance != Reporting.DefaultDouble ? rpTable.UpperDistance : Reporting.DefaultDistanceBetweenTables),
                0, 0);
            // NoPageFeedAfter is inverted here: a page break after the table is allowed unless the
            // report table forbids it.
            printItem.AllowBreakAfter = !rpTable.NoPageFeedAfter;

            int rowIndex = 0;
            foreach (RpTableRow row in rpTable.Rows)
            {
                // Rows with an explicit height get a fixed row style; rows left at DefaultDouble
                // get an auto-size style with height 0.
                RpRowStyle rowStyle = row.Height != Reporting.DefaultDouble
                    ? printItem.AddRowStyle(RpRowSizeType.Absolute, (float)row.Height)
                    : printItem.AddRowStyle(RpRowSizeType.AutoSize, 0);
                // Rows with their own column layout add those columns to their row style and get
                // no padding fields.
                if (row.Columns != null)
                    foreach (RpTableColumn column in row.Columns)
                        rowStyle.AddColumnStyle(column.SizeType == RpSizeType.Percent ? RpSizeType.Percent : RpSizeType.Absolute, (float)column.Width);
                else if (row.Cells.Count < printItem.columnStyles.Count)
                {
                    // fehlende Zellen: mit leeren Feldern auffüllen (sonst Standardfeld mit Rahmen)
                    for (int c = row.Cells.Count; c < printItem.columnStyles.Count; c++)
                    {
                        // Example: a row with 2 cells in a 4-column table gets blank fields at
                        // columns 2 and 3. They are added before the row's real cells but carry
                        // their own column indexes, and their border is switched off.
                        TableField empty = new TableField(printItem) { row = rowIndex, column = c, content = TableFieldContent.Text, value = "", font = SystemFonts.DefaultFont };
                        empty.SetBorder(false);
                        printItem.AddField(empty);
                    }
                }

                // Cells are placed left to right with consecutive column indexes; the row index
                // counts only rows, starting at 0.
                int columnIndex = 0;
                foreach (RpTableCell cell in row.Cells)
                {
                    printItem.AddField(MakeTableField(printItem, cell, rowIndex, columnIndex));
                    columnIndex++;
                }
                rowIndex++;
            }
            printItem.defaultField.SetBorder(false);
            return printItem;
        }

        /// <summary>
        /// Copies font, colors, alignment, padding and the four borders from the cell style, then
        /// picks the field content by the runtime type of the cell content. Unknown types fall back
        /// to their ToString text, and null content becomes an empty string.
        /// </summary>
        private static TableField MakeTableField(PITable printItem, RpTableCell cell, int rowIndex, int columnIndex)
        {
            RpCellStyle style = cell.Style;
            TableField field = new TableField(printItem);
            field.row = rowIndex;
            field.column = columnIndex;
            field.font = RpFont.GetSystemFont(style);
            field.TextColor = style.ForegroundColor;
            field.BackgroundColor = style.BackgroundColor;
            field.alignment = style.Alignment;
            field.noAutoSize = style.NoAutoSize;
            field.padding = new RpPadding((float)style.LeftPadding, (float)style.TopPadding,
                                          (float)style.RightPadding, (float)style.BottomPadding);
            // Each side gets its own pen; the out parameter writes the matching borderX flag, so
            // the pen is null whenever the flag is false.
            field.borderPenTop = MakeBorderPen(style.TopBorder, out field.borderTop);
            field.borderPenBottom = MakeBorderPen(style.BottomBorder, out field.borderBottom);
            field.borderPenLeft = MakeBorderPen(style.LeftBorder, out field.borderLeft);
            field.borderPenRight = MakeBorderPen(style.RightBorder, out field.borderRight);

            RpContentBase content = cell.Content;
            if (content is RpContentText)
            {
                RpContentText text = (RpContentText)content;
                // PTF text is parsed with the cell style as its base; plain text keeps its string,
                // with null turned into an empty string.
                if (text.IsPTF)
                {
                    field.content = TableFieldContent.PTF;
                    field.value = PTF.FromString(text.Text, style);
                }
                else
                {
                    field.content = TableFieldContent.Text;
                    field.value = text.Text ?? "";
                }
            }
            else if (content is RpContentImage)
            {
                RpContentImage image = (RpContentImage)content;
                field.content = TableFieldContent.Image;
                // A loaded image wins over the file name, and the file is only read when no image
                // object is set; with neither, the value stays null.
                field.value = image.Image ?? (image.FileName != null ? Image.FromFile(image.FileName) : null);
                // Example: SizeType Width keeps the aspect ratio and sets only hasWidth (if Width
                // > 0 and the image is not fitted to the cell), while WidthAndHeight drops the
                // aspect ratio. fitToTableCell clears both size flags.
                field.keepAspectRatio = image.SizeType != RpImageSizeType.WidthAndHeight;
                field.hasWidth = image.SizeType != RpImageSizeType.Height && image.Width > 0 && !image.fitToTableCell;
                field.width = (float)image.Width;
                field.hasHeight = image.SizeType != RpImageSizeType.Width && image.Height > 0 && !image.fitToTableCell;
                field.height = (float)image.Height;
            }
            else if (content is RpContentColorBar)
            {
                RpContentColorBar bar = (RpContentColorBar)content;
                // A color bar appears in the table only as its label text.
                field.content = TableFieldContent.Text;
                field.value = bar.LabelText;
            }
            else if (content is RpContentUserdraw)
            {
                RpContentUserdraw userdraw = (RpContentUserdraw)content;
                field.content = TableFieldContent.UserDraw;
                // The userdraw callback is wrapped so it receives a Windows Forms PaintEventArgs;
                // the clip rectangle is rounded from float to integer coordinates.
                field.paint = e => userdraw.UserdrawFunction(new PaintEventArgs(e.Graphics, Rectangle.Round(e.ClipRectangle)));
            }
            else
            {
                field.content = TableFieldContent.Text;
                field.value = content != null ? content.ToString() : "";
            }
            return field;
        }
        #endregion

        #region Diagramm
        /// <summary>
        /// Erzeugt aus einem Report-Diagramm ein MS-Chart (Breite: Item-Breite oder maximale Breite, Höhe in mm; 96 dpi).
        /// </summary>
        public static Chart CreateDundasChart(RpChart rpChart)
        {
            // An unset width uses MaximumWidth. The size is computed at 96 pixels per inch, so 254
            // mm by 50.8 mm gives 960 x 192 pixels; the casts truncate fractional pixels.
            double widthMM = rpChart.Width != Reporting.DefaultDouble ? rpChart.Width : Reporting.MaximumWidth;
            Chart chart = new Chart();
            chart.Size = new Size((int)(widthMM / 25.4 * 96), (int)(rpChart.Height / 25.4 * 96));
            // An empty back color becomes white, and the chart area copies the resulting color so
            // area and chart match.
            chart.BackColor = rpChart.BackColor == Color.Empty ? Color.White : rpChart.BackColor;

            ChartArea area = new ChartArea("Default");
            area.BackColor = chart.BackColor;
            if (rpChart.Show3D && area.Area3DStyle != null) // Mono's MS Chart lacks parts
            {
                area.Area3DStyle.Enable3D = true;
                // Inclination comes from the Y angle and rotation from the X angle.
                area.Area3DStyle.Inclination = rpChart.ColumnYAngle;
                area.Area3DStyle.Rotation = rpChart.ColumnXAngle;
                area.Area3DStyle.IsRightAngleAxes = rpChart.ColumnRightAngleAxes;
            }
            if (area.AxisX != null && area.AxisY != null)
            {
                area.AxisX.Title = rpChart.GetXAxisTitle();
                area.AxisY.Title = rpChart.GetYAxisTitle();
                if (area.AxisX.MajorGrid != null && area.AxisY.MajorGrid != null)
                {
                    // The X grid is shown only when explicitly enabled, while the Y grid keeps the
                    // chart's default unless its flag is set.
                    area.AxisX.MajorGrid.Enabled = rpChart.xAxisMajorGridEnabledIsSet && rpChart.XAxisMajorGridEnabled;
                    area.AxisX.MajorGrid.LineColor = rpChart.XAxisMajorGridColor;
                    area.AxisY.MajorGrid.LineColor = rpChart.YAxisMajorGridColor;
                    if (rpChart.yAxisMajorGridEnabledIsSet) area.AxisY.MajorGrid.Enabled = rpChart.YAxisMajorGridEnabled;
                }
                // Each axis bound, margin and interval is applied only when its IsSet flag is
                // true, so unset values leave the automatic scaling in place.
                if (rpChart.xAxisMaximumIsSet) area.AxisX.Maximum = rpChart.XAxisMaximum;
                if (rpChart.xAxisMinimumIsSet) area.AxisX.Minimum = rpChart.XAxisMinimum;
                if (rpChart.xAxisMarginIsSet) area.AxisX.IsMarginVisible = rpChart.XAxisMargin;
                if (rpChart.xAxisMajorTickMarkIsSet) area.AxisX.Interval = rpChart.XAxisMajorTickMark;
                if (rpChart.yAxisMaximumIsSet) area.AxisY.Maximum = rpChart.YAxisMaximum;
                if (rpChart.yAxisMinimumIsSet) area.AxisY.Minimum = rpChart.YAxisMinimum;
                if (rpChart.yAxisMarginIsSet) area.AxisY.IsMarginVisible = rpChart.YAxisMargin;
                if (rpChart.yAxisMajorTickMarkIsSet) area.AxisY.Interval = rpChart.YAxisMajorTickMark;
            }
            chart.ChartAreas.Add(area);

            if (!string.IsNullOrEmpty(rpChart.Title))
                chart.Titles.Add(new Title(rpChart.Title));

            if (rpChart.ShowLegend)
            {
                Legend legend = new Legend("Default");
                // The Column legend style docks right; every other style docks at the bottom.
                legend.Docking = rpChart.LegendStyle == RpLegendStyle.Column ? Docking.Right : Docking.Bottom;
                legend.TextWrapThreshold = rpChart.LegendTextWrapThreshold;
                chart.Legends.Add(legend);
            }

            foreach (RpChartSeries rpSeries in rpChart.Series)
            {
                Series series = new Series(rpSeries.Name);
                series.ChartArea = area.Name;
                series.ChartType = GetChartType(rpChart, rpSeries);
                // With the legend off, no series appears in it and none is bound to the legend
                // named Default, which is only created when ShowLegend is true.
                series.IsVisibleInLegend = rpChart.ShowLegend && rpSeries.ShowInLegend;
                if (rpChart.ShowLegend)
                    series.Legend = "Default";
                if (rpSeries.Color != Color.Empty)
                    series.Color = rpSeries.Color;
                if (rpSeries.BorderWidth.HasValue)
                    series.BorderWidth = rpSeries.BorderWidth.Value;
                if (rpSeries.Font != null)
                    series.Font = RpFont.GetSystemFont(rpSeries.Font);
                if (series.ChartType == SeriesChartType.Column || series.ChartType == SeriesChartType.Bar
                    || series.ChartType == SeriesChartType.StackedColumn)
                {
                    // PointWidth is written with the invariant culture, so a decimal comma in the
                    // current culture cannot corrupt the custom property; 0.8 stays 0.8.
                    series["PointWidth"] = rpChart.ColumnPointWidth.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // Stacked groups apply only to StackedColumn series; a single-bar series in a
                    // stacked chart became Column in GetChartType and gets no group.
                    if (!string.IsNullOrEmpty(rpSeries.StackedGroupName) && series.ChartType == SeriesChartType.StackedColumn)
                        series["StackedGroupName"] = rpSeries.StackedGroupName;
                }
                if (series.ChartType == SeriesChartType.Pie || series.ChartType == SeriesChartType.Doughnut)
                {
                    // The start angle is truncated to an integer; any label style other than
                    // Outside maps to Inside.
                    series["PieStartAngle"] = ((int)rpChart.PieStartAngle).ToString();
                    series["PieLabelStyle"] = rpChart.PieLabelStyle == PieLabelStyle.Outside ? "Outside" : "Inside";
                }

                foreach (RpChartSeriesPoint rpPoint in rpSeries.Points)
                {
                    // Color, border color, axis label and legend text override the series defaults
                    // only when they are set.
                    DataPoint point = new DataPoint(rpPoint.XValue, rpPoint.YValues);
                    if (rpPoint.Color != Color.Empty)
                        point.Color = rpPoint.Color;
                    if (rpPoint.BorderColor != Color.Empty)
                        point.BorderColor = rpPoint.BorderColor;
                    if (!string.IsNullOrEmpty(rpPoint.AxisLabel))
                        point.AxisLabel = rpPoint.AxisLabel;
                    if (!string.IsNullOrEmpty(rpPoint.LegendText))
                        point.LegendText = rpPoint.LegendText;
                    // An explicit label wins. Otherwise pie and doughnut charts with
                    // ShowPercentage get a percent keyword whose precision is the length of
                    // PercentageFormat, so a format of length 3 yields #PERCENT{P3}.
                    if (!string.IsNullOrEmpty(rpPoint.Label))
                        point.Label = rpPoint.Label;
                    else if (rpChart.ShowPercentage && (series.ChartType == SeriesChartType.Pie || series.ChartType == SeriesChartType.Doughnut))
                        point.Label = "#PERCENT{P" + rpChart.PercentageFormat.Length.ToString() + "}";
                    series.Points.Add(point);
                }
                chart.Series.Add(series);
            }
            return chart;
        }

        /// <summary>
        /// Pie maps to Doughnut or Pie by the Doughnut flag, and Bar and GroupedBar both map to
        /// horizontal bars. StackedColumn stays stacked except for IsSingleBar series, which become
        /// plain columns; every other chart type renders as columns.
        /// </summary>
        private static SeriesChartType GetChartType(RpChart rpChart, RpChartSeries rpSeries)
        {
            switch (rpChart.Type)
            {
                case RpChartType.Pie:
                    return rpChart.Doughnut ? SeriesChartType.Doughnut : SeriesChartType.Pie;
                case RpChartType.Bar:
                case RpChartType.GroupedBar:
                    return SeriesChartType.Bar;
                case RpChartType.StackedColumn:
                    return rpSeries.IsSingleBar ? SeriesChartType.Column : SeriesChartType.StackedColumn;
                default:
                    return SeriesChartType.Column;
            }
        }
        #endregion
    }
}
