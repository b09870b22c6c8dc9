using System.Drawing;

using NUnit.Framework;

using ZENTEFEN.Database;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// Drawing of the database module: DrawingPanel (Glaser/WTA diagrams), Arrow (3D vectors of Elemente3D).
    /// </summary>
    [TestFixture]
    public class DrawingTests
    {
        static bool IsColor(Bitmap bmp, int x, int y, Color expected)
        {
            return bmp.GetPixel(x, y).ToArgb() == expected.ToArgb();
        }

        /// <summary>
        /// The calls of Glaser.DrawFeuchteschutz, done on a DrawingPanel by hand (Glaser.cs is not in the build yet):
        /// layers, coordinate ranges, margins, a layer boundary, two curves, a hatched condensation zone and a legend.
        /// Everything is kept in world coordinates and scaled into the panel.
        /// </summary>
        [Test]
        public void DrawingPanelScalesWorldCoordinatesIntoTheClientArea()
        {
            using (var panel = new DrawingPanel { Width = 400, Height = 300 })
            using (var penBlue = new Pen(Color.Blue, 3))
            using (var penGreen = new Pen(Color.Green, 3))
            using (var red = new SolidBrush(Color.Red))
            {
                panel.AddNewLayer("pCurve", false);
                panel.AddNewLayer("pSCurve", false);
                panel.AddNewLayer("Marker", false);
                panel.AddNewLayer("TempCurve", true);
                panel.AddNewLayer("pCurve", false); // a second call (DrawFeuchteschutz calls InitDrawingPanel each time) keeps the layer
                panel.PaintCoordinateSystemOnTop = true;
                panel.SetXCoordinateRange(0, 100);
                panel.SetYCoordinateRange(0, 2000);
                // The margins leave 400 − 50 − 50 = 300 px for the 100 mm of x and 300 − 0 − 100 =
                // 200 px for the 2000 Pa of y.
                panel.leftMargin = 50;
                panel.rightMargin = 50;
                panel.topMargin = 0;
                panel.bottomMargin = 100;
                panel.XAxis.Text = "Position [mm]";
                panel.YAxis.Text = "Dampfdruck [Pa]";
                panel.SetCaptionFont(new Font(panel.Font.FontFamily, 8f));
                panel.LegendFont = new Font(panel.LegendFont.FontFamily, 8f);

                var p = new NodeFunction();
                p.AddPoint(0, 1000);
                p.AddPoint(100, 1000);
                var pS = new NodeFunction();
                pS.AddPoint(0, 1500);
                pS.AddPoint(100, 1500);
                panel.DrawNodeFunction("pCurve", penBlue, p);
                panel.DrawNodeFunction("pSCurve", penGreen, pS);
                // This is in world coordinates: x from 10 mm with width 10, y from 0 Pa with
                // height 400, so the rectangle covers 10..20 mm and 0..400 Pa.
                panel.FillRectangle("Marker", red, 10, 0, 10, 400);

                // plot area: x 50..350 (3 px per mm), y 0..200 (0.1 px per Pa, upwards)
                using (Bitmap bmp = panel.ToBitmap())
                {
                    // The file is only for looking at; no assertion reads it.
                    bmp.Save("/tmp/drawing_panel.png", System.Drawing.Imaging.ImageFormat.Png);
                    Assert.AreEqual(400, bmp.Width);
                    // x = 50 + 3 · 50 mm = 200; y = 200 − 0.1 · 1000 Pa = 100, counted down from
                    // the top of the plot area.
                    Assert.IsTrue(IsColor(bmp, 200, 100, Color.Blue), "p = 1000 Pa at y = 100: " + bmp.GetPixel(200, 100));
                    // y = 200 − 0.1 · 1500 = 50.
                    Assert.IsTrue(IsColor(bmp, 200, 50, Color.Green), "pS = 1500 Pa at y = 50: " + bmp.GetPixel(200, 50));
                    // (95 − 50) / 3 = 15 mm and (200 − 180) / 0.1 = 200 Pa, both inside the zone.
                    Assert.IsTrue(IsColor(bmp, 95, 180, Color.Red), "zone 10..20 mm, 0..400 Pa: " + bmp.GetPixel(95, 180));
                    // At y = 150 (500 Pa) no curve or zone is drawn.
                    Assert.IsTrue(IsColor(bmp, 200, 150, Color.White), "background: " + bmp.GetPixel(200, 150));
                }

                // a hidden layer is not drawn; an empty panel shows only its background
                panel.MakeLayerVisible("pCurve", false);
                // The layer still holds its curve. Only the visibility hides it.
                using (Bitmap bmp = panel.ToBitmap())
                    Assert.IsTrue(IsColor(bmp, 200, 100, Color.White));
                // This clears the curve itself, and the layer stays visible.
                panel.ClearLayer("pSCurve");
                using (Bitmap bmp = panel.ToBitmap())
                    Assert.IsTrue(IsColor(bmp, 200, 50, Color.White));
                // Marker is still visible and filled, so white at (95, 180) comes from
                // ShowEmptyPanel alone.
                panel.ShowEmptyPanel = true;
                using (Bitmap bmp = panel.ToBitmap())
                    Assert.IsTrue(IsColor(bmp, 95, 180, Color.White));
            }
        }

        [Test]
        public void ArrowIsA3DVector()
        {
            // (Point3D is in Elemente3D.cs, which is not in the build yet: Point3D - Point3D = Arrow is tested there later)
            var d = new Arrow(3, 4, 0);
            // sqrt(3² + 4²) = 5.
            Assert.AreEqual(5.0, d.Length, 1e-9);
            // 2 · (3, 4, 0) + (0, 0, 1) = (6, 8, 1).
            Arrow e = 2 * d + new Arrow(0, 0, 1);
            Assert.AreEqual(6f, e.X);
            Assert.AreEqual(8f, e.Y);
            Assert.AreEqual(1f, e.Z);
        }
    }
}
