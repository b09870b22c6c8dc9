/*
 * Modal dialog that only collects an old and a new path prefix; the caller reads both text boxes
 * after ShowDialog returns and does the replacing itself.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Fragt den alten und den neuen Anfang von Dateipfaden ab (FormConsultingReport2: "Dateinamen ändern...",
    /// z.B. nach dem Verschieben der Textmodule in ein anderes Verzeichnis).
    /// </summary>
    public class DlgSearchAndReplace : Form
    {
        /// <summary>
        /// Public so the caller can preset or read the two prefixes around ShowDialog.
        /// </summary>
        public readonly TextBox textBoxOldPrefix;
        public readonly TextBox textBoxNewPrefix;

        public DlgSearchAndReplace()
        {
            Text = ELoc.Get("DlgSearchAndReplace.title", "Dateinamen ändern");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 150);

            // Column 0 sizes itself to the labels and column 1 takes the remaining width for the
            // text boxes. Row 0 holds the hint, rows 1 and 2 the inputs, and row 3 the buttons.
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.Controls.Add(new Label { Text = ELoc.Get("DlgSearchAndReplace.hint", "In allen Dateipfaden den Anfang ersetzen:"), AutoSize = true }, 0, 0);
            // The hint label is fetched back from cell (0, 0) so it can span both columns.
            layout.SetColumnSpan(layout.GetControlFromPosition(0, 0), 2);
            layout.Controls.Add(new Label { Text = ELoc.Get("DlgSearchAndReplace.old", "Bisher:"), AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            textBoxOldPrefix = new TextBox { Dock = DockStyle.Fill };
            layout.Controls.Add(textBoxOldPrefix, 1, 1);
            layout.Controls.Add(new Label { Text = ELoc.Get("DlgSearchAndReplace.new", "Neu:"), AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
            textBoxNewPrefix = new TextBox { Dock = DockStyle.Fill };
            layout.Controls.Add(textBoxNewPrefix, 1, 2);

            // With right-to-left flow, the first button added (Cancel) sits at the right edge and
            // OK sits to its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Text = ELoc.Get("DlgSearchAndReplace.cancel", "Abbrechen"), DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = ELoc.Get("DlgSearchAndReplace.ok", "Ersetzen"), DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            // Enter and Escape trigger these buttons; their DialogResult values close the dialog
            // and become the ShowDialog result.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
