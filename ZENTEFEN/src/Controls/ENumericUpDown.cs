using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using ZENTEFEN.UI;

namespace ZENTEFEN.Controls
{
	/// <summary>
	/// Numeric UpDown Control without Context Menu. Displays the value of the control in a TextBox if the conrtol
	/// has the property "ReadOnly" setted to true.
	/// </summary>
	public class ENumericUpDown : UserControl
	{
		/// <summary>
		/// Provides a numeric <see cref="System.Windows.Forms.Control"/>, which does not show a ContextMenu.
		/// </summary>
		internal class NumericUpDownExtended : NumericUpDown
		{
			private string format;
			private bool selectOnEnter = true;
			private bool focusedByMouse = false;
			private bool ignoreMouseWheel = true;

			/// <summary>
			/// Gets or sets the format of the value of the numeric updown control to display.
			/// </summary>
			public string Format
			{
				get { return this.format; }
				set
				{
					this.format = value;
					this.UpdateEditText();
				}
			}

			/// <summary>
			/// Gets or sets a contract, which select the full value of the numeric updown control, if the control receives 
			/// the focus.
			/// </summary>
			public bool SelectOnEnter
			{
				get { return this.selectOnEnter; }
				set { this.selectOnEnter = value; }
			}

			/// <summary>
			/// focusedByMouse is set to true only when focus arrives with no mouse button held.
			/// Then a later click does not reselect the text.
			/// </summary>
			protected override void OnEnter(EventArgs e)
			{
				this.SelectFullText();

				base.OnEnter(e);

				if (MouseButtons == MouseButtons.None)
					this.focusedByMouse = true;
			}

			private void SelectFullText()
			{
				if (this.SelectOnEnter)
					Select(0, this.Text.Length);
			}

			/// <summary>
			/// The first click into a control that is not focused selects the whole text. Further
			/// clicks while focused leave the selection to the user.
			/// </summary>
			protected override void OnMouseDown(MouseEventArgs e)
			{
				if (!focusedByMouse)
					SelectFullText();

				focusedByMouse = Focused;
				base.OnMouseDown(e);
			}

			protected override void OnMouseEnter(EventArgs e)
			{
				base.OnMouseEnter(e);
				focusedByMouse = Focused;
			}

			protected override void OnLeave(EventArgs e)
			{
				base.OnLeave(e);
				focusedByMouse = false;
			}

			public bool IgnoreMouseWheel
			{
				get { return this.ignoreMouseWheel; }
				set { this.ignoreMouseWheel = value; }
			}

			/// <summary>
			/// Wheel events are swallowed by default, so scrolling over the box does not change its
			/// value.
			/// </summary>
			protected override void OnMouseWheel(MouseEventArgs e)
			{
				if (!ignoreMouseWheel)
					base.OnMouseWheel(e);
			}

			public bool suppressUpdateEditText;
			/// <summary>
			/// Skipped while suppressUpdateEditText is set, so text the user is typing is not
			/// rewritten. An invalid Format (FormatException or similar) falls back to the default
			/// rendering.
			/// </summary>
			protected override void UpdateEditText()
			{
				if (!this.suppressUpdateEditText)
				{
					try
					{
						if (this.Format == null)
							base.UpdateEditText();
						else
							this.Text = Value.ToString(this.Format);
					}
					catch { base.UpdateEditText(); }
				}
			}

			public void CallUpdateEditText()
			{
				UpdateEditText();
			}
		}

		#region Members

		private bool dontChangeTabStop;                // because somehow we want to decide to change the tabstop in certain circumstances...
		private EDecimalFormat decimalFormat;
		private bool readOnly;
		#endregion

		#region Attributes

		/// <summary>
		/// Gets the transactions of the uppdown control the rules by which it increments and decrements
		/// the value when the up or down buttons are clicked.
		/// </summary>
		public NumericUpDownAccelerationCollection Accelerations
		{
			get { return this.numericUpDown.Accelerations; }
		}

		/// <summary>
		/// Gets or sets a value determining if the value of the control is represented heaxdecimal or decimal.
		/// </summary>
		public bool Hexadecimal
		{
			get { return this.numericUpDown.Hexadecimal; }
			set { this.numericUpDown.Hexadecimal = value; }
		}

