using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZENTEFEN.Reporting
{
    // moved out of File.cs unchanged: TableField needs it, File.cs waits for the EForm toolkit
    public class RichTextBoxPrintCtrl : RichTextBox
    {
        //Conversion factor from millimetres to the unit used by Win32 API calls (twips 1/1440 inch)
        private const double anInch = 56.69291338582678;

        //Struct use to represent the size of a rectangle
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            /// <summary>
            /// The field order must match the Win32 RECT layout, because StructureToPtr copies the
            /// fields sequentially.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        //Struct use to represent a range of characters
        [StructLayout(LayoutKind.Sequential)]
        private struct CHARRANGE
        {
            public int cpMin; //First character of range (0 for start of doc)
            public int cpMax; //Last character of range (-1 for end of doc)
        }

        //Struct used by EM_FORMATRANGE to describe the formatting rectangle
        [StructLayout(LayoutKind.Sequential)]
        private struct FORMATRANGE
        {
            /// <summary>
            /// The field order and types must match the Win32 FORMATRANGE layout that the control
            /// reads from the copied block.
            /// </summary>
            public IntPtr hdc; //Actual HDC to render to
            public IntPtr hdcTarget; //Target HDC used to determine text formatting
            public RECT rc; //Area of the page to render to (in twips)
            public RECT rcPage; //Complete size of the page (in twips)
            public CHARRANGE chrg; //Range of text to format/render
        }

        private const int WM_USER = 0x0400;
        /// <summary>
        /// 0x0400 + 57 = 0x0439.
        /// </summary>
        private const int EM_FORMATRANGE = WM_USER + 57;

        /// <summary>
        /// SendMessage is synchronous, so the control has finished reading the FORMATRANGE block
        /// when the call returns. That is why the block can be freed right after it.
        /// </summary>
        [DllImport("USER32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        //Render the contents of the RichTextBox for printing
        //	Return the last character printed + 1 (printing start from this point for next page)
        public int Print(int charFrom, int charTo, Graphics Graphics, Rectangle PageBounds, Rectangle MarginBounds)
        {
            // Each bound is multiplied by anInch (1440 / 25.4 = 56.69…, the twips in one
            // millimetre) and truncated toward zero, so 10 becomes 566.
            RECT rect;
            //Calculate area to render and print
                rect.Top = (int)(MarginBounds.Top * anInch);
                rect.Bottom = (int)(MarginBounds.Bottom * anInch);
                rect.Left = (int)(MarginBounds.Left * anInch);
                rect.Right = (int)(MarginBounds.Right * anInch);

            RECT rectPage;
            //Calculate area of page
                rectPage.Top = (int)(PageBounds.Top * anInch);
                rectPage.Bottom = (int)(PageBounds.Bottom * anInch);
                rectPage.Left = (int)(PageBounds.Left * anInch);
                rectPage.Right = (int)(PageBounds.Right * anInch);

            // GetHdc locks the Graphics, so no GDI+ drawing may happen on it until ReleaseHdc. The
            // same hdc is both render and measuring target, so line breaks match the device drawn
            // on.
            IntPtr hdc = Graphics.GetHdc();

            FORMATRANGE fmtRange = new FORMATRANGE
                                       {
                                           chrg = {cpMax = charTo, cpMin = charFrom},
                                           hdc = hdc,
                                           hdcTarget = hdc,
                                           rc = rect,
                                           rcPage = rectPage
                                       };

            IntPtr res = IntPtr.Zero;
            IntPtr wparam = IntPtr.Zero;
            IntPtr lparam = IntPtr.Zero;
            // A nonzero wParam renders the text; zero would only measure how much fits.
            wparam = new IntPtr(1);

            //Allocate memory for the FORMATRANGE struct and
            //copy the contents of our struct to this memory
            lparam = Marshal.AllocCoTaskMem(Marshal.SizeOf(fmtRange));
            // fDeleteOld is false because the newly allocated block holds no earlier structure to
            // release.
            Marshal.StructureToPtr(fmtRange, lparam, false);

            //Send the rendered data for printing 
            res = SendMessage(Handle, EM_FORMATRANGE, wparam, lparam);

            //Free the block of memory allocated
            Marshal.FreeCoTaskMem(lparam);

            //Release the device context handle obtained by a previous call
            Graphics.ReleaseHdc(hdc);

            //Return last + 1 character printer
            return res.ToInt32();
        }
    }
}
