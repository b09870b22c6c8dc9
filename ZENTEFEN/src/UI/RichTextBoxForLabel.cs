using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.UI
{
    /// <summary>
    /// richTextBox with properties for label use
    /// </summary>
    public class RichTextBoxForLabel : RichTextBox
    {
        public RichTextBoxForLabel()
            : base()
        {
            // Lets BackColor be Transparent, as a label's can be.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.SetStyle(ControlStyles.Selectable, false);  // not accessable via Tab key
        }

        protected override void OnEnabledChanged(System.EventArgs e)
        {
            // Enabled text is always black; disabled text uses the system gray.
            this.ForeColor = Enabled ? Color.Black : SystemColors.GrayText;
        }
    }
}
