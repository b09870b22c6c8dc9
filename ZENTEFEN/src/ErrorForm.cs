/*
 * Shows a report window with a read-only text, such as a stack trace, and a comment box, and lets
 * the user pass both on, either through the support form or as a mailto link opened by the shell.
 * I18N picks labels and title by whether the window reports a log file or a runtime error, and
 * OnLoad fades the window in. The static UseSupportForm flag picks the sending path, and
 * doApplicationExit makes both buttons end the application; both flags are shared by every
 * instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;

using ZENTEFEN.Tools;
using ZENTEFEN.UI.Frontend;


namespace ZENTEFEN
{
    sealed public class ErrorForm : Form
    {
        public static bool UseSupportForm = false;
        readonly bool _sendLog = false;
        readonly string _title = "Laufzeitfehler";
        public static bool doApplicationExit = false;

        private System.Windows.Forms.TextBox textBoxStacktrace;
        private System.Windows.Forms.Button buttonNotSend;
        private System.Windows.Forms.Button buttonSend;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxComment;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.ComponentModel.IContainer components = null;
      
        /// <summary>
        /// A null title falls back to the localized default in I18N, and sendLog false selects the
        /// runtime-error texts.
        /// </summary>
        public ErrorForm(string text)
            : this(text, null, false)
        {}
        public ErrorForm(string text, string title, bool sendLog)
        {
            // Both fields must be set before I18N runs, since it reads them to choose the texts.
            _sendLog = sendLog;
            _title = title;
            InitializeComponent();
            I18N();

            this.buttonSend.Focus();
            this.textBoxStacktrace.Text = text;
        }

        void I18N()
        {
            // The title, both button texts and label1 set here are always overwritten by one of
            // the branches below; only label2, and outside log mode label3 and label4, keep these
            // values.
            this.Text = ELoc.Get("ErrorForm.title", "Laufzeitfehler");
            this.buttonNotSend.Text = ELoc.Get("ErrorForm.btn_dont_send", "Fehlerbericht nicht senden");
            this.buttonSend.Text = ELoc.Get("ErrorForm.btn_send", "Fehlerbericht senden ...");
            this.label1.Text = ELoc.Get("ErrorForm.please_help", "Bitte helfen Sie uns, indem Sie diesen Fehlerbericht an uns senden!");
            this.label2.Text = ELoc.Get("ErrorForm.your_comments", "Ihre Bemerkungen:");
            this.label3.Text = ELoc.Get("ErrorForm.sorry_error_occurred", "Leider ist ein Laufzeitfehler aufgetreten.");
            this.label4.Text = ELoc.Get("ErrorForm.detailed_message_title", "Die detaillierte Fehlermeldung (nur für das Entwicklerteam zu verstehen):");
            
            // Log-Event ist etwas anders, als ein Laufzeitfehler ...
            if (_sendLog)
            {
                this.buttonNotSend.Text = ELoc.Get("ErrorForm.LogNotSend", "Protokolldatei nicht senden");
                this.buttonSend.Text = ELoc.Get("ErrorForm.LogSend", "Protokolldatei senden ...");
                this.label1.Text = ELoc.Get("ErrorForm.LogTest", "Bitte helfen Sie uns, indem Sie dieses Protokoll an uns senden!");
                // An empty or null title means the localized log title; the two top labels are
                // blanked because log mode has no error heading.
                this.Text = String.IsNullOrEmpty(_title) ? ELoc.Get("ErrorForm.LogTitle", "Protokolldatei") : _title;
                this.label3.Text = this.label4.Text = String.Empty;
            }
            else
            {
                this.buttonNotSend.Text = ELoc.Get("ErrorForm.NotSend", "Fehlerbericht nicht senden");
                this.buttonSend.Text = ELoc.Get("ErrorForm.Send", "Fehlerbericht senden ...");
                this.label1.Text = ELoc.Get("ErrorForm.Test", "Bitte helfen Sie uns, indem Sie diesen Fehlerbericht an uns senden!");
                this.Text = String.IsNullOrEmpty(_title) ? ELoc.Get("ErrorForm.Title", "Laufzeitfehler") : _title;
            }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            // Animation/Fade-In start ...
            this.Opacity = 0;
            // Opacity rises by 0.02 every 10 ms, so it reaches 1 after 50 ticks, about half a
            // second at best; Math.Min clamps the last step to 1.
            Timer t = new Timer();
            t.Interval = 10;

            t.Tick += delegate {
                this.Opacity = Math.Min(1, this.Opacity + 0.02);
                if (this.Opacity >= 1)
                {
                    // The timer stops and disposes itself inside its own tick handler once the
                    // fade is complete.
                    t.Stop(); 
                    t.Dispose();
                }
            };
            t.Start();
        }

        void ButtonSendClick(object sender, EventArgs e)
        {
            if (UseSupportForm)
            {
                StringBuilder sb = new StringBuilder();
                // System info goes first, then the text box content followed by a newline.
                sb.Append(ZENTEFEN.Tools.Helpers.GetBetriebssystemAndApplicationVersionString());
                sb.AppendFormat("{0}{1}", this.textBoxStacktrace.Text, Environment.NewLine);

                SupportFormular.FormSupportConfig data = new SupportFormular.FormSupportConfig()
                                                         {
                                                             Serial = ZENTEFENApplication.Instance.Serial,
                                                             Subject = String.Format("{0} {1} {2} {3} - {4}",
                                                                                     _sendLog ? "Logfile" : "Bug-Report",
                                                                                     ZENTEFENApplicationBase.ApplicationDisplayName,
                                                                                     ZENTEFENApplicationBase.ApplicationNameSuffix,
                                                                                     ZENTEFENApplicationBase.ApplicationVersion,
                                                                                     System.DateTime.Now.ToString("s")),
                                                             Text = textBoxComment.Text,
                                                             CalledFromErrorForm = true,
                                                             SysInfo = sb.ToString()
                                                                   
                                                         };
                // When the application reports debug mode, the serial comes from the debug
                // settings instead of the application instance.
                if (ZENTEFENApplication.Instance.IsDebug)
                {
                    data.Serial = ZENTEFENApplication.Instance.DebugPersistency.SerialNumberValue;
                }
                SupportFormular.FormSupport form = new SupportFormular.FormSupport(data);
                form.ShowDialog();
                // The exit happens only after the support dialog closes, since ShowDialog blocks.
                if (doApplicationExit)
                {
                    Application.Exit();
                }
            }
            else
            {
                // Anfang alte Methode mit Email-Programm
                string url = BuildMailLink();

                try
                {
                    // The shell opens the mailto URL with the registered mail handler; any
                    // exception means none could be started.
                    System.Diagnostics.Process.Start(url);
                }
                catch
                {
                    MessageBox.Show(ELoc.Get("ErrorForm.no_mail_client1", "Es kann leider kein E-Mail-Programm gefunden werden.") + "\n\n" +
                    ELoc.Get("ErrorForm.no_mail_client2", "Bitte kopieren Sie das Fehlerprotokoll mit Copy&Paste in Ihr E-Mail-Programm und schicken Sie dies an:") + "\n    " +
                    ELoc.Get("ErrorForm.no_mail_client3", "bugreports@support-desk.example\n\nVielen Dank!"),
                    ELoc.Get("ErrorForm.no_mail_client_title", "E-Mail-Programm nicht gefunden"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // The send button's DialogResult is OK, which would close the form after this
                    // handler; resetting it to None keeps the window open so the user can copy the
                    // text.
                    this.DialogResult = DialogResult.None;
                    return;
                }
                // Ende alte Methode mit Email-Programm

                if (doApplicationExit)
                {
                    Application.Exit();
                }
            }
            }

        /// <summary>
        /// mailto link of the error report (subject, system info, comment and error text)
        /// </summary>
        public string BuildMailLink()
        {
            // A width above zero is printed as the bit count, so 64 gives " (64 bit)"; zero or
            // less prints "??".
            int w = Helpers.GetAddressWidth();
            string osVersion =     "System Info: " + Environment.OSVersion.VersionString + " (" +
                                   ((w > 0) ? w.ToString() : "??") + " bit)";
            // The literal %0A sequences are percent-encoded line breaks, and the comment and text
            // are escaped with EscapeDataString so their characters survive in the URL.
            string body = osVersion + "%0A%0AComments:%0A" + Uri.EscapeDataString(textBoxComment.Text) + "%0A%0A" + Uri.EscapeDataString(textBoxStacktrace.Text);

            string url = "mailto:bugreports@support-desk.example";
            url += String.Format("{0} {1} {2} {3}",
                             _sendLog ? "?subject=Logfile" : "?subject=Bug-Report",
                             ZENTEFENApplicationBase.ApplicationDisplayName,
                             ZENTEFENApplicationBase.ApplicationNameSuffix,
                             ZENTEFENApplicationBase.ApplicationVersion);

            url += "&body=" + body;

            // URLs longer than 2047 characters are cut to exactly that length, which drops the end
            // of the body.
            int maxSize = 2047; // Max. Größe einer mailto-Anfrage
            if (url.Length > maxSize)
            {
                url = url.Substring(0, maxSize);
            }

            return url;
        }

        void ButtonNotSendClick(object sender, EventArgs e)
        {
            // The button's DialogResult of Cancel closes the form; this handler only adds the
            // optional application exit.
            if (doApplicationExit)
            {
                Application.Exit();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBoxStacktrace = new System.Windows.Forms.TextBox();
            this.buttonNotSend = new System.Windows.Forms.Button();
            this.buttonSend = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxComment = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxStacktrace
            // 
            this.textBoxStacktrace.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxStacktrace.Location = new System.Drawing.Point(11, 55);
            this.textBoxStacktrace.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxStacktrace.Multiline = true;
            this.textBoxStacktrace.Name = "textBoxStacktrace";
            this.textBoxStacktrace.ReadOnly = true;
            this.textBoxStacktrace.Size = new System.Drawing.Size(834, 260);
            this.textBoxStacktrace.TabIndex = 5;
            // 
            // buttonNotSend
            // 
            this.buttonNotSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonNotSend.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonNotSend.Location = new System.Drawing.Point(312, 486);
            this.buttonNotSend.Margin = new System.Windows.Forms.Padding(2);
            this.buttonNotSend.Name = "buttonNotSend";
            this.buttonNotSend.Size = new System.Drawing.Size(244, 24);
            this.buttonNotSend.TabIndex = 4;
            this.buttonNotSend.Text = "Fehlerbericht nicht senden";
            this.buttonNotSend.UseVisualStyleBackColor = true;
            this.buttonNotSend.Click += new System.EventHandler(this.ButtonNotSendClick);
            // 
            // buttonSend
            // 
            this.buttonSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSend.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonSend.Location = new System.Drawing.Point(12, 486);
            this.buttonSend.Margin = new System.Windows.Forms.Padding(2);
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size(244, 24);
            this.buttonSend.TabIndex = 3;
            this.buttonSend.Text = "Fehlerbericht per E-Mail senden ...";
            this.buttonSend.UseVisualStyleBackColor = true;
            this.buttonSend.Click += new System.EventHandler(this.ButtonSendClick);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(9, 466);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(550, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "Bitte helfen Sie uns, indem Sie diesen Fehlerbericht per E-Mail an uns senden!";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 325);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(97, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Ihre Bemerkungen:";
            // 
            // textBoxComment
            // 
            this.textBoxComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxComment.Location = new System.Drawing.Point(11, 342);
            this.textBoxComment.Multiline = true;
            this.textBoxComment.Name = "textBoxComment";
            this.textBoxComment.Size = new System.Drawing.Size(833, 106);
            this.textBoxComment.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(9, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(279, 16);
            this.label3.TabIndex = 6;
            this.label3.Text = "Leider ist ein Laufzeitfehler aufgetreten.";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 37);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(346, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Die detaillierte Fehlermeldung (nur für das Entwicklerteam zu verstehen):";
            // 
            // ErrorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonNotSend;
            this.ClientSize = new System.Drawing.Size(856, 519);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxComment);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonSend);
            this.Controls.Add(this.buttonNotSend);
            this.Controls.Add(this.textBoxStacktrace);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ErrorForm";
            this.ShowIcon = false;
            this.Text = "Laufzeitfehler";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
