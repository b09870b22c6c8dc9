/*
 * Places controls from the controls library in a shown form and checks how they behave. One test
 * checks that DiagramPanel draws a junction between two items, and the other checks that
 * ETabControl moves a tab on drag-over. Each test builds a 400x200 form, shows it and pumps
 * messages once before asserting, then closes the form.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

using ZENTEFEN.Controls;

namespace ZENTEFEN.Tests.UI
{
    /// <summary>
    /// Controls of ZENTEFEN.Controls, shown in a form under Xvfb.
    /// </summary>
    [TestFixture]
    public class ControlTests
    {
        [Test]
        public void DiagramPanelDrawsAJunctionBetweenTwoItems()
        {
            using (Form form = new Form { ClientSize = new Size(400, 200) })
            {
                DiagramPanel panel = new DiagramPanel { Dock = DockStyle.Fill };
                form.Controls.Add(panel);
                DiagramPanelItem left = new DiagramPanelItem { Bounds = new Rectangle(20, 50, 80, 40), Text = "Heizung" };
                DiagramPanelItem right = new DiagramPanelItem { Bounds = new Rectangle(300, 50, 80, 40), Text = "Speicher" };
                panel.AddItem(left);
                panel.AddItem(right);
                DiagramPanelJunction junction = panel.AddJunction(left, right);
                form.Show();
                Application.DoEvents();

                // AddJunction registers the junction on the item, so the item returns the same
                // object when asked for its connection to the other item.
                Assert.AreSame(junction, left.GetConnectionTo(right));
                // The left item spans y 50 to 90, so its centre y is 70.
                int y = left.Center.Y;
                // The junction runs horizontally at that y, from the right edge of the left item
                // (x 100) to the left edge of the right item (x 300).
                Assert.AreEqual(new Point(left.Right, y), junction.point1);
                Assert.AreEqual(new Point(right.Left, y), junction.point2);

                using (Bitmap bmp = new Bitmap(panel.Width, panel.Height))
                {
                    panel.DrawToBitmap(bmp, new Rectangle(Point.Empty, panel.Size));
                    // x 200 lies between the two items, on the black line. The point (200, 150)
                    // lies below both items and is expected to stay white.
                    Assert.AreEqual(Color.Black.ToArgb(), bmp.GetPixel(200, y).ToArgb());
                    Assert.AreEqual(Color.White.ToArgb(), bmp.GetPixel(200, 150).ToArgb());
                }
                form.Close();
            }
        }

        /// <summary>
        /// This subclass gives the test access to the protected GetTabRect and OnDragOver.
        /// </summary>
        private class DraggableTabControl : ETabControl
        {
            public DraggableTabControl()
                : base(true)
            { }

            public void DragTo(TabPage page, int targetIndex)
            {
                Rectangle r = GetTabRect(targetIndex);
                // The point is the centre of the target tab, converted to screen coordinates
                // because DragEventArgs carries screen coordinates.
                Point p = PointToScreen(new Point(r.Left + r.Width / 2, r.Top + r.Height / 2));
                DataObject data = new DataObject();
                // The dragged page is stored under the TabPage type.
                data.SetData(typeof(TabPage), page);
                OnDragOver(new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.None));
            }
        }

        [Test]
        public void ETabControlMovesADraggedTabToTheTabUnderTheMouse()
        {
            using (Form form = new Form { ClientSize = new Size(400, 200) })
            {
                DraggableTabControl tabs = new DraggableTabControl { Dock = DockStyle.Fill };
                foreach (string t in new[] { "Kenndaten", "Kataloge", "Feuchteschutz" })
                    tabs.TabPages.Add(new TabPage(t));
                form.Controls.Add(tabs);
                int moved = -1;
                tabs.TabPageOrderChanged += (s, e) => moved = e.NewIndex;
                form.Show();
                Application.DoEvents();

                // Dragging the third tab over the first is expected to move it to index 0, select
                // it, and report NewIndex 0 through TabPageOrderChanged.
                tabs.DragTo(tabs.TabPages[2], 0);

                Assert.AreEqual(new[] { "Feuchteschutz", "Kenndaten", "Kataloge" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());
                Assert.AreEqual("Feuchteschutz", tabs.SelectedTab.Text);
                Assert.AreEqual(0, moved);
                form.Close();
            }
        }
    }
}
