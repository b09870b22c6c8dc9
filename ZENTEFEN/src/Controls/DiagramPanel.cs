using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.Controls
{
    /// <summary>
    /// panel showing DiagramPanelItems (boxes) joined by DiagramPanelJunctions (lines)
    /// </summary>
    public class DiagramPanel : Panel
    {
        private readonly List<DiagramPanelItem> items = new List<DiagramPanelItem>();
        private readonly List<DiagramPanelJunction> junctions = new List<DiagramPanelJunction>();
        internal DiagramPanelItem mouseMovingItem;
        public bool ItemsHaveShadow = false;
        public Color JunctionColor = Color.Black;

        public DiagramPanel()
        {
            // Double buffering avoids flicker, because every move of an item repaints all lines.
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public IList<DiagramPanelItem> Items
        {
            get { return items; }
        }

        public IList<DiagramPanelJunction> Junctions
        {
            get { return junctions; }
        }

        public void AddItem(DiagramPanelItem item)
        {
            items.Add(item);
            item.DiagramPanel = this;
            Controls.Add(item);
            // Any move or resize of one item recomputes every junction, not only its own.
            item.LocationChanged += (s, e) => UpdateJunctions();
            item.SizeChanged += (s, e) => UpdateJunctions();
        }

        /// <summary>
        /// joins two items by a line
        /// </summary>
        public DiagramPanelJunction AddJunction(DiagramPanelItem item1, DiagramPanelItem item2)
        {
            DiagramPanelJunction junction = new DiagramPanelJunction();
            junction.DiagramPanel = this;
            junction.Item1 = item1;
            junction.Item2 = item2;
            item1.AddJunction(junction);
            item2.AddJunction(junction);
            // This is called once both ends are set and know the junction.
            junction.SetSize();
            junctions.Add(junction);
            Invalidate();
            return junction;
        }

        public void RemoveJunction(DiagramPanelJunction junction)
        {
            junctions.Remove(junction);
            // Either end may already be null.
            junction.Item1?.junctions.Remove(junction);
            junction.Item2?.junctions.Remove(junction);
            junction.Release();
            Invalidate();
        }

        private void UpdateJunctions()
        {
            foreach (DiagramPanelJunction j in junctions)
                j.SetSize();
            Invalidate();
        }

        /// <summary>
        /// paler version of a colour, for inactive items
        /// </summary>
        public Color GetLightColor(Color color)
        {
            // Each channel moves two thirds of the way toward 255, and alpha is kept. Example: 0
            // gives 170 and 90 gives 200.
            return Color.FromArgb(color.A, (color.R + 2 * 255) / 3, (color.G + 2 * 255) / 3, (color.B + 2 * 255) / 3);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            foreach (DiagramPanelJunction j in junctions)
            {
                // A line is drawn only when both ends exist and are visible.
                if (!j.LineVisible || j.Item1 == null || j.Item2 == null || !j.Item1.Visible || !j.Item2.Visible)
                    continue;

                Point p1 = j.point1;
                Point p2 = j.point2;
                using (Pen pen = new Pen(j.Inactive ? GetLightColor(JunctionColor) : JunctionColor, j.LineWidth))
                {
                    e.Graphics.DrawLine(pen, p1, p2);
                }

                if (!string.IsNullOrEmpty(j.Text))
                {
                    // The text area spans the line's bounds plus one font height above it, so the
                    // centered text sits over the line.
                    Rectangle r = Rectangle.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y) - Font.Height - 2,
                        Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
                    TextRenderer.DrawText(e.Graphics, j.Text, Font, r, ForeColor,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.Top);
                }
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            foreach (DiagramPanelJunction j in junctions)
            {
                // The hit area is the text area plus 4 pixels below. Only the first junction hit
                // gets the click.
                Rectangle r = Rectangle.FromLTRB(Math.Min(j.point1.X, j.point2.X), Math.Min(j.point1.Y, j.point2.Y) - Font.Height - 2,
                    Math.Max(j.point1.X, j.point2.X), Math.Max(j.point1.Y, j.point2.Y) + 4);
                if (r.Contains(e.Location))
                {
                    j.PerformClick(e);
                    return;
                }
            }
        }
    }
}
