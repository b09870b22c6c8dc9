using System;
using System.Drawing;

#pragma warning disable 1591

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// colorbar content
	/// </summary>
	[Serializable]
	public class RpContentColorBar : RpContentBase
	{
		/// <summary>
		/// value for the colorbar length
		/// </summary>
		public double Value;
		/// <summary>
		/// color for the colorbar
		/// </summary>
		public Color Color;

		/// <summary>
		/// sets an asterisk after value
		/// </summary>
		public bool Asterisk;

        private string labelText;
        public string LabelText
        {
            get
            {
                // An explicitly set label wins over the formatted Value. Setting it to null falls
                // back to Value formatted with LabelFormat. The asterisk is appended in both
                // cases.
                return (labelText ?? Value.ToString(LabelFormat))+(Asterisk ? "*" : ""); 
            }
            set
            {
                labelText = value;
            }
        }

		/// <summary>
		/// number format string for the legend ("N0", "F2" etc.)
		/// </summary>
		public string LabelFormat = "N0";

		public bool GrowsToRight = true;

        public double textBarDistance = 0.7619999999999999;

		public RpContentColorBar()
		{
		}

		/// <summary>
		/// LabelFormat passed here replaces the "N0" default. The other constructors chain through
		/// this one.
		/// </summary>
		public RpContentColorBar(double value, Color color, string labelFormat)
			: this()
		{
			Value = value;
			Color = color;
			LabelFormat = labelFormat;
		}

		public RpContentColorBar(double value, Color color, string labelFormat, bool growsToRight)
			: this(value, color, labelFormat)
		{
			GrowsToRight = growsToRight;
		}

		public RpContentColorBar(double value, Color color, string labelFormat, bool growsToRight, bool asterisk)
			: this(value, color, labelFormat, growsToRight)
		{
			Asterisk = asterisk;
		}

	}
}
