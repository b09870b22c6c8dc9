/*
 * Holds two input controls. One text box turns simple inline tags (bold, italic, superscript,
 * subscript, list items) in its plain text into formatted content in a companion RichTextBox. One
 * numeric spinner takes its range, step, decimal places and displayed text from an EDecimalFormat.
 * The rich text is built by scanning the plain text once. Each tag changes the current style
 * state, pending text is inserted before each change, and the new selection formatting is then set
 * so that the next inserted text picks it up.
 */
using ZENTEFEN.Setting;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZENTEFEN.UI
{
    public class EButtonTextBox : ETextBox
    {
        public EButtonTextBox(ETableLayout layout)
            : base(layout, new ZENTEFEN.Controls.ButtonTextBox())
        {
            // Plain edits rebuild the rich view only while the box is read-only; in edit mode the
            // rich view is refreshed from the preview button instead.
            TextBox.TextChanged += (sender, e) =>
            {
                if (ReadOnly)
                {
                    MakeRichText();
                }
            };
            ButtonTextBox.ButtonPreview.Click += (sender, e) =>
            {
                MakeRichText();  // fill RichText when preview button pressed
            };
        }

        public ZENTEFEN.Controls.ButtonTextBox ButtonTextBox
        {
            get
            {
                // The constructor passes a ButtonTextBox as the control, so this cast matches for
                // instances built here.
                return Control as ZENTEFEN.Controls.ButtonTextBox;
            }
        }

        /// <summary>
        /// Any use of the TextBox property resolves to the plain text box inside the ButtonTextBox.
        /// </summary>
        public override System.Windows.Forms.TextBox TextBox { get => ButtonTextBox.TextBox; }

        protected internal override object GetValue()
        {
            return Text;
        }

        protected internal override void SetValue(object obj)
        {
            // A null value leaves the current text unchanged rather than clearing it.
            if (obj != null)
            {
                Text = (string)obj;
            }
        }

        protected internal override void Clear()
        {
            Text = "";
        }

        public override bool ReadOnly
        {
            get
            {
                return ButtonTextBox.ReadOnly;
            }
            set
            {
                ButtonTextBox.ReadOnly = value;
            }
        }

        /// <summary>
        /// Fonts are shared by all instances and kept for later calls, so repeated rebuilds reuse
        /// the same Font objects.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, System.Drawing.Font> fontDict = new System.Collections.Generic.Dictionary<string, System.Drawing.Font>();
        Font GetFont(System.Drawing.FontStyle style, bool small)
        {
            var rtb = this.ButtonTextBox.RichTextBox;
            var fontFamily = rtb.Font.FontFamily;
            double sizeInPoints = rtb.Font.SizeInPoints;
            // Super- and subscript text is drawn at 80 percent, e.g. a 10 point font gives 8.0
            // points.
            if (small)
            {
                sizeInPoints *= 0.8;
            }
            // The key combines the style flags, the size rounded to one decimal and the family, so
            // each distinct combination creates one Font.
            string key = string.Format("{0};{1:N1};{2}", (int)style, sizeInPoints, fontFamily);
            if (!fontDict.ContainsKey(key)) fontDict.Add(key, new System.Drawing.Font(fontFamily, (float)sizeInPoints, style));
            return fontDict[key];
        }

        /// <summary>
        /// The state is passed by ref to the static helpers, so they share the same token list,
        /// target box and log without copying.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        struct RichTextState
        {
            public System.Collections.Generic.List<string> possibleTokens;
            public System.Windows.Forms.RichTextBox richTextBox;
            public System.Text.StringBuilder sbLog;
        }

        void MakeRichText()
        {
            RichTextState state;
            state.richTextBox = this.ButtonTextBox.RichTextBox;
            TextBox tb = this.TextBox;
            // The rich box is emptied first; every later insertion goes in at the caret through
            // SelectedText using the current selection formatting.
            state.richTextBox.Text = "";
            bool superScript = false;
            bool subScript = false;
            string st = tb.Text;
            FontStyle fs = FontStyle.Regular;
            bool small = false;
            state.sbLog = new System.Text.StringBuilder();
            state.richTextBox.SelectionFont = GetFont(fs, small);
            state.sbLog.AppendLine("SelectionFont = " + GetFont(fs, small));
            state.possibleTokens = new System.Collections.Generic.List<string> { "<b>", "</b>", "<i>", "</i>", "<sup>", "</sup>", "<sub>", "</sub>", "<ul>", "</ul>", "<li>", "</li>" };
            string currentText = "";
            bool atLineStart = true;
            // Each pass consumes either one whole tag or one plain character. A line break counts
            // as one plain unit. E.g. "a<b>b</b>" inserts "a" regular, then sets bold, then
            // inserts "b" bold, then sets regular again.
            while (st.Length > 0)
            {
                string token;
                if (GetToken(st, out token, ref state))
                {
                    bool drawToken = true;
                    switch (token)
                    {
                        case "<b>":
                            fs |= FontStyle.Bold;
                            break;
                        case "</b>":
                            fs &= ~FontStyle.Bold;
                            break;
                        case "<i>":
                            fs |= FontStyle.Italic;
                            break;
                        case "</i>":
                            fs &= ~FontStyle.Italic;
                            break;
                        case "<sup>":
                            small = true;
                            superScript = true;
                            subScript = false;
                            break;
                        case "</sup>":
                            small = false;
                            superScript = false;
                            subScript = false;
                            break;
                        case "<sub>":
                            small = true;
                            superScript = false;
                            subScript = true;
                            break;
                        case "</sub>":
                            small = false;
                            superScript = false;
                            subScript = false;
                            break;
                        case "<ul>":
                            break;
                        case "</ul>":
                            break;
                        case "<li>":
                            // Text gathered before the item is inserted without a bullet, and
                            // bullets start with the item's own text.
                            currentText = FlushText(currentText, ref state);
                            state.richTextBox.SelectionBullet = true;
                            state.sbLog.AppendLine("SelectionBullet = true");
                            break;
                        case "</li>":
                            currentText = FlushText(currentText, ref state);
                            // A line break is only added when the item text did not already end
                            // with one, so items do not get blank lines between them.
                            if (!atLineStart)
                            {
                                state.richTextBox.SelectedText = Environment.NewLine;
                                state.sbLog.AppendLine("SelectedText = (NewLine)");
                            }
                            state.richTextBox.SelectionBullet = false;
                            state.sbLog.AppendLine("SelectionBullet = false");
                            break;
                    }
                    if (drawToken)
                    {
                        // Pending text is always inserted before the new font and offset are
                        // applied, so it keeps the formatting that was active while it was
                        // gathered.
                        currentText = FlushText(currentText, ref state);
                    }
                    // The tag itself is removed from the input and never shown.
                    st = st.Substring(token.Length);
                    state.richTextBox.SelectionFont = GetFont(fs, small);
     
                    state.sbLog.AppendLine("SelectionFont = " + GetFont(fs, small));

                    // Superscript raises the text 4 pixels, subscript lowers it 4, and anything
                    // else uses the baseline.
                    state.richTextBox.SelectionCharOffset = (superScript) ? 4 : ((subScript) ? -4 : 0);
                    state.sbLog.AppendLine("SelectionCharOffset = " + ((superScript) ? 4 : ((subScript) ? -4 : 0)));
                }
                else
                {
                    int delta = 1;
                    // The whole line-break sequence is consumed at once, so a two-character break
                    // is never split across passes.
                    if (st.StartsWith(Environment.NewLine))
                    {
                        atLineStart = true;
                        delta = Environment.NewLine.Length;
                    }
                    else
                    {
                        atLineStart = false;
                    }

                    currentText += st.Substring(0, delta);
                    st = st.Substring(delta);
                }

            }
            // Text after the last tag is inserted with the formatting still in effect.
            FlushText(currentText, ref state);
        }


        // get next token
        private static bool GetToken(string st, out string token, ref RichTextState state)
        {
            // The first tag in list order that prefixes the input wins; an empty input or any
            // other text returns false with an empty token.
            foreach (string possibleToken in state.possibleTokens)
            {
                if (!String.IsNullOrEmpty(st) && st.StartsWith(possibleToken))
                {
                    token = possibleToken;
                    return true;
                }
            }
            token = "";
            return false;
        }

        private static string FlushText(string currentText, ref RichTextState state)
        {
            // Inserting an empty string changes nothing, so flushing twice in a row is harmless;
            // the empty return lets the caller reset its buffer.
            state.richTextBox.SelectedText = currentText;
            state.sbLog.AppendLine("SelectedText = " + currentText.Replace(Environment.NewLine, "(NewLine)"));
            return "";
        }

        protected override void SetModifyHandler()
        {
            base.SetModifyHandler();
        }
    }

    public class NumericUpDownExt : NumericUpDown
    {
        internal EDecimalFormat decimalFormat;

        /// <summary>
        /// Range, step and decimal places are copied once, so later changes to the format object do
        /// not update them.
        /// </summary>
        public NumericUpDownExt(EDecimalFormat decimalFormat)
        {
            this.decimalFormat = decimalFormat;
            Minimum = (decimal)decimalFormat.minValue;
            Maximum = (decimal)decimalFormat.maxValue;
            Increment = (decimal)decimalFormat.increment;
            DecimalPlaces = decimalFormat.digits;
        }

        protected override void UpdateEditText()
        {
            // The format decides the shown text; without one, the plain decimal string is shown.
            this.Text = (decimalFormat == null) ? Value.ToString() : decimalFormat.Format(Value);
        }

        public static string MakeDisplayText(string text, EDecimalFormat decimalFormat)
        {
            // Formats an arbitrary string the same way the spinner would, or returns it unchanged
            // when no format is given.
            return (decimalFormat == null) ? text : decimalFormat.Format(text);
        }
    }
}
