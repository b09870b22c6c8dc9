/*
 * Base class for what sits on a diagram panel: a transparent control that starts at 10x10, knows
 * its owning DiagramPanel, repaints it with its children when attached, and offers a Release hook.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ZENTEFEN.Controls
{
    public class DiagramPanelItemBase : Control
    {
        private DiagramPanel diagramPanel;

        public DiagramPanelItemBase()
        {
            Size = new Size(10, 10);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        public DiagramPanel DiagramPanel
        {
            get => diagramPanel;
            set
            {
                if (diagramPanel != value)
                {
                    diagramPanel = value;
                    if (diagramPanel != null)
                        diagramPanel.Invalidate(true);
                }
            }
        }

        public virtual void Release()
        {
        }

        /// <summary>
        /// Midpoint in parent coordinates; integer division rounds odd sizes down.
        /// </summary>
        public Point Center => new Point(Left + Width / 2, Top + Height / 2);
    }
}
