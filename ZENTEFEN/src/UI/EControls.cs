/*
 * Wraps WinForms controls as EBaseCtrl subclasses. Each constructor hands its native control to
 * the base together with a flag, which is true for the input controls and false for labels and
 * buttons. Each subclass converts between the control's state and a plain value object in
 * GetValue, SetValue and Clear. Editable controls route their native change event into
 * ValueChangedHandler. ESelectCtrl maps choice ids to a SelectedIndex that the combo box and the
 * radio group each implement. ERichLabel turns text with pipe markers into runs of bold and normal
 * text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZENTEFEN.Controls;
using ZENTEFEN.Setting;

namespace ZENTEFEN.UI
{
    /// <summary>
    /// range, step and digits of a decimal box
    /// </summary>
    public class EDecimalFormat
    {
        /// <summary>
        /// Defaults hold only for the digits constructor: range ±1e9, step 1, isInteger and
        /// suppressTrailingZeros false.
        /// </summary>
        public double minValue = -1e9;
        public double maxValue = 1e9;
        public double increment = 1;
        public int digits;
        public bool isInteger;
        public bool suppressTrailingZeros;

        public EDecimalFormat(int digits)
        {
            this.digits = digits;
        }

        /// <summary>
        /// The shorter constructors chain to the full one with false for the flags they omit.
        /// </summary>
        public EDecimalFormat(double minValue, double maxValue, double increment, int digits)
            : this(minValue, maxValue, increment, digits, false, false)
        { }

        public EDecimalFormat(double minValue, double maxValue, double increment, int digits, bool suppressTrailingZeros)
            : this(minValue, maxValue, increment, digits, suppressTrailingZeros, false)
        { }

        public EDecimalFormat(double minValue, double maxValue, double increment, int digits, bool suppressTrailingZeros, bool isInteger)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.increment = increment;
            this.digits = digits;
            this.suppressTrailingZeros = suppressTrailingZeros;
            this.isInteger = isInteger;
        }

        public string Format(decimal value)
        {
            // "N" plus digits gives group separators and a fixed number of decimals in the current
            // culture; e.g. digits 2 and 1234.5 give "1,234.50" in an English culture.
            return value.ToString("N" + digits, CultureInfo.CurrentCulture);
        }

        public string Format(string text)
        {
            decimal d;
            // Text that does not parse is returned unchanged; NumberStyles.Any also accepts
            // currency signs, group separators and exponents.
            return decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out d) ? Format(d) : text;
        }
    }

    public class ELabel : EBaseCtrl
    {
        public ELabel(ETableLayout layout, string text)
            : base(layout, new Label(), false)
        {
            Label.AutoSize = true;
            // A null caption is shown as empty text.
            Label.Text = text ?? "";
        }

        public Label Label
        {
            get { return (Label)control; }
        }

        public string Text
        {
            get { return control.Text; }
            set { control.Text = value; }
        }

        protected internal override object GetValue()
        {
            return control.Text;
        }

        protected internal override void SetValue(object value)
        {
            // Any bound value is shown through ToString, and null shows as empty.
            control.Text = value == null ? "" : value.ToString();
        }

        protected internal override void Clear()
        {
            control.Text = "";
        }
    }

    public class EButton : EBaseCtrl
    {
        public EButton(ETableLayout layout, string text, EventHandler click)
            : base(layout, new Button(), false)
        {
            Button.Text = text;
            Button.AutoSize = true;
            Button.UseVisualStyleBackColor = true;
            // The click handler is optional; more handlers can be added later through the Click
            // event.
            if (click != null)
                Button.Click += click;
        }

        public Button Button
        {
            get { return (Button)control; }
        }

        public string Text
        {
            get { return control.Text; }
            set { control.Text = value; }
        }

        /// <summary>
        /// Subscribers are attached straight to the wrapped button, so they receive the button as
        /// sender.
        /// </summary>
        public event EventHandler Click
        {
            add { control.Click += value; }
            remove { control.Click -= value; }
        }

        protected internal override object GetValue()
        {
            return control.Text;
        }

        protected internal override void SetValue(object value)
        {
            control.Text = value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Clearing leaves the caption as it is.
        /// </summary>
        protected internal override void Clear()
        {
        }
    }

    public class ETextBox : EBaseCtrl
    {
        public ETextBox(ETableLayout layout)
            : this(layout, new TextBox())
        { }

        /// <summary>
        /// ctrl must be a TextBox or a subclass of it, because the TextBox property casts control
        /// and is already used for the subscription here.
        /// </summary>
        public ETextBox(ETableLayout layout, Control ctrl)
            : base(layout, ctrl, true)
        {
            TextBox.TextChanged += ValueChangedHandler;
        }

        public virtual TextBox TextBox
        {
            get { return (TextBox)control; }
        }

        public void SetString(string value)
        {
            Text = value;
        }

        public string Text
        {
            get { return TextBox.Text; }
            // null is stored as empty text.
            set { TextBox.Text = value ?? ""; }
        }

        public override bool ReadOnly
        {
            get { return TextBox.ReadOnly; }
            set
            {
                TextBox.ReadOnly = value;
                // The native flag and the base state are set together so that both report the same
                // mode.
                base.ReadOnly = value;
            }
        }

        protected internal override object GetValue()
        {
            return Text;
        }

        protected internal override void SetValue(object value)
        {
            Text = value == null ? "" : value.ToString();
        }

        protected internal override void Clear()
        {
            Text = "";
        }
    }

    public class ERichTextBox : EBaseCtrl
    {
        public ERichTextBox(ETableLayout layout)
            : base(layout, new RichTextBox(), true)
        {
            RichTextBox.TextChanged += ValueChangedHandler;
        }

        public RichTextBox RichTextBox
        {
            get { return (RichTextBox)control; }
        }

        public override bool ReadOnly
        {
            get { return RichTextBox.ReadOnly; }
            set
            {
                RichTextBox.ReadOnly = value;
                base.ReadOnly = value;
            }
        }

        /// <summary>
        /// the value is the RTF text
        /// </summary>
        protected internal override object GetValue()
        {
            return RichTextBox.Rtf;
        }

        protected internal override void SetValue(object value)
        {
            string s = value as string ?? "";
            // A string beginning with the RTF header is loaded as RTF and anything else as plain
            // text; a value that is not a string clears the box, since it becomes "".
            if (s.StartsWith(@"{\rtf"))
                RichTextBox.Rtf = s;
            else
                RichTextBox.Text = s;
        }

        protected internal override void Clear()
        {
            RichTextBox.Clear();
        }
    }

    /// <summary>
    /// label with formatted text; "|text|B" marks bold text
    /// </summary>
    public class ERichLabel : EBaseCtrl
    {
        public ERichLabel(ETableLayout layout, string text)
            : base(layout, new RichTextBoxForLabel(), false)
        {
            RichTextBox.ReadOnly = true;
            RichTextBox.BorderStyle = BorderStyle.None;
            RichTextBox.TabStop = false;
            // The shared default font is used only when it is set; otherwise the control keeps its
            // own font.
            RichTextBox.Font = ESettings.defFont ?? RichTextBox.Font;
            SetValue(text);
        }

        public RichTextBox RichTextBox
        {
            get { return (RichTextBox)control; }
        }

        /// <summary>
        /// writes text into rtb; parts written as |text|B are bold. textFlag tells whether any text was written.
        /// </summary>
        public static void SetTextInternal(RichTextBox rtb, string text, bool append, out bool textFlag)
        {
            // With append false the box is emptied first; with true the runs are added after the
            // existing text.
            if (!append)
                rtb.Clear();
            textFlag = false;
            if (string.IsNullOrEmpty(text))
                return;

            Font font = rtb.Font;
            // Parts at odd indexes lie between pipes; e.g. "a|b|B c" gives "a", "b", "B c": "b" is
            // written bold and the next part becomes " c". In "x|y|z" no part starts with B, so
            // all three are plain and the pipes simply vanish.
            string[] parts = text.Split('|');

            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                bool bold = false;

                // Only a part between pipes can turn bold, and only when the part after it starts
                // with B; that B is removed before the next part is written.
                if (i % 2 == 1 && i + 1 < parts.Length && parts[i + 1].StartsWith("B"))
                {
                    bold = true;
                    parts[i + 1] = parts[i + 1].Substring(1);
                }

                // Empty parts, such as the one before a leading pipe, write nothing, so textFlag
                // stays false when the text holds only markers.
                if (part.Length == 0)
                    continue;

                // The caret is moved to the end and the font set before the part is inserted, so
                // each part takes its own font without changing earlier text.
                rtb.SelectionStart = rtb.TextLength;
                rtb.SelectionLength = 0;
                rtb.SelectionFont = bold ? new Font(font, FontStyle.Bold) : font;
                rtb.SelectedText = part;
                textFlag = true;
            }
        }

        protected internal override object GetValue()
        {
            // Returns the visible text with the markers removed, so reading the value and writing
            // it back loses the bold runs.
            return RichTextBox.Text;
        }

        protected internal override void SetValue(object value)
        {
            bool textFlag;
            SetTextInternal(RichTextBox, value as string, false, out textFlag);
        }

        protected internal override void Clear()
        {
            RichTextBox.Clear();
        }
    }

    public class ECheckBox : EBaseCtrl
    {
        public ECheckBox(ETableLayout layout, string text)
            : base(layout, new CheckBox(), true)
        {
            CheckBox.Text = text ?? "";
            CheckBox.AutoSize = true;
            CheckBox.CheckedChanged += ValueChangedHandler;
        }

        public CheckBox CheckBox
        {
            get { return (CheckBox)control; }
        }

        public bool Checked
        {
            get { return CheckBox.Checked; }
            set { CheckBox.Checked = value; }
        }

        public override bool ReadOnly
        {
            // Read-only is shown as a disabled check box, since CheckBox has no ReadOnly of its
            // own.
            get { return !CheckBox.Enabled; }
            set
            {
                CheckBox.Enabled = !value;
                base.ReadOnly = value;
            }
        }

        protected internal override object GetValue()
        {
            return CheckBox.Checked;
        }

        protected internal override void SetValue(object value)
        {
            // Anything other than a boxed true, null included, unchecks the box.
            CheckBox.Checked = value is bool b && b;
        }

        protected internal override void Clear()
        {
            CheckBox.Checked = false;
        }
    }

    /// <summary>
    /// base of the controls that select one of several ESelectChoice; the value is the chosen id
    /// </summary>
    public abstract class ESelectCtrl : EBaseCtrl
    {
        protected ESelectChoice[] choices;

        protected ESelectCtrl(ETableLayout layout, Control ctrl, ESelectChoice[] choices)
            : base(layout, ctrl, true)
        {
            // A null array is replaced by ESelectChoice.Empty, so choices.Length is always safe to
            // read.
            this.choices = choices ?? ESelectChoice.Empty;
        }

        public ESelectChoice[] Choices
        {
            get { return choices; }
        }

        public abstract int SelectedIndex { get; set; }

        public object GetSelectedChoice()
        {
            int i = SelectedIndex;
            // Nothing selected (-1) or an index beyond the choices gives null.
            return i >= 0 && i < choices.Length ? choices[i].id : null;
        }

        /// <summary>
        /// selects the choice with this id (and writes it to the binding object)
        /// </summary>
        public void SetSelectedChoice(object id)
        {
            SetValue(id);
        }

        /// <summary>
        /// takes the choice just read from the binding object as the value before editing (the old-value buffer)
        /// </summary>
        public void UnbufferChoices()
        {
            // Takes the currently selected id, read through GetValue, as the value from before
            // editing.
            oldValue = GetValue();
        }

        protected internal override object GetValue()
        {
            return GetSelectedChoice();
        }

        protected internal override void SetValue(object value)
        {
            // Ids are compared with object.Equals, so a null id matches a null value; with
            // duplicate ids the first one wins, and an unknown id clears the selection.
            for (int i = 0; i < choices.Length; i++)
            {
                if (Equals(choices[i].id, value))
                {
                    SelectedIndex = i;
                    return;
                }
            }
            SelectedIndex = -1;
        }

        protected internal override void Clear()
        {
            SelectedIndex = -1;
        }
    }

    public class EComboBox : ESelectCtrl
    {
        public EComboBox(ETableLayout layout, ESelectChoice[] choices)
            : base(layout, new ComboBox(), choices)
        {
            ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The list is filled before the change event is subscribed, so filling it causes no
            // call to ValueChangedHandler.
            SetChoices(this.choices);
            ComboBox.SelectedIndexChanged += ValueChangedHandler;
        }

        public ComboBox ComboBox
        {
            get { return (ComboBox)control; }
        }

        public void SetChoices(ESelectChoice[] newChoices)
        {
            // The array and the items are replaced together, so SelectedIndex always points into
            // the current choices.
            choices = newChoices ?? ESelectChoice.Empty;
            ComboBox.Items.Clear();
            ComboBox.Items.AddRange(choices);
        }

        public override int SelectedIndex
        {
            get { return ComboBox.SelectedIndex; }
            set { ComboBox.SelectedIndex = value; }
        }

        public override bool ReadOnly
        {
            get { return !ComboBox.Enabled; }
            set
            {
                ComboBox.Enabled = !value;
                base.ReadOnly = value;
            }
        }
    }

    public class ERadioButtonGroup : ESelectCtrl
    {
        private readonly RadioButton[] buttons;

        public ERadioButtonGroup(ETableLayout layout, string title, ESelectChoice[] choices, bool horizontal)
            : base(layout, new FlowLayoutPanel(), choices)
        {
            FlowLayoutPanel flp = (FlowLayoutPanel)control;
            flp.AutoSize = true;
            flp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flp.FlowDirection = horizontal ? FlowDirection.LeftToRight : FlowDirection.TopDown;
            flp.WrapContents = false;

            if (!string.IsNullOrEmpty(title))
                flp.Controls.Add(new Label { Text = title, AutoSize = true });

            // The buttons are built once from the choices given at construction; unlike the combo
            // box, the group offers no way to replace them.
            buttons = new RadioButton[this.choices.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = new RadioButton { Text = this.choices[i].text, AutoSize = true };
                buttons[i].CheckedChanged += RadioButtonCheckedChanged;
                flp.Controls.Add(buttons[i]);
            }
        }

        private void RadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // Switching the selection raises CheckedChanged twice, once on the button being
            // unchecked and once on the button being checked; only the checked one is passed on,
            // so each switch is reported once.
            if (((RadioButton)sender).Checked)
                ValueChangedHandler(sender, e);
        }

        public RadioButton[] RadioButtons
        {
            get { return buttons; }
        }

        public override int SelectedIndex
        {
            // With no button checked, FindIndex returns -1.
            get { return Array.FindIndex(buttons, b => b.Checked); }
            set
            {
                // Every button is set explicitly, so -1 or an index out of range unchecks all of
                // them.
                for (int i = 0; i < buttons.Length; i++)
                    buttons[i].Checked = i == value;
            }
        }

        public override bool ReadOnly
        {
            // The first button stands for the whole group; an empty group never reports read-only.
            get { return buttons.Length > 0 && !buttons[0].Enabled; }
            set
            {
                foreach (RadioButton b in buttons)
                    b.Enabled = !value;
                base.ReadOnly = value;
            }
        }
    }

    /// <summary>
    /// box for a number (double) with EDecimalFormat
    /// </summary>
    public class EDecimalBox : EBaseCtrl
    {
        public EDecimalBox(ETableLayout layout, EDecimalFormat decimalFormat)
            : base(layout, new ENumericUpDown(), true)
        {
            // The format is set before the change event is subscribed, so applying it causes no
            // call to ValueChangedHandler.
            DecimalFormat = decimalFormat;
            ENumericUpDown.ValueChanged += ValueChangedHandler;
        }

        public ENumericUpDown ENumericUpDown
        {
            get { return (ENumericUpDown)control; }
        }

        public EDecimalFormat DecimalFormat
        {
            get { return ENumericUpDown.DecimalFormat; }
            set { ENumericUpDown.DecimalFormat = value; }
        }

        public double GetDouble()
        {
            return ENumericUpDown.ValueDouble;
        }

        public void SetDouble(double value)
        {
            ENumericUpDown.ValueDouble = value;
        }

        public void SetInt(int value)
        {
            // An int is stored as a double; there is no integer value of its own.
            SetDouble(value);
        }

        public override bool ReadOnly
        {
            get { return ENumericUpDown.ReadOnly; }
            set
            {
                ENumericUpDown.ReadOnly = value;
                base.ReadOnly = value;
            }
        }

        protected internal override object GetValue()
        {
            return GetDouble();
        }

        protected internal override void SetValue(object value)
        {
            // Conversion uses the invariant culture, so the string "1.5" gives 1.5 whatever the
            // user's locale; null gives 0, and a value that cannot be converted throws.
            SetDouble(Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }

        protected internal override void Clear()
        {
            // Clearing writes 0, because the box has no empty state.
            SetDouble(0);
        }
    }

    public class EDateTimePicker : EBaseCtrl
    {
        public EDateTimePicker(ETableLayout layout)
            : base(layout, new DateTimePicker(), true)
        {
            DateTimePicker.ValueChanged += ValueChangedHandler;
        }

        public DateTimePicker DateTimePicker
        {
            get { return (DateTimePicker)control; }
        }

        protected internal override object GetValue()
        {
            return DateTimePicker.Value;
        }

        protected internal override void SetValue(object value)
        {
            // Values that are not DateTime, or that lie outside the picker's range
            // (DateTime.MinValue, for instance), are ignored, so the picker keeps its previous
            // date.
            if (value is DateTime dt && dt >= DateTimePicker.MinimumDateTime && dt <= DateTimePicker.MaximumDateTime)
                DateTimePicker.Value = dt;
        }

        /// <summary>
        /// Clearing leaves the current date in place.
        /// </summary>
        protected internal override void Clear()
        {
        }
    }
}
