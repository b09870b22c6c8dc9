/*
 * Represents one cell of a PITable: what it shows, and how it is aligned, padded, sized, bordered
 * and coloured. The content can be text, an image, a colour bar, PTF, RTF or a user draw callback,
 * chosen by content and value. Paint shrinks the given clip rectangle by the padding and turns
 * alignment into vertical and horizontal flags. It then branches on content, drawing only when
 * value has the type that branch expects. PaintBorder and PaintBackground work on the unpadded
 * clip rectangle, so borders and background reach the cell edges while content stays inside the
 * padding.
 */
using System;
using System.Drawing;

namespace ZENTEFEN.Reporting
{
    public class TableField
    {
        public TableField()
        {
        }

        public TableField( PITable table )
            : this()
        {
            this.table = table;
        }

        /// <summary>
        /// Sets up a text cell. table stays null here, and text painting reads table.variables, so
        /// table must be assigned before Paint.
        /// </summary>
        public TableField(string text, int column, int row, Font font)
            : this()
        {
            this.content = TableFieldContent.Text;
            this.value = text;
            this.column = column;
            this.row = row;
            this.font = font;
        }

        public PITable table;
        public object value;
        /// <summary>
        /// Callback used only when content is UserDraw.
        /// </summary>
        public dlgPaint paint;
        public TableFieldContent content;
        public int column;
        public int row;
        public Font font;

        /// <summary>
        /// Takes any of the nine ContentAlignment values, which Paint reads as one row flag and one
        /// column flag.
        /// </summary>
        public ContentAlignment alignment = ContentAlignment.MiddleCenter;

        public bool borderTop = true;
        public bool borderBottom = true;
        public bool borderLeft = true;
        public bool borderRight = true;
        public bool noAutoSize;

        /// <summary>
        /// Defaults to 0.762 on every side. The headline, image and text tables replace it with
        /// zero.
        /// </summary>
        public RpPadding padding = new RpPadding( 0.762f );
        /// <summary>
        /// Each has-flag decides whether the matching fixed size is used. Without it, the content
        /// fills the padded cell.
        /// </summary>
        public float height;
        public bool hasHeight;
        public float width;
        public bool hasWidth;
        public bool keepAspectRatio;

        RichTextBoxPrintCtrl rtb;

        public Color TextColor = Color.Black;

        /// <summary>
        /// Used only for clipped user drawing, to scale the shift of the origin.
        /// </summary>
        public double userDrawScaleX;
        public double userDrawScaleY;
        public bool isClipped;
        public double clipLeft;
        public double clipTop;
        public double clipWidth;
        public double clipHeight;

        public Color BackgroundColor = Color.Empty;
        /// <summary>
        /// When true, the background covers the whole cell. When false, MarginColor fills the cell
        /// and the background fills only the padded inner area.
        /// </summary>
        public bool useBackgroundColorForMargin = true;
        public Color MarginColor = Color.Empty;

        /// <summary>
        /// A border side is drawn only when its flag is set and its pen is not null.
        /// </summary>
        public Pen borderPenLeft;
        public Pen borderPenTop;
        public Pen borderPenRight;
        public Pen borderPenBottom;

        public void SetBorder(bool border)
        {
            borderTop = borderBottom = borderLeft = borderRight = border;
        }

        /// <summary>
        /// Creates the rich text control on first use and keeps it for later RTF painting.
        /// </summary>
        RichTextBoxPrintCtrl Rtb
        {
            get
            {
                if( rtb == null )
                {
                    rtb = new RichTextBoxPrintCtrl();
                }
                return rtb;
            }
        }

        public float GetHeight( PaintEventArgsF e )
        {
            return 0;
        }

