// STAND-IN for SupportFormular's FormSupport and FormSupportConfig, a support-request form library (not the
// product's own code: its source is not here and no package registry serves it). This is not that form: a plain
// dialog that shows the subject, the user's text and the system information, and offers a mailto link (with no
// recipient: the user fills it in) or closes. Caller: ZENTEFEN/src/ErrorForm.cs.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SupportFormular
{
    public class FormSupportConfig
    {
        public string Serial { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public bool CalledFromErrorForm { get; set; }
        public string SysInfo { get; set; }
    }

    public class FormSupport : Form
    {
        private readonly FormSupportConfig config;

        public FormSupport(FormSupportConfig config)
        {
            this.config = config;
            Text = config.Subject ?? "Support";
            ClientSize = new Size(560, 400);
            StartPosition = FormStartPosition.CenterParent;

            TextBox box = new TextBox();
            box.Multiline = true;
            box.ReadOnly = true;
            box.ScrollBars = ScrollBars.Both;
            box.Dock = DockStyle.Fill;
            box.Text = Body().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);

            LinkLabel mail = new LinkLabel();
            mail.Text = "E-Mail schreiben ...";
            mail.AutoSize = true;
            mail.Location = new Point(8, 12);
            mail.LinkClicked += OnMail;

            Button close = new Button();
            close.Text = "Schließen";
            close.DialogResult = DialogResult.Cancel;
            close.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            close.Location = new Point(ClientSize.Width - close.Width - 8, 8);

            Panel bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 40;
            bottom.Controls.Add(mail);
            bottom.Controls.Add(close);

            Controls.Add(box);
            Controls.Add(bottom);
            CancelButton = close;
        }

        private string Body()
        {
            return (config.Text ?? "") + "\n\n" + (string.IsNullOrEmpty(config.Serial) ? "" : "Serial: " + config.Serial + "\n")
                + (config.SysInfo ?? "");
        }

        private void OnMail(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string url = "mailto:?subject=" + Uri.EscapeDataString(config.Subject ?? "") + "&body=" + Uri.EscapeDataString(Body());
            if (url.Length > 2047)
            {
                url = url.Substring(0, 2047);
                int cut = url.LastIndexOf('%');
                if (cut > url.Length - 3)
                {
                    url = url.Substring(0, cut);
                }
            }
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Es kann kein E-Mail-Programm gestartet werden:\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
