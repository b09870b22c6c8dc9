/*
 * A generic grid control that shows one object of a list per row and reports row events together
 * with that row's object. The column hint classes build the grid columns through CreateColumn,
 * which SetGridColumnHints calls. SetEList, AddRow and RemoveRow change the list and rebuild every
 * row through RefreshRows, which lets DisplayRowHandler fill each row's cells. While rows are
 * built or cells are replaced, the filling flag keeps the grid's own events from reaching the
 * handlers. Columns must be set before the list, because rows are only added while columns exist.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZENTEFEN.UI
{
    /// <summary>
    /// row is -1 for a selection change with no list row selected, and eobj is then default(T).
    /// </summary>
    public delegate void OnRowHandler<T>(EDataGrid<T> dataGrid, EDataGridEventArgs<T> eargs);

    public class EDataGridEventArgs<T> : EventArgs
    {
        /// <summary>
        /// default(T) when row is not an index of the list, e.g. -1 or the new-row line shown when
        /// adding is allowed.
        /// </summary>
        public T eobj;
        public int row;
        /// <summary>
        /// -1 for row-level events, i.e. display and selection change.
        /// </summary>
        public int col;

        public EDataGridEventArgs(T eobj, int row, int col)
        {
            this.eobj = eobj;
            this.row = row;
            this.col = col;
        }
    }

    /// <summary>
    /// column of an EDataGrid (text)
    /// </summary>
    public class EGridColHints
    {
        public string title;
        public int width;
        public int minWidth;
        public bool editable;

        public EGridColHints(string title, int width, int minWidth, bool editable)
        {
            this.title = title;
            this.width = width;
            this.minWidth = minWidth;
            this.editable = editable;
        }

        /// <summary>
        /// SetGridColumnHints sets title, width, minimum width and read-only state on the column
        /// returned here, so overrides only pick the column type.
        /// </summary>
        internal virtual DataGridViewColumn CreateColumn()
        {
            return new DataGridViewTextBoxColumn();
        }
    }

    public class EGridColHintsCheckBox : EGridColHints
    {
        public EGridColHintsCheckBox(string title, int width, int minWidth, bool editable)
            : base(title, width, minWidth, editable)
        { }

        internal override DataGridViewColumn CreateColumn()
        {
            return new DataGridViewCheckBoxColumn();
        }
    }

    public class EGridColHintsComboBox : EGridColHints
    {
        public bool sorted;
        /// <summary>
        /// bound as the column's data source; the column looks up the members named id and text of
        /// each choice.
        /// </summary>
        public ESelectChoice[] choices;

        public EGridColHintsComboBox(string title, int width, int minWidth, bool editable, bool sorted, ESelectChoice[] choices)
            : base(title, width, minWidth, editable)
        {
            this.sorted = sorted;
            this.choices = choices;
        }

        internal override DataGridViewColumn CreateColumn()
        {
            DataGridViewComboBoxColumn col = new DataGridViewComboBoxColumn();
            col.Sorted = sorted;
            col.DataSource = choices;
            // the cell value is the id of the chosen entry, and its text is what the grid shows.
            col.ValueMember = "id";
            col.DisplayMember = "text";
            return col;
        }
    }

    public class EGridColHintsDecimal : EGridColHints
    {
        public bool suppressEmpty;
        public EDecimalFormat decimalFormat;

        public EGridColHintsDecimal(string title, int width, int minWidth, bool editable, bool suppressEmpty, EDecimalFormat decimalFormat)
            : base(title, width, minWidth, editable)
        {
            this.suppressEmpty = suppressEmpty;
            this.decimalFormat = decimalFormat;
        }

        internal override DataGridViewColumn CreateColumn()
        {
            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            if (decimalFormat != null)
                col.DefaultCellStyle.Format = "N" + decimalFormat.digits;
            return col;
        }
    }

    /// <summary>
    /// grid showing a list of objects, one row each; the cells are filled by DisplayRowHandler
    /// </summary>
    public class EDataGrid<T> : EBaseCtrl
    {
        /// <summary>
        /// row i of the grid shows list[i]; never null, since SetEList replaces null by an empty
        /// list.
        /// </summary>
        private IList<T> list = new List<T>();
        private Button deleteButton;
        /// <summary>
        /// true while rows are rebuilt or a cell is swapped; CallHandler drops every event while it
        /// is set.
        /// </summary>
        private bool filling;

        /// <summary>
        /// called once per row by RefreshRows with col -1; it fills the cells, e.g. through
        /// this[row, col].
        /// </summary>
        public event OnRowHandler<T> DisplayRowHandler;
        public event OnRowHandler<T> ModifiedRowHandler;
        public event OnRowHandler<T> SelectedRowChangedHandler;
        public event OnRowHandler<T> DoubleClickHandler;

        /// <summary>
        /// editable sets the whole grid's ReadOnly, on top of each column's own setting from its
        /// hints; with allowAdd the new-row line has index list.Count, so handlers get default(T)
        /// for it.
        /// </summary>
        public EDataGrid(ETableLayout layout, bool editable, bool allowAdd, bool allowDelete)
            : base(layout, new DataGridView(), false)
        {
            DataGridView.ReadOnly = !editable;
            DataGridView.AllowUserToAddRows = allowAdd;
            DataGridView.AllowUserToDeleteRows = allowDelete;
            DataGridView.RowHeadersVisible = false;
            DataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            DataGridView.MultiSelect = false;
            DataGridView.SelectionChanged += (s, e) => CallHandler(SelectedRowChangedHandler, SelectedRowIndex, -1);
            // also fires when DisplayRowHandler writes cells; the filling check in CallHandler
            // keeps those writes from being reported as modifications.
            DataGridView.CellValueChanged += (s, e) => CallHandler(ModifiedRowHandler, e.RowIndex, e.ColumnIndex);
            DataGridView.CellDoubleClick += (s, e) => CallHandler(DoubleClickHandler, e.RowIndex, e.ColumnIndex);
        }

        private void CallHandler(OnRowHandler<T> handler, int row, int col)
        {
            if (filling || handler == null)
                return;
            // e.g. with 3 objects, row 3 (the new-row line) or -1 gives default(T) instead of an
            // index error.
            T eobj = row >= 0 && row < list.Count ? list[row] : default(T);
            handler(this, new EDataGridEventArgs<T>(eobj, row, col));
        }

        public DataGridView DataGridView
        {
            get { return (DataGridView)control; }
        }

        /// <summary>
        /// takes row first and column second, the reverse of the DataGridView indexer it forwards
        /// to.
        /// </summary>
        public object this[int row, int col]
        {
            get { return DataGridView[col, row].Value; }
            set { DataGridView[col, row].Value = value; }
        }

        public void SetGridColumnHints(params EGridColHints[] hints)
        {
            // rows already shown are not refilled here; set the list afterwards so
            // DisplayRowHandler can fill the new columns.
            DataGridView.Columns.Clear();
            foreach (EGridColHints h in hints)
            {
                DataGridViewColumn col = h.CreateColumn();
                col.HeaderText = h.title;
                col.Width = h.width;
                // DataGridView requires a minimum width of at least 2, so hints of 0 or 1 are
                // raised to 2.
                col.MinimumWidth = Math.Max(h.minWidth, 2);
                col.ReadOnly = !h.editable;
                DataGridView.Columns.Add(col);
            }
        }

        public void SetEList(IList<T> newList)
        {
            // the list is kept by reference, so changes made to it from outside show only after
            // the next rebuild.
            list = newList ?? new List<T>();
            RefreshRows();
        }

        public IList<T> GetEList()
        {
            return list;
        }

        private void RefreshRows()
        {
            // set before Rows.Clear so the selection events raised while clearing and adding are
            // ignored; the finally block resets it even if DisplayRowHandler throws.
            filling = true;
            try
            {
                DataGridView.Rows.Clear();
                // a grid without columns cannot take rows, so without columns it stays empty.
                if (DataGridView.ColumnCount > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        DataGridView.Rows.Add();
                        if (DisplayRowHandler != null)
                            DisplayRowHandler(this, new EDataGridEventArgs<T>(list[i], i, -1));
                    }
                }
            }
            finally
            {
                filling = false;
            }
            // one selection event after the rebuild, so listeners such as the delete button see
            // the new state.
            CallHandler(SelectedRowChangedHandler, SelectedRowIndex, -1);
        }

        public void AddRow(T eobj)
        {
            // the list must accept additions; every change rebuilds all rows.
            list.Add(eobj);
            RefreshRows();
        }

        public void RemoveRow(int row)
        {
            // row must be a valid list index, or RemoveAt throws before anything is rebuilt.
            list.RemoveAt(row);
            RefreshRows();
        }

        /// <summary>
        /// counts list objects, not grid rows, so the new-row line is not included.
        /// </summary>
        public int RowCount
        {
            get { return list.Count; }
        }

        public int SelectedRowIndex
        {
            // the new-row line has index list.Count and so yields -1, like no selection.
            get { return DataGridView.CurrentRow != null && DataGridView.CurrentRow.Index < list.Count ? DataGridView.CurrentRow.Index : -1; }
            set
            {
                // out-of-range values are ignored; selecting the first cell moves the current row
                // and raises SelectionChanged.
                if (value >= 0 && value < list.Count && DataGridView.ColumnCount > 0)
                    DataGridView.CurrentCell = DataGridView[0, value];
            }
        }

        /// <summary>
        /// the choices of one combo box cell (the cell's value is the id of a choice)
        /// </summary>
        public void SetCellChoices(int row, int col, IEnumerable<ESelectChoice> choices)
        {
            // cells that are not combo boxes, e.g. hidden through SetCellComboBoxVisible, are left
            // as they are.
            DataGridViewComboBoxCell cell = DataGridView[col, row] as DataGridViewComboBoxCell;
            if (cell == null)
                return;
            // the choices are copied into key/value pairs so the cell binds to their Key and Value
            // properties.
            List<KeyValuePair<object, string>> items = new List<KeyValuePair<object, string>>();
            foreach (ESelectChoice choice in choices)
                items.Add(new KeyValuePair<object, string>(choice.id, choice.text));
            cell.DataSource = items;
            cell.ValueMember = "Key";
            cell.DisplayMember = "Value";
        }

        /// <summary>
        /// shows a cell of a combo box column as combo box, or as an empty read-only cell
        /// </summary>
        public void SetCellComboBoxVisible(int row, int col, bool visible)
        {
            DataGridViewCell cell = DataGridView[col, row];
            // nothing changes when the cell already has the wanted kind, e.g. visible is true and
            // the cell already is a combo box.
            if (visible == cell is DataGridViewComboBoxCell)
                return;
            // the earlier value is restored rather than false, so a call from inside a rebuild
            // keeps the rebuild's events suppressed.
            bool wasFilling = filling;
            filling = true;
            try
            {
                DataGridViewCell newCell = visible ? new DataGridViewComboBoxCell() : (DataGridViewCell)new DataGridViewTextBoxCell();
                // the new cell starts without the old cell's value.
                DataGridView.Rows[row].Cells[col] = newCell;
                // set after the cell is placed in the row; a hidden cell is always read only, a
                // shown one follows its column.
                newCell.ReadOnly = !visible || DataGridView.Columns[col].ReadOnly;
            }
            finally
            {
                filling = wasFilling;
            }
        }

        public T SelectedValue
        {
            // default(T) when no list row is selected.
            get { int i = SelectedRowIndex; return i >= 0 ? list[i] : default(T); }
        }

        /// <summary>
        /// button that is enabled only while a row is selected
        /// </summary>
        public Button DeleteButton
        {
            get { return deleteButton; }
            set
            {
                deleteButton = value;
                if (deleteButton != null)
                    deleteButton.Enabled = SelectedRowIndex >= 0;
                // every assignment subscribes one more handler; each reads the deleteButton field
                // when the event fires, so all act on the latest button.
                SelectedRowChangedHandler += (g, e) => { if (deleteButton != null) deleteButton.Enabled = e.row >= 0; };
            }
        }

        /// <summary>
        /// the list itself is the control's value when a form binds it.
        /// </summary>
        protected internal override object GetValue()
        {
            return list;
        }

        protected internal override void SetValue(object value)
        {
            // values that are not an IList<T> become an empty list.
            SetEList(value as IList<T>);
        }

        protected internal override void Clear()
        {
            SetEList(null);
        }
    }
}
