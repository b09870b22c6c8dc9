namespace ZENTEFEN.Reporting {
	/// <summary>
	/// The cell styles of a table: default (and odd rows), header row, header column, last row and last column.
	/// A copy derives every cell style from the original, so changes to the copy leave the original untouched.
	/// </summary>
	[System.Serializable]
	public class RpTableStyle {
		private readonly RpItemTable table;

		/// <summary>
		/// Style of the data cells.
		/// </summary>
		public RpCellStyle TableDefaultStyle;

		/// <summary>
		/// Style of the data cells in odd rows (used if HasAlternatingRowStyles).
		/// </summary>
		public RpCellStyle TableDefaultStyleOddRows;

		/// <summary>
		/// Style of the header column (left).
		/// </summary>
		public RpCellStyle HeaderColStyle;

		/// <summary>
		/// Style of the header row (top).
		/// </summary>
		public RpCellStyle HeaderRowStyle;

		/// <summary>
		/// Style of the last row (results).
		/// </summary>
		public RpCellStyle LastRowStyle;

		/// <summary>
		/// Style of the last column (results).
		/// </summary>
		public RpCellStyle LastColStyle;

		/// <summary>
		/// Odd data rows use TableDefaultStyleOddRows.
		/// </summary>
		public bool HasAlternatingRowStyles;

		public RpTableStyle(RpCellStyle defaultStyle, RpCellStyle defaultStyleOddRows, RpCellStyle headerColStyle,
		                    RpCellStyle headerRowStyle, RpCellStyle lastRowStyle, RpCellStyle lastColStyle) {
			// The given styles are stored as they are, shared with the caller. Changing them
			// through this table style changes the caller's objects.
			TableDefaultStyle = defaultStyle;
			TableDefaultStyleOddRows = defaultStyleOddRows;
			HeaderColStyle = headerColStyle;
			HeaderRowStyle = headerRowStyle;
			LastRowStyle = lastRowStyle;
			LastColStyle = lastColStyle;
		}

		public RpTableStyle(RpTableStyle baseStyle) {
			// baseStyle must not be null.
			InitFromTableStyle(baseStyle);
		}

		public RpTableStyle(RpTableStyle baseStyle, RpItemTable table)
			: this(baseStyle) {
			this.table = table;
		}

		/// <summary>
		/// Takes over the styles of another table style (derived, not shared).
		/// </summary>
		public void InitFromTableStyle(RpTableStyle baseStyle) {
			TableDefaultStyle = new RpCellStyle(baseStyle.TableDefaultStyle);
			TableDefaultStyleOddRows = new RpCellStyle(baseStyle.TableDefaultStyleOddRows);
			HeaderColStyle = new RpCellStyle(baseStyle.HeaderColStyle);
			HeaderRowStyle = new RpCellStyle(baseStyle.HeaderRowStyle);
			LastRowStyle = new RpCellStyle(baseStyle.LastRowStyle);
			LastColStyle = new RpCellStyle(baseStyle.LastColStyle);
			HasAlternatingRowStyles = baseStyle.HasAlternatingRowStyles;
		}

		private RpCellStyle[] AllStyles {
			get {
				// A new array is built on each call, in a fixed order. A null style in it makes
				// SetBorder and SetFontName throw.
				return new[] { TableDefaultStyle, TableDefaultStyleOddRows, HeaderColStyle, HeaderRowStyle, LastRowStyle, LastColStyle };
			}
		}

		/// <summary>
		/// Sets the border of all cells; HorizontalInside means top and bottom, VerticalInside left and right.
		/// </summary>
		public void SetBorder(RpBorderType borderType, RpBorder border) {
			// Inside lines are drawn as edges of each cell, so the inside flags add the matching
			// outer edges. HorizontalInside (16) becomes 16|1|2 = 19.
			if ((borderType & RpBorderType.HorizontalInside) != 0) borderType |= RpBorderType.Top | RpBorderType.Bottom;
			if ((borderType & RpBorderType.VerticalInside) != 0) borderType |= RpBorderType.Left | RpBorderType.Right;
			// The border applies to all six styles, including the odd-row style even while
			// alternation is off.
			foreach (RpCellStyle style in AllStyles)
				style.SetBorder(borderType, border);
		}

		public void SetFontName(string fontName) {
			foreach (RpCellStyle style in AllStyles)
				style.FontName = fontName;
		}

		public RpCellStyle GetCellStyle(RpTableCellType cellType) {
			switch (cellType) {
				case RpTableCellType.ColumnHeader:
				// The odd-column variants of headers and results use the plain style, because
				// there is no column alternation.
				case RpTableCellType.ColumnHeaderOddColumns:
					return HeaderRowStyle;
				case RpTableCellType.RowHeader:
				case RpTableCellType.RowHeaderOddRows:
					return HeaderColStyle;
				case RpTableCellType.ResultRow:
				case RpTableCellType.ResultRowOddColumns:
					return LastRowStyle;
				case RpTableCellType.ResultColumn:
				case RpTableCellType.ResultColumnOddRows:
					return LastColStyle;
				case RpTableCellType.DataOddRows:
				case RpTableCellType.DataOddRowsAndColumns:
					// Odd rows get their own style only while HasAlternatingRowStyles is set.
					return HasAlternatingRowStyles ? TableDefaultStyleOddRows : TableDefaultStyle;
				default:
					// Any other cell type, including plain data cells, uses the default style.
					return TableDefaultStyle;
			}
		}
	}
}
