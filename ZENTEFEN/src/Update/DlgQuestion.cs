/*
 * Shows a modal question dialog: a message label above a row of buttons, one per choice, and
 * returns the id of the chosen choice. Setting Message sizes the label and form height, and
 * setting Choices builds or reuses the buttons, tags each with its choice id and widens the form
 * to fit them. A button click sets DialogResult and records that button's Tag as the result. A
 * close by the user records the id of the choice at cancelIndex instead. The static ShowWindow
 * helpers construct the dialog, show it modally and return the recorded result.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;
using System.Resources;
using System.ComponentModel;

using ZENTEFEN;
using ZENTEFEN.UI;

namespace ZENTEFEN.Update
{
	public class DlgQuestion : Form
	{
		/// <summary>
		/// Index into Choices whose id becomes the result when the user closes the window.
		/// SetChoices resets it to the last choice each time choices are applied.
		/// </summary>
		public int cancelIndex;
		private string message;
		private ZENTEFEN.UI.ESelectChoice[] choices;
		private const int PADDING = 15;

		private object result;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;

		private int maxButtonWidth = 0, maxButtonHeight = 0;
		private bool sameButtonWidths = false;

		System.Windows.Forms.Label label = new Label();
		Button[] buttons = null;

		#region Handle attributes

		public bool SameButtonWidths
		{
			get { return sameButtonWidths = false; }
			set { sameButtonWidths = value; }
		}

		public string Message
		{
			get { return message; }
			set { message = value; SetMessage(); }
		}
		public ZENTEFEN.UI.ESelectChoice[] Choices
		{
			get { return choices; }
			set { choices = value; SetChoices(); }
		}
		public object Result
		{
			get { return result; }
			set
			{
				// A value is accepted only if some button carries it as its Tag, compared as
				// object references; the matching button also gets focus, and otherwise the result
				// stays unchanged.
				foreach (Button b in buttons)
				{
					if (b.Tag == value)
					{

						result = value;
						b.Focus();
						break;
					}
				}
			}
		}

		public Padding InnerPadding
		{
			get { return innerPadding; }
			set
			{
				if (innerPadding != value)
				{
					innerPadding = value;
					SetMessage();
					SetChoices();
				}
			}
		}
		#endregion

		#region Constructor / Destructor
		public DlgQuestion()
        {
            InitializeComponent();
            this.FormClosing += new FormClosingEventHandler(DlgQuestion_FormClosing);            
            
            this.Controls.Add(label);            
        }

		public DlgQuestion(string Message, string Title, ZENTEFEN.UI.ESelectChoice[] Choices) : this()
		{
			this.Message = Message;
			this.Text = Title;
			this.Choices = Choices;
			// The default cancel choice is the last one, so with three choices it is index 2.
			this.cancelIndex = Choices.Length - 1;
		}

		public DlgQuestion(string Message, string Title, ZENTEFEN.UI.ESelectChoice[] Choices, int cancelIndex)
			: this(Message, Title, Choices)
		{
			// This runs after the chained constructor, so it overrides the last-choice default set
			// there and in SetChoices.
			this.cancelIndex = cancelIndex;
		}

        void DlgQuestion_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Choices != null && Choices.Length != 0)
            {
                // Only closes with reason UserClosing substitute the cancel choice's id.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    result = Choices[cancelIndex].id;
                }
            }

        }
	
		#endregion

		/// <summary>
		/// Sets the Labels attributes and where it appears (its location)
		/// </summary>
		private void SetMessage()
		{
			label.AutoSize = true;
			label.Text = Message;
			label.TextAlign = ContentAlignment.MiddleLeft;
			label.Padding = new Padding(PADDING);
			label.Top = InnerPadding.Top;

			this.Width = Math.Max(this.Width, label.Width + InnerPadding.Left + InnerPadding.Right);
			// The height is the label height plus the tallest button plus a fixed 90 pixels. The
			// constructor sets Message before Choices, so maxButtonHeight is still 0 at that
			// point.
			this.Height = label.Height + maxButtonHeight + 90;
		}

		/// <summary>
		/// Sets the labels for the choices and adjacent buttons
		/// </summary>
		private void SetChoices()
		{
			if (Choices == null)
				return;

			cancelIndex = Choices.Length - 1;
			// Keeps the existing array when the count matches, so buttons keep their Click handler
			// and their place in the panel.
			if (buttons == null || buttons.Length != Choices.Length)
			{
				buttons = new Button[Choices.Length];
			}

			maxButtonWidth = 0;
			maxButtonHeight = 0;

			for (int i = 0; i < Choices.Length; i++)
			{
				ESelectChoice c = Choices[i];
				if (buttons[i] == null)
				{
					buttons[i] = new Button();
					buttons[i].Click += new EventHandler(button_Click);
				}
				buttons[i].AutoSize = true;
				buttons[i].AutoSizeMode = AutoSizeMode.GrowOnly;
				buttons[i].Text = choices[i].text;
				buttons[i].Tag = choices[i].id;
				buttons[i].Margin = new Padding(PADDING);

				maxButtonWidth = Math.Max(maxButtonWidth, buttons[i].Width);
				maxButtonHeight = Math.Max(maxButtonHeight, buttons[i].Height);

				// Stops a reused button from being added to the panel a second time when
				// SetChoices runs again.
				if (!flowLayoutPanel1.Controls.Contains(buttons[i]))
				{
					flowLayoutPanel1.Controls.Add(buttons[i]);
				}
			}
			if (SameButtonWidths)
			{
				foreach (Button b in buttons)
				{
					b.AutoSize = false;
					b.Width = maxButtonWidth;
				}
			}

			SetButtonLocations();
		}

		private void button_Click(object sender, EventArgs e)
		{
			// Setting DialogResult on a modal form closes it, after which Show returns the result
			// recorded on the next line.
			DialogResult = DialogResult.OK;
			result = (sender as Button).Tag;
		}

		private int buttonSpacing = 10;
		public int ButtonSpacing
		{
			get { return buttonSpacing; }
		}

		private void SetButtonLocations()
		{
			int l = 0;
			if (buttons == null)
				return;

			foreach (Button b in buttons)
			{
				if (b == null)
					return;
				l += b.Width;
			}

			// For example, buttons 75 and 80 wide with spacing 10 need 165; a 200-wide label wins,
			// so with the default padding of 10 the form becomes 220 wide.
			int w = Math.Max(label.Width, l + (buttons.Length - 1) * ButtonSpacing);
			this.Width = w + InnerPadding.Left + InnerPadding.Right;

		}

		public Padding innerPadding = new Padding(10);

		/// <summary>
		/// Blocks until the dialog closes, then returns the recorded result, which is null if no
		/// choice was recorded.
		/// </summary>
		public object Show()
		{
			this.ShowDialog();
			return Result;
		}

		public static object ShowWindow(string Message, string Title, params ESelectChoice[] Choices)
		{
			DlgQuestion d = new DlgQuestion(Message, Title, Choices);
			object o = d.Show();

			return o;
		}
		public static object ShowWindow(string Message, string Title, int cancelIndex, params ESelectChoice[] Choices)
		{
			DlgQuestion d = new DlgQuestion(Message, Title, Choices, cancelIndex);
			object o = d.Show();
			return o;
		}

		#region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.SuspendLayout();
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.flowLayoutPanel1.Location = new System.Drawing.Point(-1, 217);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(550, 53);
			this.flowLayoutPanel1.TabIndex = 1;
			// 
			// DlgQuestion
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(549, 269);
			this.Controls.Add(this.flowLayoutPanel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgQuestion";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DlgQuestion";
			this.ResumeLayout(false);

        }

        #endregion
    }

}
