using System.Drawing;

namespace ZENTEFEN.Reporting {
	/// <summary>
	/// The style definition for normal content. Values that are not set 
	/// are taken from the base style.
	/// </summary>
	[System.Serializable] 
	public class RpContentStyle : RpBaseStyle {
		/// <summary>
		/// Vertical space before any text.
		/// </summary>
		private double? spaceBeforePt;

		/// <summary>
		/// Vertical space after any text.
		/// </summary>
		private double? spaceAfterPt;

		/// <summary>
		/// Whether to show the headline's image, if any.
		/// </summary>
		private bool? showHeadlineImage;

		public RpContentStyle(RpContentStyle baseStyle) : base(baseStyle) {
		}

		/// <summary>
		/// Only the spacing is set here. ShowHeadlineImage stays unset and goes through its
		/// fallback.
		/// </summary>
		public RpContentStyle(string fontName, double fontSizePt, FontStyle fontStyle, Color foregroundColor, Color backgroundColor, double spaceBeforePt, double spaceAfterPt)
			: base(fontName, fontSizePt, fontStyle, foregroundColor, backgroundColor) {
			this.spaceBeforePt = spaceBeforePt;
			this.spaceAfterPt = spaceAfterPt;
		}

		public double SpaceBeforePt {
			// An unset value falls back to the base style. The chain must end in a style that sets
			// it, or the getter throws on a null or non-RpContentStyle base.
			get { return spaceBeforePt ?? ((RpContentStyle)BaseStyle).SpaceBeforePt; }
			set { spaceBeforePt = value; }
		}

		public double SpaceAfterPt {
			get { return spaceAfterPt ?? ((RpContentStyle)BaseStyle).SpaceAfterPt; }
			set { spaceAfterPt = value; }
		}

		/// <summary>
		/// Whether the headline has it's image, if any,
		/// </summary>
		public bool ShowHeadlineImage {
			// Unlike the spacing values, this one falls back to false when there is no base style.
			get { return showHeadlineImage ?? (BaseStyle != null && ((RpContentStyle)BaseStyle).ShowHeadlineImage); }
			set { showHeadlineImage = value; }
		}

		protected override RpBaseStyle BaseStyle { get { return baseStyle; } }

		/// <summary>
		/// The nullable fields are copied as they are, so an unset value stays unset and keeps
		/// following the base.
		/// </summary>
		internal override void CopyOverriddenValuesFromStyle(RpBaseStyle value) {
			base.CopyOverriddenValuesFromStyle(value);
			if (value is RpContentStyle) {
				spaceBeforePt = ((RpContentStyle)value).spaceBeforePt;
				spaceAfterPt = ((RpContentStyle)value).spaceAfterPt;
			}
		}
	}
}
