using System;
using System.Windows.Forms;

namespace ZENTEFEN.Controls
{
    /// <summary>
    /// text box for text with markup (&lt;b&gt;, &lt;sup&gt; ...) and a preview button showing the formatted text
    /// </summary>
    public class ButtonTextBox : UserControl
    {
        private readonly TextBox textBox;
        private readonly RichTextBox richTextBox;
        private readonly Button buttonPreview;
        private bool readOnly;

        public ButtonTextBox()
        {
            textBox = new TextBox { Dock = DockStyle.Fill, Multiline = true };
            richTextBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, Visible = false };
            buttonPreview = new Button { Dock = DockStyle.Right, Width = 30, Text = "..." };
            // Each click toggles between the edit box and the preview.
            buttonPreview.Click += (s, e) => ShowPreview(!richTextBox.Visible);
            // The button is added last, so it docks first on the right. Only one of the two boxes
            // is visible in the rest of the space.
            Controls.Add(textBox);
            Controls.Add(richTextBox);
            Controls.Add(buttonPreview);
            // The control starts at the height the text box prefers.
            Height = textBox.PreferredHeight;
        }

        public TextBox TextBox
        {
            get { return textBox; }
        }

        public RichTextBox RichTextBox
        {
            get { return richTextBox; }
        }

        public Button ButtonPreview
        {
            get { return buttonPreview; }
        }

        /// <summary>
        /// a read only box shows the formatted text only
        /// </summary>
        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                textBox.ReadOnly = value;
                buttonPreview.Visible = !value;
                // Read only forces the preview and hides the button, so the edit box cannot be
                // reached. The preview shows whatever RichTextBox holds; nothing here copies the
                // text into it.
                ShowPreview(value);
            }
        }

        private void ShowPreview(bool preview)
        {
            richTextBox.Visible = preview;
            textBox.Visible = !preview;
        }
    }
}
