/*
 * A fixed-size modal dialog that collects one light transmittance value between 0 and 1. Choosing
 * a glazing in the list only fills the text box, and the text box is what the OK button reads.
 * Picking an entry and double-clicking it, pressing Enter, or clicking OK all end in btnOk_Click.
 * That method parses the text and rejects values outside (0, 1] with a message; only then does it
 * set Tau_D65 and close with DialogResult.OK. Cancel leaves Tau_D65 at 0.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Fragt den Lichttransmissionsgrad τ_D65 der Verglasung ab, wenn ein ausgewähltes Fenster keinen hat
    /// (DBModule.btnPick_Click). Vorschläge für übliche Verglasungen oder ein eigener Wert.
    /// </summary>
    public class FormSelectTauD65 : Form
    {
        /// <summary>
        /// Parallel to typicalNames. The list shows the entries in this order, and the selected
        /// list index is used directly as the index into this array, so both arrays must keep the
        /// same length and order.
        /// </summary>
        private static readonly double[] typicalValues = { 0.90, 0.82, 0.78, 0.72, 0.60 };
        private static readonly string[] typicalNames =
        {
            "Einfachverglasung",
            "Zweifach-Isolierverglasung",
            "Zweifach-Wärmeschutzverglasung",
            "Dreifach-Wärmeschutzverglasung",
            "Sonnenschutzverglasung",
        };

        private readonly ListBox lbxGlazings = new ListBox();
        private readonly TextBox tbValue = new TextBox();
        private readonly Button btnOk = new Button();
        private readonly Button btnCancel = new Button();

        public FormSelectTauD65()
        {
            Text = ELoc.Get("DBModule.FormSelectTauD65.Title", "Lichttransmissionsgrad der Verglasung");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 250);

            // Four rows: info text, the list (which takes the remaining height), the value row and
            // the buttons. The value box sits in the fixed 110-pixel column.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var lblInfo = new Label
            {
                AutoSize = true,
                MaximumSize = new Size(400, 0),
                Text = ELoc.Get("DBModule.FormSelectTauD65.Info",
                    "Für das gewählte Fenster ist kein Lichttransmissionsgrad τ_D65 angegeben. Bitte wählen Sie eine Verglasung oder geben Sie den Wert ein."),
            };
            layout.Controls.Add(lblInfo, 0, 0);
            layout.SetColumnSpan(lblInfo, 2);

            lbxGlazings.Dock = DockStyle.Fill;
            lbxGlazings.Name = "lbxGlazings";
            // Each name can be replaced by a localized text whose key ends in its index, e.g.
            // suffix 1 for the second entry. The value is appended with two decimals in the
            // current culture.
            for (int i = 0; i < typicalValues.Length; i++)
                lbxGlazings.Items.Add(string.Format("{0} (τ_D65 = {1:0.00})", ELoc.Get("DBModule.FormSelectTauD65." + i, typicalNames[i]), typicalValues[i]));
            lbxGlazings.SelectedIndexChanged += (s, e) =>
            {
                // SelectedIndex is -1 when the selection is cleared, which would be out of range
                // for the array.
                if (lbxGlazings.SelectedIndex >= 0)
                    tbValue.Text = typicalValues[lbxGlazings.SelectedIndex].ToString("0.00", CultureInfo.CurrentCulture);
            };
            // Double-click accepts the entry: the SelectedIndexChanged handler has already copied
            // its value into tbValue, and btnOk_Click validates it from there.
            lbxGlazings.DoubleClick += (s, e) => btnOk.PerformClick();
            layout.Controls.Add(lbxGlazings, 0, 1);
            layout.SetColumnSpan(lbxGlazings, 2);

            layout.Controls.Add(new Label { AutoSize = true, Anchor = AnchorStyles.Left, Text = ELoc.Get("DBModule.FormSelectTauD65.Value", "τ_D65 [-] (0 bis 1):") }, 0, 2);
            tbValue.Name = "tbValue";
            tbValue.Dock = DockStyle.Fill;
            layout.Controls.Add(tbValue, 1, 2);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            btnCancel.Text = ELoc.Get("DBModule.FormSelectTauD65.Cancel", "Abbrechen");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnOk.Text = ELoc.Get("DBModule.FormSelectTauD65.Ok", "Übernehmen");
            btnOk.Name = "btnOk";
            // btnOk has no DialogResult of its own, so the dialog closes only when btnOk_Click
            // accepts the value; an invalid entry keeps it open.
            btnOk.Click += btnOk_Click;
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOk);
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 2);

            Controls.Add(layout);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            // Set last, after the handler is attached, so the event fires and tbValue starts with
            // the second value, 0.82, as the default.
            lbxGlazings.SelectedIndex = 1;
        }

        /// <summary>
        /// Der gewählte Lichttransmissionsgrad (0 bis 1).
        /// </summary>
        public double Tau_D65 { get; private set; }

        private void btnOk_Click(object sender, EventArgs e)
        {
            double value;
            string text = tbValue.Text.Trim();
            // && binds tighter than ||, so the value is rejected when neither parse succeeds, when
            // it is 0 or less, or when it is above 1. The current culture is tried first, then a
            // dot-decimal invariant parse. With an English culture, "0,82" fails the first parse
            // (NumberStyles.Float allows no group separators) and then reads as 0.82. 1 is
            // accepted, 0 is not.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                && !double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || value <= 0 || value > 1)
            {
                MessageBox.Show(ELoc.Get("DBModule.FormSelectTauD65.Invalid", "Bitte geben Sie einen Wert größer 0 und höchstens 1 ein."));
                return;
            }
            Tau_D65 = value;
            DialogResult = DialogResult.OK;
        }
    }
}
