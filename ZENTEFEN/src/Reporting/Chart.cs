/*
 * Describes a chart for the reporting layer. An RpChart holds its series, axis settings and
 * display options; each RpChartSeries holds its points; each RpChartSeriesPoint holds one X value
 * and an array of Y values. Axis values are stored next to public flags that record whether they
 * were ever assigned. A whole chart can be written to a file with the binary formatter and read
 * back. Reading goes through ESerializationBinder, so a file that names any other type fails.
 * RpArrow is separate: it draws one straight line, with an optional arrow head, between two of
 * nine anchor positions in the area it is painted into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Linq;

namespace ZENTEFEN.Reporting
{
    [Serializable]
    public class RpChart : RpItemBase
    {
        /// <summary>
        /// Each axis value here has a public ...IsSet flag that only its property setter turns on.
        /// The flag separates an explicitly set value from the field's default of 0 or false:
        /// assigning 0 still sets the flag. The grid colours have no such flag.
        /// </summary>
        double xAxisMaximum;
        double xAxisMinimum;
        double xAxisMajorTickMark;
        bool xAxisMajorGridEnabled;

        /// <summary>
        /// Both grid colours start as black and are plain get/set properties, so nothing records
        /// whether they were changed.
        /// </summary>
        Color xAxisMajorGridColor = Color.Black;
        bool xAxisMargin;
        public bool xAxisMaximumIsSet = false;
        public bool xAxisMinimumIsSet = false;
        public bool xAxisMarginIsSet = false;
        public bool xAxisMajorTickMarkIsSet = false;
        public bool xAxisMajorGridEnabledIsSet = false;

        double yAxisMaximum;
        double yAxisMinimum;
        double yAxisMajorTickMark;
        bool yAxisMajorGridEnabled;
        Color yAxisMajorGridColor = Color.Black;
        bool yAxisMargin;

        public bool yAxisMaximumIsSet = false;
        public bool yAxisMinimumIsSet = false;
        public bool yAxisMarginIsSet = false;
        public bool yAxisMajorTickMarkIsSet = false;
        public bool yAxisMajorGridEnabledIsSet = false;

        /// <summary>
        /// Each title has its own flag, so a title can be reported as unset even though the string
        /// field also starts as null.
        /// </summary>
        bool xAxisTitleIsSet = false;
        string xAxisTitle = null;

        bool yAxisTitleIsSet = false;
        string yAxisTitle = null;

        /// <summary>
        /// Takes the largest per-series result. The gap factor is applied inside each series, so
        /// with gap 0.1 and series maxima 5 and 9 the result is 9.9. With no series the loop never
        /// runs and double.MinValue is returned.
        /// </summary>
        public double GetMaxY(bool roundUp, double gap)
        {
            double maxYValue = double.MinValue;
            foreach (RpChartSeries s in Series)
                maxYValue = Math.Max(maxYValue, s.GetMaxY(roundUp, gap));
            return maxYValue;
        }

        /// <summary>
        /// The flag is set even when title is null, so a later get returns null either way.
        /// </summary>
        public void SetXAxisTitle(string title)
        {
            xAxisTitleIsSet = true;
            xAxisTitle = title;
        }

        /// <summary>
        /// Until SetXAxisTitle has been called this returns null, whatever the field holds.
        /// </summary>
        public string GetXAxisTitle()
        {
            if (!xAxisTitleIsSet)
            {
                return null;
            }

            return xAxisTitle;
        }

        public void SetYAxisTitle(string title)
        {
            yAxisTitleIsSet = true;
            yAxisTitle = title;
        }

        public string GetYAxisTitle()
        {
            if (!yAxisTitleIsSet)
            {
                return null;
            }

            return yAxisTitle;
        }

        public double XAxisMaximum
        {
            get
            {
                return xAxisMaximum;
            }
            // Any assignment marks the value as set. The only way to clear the mark is to write
            // the public flag directly.
            set
            {
                xAxisMaximum = value;
                xAxisMaximumIsSet = true;
            }
        }

        public double XAxisMinimum
        {
            get
            {
                return xAxisMinimum;
            }
            set
            {
                xAxisMinimum = value;
                xAxisMinimumIsSet = true;
            }
        }

        public double XAxisMajorTickMark
        {
            get
            {
                return xAxisMajorTickMark;
            }
            set
            {
                xAxisMajorTickMark = value;
                xAxisMajorTickMarkIsSet = true;
            }
        }

        public bool XAxisMajorGridEnabled
        {
            get
            {
                return xAxisMajorGridEnabled;
            }
            set
            {
                xAxisMajorGridEnabled = value;
                xAxisMajorGridEnabledIsSet = true;
            }
        }

        /// <summary>
        /// No IsSet flag is kept here, unlike the numeric and boolean axis properties.
        /// </summary>
        public Color XAxisMajorGridColor
        {
            get
            {
                return xAxisMajorGridColor;
            }
            set
            {
                xAxisMajorGridColor = value;
            }
        }

        public bool XAxisMargin
        {
            get
            {
                return xAxisMargin;
            }
            set
            {
                xAxisMargin = value;
                xAxisMarginIsSet = true;
            }
        }

        public double YAxisMaximum
        {
            get
            {
                return yAxisMaximum;
            }
            set
            {
                yAxisMaximum = value;
                yAxisMaximumIsSet = true;
            }
        }

        public double YAxisMinimum
        {
            get
            {
                return yAxisMinimum;
            }
            set
            {
                yAxisMinimum = value;
                yAxisMinimumIsSet = true;
            }
        }

        public double YAxisMajorTickMark
        {
            get
            {
                return yAxisMajorTickMark;
            }
            set
            {
                yAxisMajorTickMark = value;
                yAxisMajorTickMarkIsSet = true;
            }
        }

        public bool YAxisMajorGridEnabled
        {
            get
            {
                return yAxisMajorGridEnabled;
            }
            set
            {
                yAxisMajorGridEnabled = value;
                yAxisMajorGridEnabledIsSet = true;
            }
        }

        public Color YAxisMajorGridColor
        {
            get
            {
                return yAxisMajorGridColor;
            }
            set
            {
                yAxisMajorGridColor = value;
            }
        }

        public bool YAxisMargin
        {
            get
            {
                return yAxisMargin;
            }
            set
            {
                yAxisMargin = value;
                yAxisMarginIsSet = true;
            }
        }

        /// <summary>
        /// Returned unchanged by GetMinimalHeight, so the layout reserves this height (default 100)
        /// for the chart.
        /// </summary>
        public double Height = 100;
        public String PercentageFormat = "0";
        public PieLabelStyle PieLabelStyle = PieLabelStyle.Inside;
        public double MinimumRelativePieSize = 65;
        public double LabelsInsideThreshold = 8;
        public double PieStartAngle = 60;
        public double ColumnPointWidth = 0.8;
        public int ColumnXAngle = 30;
        public int ColumnYAngle = 30;
        public bool ColumnRightAngleAxes = true;
        public Color BackColor = Color.Empty;
        public RpLegendStyle LegendStyle = RpLegendStyle.Row;
        public int LegendTextWrapThreshold = 25;

        /// <summary>
        /// Series are kept in the order they were added. Both GetMaxY and the default naming in
        /// AddSeries() read this list.
        /// </summary>
        public List<RpChartSeries> Series = new List<RpChartSeries>();
        public String Title;
        public RpChartType Type;
        public bool ShowLegend;
        public bool Show3D;
        public bool DrawCustomXAxis;

        public bool ShowPercentage;
        public bool Doughnut;
        public bool LargeLabelsInside;

        /// <summary>
        /// The default name counts the existing series: with two series already present the new one
        /// is named "Series 3". If series were removed from the public list, a name could repeat.
        /// </summary>
        public RpChartSeries AddSeries()
        {
            return AddSeries(String.Format("Series {0}", Series.Count + 1));
        }

        /// <summary>
        /// Uses the name as the stacked group too, so each series added this way stacks only with
        /// series of the same name.
        /// </summary>
        public RpChartSeries AddSeries(string name)
        {
            return AddSeries(name, name);
        }

        /// <summary>
        /// Creates the series, appends it to Series and hands it back so the caller can add points
        /// to it.
        /// </summary>
        public RpChartSeries AddSeries(string name, string group)
        {
            RpChartSeries s = new RpChartSeries();
            s.Name = name;
            s.StackedGroupName = group;
            Series.Add(s);
            return s;
        }

        public override double GetMinimalHeight()
        {
            return Height;
        }

        /// <summary>
        /// save the RpChart to file.
        /// </summary>
        /// <param name="fileName">filename for this RpChart</param>
        /// <returns>true if save was sucessful</returns>
        public bool ToFile(String fileName)
        {
            bool ret;
            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            FileStream stream = null;
            try
            {
                // FileMode.Create truncates an existing file. FileShare.None keeps other readers
                // and writers out while the graph is written.
                stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
                formatter.Serialize(stream, this);
                ret = true;
            }
            catch
            {
                ret = false;
            }
            finally
            {
                // The stream is closed in every case, including when the constructor threw and
                // stream is still null.
                if (stream != null)
                    stream.Close();
            }

            return ret;
        }

        /// <summary>
        /// Load RpChart from file
        /// </summary>
        /// <param name="fileName">filename of RpChart</param>
        /// <returns>the loaded RpChart, or null on error</returns>
        public static RpChart FromFile(String fileName)
        {
            RpChart ret;
            // The binder resolves each type named in the file through
            // ESerializationBinder.IsAllowed. A file holding any other type throws inside
            // Deserialize and ends in the catch below.
            IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new ZENTEFEN.PDM.ESerializationBinder() };
            FileStream stream = null;
            try
            {
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                // The as cast turns a readable file whose root object is not an RpChart into null,
                // the same result as a failed read.
                ret = formatter.Deserialize(stream) as RpChart;
            }
            catch
            {
                ret = null;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return ret;
        }
    }

    [Serializable]
    public class RpChartSeries
    {
        /// <summary>
        /// Each point may carry several Y values. GetMaxY looks at every one of them.
        /// </summary>
        public List<RpChartSeriesPoint> Points = new List<RpChartSeriesPoint>();
        public Color Color = Color.Empty;
        public String Name;
        public BarLabelStyle BarLabelStyle = BarLabelStyle.Center;
        public double SingleBarWidth = 0.25;
        public String StackedGroupName;
        public bool ShowInLegend = true;
        public bool IsSingleBar = false;
        public bool ShowAsStackedColumn = false;
        public RpFont Font;
        public string LabelFormat = "";
        public bool CandleStickColumn = false;
        /// <summary>
        /// Null means no border width was given for this series.
        /// </summary>
        public int? BorderWidth = null;

        /// <summary>
        /// Add a point
        /// </summary>
        /// <param name="y">the y values of the serie</param>
        /// <returns>the point added to the series</returns>
        public RpChartSeriesPoint AddPointY(params double[] y)
        {
            // The point gets X = 0. The params array is stored as passed, so a caller that passes
            // its own array and changes it later changes the point too.
            RpChartSeriesPoint p = new RpChartSeriesPoint(0, y);
            Points.Add(p);
            return p;
        }

        /// <summary>
        /// Add a point
        /// </summary>
        /// <param name="x">the x value where the point is located</param>
        /// <param name="y">the y values of the serie</param>
        /// <returns>the point added to the series</returns>
        public RpChartSeriesPoint AddPointXY(double x, params double[] y)
        {
            RpChartSeriesPoint p = new RpChartSeriesPoint(x, y);
            Points.Add(p);
            return p;
        }

        public RpChartSeriesPoint AddPointY(double y, String label)
        {
            return AddPointY(y, label, Color.Empty, null);
        }

        /// <summary>
        /// The series maximum is the largest Y value over all points, scaled by 1 + gap. For Y
        /// values 2 and 8 with gap 0.25 the result is 8 × 1.25 = 10. A negative maximum moves
        /// further down: −4 becomes −5.
        /// </summary>
        public double GetMaxY(bool roundUp, double gap)
        {
            double maxYValue = double.MinValue;
            foreach (RpChartSeriesPoint p in Points)
                foreach (double a in p.YValues)
                    maxYValue = Math.Max(maxYValue, a);
            maxYValue *= 1 + gap;
            return (maxYValue);
        }

        public RpChartSeriesPoint AddPointY(double y, String label, Color color, string legendText)
        {
            // The single Y value is wrapped in a new one-element array. Label, legend text and
            // colour are set on the point before it is added.
            RpChartSeriesPoint p = new RpChartSeriesPoint(0, new double[] { y });
            p.Label = label;
            p.LegendText = legendText;
            p.Color = color;
            Points.Add(p);
            return p;
        }
    }

    [Serializable]
    public class RpChartSeriesPoint
    {
        public double XValue;
        public double[] YValues;
        public String Label;
        public bool ShowLabelAsValue = true;
        public String LegendText;
        public String AxisLabel;
        public Color Color = Color.Empty;
        public Color BorderColor = Color.Empty;
        public BarLabelStyle BarLabelStyle = BarLabelStyle.Undefined;

        /// <summary>
        /// X and the Y array are taken as they come; the array is not checked for null or for
        /// length.
        /// </summary>
        public RpChartSeriesPoint(double x, params double[] y)
        {
            XValue = x;
            YValues = y;
        }
    }

    [Serializable]
    public class RpArrow
    {
        /// <summary>
        /// When true, the line is drawn without an arrow head.
        /// </summary>
        public bool noArrow = false;
        /// <summary>
        /// start and end pick one of nine anchor points laid out like a numeric keypad: 1–3 along
        /// the bottom, 4–6 across the middle, 7–9 along the top, each row running left, centre,
        /// right. The defaults, 4 to 6, give a horizontal arrow from the middle of the left edge to
        /// the middle of the right edge.
        /// </summary>
        public int start = 4;
        public int end = 6;
        public RpPadding padding = new RpPadding(0);
        public Color color = Color.Black;
        public float width = 0.3F;
        public float arrowWidth = 6F;
        public float arrowHeight = 6F;
        public RpArrow() { }

        public RpArrow(int start, int end)
            : this()
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// The new arrow's PaintArrow becomes the draw callback of a user-drawn item of the given
        /// size. The arrow is also kept in Tag. PaintArrow reads the fields at paint time, so
        /// padding, colour or widths changed through Tag later still take effect.
        /// </summary>
        public static RpContentUserdraw GetUserDraw(int start, int end, double width, double height)
        {
            RpArrow a = new RpArrow(start, end);
            return new RpContentUserdraw(a.PaintArrow, width, height) { Tag = a };
        }

        /// <summary>
        /// Works out the two end points inside the clip rectangle less the padding, then draws a
        /// single line from s to t. The arrow head, if any, sits at t.
        /// </summary>
        public void PaintArrow(PaintEventArgs e)
        {
            PointF s = new PointF();
            PointF t = new PointF();
            // The column comes from position % 3: 1 is the left edge, 2 the centre and 0 the right
            // edge. For position 4, 4 % 3 = 1 gives the left edge.
            if (start % 3 == 1)
                s.X = e.ClipRectangle.Left + padding.Left;
            else
                if (start % 3 == 2)
                    s.X = (e.ClipRectangle.Left + e.ClipRectangle.Right - padding.Horizontal) / 2 + padding.Left;
                else
                    s.X = e.ClipRectangle.Right - padding.Right;
            // The row comes from (position − 1) / 3: 0 is the bottom edge, 1 the middle, and every
            // other result the top edge. Position 4 gives 3 / 3 = 1, the middle. Positions above 9
            // fall into the top branch as well.
            if ((start - 1) / 3 == 0)
                s.Y = e.ClipRectangle.Bottom - padding.Bottom;
            else
                if ((start - 1) / 3 == 1)
                    s.Y = (e.ClipRectangle.Top + e.ClipRectangle.Bottom - padding.Vertical) / 2 + padding.Top;
                else
                    s.Y = e.ClipRectangle.Top + padding.Top;
            // The end point is found exactly like the start point, from end instead of start.
            if (end % 3 == 1)
                t.X = e.ClipRectangle.Left + padding.Left;
            else
                if (end % 3 == 2)
                    t.X = (e.ClipRectangle.Left + e.ClipRectangle.Right - padding.Horizontal) / 2 + padding.Left;
                else
                    t.X = e.ClipRectangle.Right - padding.Right;
            if ((end - 1) / 3 == 0)
                t.Y = e.ClipRectangle.Bottom - padding.Bottom;
            else
                if ((end - 1) / 3 == 1)
                    t.Y = (e.ClipRectangle.Top + e.ClipRectangle.Bottom - padding.Vertical) / 2 + padding.Top;
                else
                    t.Y = e.ClipRectangle.Top + padding.Top;
            // The pen is created and disposed for each paint. width is the line width in the
            // graphics' current unit.
            using (Pen pen = new Pen(color, width))
            {
                if (!noArrow)
                {
                    // The last argument makes the cap a filled triangle, arrowWidth wide and
                    // arrowHeight long.
                    AdjustableArrowCap a = new System.Drawing.Drawing2D.AdjustableArrowCap(arrowWidth, arrowHeight, true);
                    pen.CustomEndCap = a;
                }
                e.Graphics.DrawLine(pen, s, t);
            }
        }
    }
}
