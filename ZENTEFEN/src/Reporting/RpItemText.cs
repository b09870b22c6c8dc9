/*
 * Represents a text report item whose style starts from the default text style and whose minimal
 * height is the style's font size in points, converted to millimetres.
 */
using System;
using static ZENTEFEN.Reporting.Reporting;

#pragma warning disable 1591

namespace ZENTEFEN.Reporting
{
	[Serializable]
	public class RpItemText : RpItemBase
	{
		public RpContentText Text;

		private RpContentStyle style;

		public RpItemText()
        {
            style = new RpContentStyle(DefaultStyleCollection.textStyle);
        }

		public RpContentStyle  Style
		{
			get
			{
				return style;
			}
			set
			{
                style = value;
			}
		}

		public override double GetMinimalHeight()
		{
			return RenderEngineTools.ConvertPointsToMillimeters(Style.FontSizePt);
		}
	}
}
