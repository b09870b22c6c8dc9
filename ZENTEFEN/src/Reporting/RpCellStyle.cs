using System.Drawing;

namespace ZENTEFEN.Reporting {
	[System.Serializable]
	public class RpCellStyle : RpBaseStyle {
		/// <summary>
		/// When set, the base style comes from the cell's table instead of the baseStyle field.
		/// </summary>
		private readonly RpTableCell cell;

		/// <summary>
		/// Border width at top.
		/// </summary>
		private RpBorder topBorder;

		/// <summary>
		/// Border width at bottom.
		/// </summary>
		private RpBorder bottomBorder;

		/// <summary>
		/// Border width at left.
		/// </summary>
		private RpBorder leftBorder;

		/// <summary>
		/// Border width at right.
		/// </summary>
		private RpBorder rightBorder;

		/// <summary>
		/// Padding width at top.
		/// </summary>
		private double? topPadding;

		/// <summary>
		/// Padding width at bottom.
		/// </summary>
		private double? bottomPadding;

		/// <summary>
		/// Padding width at left.
		/// </summary>
		private double? leftPadding;

		/// <summary>
		/// Padding width at right.
		/// </summary>
		private double? rightPadding;

		/// <summary>
		/// Automatic width calculation should not be done.
		/// </summary>
		private bool? noAutoSize;

		/// <summary>
		/// Alignment of the text in this cell.
		/// </summary>
		private ContentAlignment? alignment;

		/// <summary>
		/// Bound to a cell: no fixed base. Inherited values are looked up per access through the
		/// table.
		/// </summary>
		public RpCellStyle(RpTableCell cell)
			: base(null) {
			this.cell = cell;
		}

		public RpCellStyle(RpCellStyle baseStyle)
			: base(baseStyle) {
		}

		/// <summary>
		/// Root cell style: every cell-specific value is set so lookups end here. All four sides
		/// share the static SingleBorder instance.
		/// </summary>
		public RpCellStyle(string fontName, double fontSizePt, FontStyle fontStyle, Color foregroundColor, Color backgroundColor)
			: base(fontName, fontSizePt, fontStyle, foregroundColor, backgroundColor) {
			topPadding = 0.5;
			bottomPadding = 0.5;
			leftPadding = 0.5;
			rightPadding = 0.5;
			noAutoSize = false;
			alignment = ContentAlignment.TopLeft;
			topBorder = RpBorder.SingleBorder;
			bottomBorder = RpBorder.SingleBorder;
			leftBorder = RpBorder.SingleBorder;
			rightBorder = RpBorder.SingleBorder;
		}

		/// <summary>
		/// Border width at top.
		/// </summary>
		public RpBorder TopBorder {
			// The cast requires the base to be an RpCellStyle; anything else throws
			// InvalidCastException.
			get { return topBorder ?? ((RpCellStyle)BaseStyle).TopBorder; }
			set { topBorder = value; }
		}

		/// <summary>
		/// Border width at bottom.
		/// </summary>
		public RpBorder BottomBorder {
			get { return bottomBorder ?? ((RpCellStyle)BaseStyle).BottomBorder; }
			set { bottomBorder = value; }
		}

		/// <summary>
		/// Border width at left.
		/// </summary>
		public RpBorder LeftBorder {
			get { return leftBorder ?? ((RpCellStyle)BaseStyle).LeftBorder; }
			set { leftBorder = value; }
		}

		/// <summary>
		/// Border width at right.
		/// </summary>
		public RpBorder RightBorder {
			get { return rightBorder ?? ((RpCellStyle)BaseStyle).RightBorder; }
			set { rightBorder = value; }
		}

		/// <summary>
		/// Flags: one call may set several sides, all to the same border instance.
		/// </summary>
		public virtual void SetBorder(RpBorderType borderType, RpBorder border) {
			if ((borderType & RpBorderType.Top) == RpBorderType.Top) TopBorder = border;
			if ((borderType & RpBorderType.Bottom) == RpBorderType.Bottom) BottomBorder = border;
			if ((borderType & RpBorderType.Left) == RpBorderType.Left) LeftBorder = border;
			if ((borderType & RpBorderType.Right) == RpBorderType.Right) RightBorder = border;
		}

		/// <summary>
		/// Padding width at top.
		/// </summary>
		public double TopPadding {
			get { return topPadding ?? ((RpCellStyle)BaseStyle).TopPadding; }
			set { topPadding = value; }
		}

		/// <summary>
		/// Padding width at bottom.
		/// </summary>
		public double BottomPadding {
			get { return bottomPadding ?? ((RpCellStyle)BaseStyle).BottomPadding; }
			set { bottomPadding = value; }
		}

		/// <summary>
		/// Padding width at left.
		/// </summary>
		public double LeftPadding {
			get { return leftPadding ?? ((RpCellStyle)BaseStyle).LeftPadding; }
			set { leftPadding = value; }
		}

		/// <summary>
		/// Padding width at right.
		/// </summary>
		public double RightPadding {
			get { return rightPadding ?? ((RpCellStyle)BaseStyle).RightPadding; }
			set { rightPadding = value; }
		}

		public bool NoAutoSize {
			get { return noAutoSize ?? ((RpCellStyle)BaseStyle).NoAutoSize; }
			set { noAutoSize = value; }
		}

		/// <summary>
		/// Alignment of the text in this cell.
		/// </summary>
		public ContentAlignment Alignment {
			get { 
				// compose result
				var retVal = alignment ?? ((RpCellStyle)BaseStyle).Alignment;
				// Unbound styles inherit alignment from the base style chain.
				if (cell == null) {
					return retVal;
				}
				// first use definition of style, then check whether cell definition requests numeric
				return alignment ?? cell.GetAlignmentFromTable();
			}
			set { alignment = value; }
		}

		protected override RpBaseStyle BaseStyle {
			get {
				// Resolved on every access, so changes in the table's styles show immediately.
				return cell == null ? baseStyle : cell.Table.GetCellStyle(cell);
			}
		}

		internal override void CopyOverriddenValuesFromStyle(RpBaseStyle value) {
			base.CopyOverriddenValuesFromStyle(value);
			// Any other style type copies only the font and colour overrides, and the
			// cell-specific values keep their current state.
			if (value is RpCellStyle) {
				topBorder = ((RpCellStyle)value).topBorder;
				bottomBorder = ((RpCellStyle)value).bottomBorder;
				leftBorder = ((RpCellStyle)value).leftBorder;
				rightBorder = ((RpCellStyle)value).rightBorder;
				topPadding = ((RpCellStyle)value).topPadding;
				bottomPadding = ((RpCellStyle)value).bottomPadding;
				leftPadding = ((RpCellStyle)value).leftPadding;
				rightPadding = ((RpCellStyle)value).rightPadding;
				noAutoSize = ((RpCellStyle)value).noAutoSize;
				alignment = ((RpCellStyle)value).alignment;
			}
		}
	}
}
