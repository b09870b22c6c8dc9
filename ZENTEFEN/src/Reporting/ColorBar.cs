/*
 * Describes one horizontal value bar with a text label, which TableField.Paint draws inside a
 * cell. The bar length comes from CalculateBarWidth, which asks the owning rpTable for the cell
 * extents, or is set directly through BarWidth. Reading BarWidth before either has happened
 * throws. The label is the explicit LabelText or, when none is set, Value formatted with
 * LabelFormat. An implicit conversion builds an instance from an RpContentColorBar.
 */
using System;
using System.Drawing;

namespace ZENTEFEN.Reporting
{
    public class ColorBar
    {
        double value;
        string labelText;

        /// <summary>
        /// Gap between the end of the bar and the label. CalculateBarWidth also subtracts it from
        /// the available width.
        /// </summary>
        public float textBarDistance = 0.762f;
        public float relativeBarHeight = 0.75f;
        string labelFormat = "N0";
        Color color;
        public Color borderColor = Color.Black;
        public float borderWidth = 0.254f;
        public RpItemTable rpTable;
        public bool widthIsCalculated;
        float barWidth;
        bool growsToRight = true;

        public double Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public String LabelText
        {
            get
            {
                // With no explicit text the value is formatted instead; for example, 1234.4 with
                // N0 gives 1,234 in an English culture.
                return labelText == null ? value.ToString( labelFormat ) : labelText;
            }
            set
            {
                labelText = value;
            }
        }

        public String LabelFormat
        {
            get
            {
                return labelFormat;
            }
            set
            {
                labelFormat = value;
            }
        }

        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        public bool GrowsToRight
        {
            get
            {
                return growsToRight;
            }
            set
            {
                growsToRight = value;
            }
        }

        public void CalculateBarWidth( Graphics gr )
        {
            double totalWidth;
            double left;
            double right;
            rpTable.GetCellColorBarExtents( gr, out totalWidth, out left, out right );
            // Scales the cell extent, minus the label gap, by Value / totalWidth. With left 10,
            // right 60, totalWidth 100 and Value 40 this gives (50 − 0.762) × 40 / 100 ≈ 19.7. A
            // totalWidth of zero or less yields 0.
            BarWidth = totalWidth > 0 ? ( float )( ( right - left - textBarDistance ) * Value / totalWidth ) : 0;
        }

        public static implicit operator ColorBar( RpContentColorBar rpContentColorBar )
        {
            // Border settings, relative height and rpTable keep their defaults, and the width
            // still has to be calculated or set before painting.
            return new ColorBar { Color = rpContentColorBar.Color, GrowsToRight = rpContentColorBar.GrowsToRight, LabelFormat = rpContentColorBar.LabelFormat, LabelText = rpContentColorBar.LabelText, Value = rpContentColorBar.Value, textBarDistance = ( float )rpContentColorBar.textBarDistance};
        }

        public float BarWidth
        {
            get
            {
                if( widthIsCalculated )
                    return barWidth;
                else
                    throw new Exception( "BarWidth has not been calculated." );
            }
            set
            {
                barWidth = value;
                widthIsCalculated = true;
            }
        }
    }
}