		/// <summary>
		/// Gets or sets how the text should be aligned in the control.
		/// </summary>
		[Localizable(true)]
		public HorizontalAlignment TextAlign
		{
			get { return this.numericUpDown.TextAlign; }
			set { this.numericUpDown.TextAlign = this.textBox.TextAlign = value; }
		}

		/// <summary>
		/// Gets or sets whether the control should display a thousands separator.
		/// </summary>
		[Localizable(true)]
		public bool ThousandsSeparator
		{
			get { return this.numericUpDown.ThousandsSeparator; }
			set { this.numericUpDown.ThousandsSeparator = value; }
		}

		/// <summary>
		/// Gets or sets the alignment of the up-down buttons on the control.
		/// </summary>
		[Localizable(true)]
		public LeftRightAlignment UpDownAlign
		{
			get { return this.numericUpDown.UpDownAlign; }
			set { this.numericUpDown.UpDownAlign = value; }
		}

		/// <summary>
		/// Gets or sets the value of the ENumeric in form of a decimal value.
		/// </summary>
		[Category("Data")]
		[DefaultValue(0.0)]
		[RefreshProperties(RefreshProperties.All)]
		public decimal Value
		{
			get { return this.numericUpDown.Value; }
			set
			{
				// Assigning outside Minimum..Maximum throws ArgumentOutOfRangeException from
				// NumericUpDown. ValueChanged is raised here and again by
				// numericUpDown_ValueChanged, so one assignment can notify twice.
				if (this.numericUpDown.Value != value)
				{
					this.numericUpDown.Value = value;
					OnValueChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the value of the ENumeric in form of a string.
		/// </summary>
		public string Text
		{
			// This hides UserControl.Text. A null Format gives the default decimal rendering.
			get { return Value.ToString(this.Format); }
		}

		/// <summary>
		/// Gets or sets the minimum value for the control.
		/// </summary>
		[Category("Data")]
		[DefaultValue(0)]
		[RefreshProperties(RefreshProperties.All)]
		public decimal Minimum
		{
			get { return this.numericUpDown.Minimum; }
			set { this.numericUpDown.Minimum = value; }
		}

		/// <summary>
		/// Gets or sets the maximum value for the control.
		/// </summary>
		[Category("Data")]
		[DefaultValue(100)]
		[RefreshProperties(RefreshProperties.All)]
		public decimal Maximum
		{
			get { return this.numericUpDown.Maximum; }
			set { this.numericUpDown.Maximum = value; }
		}

		/// <summary>
		/// Gets or sets the value to increment or decrement the control when the up or down buttons clicked
		/// </summary>
		[Category("Data")]
		[DefaultValue(1)]
		[RefreshProperties(RefreshProperties.All)]
		public decimal Increment
		{
			get { return this.numericUpDown.Increment; }
			set { this.numericUpDown.Increment = value; }
		}

		/// <summary>
		/// Occurs when <see cref="ReadOnly"/> is changed.
		/// </summary>
		public event EventHandler ReadOnlyChanged;

		/// <summary>
		/// Gets or sets a contract, which determines if the user can change the value of the control or not.
		/// If it is set on true, the control displays the value in a TextBox.
		/// </summary>
		[Browsable(true)]
		[Category("Behavior")]
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get { return this.readOnly; }
			set
			{
				if (this.readOnly != value)
				{
					this.readOnly = value;
					OnReadOnlyChanged(new EventArgs());
				}
			}
		}
		#endregion

		#region Event implementation

		Control control;                // actual control to be displayed

		/// <summary>
		/// Gets or sets the Actual control to be displayed.
		/// </summary>
		private Control Control
		{
			get { return control; }
			set
			{
				if (this.control != value)
				{
					if (this.control != null)
					{
						this.control.Visible = false;
						if (!EForm.TuneReadOnly)
							this.numericUpDown.Enabled = this.textBox.Enabled = false;
					}
					this.control = value;
					this.control.Visible = Visible;
					if (!EForm.TuneReadOnly)
						this.numericUpDown.Enabled = this.textBox.Enabled = this.Enabled;
				}
			}
		}

		internal NumericUpDownExtended numericUpDown;
		internal TextBox textBox;

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (control != null)
				control.Visible = this.Visible;
		}

		/// <summary>
		/// Gets or sets the format of the value of the numeric updown control to display.
		/// </summary>
		public string Format
		{
			get { return this.numericUpDown.Format; }
			set { this.numericUpDown.Format = value; }
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Processes the toggling of the read only property.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnReadOnlyChanged(EventArgs e)
		{
			// TabStop is recomputed under dontChangeTabStop, so OnTabStopChanged does not push the
			// value into the inner box.
			Control = readOnly ? textBox : (Control)this.numericUpDown;

			// change tabstop
			dontChangeTabStop = true;
			TabStop = this.Enabled && !this.ReadOnly;
			dontChangeTabStop = false;

			EventHandler handler = this.ReadOnlyChanged;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Processes the toggling of the enabled state.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);

			// change tabstop
			dontChangeTabStop = true;
			this.TabStop = this.Enabled && !this.ReadOnly;
			dontChangeTabStop = false;

			if (control != null)
				textBox.Enabled = numericUpDown.Enabled = this.Enabled;
		}

		/// <summary>
		/// Retrieves the size of a rectangular area into which a control can be fitted.
		/// </summary>
		/// <param name="proposedSize">The custom-sized area for a control.</param>
		/// <returns>An ordered pair of type <see cref="System.Drawing.Size"/> rsprestenting the width and height of a rectangle.</returns>
		public override Size GetPreferredSize(Size proposedSize)
		{
			// Size follows the inner numeric box, which the text box overlays with the same dock.
			return numericUpDown.GetPreferredSize(proposedSize);
		}

		/// <summary>
		/// Gets or sets the minimum size of this control.
		/// </summary>
		public override System.Drawing.Size MinimumSize
		{
			get { return numericUpDown.MinimumSize; }
			set { numericUpDown.MinimumSize = value; }
		}
		#endregion

		#region Kapselung

		/// <summary>
		/// Initializes a new instance of the <see cref="ENumericUpDown"/> class.
		/// </summary>
		public ENumericUpDown()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Location must be zero, because we want to arrange both controls (NumericUpDown and TextBox) exactly over
			// each other.
			numericUpDown.Location = new Point(0, 0);

			this.numericUpDown.TextChanged += new EventHandler(numericUpDown_TextChanged);
			this.numericUpDown.KeyUp += new KeyEventHandler(numericUpDown_KeyUp);
			this.numericUpDown.Validating += new CancelEventHandler(numericUpDown_Validating);
			// Copies the initial text into the read-only text box before it is first shown.
			numericUpDown_TextChanged(this, EventArgs.Empty);

			numericUpDown.ValueChanged += new EventHandler(numericUpDown_ValueChanged);
			numericUpDown.SelectOnEnter = true;
			numericUpDown.TabStop = this.TabStop;
			numericUpDown.IgnoreMouseWheel = true;

			// the NumericUpDown control is visible
			Control = this.numericUpDown;

			ThousandsSeparator = true;

			// Focus arriving at the text box is passed on to the numeric box.
			textBox.Enter += new EventHandler(delegate { numericUpDown.Select(); });
			textBox.TabStop = false;
		}

