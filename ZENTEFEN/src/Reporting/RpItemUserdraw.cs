using System;

#pragma warning disable 1591

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// A userdraw item to render contents with a custom renderer
	/// </summary>
	[Serializable]
	public class RpItemUserdraw : RpItemBase
	{
		/// <summary>
		/// Item content
		/// </summary>
		public RpContentUserdraw Userdraw;
		
		/// <summary>
		/// Both scales start at 1, so a new item draws unscaled until they are set.
		/// </summary>
		private double scaleX = 1;
		public double ScaleX
		{
			get
			{
				return scaleX;
			}
			set
			{
				scaleX=value;
			}
		}
		
		private double scaleY = 1;
		public double ScaleY
		{
			get
			{
				return scaleY;
			}
			set
			{
				scaleY=value;
			}
		}
		
		public double clipLeft;
		public double clipTop;
		public double clipWidth;
		public double clipHeight;
		
		public bool IsClipped {get;set;}

		/// <summary>
		/// Only the content height counts here; ScaleY and the clip values are not applied.
		/// </summary>
		public override double GetMinimalHeight()
		{
			return Userdraw.Height;
		}
	}
}
