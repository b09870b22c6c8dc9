using System;
using System.Collections.Generic;

#pragma warning disable 1591

namespace ZENTEFEN.Reporting
{
	/// <summary>
	/// A cell in a RpItemTable
	/// </summary>
	[Serializable]
	public class RpTableCell
	{

		/// <summary>
		/// the row containing the cell
		/// </summary>
		public readonly RpTableRow row;

		
		private RpCellStyle style;

		/// <summary>
		/// content of the cell
		/// </summary>
		public RpContentBase Content;
		
		private RpTableCellType? cellType = null;

		
		/// <summary>
		/// a cell can span horizontally over multiple columns (optional, default = 1)
		/// </summary>
		public int ColSpan = 1;

		/// <summary>
		/// inits a new cell in row r
		/// </summary>
		public RpTableCell(RpTableRow row, RpContentBase c)
		{
			this.row = row;
			Content = c;
			// Every cell gets its own style bound back to it, so Style is never null after
			// construction.
			style = new RpCellStyle(this);
		}

		/// <summary>
		/// Style("Override") --> the overridden value set into ths style or into the table will be set
		/// </summary>
		public RpCellStyle Style
		{
            get
            {
                return style;
            }
            set
            {
                // Assigning a style does not replace the cell's own style object. Only the values
                // overridden in the given style are copied into it, so the binding to this cell is
                // kept.
                if (style != null)
                {
                    style.CopyOverriddenValuesFromStyle(value);
                }
            }
		}
		
		public int RowIndex
		{
			get
			{
				return row.RowIndex;
			}
		}
		
		public int ColumnIndex
		{
			get
			{
				// This is the cell's position in the row's list, and every lookup searches the
				// list. Cells with ColSpan > 1 still count as one position, and a cell no longer
				// in the row gives -1.
				return row.cells.IndexOf(this);
			}
		}
		
		public RpItemTable Table
		{
			get
			{
				return row.table;
			}
		}
		
		public RpTableCellType CellType
		{
			get
			{
			    // An explicitly set type wins. Otherwise the table derives it from the cell's
			    // position on every read, so moving the cell can change it.
			    return cellType ?? 
			        Table.GetCellTypeFromPosition(this);
			}
			set
			{
				cellType = value;
			}
		}
		
		internal System.Drawing.ContentAlignment GetAlignmentFromTable()
		{
			RpTableColumn column = RenderEngineTools.GetRpTableColumn(Table,RowIndex,ColumnIndex);
			// If no column can be resolved for this position, an exception is thrown rather than
			// falling back to a default alignment.
			if( column == null)
				throw new Exception("cell alignment could not be determined; col="+ColumnIndex.ToString());
			else
				return column.Alignment;
		}
	}


	/// <summary>
	/// A row in a RpItemTable
	/// </summary>
	[Serializable]
	public class RpTableRow
	{

		/// <summary>
		/// the table
		/// </summary>
		public readonly RpItemTable table;


		/// <summary>
		/// height of the row or the min. height if SizeType=AutoSize, only value > 0 allowed
		/// </summary>
		public double Height = -99;

		/// <summary>
		/// type of the row height (AutoSize, Fix), if it is AutoSize, Height is the minimal height of the row
		/// </summary>
		public RpRowSizeType RowSizeType = RpRowSizeType.AutoSize;

        /// <summary>
        /// optionally overrides table.Columns properties (see RpTableColumn)
        /// </summary>
        public System.Collections.Generic.List<RpTableColumn> Columns;


        /// <summary>
        /// init new row
        /// </summary>
        public RpTableRow(RpItemTable table)
        {
            this.table = table;
        }

        /// <summary>
        /// all cells of this row
        /// </summary>
        internal readonly System.Collections.Generic.List<RpTableCell> cells = new System.Collections.Generic.List<RpTableCell>();

        public System.Collections.Generic.List<RpTableCell> Cells
        {
            get
            {
                return cells;
            } 
        }

        public void SetColumns(params RpTableColumn[] cols)
        {
            // This stores a new list built from the arguments. Calling it with no arguments leaves
            // an empty list, not null.
            Columns = new System.Collections.Generic.List<RpTableColumn>(cols);
        }
        
        /// <summary>
        /// returns a cell
        /// </summary>
        public RpTableCell this[int c]
        {
            get
            {
                return cells[c];
            }
        }
        
        public int CellCount
        {
            get
            {
                return cells.Count;
            }
        }

		public int RowIndex
		{
			get
			{
				// This gives -1 when the row is not in the table's row list.
				return table.rows.IndexOf(this);
			}
		}

		/// <summary>
		/// adds a new cell with content c in this row
		/// </summary>
		public RpTableCell AddCell(RpContentBase content)
		{
			// The new cell is appended, so its ColumnIndex equals the cell count before the call.
			RpTableCell tmpCell = new RpTableCell(this, content);
			cells.Add(tmpCell);
			return tmpCell;
		}

		/// <summary>
		/// removes a cell at the specified column-position 
		/// </summary>
		public void RemoveCellAt(int position)
		{
			// Later cells shift left, so their ColumnIndex drops by one.
			this.cells.RemoveAt(position);
		}
	}

	
	/// <summary>
	/// A table column
	/// </summary>
	[Serializable]
	public class RpTableColumn
	{

		/// <summary>
		/// width of the column (in inch(es))
		/// </summary>
		public double Width = 20;

		/// <summary>
		/// the alignment of the text within the column (only, override in cell, if set)
		/// </summary>
        public System.Drawing.ContentAlignment Alignment = System.Drawing.ContentAlignment.TopLeft;


        public RpSizeType SizeType = RpSizeType.Fix;

        public RpTableColumn()
        {
        }

        /// <param name="width">width of the column (in inch(es))</param>
        public RpTableColumn(double width)
        {
            Width = width;
        }

        /// <param name="width">width of the column (in inch(es))</param>
        /// <param name="align">the alignment of the text within the column</param>
        public RpTableColumn(double width, System.Drawing.ContentAlignment align)
        {
            Width = width;
            Alignment = align;
        }


        internal double cellColorBarMaxValue = 0;
        internal double cellColorBarMaxTextExtent = 0;
        internal double cellColorBarMinWidth = 0;
        internal bool cellColorBarMaxValuesSet = false;
        internal bool hasColorBar   = false;

        /// <param name="width">width of the column (in inch(es))</param>
        /// <param name="align">the alignment of the text within the column</param>
        /// <param name="szType">RpSizeType (Fix, Auto, autoHead), Auto and autoHead are only useful within HTML tables! 
        /// In PTF based tables always set the #Width attribute to (eg) #20</param>
        public RpTableColumn(double width, System.Drawing.ContentAlignment align, RpSizeType szType)
        {
            Width = width;
            Alignment = align;
            SizeType = szType;
        }

        public override string ToString()
        {
            // With the defaults this gives "Fix 20, TopLeft".
            return string.Format("{0} {1}, {2}", this.SizeType, this.Width, this.Alignment);
        }
	}



	/// <summary>
	/// A table of contents element
	/// </summary>
	[Serializable]
	public class RpItemTOC : RpItemTable
	{
		public RpItemTOC() : base("Inhaltsverzeichnis",true,RpTableType.Fixed)
		{  }
	}
}
