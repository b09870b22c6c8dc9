/*
 * Represents an image item whose minimal height is the fixed height, or else the width scaled by
 * the image's aspect ratio.
 */
using System;

#pragma warning disable 1591

namespace ZENTEFEN.Reporting
{
	[Serializable]
	public class RpItemImage : RpItemBase
	{
		public RpContentImage Image;

		public override double GetMinimalHeight()
		{
			// For example, a width of 50 with a 400×200 image gives 50 × 200 / 400 = 25.
			if (Image.SizeType == RpImageSizeType.Fix)
				return Image.Height;
			else
				return Image.Width * Image.Image.Height / Image.Image.Width;
		}
	}
}
