namespace DBApp
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;

    using ZENTEFEN.Database;
    using ZENTEFEN.UI;
    using ZENTEFEN.UI.Tools;

    /// <summary>
    /// One craft of the energy-saving project: the old and the new construction (each chosen from the construction
    /// database and drawn in an EPanel), the area and the yearly saving of heat.
    /// </summary>
    /// <remarks>
    /// Saving [kWh/a] = (U_old - U_new) [W/(m²K)] * A [m²] * F_x * F_Gt [kKh/a], the transmission heat loss of the
    /// heating period balance of the EnEV (Heizperiodenbilanzverfahren, EnEV 2007 Anhang 1 Nr. 2 / DIN V 4108-6):
    /// F_Gt = 66 kKh/a (Gradtagzahlfaktor of the EnEV's reference climate); F_x, the temperature correction factor of the
    /// craft (EnEV 2007 Anhang 1 Tabelle 3): outside air 1.0, top floor ceiling to an unheated attic 0.8, cellar ceiling
    /// to an unheated cellar 0.6. The heating system is not part of this saving: EEM.energyYield turns it into fuel.
    /// Rsi and Rse are those of DIN EN ISO 6946 Tabelle 7 for the direction of the heat flow; to an unheated room Rse = Rsi.
    /// </remarks>
    public partial class TabPagePanel : UserControl
    {
        /// <summary>F_Gt [kKh/a]: heating degree hours of the EnEV's heating period balance</summary>
        private const double HeatingDegreeHours = 66.0;

        public EPanel ePanelConstruction1;
        public EPanel ePanelConstruction2;

        private TabPagePanelData data;
        private bool filling;

        private CalcSizeGrid gridArea;
        private Label lblArea;
        private ComboBox cmbDrawingStyle;
        private Label lblName1;
        private Label lblName2;
        private Label lblUValue1;
        private Label lblUValue2;
        private Label lblSaving;

        private static readonly ESelectChoice[] drawingStyleChoices = new ESelectChoice[]
            {
                new ESelectChoice(DrawingStyle.Standard, ZENTEFEN.ELoc.Get("EEM.DrawingStyle.Section", "Schnitt")),
                new ESelectChoice(DrawingStyle.Draw3D, ZENTEFEN.ELoc.Get("EEM.DrawingStyle.3D", "3D-Ansicht"))
            };

        /// <summary>
        /// Raised when the user changed the page (a construction, the area or the drawing style).
        /// </summary>
        internal event EventHandler DataChanged;

        public TabPagePanel(Crafts craft)
        {
            BackColor = ZENTEFEN.ESettings.defBackColorTabPages;
            InitializeComponent();
            // This runs after InitializeComponent because the Data setter fills gridArea and
            // cmbDrawingStyle.
            Data = new TabPagePanelData(craft, new CalcSize<ZENTEFEN.PDM.EObject>(), DrawingStyle.Standard, null, null);
        }

        /// <summary>
        /// Gets or sets what is saved of this page. Setting shows the data (it must be of this page's craft).
        /// </summary>
        public TabPagePanelData Data
        {
            get { return data; }
            set
            {
                // The first assignment accepts any craft and fixes the page's craft. After that,
                // only data of the same craft is allowed. value must not be null.
                if (data != null && value.Craft != data.Craft)
                    throw new ArgumentException("craft " + value.Craft + " on the page of " + data.Craft);
                data = value;
                // A missing area becomes an empty CalcSize, so the Area getter and the grid never
                // see null. CalculateSafe makes result current before it is shown.
                if (data.Area == null)
                    data.Area = new CalcSize<ZENTEFEN.PDM.EObject>();
                data.Area.CalculateSafe();
                // While filling, the combo box handler and the grid handler do not raise
                // DataChanged. Setting Data never raises it.
                filling = true;
                gridArea.CalcSize = data.Area;
                // Any style other than Draw3D is shown as Standard, the only other choice in the
                // combo box.
                cmbDrawingStyle.SelectedItem = ESelectChoice.GetFromId(drawingStyleChoices, data.DrawingStyle == DrawingStyle.Draw3D ? DrawingStyle.Draw3D : DrawingStyle.Standard);
                filling = false;
                // These calls come after data is replaced, because ShowConstruction reads
                // data.DrawingStyle.
                ShowConstruction(ePanelConstruction1, lblName1, data.eConstruction1);
                ShowConstruction(ePanelConstruction2, lblName2, data.eConstruction2);
                RefreshValues();
            }
        }

        public Crafts Craft
        {
            get { return data.Craft; }
        }

        /// <summary>
        /// Gets or sets the old construction (null: none chosen).
        /// </summary>
        public EConstruction eConstruction1
        {
            get { return data.eConstruction1; }
            set
            {
                // DataChanged is raised on every set, even for null or the same construction.
                data.eConstruction1 = value;
                ShowConstruction(ePanelConstruction1, lblName1, value);
                OnDataChanged();
            }
        }

        /// <summary>
        /// Gets or sets the new construction (null: none chosen).
        /// </summary>
        public EConstruction eConstruction2
        {
            get { return data.eConstruction2; }
            set
            {
                data.eConstruction2 = value;
                ShowConstruction(ePanelConstruction2, lblName2, value);
                OnDataChanged();
            }
        }

        /// <summary>Gets the area [m²], the result of the area's formula rows.</summary>
        public double Area
        {
            get { return data.Area.result; }
        }

        /// <summary>Gets the inner surface resistance [m²K/W] of the craft.</summary>
        public double Rsi
        {
            get
            {
                switch (Craft)
                {
                    // Upward heat flow uses Rsi 0.10, downward 0.17 and horizontal 0.13. These
                    // must agree with HeatFluxDirection.
                    case Crafts.Roof:
                    case Crafts.TopFloorCeiling:
                        return 0.10;
                    case Crafts.CellarCeiling:
                        return 0.17;
                    default:
                        return 0.13;
                }
            }
        }

        /// <summary>Gets the outer surface resistance [m²K/W] of the craft (to an unheated room the inner one).</summary>
        public double Rse
        {
            get
            {
                switch (Craft)
                {
                    // Toward an unheated attic or cellar, Rse equals Rsi. Roof and wall face
                    // outside air, so Rse is 0.04.
                    case Crafts.TopFloorCeiling:
                        return 0.10;
                    case Crafts.CellarCeiling:
                        return 0.17;
                    default:
                        return 0.04;
                }
            }
        }

        private HeatFluxDirection HeatFluxDirection
        {
            get
            {
                // This goes to CalculateUValue together with Rsi and Rse, so all three must follow
                // the same craft mapping.
                switch (Craft)
                {
                    case Crafts.Roof:
                    case Crafts.TopFloorCeiling:
                        return HeatFluxDirection.Up;
                    case Crafts.CellarCeiling:
                        return HeatFluxDirection.Down;
                    default:
                        return HeatFluxDirection.Horizontal;
                }
            }
        }

        /// <summary>temperature correction factor F_x of the craft (EnEV 2007 Anhang 1 Tabelle 3)</summary>
        private double TemperatureCorrection
        {
            get
            {
                switch (Craft)
                {
                    case Crafts.TopFloorCeiling:
                        return 0.8;
                    case Crafts.CellarCeiling:
                        return 0.6;
                    default:
                        return 1.0;
                }
            }
        }

        /// <summary>Gets the U-value [W/(m²K)] of the old construction (0 if there is none).</summary>
        public double uValue1
        {
            get { return UValue(data.eConstruction1); }
        }

        /// <summary>Gets the U-value [W/(m²K)] of the new construction (0 if there is none).</summary>
        public double uValue2
        {
            get { return UValue(data.eConstruction2); }
        }

        /// <summary>
        /// Gets the yearly saving of heat [kWh/a]: (U_old - U_new) * A * F_x * F_Gt; 0 unless both constructions are chosen.
        /// </summary>
        public double Saving
        {
            get
            {
                // Without this check, one missing construction would count as U = 0 and give a
                // saving from the other construction alone.
                if (data.eConstruction1 == null || data.eConstruction2 == null)
                    return 0.0;
                // Example: U_old 1.2, U_new 0.3, A 50 m², cellar ceiling F_x 0.6 gives 0.9 * 50 *
                // 0.6 * 66 = 1782 kWh/a. W/(m²K) * m² * kKh/a gives kWh/a. A worse new
                // construction gives a negative saving.
                return (uValue1 - uValue2) * Area * TemperatureCorrection * HeatingDegreeHours;
            }
        }

        private double UValue(EConstruction eConstruction)
        {
            // The U-value is recalculated on every read with the craft's resistances and heat flow
            // direction.
            return eConstruction == null ? 0.0 : eConstruction.CalculateUValue(Rsi, Rse, HeatFluxDirection, false);
        }

        /// <summary>
        /// Takes over an unfinished edit of the area.
        /// </summary>
        internal void EndEdit()
        {
            gridArea.EndEdit();
        }

        private void OnDataChanged()
        {
            // The labels are brought up to date before the listeners are told.
            RefreshValues();
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        private void ShowConstruction(EPanel ePanel, Label lblName, EConstruction eConstruction)
        {
            ePanel.eConstr = eConstruction;
            // A newly chosen construction is drawn in the page's current style, the same as the
            // other panel.
            ePanel.drawingStyle = data.DrawingStyle;
            // Without a construction the panel is hidden, and the name label shows the hint
            // instead.
            ePanel.Visible = eConstruction != null;
            lblName.Text = eConstruction != null ? eConstruction.name : ZENTEFEN.ELoc.Get("EEM.NoConstruction", "(keine Konstruktion gewählt)");
        }

        private void RefreshValues()
        {
            lblArea.Text = string.Format(ZENTEFEN.ELoc.Get("EEM.AreaSum", "Summe: {0:N2} m²"), Area);
            // Without a construction the U-value label is left empty rather than showing 0.
            lblUValue1.Text = data.eConstruction1 != null ? string.Format(ZENTEFEN.ELoc.Get("EEM.UValue", "U-Wert: {0:N3} W/(m²K)"), uValue1) : "";
            lblUValue2.Text = data.eConstruction2 != null ? string.Format(ZENTEFEN.ELoc.Get("EEM.UValue", "U-Wert: {0:N3} W/(m²K)"), uValue2) : "";
            if (data.eConstruction1 != null && data.eConstruction2 != null)
                lblSaving.Text = string.Format(ZENTEFEN.ELoc.Get("EEM.Saving", "Einsparung: {0:N0} kWh/a"), Saving);
            else
                lblSaving.Text = ZENTEFEN.ELoc.Get("EEM.Saving.ChooseConstructions", "Wählen Sie die alte und die neue Konstruktion, um die Einsparung zu berechnen.");
        }

        private void btnChoose1_Click(object sender, EventArgs e)
        {
            EConstruction picked = null;
            PickConstruction(ref picked);
            // On cancel the current construction stays. These buttons can replace a construction
            // but never clear it.
            if (picked != null)
                eConstruction1 = picked;
        }

        private void btnChoose2_Click(object sender, EventArgs e)
        {
            EConstruction picked = null;
            PickConstruction(ref picked);
            if (picked != null)
                eConstruction2 = picked;
        }

        /// <summary>
        /// Lets the user choose a construction in the construction database (TabPagePanel.Picker.cs: the DBModule window
        /// in pick mode). Without that part the buttons choose nothing.
        /// </summary>
        partial void PickConstruction(ref EConstruction picked);

        private void cmbDrawingStyle_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null while nothing is selected. The fill done by the Data setter is
            // ignored.
            if (filling || !(cmbDrawingStyle.SelectedItem is ESelectChoice))
                return;
            data.DrawingStyle = (DrawingStyle)(cmbDrawingStyle.SelectedItem as ESelectChoice).id;
            // Both panels always show the same style.
            ePanelConstruction1.drawingStyle = ePanelConstruction2.drawingStyle = data.DrawingStyle;
            OnDataChanged();
        }

        private void gridArea_ResultChanged(object sender, EventArgs e)
        {
            // Results produced while the Data setter fills the page do not count as user changes.
            if (!filling)
                OnDataChanged();
        }

        /// <summary>
        /// Row 0 is 150 pixels high and holds the area and the drawing style. Row 1 holds the old
        /// and the new construction. Row 2 holds the saving across both columns.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Dock = DockStyle.Fill;

            TableLayoutPanel tlp = new TableLayoutPanel();
            tlp.Dock = DockStyle.Fill;
            tlp.ColumnCount = 2;
            tlp.RowCount = 3;
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 150F));
            tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            GroupBox grpArea = new GroupBox();
            grpArea.Text = ZENTEFEN.ELoc.Get("EEM.Area", "Fläche [m²]");
            grpArea.Dock = DockStyle.Fill;
            gridArea = new CalcSizeGrid();
            gridArea.Dock = DockStyle.Fill;
            gridArea.ResultChanged += gridArea_ResultChanged;
            lblArea = new Label();
            lblArea.Dock = DockStyle.Bottom;
            lblArea.AutoSize = false;
            lblArea.Height = 20;
            grpArea.Controls.Add(gridArea);
            grpArea.Controls.Add(lblArea);
            tlp.Controls.Add(grpArea, 0, 0);

            GroupBox grpStyle = new GroupBox();
            grpStyle.Text = ZENTEFEN.ELoc.Get("EEM.DrawingStyle", "Darstellung");
            grpStyle.Dock = DockStyle.Fill;
            cmbDrawingStyle = new ComboBox();
            cmbDrawingStyle.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbDrawingStyle.Items.AddRange(drawingStyleChoices);
            cmbDrawingStyle.Location = new Point(10, 22);
            cmbDrawingStyle.Width = 180;
            cmbDrawingStyle.SelectedIndexChanged += cmbDrawingStyle_SelectedIndexChanged;
            grpStyle.Controls.Add(cmbDrawingStyle);
            tlp.Controls.Add(grpStyle, 1, 0);

            tlp.Controls.Add(CreateConstructionBox(ZENTEFEN.ELoc.Get("EEM.OldConstruction", "Alte Konstruktion"), btnChoose1_Click, out ePanelConstruction1, out lblName1, out lblUValue1), 0, 1);
            tlp.Controls.Add(CreateConstructionBox(ZENTEFEN.ELoc.Get("EEM.NewConstruction", "Neue Konstruktion"), btnChoose2_Click, out ePanelConstruction2, out lblName2, out lblUValue2), 1, 1);

            lblSaving = new Label();
            lblSaving.AutoSize = true;
            lblSaving.Font = new Font(Font, FontStyle.Bold);
            lblSaving.Margin = new Padding(6);
            tlp.Controls.Add(lblSaving, 0, 2);
            tlp.SetColumnSpan(lblSaving, 2);

            Controls.Add(tlp);
            ResumeLayout(false);
        }

        /// <summary>
        /// The out parameters hand the panel and labels back to the page's fields. The button is
        /// reached only through chooseClick.
        /// </summary>
        private static GroupBox CreateConstructionBox(string title, EventHandler chooseClick, out EPanel ePanel, out Label lblName, out Label lblUValue)
        {
            GroupBox grp = new GroupBox();
            grp.Text = title;
            grp.Dock = DockStyle.Fill;

            Button btnChoose = new Button();
            btnChoose.Text = ZENTEFEN.ELoc.Get("EEM.ChooseConstruction", "Konstruktion auswählen ...");
            btnChoose.AutoSize = true;
            btnChoose.Dock = DockStyle.Top;
            btnChoose.Click += chooseClick;

            lblName = new Label();
            lblName.Dock = DockStyle.Top;
            lblName.AutoSize = false;
            lblName.Height = 36;
            lblName.Font = new Font(lblName.Font, FontStyle.Bold);

            lblUValue = new Label();
            lblUValue.Dock = DockStyle.Bottom;
            lblUValue.AutoSize = false;
            lblUValue.Height = 20;

            ePanel = new EPanel();
            ePanel.Dock = DockStyle.Fill;
            ePanel.BackColor = Color.White;
            // The panel stays hidden until ShowConstruction gives it a construction.
            ePanel.Visible = false;

            // docking order: the last added control is docked first
            grp.Controls.Add(ePanel);
            grp.Controls.Add(lblUValue);
            grp.Controls.Add(lblName);
            // Docked first: the button sits at the very top, the name below it, the U-value at the
            // bottom, and the panel fills the rest.
            grp.Controls.Add(btnChoose);
            return grp;
        }

        /// <summary>
        /// Grid of the formula rows of a CalcSize (area of a craft, investment): formula, comment and the row's value.
        /// Every change is written into the CalcSize and recalculated; a formula that cannot be read counts 0 and is marked.
        /// </summary>
        internal class CalcSizeGrid : DataGridView
        {
            private CalcSize calcSize;
            private bool filling;

            public event EventHandler ResultChanged;

            public CalcSizeGrid()
            {
                AllowUserToAddRows = true;
                AllowUserToDeleteRows = true;
                AllowUserToResizeRows = false;
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                RowHeadersWidth = 24;
                BackgroundColor = SystemColors.Window;
                Columns.Add("formula", ZENTEFEN.ELoc.Get("EEM.CalcSize.Formula", "Formel"));
                Columns.Add("comment", ZENTEFEN.ELoc.Get("EEM.CalcSize.Comment", "Bemerkung"));
                Columns.Add("value", ZENTEFEN.ELoc.Get("EEM.CalcSize.Value", "Wert"));
                Columns[0].FillWeight = 40;
                Columns[1].FillWeight = 40;
                Columns[2].FillWeight = 20;
                // The value column is written only by ReadRows, and its cells are never read back
                // into the CalcSize.
                Columns[2].ReadOnly = true;
                Columns[2].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                Columns[2].DefaultCellStyle.BackColor = SystemColors.Control;
            }

            /// <summary>
            /// Gets or sets the CalcSize that is shown and edited.
            /// </summary>
            public CalcSize CalcSize
            {
                get { return calcSize; }
                set
                {
                    // value must not be null: its rows are enumerated at once.
                    calcSize = value;
                    filling = true;
                    Rows.Clear();
                    foreach (CalcSizeRow row in calcSize.Rows)
                        Rows.Add(row.formula, row.comment, row.value.ToString("N2"));
                    filling = false;
                }
            }

            protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
            {
                base.OnCellValueChanged(e);
                // Changes to column 2 come from ReadRows itself. Reading on them would loop.
                if (!filling && e.RowIndex >= 0 && e.ColumnIndex != 2)
                    ReadRows();
            }

            protected override void OnUserAddedRow(DataGridViewRowEventArgs e)
            {
                base.OnUserAddedRow(e);
                // Mono writes the first value of a new row without OnCellValueChanged, just before the next new row
                // (and raises this also as the grid gets its handle: then no row came)
                if (!filling && RowCountChanged)
                    ReadRows();
            }

            protected override void OnUserDeletedRow(DataGridViewRowEventArgs e)
            {
                base.OnUserDeletedRow(e);
                // Mono raises it also when it drops the empty new row (CancelEdit as the grid gets its handle): no row went
                if (calcSize == null || RowCountChanged)
                    ReadRows();
            }

            /// <summary>the grid has another number of rows (without the new row) than the CalcSize</summary>
            private bool RowCountChanged
            {
                get
                {
                    int rows = 0;
                    foreach (DataGridViewRow row in Rows)
                        rows += row.IsNewRow ? 0 : 1;
                    // While there is no CalcSize this reports no change.
                    return calcSize != null && rows != System.Linq.Enumerable.Count(calcSize.Rows);
                }
            }

            private void ReadRows()
            {
                if (calcSize == null)
                    return;
                // The rows are rebuilt from scratch in grid order. An empty cell becomes an empty
                // string through Convert.ToString.
                calcSize.ClearRows();
                foreach (DataGridViewRow row in Rows)
                {
                    if (row.IsNewRow)
                        continue;
                    calcSize.AddRow(Convert.ToString(row.Cells[0].Value), Convert.ToString(row.Cells[1].Value));
                }
                calcSize.CalculateSafe();

                // This keeps the writes into column 2 and ErrorText from starting ReadRows again.
                filling = true;
                int i = 0;
                foreach (CalcSizeRow csRow in calcSize.Rows)
                {
                    // This relies on calcSize.Rows holding exactly one row per grid row, in the
                    // same order as added above.
                    DataGridViewRow row = Rows[i++];
                    bool readable = true;
                    try
                    {
                        // This evaluation serves only to tell whether the formula can be read.
                        // Only a FormatException marks the row; other exceptions pass on.
                        CalcSize.Evaluate(csRow.formula);
                    }
                    catch (FormatException)
                    {
                        readable = false;
                    }
                    row.Cells[2].Value = csRow.value.ToString("N2", CultureInfo.CurrentCulture);
                    row.Cells[0].ErrorText = readable ? "" : ZENTEFEN.ELoc.Get("EEM.CalcSize.Error", "Die Formel kann nicht berechnet werden.");
                }
                filling = false;

                // ResultChanged is raised after every read, even when the result did not change.
                if (ResultChanged != null)
                    ResultChanged(this, EventArgs.Empty);
            }
        }
    }
}
