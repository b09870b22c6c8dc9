using System;
using System.Collections.Generic;

namespace ZENTEFEN.Reporting {
	/// <summary>
	/// A container that bundles all the available styles used in generating a report.
	/// </summary>
	[System.Serializable]
	public class RpStyleCollection {
		/// <summary>
		/// Collection of the availabel styles for tables.
		/// </summary>
		private readonly Dictionary<RpTableType, RpTableStyle> tableStyles =
			new Dictionary<RpTableType, RpTableStyle>();

		/// <summary>
		/// Collection of the availabel styles for headlines.
		/// </summary>
		private readonly Dictionary<RpHeadlineType, RpContentStyle> headlineStyles =
			new Dictionary<RpHeadlineType, RpContentStyle>();

		/// <summary>
		/// A default name for fonts if not set.
		/// </summary>
		public string defaultFontName;

		/// <summary>
		/// A style for normal body text.
		/// </summary>
		public RpContentStyle textStyle;

		/// <summary>
		/// A style for bottom printed footer text.
		/// </summary>
		public RpContentStyle footerTextStyle;

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a duplicate, so each headline type is
		/// registered once.
		/// </summary>
		public void AddHeadlineStyle(RpHeadlineType headlineType, RpContentStyle style) {
			headlineStyles.Add(headlineType, style);
		}

		public RpContentStyle GetHeadlineStyle(RpHeadlineType headlineType) {
			// An unregistered type throws KeyNotFoundException.
			return headlineStyles[headlineType];
		}

		public void AddTableStyle(RpTableType tableType, RpTableStyle style) {
			// Duplicate table types throw ArgumentException.
			tableStyles.Add(tableType, style);
		}

		public RpTableStyle GetTableStyle(RpTableType type) {
			// An unregistered type throws KeyNotFoundException.
			return tableStyles[type];
		}
	}
}
