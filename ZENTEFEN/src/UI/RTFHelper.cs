using ZENTEFEN.Setting;
using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.UI
{
    /// <summary>
    /// some helper to create rich text
    /// </summary>
    public static class RTFHelper
    {
        /// <summary>
        /// Created on first use, then reused for every MakeRTF(text) call.
        /// </summary>
        static RichTextBox rtbForMakeRTF;  // do not move to RTFHelper before initialize rtb properties font, aligment

        static System.Drawing.Font rtbFont;

        public static bool RightAlign = false;

        /// <summary>
        /// set a font, usefull for Rtf creation (e.g. to store a font globally outside the current rtb)
        /// </summary>
        /// <param name="font"></param>
        public static void SetFont(System.Drawing.Font font)
        {
            rtbFont = font;
        }


        public static string MakeRTF(string text, RichTextBox rtb, System.Drawing.Font font, bool rightAlign)
        {
            // Alignment and font are set before the text is written, so the Rtf is built with
            // them.
            rtb.SelectionAlignment = rightAlign ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            // A null font falls back to ESettings.defFont.
            rtb.Font = (font == null) ? ESettings.defFont : font;
            bool textFlag;
            ERichLabel.SetTextInternal(rtb, text, false, out textFlag);
            return rtb.Rtf;
        }

        public static string MakeRTF(string text)
        {
            if (rtbForMakeRTF == null)
            {
                rtbForMakeRTF = new RichTextBox();
            }
            // Uses the values last given to SetFont and RightAlign.
            return MakeRTF(text, rtbForMakeRTF, rtbFont, RightAlign);
        }
    }
}