		/// <summary>
		/// Handlers that read Value during typing can make the base control re-render its text. The
		/// suppression keeps the text as typed until validation.
		/// </summary>
		void numericUpDown_KeyUp(object sender, KeyEventArgs e)
		{
			numericUpDown.suppressUpdateEditText = true;
			OnValueChanged(EventArgs.Empty);
			numericUpDown.suppressUpdateEditText = false;
		}

		/// <summary>
		/// Reformats the text with Format once editing ends.
		/// </summary>
		void numericUpDown_Validating(object sender, CancelEventArgs e)
		{
			numericUpDown.CallUpdateEditText();
		}

		/// <summary>
		/// Only TabStop changes from outside reach the inner box. The internal recalculations are
		/// skipped by the flag.
		/// </summary>
		protected override void OnTabStopChanged(EventArgs e)
		{
			base.OnTabStopChanged(e);

			if (!this.dontChangeTabStop)
				numericUpDown.TabStop = this.TabStop;
		}

		private void numericUpDown_ValueChanged(object sender, EventArgs e)
		{
			OnValueChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Gets or sets a contract, which select the full value of the numeric updown control, if the control receives 
		/// the focus.
		/// </summary>
		public bool SelectOnEnter
		{
			get
			{
				return numericUpDown.SelectOnEnter;
			}
			set
			{
				numericUpDown.SelectOnEnter = value;
			}
		}

		private void numericUpDown_TextChanged(object sender, EventArgs e)
		{
			this.textBox.Text = numericUpDown.Text;
		}

		/// <summary>
		/// Gets or sets the format of the <see cref="ENumericUpDown"/>.
		/// </summary>
		public EDecimalFormat DecimalFormat
		{
			// Minimum, Maximum and Increment are cast from double, so values outside the decimal
			// range throw OverflowException. For example, digits 2 with suppressTrailingZeros and
			// no isInteger give "#,0.0#", which shows 1234.5 as "1,234.5" and 1234 as "1,234.0".
			get { return decimalFormat; }
			set
			{
				// save
				decimalFormat = value;

				// is the EDecimalFormat specified?
				if (value != null)
				{
					numericUpDown.Minimum = (decimal)value.minValue;
					numericUpDown.Maximum = (decimal)value.maxValue;
					numericUpDown.Increment = (decimal)value.increment;
					numericUpDown.DecimalPlaces = value.digits;
					ThousandsSeparator = !decimalFormat.isInteger;

					StringBuilder format = new StringBuilder(ThousandsSeparator ? "#,0." : "0.");
					for (int i = 0; i < numericUpDown.DecimalPlaces; i++)
						format.Append(value.suppressTrailingZeros && i > 0 ? "#" : "0");
					Format = format.ToString();
				}
				else
				{
					Format = null;
				}
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Occurs when the <see cref="Value"/> property has changed.
		/// </summary>
		public event System.EventHandler ValueChanged;
		/// <summary>
		/// Raises the <see cref="ValueChanged"/> event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnValueChanged(EventArgs e)
		{
			EventHandler handler = this.ValueChanged;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Gets or sets the Value (in double format) for the control. 
		/// </summary>
		[Browsable(false)]
		public double ValueDouble
		{
			// A value that cannot be converted, such as NaN, infinity or one beyond the decimal
			// range, falls back to 0, still clamped.
			get { return Convert.ToDouble(Value); }
			set
			{
				try
				{
					// a value outside the box's range is shown as the nearest limit (NumericUpDown would throw)
					Value = Math.Min(numericUpDown.Maximum, Math.Max(numericUpDown.Minimum, Convert.ToDecimal(value)));
				}
				catch
				{
					Value = Math.Min(numericUpDown.Maximum, Math.Max(numericUpDown.Minimum, decimal.Zero));
				}
			}
		}

		/// <summary>
		/// Gets or sets the Value (in int format) for the control. 
		/// </summary>
		[Browsable(false)]
		public int ValueInt
		{
			get { return Convert.ToInt32(Value); }
			// This setter is not clamped, so a value outside the range throws. The getter rounds
			// half to even, for example 2.5 gives 2.
			set { Value = Convert.ToDecimal(value); }

		}
		#endregion

		#region Code, welches der Windows-Window-Designer gemanaged hat
		///<summary> 
		///Clean up any resources being used.
		///</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Komponenten-Designer generierter Code
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.numericUpDown = new ENumericUpDown.NumericUpDownExtended();
			this.textBox = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// numericUpDown
			// 
			this.numericUpDown.Dock = System.Windows.Forms.DockStyle.Fill;
			this.numericUpDown.Format = null;
			this.numericUpDown.IgnoreMouseWheel = true;
			this.numericUpDown.Location = new System.Drawing.Point(0, 0);
			this.numericUpDown.Name = "numericUpDown";
			this.numericUpDown.SelectOnEnter = true;
			this.numericUpDown.Size = new System.Drawing.Size(120, 20);
			this.numericUpDown.TabIndex = 1;
			// 
			// textBox
			// 
			this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.Name = "textBox";
			this.textBox.ReadOnly = true;
			this.textBox.Size = new System.Drawing.Size(120, 20);
			this.textBox.TabIndex = 0;
			this.textBox.Visible = false;
			// 
			// ENumericUpDown
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.numericUpDown);
			this.Name = "ENumericUpDown";
			this.Size = new System.Drawing.Size(120, 20);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion
	}
}
