/*
 * Draws a one-colour rectangle over the outer edge of a Fixed3D text box by painting into the
 * window device context after the base class has done its own non-client painting. Resizing or
 * setting BorderColor forces a frame repaint so the rectangle is drawn again.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZENTEFEN.UI
{
    public class BorderTextBox : TextBox
    {
        private const int WM_NCPAINT = 0x85;                           // WM_NCPAINT message
        private const uint RDW_INVALIDATE = 0x0001;
        private const uint RDW_IUPDATENOW = 0x0100;
        private const uint RDW_FRAME = 0x0400;

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);          // for GDI use

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);   // for GDI use

        [DllImport("user32.dll")]
        private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprc, IntPtr hrgn, uint flags);

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so the system border is painted, and the coloured
            // rectangle then covers it.
            base.WndProc(ref m);

            // Trap WM_NCPAINT
            if (m.Msg == WM_NCPAINT &&
                this.BorderColor != Color.Transparent &&
                this.BorderStyle == BorderStyle.Fixed3D)
            {
                // The window DC covers the border area too; the rectangle is one pixel inside
                // Width and Height so its right and bottom edges stay visible, e.g. 0,0 to 99,19
                // on a 100 by 20 box.
                IntPtr hDC = GetWindowDC(this.Handle);
                using (Graphics g = Graphics.FromHdcInternal(hDC))
                {
                    using (Pen p = new Pen(this.BorderColor))
                    {
                        g.DrawRectangle(p, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
                    }
                }
                ReleaseDC(this.Handle, hDC);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // to make colored outside
            RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_IUPDATENOW | RDW_FRAME);
        }

        /// <summary>
        /// Transparent is the default and means no custom border is drawn at all.
        /// </summary>
        private Color borderColor = Color.Transparent;

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                // RDW_FRAME with invalidate and immediate update makes the new colour appear at
                // once instead of at the next repaint.
                RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, RDW_INVALIDATE | RDW_IUPDATENOW | RDW_FRAME);
            }
        }
    }
}