        public void Paint( PaintEventArgsF e )
        {
            RectangleF clientRect = e.ClipRectangle;

            // Inflating by minus half of each total trims both sides equally. Offset then shifts
            // the area so the left and top insets equal padding.Left and padding.Top. Example:
            // with left 2 and right 6 on x 0, width 100, Inflate gives x 4, width 92, and the
            // offset of −2 gives x 2 with the right edge at 94.
            clientRect.Inflate( -padding.Horizontal / 2f, -padding.Vertical / 2f );
            clientRect.Offset( padding.Left - padding.Horizontal / 2f, padding.Top - padding.Vertical / 2f );

            // ContentAlignment values are distinct bits, so OR-ed masks test for the top row,
            // bottom row, left column and right column. When neither flag of a pair holds, the
            // content is centred on that axis. MiddleRight, for example, sets only hor1.
            ContentAlignment verAlign = ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight;
            ContentAlignment horAlign = ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft;
            bool ver0 = ( alignment & verAlign ) != 0;
            bool ver1 = ( alignment & ( ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight ) ) != 0;
            bool hor0 = ( alignment & horAlign ) != 0;
            bool hor1 = ( alignment & ( ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight ) ) != 0;

            if( content == TableFieldContent.UserDraw && paint != null )
            {
                // Width and height are either fixed or fill the cell. dw and dh are the leftover
                // space used for alignment.
                float w = hasWidth ? width : clientRect.Width;
                float h = hasHeight ? height : clientRect.Height;
                float dw = clientRect.Width - w;
                float dh = clientRect.Height - h;

                float x;
                float y;

                if( ver0 )
                {
                    y = clientRect.Top;
                }
                else if( ver1 )
                {
                    y = clientRect.Top + dh;
                }
                else
                {
                    y = clientRect.Top + dh / 2f;
                }

                if( hor0 )
                {
                    x = clientRect.Left;
                }
                else if( hor1 )
                {
                    x = clientRect.Left + dw;
                }
                else
                {
                    x = clientRect.Left + dw / 2f;
                }

                // Clipped drawing limits output to the target rectangle and moves the origin by
                // the scaled offset from clipLeft and clipTop. The callback then draws at 0, 0.
                // Afterwards the exact shift is undone and the previous clip restored, so later
                // drawing is unaffected.
                if( isClipped )
                {
                    Region oldClip = e.Graphics.Clip;
                    e.Graphics.Clip = new Region( clientRect );
                    e.Graphics.Clip = new Region( new RectangleF( x, y, w, h ) );
                    e.Graphics.TranslateTransform( ( float )( ( x - clipLeft ) * userDrawScaleX ), ( float )( ( y - clipTop ) * userDrawScaleY ) );
                    paint( new PaintEventArgsF( e.Graphics, new RectangleF( 0, 0, w, h ) ) );
                    e.Graphics.TranslateTransform( ( float )( -( x - clipLeft ) * userDrawScaleX ), ( float )( -( y - clipTop ) * userDrawScaleY ) );
                    e.Graphics.Clip = oldClip;
                }
                else
                {
                    // Unclipped, the callback receives the aligned rectangle with no shift of the
                    // origin.
                    paint( new PaintEventArgsF( e.Graphics, new RectangleF( x, y, w, h ) ) );
                }
            }
            else if( content == TableFieldContent.Image )
            {
                Image image = value as Image;
                // A missing size follows from the given one through the aspect ratio: height 30
                // with a 400 × 300 image gives width 40. With neither size set, the image is
                // stretched to the padded cell. The positive-size checks avoid division by zero.
                float w = hasWidth ? width : keepAspectRatio && hasHeight && image != null && image.Height > 0 ? height * ( float )( double )image.Width / ( float )( double )image.Height : clientRect.Width;
                float h = hasHeight ? height : keepAspectRatio && hasWidth && image != null && image.Width > 0 ? width * ( float )( double )image.Height / ( float )( double )image.Width : clientRect.Height;

                float dw = clientRect.Width - w;
                float dh = clientRect.Height - h;

                float y;

                if( ver0 )
                {
                    y = clientRect.Top;
                }
                else if( ver1 )
                {
                    y = clientRect.Top + dh;
                }
                else
                {
                    y = clientRect.Top + dh / 2f;
                }

                float x;

                if( hor0 )
                {
                    x = clientRect.Left;
                }
                else if( hor1 )
                {
                    x = clientRect.Left + dw;
                }
                else
                {
                    x = clientRect.Left + dw / 2f;
                }

                // A null value draws nothing.
                if( image != null )
                    e.Graphics.DrawImage( image, new RectangleF( x, y, w, h ) );
            }
            else if( content == TableFieldContent.Text && value is string )
            {
                StringFormat format = new StringFormat();
                format = StringFormat.GenericTypographic.Clone() as StringFormat;
                // Each axis starts centred and becomes Near or Far when the top/left or
                // bottom/right flag holds.
                format.LineAlignment = StringAlignment.Center;

                if( ver0 )
                {
                    format.LineAlignment = StringAlignment.Near;
                }
                else if( ver1 )
                {
                    format.LineAlignment = StringAlignment.Far;
                }
                format.Alignment = StringAlignment.Center;

                if( hor0 )
                {
                    format.Alignment = StringAlignment.Near;
                }
                else if( hor1 )
                {
                    format.Alignment = StringAlignment.Far;
                }

                // Each variable key found in the text is replaced by its value, one key after
                // another. A later key can therefore also match text inserted by an earlier
                // replacement.
                String text = value.ToString();
                if( table.variables != null )
                    foreach( String key in table.variables.Keys )
                    {
                        text = text.Replace( key, ( String )table.variables[ key ] );
                    }

                using( Brush brush = new SolidBrush( TextColor ) )
                    e.Graphics.DrawString( text, font, brush, clientRect, format );
            }
            else if( content == TableFieldContent.ColorBar && value is ColorBar )
            {
                ColorBar colorBar = value as ColorBar;

                StringFormat format = new StringFormat();
                format = StringFormat.GenericTypographic.Clone() as StringFormat;
                format.LineAlignment = StringAlignment.Center;

                if( ver0 )
                {
                    format.LineAlignment = StringAlignment.Near;
                }
                else if( ver1 )
                {
                    format.LineAlignment = StringAlignment.Far;
                }
                format.Alignment = StringAlignment.Center;

                if( hor0 )
                {
                    format.Alignment = StringAlignment.Near;
                }
                else if( hor1 )
                {
                    format.Alignment = StringAlignment.Far;
                }

                RectangleF barRect;
                RectangleF textRect;
                // BarWidth throws unless it was calculated or set first. A bar growing to the
                // right starts at the left edge, with the label left-aligned textBarDistance after
                // it. Otherwise the bar ends at the right edge and the label, right-aligned, fills
                // the rest. A client height of 20 with relativeBarHeight 0.75 gives a bar 15 high,
                // starting 2.5 below the top.
                if( colorBar.GrowsToRight )
                {
                    barRect = new RectangleF( clientRect.Left, clientRect.Top + clientRect.Height * ( 1f - colorBar.relativeBarHeight ) / 2, colorBar.BarWidth, clientRect.Height * colorBar.relativeBarHeight );
                    textRect = new RectangleF( barRect.Right + colorBar.textBarDistance, clientRect.Top, clientRect.Width - barRect.Width, clientRect.Height );
                    format.Alignment = StringAlignment.Near;
                }
                else
                {
                    barRect = new RectangleF( clientRect.Right - colorBar.BarWidth, clientRect.Top + clientRect.Height * ( 1f - colorBar.relativeBarHeight ) / 2, colorBar.BarWidth, clientRect.Height * colorBar.relativeBarHeight );
                    textRect = new RectangleF( clientRect.Left, clientRect.Top, clientRect.Width - barRect.Width-colorBar.textBarDistance, clientRect.Height );
                    format.Alignment = StringAlignment.Far;
                }

                using( Brush barBrush = new SolidBrush( colorBar.Color ) )
                    e.Graphics.FillRectangle( barBrush, barRect.Left, barRect.Top, barRect.Width, barRect.Height );
                // Color.Empty turns the outline off; the default is black.
                if( colorBar.borderColor != Color.Empty )
                {
                    using( Pen barPen = new Pen( colorBar.borderColor, colorBar.borderWidth ) )
                        e.Graphics.DrawRectangle( barPen, barRect.Left, barRect.Top, barRect.Width, barRect.Height );
                }

                using( Brush brush = new SolidBrush( TextColor ) )
                    e.Graphics.DrawString( colorBar.LabelText, font, brush, textRect, format );
            }
            else if( content == TableFieldContent.PTF && value is PTF )
            {
                PTF ptf = value as PTF;

                StringFormat format = new StringFormat();
                format = StringFormat.GenericTypographic.Clone() as StringFormat;
                format.LineAlignment = StringAlignment.Center;

                if( ver0 )
                {
                    format.LineAlignment = StringAlignment.Near;
                }
                else if( ver1 )
                {
                    format.LineAlignment = StringAlignment.Far;
                }
                format.Alignment = StringAlignment.Center;

                if( hor0 )
                {
                    format.Alignment = StringAlignment.Near;
                }
                else if( hor1 )
                {
                    format.Alignment = StringAlignment.Far;
                }
                RectangleF textRect = clientRect;

                // Near keeps the whole cell. Center and Far measure the PTF at the cell width and
                // place a rectangle of that height in the middle or at the bottom. For example, a
                // cell height of 50 and a measured 20 give top offsets of 15 and 30. The false
                // argument skips rescaling the rectangle.
                if( format.LineAlignment == StringAlignment.Center )
                {
                    SizeF sz = ptf.MeasurePTF( new PaintEventArgsF( e.Graphics, clientRect, false ), clientRect.Width, format );
                    textRect = new RectangleF( clientRect.Left, clientRect.Top + ( clientRect.Height - sz.Height ) / 2, clientRect.Width, sz.Height );
                }
                else if( format.LineAlignment == StringAlignment.Far )
                {
                    SizeF sz = ptf.MeasurePTF( new PaintEventArgsF( e.Graphics, clientRect, false ), clientRect.Width, format );
                    textRect = new RectangleF( clientRect.Left, clientRect.Top + ( clientRect.Height - sz.Height ), clientRect.Width, sz.Height );
                }
                ptf.DrawPTF( new PaintEventArgsF( e.Graphics, textRect, false ), clientRect.Width, format );
            }
            else if( content == TableFieldContent.RTF && value is string )
            {
                // The Rtb getter creates the control, so the following line can use the rtb field
                // directly. The whole text is printed into the rounded padded area.
                Rtb.Rtf = value.ToString();
                rtb.Print(0, rtb.TextLength, e.Graphics, Rectangle.Round(clientRect), Rectangle.Round(e.ClipRectangle));
            }
        }

