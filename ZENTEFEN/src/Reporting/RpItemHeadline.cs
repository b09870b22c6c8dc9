/*
 * Represents a headline report item with text, an optional image and a style that holds the
 * default headline style for each level. Changing the headline type passes the level on to that
 * style, and the style's font size sets the item's minimal height.
 */
using System;
using static ZENTEFEN.Reporting.Reporting;
using ZENTEFEN.Reporting;
using System.Drawing;

#pragma warning disable 1591

namespace ZENTEFEN.Reporting
{
	[Serializable]
	public class RpItemHeadline : RpItemBase
	{
		public RpContentText Text;

		public RpItemImage Image;
		
		private RpHeadlineStyle style;
		
		public RpHeadlineStyle Style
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

		public RpItemHeadline()
		{
			NoPageFeedAfter = true;
			// Headline items do not force a page break after them.
			style = new RpHeadlineStyle(
					DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.HeadlineSection),
					DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline1),
					DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline2),
					DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.Headline3),
					DefaultStyleCollection.GetHeadlineStyle(RpHeadlineType.NoHeadline));
		}

		protected override void OnHeadlineTypeChanged()
		{
			base.OnHeadlineTypeChanged();
			// The style is kept on the same level as the item.
			style.HeadlineType = HeadlineType;
		}

		public override double GetMinimalHeight()
		{
			return RenderEngineTools.ConvertPointsToMillimeters(Style.FontSizePt);
		}

		public void SetImage(Image image, double width, double height, RpImageSizeType sizeType)
		{
			Image = new RpItemImage();
			Image.Image = new RpContentImage(image, width, height, sizeType);
			// The flag is set on whichever style is current at call time, so a style assigned
			// later need not carry it.
			Style.ShowHeadlineImage = true;
		}
	}
}
