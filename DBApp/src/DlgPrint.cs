namespace DBApp
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Output of the energy-saving project: which parts are printed and how (preview, printer, Word).
    /// printButton is the button that closed the dialog; closing it otherwise is Cancel.
    /// </summary>
    public partial class DlgPrint : Form
    {
        /// <summary>
        /// Stays Cancel unless an output button closed the dialog; it is reset at each showing.
        /// </summary>
        public PrintButtons printButton = PrintButtons.Cancel;

        private CheckBox chkCrafts;
        private CheckBox chkResults;
        private CheckBox chkResultsExt;
        private Button btnPreview;
        private Button btnPrint;
        private Button btnWord;
        private Button btnCancel;

        public DlgPrint()
        {
            InitializeComponent();
            AdjustToProgramSettings();
        }

        /// <summary>connection to the program window (DlgPrint.Program.cs): the Word button as the program offers it</summary>
        partial void AdjustToProgramSettings();

        /// <summary>Gets whether the crafts (old and new construction of each) are printed.</summary>
        public bool PrintCrafts
        {
            get { return chkCrafts.Checked; }
        }

        /// <summary>Gets whether the overview (savings, heating system, economics) is printed.</summary>
        public bool PrintResults
        {
            get { return chkResults.Checked; }
        }

        /// <summary>Gets whether the further economic results (yearly table and chart) are printed.</summary>
        public bool PrintResultsExt
        {
            get { return chkResultsExt.Checked; }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // the dialog is shown again and again: it has not been decided yet
            if (Visible)
                printButton = PrintButtons.Cancel;
            base.OnVisibleChanged(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // closed by the window's close box or Esc: nothing is output (Mono keeps the result of the last showing)
            if (printButton == PrintButtons.Cancel)
                DialogResult = DialogResult.Cancel;
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Shared by all four buttons; btnCancel falls to the last branch. Setting DialogResult
        /// closes the modal dialog.
        /// </summary>
        private void OutputButton_Click(object sender, EventArgs e)
        {
            if (sender == btnPreview)
                printButton = PrintButtons.Preview;
            else if (sender == btnPrint)
                printButton = PrintButtons.Print;
            else if (sender == btnWord)
                printButton = PrintButtons.Word;
            else
                printButton = PrintButtons.Cancel;
            DialogResult = printButton == PrintButtons.Cancel ? DialogResult.Cancel : DialogResult.OK;
        }

        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Output needs at least one part; with all three unchecked only Cancel stays enabled.
            btnPreview.Enabled = btnPrint.Enabled = btnWord.Enabled = PrintCrafts || PrintResults || PrintResultsExt;
        }

        /// <summary>
        /// Enter triggers Preview and Esc triggers Cancel (AcceptButton, CancelButton).
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Text = ZENTEFEN.ELoc.Get("DBApp.DlgPrint", "Ausgabe");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            TableLayoutPanel tlp = new TableLayoutPanel();
            tlp.AutoSize = true;
            tlp.ColumnCount = 1;
            tlp.Dock = DockStyle.Fill;

            GroupBox grp = new GroupBox();
            grp.Text = ZENTEFEN.ELoc.Get("DBApp.DlgPrint.Content", "Inhalt");
            grp.AutoSize = true;
            grp.Dock = DockStyle.Fill;
            FlowLayoutPanel flpChecks = new FlowLayoutPanel();
            flpChecks.FlowDirection = FlowDirection.TopDown;
            flpChecks.AutoSize = true;
            flpChecks.Dock = DockStyle.Top; // Fill: Mono's auto-sized dialog grew at each showing
            chkCrafts = NewCheckBox(ZENTEFEN.ELoc.Get("DBApp.DlgPrint.Crafts", "Gewerke (alte und neue Konstruktion)"));
            chkResults = NewCheckBox(ZENTEFEN.ELoc.Get("DBApp.DlgPrint.Results", "Übersicht, Heizungsanlage und Wirtschaftlichkeit"));
            chkResultsExt = NewCheckBox(ZENTEFEN.ELoc.Get("DBApp.DlgPrint.ResultsExt", "Weitere Ergebnisse zur Wirtschaftlichkeit (Tabelle und Grafik)"));
            flpChecks.Controls.AddRange(new Control[] { chkCrafts, chkResults, chkResultsExt });
            grp.Controls.Add(flpChecks);
            tlp.Controls.Add(grp);

            FlowLayoutPanel flpButtons = new FlowLayoutPanel();
            flpButtons.AutoSize = true;
            flpButtons.Dock = DockStyle.Fill;
            flpButtons.FlowDirection = FlowDirection.LeftToRight;
            btnPreview = NewButton(ZENTEFEN.ELoc.Get("DBApp.DlgPrint.Preview", "Vorschau"));
            btnPrint = NewButton(ZENTEFEN.ELoc.Get("DBApp.DlgPrint.Print", "Drucken"));
            btnWord = NewButton(ZENTEFEN.ELoc.Get("DBApp.DlgPrint.WordOutput", "Word-Ausgabe"));
            btnCancel = NewButton(ZENTEFEN.ELoc.Get("DBApp.DlgPrint.Cancel", "Abbrechen"));
            flpButtons.Controls.AddRange(new Control[] { btnPreview, btnPrint, btnWord, btnCancel });
            tlp.Controls.Add(flpButtons);

            AcceptButton = btnPreview;
            CancelButton = btnCancel;
            Controls.Add(tlp);
            ResumeLayout(false);
            PerformLayout();
        }

        private CheckBox NewCheckBox(string text)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.Text = text;
            checkBox.AutoSize = true;
            // All parts are printed unless deselected.
            checkBox.Checked = true;
            // Subscribed after Checked is set: the handler reads the buttons, which are created
            // after the check boxes.
            checkBox.CheckedChanged += CheckBox_CheckedChanged;
            return checkBox;
        }

        private Button NewButton(string text)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            // A minimum width of 90 px keeps short captions from giving narrow buttons.
            button.MinimumSize = new Size(90, 0);
            button.Click += OutputButton_Click;
            return button;
        }
    }
}
