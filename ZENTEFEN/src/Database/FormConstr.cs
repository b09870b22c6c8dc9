/*
 * Shows the key figures of one construction in a panel docked at the top of a dialog, and writes a
 * construction into a report. Setting the panel's EConstruction property recomputes the U-value
 * and counts the layers at once, so the labels match the last object assigned; assigning null
 * blanks both labels. PrintConstruction adds, in this order, an optional headline and name, a
 * drawing, a layer table and the U-value lines. The drawing is a callback over a DeepCopy result
 * that goes through DrawConstruction, which renders into a 300 dpi bitmap and scales it into the
 * report's rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZENTEFEN.Reporting;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Rahmen des Konstruktionsdialogs: das Info-Panel zeigt die Kennwerte der bearbeiteten Konstruktion
    /// (die Konstruktionsseite setzt infoPanel.EConstruction). PrintConstruction gibt eine Konstruktion
    /// (Zeichnung, Schichtenfolge, U-Wert) in einen Bericht aus.
    /// </summary>
    public class FormConstr : Form
    {
        /// <summary>
        /// Kennwerte der Konstruktion: Name, U-Wert, Dicke, Anzahl der Schichten.
        /// </summary>
        public class ConstructionInfoPanel : Panel
        {
            private readonly Label lblName = new Label();
            private readonly Label lblValues = new Label();
            private EConstruction eConstruction;

            public ConstructionInfoPanel()
            {
                // 48 pixels is the top and bottom padding (4 + 4) plus the two 20-pixel labels.
                Height = 48;
                Padding = new Padding(6, 4, 6, 4);
                lblName.Dock = DockStyle.Top;
                lblName.AutoSize = false;
                lblName.Height = 20;
                // The bold font is derived from the panel's font as it is when the constructor
                // runs.
                lblName.Font = new Font(Font, FontStyle.Bold);
                lblName.Name = "lblName";
                lblValues.Dock = DockStyle.Top;
                lblValues.AutoSize = false;
                lblValues.Height = 20;
                lblValues.Name = "lblValues";
                // With DockStyle.Top, controls added later are docked first, so lblName, added
                // after lblValues, ends up above it.
                Controls.Add(lblValues);
                Controls.Add(lblName);
            }

            /// <summary>
            /// Die angezeigte Konstruktion (null: leer).
            /// </summary>
            public EConstruction EConstruction
            {
                get { return eConstruction; }
                set
                {
                    eConstruction = value;
                    if (value == null)
                    {
                        lblName.Text = lblValues.Text = "";
                        return;
                    }
                    // The U-value shown here uses the global Rsi, Rse and heat flux direction of
                    // DBModule, not any print settings of the construction.
                    double uValue = value.CalculateUValue(DBModule.Rsi, DBModule.Rse, DBModule.HeatFluxDirection, false);
                    int layers = 0;
                    // Entries with a posInLayer above 1 are not counted; for posInLayer values 1,
                    // 2, 1 the count is 2.
                    foreach (EConstructionLayer layer in value.layerList)
                        if (layer.posInLayer <= 1)
                            layers++;
                    lblName.Text = value.name;
                    // ELoc.Get takes a key and a German fallback format; {0:N3} prints the U-value
                    // with three decimals and {1:N1} the thickness with one.
                    lblValues.Text = string.Format(ELoc.Get("DBModule.FormConstr.Info", "U-Wert: {0:N3} W/(m²K)   Dicke: {1:N1} mm   Schichten: {2}"),
                        uValue, value.GetTotalThickness(), layers);
                }
            }
        }

        /// <summary>
        /// Das Info-Panel oben im Dialog.
        /// </summary>
        public ConstructionInfoPanel infoPanel;

        public FormConstr()
        {
            Text = ELoc.Get("DBModule.FormConstr.Construction", "Konstruktion");
            infoPanel = new ConstructionInfoPanel { Dock = DockStyle.Top, Name = "infoPanel" };
            Controls.Add(infoPanel);
        }

        /// <summary>
        /// Gibt eine Konstruktion in den Bericht aus: Zeichnung (nach construction.printArgs), Schichtenfolge mit
        /// Dicke, λ und R, und den U-Wert.
        /// </summary>
        /// <param name="title">Überschrift (nur ohne singleMode)</param>
        /// <param name="uValue">der ausgegebene U-Wert [W/(m²K)]</param>
        /// <param name="singleMode">true: der Aufrufer hat Überschrift, Name und U-Wert schon ausgegeben</param>
        public static void PrintConstruction(Reporting.Reporting reporting, EConstruction construction, string title, double uValue,
            bool singleMode, double Rsi, double Rse)
        {
            // With singleMode the caller has already written headline, name and U-value, so both
            // this opening block and the closing U-value block are skipped.
            if (!singleMode)
            {
                if (!string.IsNullOrEmpty(title))
                    reporting.AddHeadline(title, RpHeadlineType.Head3);
                reporting.AddText("|" + construction.name + "|B", true);
            }

            // Zeichnung
            double width = Math.Min(Reporting.Reporting.MaximumWidth, 170);
            // The drawing is at most 170 mm wide, and narrower when the report's MaximumWidth is
            // smaller, at a fixed 70 mm height; 170 is also the sum of the table's column widths
            // below.
            double height = 70;
            // withCaptions is set on the object DeepCopy returns rather than on construction, and
            // a missing printArgs is created first so the assignment cannot hit null.
            EConstruction drawn = (EConstruction)construction.DeepCopy();
            if (drawn.printArgs == null)
                drawn.printArgs = new EConstruction.PrintArgs();
            drawn.printArgs.withCaptions = true;
            // The lambda captures drawn, width and height, so the drawing uses these values
            // whenever the report calls it.
            reporting.AddUserdraw(e => DrawConstruction(e, drawn, width, height), width, height);

            // Schichtenfolge (Schicht 1 = innen)
            RpItemTable table = reporting.AddTable(ELoc.Get("DBModule.FormConstr.Layers", "Schichtenfolge"), RpTableType.NonFixed);
            // Column widths 12 + 86 + 24 + 24 + 24 add up to 170, the same width as the drawing.
            table.SetColumns(new RpTableColumn(12, ContentAlignment.TopRight), new RpTableColumn(86, ContentAlignment.TopLeft),
                new RpTableColumn(24, ContentAlignment.TopRight), new RpTableColumn(24, ContentAlignment.TopRight),
                new RpTableColumn(24, ContentAlignment.TopRight));
            table.NumHeaderRow = 1;
            table.AddRow(ELoc.Get("DBModule.FormConstr.LayerNo", "Nr."), ELoc.Get("DBModule.FormConstr.Material", "Baustoff"),
                "d\n[mm]", "λ\n[W/(mK)]", "R\n[m²K/W]");
            // Rows follow layerList order, layer 1 being the inside.
            foreach (EConstructionLayer layer in construction.layerList)
            {
                EMaterial material = layer.Material;
                // A layer without a material gets an empty name and R, and "–" for λ.
                string name = material != null ? material.name : "";
                // Frame layers get their width appended, e.g. " (60 mm breit)" for a width of 60.
                if (layer.isFrameLayer)
                    name += string.Format(" ({0:N0} mm {1})", layer.width, ELoc.Get("DBModule.FormConstr.Wide", "breit"));
                // Air layers and compound materials show "–" instead of a λ value.
                string lambda = material == null || material.isAirLayer || material.isCompoundMaterial ? "–" : material.lambda.ToString("N3");
                // Compound materials use their stored RValueCompound; other materials compute R
                // from the layer thickness and the heat flux direction in construction.printArgs,
                // falling back to DBModule's global direction when printArgs is null.
                string r = material == null ? "" : (material.isCompoundMaterial ? material.RValueCompound : material.GetRValue(layer.thickness, construction.printArgs != null
                    ? construction.printArgs.heatFluxDirection : DBModule.HeatFluxDirection)).ToString("N3");
                // The layer number is printed only for entries with posInLayer 0 or 1; entries
                // with a higher posInLayer get an empty number cell.
                table.AddRow(layer.posInLayer <= 1 ? layer.layerNo.ToString() : "", name, layer.thickness.ToString("N1"), lambda, r);
            }

            if (!singleMode)
            {
                // uValue is printed as passed and not recomputed here; Rsi and Rse are printed
                // only to state the surface resistances the caller used.
                RpItemText rit = reporting.AddText(string.Format("U-Wert: {0:N3} W/(m|2|HK)", uValue), true);
                rit.Style.FontStyle = FontStyle.Bold;
                // UpperDistance 0 places the note directly under the U-value line.
                reporting.AddText(string.Format("(berechnet mit R|si|D = {0:N2} m|2|HK/W und R|se|D = {1:N2} m|2|HK/W)", Rsi, Rse), true).UpperDistance = 0;
            }
        }

        /// <summary>
        /// Zeichnet die Konstruktion (in ein Bild von 300 dpi) in das Rechteck des Berichts, gleich in welcher
        /// Einheit der Bericht zeichnet.
        /// </summary>
        private static void DrawConstruction(PaintEventArgs e, EConstruction construction, double widthMM, double heightMM)
        {
            const double dpi = 300;
            // Millimetres become pixels at 300 dpi, truncated: 170 mm gives 170 * 300 / 25.4 =
            // 2007.9, so 2007 pixels, and 70 mm gives 826.
            int width = (int)(widthMM * dpi / 25.4);
            int height = (int)(heightMM * dpi / 25.4);
            using (Bitmap image = new Bitmap(width, height))
            {
                using (Graphics gr = Graphics.FromImage(image))
                {
                    // The white fill gives the bitmap an opaque background before the construction
                    // paints on it.
                    gr.FillRectangle(Brushes.White, 0, 0, width, height);
                    // OnPrintToWord receives a rectangle covering the whole bitmap in pixels, so
                    // it draws at a fixed resolution regardless of the report.
                    construction.OnPrintToWord(new PaintEventArgs(gr, new Rectangle(0, 0, width, height)));
                }
                // DrawImage stretches the bitmap into e.ClipRectangle, which keeps the result
                // independent of the report's page unit and scale.
                e.Graphics.DrawImage(image, e.ClipRectangle);
            }
        }
    }
}
