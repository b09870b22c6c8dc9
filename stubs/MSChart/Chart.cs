// STAND-IN for System.Windows.Forms.DataVisualization.Charting (MS Chart), the chart renderer of the .NET Framework.
// Mono's copy of that assembly is a stub that throws NotImplementedException, and no package registry serves MS Chart
// for net48; a build on Windows keeps the framework's MS Chart (the projects reference it and leave this file out there).
// This is not MS Chart. It draws plainly what the chart holds: the titles, a legend with the series' names and colours,
// the axes with their value range (taken from the points, or Minimum/Maximum where set) and labelled ticks, one column
// per point with the series side by side (StackedColumn stacked, Bar horizontal), pie and doughnut as slices.
// 3D settings are kept but drawn flat. SaveImage writes a PNG, or for EmfDual an EMF file that holds the chart's bitmap
// (libgdiplus records no metafile). Only the types and members the project's files call (ZENTEFEN/src/Reporting/
// RenderEngineTools.cs, RenderEngineGDI.cs, RenderEnginePdf.cs, RenderEngineDocX.cs, RenderEngineWord.Items.cs).
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Bar, Column, StackedColumn, Pie, Doughnut }

    public enum ChartImageFormat { Png, EmfDual }

    /// <summary>
    /// Only two dockings exist here; MS Chart's Docking also has Top and Left.
    /// </summary>
    public enum Docking { Bottom, Right }

    public class Title
    {
        public string Text;
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8f);

        public Title(string text)
        {
            Text = text;
        }
    }

    public class Legend
    {
        public string Name;
        /// <summary>
        /// Defaults to Bottom, the first member here; a new MS Chart Legend docks Right.
        /// </summary>
        public Docking Docking { get; set; }
        /// <summary>
        /// Kept but never read: legend texts are drawn without wrapping, while MS Chart wraps a
        /// legend text after about this many characters.
        /// </summary>
        public int TextWrapThreshold { get; set; } = 25;
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8f);

        public Legend(string name)
        {
            Name = name;
        }
    }

    public class Annotation
    {
        /// <summary>
        /// Annotations are held in Chart.Annotations but never drawn, unlike MS Chart, which draws
        /// each one.
        /// </summary>
        public Font Font { get; set; }
    }

    public class Grid
    {
        public bool Enabled { get; set; } = true;
        public Color LineColor { get; set; } = Color.Black;
    }

    public class LabelStyle
    {
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8f);
    }

    public class Axis
    {
        public string Title { get; set; }
        public Font TitleFont { get; set; } = new Font("Microsoft Sans Serif", 8f);
        public Grid MajorGrid { get; } = new Grid();
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public double Maximum { get; set; } = double.NaN;
        public double Minimum { get; set; } = double.NaN;
        /// <summary>
        /// Kept but never read here; in MS Chart it decides whether a margin is left at the ends of
        /// the axis.
        /// </summary>
        public bool IsMarginVisible { get; set; } = true;
        public double Interval { get; set; }
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D { get; set; }
        public int Inclination { get; set; }
        public int Rotation { get; set; }
        public bool IsRightAngleAxes { get; set; }
    }

    public class ChartArea
    {
        public string Name { get; set; }
        public Color BackColor { get; set; } = Color.Empty;
        public ChartArea3DStyle Area3DStyle { get; } = new ChartArea3DStyle();
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        /// <summary>
        /// Two axes here; MS Chart's ChartArea.Axes has four, adding AxisX2 and AxisY2, so only
        /// there does a loop over Axes also reach the secondary axes.
        /// </summary>
        public Axis[] Axes => new[] { AxisX, AxisY };

        public ChartArea(string name)
        {
            Name = name;
        }
    }

    public class DataPoint
    {
        public double XValue;
        public double[] YValues;
        public Color Color { get; set; } = Color.Empty;
        public Color BorderColor { get; set; } = Color.Empty;
        public string AxisLabel { get; set; }
        public string LegendText { get; set; }
        public string Label { get; set; }
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8f);

        public DataPoint(double xValue, double[] yValues)
        {
            XValue = xValue;
            YValues = yValues;
        }

        internal double Y => YValues != null && YValues.Length > 0 ? YValues[0] : 0;
    }

    public class Series
    {
        private readonly Dictionary<string, string> customProperties = new Dictionary<string, string>();

        public string Name;
        /// <summary>
        /// ChartArea and Legend of a series are kept but never read. Every shown series goes into
        /// the first chart area and every series into the first legend, while MS Chart places a
        /// series by these names.
        /// </summary>
        public string ChartArea { get; set; }
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public bool IsVisibleInLegend { get; set; } = true;
        public string Legend { get; set; }
        public Color Color { get; set; } = Color.Empty;
        public int BorderWidth { get; set; } = 1;
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8f);
        public List<DataPoint> Points { get; } = new List<DataPoint>();

        public Series(string name)
        {
            Name = name;
        }

        public string this[string name]
        {
            get { return customProperties.TryGetValue(name, out string value) ? value : null; }
            set { customProperties[name] = value; }
        }

        internal bool IsPie => ChartType == SeriesChartType.Pie || ChartType == SeriesChartType.Doughnut;
    }

    public class PrintingManager
    {
        private readonly Chart chart;

        internal PrintingManager(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// Draws the chart into the rectangle of a printer page (page unit Display: 1/100 inch). libgdiplus places text on
        /// a printer page wrongly, pictures rightly: the chart is drawn on a bitmap of 200 dpi that fills the rectangle.
        /// </summary>
        public void PrintPaint(Graphics graphics, Rectangle position)
        {
            using (Bitmap bitmap = chart.DrawOnBitmap(position.Width * 2, position.Height * 2, 200))
                graphics.DrawImage(bitmap, position);
        }
    }

    public class Chart : Control
    {
        /// <summary>
        /// Default colours, picked by the index of the series, or of the point for a pie. They are
        /// not MS Chart's default palette BrightPastel, so unset colours differ from MS Chart's.
        /// </summary>
        private static readonly Color[] Palette = { Color.SteelBlue, Color.DarkOrange, Color.ForestGreen, Color.Firebrick,
            Color.MediumPurple, Color.SaddleBrown, Color.HotPink, Color.Gray, Color.Olive, Color.DarkCyan };

        /// <summary>
        /// Plain lists: unlike MS Chart's named collections, they have no indexer by name such as
        /// ChartAreas["Default"] and no Add(string) that creates and returns an element.
        /// </summary>
        public List<ChartArea> ChartAreas { get; } = new List<ChartArea>();
        public List<Title> Titles { get; } = new List<Title>();
        public List<Legend> Legends { get; } = new List<Legend>();
        public List<Series> Series { get; } = new List<Series>();
        public List<Annotation> Annotations { get; } = new List<Annotation>();
        public PrintingManager Printing { get; }

        public Chart()
        {
            Printing = new PrintingManager(this);
        }

        public void SaveImage(string imageFileName, ChartImageFormat format)
        {
            using (FileStream stream = File.Create(imageFileName))
                SaveImage(stream, format);
        }

        public void SaveImage(Stream imageStream, ChartImageFormat format)
        {
            using (Bitmap bitmap = DrawOnBitmap(Width, Height, 96))
            {
                if (format == ChartImageFormat.Png)
                    bitmap.Save(imageStream, ImageFormat.Png);
                else
                    WriteEmf(bitmap, imageStream);
            }
        }

        #region Drawing
        /// <summary>The chart drawn on a new bitmap of this size (pixels) and resolution.</summary>
        internal Bitmap DrawOnBitmap(int width, int height, float dpi)
        {
            Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format24bppRgb);
            bitmap.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // libgdiplus draws fonts at 96 dpi whatever the bitmap's resolution: the drawing is scaled instead
                float scale = dpi / 96f;
                g.ScaleTransform(scale, scale);
                Draw(g, new Rectangle(0, 0, (int)Math.Ceiling(bitmap.Width / scale), (int)Math.Ceiling(bitmap.Height / scale)));
            }
            return bitmap;
        }

        internal void Draw(Graphics g, Rectangle position)
        {
            // Unless set, BackColor is Control's default SystemColors.Control, and the doughnut
            // hole is filled with it too; a new MS Chart Chart is white.
            using (Brush back = new SolidBrush(BackColor))
                g.FillRectangle(back, position);
            float pad = Math.Max(2f, Font.GetHeight(g) / 2);
            RectangleF rest = RectangleF.FromLTRB(position.Left + pad, position.Top + pad, position.Right - pad, position.Bottom - pad);

            foreach (Title title in Titles.Where(t => !string.IsNullOrEmpty(t.Text)))
            {
                SizeF size = g.MeasureString(title.Text, title.Font, (int)rest.Width);
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString(title.Text, title.Font, Brushes.Black, new RectangleF(rest.Left, rest.Top, rest.Width, size.Height), center);
                rest = RectangleF.FromLTRB(rest.Left, rest.Top + size.Height + pad, rest.Right, rest.Bottom);
            }
            // Only Legends[0] and ChartAreas[0] are drawn; MS Chart draws every legend and chart
            // area of the chart.
            if (Legends.Count > 0)
                rest = DrawLegend(g, Legends[0], rest, pad);

            ChartArea area = ChartAreas.Count > 0 ? ChartAreas[0] : new ChartArea("Default");
            if (area.BackColor != Color.Empty)
                using (Brush back = new SolidBrush(area.BackColor))
                    g.FillRectangle(back, rest);
            List<Series> shown = Series.Where(s => s.Points.Count > 0).ToList();
            if (shown.Count == 0 || rest.Width < 10 || rest.Height < 10)
                return;
            // The first shown series decides the drawing. A pie or doughnut draws only that
            // series. Otherwise every shown series becomes columns, or bars when the first is Bar,
            // whatever its own ChartType; MS Chart draws each series by its own type.
            if (shown[0].IsPie)
                DrawPie(g, shown[0], rest);
            else
                DrawAxesAndColumns(g, area, shown, rest, pad);
        }

        private Color ColorOf(Series series, DataPoint point, int index)
        {
            if (point != null && point.Color != Color.Empty)
                return point.Color;
            if (!series.IsPie && series.Color != Color.Empty)
                return series.Color;
            return Palette[index % Palette.Length];
        }

        /// <summary>Draws the legend at its side of the rectangle and returns what is left.</summary>
        private RectangleF DrawLegend(Graphics g, Legend legend, RectangleF rest, float pad)
        {
            var entries = new List<KeyValuePair<string, Color>>();
            for (int s = 0; s < Series.Count; s++)
            {
                Series series = Series[s];
                if (!series.IsVisibleInLegend)
                    continue;
                if (!series.IsPie)
                    entries.Add(new KeyValuePair<string, Color>(series.Name, ColorOf(series, null, s)));
                else
                    for (int i = 0; i < series.Points.Count; i++)
                    {
                        DataPoint p = series.Points[i];
                        entries.Add(new KeyValuePair<string, Color>(p.LegendText ?? p.AxisLabel ?? p.Y.ToString(CultureInfo.CurrentCulture), ColorOf(series, p, i)));
                    }
            }
            if (entries.Count == 0)
                return rest;

            float line = legend.Font.GetHeight(g);
            float box = line * 0.8f;
            float[] widths = entries.Select(e => box + pad + g.MeasureString(e.Key, legend.Font).Width + 2 * pad).ToArray();
            var places = new List<PointF>();
            RectangleF left;
            if (legend.Docking == Docking.Right)
            {
                float width = Math.Min(widths.Max(), rest.Width / 2);
                float top = rest.Top + Math.Max(0, (rest.Height - entries.Count * line) / 2);
                for (int i = 0; i < entries.Count; i++)
                    places.Add(new PointF(rest.Right - width, top + i * line));
                left = RectangleF.FromLTRB(rest.Left, rest.Top, rest.Right - width - pad, rest.Bottom);
            }
            else
            {
                // rows from left to right, each row centred
                var rows = new List<List<int>> { new List<int>() };
                float rowWidth = 0;
                for (int i = 0; i < entries.Count; i++)
                {
                    if (rows[rows.Count - 1].Count > 0 && rowWidth + widths[i] > rest.Width)
                    {
                        rows.Add(new List<int>());
                        rowWidth = 0;
                    }
                    rows[rows.Count - 1].Add(i);
                    rowWidth += widths[i];
                }
                float top = rest.Bottom - rows.Count * line;
                for (int r = 0; r < rows.Count; r++)
                {
                    float x = rest.Left + (rest.Width - rows[r].Sum(i => widths[i])) / 2;
                    foreach (int i in rows[r])
                    {
                        places.Add(new PointF(x, top + r * line));
                        x += widths[i];
                    }
                }
                left = RectangleF.FromLTRB(rest.Left, rest.Top, rest.Right, top - pad);
            }
            for (int i = 0; i < entries.Count; i++)
            {
                PointF at = places[i];
                using (Brush brush = new SolidBrush(entries[i].Value))
                    g.FillRectangle(brush, at.X, at.Y + (line - box) / 2, box, box);
                g.DrawRectangle(Pens.Black, at.X, at.Y + (line - box) / 2, box, box);
                g.DrawString(entries[i].Key, legend.Font, Brushes.Black, at.X + box + pad, at.Y);
            }
            return left;
        }

        private void DrawPie(Graphics g, Series series, RectangleF rest)
        {
            double sum = series.Points.Sum(p => Math.Max(0, p.Y));
            if (sum <= 0)
                return;
            // Only Outside changes anything; every other PieLabelStyle, including Disabled, which
            // hides the labels in MS Chart, draws them inside the slices.
            bool outside = series["PieLabelStyle"] == "Outside";
            float diameter = Math.Min(rest.Width, rest.Height) * (outside ? 0.7f : 1f);
            RectangleF circle = new RectangleF(rest.Left + (rest.Width - diameter) / 2, rest.Top + (rest.Height - diameter) / 2, diameter, diameter);
            float angle = float.TryParse(series["PieStartAngle"], NumberStyles.Float, CultureInfo.InvariantCulture, out float start) ? start : 0f;
            for (int i = 0; i < series.Points.Count; i++)
            {
                DataPoint point = series.Points[i];
                float sweep = (float)(Math.Max(0, point.Y) / sum * 360);
                using (Brush brush = new SolidBrush(ColorOf(series, point, i)))
                    g.FillPie(brush, circle.X, circle.Y, circle.Width, circle.Height, angle, sweep);
                g.DrawPie(Pens.White, circle.X, circle.Y, circle.Width, circle.Height, angle, sweep);
                if (!string.IsNullOrEmpty(point.Label) && sweep > 0)
                {
                    string text = LabelText(point.Label, point.Y / sum);
                    double middle = (angle + sweep / 2) * Math.PI / 180;
                    float radius = diameter / 2 * (outside ? 1.15f : (series.ChartType == SeriesChartType.Doughnut ? 0.8f : 0.65f));
                    PointF at = new PointF(circle.X + diameter / 2 + (float)(Math.Cos(middle) * radius), circle.Y + diameter / 2 + (float)(Math.Sin(middle) * radius));
                    using (StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center,
                        Alignment = !outside ? StringAlignment.Center : Math.Cos(middle) >= 0 ? StringAlignment.Near : StringAlignment.Far })
                        g.DrawString(text, point.Font, Brushes.Black, at, format);
                }
                angle += sweep;
            }
            if (series.ChartType == SeriesChartType.Doughnut)
            {
                float hole = diameter * 0.4f;
                using (Brush back = new SolidBrush(BackColor))
                    g.FillEllipse(back, circle.X + (diameter - hole) / 2, circle.Y + (diameter - hole) / 2, hole, hole);
            }
        }

        /// <summary>A point's label with MS Chart's keyword #PERCENT{format} replaced by the point's share.</summary>
        private static string LabelText(string label, double share)
        {
            // Any other MS Chart keyword in a label, such as #VAL or #SERIESNAME, is drawn as
            // written.
            return Regex.Replace(label, @"#PERCENT(\{(?<f>[^}]*)\})?", m => share.ToString(m.Groups["f"].Success ? m.Groups["f"].Value : "P0", CultureInfo.CurrentCulture));
        }

        private static double NiceInterval(double range)
        {
            double step = Math.Pow(10, Math.Floor(Math.Log10(range / 5)));
            foreach (double factor in new[] { 1.0, 2.0, 5.0, 10.0 })
                if (range / (step * factor) <= 8)
                    return step * factor;
            return step * 10;
        }

        private static string AxisText(double value)
        {
            return Math.Round(value, 10).ToString("#,##0.###", CultureInfo.CurrentCulture);
        }

        private void DrawAxesAndColumns(Graphics g, ChartArea area, List<Series> shown, RectangleF rest, float pad)
        {
            bool horizontal = shown[0].ChartType == SeriesChartType.Bar;
            int count = shown.Max(s => s.Points.Count);

            // side by side groups; a StackedColumn series stacks on the group of its StackedGroupName
            List<object> groups = shown.Select(GroupOf).Distinct().ToList();
            double min = 0, max = 0;
            foreach (object group in groups)
                for (int i = 0; i < count; i++)
                {
                    IEnumerable<double> values = shown.Where(s => GroupOf(s).Equals(group) && i < s.Points.Count).Select(s => s.Points[i].Y);
                    max = Math.Max(max, values.Where(v => v > 0).Sum());
                    min = Math.Min(min, values.Where(v => v < 0).Sum());
                }
            Axis valueAxis = area.AxisY, categoryAxis = area.AxisX;
            if (!double.IsNaN(valueAxis.Minimum))
                min = valueAxis.Minimum;
            if (!double.IsNaN(valueAxis.Maximum))
                max = valueAxis.Maximum;
            if (max <= min)
                max = min + 1;
            double interval = valueAxis.Interval > 0 ? valueAxis.Interval : NiceInterval(max - min);
            if (double.IsNaN(valueAxis.Minimum))
                min = Math.Floor(min / interval) * interval;
            if (double.IsNaN(valueAxis.Maximum))
                max = Math.Ceiling(max / interval) * interval;
            var ticks = new List<double>();
            for (double v = Math.Ceiling(min / interval - 1e-9) * interval; v <= max + interval * 1e-9; v += interval)
                ticks.Add(v);

            var categories = new List<string>();
            for (int i = 0; i < count; i++)
            {
                DataPoint labelled = shown.Where(s => i < s.Points.Count).Select(s => s.Points[i]).FirstOrDefault(p => !string.IsNullOrEmpty(p.AxisLabel));
                categories.Add(labelled != null ? labelled.AxisLabel : (i + 1).ToString(CultureInfo.CurrentCulture));
            }

            // layout: labels and title of the left and the bottom axis around the plot
            Axis leftAxis = horizontal ? categoryAxis : valueAxis, bottomAxis = horizontal ? valueAxis : categoryAxis;
            List<string> leftTexts = horizontal ? categories : ticks.Select(AxisText).ToList();
            List<string> bottomTexts = horizontal ? ticks.Select(AxisText).ToList() : categories;
            float leftWidth = leftTexts.Max(t => g.MeasureString(t, leftAxis.LabelStyle.Font).Width) + pad;
            float leftTitle = string.IsNullOrEmpty(leftAxis.Title) ? 0 : leftAxis.TitleFont.GetHeight(g) + pad;
            float bottomHeight = bottomAxis.LabelStyle.Font.GetHeight(g) + pad;
            float bottomTitle = string.IsNullOrEmpty(bottomAxis.Title) ? 0 : bottomAxis.TitleFont.GetHeight(g) + pad;
            float halfLine = leftAxis.LabelStyle.Font.GetHeight(g) / 2;
            float lastHalf = g.MeasureString(bottomTexts[bottomTexts.Count - 1], bottomAxis.LabelStyle.Font).Width / 2;
            RectangleF plot = RectangleF.FromLTRB(rest.Left + leftTitle + leftWidth, rest.Top + halfLine,
                rest.Right - Math.Max(pad, lastHalf), rest.Bottom - bottomHeight - bottomTitle);
            if (plot.Width < 4 || plot.Height < 4)
                return;

            float valueLength = horizontal ? plot.Width : plot.Height;
            float categoryLength = horizontal ? plot.Height : plot.Width;
            Func<double, float> valueAt = v => horizontal
                ? plot.Left + (float)((v - min) / (max - min)) * valueLength
                : plot.Bottom - (float)((v - min) / (max - min)) * valueLength;
            Func<double, float> categoryAt = offset => horizontal ? plot.Bottom - (float)offset : plot.Left + (float)offset;
            Func<float, float, float, float, RectangleF> box = (c0, c1, v0, v1) => horizontal
                ? RectangleF.FromLTRB(Math.Min(v0, v1), Math.Min(c0, c1), Math.Max(v0, v1), Math.Max(c0, c1))
                : RectangleF.FromLTRB(Math.Min(c0, c1), Math.Min(v0, v1), Math.Max(c0, c1), Math.Max(v0, v1));
            float slot = categoryLength / count;

            // grid lines and value labels
            using (StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center, Alignment = horizontal ? StringAlignment.Center : StringAlignment.Far })
            using (Pen grid = new Pen(valueAxis.MajorGrid.LineColor, 1))
                foreach (double tick in ticks)
                {
                    float at = valueAt(tick);
                    if (valueAxis.MajorGrid.Enabled)
                    {
                        if (horizontal)
                            g.DrawLine(grid, at, plot.Top, at, plot.Bottom);
                        else
                            g.DrawLine(grid, plot.Left, at, plot.Right, at);
                    }
                    if (horizontal)
                        g.DrawString(AxisText(tick), valueAxis.LabelStyle.Font, Brushes.Black, at, plot.Bottom + pad / 2 + bottomHeight / 2, format);
                    else
                        g.DrawString(AxisText(tick), valueAxis.LabelStyle.Font, Brushes.Black, plot.Left - pad / 2, at, format);
                }

            // category labels, as many as fit
            int step = categoryAxis.Interval >= 1 ? (int)categoryAxis.Interval : 1;
            float labelLength = horizontal ? categoryAxis.LabelStyle.Font.GetHeight(g) : categories.Max(t => g.MeasureString(t, categoryAxis.LabelStyle.Font).Width) + pad;
            while (step < count && labelLength * count / step > categoryLength)
                step++;
            using (StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center, Alignment = horizontal ? StringAlignment.Far : StringAlignment.Center })
            using (Pen grid = new Pen(categoryAxis.MajorGrid.LineColor, 1))
                for (int i = 0; i < count; i++)
                {
                    float at = categoryAt((i + 0.5) * slot);
                    if (categoryAxis.MajorGrid.Enabled)
                    {
                        if (horizontal)
                            g.DrawLine(grid, plot.Left, at, plot.Right, at);
                        else
                            g.DrawLine(grid, at, plot.Top, at, plot.Bottom);
                    }
                    if (i % step != 0)
                        continue;
                    if (horizontal)
                        g.DrawString(categories[i], categoryAxis.LabelStyle.Font, Brushes.Black, plot.Left - pad / 2, at, format);
                    else
                        g.DrawString(categories[i], categoryAxis.LabelStyle.Font, Brushes.Black, at, plot.Bottom + pad / 2 + bottomHeight / 2, format);
                }

            // columns (bars): the groups side by side in the point width of each slot
            double pointWidth = double.TryParse(shown[0]["PointWidth"], NumberStyles.Float, CultureInfo.InvariantCulture, out double w) ? w : 0.8;
            double groupWidth = slot * pointWidth / groups.Count;
            for (int i = 0; i < count; i++)
                for (int gi = 0; gi < groups.Count; gi++)
                {
                    double from = i * slot + slot * (1 - pointWidth) / 2 + gi * groupWidth;
                    double positive = 0, negative = 0;
                    for (int s = 0; s < Series.Count; s++)
                    {
                        Series series = Series[s];
                        if (!shown.Contains(series) || !GroupOf(series).Equals(groups[gi]) || i >= series.Points.Count)
                            continue;
                        DataPoint point = series.Points[i];
                        double bottom = point.Y >= 0 ? positive : negative;
                        double top = bottom + point.Y;
                        if (point.Y >= 0) positive = top; else negative = top;
                        RectangleF rect = box(categoryAt(from), categoryAt(from + groupWidth),
                            valueAt(Math.Max(min, Math.Min(max, bottom))), valueAt(Math.Max(min, Math.Min(max, top))));
                        using (Brush brush = new SolidBrush(ColorOf(series, point, s)))
                            g.FillRectangle(brush, rect);
                        if (point.BorderColor != Color.Empty)
                            using (Pen border = new Pen(point.BorderColor, series.BorderWidth))
                                g.DrawRectangle(border, rect.X, rect.Y, rect.Width, rect.Height);
                        if (!string.IsNullOrEmpty(point.Label))
                            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far })
                                g.DrawString(LabelText(point.Label, point.Y), point.Font, Brushes.Black,
                                    horizontal ? rect.Right + pad : rect.Left + rect.Width / 2, horizontal ? rect.Top + rect.Height : rect.Top, format);
                    }
                }

            // axis lines and titles
            g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
            g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
            if (leftTitle > 0)
            {
                GraphicsState state = g.Save();
                g.TranslateTransform(rest.Left, plot.Top + plot.Height / 2);
                g.RotateTransform(-90);
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString(leftAxis.Title, leftAxis.TitleFont, Brushes.Black, 0, 0, center);
                g.Restore(state);
            }
            if (bottomTitle > 0)
                using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString(bottomAxis.Title, bottomAxis.TitleFont, Brushes.Black, plot.Left + plot.Width / 2, rest.Bottom - bottomTitle + pad / 2, center);
        }

        /// <summary>A StackedColumn series stacks with the others of its StackedGroupName; any other series stands alone.</summary>
        private static object GroupOf(Series series)
        {
            return series.ChartType == SeriesChartType.StackedColumn ? "stacked " + series["StackedGroupName"] : (object)series;
        }
        #endregion

        #region EMF
        /// <summary>
        /// Writes the bitmap as an EMF file: the header, one EMR_STRETCHDIBITS record with the 24-bit DIB and EMR_EOF
        /// (96 dpi, one pixel per logical unit).
        /// </summary>
        private static void WriteEmf(Bitmap bitmap, Stream stream)
        {
            int width = bitmap.Width, height = bitmap.Height;
            int stride = (width * 3 + 3) & ~3;
            int bits = stride * height;
            const int headerSize = 108, stretchFixed = 80, infoSize = 40, eofSize = 20;
            int stretchSize = stretchFixed + infoSize + bits;
            int total = headerSize + stretchSize + eofSize;

            var w = new BinaryWriter(stream);
            // EMR_HEADER
            w.Write(1); w.Write(headerSize);
            w.Write(0); w.Write(0); w.Write(width - 1); w.Write(height - 1);                         // bounds (pixels)
            w.Write(0); w.Write(0); w.Write(width * 2540 / 96 - 1); w.Write(height * 2540 / 96 - 1); // frame (0.01 mm)
            w.Write(0x464D4520); w.Write(0x00010000); w.Write(total); w.Write(3);                  // " EMF", version, bytes, records
            w.Write((short)1); w.Write((short)0); w.Write(0); w.Write(0); w.Write(0);                // handles, reserved, description, palette
            w.Write(9600); w.Write(9600); w.Write(2540); w.Write(2540);                              // reference device: 96 dpi
            w.Write(0); w.Write(0); w.Write(0);                                                      // no pixel format, no OpenGL
            w.Write(2540000); w.Write(2540000);                                                      // device size in micrometres
            // EMR_STRETCHDIBITS
            w.Write(81); w.Write(stretchSize);
            w.Write(0); w.Write(0); w.Write(width - 1); w.Write(height - 1);
            w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(width); w.Write(height);         // dest, source origin and size
            w.Write(stretchFixed); w.Write(infoSize); w.Write(stretchFixed + infoSize); w.Write(bits);
            w.Write(0); w.Write(0x00CC0020); w.Write(width); w.Write(height);                        // DIB_RGB_COLORS, SRCCOPY, dest size
            // BITMAPINFOHEADER, then the rows from the bottom up
            w.Write(infoSize); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24);
            w.Write(0); w.Write(bits); w.Write(3780); w.Write(3780); w.Write(0); w.Write(0);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte[] row = new byte[stride];
                for (int y = height - 1; y >= 0; y--)
                {
                    Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, width * 3);
                    w.Write(row);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            // EMR_EOF
            w.Write(14); w.Write(eofSize); w.Write(0); w.Write(16); w.Write(eofSize);
            w.Flush();
        }
        #endregion
    }
}
