/*
 * Shows a rich text file read-only in a 640 by 480 dialog with a single OK button. The title and
 * file path are static fields that the constructor reads once, so they must be set before the form
 * is created. A missing file, or an error while loading, shows a message in the text box instead.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZENTEFEN.UI.Frontend
{
    /// <summary>
    /// shows the RTF file rtfFile (e.g. the licence text) with the title title
    /// </summary>
    public class ZENTEFENDisplayRTF : Form
    {
        public static string title;
        public static string rtfFile;

        private readonly RichTextBox richTextBox;
        private readonly Button buttonOk;

        public ZENTEFENDisplayRTF()
        {
            Text = title ?? "";
            ClientSize = new System.Drawing.Size(640, 480);
            ShowInTaskbar = false;
            MinimizeBox = false;

            richTextBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
            buttonOk = new Button { Text = ELoc.Get("ZENTEFENDisplayRTF.Ok", "OK"), Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(richTextBox);
            Controls.Add(buttonOk);
            // The same button accepts and cancels, so both Enter and Escape close the dialog with
            // DialogResult.OK.
            AcceptButton = CancelButton = buttonOk;

            try
            {
                if (!string.IsNullOrEmpty(rtfFile) && File.Exists(rtfFile))
                    richTextBox.LoadFile(rtfFile, RichTextBoxStreamType.RichText);
                else
                    richTextBox.Text = ELoc.Get("ZENTEFENDisplayRTF.FileNotFound", "Datei nicht gefunden: ") + rtfFile;
            }
            catch (Exception ex)
            {
                richTextBox.Text = ex.Message;
            }
        }
    }
}
