/*
 * Draws a movable rounded box for a diagram panel, with an optional bold headline, wrapped body
 * text and an italic bottom line, and can change its own height during painting so the text fits.
 * Appearance setters repaint only when the value actually changes, and the ones that affect layout
 * also clear the resized flag so the next paint measures again. RefreshProperties pulls headline,
 * text and background color for the attached EObject through PropertyHandler. Dragging keeps the
 * grab offset from mouse down, moves the item inside the panel's bounds on mouse move, and clears
 * the panel's moving-item reference on mouse up.
 */
using ZENTEFEN.PDM;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace ZENTEFEN.Controls
{
    public class DiagramPanelItem : DiagramPanelItemBase
    {
        /// <summary>
        /// Backing field for EObject; assigning a different reference through the property raises
        /// EObjectChanged.
        /// </summary>
        private EObject eObject;
        /// <summary>
        /// Asked by RefreshProperties for one value per property name; returning null leaves that
        /// property unchanged.
        /// </summary>
        public PropertyHandlerDelegate PropertyHandler;
        public EventHandler EObjectChanged;

        private bool underlinedHeadline = true;
        /// <summary>
        /// Shadow offset in pixels; an unpressed box shrinks by this much to leave room for the
        /// shadow, and a pressed box moves by this much onto the shadow's place.
        /// </summary>
        public int shadowSizeX = 4;
        public int shadowSizeY = 3;
        private Color backgroundColor = Color.Linen;
        private Color borderColor = Color.DarkGray;
        private Color headlineColor = Color.Black;
        private Color bottomLineColor = Color.Black;
        private Font headlineFont;
        private Font bottomLineFont;
        private string headline;
        private string bottomLine = null;
        public List<DiagramPanelJunction> junctions = new List<DiagramPanelJunction>();
        private bool inactive = false;
        private bool pressed = false;
        /// <summary>
        /// Light gray at alpha 0x7f of 255, so the shadow is about half transparent.
        /// </summary>
        Color shadowColor = Color.FromArgb(0x7f, Color.LightGray);
        /// <summary>
        /// Mouse position inside the item when the left button went down, subtracted while dragging
        /// so the item keeps the same grab offset under the cursor.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Set once OnPaint has fitted Height to the current text; cleared by changes to text,
        /// headline, bottom line or fonts so the next paint measures again.
        /// </summary>
        private bool resized = false;
        public bool autoSize = true;
        public AutoSizeMode autoSizeMode = AutoSizeMode.GrowAndShrink;
        /// <summary>
        /// Corner radius of the box, also used as the left and right inset of every text block so
        /// text stays clear of the rounded corners.
        /// </summary>
        public int edgeRadiusX = 7;
        public int edgeRadiusY = 7;
        private bool isMovable = true;

        /// <summary>
        /// Standard double-click is turned off, so a fast second click comes in as an ordinary
        /// click. Both fonts are derived from Font at construction time and do not follow later
        /// Font changes.
        /// </summary>
        public DiagramPanelItem()
        {
            // Set through the property so the hand cursor is applied too.
            IsMovable = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.StandardDoubleClick, false);
            headlineFont = new Font(Font, FontStyle.Bold);
            bottomLineFont = new Font(Font, FontStyle.Italic);
        }

        public EObject EObject
        {
            get => eObject;
            set
            {
                if (eObject != value)
                {
                    eObject = value;
                    OnEObjectChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Disposes whichever fonts the two fields hold at that moment, including fonts handed in
        /// through the font setters.
        /// </summary>
        public override void Release()
        {
            headlineFont.Dispose();
            bottomLineFont.Dispose();
        }

        /// <summary>
        /// Headline and Text are set only when the handler returns a string; a non-null result for
        /// BackgroundColor is cast to Color, so the handler must return a Color for that name or
        /// the cast throws.
        /// </summary>
        public void RefreshProperties()
        {
            if (PropertyHandler != null)
            {
                if (PropertyHandler("Headline", EObject) is string hl)
                    Headline = hl;
                if (PropertyHandler("Text", EObject) is string text)
                    Text = text;
                var bc = PropertyHandler("BackgroundColor", EObject);
                if (bc != null)
                    BackgroundColor = (Color)bc;
            }
        }

        protected virtual void OnEObjectChanged(EventArgs e)
        {
            EObjectChanged?.Invoke(this, e);
        }

        public delegate object PropertyHandlerDelegate(string propertyName, EObject eObject);

        /// <summary>
        /// One setting on the panel for all its items; DiagramPanel must be set before painting.
        /// </summary>
        public bool HasShadow => DiagramPanel.ItemsHaveShadow;

        public bool UnderlinedHeadline
        {
            get => underlinedHeadline;
            set
            {
                if (underlinedHeadline != value)
                {
                    underlinedHeadline = value;
                    Invalidate();
                }
            }
        }

        public bool IsConnectedTo(DiagramPanelItem item)
        {
            return GetConnectionTo(item) != null;
        }

        /// <summary>
        /// Paints through the same path as on-screen painting, so a pending auto-size can change
        /// Height here as well.
        /// </summary>
        public void Print(PaintEventArgs e)
        {
            OnPaint(e);
        }

        /// <summary>
        /// Looks only in this item's own junction list and matches either orientation of the pair;
        /// returns the first match, or null if none.
        /// </summary>
        public DiagramPanelJunction GetConnectionTo(DiagramPanelItem item)
        {
            foreach (var con in junctions)
                if ((con.Item1 == this && con.Item2 == item) ||
                    (con.Item2 == this && con.Item1 == item))
                    return con;
            return null;
        }

        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    Invalidate();
                }
            }
        }

        public Color BorderColor
        {
            get => borderColor;
            set
            {
                if (borderColor != value)
                {
                    borderColor = value;
                    Invalidate();
                }
            }
        }

        public Color HeadlineColor
        {
            get => headlineColor;
            set
            {
                if (headlineColor != value)
                {
                    headlineColor = value;
                    Invalidate();
                }
            }
        }

        public Color BottomLineColor
        {
            get => bottomLineColor;
            set
            {
                if (bottomLineColor != value)
                {
                    bottomLineColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Clears resized because a different headline font can change the height the text needs.
        /// </summary>
        public Font HeadlineFont
        {
            get => headlineFont;
            set
            {
                if (headlineFont != value)
                {
                    headlineFont = value;
                    resized = false;
                    Invalidate();
                }
            }
        }

        public string BottomLine
        {
            get => bottomLine;
            set
            {
                if (bottomLine != value)
                {
                    bottomLine = value;
                    resized = false;
                    Invalidate();
                }
            }
        }

        public Font BottomLineFont
        {
            get => bottomLineFont;
            set
            {
                if (bottomLineFont != value)
                {
                    bottomLineFont = value;
                    resized = false;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Repaints the whole panel so the area the item covered or uncovered is redrawn;
        /// DiagramPanel must be set.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            DiagramPanel.Invalidate();
        }

        internal void AddJunction(DiagramPanelJunction junction)
        {
            junctions.Add(junction);
        }

        /// <summary>
        /// When set, every color used in painting is passed through DiagramPanel.GetLightColor.
        /// </summary>
        public bool Inactive
        {
            get => inactive;
            set
            {
                if (inactive != value)
                {
                    inactive = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// With shadows on, a pressed item is drawn moved onto the shadow's place, without a shadow
        /// and with a black border, which looks pushed in.
        /// </summary>
        public bool Pressed
        {
            get => pressed;
            set
            {
                if (pressed != value)
                {
                    pressed = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Paints in this order: shadow, box fill, border, headline, bottom-line measurement, body
        /// text with auto-size, bottom line. The body text needs the headline height and the
        /// bottom-line height first to know how much room it has.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int left = ClientRectangle.Left;
            // Right and bottom are pulled in by one pixel so the border drawn at those coordinates
            // stays inside the client area.
            int right = ClientRectangle.Right - 1;
            int top = ClientRectangle.Top;
            int bottom = ClientRectangle.Bottom - 1;

            if (HasShadow)
            {
                if (!pressed)
                {
                    using (var b = new SolidBrush(shadowColor))
                    using (var gp1 = GetGPath(left + shadowSizeX, top + shadowSizeY, right, bottom, edgeRadiusX, edgeRadiusY))
                    {
                        e.Graphics.FillPath(b, gp1);
                    }

                    // Example: a 100x60 client with a 4x3 shadow fills the shadow from (4,3) to
                    // (99,59) and leaves the box (0,0) to (95,56).
                    right -= shadowSizeX;
                    bottom -= shadowSizeY;
                }
                else
                {
                    // Pressed, the same 100x60 client puts the box at (4,3) to (99,59), exactly
                    // where the shadow would be.
                    left += shadowSizeX;
                    top += shadowSizeY;
                }
            }

            var gp = GetGPath(left, top, right, bottom, edgeRadiusX, edgeRadiusY);
            var bg = new SolidBrush(inactive ? DiagramPanel.GetLightColor(backgroundColor) : backgroundColor);
            e.Graphics.FillPath(bg, gp);

            var borderPen = new Pen(inactive ? DiagramPanel.GetLightColor(BorderColor) : BorderColor);
            var pen = (HasShadow && pressed) ? new Pen(Color.Black) : borderPen;
            e.Graphics.DrawPath(pen, gp);

            var foreBrush = new SolidBrush(inactive ? DiagramPanel.GetLightColor(ForeColor) : ForeColor);

            // Y where the body text starts: top without a headline, just below the headline
            // otherwise.
            int yCurrent = top;

            //Headline
            if (!string.IsNullOrEmpty(headline))
            {
                var hlBrush = new SolidBrush(inactive ? DiagramPanel.GetLightColor(headlineColor) : headlineColor);
                // The measuring width is the box width minus both corner insets, so the headline
                // wraps to the same width it is drawn in.
                var sizeHeadline = e.Graphics.MeasureString(headline, headlineFont, right - left - 2 * edgeRadiusX);
                yCurrent = top + (int)sizeHeadline.Height;
                e.Graphics.DrawString(headline, headlineFont, hlBrush, new RectangleF(
                    left + edgeRadiusX, top, right - left - 2 * edgeRadiusX, yCurrent));
                if (underlinedHeadline)
                    e.Graphics.DrawLine(borderPen, left, yCurrent, right, yCurrent);
                hlBrush.Dispose();
            }

            // Height kept free at the bottom for the bottom line; 0 when there is none.
            int yDiff = 0;
            if (!string.IsNullOrEmpty(bottomLine))
            {
                var size = e.Graphics.MeasureString(bottomLine, bottomLineFont);
                yDiff = (int)size.Height;
            }

            //Text
            if (!string.IsNullOrEmpty(this.Text))
            {
                // Measures only once per reset of resized. Setting Height raises OnSizeChanged and
                // another paint, and because resized is already true that paint does not resize
                // again.
                if (autoSize && !resized)
                {
                    int newHeight = (int)e.Graphics.MeasureString(this.Text, this.Font, right - left - 2 * edgeRadiusX).Height;
                    resized = true;
                    // Room for text is bottom - yCurrent - yDiff. Example: bottom 56, yCurrent 18,
                    // yDiff 14 gives 24; text needing 40 adds 40 - 56 + 18 + 14 = 16 to Height, so
                    // the room becomes 40. GrowOnly acts only when the room is too small, while
                    // GrowAndShrink always sets the exact fit and can also shrink.
                    if (autoSizeMode == AutoSizeMode.GrowOnly && bottom - yCurrent - yDiff < newHeight)
                    {
                        Height += newHeight - bottom + yCurrent + yDiff;
                        DiagramPanel.Invalidate();
                    }
                    else if (autoSizeMode == AutoSizeMode.GrowAndShrink)
                    {
                        Height += newHeight - bottom + yCurrent + yDiff;
                        DiagramPanel.Invalidate();
                    }
                }

                e.Graphics.DrawString(this.Text, this.Font, foreBrush, new RectangleF(
                    left + edgeRadiusX, yCurrent, right - left - 2 * edgeRadiusX, bottom - yCurrent));
            }
            else if (autoSize && (autoSizeMode == AutoSizeMode.GrowOnly && bottom - yCurrent - yDiff < 0
                || autoSizeMode == AutoSizeMode.GrowAndShrink))
            {
                Height += -bottom + yCurrent + yDiff;
            }

            //BottomLine
            if (!string.IsNullOrEmpty(bottomLine))
            {
                var blBrush = new SolidBrush(inactive ? DiagramPanel.GetLightColor(bottomLineColor) : bottomLineColor);
                var sizeHeadline = e.Graphics.MeasureString(headline, headlineFont);
                yCurrent = top + (int)sizeHeadline.Height;
                // The bottom line is drawn in a band yDiff high at the bottom of the box, and a
                // separator line is drawn above it whatever UnderlinedHeadline says.
                e.Graphics.DrawString(bottomLine, bottomLineFont, blBrush, new RectangleF(
                    left + edgeRadiusX, bottom - yDiff, right - left - 2 * edgeRadiusX, yDiff));
                e.Graphics.DrawLine(borderPen, left, bottom - yDiff, right, bottom - yDiff);
                blBrush.Dispose();
            }

            gp.Dispose();
            bg.Dispose();
            borderPen.Dispose();
            pen.Dispose();
            foreBrush.Dispose();
        }

        /// <summary>
        /// Builds a rounded rectangle clockwise from the top-left corner; each arc uses a bounding
        /// box twice the radius in size. Example: left 0, right 95 and radius 7 give a top-left arc
        /// in (0,0,14,14) and a top edge from x 7 to 88. The last line ends where the first arc
        /// begins, so the outline is complete.
        /// </summary>
        internal static GraphicsPath GetGPath(int left, int top, int right, int bottom, int edgeRadiusX, int edgeRadiusY)
        {
            GraphicsPath gp = new GraphicsPath();
            gp.AddArc(left, top, 2 * edgeRadiusX, 2 * edgeRadiusY, 180, 90);
            gp.AddLine(left + edgeRadiusX, top, right - edgeRadiusX, top);
            gp.AddArc(right - 2 * edgeRadiusX, top, 2 * edgeRadiusX, 2 * edgeRadiusY, 270, 90);
            gp.AddLine(right, top + edgeRadiusY, right, bottom - edgeRadiusY);
            gp.AddArc(right - 2 * edgeRadiusX, bottom - 2 * edgeRadiusY, 2 * edgeRadiusX, 2 * edgeRadiusY, 0, 90);
            gp.AddLine(right - edgeRadiusX, bottom, left + edgeRadiusX, bottom);
            gp.AddArc(left, bottom - 2 * edgeRadiusY, 2 * edgeRadiusX, 2 * edgeRadiusY, 90, 90);
            gp.AddLine(left, bottom - edgeRadiusY, left, top + edgeRadiusY);
            return gp;
        }

        /// <summary>
        /// Clears resized so the next paint fits the height to the new text.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            resized = false;
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (DiagramPanel != null)
                // when not added, this.diagramPanel would be null here
                DiagramPanel.Invalidate(true);
            else
                Invalidate();
        }

        public string Headline
        {
            get => headline;
            set
            {
                if (headline != value)
                {
                    headline = value;
                    resized = false;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Only the left button matters; a movable item also records the grab point and sets itself
        /// as the panel's moving item, and either way the item is brought to the front.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (IsMovable && (e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                startPoint = e.Location;
                DiagramPanel.mouseMovingItem = this;
                BringToFront();
            }
            else if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                BringToFront();
            }
        }

        /// <summary>
        /// The cursor is set on every assignment, even if the value is the same.
        /// </summary>
        public bool IsMovable
        {
            get => isMovable;
            set
            {
                isMovable = value;
                Cursor = IsMovable ? Cursors.Hand : Cursors.Default;
            }
        }

        /// <summary>
        /// The new top-left is the cursor's screen position minus the grab offset, converted to
        /// panel coordinates.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMovable && (e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                Cursor = Cursors.SizeAll;
                var newScreenPoint = PointToScreen(e.Location);
                var newPoint = DiagramPanel.PointToClient(new Point(
                    newScreenPoint.X - startPoint.X,
                    newScreenPoint.Y - startPoint.Y));
                // When the box would leave the panel, it is held at the edge and the grab offset
                // moves by the overshoot. Example: newPoint.X -5 gives X 0 and startPoint.X 5
                // lower, so the next move counts from where the cursor really is.
                if (newPoint.X < 0)
                {
                    startPoint.X += newPoint.X;
                    newPoint.X = 0;
                }
                else if (newPoint.X + Width > DiagramPanel.Width)
                {
                    startPoint.X += newPoint.X + Width - DiagramPanel.Width;
                    newPoint.X = DiagramPanel.Width - Width;
                }
                if (newPoint.Y < 0)
                {
                    startPoint.Y += newPoint.Y;
                    newPoint.Y = 0;
                }
                else if (newPoint.Y + Height > DiagramPanel.Height)
                {
                    startPoint.Y += newPoint.Y + Height - DiagramPanel.Height;
                    newPoint.Y = DiagramPanel.Height - Height;
                }
                Location = newPoint;
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
        }

        /// <summary>
        /// Ends any drag on release of any button and puts back the resting cursor.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            DiagramPanel.mouseMovingItem = null;
            Cursor = IsMovable ? Cursors.Hand : Cursors.Default;
        }
    }
}
