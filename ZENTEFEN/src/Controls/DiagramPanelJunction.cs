/*
 * Joins two DiagramPanelItems as a control whose bounds stretch from one item to the other. When
 * the items sit side by side, the ends are on their facing edges at each item's vertical center,
 * and otherwise at their centers. SetSize reads the items' current positions, so it has to be
 * called again after an item moves or resizes; point1 and point2 give the line's end points.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZENTEFEN.Controls
{
    public class DiagramPanelJunction : DiagramPanelItemBase
    {
        private DiagramPanelItem item1;
        private DiagramPanelItem item2;
        private float lineWidth = 2;
        private bool inactive = false;
        private bool lineVisible = true;
        public ContentAlignment TextAlign = ContentAlignment.MiddleCenter;

        public DiagramPanelJunction()
        {
        }

        public override void Release()
        {
        }

        public DiagramPanelItem Item1
        {
            get => item1;
            set
            {
                if (item1 != value)
                {
                    item1 = value;
                    Invalidate();
                }
            }
        }

        public DiagramPanelItem Item2
        {
            get => item2;
            set
            {
                if (item2 != value)
                {
                    item2 = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Setting the width does not repaint by itself.
        /// </summary>
        public float LineWidth
        {
            get => lineWidth;
            set => lineWidth = value;
        }

        public bool Inactive
        {
            get => inactive;
            set
            {
                if (inactive != value)
                {
                    inactive = value;
                    // Repaints the panel rather than just this control.
                    DiagramPanel?.Invalidate();
                }
            }
        }

        public bool LineVisible
        {
            get => lineVisible;
            set
            {
                if (lineVisible != value)
                {
                    lineVisible = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Comparisons are strict, so touching or overlapping items are in none of these relations.
        /// </summary>
        public bool IsItem1ToTheLeftOfItem2 => item1 != null && item2 != null && item1.Right < item2.Left;

        public bool IsItem2ToTheLeftOfItem1 => item1 != null && item2 != null && item2.Right < item1.Left;

        public bool IsItem1AboveItem2 => item1 != null && item2 != null && item1.Bottom < item2.Top;

        public bool IsItem2AboveItem1 => item1 != null && item2 != null && item2.Bottom < item1.Top;

        /// <summary>
        /// Right edge of the left-hand item at its vertical center; (0,0) when neither item is
        /// fully left of the other or an item is missing. Example: item1 Left 10, Width 50, Top 20,
        /// Height 40, with item2 further right, gives (60,40).
        /// </summary>
        public Point point1
        {
            get
            {
                int x1 = 0, y1 = 0;
                if (IsItem1ToTheLeftOfItem2)
                {
                    x1 = item1.Right;
                    y1 = item1.Center.Y;
                }
                else if (IsItem2ToTheLeftOfItem1)
                {
                    x1 = item2.Right;
                    y1 = item2.Center.Y;
                }
                return new Point(x1, y1);
            }
        }

        /// <summary>
        /// Left edge of the right-hand item at its vertical center, with the same (0,0) fallback as
        /// point1.
        /// </summary>
        public Point point2
        {
            get
            {
                int x = 0, y = 0;
                if (IsItem1ToTheLeftOfItem2)
                {
                    x = item2.Left;
                    y = item2.Center.Y;
                }
                else if (IsItem2ToTheLeftOfItem1)
                {
                    x = item1.Left;
                    y = item1.Center.Y;
                }
                return new Point(x, y);
            }
        }

        /// <summary>
        /// Raises Click and then MouseClick with the given arguments, for clicks passed on from
        /// inside the assembly.
        /// </summary>
        internal void PerformClick(MouseEventArgs e)
        {
            OnClick(EventArgs.Empty);
            OnMouseClick(e);
        }

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            DiagramPanel?.Invalidate();
        }

        /// <summary>
        /// Starts from both centers and swaps the x values for the facing edges when the items are
        /// side by side; y always comes from the centers. Each side is at least 2. Example: item1
        /// spans x 10..60 with center y 40, item2 spans x 100..150 with center y 90, giving
        /// Location (60,40) and Size (40,50).
        /// </summary>
        public void SetSize()
        {
            if (item1 != null && item2 != null)
            {
                int minSize = 2;
                int xMin1 = item1.Left + item1.Width / 2;
                int yMin1 = item1.Top + item1.Height / 2;
                int xMin2 = item2.Left + item2.Width / 2;
                int yMin2 = item2.Top + item2.Height / 2;

                if (item1.Right < item2.Left)
                {
                    xMin1 = item1.Right;
                    xMin2 = item2.Left;
                }
                else if (item2.Right < item1.Left)
                {
                    xMin1 = item2.Right;
                    xMin2 = item1.Left;
                }

                Location = new Point(Math.Min(xMin1, xMin2), Math.Min(yMin1, yMin2));
                Size = new Size(Math.Max(Math.Abs(xMin1 - xMin2), minSize), Math.Max(Math.Abs(yMin1 - yMin2), minSize));
            }
        }
    }
}
