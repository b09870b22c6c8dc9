/*
 * Draws a string rotated by angle degrees about the centre of the paint clip rectangle, as
 * user-drawn report content. Text containing '|' is rendered through PTF and other text through
 * Graphics.DrawString. Each callback moves the origin to the clip centre, rotates, lays out a box
 * centred on the new origin, draws, and then resets the transform.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZENTEFEN.Reporting;

#pragma warning disable 1591

namespace ZENTEFEN.Reporting
{
	[Serializable]
	public class RpContentRotatedText : RpContentUserdraw
	{
		public RpContentText text;
		public RpBaseStyle style;
		
		/// <summary>
		/// PTF mode is chosen from the text itself, so "a|b" goes through PTF and "Total" is drawn
		/// as plain text.
		/// </summary>
		public  RpContentRotatedText(string text, RpBaseStyle style, double width, double height) : 
			this(text, text.Contains("|"), width, height, style)
		{
		}
		
		public RpContentRotatedText(string text, RpBaseStyle style, double width, double height, bool useAlternateDrawingFunction) : 
			this(text, text.Contains("|"), width, height, style)
		{
			if (useAlternateDrawingFunction)
			{
				// This replaces the Draw callback set by the chained constructor, so Draw2 is used
				// instead.
				base.UserdrawFunction = Draw2;
			}
		}

		
		/// <summary>
		/// The angle is in degrees for RotateTransform, and the default of -90 makes the text read
		/// from bottom to top.
		/// </summary>
		public float angle = -90;
		
		
		public RpContentRotatedText(string text, bool isPTF, double width, double height, RpBaseStyle style) : 
			base(null, width, height)
		{
			this.text = new RpContentText(text, isPTF);
			base.UserdrawFunction = Draw;
			this.style = style;
		}

		public UserdrawFunction UserdrawFunction
		{
			get
			{
				return base.UserdrawFunction;
			}
		}
		
		private void Draw(PaintEventArgs e)
		{
			PointF ptCenter = new PointF(e.ClipRectangle.Left + e.ClipRectangle.Width/2,e.ClipRectangle.Top + e.ClipRectangle.Height/2);
			// Both transforms are prepended, so points are rotated first and then moved to the
			// clip centre.
			e.Graphics.TranslateTransform(ptCenter.X, ptCenter.Y, MatrixOrder.Prepend);
			e.Graphics.RotateTransform(angle, MatrixOrder.Prepend);
			
			StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;
			
			RectangleF clip = new RectangleF(-e.ClipRectangle.Width/2, -e.ClipRectangle.Height/2 , e.ClipRectangle.Width, e.ClipRectangle.Height);

			if(text.IsPTF)
			{
				PTF ptf = PTF.FromString(text.Text,style);
				ptf.DrawPTF(new PaintEventArgsF(e.Graphics, clip, false), e.ClipRectangle.Width, sf);
			}
			else
			{
				using (Brush fgBrush = new SolidBrush(style.ForegroundColor))
				{
					e.Graphics.DrawString(text.Text, RpFont.GetSystemFont(style), fgBrush, clip, sf);
				}
			}
			// This sets the transform back to identity, which also drops any transform the
			// Graphics had before the call.
			e.Graphics.ResetTransform();
		}
		
		private void Draw2(PaintEventArgs e)
		{
			PointF ptCenter = new PointF(e.ClipRectangle.Left + e.ClipRectangle.Width/2,e.ClipRectangle.Top + e.ClipRectangle.Height/2);
			e.Graphics.TranslateTransform(ptCenter.X, ptCenter.Y, MatrixOrder.Prepend);
			e.Graphics.RotateTransform(angle, MatrixOrder.Prepend);
			
			StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;
			// These assignments override the centred alignment set just above, so Draw2 starts the
			// text at the near edge.
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Center;
			
			RectangleF clip = new RectangleF(-e.ClipRectangle.Width/2, -e.ClipRectangle.Height/2 , e.ClipRectangle.Width, e.ClipRectangle.Height); 
			// Width and height are swapped so that, under the default -90 rotation, the box lies
			// along the clip's height; for example, a 20×100 clip becomes a 100×20 box starting at
			// (-50,-10).
			clip = new RectangleF(-e.ClipRectangle.Height/2, -e.ClipRectangle.Width/2 , e.ClipRectangle.Height, e.ClipRectangle.Width); 

			if(text.IsPTF)
			{
				PTF ptf = PTF.FromString(text.Text,style);
				ptf.DrawPTF(new PaintEventArgsF(e.Graphics, clip, false), clip.Width, sf);
			}
			else
			{
				using (Brush fgBrush = new SolidBrush(style.ForegroundColor))
				{
					e.Graphics.DrawString(text.Text, RpFont.GetSystemFont(style), fgBrush, clip, sf);
				}
			}
			e.Graphics.ResetTransform();
		}
	}
}
