/*
 * Carries paint arguments with a floating-point clip rectangle and wraps a Windows Forms
 * PaintEventArgs for its Graphics. DoPaint lets callers such as PIText run layout without drawing.
 */
using System.Drawing;

namespace ZENTEFEN.Reporting
{
    public class PaintEventArgsF : System.EventArgs
    {
        System.Windows.Forms.PaintEventArgs paintEventArgs;
        RectangleF clipRectF;
        bool doPaint = true;

	    public PaintEventArgsF(Graphics graphics, RectangleF clipRect, bool scaleRectangle)
        {
            // The wrapped arguments only supply Graphics; the clip is kept as the float rectangle
            // below.
            this.paintEventArgs = new System.Windows.Forms.PaintEventArgs( graphics, Rectangle.Empty );
            // Elements[0] is the transform's horizontal scale factor, and only Left and Width are
            // divided by it. A scale of 2 turns Left 100 and Width 400 into 50 and 200, while Top
            // and Height stay unchanged.
            float scale = scaleRectangle ? 1f / graphics.Transform.Elements[ 0 ] : 1f;
            this.clipRectF = new RectangleF( clipRect.Left * scale, clipRect.Top, clipRect.Width * scale, clipRect.Height );
        }

        public PaintEventArgsF(Graphics graphics, RectangleF clipRect)
            : this( graphics, clipRect, true )
        {
        }

        public PaintEventArgsF(System.Windows.Forms.PaintEventArgs pea)
        {
            this.paintEventArgs = pea;
            this.clipRectF = new RectangleF( pea.ClipRectangle.X, pea.ClipRectangle.Y, pea.ClipRectangle.Width, pea.ClipRectangle.Height );
        }

        public Graphics Graphics
        {
            get
            {
                if( paintEventArgs == null )
                    return null;
                return paintEventArgs.Graphics;
            }
        }
        public RectangleF ClipRectangle
        {
            get
            {
                return clipRectF;
            }
        }

        public bool DoPaint
        {
            get
            {
                return doPaint;
            }
            set
            {
                doPaint = value;
            }
        }
    }
}