        /// <summary>
        /// Lines run along the edges of the unpadded clip rectangle.
        /// </summary>
        public void PaintBorder( PaintEventArgsF e )
        {
            if( borderLeft && borderPenLeft != null )
                e.Graphics.DrawLine( borderPenLeft, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Left, e.ClipRectangle.Bottom );
            if( borderTop && borderPenTop != null )
                e.Graphics.DrawLine( borderPenTop, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Right, e.ClipRectangle.Top );
            if( borderRight && borderPenRight != null )
                e.Graphics.DrawLine( borderPenRight, e.ClipRectangle.Right, e.ClipRectangle.Top, e.ClipRectangle.Right, e.ClipRectangle.Bottom );
            if( borderBottom && borderPenBottom != null )
                e.Graphics.DrawLine( borderPenBottom, e.ClipRectangle.Left, e.ClipRectangle.Bottom, e.ClipRectangle.Right, e.ClipRectangle.Bottom );
        }

        /// <summary>
        /// Nothing is filled when BackgroundColor is Color.Empty. With margins kept separate, a
        /// clip of 100 × 40 and padding 5 on each side fills a 90 × 30 inner area at offset 5, 5,
        /// on top of the MarginColor fill.
        /// </summary>
        internal void PaintBackground(PaintEventArgsF e)
        {
            if (this.BackgroundColor != Color.Empty)
            {
                Brush brush = new SolidBrush(this.BackgroundColor);
                if (useBackgroundColorForMargin)
                {
                    e.Graphics.FillRectangle(brush, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Width, e.ClipRectangle.Height);
                }
                else
                {
                    if (MarginColor != Color.Empty)
                    {
                        Brush marginBrush = new SolidBrush(MarginColor);
                        e.Graphics.FillRectangle(marginBrush, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Width, e.ClipRectangle.Height);
                        marginBrush.Dispose();
                    }
                    e.Graphics.FillRectangle(brush, e.ClipRectangle.Left + this.padding.Left, e.ClipRectangle.Top + this.padding.Top, e.ClipRectangle.Width - padding.Horizontal, e.ClipRectangle.Height - padding.Vertical);
                }
                brush.Dispose();
            }
        }
    }
}
