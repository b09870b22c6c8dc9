/*
 * Builds two settings panels for report output, one for print and header options and one for Word
 * export, inside EForm subforms that the caller supplies. Each panel uses the same five-column
 * table layout. When withBinding is true, every control gets the name of a reportingSettings
 * property to bind to; when it is false, the controls start unbound. Event handlers keep the
 * controls' enabled and visible states in step with each other, and both font buttons share one
 * dialog helper. WordFileSelector adds a row with a read-only path box that writes its text back
 * to reportingSettings by property name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.Win32;

using Ew = ZENTEFEN;
using ZENTEFEN.Tools;
using ZENTEFEN.PDM;
using ZENTEFEN.UI;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Holds the created controls in public fields so callers can read them or fill them. The
    /// constructor only stores its collaborators. Controls exist only after
    /// InitSubformPrintSettings or InitSubformWordOutput has run on the matching subform. Members
    /// that touch layoutWord or the Word controls need InitSubformWordOutput to have run first.
    /// </summary>
    public class ReportingSettingsDlgHelper<ReportType, VariantType> : Form
        where ReportType : ReportTypeBase
        where VariantType : EObject
    {
        /// <summary>
        /// Bold copy of the system default font, shared by the static hints below and by rhBold.
        /// </summary>
        private static readonly System.Drawing.Font defBoldFont =
            new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, FontStyle.Bold);

        /// <summary>
        /// Places a control in the next column of the current row, spanning three columns and one
        /// row. In the five-column layouts, the title box and every WordFileSelector path box use
        /// it.
        /// </summary>
        public static readonly ERenderHints threeColumnHints = new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, 3, 1);
        /// <summary>
        /// Places a check box from the next column to the end of the current row, aligned
        /// bottom-left.
        /// </summary>
        public static readonly ERenderHints checkBoxRestOfRowHints = new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, ERenderHints.flags.RestOfRow,
            1, Alignment.BOTTOM_LEFT);
        /// <summary>
        /// Same placement as checkBoxRestOfRowHints, but centre-left and in the bold default font.
        /// </summary>
        public static readonly ERenderHints headerRestOfRowHints = new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, ERenderHints.flags.RestOfRow,
            1, Alignment.CENTER_LEFT, ReportingSettingsDlgHelper<ReportType, VariantType>.defBoldFont);

        /// <summary>
        /// Set by the two Init methods. layoutWord stays null until InitSubformWordOutput runs, and
        /// RefreshWordControls uses it without a check.
        /// </summary>
        public ETableLayout layoutHeader, layoutWord;
        public WordFileSelector<ReportType, VariantType> wfsTemplate, wfsIntro, wfsOutro;
        public ETextBox tbProjektTitel;
        public ERichTextBox rtfBoxHeader;
        public PictureBox pbHeader;
        public EDecimalBox edbHeaderHeight;
        ELabel lblFont;
        EButton btnFont;
        public ECheckBox chbHeaderLogo;
        public ERadioButtonGroup booleanRadioButtonGroupWordHeaderAndFooterFromTemplate;
        public ETextBox textBoxWordHeaderText;
        public ECheckBox checkBoxWordUseHeaderRTF, checkBoxWordUseHeaderLogo;
        public ETextBox textBoxWordFontText;
        /// <summary>
        /// Last font picked with buttonSelectFont. Without binding it is the only place that choice
        /// is kept, and it seeds the dialog the next time. It stays null until a font is picked or
        /// a caller sets it.
        /// </summary>
        public System.Drawing.Font fontWordHeader;
        public ERadioButtonGroup rbgLogoUseWidth;
        public EDecimalBox edbLogoHeight, edbLogoWidth;
        public EButton btnLoadHeaderPicture, btnDeleteHeaderPicture;
        public EDecimalBox dbPrintPageMarginLeft, dbPrintPageMarginRight, dbPrintPageMarginTop, dbPrintPageMarginBottom;
        public EDecimalBox dbWordPageMarginLeft, dbWordPageMarginRight, dbWordPageMarginTop, dbWordPageMarginBottom;
        private ELabel lblWordHeaderText, lblWordFontText;
        
        /// <summary>
        /// Right-aligned bold caption in the next column of the current row, used for section
        /// headings such as the margin block.
        /// </summary>
        private readonly ERenderHints rhBold = new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, 1, 1, Alignment.TOP_RIGHT, defBoldFont);

        private EButton buttonSelectFont;

        /// <summary>
        /// When true, each Init method appends a button that copies the program-wide settings into
        /// the project settings.
        /// </summary>
        private readonly bool showFromSettingsButton;

        private ReportingSettings<VariantType> reportingSettings;
        private ReportingFunctions<ReportType, VariantType> reportingFunctions;

        /// <summary>
        /// Remembered so btnWordFromSettings_Click can refresh the Word bindings. It is still null
        /// if the Word subform was never built.
        /// </summary>
        private EForm subFormWord;

        public ReportingSettingsDlgHelper(ReportingSettings<VariantType> reportingSettings, 
            ReportingFunctions<ReportType, VariantType> reportingFunctions, bool showFromSettingsButton)
        {
            this.reportingSettings = reportingSettings;
            this.reportingFunctions = reportingFunctions;
            this.showFromSettingsButton = showFromSettingsButton;
        }

        /// <summary>
        /// Adds rows top to bottom in the order they appear on screen. Where controls need a fixed
        /// place, the row index returned by AddRow is kept so they can be placed explicitly. With
        /// withBinding false every binding name is null.
        /// </summary>
        public void InitSubformPrintSettings(EForm subFormHeader, bool withBinding)
        {
            layoutHeader = subFormHeader.AddTableLayout(new ETableLayoutHints(
                new EColHints(SizeType.AutoSize), // label
                new EColHints(SizeType.AutoSize), // single checkbox
                new EColHints(SizeType.Absolute, 80), // decimal boxes
                new EColHints(SizeType.Percent, 100), // general boxes
                new EColHints(SizeType.AutoSize))); // buttons
            layoutHeader.OptimizeLayoutPerformance = false; // must be switched off because tabbedGroupBox inside D3Splitter must have forced size at design time

            layoutHeader.AddRow(null);
            layoutHeader.AddLabel(null, "Überschrift der Titelseite", false);
            // The same pattern repeats on every bound control: it binds to the named property when
            // withBinding is true, and otherwise passes null.
            tbProjektTitel = layoutHeader.AddTextBox(threeColumnHints, withBinding ? "titlePageHeadline" : null);

             // ------------------------------------------------------------------------
             // Header section

            layoutHeader.AddRow(null);
            layoutHeader.AddLabel(null, ELoc.Get("FormGeneralProject.headerLogoHeight", "Höhe der Kopfzeile (in cm)"), false);
            edbHeaderHeight = layoutHeader.AddDecimalBox(null, withBinding ? "headerHeight" : null, new EDecimalFormat(1, 4, 0.1, 2));

            // iRow keeps the index of this 150-pixel row, so the rich text box can be placed
            // explicitly in column 1 of that row, spanning three columns, beside the hint label in
            // column 0.
            int iRow = layoutHeader.AddRow(new ERowHints(SizeType.Absolute, 150));
            layoutHeader.AddRichLabel(null, ELoc.Get("FormGeneralProject.headerRTFHint",
                "   |Text für Kopfzeile|B\n\n(Formatierten Text aus\nZwischenablage kopieren\noder Text hier eingeben)"));
            rtfBoxHeader = layoutHeader.AddRichTextBox(new ERenderHints(1, iRow, 3, 1), withBinding ? "headerRTF" : null);

            layoutHeader.AddRow(null);
            layoutHeader.AddEmptyCell();
            btnFont = layoutHeader.AddButton(null, ELoc.Get("FormGeneralProject.headerRTF_font", "Font wählen ..."));
            btnFont.Click += new System.EventHandler(btnFont_Click);
            // Goes in column 2 of the button's row and spans two columns. Its text is filled in
            // near the end of the method.
            lblFont = layoutHeader.AddLabel(new ERenderHints(2, ERenderHints.flags.CurrentRow, 
                2, 1, Alignment.TOP_LEFT), "", false);

            layoutHeader.AddRow(null);
            layoutHeader.AddLabel(null, "", false);

            layoutHeader.AddRow(null);
            layoutHeader.AddRichLabel(rhBold, ELoc.Get("FormGeneralProject.headerLogoHint", "Logo für Kopfzeile"));
            chbHeaderLogo = layoutHeader.AddCheckBox(checkBoxRestOfRowHints, 
                withBinding ? "useHeaderLogo" : null,
                ELoc.Get("FormGeneralProject.useHeaderLogo", "Logo in der Kopfzeile verwenden"));
            chbHeaderLogo.ModifiedHandler += chbHeaderLogo_ModifiedHandler;

            // Reserves the first of two rows (the second is added next) for the width/height
            // choice. Column 1 holds the radio group, spanning both rows, and column 2 holds one
            // size box per row.
            iRow = layoutHeader.AddRow(null);

            layoutHeader.AddRow(null);
            rbgLogoUseWidth = layoutHeader.AddBooleanRadioButtonGroup(new ERenderHints(1, iRow, 1, 2), 
                withBinding ? "headerLogoUseWidth" : null, "", 
                ELoc.Get("FormGeneralProject.headerLogoWidth", "Breite (in cm)"),
                ELoc.Get("FormGeneralProject.headerLogoHeight", "Höhe (in cm)"));
            rbgLogoUseWidth.ModifiedHandler += rbgLogoUseWidth_ModifiedHandler;
            // iRow++ advances after each use. If the reserved row is 7, the width box goes in row
            // 7, the height box in row 8, and the radio group covers rows 7 to 8.
            edbLogoWidth = layoutHeader.AddDecimalBox(
                new ERenderHints(2, iRow++, 1, 1),
                withBinding ? "headerLogoWidth" : null, new EDecimalFormat(1, 16, 0.1, 2));
            edbLogoHeight = layoutHeader.AddDecimalBox(
                new ERenderHints(2, iRow++, 1, 1),
                withBinding ? "headerLogoHeight" : null, new EDecimalFormat(1, 4, 0.1, 2));

            // render logoimage
            pbHeader = new PictureBox();
            // Not bound. Its image is set through DisplayPicture, and Zoom scales the logo to the
            // cell while keeping its aspect ratio.
            pbHeader.Dock = DockStyle.Fill;
            pbHeader.BorderStyle = BorderStyle.Fixed3D;
            pbHeader.SizeMode = PictureBoxSizeMode.Zoom;

            // Three rows of 30, 30 and 90 pixels. With animalHeight 3 the picture spans all of
            // them in columns 1 to 3. If iRow is 12, the picture covers rows 12 to 14, the load
            // button goes in row 12, and the delete button in row 13, both in column 4.
            iRow = layoutHeader.AddRow(new ERowHints(SizeType.Absolute, 30));
            layoutHeader.AddRow(new ERowHints(SizeType.Absolute, 30));
            layoutHeader.AddRow(new ERowHints(SizeType.Absolute, 90));
            int animalHeight = 3;
            layoutHeader.AddControlToLayout(new ERenderHints(1, iRow, 3, animalHeight), pbHeader);
            int buttonRow = iRow;
            btnLoadHeaderPicture = layoutHeader.AddButton(new ERenderHints(4, buttonRow++), "Von Datei laden ...");
            btnDeleteHeaderPicture = layoutHeader.AddButton(new ERenderHints(4, buttonRow++), "Bild entfernen");

            layoutHeader.AddRow(null);
            layoutHeader.AddLabel(null, "", false);

            // Starts the label from the rich text box's control font. Later changes come from
            // btnFont_Click.
            lblFont.Text = CreateFontName(rtfBoxHeader.RichTextBox.Font);

            // Four margin rows. Only the first has the bold caption in column 0, and the others
            // put an empty cell there so the labels and boxes stay in columns 1 and 2.
            layoutHeader.AddRow(null);
            layoutHeader.AddLabel(rhBold, "Seitenränder", false);
            layoutHeader.AddLabel(null, "links [mm]", false);
            dbPrintPageMarginLeft = layoutHeader.AddDecimalBox(null, withBinding ? "printPageMarginLeft" : null, new EDecimalFormat(1));
            layoutHeader.AddRow(null);
            layoutHeader.AddEmptyCell();
            layoutHeader.AddLabel(null, "rechts [mm]", false);
            dbPrintPageMarginRight = layoutHeader.AddDecimalBox(null, withBinding ? "printPageMarginRight" : null, new EDecimalFormat(1));
            layoutHeader.AddRow(null);
            layoutHeader.AddEmptyCell();
            layoutHeader.AddLabel(null, "oben [mm]", false);
            dbPrintPageMarginTop = layoutHeader.AddDecimalBox(null, withBinding ? "printPageMarginTop" : null, new EDecimalFormat(1));
            layoutHeader.AddRow(null);
            layoutHeader.AddEmptyCell();
            layoutHeader.AddLabel(null, "unten [mm]", false);
            dbPrintPageMarginBottom = layoutHeader.AddDecimalBox(null, withBinding ? "printPageMarginBottom" : null, new EDecimalFormat(1));

            if (showFromSettingsButton)
            {
                layoutHeader.AddRow(null);
                layoutHeader.AddEmptyCell();
                layoutHeader.AddFlowLayoutPanel().AddButton("Von Programmeinstellungen übernehmen", btnPrintHeaderFromSettings_Click);
            }

            // Closes the layout; every row must be added before this call.
            layoutHeader.EndTableLayout();
        }

        /// <summary>
        /// Stores the subform before building it, so btnWordFromSettings_Click can later tell
        /// whether a Word panel exists.
        /// </summary>
        public void InitSubformWordOutput(EForm subFormWordOutput, bool withBinding)
        {
            subFormWord = subFormWordOutput;
            layoutWord = subFormWordOutput.AddTableLayout(new ETableLayoutHints(
                            new EColHints(SizeType.AutoSize), // label
                            new EColHints(SizeType.AutoSize), // single checkbox
                            new EColHints(SizeType.Absolute, 80), // decimal boxes
                            new EColHints(SizeType.Percent, 100), // general boxes
                            new EColHints(SizeType.AutoSize))); // buttons
            layoutWord.OptimizeLayoutPerformance = false; // must be switched off because tabbedGroupBox inside D3Splitter must have forced size at design time

            // ------------------------------------------------------------------------
            // Vorlagen section

            layoutWord.AddRow(null);
            layoutWord.AddLabel(rhBold, "Vorlagendateien für Word-Export", false);
            // Each selector adds its own row with a label, a path box and buttons to layoutWord,
            // so the order of construction sets the order of the rows.
            wfsTemplate = new WordFileSelector<ReportType, VariantType>(reportingSettings, reportingFunctions, layoutWord, "Vorlagendatei", 
                withBinding ? "wordTemplateFile" : null, "Vorlagendatei für Word-Export wählen");
            wfsIntro = new WordFileSelector<ReportType, VariantType>(reportingSettings, reportingFunctions, layoutWord, "Datei für Einleitung", 
                withBinding ? "wordIntroFile" : null, "Einleitungsdatei wählen");
            wfsOutro = new WordFileSelector<ReportType, VariantType>(reportingSettings, reportingFunctions, layoutWord, "Datei für Abschlusstext", 
                withBinding ? "wordOutroFile" : null, "Abschlussdatei wählen");

            // ------------------------------------------------------------------------
            // Header section

            layoutWord.AddRow(null);
            layoutWord.AddLabel(rhBold, "Kopf- und Fußzeile", false);
            // Choosing "from template" hides the manual header controls below it; the handler
            // re-runs RefreshWordControls on every change.
            booleanRadioButtonGroupWordHeaderAndFooterFromTemplate = layoutWord.AddBooleanRadioButtonGroup(new ERenderHints() { colSpan = 3 },
                                                        withBinding ? "wordHeaderAndFooterFromTemplate" : null, null,
                                                        "Aus Vorlagendatei übernehmen", "Unten festlegen", true);

            booleanRadioButtonGroupWordHeaderAndFooterFromTemplate.ModifiedHandler +=
                delegate(EBaseCtrl ctrl)
                {
                    RefreshWordControls();
                    return true;
                };
            
            layoutWord.AddRow(null);
            lblWordHeaderText = layoutWord.AddLabel("Text für Kopfzeile");
            textBoxWordHeaderText = layoutWord.AddMultilineTextBox(
                new ERenderHints() { colSpan = 3 },
                withBinding ? "wordHeaderText" : null, 3);

            layoutWord.AddRow(null);
            layoutWord.AddEmptyCell();
            checkBoxWordUseHeaderRTF = layoutWord.AddCheckBox(null,
                                       withBinding ? "wordHeaderUseHeaderRTF" : null, "Text von den Einstellungen der Druckausgabe übernehmen");
            // The header text box is editable only while the check box is off, and it is reloaded
            // from the binding object after each toggle.
            checkBoxWordUseHeaderRTF.ModifiedHandler +=
                delegate(EBaseCtrl ctrl)
                {
                    if (checkBoxWordUseHeaderRTF.Checked)
                    {
                        textBoxWordHeaderText.Enabled = false;
                    }
                    else
                    {
                        textBoxWordHeaderText.Enabled = true; // das Bindingsystem unterstützt Enabled-Attribut nicht
                    }
                    textBoxWordHeaderText.FromBindingObject(); // Anzeige updaten

                    return true;
                };

            layoutWord.AddRow(null);
            layoutWord.AddEmptyCell();
            checkBoxWordUseHeaderLogo = layoutWord.AddCheckBox(null, 
                                        withBinding ? "wordHeaderUseLogo" : null, "Logo aus den Einstellungen der Druckausgabe verwenden");
            layoutWord.AddRow(null);
            lblWordFontText = layoutWord.AddLabel("Schriftart für Kopfzeile");
            // Display only: unbound and disabled, and filled by UpdateTextBoxWordFontText.
            textBoxWordFontText = layoutWord.AddTextBox(new ERenderHints() { colSpan = 3 }, null);
            textBoxWordFontText.Enabled = false;

            // cannot use databinding here, to use nondefault fonts a coversion from RichtextBox - Font to System.Windows.Font and back is necessary!
            buttonSelectFont = layoutWord.AddButton(null, "Schriftart wählen ...");
            // With binding, the dialog starts from the font name, size and style stored in
            // reportingSettings. If the Font constructor throws, for example on a missing name or
            // a size that is not positive, it starts from null instead. Without binding it starts
            // from fontWordHeader. A pick of Arial, 11 pt, bold stores "Arial", 11 and Bold. The
            // three-argument constructor uses points, so SizeInPoints round-trips.
            buttonSelectFont.Click += delegate(object sender, EventArgs e)
            {
                System.Drawing.Font initialFont = null;
                if (withBinding)
                {
                    try
                    {
                        initialFont = new System.Drawing.Font(reportingSettings.wordHeaderFontName,
                            reportingSettings.wordHeaderSizeInPt, reportingSettings.wordHeaderFontStyle);
                    }
                    catch (Exception)
                    {
                        // use null for conversion error
                    }
                }
                else
                {
                    initialFont = fontWordHeader;
                }
                var fontDialog = new FontDialog() { Font = initialFont };
                var selectedFont = SelectFontFromFontDialog(fontDialog);
                // Null means the dialog was cancelled or the font was rejected, so nothing
                // changes.
                if (selectedFont != null)
                {
                    fontWordHeader = selectedFont;
                    this.UpdateTextBoxWordFontText();
                    if (withBinding)
                    {
                        reportingSettings.wordHeaderFontName = fontWordHeader.Name;
                        reportingSettings.wordHeaderSizeInPt = fontWordHeader.SizeInPoints;
                        reportingSettings.wordHeaderFontStyle = fontWordHeader.Style;
                    }
                }
            };

            layoutWord.AddRow(null);
            layoutWord.AddLabel(rhBold, "Seitenränder", false);
            layoutWord.AddLabel(null, "links [mm]", false);
            dbWordPageMarginLeft = layoutWord.AddDecimalBox(null,
                withBinding ? "wordPageMarginLeft" : null, new EDecimalFormat(1));
            layoutWord.AddRow(null);
            layoutWord.AddEmptyCell();
            layoutWord.AddLabel(null, "rechts [mm]", false);
            dbWordPageMarginRight = layoutWord.AddDecimalBox(null,
                withBinding ? "wordPageMarginRight" : null, new EDecimalFormat(1));
            layoutWord.AddRow(null);
            layoutWord.AddEmptyCell();
            layoutWord.AddLabel(null, "oben [mm]", false);
            dbWordPageMarginTop = layoutWord.AddDecimalBox(null,
                withBinding ? "wordPageMarginTop" : null, new EDecimalFormat(1));
            layoutWord.AddRow(null);
            layoutWord.AddEmptyCell();
            layoutWord.AddLabel(null, "unten [mm]", false);
            dbWordPageMarginBottom = layoutWord.AddDecimalBox(null,
                withBinding ? "wordPageMarginBottom" : null, new EDecimalFormat(1));

            // Same optional copy button as on the print panel, wired to the Word handler.
            if (showFromSettingsButton)
            {
                layoutWord.AddRow(null);
                layoutWord.AddEmptyCell();
                layoutWord.AddFlowLayoutPanel().AddButton("Von Programmeinstellungen übernehmen", btnWordFromSettings_Click);
            }

            layoutWord.EndTableLayout();
        }

        /// <summary>
        /// Shows the manual header controls only when "from template" is not selected. The layout
        /// is redone only when EForm.SetVisible returns true. The selected choice is cast straight
        /// to bool.
        /// </summary>
        public void RefreshWordControls()
        {
            if (EForm.SetVisible(!(bool)booleanRadioButtonGroupWordHeaderAndFooterFromTemplate.GetSelectedChoice(), lblWordHeaderText,
                textBoxWordHeaderText, checkBoxWordUseHeaderRTF, checkBoxWordUseHeaderLogo, lblWordFontText, 
                textBoxWordFontText, buttonSelectFont))
            {
                layoutWord.PerformLayoutEForm();
            }
        }

        /// <summary>
        /// Sets SelectionFont, so only the current selection or insertion point in the header box
        /// changes, not the whole text. The label then shows the chosen font.
        /// </summary>
        private void btnFont_Click(object sender, System.EventArgs e)
        {
            var fontDialog = new FontDialog();
            var selectedFont = SelectFontFromFontDialog(fontDialog);
            if (selectedFont != null)
            {
                rtfBoxHeader.RichTextBox.SelectionFont = selectedFont;
                lblFont.Text = ReportingSettingsDlgHelper<ReportType, VariantType>.CreateFontName(selectedFont);
            }
        }
        
        /// <summary>
        /// A null fontWordHeader gives an empty text, because CreateFontName returns "" for null.
        /// </summary>
        public void UpdateTextBoxWordFontText()
        {
            textBoxWordFontText.Text = CreateFontName(fontWordHeader);
        }

        /// <summary>
        /// The delete button is enabled only while the logo is on and a picture is shown.
        /// rbgLogoUseWidth.Enabled must be set before the radio handler is called, because that
        /// handler reads it to decide which size box to enable.
        /// </summary>
        public bool chbHeaderLogo_ModifiedHandler(EBaseCtrl ctrl)
        {
            var checkd = chbHeaderLogo.Checked;
            btnLoadHeaderPicture.Enabled = checkd;
            btnDeleteHeaderPicture.Enabled = checkd && pbHeader.Image != null;
            rbgLogoUseWidth.Enabled = checkd;
            rbgLogoUseWidth_ModifiedHandler(ctrl);
            return true;
        }

        /// <summary>
        /// The picture box is not bound, so after the bindings are refreshed the logo is redrawn
        /// from the copied settings.
        /// </summary>
        private void btnPrintHeaderFromSettings_Click(object sender, System.EventArgs e)
        {
            reportingSettings.CopyPersistencySettingsToProjectSettings(false);
            layoutHeader.EForm.RefreshBindingData();
            DisplayPicture(pbHeader, reportingSettings.headerLogo);
        }

        /// <summary>
        /// Both size boxes are disabled while the group is disabled. Otherwise exactly one is
        /// enabled: true enables width, false enables height. With the group enabled and true, only
        /// edbLogoWidth can be edited.
        /// </summary>
        private bool rbgLogoUseWidth_ModifiedHandler(EBaseCtrl ctrl)
        {
            var b = (bool)rbgLogoUseWidth.GetSelectedChoice();
            edbLogoHeight.Enabled = rbgLogoUseWidth.Enabled && !b;
            edbLogoWidth.Enabled = rbgLogoUseWidth.Enabled && b;
            return true;
        }

        /// <summary>
        /// The font text is refreshed from fontWordHeader when one is held; the settings' font
        /// fields are not read here. The file selectors are reloaded by hand after the binding
        /// refresh, because their text boxes are not bound.
        /// </summary>
        private void btnWordFromSettings_Click(object sender, EventArgs e)
        {
            reportingSettings.CopyPersistencySettingsToProjectSettings(true);
            if (fontWordHeader != null)
            {
                UpdateTextBoxWordFontText();
            }
            if (subFormWord != null)
            {
                subFormWord.RefreshBindingData();
                wfsTemplate.UpdateTextboxFromProject();
                wfsIntro.UpdateTextboxFromProject();
                wfsOutro.UpdateTextboxFromProject();
            }
        }

        /// <summary>
        /// Builds a "family, size pt, style" text with German style words. Arial 10 bold italic
        /// gives "Arial, 10 pt, fett und kursiv " with a trailing space, and a plain font gives
        /// "normal ". The size is formatted with the current culture.
        /// </summary>
        private static string CreateFontName(System.Drawing.Font font)
        {
            if (font == null)
            {
                return "";
            }
            string style = "";
            if (font.Bold)
            {
                style += "fett ";
            }
            if (font.Italic)
            {
                if (style != "")
                {
                    style += "und ";
                }
                style += "kursiv ";
            }
            if (style == "")
            {
                style += "normal ";
            }
            return String.Format("{0}, {1} pt, {2}", font.FontFamily.Name, font.Size, style);
        }

        /// <summary>
        /// Returns the chosen font on OK. It returns null on cancel, and also when the dialog
        /// throws ArgumentException, after a message that only TrueType fonts can be used. Both
        /// callers treat null as "keep the current font".
        /// </summary>
        private System.Drawing.Font SelectFontFromFontDialog(FontDialog fontDialog)
        {
            try
            {
                if (fontDialog.ShowDialog() == DialogResult.OK)
                {
                    return fontDialog.Font;
                }
            }
            catch (ArgumentException)
            {
                MessageBox.Show("Es können leider nur TrueType-Schriftarten verwendet werden. Bitte wählen Sie eine andere Schriftart aus.");
            }
            return null;
        }

        /// <summary>
        /// Clears the picture box when ep is null or holds no picture. Otherwise it shows the image
        /// that ep.MakeImage builds.
        /// </summary>
        public static void DisplayPicture(PictureBox pb, SyberiaPicture ep)
        {
            if (ep == null || !ep.HasPicture)
            {
                pb.Image = null;
            }
            else
            {
                pb.Image = ep.MakeImage("Abbildung");
            }
        }
    } // end of ReportingSettingsDlgHelper class

    /// <summary>
    /// Builds one row in the given layout: a label, a read-only path box spanning three columns,
    /// and "choose" and "remove" buttons. The box is not data-bound. When a binding name is given,
    /// the ModifiedHandler writes the text into reportingSettings through Helpers.SetValue.
    /// </summary>
    public sealed class WordFileSelector<ReportType, VariantType> : Form
        where ReportType : ReportTypeBase
        where VariantType : EObject
    {
        private readonly ETextBox eTextBox;
        private readonly EButton eButton;

        /// <summary>
        /// The current box text. After either UpdateTextbox method this is the path produced by
        /// MakeAbsolutePath.
        /// </summary>
        public string FileName { get { return eTextBox.Text; } }

        /// <summary>
        /// Name of the reportingSettings property that mirrors the box. When it is null, the text
        /// lives only in the box and is read through FileName.
        /// </summary>
        private readonly string bindingNameTextBox;

        private ReportingSettings<VariantType> reportingSettings;
        private ReportingFunctions<ReportType, VariantType> reportingFunctions;

        public WordFileSelector(ReportingSettings<VariantType> reportingSettings, ReportingFunctions<ReportType, VariantType> reportingFunctions,
            ETableLayout layout, string textTextBox, string bindingNameTextBox, string fileDialogText)
        {
            this.reportingSettings = reportingSettings;
            this.reportingFunctions = reportingFunctions;
            this.bindingNameTextBox = bindingNameTextBox;
            layout.AddRow(null);
            layout.AddLabel(null, textTextBox, false);
            eTextBox = layout.AddTextBox(ReportingSettingsDlgHelper<ReportType, VariantType>.threeColumnHints, null);
            eTextBox.ReadOnly = true;
            // Read-only keeps typing out. This setting lets the ModifiedHandler below still run
            // when the buttons set Text from code.
            eTextBox.CallValueChangedHandlerWhenReadOnly = true;
            eTextBox.ModifiedHandler +=
                delegate(EBaseCtrl a)
                {
                    if (bindingNameTextBox != null)
                    {
                        Helpers.SetValue(reportingSettings, bindingNameTextBox, eTextBox.Text);
                    }
                    return true;
                };
            EFlowLayoutPanel buttonLayout = layout.AddFlowLayoutPanel();
            eButton = buttonLayout.AddButton("Datei wählen ...");
            // The open dialog starts in WordvorlagenDir and lists .docx and .dotx files. The box
            // text changes only when ChooseOpenFile returns true, so cancelling keeps the old
            // path.
            eButton.Click += delegate(object a, EventArgs b)
                {
                    var fileName = "";
                    if (FileDialogTools.ChooseOpenFile(fileDialogText, reportingSettings.WordvorlagenDir,
                    "Word-Dateien (*.docx;*.dotx)|*.docx;*.dotx", "docx", ref fileName))
                    {
                        eTextBox.Text = fileName;
                    }
                };
            // Clears the box. With a binding name, the ModifiedHandler then stores "" in the
            // settings.
            buttonLayout.AddButton("Entfernen", (a, b) =>
                {
                    eTextBox.Text = "";
                });
        }

        /// <summary>
        /// Reads the stored value by property name and shows it as an absolute path. It does
        /// nothing when no binding name was given.
        /// </summary>
        public void UpdateTextboxFromProject()
        {
            if (bindingNameTextBox != null)
            {
                var path = (string)Helpers.GetValue(reportingSettings, bindingNameTextBox);
                eTextBox.Text = reportingFunctions.MakeAbsolutePath(path);
            }
        }

        /// <summary>
        /// Shows a value passed in by the caller, converted the same way, whether or not a binding
        /// name was given.
        /// </summary>
        public void UpdateTextboxFromString(string newValue)
        {
            eTextBox.Text = reportingFunctions.MakeAbsolutePath(newValue);
        }
    }
}
