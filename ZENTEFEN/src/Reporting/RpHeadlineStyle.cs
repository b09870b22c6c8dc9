using System;

namespace ZENTEFEN.Reporting {
	/// <summary>
	/// A style for headlines, bundling all available headline styles. This class 
	/// acts as a kind of pointer to one of the actual RpContentStyle 
	/// </summary>
	[System.Serializable]
	public class RpHeadlineStyle : RpContentStyle {
		/// <summary>
		/// Candidate base styles; HeadlineType picks which one supplies unset values.
		/// </summary>
		private readonly RpContentStyle styleSection;
		private readonly RpContentStyle styleHeadline1;
		private readonly RpContentStyle styleHeadline2;
		private readonly RpContentStyle styleHeadline3;
		private readonly RpContentStyle styleNoHeadline;

		/// <summary>
		/// Type of headline (0-nth level, section or none).
		/// </summary>
		private RpHeadlineType headlineType = RpHeadlineType.NoHeadline;

		/// <summary>
		/// No fixed base. A null argument fails only when its headline type is selected and a value
		/// is read through it.
		/// </summary>
		public RpHeadlineStyle(RpContentStyle styleSection, RpContentStyle styleHeadline1, RpContentStyle styleHeadline2, RpContentStyle styleHeadline3, RpContentStyle styleNoHeadline)
			: base(null) {
			this.styleSection = styleSection;
			this.styleHeadline1 = styleHeadline1;
			this.styleHeadline2 = styleHeadline2;
			this.styleHeadline3 = styleHeadline3;
			this.styleNoHeadline = styleNoHeadline;
		}

		public RpHeadlineType HeadlineType {
			get { return headlineType; }
			set { headlineType = value; }
		}

		/// <summary>
		/// Values set directly on this object override the selected style. Changing HeadlineType
		/// retargets everything left unset, and an undefined enum value throws.
		/// </summary>
		protected override RpBaseStyle BaseStyle {
			get {
				switch (HeadlineType) {
				case RpHeadlineType.Headline1:
					return styleHeadline1;
				case RpHeadlineType.Headline2:
					return styleHeadline2;
				case RpHeadlineType.Headline3:
					return styleHeadline3;
				case RpHeadlineType.NoHeadline:
					return styleNoHeadline;
				case RpHeadlineType.HeadlineSection:
					return styleSection;
				default:
					throw new ArgumentOutOfRangeException();
				}
			}
		}
	}
}
