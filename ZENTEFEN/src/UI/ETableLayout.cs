/*
 * Builds a Windows Forms grid of controls row by row. ETableLayout wraps a TableLayoutPanel whose
 * columns come from ETableLayoutHints, and AddRow opens each new row. Every Add method creates a
 * control, places it through AddControlToLayout in the cell that its ERenderHints name, and
 * registers it with the EForm under its binding name if an EForm was given. A cursor of current
 * row and column is shared by these calls, so controls without an explicit cell fill the current
 * row from left to right. Layout stays suspended from construction until EndTableLayout, which
 * must come last to add a filler row and run the layout once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZENTEFEN.Controls;

namespace ZENTEFEN.UI
{
    /// <summary>
    /// alignment of a control in its cell; the upper case names are the older spelling of the same values
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// The nine values take the numbers 0 to 8 in this order, and GetContentAlignment indexes
        /// its table by that number, so reordering or inserting values would give labels the wrong
        /// text alignment.
        /// </summary>
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        /// <summary>
        /// Each alias has the same number as its newer name, so comparisons and switches treat both
        /// spellings alike; a switch cannot list both names of one value as separate cases.
        /// </summary>
        TOP_LEFT = TopLeft,
        TOP_CENTER = TopCenter,
        TOP_RIGHT = TopRight,
        CENTER_LEFT = MiddleLeft,
        CENTER = MiddleCenter,
        CENTER_RIGHT = MiddleRight,
        BOTTOM_LEFT = BottomLeft,
        BOTTOM_CENTER = BottomCenter,
        BOTTOM_RIGHT = BottomRight
    }

    /// <summary>
    /// column of an ETableLayout
    /// </summary>
    public class EColHints
    {
        /// <summary>
        /// Passed to the panel's ColumnStyle with width: for Percent the width is a share of the
        /// free width, for Absolute it is pixels, and for AutoSize it is ignored.
        /// </summary>
        public SizeType sizeType;
        public float width;
        public float minWidth;

        public EColHints(SizeType sizeType)
            : this(sizeType, 0, 0)
        { }

        public EColHints(SizeType sizeType, float width)
            : this(sizeType, width, 0)
        { }

        public EColHints(SizeType sizeType, float width, float minWidth)
        {
            this.sizeType = sizeType;
            this.width = width;
            this.minWidth = minWidth;
        }
    }

    /// <summary>
    /// row of an ETableLayout
    /// </summary>
    public class ERowHints
    {
        public SizeType sizeType;
        public float height;

        public ERowHints(SizeType sizeType)
            : this(sizeType, 0)
        { }

        public ERowHints(SizeType sizeType, float height)
        {
            this.sizeType = sizeType;
            this.height = height;
        }
    }

    /// <summary>
    /// columns of an ETableLayout
    /// </summary>
    public class ETableLayoutHints
    {
        public EColHints[] colHints;
        public int rows;

        /// <summary>
        /// cols columns of equal width
        /// </summary>
        public ETableLayoutHints(int cols, int rows)
        {
            // A count of zero or less still gives one column, and each column gets an equal
            // percentage; for example, cols = 3 gives three columns of 33.33 percent.
            colHints = new EColHints[Math.Max(cols, 1)];
            for (int i = 0; i < colHints.Length; i++)
                colHints[i] = new EColHints(SizeType.Percent, 100f / colHints.Length);
            this.rows = rows;
        }

        /// <summary>
        /// rows stays 0 here; an empty or null array makes SetColumns fall back to a single 100
        /// percent column.
        /// </summary>
        public ETableLayoutHints(params EColHints[] colHints)
        {
            this.colHints = colHints;
        }
    }

    /// <summary>
    /// cell, span and alignment of a control in an ETableLayout
    /// </summary>
    public class ERenderHints
    {
        /// <summary>
        /// Negative sentinel values that can never be real indexes: AddControlToLayout replaces
        /// NextColumn with the cursor column, CurrentRow with the current row, and a colSpan of
        /// RestOfRow with the number of columns left in the row.
        /// </summary>
        public static class flags
        {
            public const int NextColumn = -97;
            public const int CurrentRow = -98;
            public const int RestOfRow = -99;
        }

        /// <summary>
        /// With these defaults, a new ERenderHints places its control in the next free cell of the
        /// current row, spanning one cell.
        /// </summary>
        public int col = flags.NextColumn;
        public int row = flags.CurrentRow;
        public int colSpan = 1;
        public int rowSpan = 1;
        /// <summary>
        /// Nullable so that an unset alignment can be told apart from MiddleLeft: the Alignment
        /// property reports MiddleLeft when unset, but HasAlignment lets the layout choose the
        /// anchor from the stretch flag instead.
        /// </summary>
        private Alignment? alignment;
        public Font font;

        /// <summary>
        /// A new instance is built on each read, so a caller can change the one it gets without
        /// affecting others.
        /// </summary>
        public static ERenderHints RestOfRowHints
        {
            get { return new ERenderHints(flags.NextColumn, flags.CurrentRow, flags.RestOfRow, 1); }
        }

        public ERenderHints()
        { }

        public ERenderHints(int col, int row)
        {
            this.col = col;
            this.row = row;
        }

        public ERenderHints(int col, int row, int colSpan, int rowSpan)
            : this(col, row)
        {
            this.colSpan = colSpan;
            this.rowSpan = rowSpan;
        }

        public ERenderHints(int col, int row, int colSpan, int rowSpan, Alignment alignment)
            : this(col, row, colSpan, rowSpan)
        {
            this.alignment = alignment;
        }

        public ERenderHints(int col, int row, int colSpan, int rowSpan, Alignment alignment, Font font)
            : this(col, row, colSpan, rowSpan, alignment)
        {
            this.font = font;
        }

        public Alignment Alignment
        {
            get { return alignment ?? Alignment.MiddleLeft; }
            set { alignment = value; }
        }

        internal bool HasAlignment
        {
            get { return alignment.HasValue; }
        }
    }

    /// <summary>
    /// grid of E-controls: rows are added one after another, controls fill the row from left to right
    /// </summary>
    public class ETableLayout
    {
        private readonly TableLayoutPanel panel;
        private readonly EForm eform;
        /// <summary>
        /// -1 means no row has been opened yet; AddControlToLayout opens row 0 itself if a control
        /// comes first.
        /// </summary>
        private int currentRow = -1;
        private int currentCol = 0;
        private bool optimizeLayoutPerformance = true;

        public ETableLayout(EForm eform, ETableLayoutHints hints)
        {
            this.eform = eform;
            panel = new TableLayoutPanel();
            panel.Dock = DockStyle.Fill;
            panel.AutoScroll = true;
            // Layout is held off while controls are added, so the panel does not recompute the
            // grid after every addition; EndTableLayout resumes it.
            panel.SuspendLayout();
            SetColumns(hints);
        }

        internal void SetColumns(ETableLayoutHints hints)
        {
            // The old styles are cleared first, so a second call replaces the columns instead of
            // appending to them.
            panel.ColumnStyles.Clear();
            EColHints[] cols = hints != null && hints.colHints != null && hints.colHints.Length > 0
                ? hints.colHints : new[] { new EColHints(SizeType.Percent, 100) };
            // ColumnCount is set to the number of styles added below, so every column has exactly
            // one style.
            panel.ColumnCount = cols.Length;

            foreach (EColHints ch in cols)
            {
                panel.ColumnStyles.Add(new ColumnStyle(ch.sizeType, ch.width));
            }
        }

        /// <summary>
        /// the panel holding the controls
        /// </summary>
        public Panel Panel
        {
            get { return panel; }
        }

        public EForm EForm
        {
            get { return eform; }
        }

        public bool OptimizeLayoutPerformance
        {
            get { return optimizeLayoutPerformance; }
            set { optimizeLayoutPerformance = value; }
        }

        /// <summary>
        /// starts a new row; returns its index
        /// </summary>
        public int AddRow()
        {
            return AddRow(null);
        }

        public int AddRow(ERowHints hints)
        {
            currentRow++;
            currentCol = 0;
            // RowCount only grows, because a row span may already have created later rows; for
            // example, a control in row 0 with rowSpan 3 makes RowCount 3, and the next AddRow
            // moves to row 1 but keeps the count at 3.
            panel.RowCount = Math.Max(panel.RowCount, currentRow + 1);
            RowStyle rowStyle = hints == null ? new RowStyle(SizeType.AutoSize) : new RowStyle(hints.sizeType, hints.height);
            // A style that already exists at this index (an AutoSize row added for a row span) is
            // overwritten with this row's style, which keeps RowStyles[currentRow] belonging to
            // the current row.
            if (currentRow < panel.RowStyles.Count)
                panel.RowStyles[currentRow] = rowStyle;
            else
                panel.RowStyles.Add(rowStyle);
            return currentRow;
        }

        public void AddEmptyCell()
        {
            // Only the cursor moves and nothing is placed, so the skipped cell stays blank.
            currentCol++;
        }

        /// <summary>
        /// puts a control into its cell
        /// </summary>
        public void AddControlToLayout(ERenderHints rh, Control control)
        {
            AddControlToLayout(rh, control, true);
        }

        internal void AddControlToLayout(ERenderHints rh, Control control, bool stretch)
        {
            if (rh == null)
                rh = new ERenderHints();
            if (currentRow < 0)
                AddRow();

            int col = rh.col == ERenderHints.flags.NextColumn ? currentCol : rh.col;
            int row = rh.row == ERenderHints.flags.CurrentRow ? currentRow : rh.row;
            // RestOfRow spans from the column to the last column: with 4 columns and the control
            // in column 1, the span is max(4 - 1, 1) = 3. A start beyond the last column still
            // gives a span of 1, and a row span below 1 is treated as 1.
            int colSpan = rh.colSpan == ERenderHints.flags.RestOfRow ? Math.Max(panel.ColumnCount - col, 1) : rh.colSpan;
            int rowSpan = Math.Max(rh.rowSpan, 1);

            // Rows are added until the span fits; for example, a control in row 2 with rowSpan 2
            // needs RowCount of at least 4, and each new row is AutoSize.
            while (panel.RowCount < row + rowSpan)
            {
                panel.RowCount++;
                panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            if (rh.font != null)
                control.Font = rh.font;

            // When no alignment was set, null is passed so that GetAnchor chooses by stretch
            // rather than by the MiddleLeft that the Alignment property reports.
            if (control.Dock != DockStyle.Fill) // an anchor would undock a control that fills its cell
                control.Anchor = GetAnchor(rh.HasAlignment ? rh.Alignment : (Alignment?)null, stretch);
            panel.Controls.Add(control, col, row);
            panel.SetColumnSpan(control, colSpan);
            panel.SetRowSpan(control, rowSpan);
            // The tab index is the control count after adding, so the tab order follows the order
            // of the Add calls rather than the grid position.
            control.TabIndex = panel.Controls.Count;

            // Only a control in the current row moves the cursor; for example, col 1 with colSpan
            // 2 makes column 3 the next free one. Controls placed in other rows leave the cursor
            // unchanged.
            if (row == currentRow)
                currentCol = col + colSpan;
        }

        /// <summary>
        /// Without an alignment, a stretched control is anchored Left and Right and widens with its
        /// column, and any other control is anchored Left only and keeps its own width. Values in
        /// the middle row have no Top or Bottom anchor, so the cell centres them vertically;
        /// MiddleCenter has no anchor at all and is centred both ways. MiddleLeft and its alias
        /// reach the default case and become Left.
        /// </summary>
        internal static AnchorStyles GetAnchor(Alignment? alignment, bool stretch)
        {
            if (alignment == null)
                return stretch ? AnchorStyles.Left | AnchorStyles.Right : AnchorStyles.Left;

            AnchorStyles anchor;
            switch (alignment.Value)
            {
                case Alignment.TopLeft: anchor = AnchorStyles.Top | AnchorStyles.Left; break;
                case Alignment.TopCenter: anchor = AnchorStyles.Top; break;
                case Alignment.TopRight: anchor = AnchorStyles.Top | AnchorStyles.Right; break;
                case Alignment.MiddleCenter: anchor = AnchorStyles.None; break;
                case Alignment.MiddleRight: anchor = AnchorStyles.Right; break;
                case Alignment.BottomLeft: anchor = AnchorStyles.Bottom | AnchorStyles.Left; break;
                case Alignment.BottomCenter: anchor = AnchorStyles.Bottom; break;
                case Alignment.BottomRight: anchor = AnchorStyles.Bottom | AnchorStyles.Right; break;
                default: anchor = AnchorStyles.Left; break;
            }
            return anchor;
        }

        internal static ContentAlignment GetContentAlignment(Alignment alignment)
        {
            // by value: the aliases (TOP_LEFT ...) make ToString() ambiguous (Mono returns the alias)
            ContentAlignment[] byValue = { ContentAlignment.TopLeft, ContentAlignment.TopCenter, ContentAlignment.TopRight,
                ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, ContentAlignment.MiddleRight,
                ContentAlignment.BottomLeft, ContentAlignment.BottomCenter, ContentAlignment.BottomRight };
            // The cast gives 0 to 8; for example, MiddleRight (5) picks
            // ContentAlignment.MiddleRight.
            return byValue[(int)alignment];
        }

        /// <summary>
        /// The control is placed first and then registered, and only if there is an EForm; controls
        /// that bind no value pass null as the binding name.
        /// </summary>
        private T Add<T>(ERenderHints rh, T ectrl, string bindingName, bool stretch) where T : EBaseCtrl
        {
            AddControlToLayout(rh, ectrl.Control, stretch);
            if (eform != null)
                eform.RegisterControl(ectrl, bindingName);
            return ectrl;
        }

        public ELabel AddLabel(string text)
        {
            return AddLabel(null, text, false);
        }

        public ELabel AddLabel(ERenderHints rh)
        {
            return AddLabel(rh, "", false);
        }

        public ELabel AddLabel(ERenderHints rh, string text)
        {
            return AddLabel(rh, text, false);
        }

        /// <summary>
        /// adds a label; wrapText breaks a long text into lines of the cell's width
        /// </summary>
        public ELabel AddLabel(ERenderHints rh, string text, bool wrapText)
        {
            ELabel label = new ELabel(this, text);
            // An explicit alignment also aligns the text inside the label, not just the label
            // within its cell.
            if (rh != null && rh.HasAlignment)
                label.Label.TextAlign = GetContentAlignment(rh.Alignment);
            // For wrapping, AutoSize is turned off and the height fixed at 40 pixels, and the
            // label is stretched across its cell, so the text breaks at the cell's width. Without
            // wrapping the label is not stretched, is anchored Left and keeps its natural width.
            if (wrapText)
            {
                label.Label.AutoSize = false;
                label.Label.Height = 40;
            }
            return Add(rh, label, null, wrapText);
        }

        public ERichLabel AddRichLabel(ERenderHints rh, string text)
        {
            return Add(rh, new ERichLabel(this, text), null, true);
        }

        public EButton AddButton(ERenderHints rh, string text)
        {
            // Buttons are not stretched, so without an alignment they keep their own width at the
            // left of the cell.
            return Add(rh, new EButton(this, text, null), null, false);
        }

        public ETextBox AddTextBox(ERenderHints rh, string bindingName)
        {
            return Add(rh, new ETextBox(this), bindingName, true);
        }

        public ETextBox AddMultilineTextBox(ERenderHints rh, string bindingName, int lines)
        {
            return AddMultilineTextBox(rh, bindingName, lines, true);
        }

        public ETextBox AddMultilineTextBox(ERenderHints rh, string bindingName, int lines, bool wordWrap)
        {
            ETextBox tb = new ETextBox(this);
            tb.TextBox.Multiline = true;
            tb.TextBox.WordWrap = wordWrap;
            // With word wrap, lines never run past the width, so a vertical scroll bar is enough;
            // without it, a horizontal one is needed as well.
            tb.TextBox.ScrollBars = wordWrap ? ScrollBars.Vertical : ScrollBars.Both;
            // The height is the font height times the number of lines plus 8 pixels; for example,
            // a font height of 13 and 3 lines gives 47.
            tb.TextBox.Height = tb.TextBox.Font.Height * lines + 8;
            return Add(rh, tb, bindingName, true);
        }

        public ERichTextBox AddRichTextBox(ERenderHints rh, string bindingName)
        {
            ERichTextBox rtb = new ERichTextBox(this);
            // Docking to Fill makes AddControlToLayout leave the anchor alone, so the box fills
            // its whole cell.
            rtb.Control.Dock = DockStyle.Fill;
            return Add(rh, rtb, bindingName, true);
        }

        public ECheckBox AddCheckBox(ERenderHints rh, string bindingName, string text)
        {
            return Add(rh, new ECheckBox(this, text), bindingName, false);
        }

        public EDecimalBox AddDecimalBox(ERenderHints rh, string bindingName, EDecimalFormat decimalFormat)
        {
            return Add(rh, new EDecimalBox(this, decimalFormat), bindingName, true);
        }

        public EComboBox AddComboBox(ERenderHints rh, string bindingName, ESelectChoice[] choices)
        {
            return Add(rh, new EComboBox(this, choices), bindingName, true);
        }

        public ERadioButtonGroup AddRadioButtonGroup(ERenderHints rh, string bindingName, string title, ESelectChoice[] choices)
        {
            return Add(rh, new ERadioButtonGroup(this, title, choices, false), bindingName, true);
        }

        public ERadioButtonGroup AddRadioButtonGroup(ERenderHints rh, string bindingName, string title, ESelectChoice[] choices, bool horizontal, bool unused)
        {
            return Add(rh, new ERadioButtonGroup(this, title, choices, horizontal), bindingName, true);
        }

        /// <summary>
        /// radio buttons for true and false
        /// </summary>
        public ERadioButtonGroup AddBooleanRadioButtonGroup(ERenderHints rh, string bindingName, string title,
            string trueText, string falseText)
        {
            return AddBooleanRadioButtonGroup(rh, bindingName, title, trueText, falseText, false, false, false);
        }

        public ERadioButtonGroup AddBooleanRadioButtonGroup(ERenderHints rh, string bindingName, string title,
            string trueText, string falseText, bool horizontal)
        {
            return AddBooleanRadioButtonGroup(rh, bindingName, title, trueText, falseText, horizontal, false, false);
        }

        public ERadioButtonGroup AddBooleanRadioButtonGroup(ERenderHints rh, string bindingName, string title,
            string trueText, string falseText, bool horizontal, bool unused1, bool unused2)
        {
            // The ids are the boolean values true and false, with the true choice first.
            ESelectChoice[] choices = new[] { new ESelectChoice(true, trueText), new ESelectChoice(false, falseText) };
            return Add(rh, new ERadioButtonGroup(this, title, choices, horizontal), bindingName, true);
        }

        public EDateTimePicker AddDateTimePicker(ERenderHints rh, string bindingName)
        {
            return Add(rh, new EDateTimePicker(this), bindingName, false);
        }

        public EFlowLayoutPanel AddFlowLayoutPanel()
        {
            return AddFlowLayoutPanel(null);
        }

        public EFlowLayoutPanel AddFlowLayoutPanel(ERenderHints rh)
        {
            EFlowLayoutPanel flp = new EFlowLayoutPanel(this);
            AddControlToLayout(rh, flp.FlowLayoutPanel, true);
            // For right alignments GetAnchor anchors only Right (plus Top or Bottom), so adding
            // Left makes the panel span the cell's width instead of sitting at its right edge.
            if (rh != null && rh.HasAlignment && (rh.Alignment == Alignment.MiddleRight || rh.Alignment == Alignment.TopRight || rh.Alignment == Alignment.BottomRight))
                flp.FlowLayoutPanel.Anchor |= AnchorStyles.Left;
            return flp;
        }

        public EDataGrid<T> AddDataGrid<T>(ERenderHints rh)
        {
            return AddDataGrid<T>(rh, false, false, false);
        }

        public EDataGrid<T> AddDataGrid<T>(ERenderHints rh, bool editable)
        {
            return AddDataGrid<T>(rh, editable, false, false);
        }

        public EDataGrid<T> AddDataGrid<T>(ERenderHints rh, bool editable, bool allowAdd, bool allowDelete)
        {
            EDataGrid<T> dg = new EDataGrid<T>(this, editable, allowAdd, allowDelete);
            // Docked to Fill so that the grid takes its whole cell and AddControlToLayout sets no
            // anchor on it.
            dg.Control.Dock = DockStyle.Fill;
            AddControlToLayout(rh, dg.Control, true);
            return dg;
        }

        /// <summary>
        /// ends the layout: layout calculations run from here on
        /// </summary>
        public void EndTableLayout()
        {
            // an empty last row takes the free height, so that the rows keep their sizes at the top
            bool hasPercentRow = false;
            // A Percent row already takes the free height, and in that case no filler row is
            // needed.
            foreach (RowStyle style in panel.RowStyles)
                hasPercentRow |= style.SizeType == SizeType.Percent;
            // The filler row is added only for a panel that has rows and is docked to Fill, as the
            // constructor sets it; a 100 percent row then absorbs the leftover height.
            if (!hasPercentRow && panel.RowCount > 0 && panel.Dock == DockStyle.Fill)
            {
                panel.RowCount++;
                panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            }
            // The layout deferred since the constructor runs once here for all the controls added
            // so far.
            panel.ResumeLayout(true);
        }

        public void PerformLayoutEForm()
        {
            // Forces a new layout pass, e.g. after controls were changed once the layout had
            // ended.
            panel.PerformLayout();
        }
    }

    /// <summary>
    /// row of buttons in a cell of an ETableLayout
    /// </summary>
    public class EFlowLayoutPanel
    {
        private readonly FlowLayoutPanel flp;
        private readonly ETableLayout layout;

        public EFlowLayoutPanel(ETableLayout layout)
        {
            this.layout = layout;
            flp = new FlowLayoutPanel();
            // Sizing to its content without wrapping keeps the buttons on one line, and the panel
            // is as large as they are.
            flp.AutoSize = true;
            flp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flp.WrapContents = false;
        }

        public FlowLayoutPanel FlowLayoutPanel
        {
            get { return flp; }
        }

        public FlowDirection FlowDirection
        {
            get { return flp.FlowDirection; }
            set { flp.FlowDirection = value; }
        }

        public EButton AddButton(string text)
        {
            return AddButton(text, null);
        }

        public EButton AddButton(string text, EventHandler click)
        {
            // The button goes into the flow panel rather than the grid, so it is neither placed by
            // AddControlToLayout nor registered with the EForm.
            EButton button = new EButton(layout, text, click);
            flp.Controls.Add(button.Control);
            return button;
        }
    }
}
