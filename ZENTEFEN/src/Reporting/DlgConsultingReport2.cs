/*
 * Hosts the report generator form in a fixed-size dialog centered on its parent. The constructor
 * fills the window with one docked panel and passes the dialog, the panel and the settings,
 * functions and consulting report to FormConsultingReport2, which builds the content into that
 * panel. Arrow images for the move-up and move-down buttons are drawn once per dialog and exposed
 * as fields.
 */
using System.Drawing;
using System.Windows.Forms;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Fenster des Report-Generators: zeigt FormConsultingReport2 (Textmodule, ihre Parameter, Vorlagendatei,
    /// Beratungsbericht erstellen/aktualisieren). Der Aufrufer bindet den Beratungsbericht mit
    /// Eform.SetBindingObject und zeigt das Fenster.
    /// </summary>
    public class DlgConsultingReport2<ReportType, VariantType> : Form
        where ReportType : ReportTypeBase
        where VariantType : EObject
    {
        public readonly FormConsultingReport2<ReportType, VariantType> Eform;

        /// <summary>Pfeilbilder der Knöpfe "Modul nach oben/unten"</summary>
        public readonly Image ImgUp = MakeArrow(true);
        public readonly Image ImgDown = MakeArrow(false);

        public DlgConsultingReport2(ReportingSettings<VariantType> reportingSettings,
            ReportingFunctions<ReportType, VariantType> reportingFunctions, EpassConsultingReport consultingReport)
        {
            Text = ELoc.Get("DlgConsultingReport2.title", "Beratungsbericht");
            ClientSize = new Size(900, 700);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Panel mainPanel = new Panel { Dock = DockStyle.Fill };
            Controls.Add(mainPanel);
            // The panel is already on the form when Eform is created, so the controls Eform adds
            // are placed inside the docked area.
            Eform = new FormConsultingReport2<ReportType, VariantType>(this, mainPanel, reportingSettings, reportingFunctions, consultingReport);
        }

        private static Image MakeArrow(bool up)
        {
            // A new 16×16 bitmap starts fully transparent, so only the filled black triangle is
            // visible; the up arrow has its tip at (8,3), the down arrow at (8,13).
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                Point[] triangle = up
                    ? new[] { new Point(8, 3), new Point(14, 12), new Point(2, 12) }
                    : new[] { new Point(2, 4), new Point(14, 4), new Point(8, 13) };
                g.FillPolygon(Brushes.Black, triangle);
            }
            return bmp;
        }
    }
}
