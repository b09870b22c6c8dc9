/*
 * Shows a modal prompt for one decimal number with cancel and accept buttons and, optionally, a
 * third button that asks to remove a connection. The constructor runs the designer setup, adds a
 * fill panel and builds the layout in InitControls, which calls the overridable
 * InitControlsInternal for the input row. After the dialog returns OK, the caller reads Value and
 * RemoveJunction.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using ZENTEFEN.UI;

namespace ZENTEFEN
{
	/// <summary>
	/// Das ZENTEFEN verwendet statt message-boxen oder ähnlichem diese Form, da dem Benutzer sonst
	/// die Farben nicht angepasst werden können!
	/// </summary>
	public class DlgEnterNumber : System.Windows.Forms.Form
	{
        protected EForm eform;
        protected ETableLayout layout;
        protected ELabel lblNewValue;
        protected EDecimalBox dbNewValue;
        /// <summary>
        /// Cached result; written by the Value setter and on accept, read by the caller after the
        /// dialog closes.
        /// </summary>
        double value = 0;
        bool removeJunction = false;
        public bool askBeforeRemove = true;
		///  Designer variable.
		private System.ComponentModel.IContainer components = null;

        public DlgEnterNumber(string title)
            : this(title, false)
        { }

		public DlgEnterNumber(string title, bool showRemoveButton)
		{
			//  Erforderlich für die Unterstützung des Windows Form-Designers.
			InitializeComponent();
            this.Text = title;
            Panel mainpanel = new Panel();
            mainpanel.Dock = DockStyle.Fill;
            this.Controls.Add(mainpanel);
            InitControls(mainpanel, showRemoveButton);
		}

        protected virtual void InitControls(Panel panel, bool showRemoveButton)
        {
            eform = new EForm(panel, "EForm");
            layout = eform.AddTableLayout(new ETableLayoutHints(
                new EColHints(SizeType.Percent, 100), new EColHints(SizeType.Absolute, 100)));

            // Hook for subclasses to add their own input rows; it runs after the two-column layout
            // (stretching column plus 100-pixel column) exists and before the buttons are added.
            InitControlsInternal();

            // A 100-percent row holding an empty cell takes up the spare height, which keeps the
            // button row at the bottom.
            layout.AddRow(new ERowHints(SizeType.Percent,100));
            layout.AddEmptyCell();

            layout.AddRow(null);
            EFlowLayoutPanel flp = 
                layout.AddFlowLayoutPanel(new ERenderHints(-97, -98, -99, 1, Alignment.MiddleRight));
            // Right-to-left flow puts the first added button at the far right, so on screen the
            // order is remove, accept, cancel from left to right.
            flp.FlowDirection = FlowDirection.RightToLeft;

            EButton btnOk = flp.AddButton("Abbrechen", new EventHandler(this.btnCancel_Click));
            EButton btnCancel = flp.AddButton("Übernehmen", new EventHandler(this.btnAccept_Click));
            this.AcceptButton = btnCancel.Button;
            this.CancelButton = btnOk.Button;

            if (showRemoveButton)
            {
                flp.AddButton("Verbindung entfernen", new EventHandler(this.btnRemove_Click));
                // The form is widened by 200 pixels to make room for the third button.
                this.Width += 200;
            }
            eform.End();
        }

        protected virtual void InitControlsInternal()
        {
            layout.AddRow(null);
            lblNewValue = layout.AddLabel(null, "Neuer Wert", false);
            dbNewValue = layout.AddDecimalBox(null, null, new EDecimalFormat(2));
        }

        public void ScaleForm(double scaleX, double scaleY)
        {
            // The casts truncate: a width of 250 scaled by 1.33 gives 332.5, which becomes 332.
            Size = new Size((int)(Size.Width * scaleX), (int)(Size.Height * scaleY));
        }

        public double Value
        {
            get { return value; }
            set 
            {
                // Only a changed value is pushed into the box, so assigning 0 to a fresh dialog
                // leaves the box untouched.
                if (this.value != value)
                {
                    this.value = value;
                    dbNewValue.SetDouble(value);
                }
            }
        }

        public string Format
        {
            get { return dbNewValue.ENumericUpDown.Format; }
            set { dbNewValue.ENumericUpDown.Format = value; }
        }

        public EDecimalFormat DecimalFormat
        {
            get { return dbNewValue.ENumericUpDown.DecimalFormat; }
            set { dbNewValue.DecimalFormat = value; }
        }

        private void btnAccept_Click(object sender, EventArgs e)
        {
            // The entered number replaces the cached value only on accept; cancel leaves Value as
            // it was set before showing.
            value = dbNewValue.GetDouble();
            this.DialogResult = DialogResult.OK;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Cleared on every load, so a reused dialog does not report a removal from an earlier
            // showing.
            RemoveJunction = false;

            // A subclass whose InitControlsInternal does not create the box leaves it null, so
            // focus is set only when the box exists.
            if (dbNewValue != null)
            {
                this.ActiveControl = dbNewValue.ENumericUpDown;
                dbNewValue.ENumericUpDown.Select();
            }
        }
        protected void btnRemove_Click(object sender, EventArgs e)
        {
            if (askBeforeRemove)
            {
                // Answering No returns without setting a result, so the dialog stays open.
                if (MessageBox.Show("Möchten Sie die Verbindung wirklich entfernen?", "Frage", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;
            }
            removeJunction = true;
            // Removal is reported as OK with RemoveJunction true; callers check the flag to tell
            // it apart from a plain accept.
            this.DialogResult = DialogResult.OK;
        }

        public bool RemoveJunction
        {
            get { return removeJunction; }
            set { removeJunction = value; }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // DlgEnterNumber
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(244, 118);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgEnterNumber";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DlgEnterNumber";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
