/*
 * Checks the building-physics calculations of constructions against values worked out by hand: the
 * U-value of homogeneous layers and of a layer with a frame part, the Glaser moisture check, the
 * drawing of a construction in three styles, and the g-value of glazings. The helpers build
 * materials and layers with fixed density and heat capacity, so only λ, µ, colour and hatch vary
 * between tests. Each Glaser test first draws into a DrawingPanel, and its assertions then read
 * the result type and evaluation text from the GlaserData passed to that call.
 */
using System;
using System.Drawing;

using NUnit.Framework;

using ZENTEFEN.Database;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// U-value (DIN EN ISO 6946), Glaser moisture check (DIN 4108-3), drawing of a construction and g-value,
    /// on constructions built from materials with known values.
    /// </summary>
    [TestFixture]
    public class BuildingPhysicsTests
    {
        /// <summary>
        /// Builds a material whose µ range is a single value (mueMin = mueMax), with ρ fixed at
        /// 1000 and c at 1.0; colorId and the hatch enum value are stored as ids for the drawing.
        /// </summary>
        static EMaterial Material(string name, double lambda, double mu, int colorId, Hatches hatch)
        {
            return new EMaterial { name = name, lambda = lambda, rho = 1000, c = 1.0, mueMin = mu, mueMax = mu, colorId = colorId, hatchId = (int)hatch };
        }

        /// <summary>
        /// Thickness and width are in millimetres. A width above zero marks the layer as a frame
        /// layer, and layers that share a layerNo but differ in posInLayer lie side by side, as the
        /// frame test builds them.
        /// </summary>
        static EConstructionLayer Layer(int layerNo, EMaterial material, double thicknessMM, int posInLayer = 1, double widthMM = 0)
        {
            return new EConstructionLayer { layerNo = layerNo, posInLayer = posInLayer, material = material, thickness = thicknessMM, width = widthMM,
                                            isFrameLayer = widthMM > 0, name = material.name };
        }

        /// <summary>plaster 15 mm, brick 240 mm, EPS 120 mm, render 10 mm (inside to outside)</summary>
        static EConstruction EticsWall()
        {
            EConstruction c = new EConstruction { name = "Außenwand WDVS" };
            // Layers are numbered from the inside, matching the order of the thickness/λ terms in
            // the U-value test.
            c.layerList.Add(Layer(1, Material("Gipsputz", 0.70, 10, 1, Hatches.Plaster), 15));
            c.layerList.Add(Layer(2, Material("Ziegel", 0.50, 10, 2, Hatches.Brick), 240));
            c.layerList.Add(Layer(3, Material("EPS", 0.035, 50, 3, Hatches.Insulation), 120));
            c.layerList.Add(Layer(4, Material("Kalkzementputz", 1.00, 20, 4, Hatches.Plaster), 10));
            return c;
        }

        [Test]
        public void UValueOfHomogeneousLayers()
        {
            // Each term is thickness in metres over λ: 0.0214 + 0.48 + 3.4286 + 0.01 ≈ 3.940
            // m²K/W.
            double r = 0.015 / 0.70 + 0.240 / 0.50 + 0.120 / 0.035 + 0.010 / 1.00;
            // With Rsi 0.13 and Rse 0.04 the total is about 4.110 m²K/W, so U ≈ 0.2433 W/m²K; the
            // 1e-6 tolerance leaves no room for rounding the layer resistances differently.
            double expected = 1.0 / (0.13 + r + 0.04);
            Assert.AreEqual(expected, EticsWall().CalculateUValue(0.13, 0.04, HeatFluxDirection.Horizontal), 1e-6);
        }

        [Test]
        public void UValueWithAFrameLayerIsTheMeanOfUpperAndLowerLimit()
        {
            EMaterial board = Material("OSB", 0.13, 200, 1, Hatches.Wood);
            EMaterial wool = Material("Mineralwolle", 0.035, 1, 2, Hatches.Insulation);
            EMaterial stud = Material("Nadelholz", 0.13, 40, 3, Hatches.Wood);
            EConstruction c = new EConstruction { name = "Holzständerwand" };
            c.layerList.Add(Layer(1, board, 15));
            // Wool and stud share layer 2 at positions 1 and 2; their widths of 565 and 60 mm make
            // up the 625 mm that the fractions below divide by.
            c.layerList.Add(Layer(2, wool, 160, 1, 565));
            c.layerList.Add(Layer(2, stud, 160, 2, 60));
            c.layerList.Add(Layer(3, board, 15));

            double fWool = 565.0 / 625.0, fStud = 60.0 / 625.0;
            double rBoards = 2 * 0.015 / 0.13;
            double rWoolPath = 0.13 + rBoards + 0.160 / 0.035 + 0.04;
            double rStudPath = 0.13 + rBoards + 0.160 / 0.13 + 0.04;
            // Upper limit: the area-weighted conductances of the two full paths, summed and
            // inverted.
            double upper = 1.0 / (fWool / rWoolPath + fStud / rStudPath);
            // Lower limit: the frame layer becomes one layer with area-weighted λ (0.904 · 0.035 +
            // 0.096 · 0.13 = 0.04412) over 160 mm, in series with the boards and the surface
            // resistances.
            double lower = 0.13 + rBoards + 1.0 / (fWool * 0.035 / 0.160 + fStud * 0.13 / 0.160) + 0.04;
            // The expected U is the inverse of the mean of the two resistances, 1 / ((upper +
            // lower) / 2).
            double expected = 2.0 / (upper + lower);
            Assert.AreEqual(expected, c.CalculateUValue(0.13, 0.04, HeatFluxDirection.Horizontal), 1e-6);
        }

        /// <summary>
        /// Returns a GlaserData for the construction with the DIN 4108-3:2001 procedure selected.
        /// </summary>
        static GlaserData Glaser4108(EConstruction construction)
        {
            GlaserData data = new GlaserData();
            data.GlaserNorm = GlaserNorm.DIN_4108_3_2001;
            data.SetConstruction(construction);
            return data;
        }

        /// <summary>
        /// Reads the number between "Tauwassermasse = " and the next " g/m" in the evaluation text.
        /// NumberStyles.Number allows thousands separators, and the parse uses the current
        /// culture's separators.
        /// </summary>
        static double CondensateInGramPerSquareMetre(string evaluation)
        {
            string marker = "Tauwassermasse = ";
            int start = evaluation.IndexOf(marker) + marker.Length;
            return double.Parse(evaluation.Substring(start, evaluation.IndexOf(" g/m", start) - start), System.Globalization.NumberStyles.Number);
        }

        [Test]
        public void GlaserFindsCondensationAtAVapourTightOuterLayer()
        {
            EConstruction c = new EConstruction { name = "Dämmung mit Folie außen" };
            c.layerList.Add(Layer(1, Material("Mineralwolle", 0.04, 1, 1, Hatches.Insulation), 100));
            // The 0.2 mm foil's µ of 100000 puts 20 m of sd on the cold side, against 0.1 m for
            // the wool, so the vapour is held back at the foil.
            c.layerList.Add(Layer(2, Material("PE-Folie", 0.2, 100000, 2, Hatches.Sealant), 0.2));
            GlaserData data = Glaser4108(c);
            using (DrawingPanel panel = new DrawingPanel { Width = 400, Height = 300 })
            {
                Glaser.DrawFeuchteschutz(panel, data);

                Assert.AreEqual(GlaserResultTypes.TauwasserausfallInEinerSchicht, data.Result);
                // by hand, condensation in the plane at the foil (Rsi 0.13, Rse 0.04, 1440 h at 20 °C/50 % and -10 °C/80 %):
                // theta = -9.54 °C, p_sat = 270.7 Pa, g = (1168.5 - 270.7) Pa / (1.5e6 * 0.1 m) - (270.7 - 207.9) Pa / (1.5e6 * 20 m)
                // m = 1440 h * g = 8616 g/m²; the tangent of the code touches 15 mm inside the wool, which gives a little more.
                double m = CondensateInGramPerSquareMetre(data.EvaluationFeuchteschutz);
                // The computed mass may exceed the hand value by up to 3 %, but not fall below it.
                Assert.That(m, Is.InRange(8616.0, 8616.0 * 1.03));
                StringAssert.Contains("nicht zulässig", data.EvaluationFeuchteschutz);

                // The panel is rendered to a bitmap, which must contain pure blue or a colour
                // close to it.
                using (Bitmap diagram = panel.ToBitmap())
                    Assert.IsTrue(HasColor(diagram, Color.Blue) || HasColorNear(diagram, Color.Blue), "vapour pressure curve drawn");
            }
        }

        [Test]
        public void GlaserFindsNoCondensationInAnEticsWall()
        {
            GlaserData data = Glaser4108(EticsWall());
            using (DrawingPanel panel = new DrawingPanel { Width = 400, Height = 300 })
            {
                Glaser.DrawFeuchteschutz(panel, data);
                // With the 2001 procedure the wall passes, and no condensate mass appears in the
                // text.
                Assert.IsFalse(data.HasError);
                StringAssert.DoesNotContain("Tauwassermasse", data.EvaluationFeuchteschutz);
                StringAssert.Contains("erfüllt die Anforderungen", data.EvaluationFeuchteschutz);

                // DIN 4108-3:2018 with drying reserve: no condensation, the evaporation potential is reported
                data.GlaserNorm = GlaserNorm.DIN_4108_3_2018;
                data.WithDryingReserve = true;
                Glaser.DrawFeuchteschutz(panel, data);
                StringAssert.Contains("Es findet kein Tauwasserausfall statt.", data.EvaluationFeuchteschutz);
                StringAssert.Contains("Verdunstungspotential (Tauperiode)", data.EvaluationFeuchteschutz);
            }
        }

        /// <summary>
        /// Exact match on the whole ARGB value, alpha included; returns at the first matching
        /// pixel, column by column.
        /// </summary>
        static bool HasColor(Bitmap bmp, Color color)
        {
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                    if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb())
                        return true;
            return false;
        }

        /// <summary>
        /// Tolerant match for antialiased pixels, ignoring alpha: the summed R, G and B differences
        /// must stay below 30. For example, (10, 10, 245) against blue gives 30 and does not count.
        /// </summary>
        static bool HasColorNear(Bitmap bmp, Color color)
        {
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color p = bmp.GetPixel(x, y);
                    if (Math.Abs(p.R - color.R) + Math.Abs(p.G - color.G) + Math.Abs(p.B - color.B) < 30)
                        return true;
                }
            return false;
        }

        [Test]
        public void EPanelDrawsTheLayersIn2DAnd3D()
        {
            // The main database path is pointed at the Main.sqlite beside the test assembly for
            // the colour lookup and the drawing, and restored in finally so that later tests see
            // the old setting.
            string savedMain = DBSettings.strDatabaseMain;
            DBSettings.strDatabaseMain = System.IO.Path.Combine(TestContext.CurrentContext.TestDirectory, "Main.sqlite");
            try
            {
                // Colour id 2 is the one EticsWall gives the brick layer.
                Color brick = DBTools.GetColorFromId(2);
                foreach (DrawingStyle style in new[] { DrawingStyle.Draw2DLayer, DrawingStyle.Draw2DConstruction, DrawingStyle.Draw3D })
                {
                    EConstruction wall = EticsWall();
                    // A fresh wall for each style, with printArgs carrying the style and layerNo
                    // 2, the brick layer.
                    wall.printArgs = new EConstruction.PrintArgs(style) { layerNo = 2 };
                    using (Bitmap bmp = new Bitmap(600, 450))
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        // The bounds are the bitmap size times 25.4 / 100: 600 → 152.4 and 450 →
                        // 114.3.
                        wall.Print(g, new RectangleF(0, 0, 600 * 25.4f / 100, 450 * 25.4f / 100));
                        // Each style's image is written to the temp folder as epanel_<style>.png,
                        // replacing the file from a previous run.
                        bmp.Save(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "epanel_" + style + ".png"));
                        Assert.IsTrue(HasColorNear(bmp, brick), style + ": brick layer in its colour");
                    }
                }
            }
            finally
            {
                DBSettings.strDatabaseMain = savedMain;
            }
        }

        [Test]
        public void GValueOfOneTwoAndThreePanes()
        {
            // With one pane, only tau and alpha_e1 enter: hi / (hi + he) = 7.692 / 32.692 ≈
            // 0.2353, so g ≈ 0.8 + 0.0235 = 0.8235.
            EGlazing single = new EGlazing { NumberOfPanes = 1, alpha_e1 = 0.1, tau_ges = 0.8 };
            // g = tau + alpha * hi / (hi + he), hi = 1/0.13, he = 1/0.04
            Assert.AreEqual(0.8 + 0.1 * (1 / 0.13) / (1 / 0.13 + 1 / 0.04), EGlazingCalculator.CalculateGValue(single), 1e-9);

            // Here a1 + a2 = 0.15, and 1/U - 0.17 is the resistance between the panes (0.739), so
            // g ≈ 0.5 + 1.1 · (0.006 + 0.03695) ≈ 0.5473.
            EGlazing twoPanes = new EGlazing { NumberOfPanes = 2, alpha_e1 = 0.1, alpha_e2 = 0.05, tau_ges = 0.5, uValueGlass = 1.1 };
            // g = tau + U * ((a1 + a2) * Rse + a2 * (1/U - Rsi - Rse))
            Assert.AreEqual(0.5 + 1.1 * (0.15 * 0.04 + 0.05 * (1 / 1.1 - 0.17)), EGlazingCalculator.CalculateGValue(twoPanes), 1e-9);

            EGlazing threePanes = new EGlazing { NumberOfPanes = 3, alpha_e1 = 0.1, alpha_e2 = 0.05, alpha_e3 = 0.05, tau_ges = 0.4, uValueGlass = 0.6 };
            double g3 = EGlazingCalculator.CalculateGValue(threePanes);
            // The three-pane value is only bounded: above its tau of 0.4 and below the two-pane
            // g-value.
            Assert.That(g3, Is.GreaterThan(0.4).And.LessThan(EGlazingCalculator.CalculateGValue(twoPanes)));
        }
    }
}
