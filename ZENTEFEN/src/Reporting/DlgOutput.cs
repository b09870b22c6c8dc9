/*
 * Lets the user choose report contents and output settings, then renders the report as a print
 * preview, a DOCX file or an XLSX file. The shared ReportingPrintFlags object is the model: tree
 * check boxes, the general check boxes and the start-page field write into it through SetFlag, and
 * FillTree reads it back into the controls, with the filling flag keeping control events from
 * writing during that refill. The settings tabs are EForms bound to ReportingSettings and built by
 * ReportingSettingsDlgHelper. Print profiles load and save the flags as key-value text files.
 * Every output calls MakeReport with its own margins, which has ReportProcessor generate the
 * report from the current flags and variant.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZENTEFEN.PDM;
using ZENTEFEN.Tools;
using ZENTEFEN.UI;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Ausgabe-Dialog: Auswahl der Berichtsinhalte (Baum der Berichtsart mit den ReportingPrintFlags als Haken,
    /// Optionen unter den Segmenten), allgemeine Druckoptionen, Druckprofil laden/speichern, Einstellungen der
    /// Druck- und Word-Ausgabe (ReportingSettingsDlgHelper), dann Vorschau oder Word-Datei (DOCX).
    /// </summary>
    public class DlgOutput<ReportType, VariantType> : Form
        where ReportType : ReportTypeBase
        where VariantType : EObject
    {
        /// <summary>"Formatvorlage ...": Word-Vorlagendatei wählen (das Reporting-API blendet ihn aus)</summary>
        public readonly Button buttonSelectFormatvorlage;

        private readonly ReportType reportType;
        private readonly ReportingSettings<VariantType> reportingSettings;
        private readonly ReportingFunctions<ReportType, VariantType> reportingFunctions;
        /// <summary>
        /// The same instance is assigned to reportType and handed to ReportProcessor, so every
        /// change made in this dialog is seen by report generation.
        /// </summary>
        private readonly ReportingPrintFlags printFlags;
        private readonly ReportProcessor<ReportType, VariantType> reportProcessor;
        private readonly ReportingSettingsDlgHelper<ReportType, VariantType> settingsHelper;
        private readonly TreeView tree;
        private readonly Label labelProfile;
        private readonly CheckBox[] generalCheckBoxes;
        private readonly NumericUpDown numericStartPage;
        /// <summary>
        /// True while controls are set from code; the check box, start-page and tree handlers then
        /// do not write back into the flags.
        /// </summary>
        private bool filling;

        public DlgOutput(ReportType reportType, ReportingSettings<VariantType> reportingSettings,
            ReportingFunctions<ReportType, VariantType> reportingFunctions, ReportingPrintFlags printFlags)
        {
            this.reportType = reportType;
            this.reportingSettings = reportingSettings;
            this.reportingFunctions = reportingFunctions;
            this.printFlags = printFlags;
            // reportType receives the same flags object that the dialog edits.
            reportType.ReportingPrintFlags = printFlags;
            reportProcessor = new ReportProcessor<ReportType, VariantType>(reportType, printFlags, reportingSettings, reportingFunctions);

            // The document name is appended as ": name" only when one is set.
            Text = ELoc.Get("DlgOutput.title", "Ausgabe") + (string.IsNullOrEmpty(reportingSettings.documentName) ? "" : ": " + reportingSettings.documentName);
            ClientSize = new Size(900, 650);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };

            // Inhalt: Baum und allgemeine Optionen
            TabPage pageContent = new TabPage(ELoc.Get("DlgOutput.content", "Inhalt"));
            tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, HideSelection = false };
            tree.AfterCheck += Tree_AfterCheck;
            FlowLayoutPanel general = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 280, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(6) };
            general.Controls.Add(new Label { Text = ELoc.Get("DlgOutput.general", "Allgemein"), Font = new Font(Font, FontStyle.Bold), AutoSize = true });
            // Each Tag holds the flag name, which FillTree reads back with GetBool; the names,
            // including the leading "!" on three of them, are passed to printFlags unchanged.
            generalCheckBoxes = new[]
            {
                MakeFlagCheckBox("general.bWithHeaderAndFooter", ELoc.Get("DlgOutput.header_footer", "Kopf- und Fußzeile")),
                MakeFlagCheckBox("!titlePage", ELoc.Get("DlgOutput.header_footer_first_page", "Kopf- und Fußzeile auf der ersten Seite")),
                MakeFlagCheckBox("!general.bNoNewPageForSections", ELoc.Get("DlgOutput.new_page_sections", "Neue Seite für jeden Abschnitt")),
                MakeFlagCheckBox("!general.bNoNewPageForHeadline1", ELoc.Get("DlgOutput.new_page_headline1", "Neue Seite für jede Hauptüberschrift")),
            };
            general.Controls.AddRange(generalCheckBoxes);
            general.Controls.Add(new Label { Text = ELoc.Get("DlgOutput.start_page", "Erste Seitenzahl"), AutoSize = true });
            // The range 1 to 9999 is also the clamp FillTree applies to the stored value.
            numericStartPage = new NumericUpDown { Minimum = 1, Maximum = 9999, Width = 80 };
            numericStartPage.ValueChanged += (s, e) =>
            {
                if (!filling)
                {
                    // NumericUpDown holds a decimal, so the value is cast to int before it is
                    // stored.
                    SetFlag("general.iStartPage", (int)numericStartPage.Value);
                }
            };
            general.Controls.Add(numericStartPage);
            // MaximumSize with height 0 lets the auto-sized label wrap at 260 pixels instead of
            // growing wider.
            labelProfile = new Label { AutoSize = true, MaximumSize = new Size(260, 0), Margin = new Padding(3, 20, 3, 3) };
            general.Controls.Add(labelProfile);
            pageContent.Controls.Add(tree);
            pageContent.Controls.Add(general);
            tabs.TabPages.Add(pageContent);

            // Einstellungen der Druck- und Word-Ausgabe
            settingsHelper = new ReportingSettingsDlgHelper<ReportType, VariantType>(reportingSettings, reportingFunctions, true);
            EForm formPrint = new EForm(AddSettingsPage(tabs, ELoc.Get("DlgOutput.print_settings", "Kopfzeile und Seitenränder")), "DlgOutputPrint", reportingSettings.GetType());
            settingsHelper.InitSubformPrintSettings(formPrint, true);
            // Loading and deleting the logo change reportingSettings.headerLogo directly, then
            // redraw the picture box.
            settingsHelper.btnLoadHeaderPicture.Click += BtnLoadHeaderPicture_Click;
            settingsHelper.btnDeleteHeaderPicture.Click += (s, e) =>
            {
                reportingSettings.headerLogo = null;
                ShowHeaderLogo();
            };
            EForm formWord = new EForm(AddSettingsPage(tabs, ELoc.Get("DlgOutput.word_settings", "Word-Ausgabe")), "DlgOutputWord", reportingSettings.GetType());
            settingsHelper.InitSubformWordOutput(formWord, true);
            // Both subforms are bound to the same settings object after they are initialized; the
            // next two calls bring the Word controls and the logo preview in line with it.
            formPrint.SetBindingObject(reportingSettings);
            formWord.SetBindingObject(reportingSettings);
            settingsHelper.RefreshWordControls();
            ShowHeaderLogo();

            // Knöpfe
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 70, Padding = new Padding(4) };
            AddButton(buttons, ELoc.Get("DlgOutput.all", "Alle"), (s, e) => CheckAll(true));
            AddButton(buttons, ELoc.Get("DlgOutput.none", "Keine"), (s, e) => CheckAll(false));
            AddButton(buttons, ELoc.Get("DlgOutput.load_profile", "Druckprofil laden ..."), (s, e) => LoadProfile());
            AddButton(buttons, ELoc.Get("DlgOutput.save_profile", "Druckprofil speichern ..."), (s, e) => SaveProfile());
            buttonSelectFormatvorlage = AddButton(buttons, ELoc.Get("DlgOutput.select_template", "Formatvorlage ..."), (s, e) => SelectTemplate());
            AddButton(buttons, ELoc.Get("DlgOutput.preview", "&Vorschau"), (s, e) => Preview());
            // The Word and Excel buttons are hidden unless the settings allow that output.
            AddButton(buttons, ELoc.Get("DlgOutput.word", "&Word-Datei ..."), (s, e) => WordOutput()).Visible = reportingSettings.canDocx;
            AddButton(buttons, ELoc.Get("DlgOutput.excel", "&Excel-Datei ..."), (s, e) => ExcelOutput()).Visible = reportingSettings.canExcel;
            Button close = AddButton(buttons, ELoc.Get("DlgOutput.close", "Schließen"), (s, e) => Close());
            // Setting CancelButton makes the Escape key close the dialog.
            CancelButton = close;

            // Docking is laid out from the last added control, so the bottom button strip gets its
            // space first and the filled tab control takes the rest; the tree and the right panel
            // on the content page follow the same rule.
            Controls.Add(tabs);
            Controls.Add(buttons);

            // Runs last because it sets the general check boxes and the start-page field created
            // above.
            FillTree();
        }

        private static Panel AddSettingsPage(TabControl tabs, string title)
        {
            // The page scrolls while the returned inner panel hosts an EForm.
            TabPage page = new TabPage(title) { AutoScroll = true };
            Panel panel = new Panel { Dock = DockStyle.Fill };
            page.Controls.Add(panel);
            tabs.TabPages.Add(page);
            return panel;
        }

        private static Button AddButton(FlowLayoutPanel panel, string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            panel.Controls.Add(button);
            return button;
        }

        private CheckBox MakeFlagCheckBox(string flagName, string text)
        {
            CheckBox checkBox = new CheckBox { Text = text, Tag = flagName, AutoSize = true };
            checkBox.CheckedChanged += (s, e) =>
            {
                if (!filling)
                {
                    SetFlag(flagName, checkBox.Checked);
                }
            };
            return checkBox;
        }

        private void SetFlag(string name, object value)
        {
            // The profile is marked modified and the label refreshed only when SetValue returns
            // true.
            if (printFlags.SetValue(name, value))
            {
                reportingSettings.printFlagsProfileModified = true;
                ShowProfileName();
            }
        }

        private VariantType Variant
        {
            // The settings' current variant takes precedence; otherwise the functions are asked
            // again on every read.
            get { return reportingSettings.CurrentVariant ?? reportingFunctions.GetCurrentVariant(); }
        }

        /// <summary>
        /// Baum aus den Gruppen und Segmenten der Berichtsart, Haken aus den ReportingPrintFlags
        /// </summary>
        private void FillTree()
        {
            // Set for the whole refill so the AfterCheck and CheckedChanged handlers do not write
            // the values just read back into the flags; the finally block clears it even if
            // building the tree throws.
            filling = true;
            try
            {
                tree.BeginUpdate();
                tree.Nodes.Clear();
                // The root group gets no node of its own; its children become the top-level nodes.
                RGroup2015<ReportType, VariantType> root = reportProcessor.InitRootGroup();
                foreach (RItemOrGroupOrOption2015<ReportType, VariantType> child in root.Children)
                {
                    AddNode(tree.Nodes, child);
                }
                tree.ExpandAll();
                tree.EndUpdate();

                foreach (CheckBox checkBox in generalCheckBoxes)
                {
                    checkBox.Checked = printFlags.GetBool((string)checkBox.Tag);
                }
                // The stored value is clamped because NumericUpDown rejects values outside its
                // range; e.g. a stored 0 shows as 1, and since filling is set the flag keeps 0
                // until the user changes the field.
                numericStartPage.Value = Math.Max(1, Math.Min(9999, printFlags.GetInt("general.iStartPage")));
                ShowProfileName();
            }
            finally
            {
                filling = false;
            }
        }

        private void AddNode(TreeNodeCollection nodes, RItemOrGroupOrOption2015<ReportType, VariantType> entry)
        {
            // A disabled entry is left out together with all entries below it.
            if (!entry.IsEnabled())
            {
                return;
            }
            // Item and group nodes carry their entry in Tag, option nodes carry a string, which is
            // how FlagName tells them apart.
            TreeNode node = new TreeNode(entry.Title(printFlags, Variant)) { Tag = entry, ToolTipText = entry.comment };
            if (entry.BoldNode)
            {
                node.NodeFont = new Font(tree.Font, FontStyle.Bold);
            }
            nodes.Add(node);

            if (entry is RGroup2015<ReportType, VariantType> group)
            {
                foreach (RItemOrGroupOrOption2015<ReportType, VariantType> child in group.Children)
                {
                    AddNode(node.Nodes, child);
                }
                // Set after the children are added: a group shows checked when any direct child is
                // checked, e.g. one of two items.
                node.Checked = AnyChecked(node.Nodes);
            }
            else if (!string.IsNullOrEmpty(entry.PrintFlagName))
            {
                // Only items with a flag name get a check state and option nodes.
                node.Checked = printFlags.GetBool(entry.PrintFlagName);
                foreach (RItemOption2015<ReportType, VariantType> option in entry.options2015)
                {
                    if (option.IsEnabled())
                    {
                        // The option's flag name is the item flag, a dot and the option flag, e.g.
                        // "a.b" for item "a" and option "b".
                        TreeNode optionNode = new TreeNode(option.title) { Tag = entry.PrintFlagName + "." + option.PrintFlagName };
                        optionNode.Checked = printFlags.GetBool((string)optionNode.Tag);
                        node.Nodes.Add(optionNode);
                    }
                }
            }
        }

        private static bool AnyChecked(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked)
                {
                    return true;
                }
            }
            return false;
        }

        private static string FlagName(TreeNode node)
        {
            // An option node returns its combined flag name, an item node its own flag; groups and
            // other entries return null.
            if (node.Tag is string optionFlag)
            {
                return optionFlag;
            }
            RItemOrGroupOrOption2015<ReportType, VariantType> entry = node.Tag as RItemOrGroupOrOption2015<ReportType, VariantType>;
            return entry is RItem2015<ReportType, VariantType> ? entry.PrintFlagName : null;
        }

        private void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (filling)
            {
                return;
            }
            // Set so that the child changes made by SetChecked do not re-enter this handler with
            // their own cascade; checking an item does not change its parent group's check box.
            filling = true;
            try
            {
                string flagName = FlagName(e.Node);
                if (!string.IsNullOrEmpty(flagName))
                {
                    SetFlag(flagName, e.Node.Checked);
                }
                if (e.Node.Tag is RGroup2015<ReportType, VariantType>)
                {
                    // Checking or unchecking a group applies the same state to everything below
                    // it.
                    SetChecked(e.Node.Nodes, e.Node.Checked);
                }
            }
            finally
            {
                filling = false;
            }
        }

        private void SetChecked(TreeNodeCollection nodes, bool value)
        {
            foreach (TreeNode node in nodes)
            {
                node.Checked = value;
                string flagName = FlagName(node);
                // Option nodes only have their check box changed here; their flags are not written
                // by this loop.
                if (!string.IsNullOrEmpty(flagName) && !(node.Tag is string))
                {
                    SetFlag(flagName, value);
                }
                // Only group nodes are descended into, so the option nodes under an item keep
                // their state.
                if (node.Tag is RGroup2015<ReportType, VariantType>)
                {
                    SetChecked(node.Nodes, value);
                }
            }
        }

        private void CheckAll(bool value)
        {
            // Guards the handler while SetChecked itself writes the flags of every node it
            // changes.
            filling = true;
            try
            {
                SetChecked(tree.Nodes, value);
            }
            finally
            {
                filling = false;
            }
        }

        private void ShowProfileName()
        {
            // The label shows the profile name, plus a marker when flags changed since the profile
            // was loaded or saved.
            labelProfile.Text = string.IsNullOrEmpty(reportingSettings.printFlagsProfileName)
                ? ELoc.Get("DlgOutput.no_profile", "Druckprofil: keines")
                : ELoc.Get("DlgOutput.profile", "Druckprofil: ") + reportingSettings.printFlagsProfileName
                  + (reportingSettings.printFlagsProfileModified ? ELoc.Get("DlgOutput.profile_modified", " (geändert)") : "");
        }

        private const string ProfileFilter = "Druckprofile (*.txt)|*.txt";

        private void LoadProfile()
        {
            string fileName = "";
            if (!FileDialogTools.ChooseOpenFile(ELoc.Get("DlgOutput.load_profile_title", "Druckprofil laden"), "output_settings.print_profiles_dir",
                reportingSettings.printProfilesDir, ProfileFilter, "txt", ref fileName))
            {
                return;
            }
            try
            {
                // On a read error the message is shown and the profile name and tree stay as they
                // were.
                printFlags.FillFromKeyValueFile(fileName);
            }
            catch (Exception ex)
            {
                reportingFunctions.ShowMessageBox(ex.Message);
                return;
            }
            // On success the profile name is the file name without extension, the modified mark is
            // cleared and FillTree refreshes every control from the loaded flags.
            reportingSettings.printFlagsProfileName = Path.GetFileNameWithoutExtension(fileName);
            reportingSettings.printFlagsProfileModified = false;
            FillTree();
        }

        private void SaveProfile()
        {
            // The proposed file name follows the current profile, e.g. profile "A4" suggests
            // "A4.txt".
            string fileName = string.IsNullOrEmpty(reportingSettings.printFlagsProfileName) ? "Druckprofil.txt" : reportingSettings.printFlagsProfileName + ".txt";
            if (!FileDialogTools.ChooseSaveFile(ELoc.Get("DlgOutput.save_profile_title", "Druckprofil speichern"), "output_settings.print_profiles_dir",
                reportingSettings.printProfilesDir, ProfileFilter, "txt", ref fileName))
            {
                return;
            }
            printFlags.SaveToKeyValueFile(fileName);
            reportingSettings.printFlagsProfileName = Path.GetFileNameWithoutExtension(fileName);
            reportingSettings.printFlagsProfileModified = false;
            ShowProfileName();
        }

        private void SelectTemplate()
        {
            string fileName = "";
            if (FileDialogTools.ChooseOpenFile(ELoc.Get("DlgOutput.select_template_title", "Vorlagendatei für Word-Export wählen"), reportingSettings.WordvorlagenDir,
                "Word-Dateien (*.docx;*.dotx)|*.docx;*.dotx", "docx", ref fileName))
            {
                // The path is stored in tokenized form, and the text box is updated here because
                // this change does not go through the bound form.
                reportingSettings.wordTemplateFile = reportingFunctions.MakeTokenizedPath(fileName);
                settingsHelper.wfsTemplate.UpdateTextboxFromString(reportingSettings.wordTemplateFile);
            }
        }

        private void BtnLoadHeaderPicture_Click(object sender, EventArgs e)
        {
            string fileName = "";
            if (FileDialogTools.ChooseOpenFile(ELoc.Get("DlgOutput.load_logo", "Logo für Kopfzeile laden"), "output_settings.logo_dir", "",
                "Bilder (*.png;*.jpg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif", "png", ref fileName))
            {
                // Only the chosen file path is stored; loading the image is left to
                // SyberiaPicture.
                reportingSettings.headerLogo = new SyberiaPicture { origFilePath = fileName };
                ShowHeaderLogo();
            }
        }

        private void ShowHeaderLogo()
        {
            ReportingSettingsDlgHelper<ReportType, VariantType>.DisplayPicture(settingsHelper.pbHeader, reportingSettings.headerLogo);
            settingsHelper.chbHeaderLogo_ModifiedHandler(null);
        }

        /// <summary>
        /// erzeugt den Bericht mit den gewählten Inhalten
        /// </summary>
        private Reporting MakeReport(double marginLeft, double marginRight, double marginTop, double marginBottom)
        {
            // Margins are applied after generation and differ by output: preview and Excel use the
            // print margins, Word the Word margins.
            Reporting reporting = reportProcessor.GenerateReport(printFlags, Variant, reportingSettings.footerText);
            reporting.PageMarginLeft = marginLeft;
            reporting.PageMarginRight = marginRight;
            reporting.PageMarginTop = marginTop;
            reporting.PageMarginBottom = marginBottom;
            return reporting;
        }

        private void Preview()
        {
            // The wait cursor is reset in the finally block even when building fails; on failure
            // the method returns before showing any preview.
            reportingFunctions.SetWaitCursor(true, this);
            RenderEnginePrinter renderEnginePrinter = new RenderEnginePrinter();
            try
            {
                Reporting reporting = MakeReport(reportingSettings.printPageMarginLeft, reportingSettings.printPageMarginRight,
                    reportingSettings.printPageMarginTop, reportingSettings.printPageMarginBottom);
                renderEnginePrinter.InitPrintDocument(reportingSettings.documentName ?? "export", reporting.PageMarginLeft, reporting.PageMarginRight,
                    reporting.PageMarginTop, reporting.PageMarginBottom);
                renderEnginePrinter.CreatePrintItems(reporting);
            }
            catch (Exception ex)
            {
                reportingFunctions.ShowMessageBox(ELoc.Get("DlgOutput.preview_error", "Die Vorschau kann nicht erstellt werden: ") + ex.Message);
                return;
            }
            finally
            {
                reportingFunctions.SetWaitCursor(false, this);
            }

            // The built print document and items go to the preview, which also receives the render
            // engine itself.
            using (DlgPrintPreview dlgPrintPreview = new DlgPrintPreview())
            {
                dlgPrintPreview.PrintDocument = renderEnginePrinter.printDocument;
                dlgPrintPreview.CreateTree(renderEnginePrinter.PrintItems);
                dlgPrintPreview.ShowTree = true;
                dlgPrintPreview.renderEnginePrinter = renderEnginePrinter;
                dlgPrintPreview.ShowDialog(this);
            }
            // The output dialog closes after the preview unless the settings ask to keep it open.
            if (!reportingSettings.dontCloseAfterPreview)
            {
                Close();
            }
        }

        private void WordOutput()
        {
            string name = string.IsNullOrEmpty(reportingSettings.documentName) ? "export" : reportingSettings.documentName;
            // Example: document "Bericht", variant "V1" and the time option give "Bericht_V1"
            // followed by an underscore and the current time in yyyy-MM-dd_HH-mm form, cleaned and
            // given ".docx".
            if (reportingSettings.docxNameWithVariant && Variant != null && !string.IsNullOrEmpty(Variant.name))
            {
                name += "_" + Variant.name;
            }
            if (reportingSettings.docxNameWithTime)
            {
                name += DateTime.Now.ToString("_yyyy-MM-dd_HH-mm");
            }
            string fileName = name.MakeCleanFileName() + ".docx";
            if (!FileDialogTools.ChooseSaveFile(ELoc.Get("DlgOutput.word_title", "Word-Datei erzeugen"), "output_settings.docx_output_dir",
                reportingSettings.projectsDir, "Word-Dokument (*.docx)|*.docx", "docx", ref fileName))
            {
                return;
            }

            // The report is generated on the calling thread; only the DOCX rendering runs in the
            // background worker.
            Reporting reporting = MakeReport(reportingSettings.wordPageMarginLeft, reportingSettings.wordPageMarginRight,
                reportingSettings.wordPageMarginTop, reportingSettings.wordPageMarginBottom);
            EBackgroundWorker worker = new EBackgroundWorker
            {
                ShowStatusWindow = true,
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true,
                Title = ELoc.Get("DlgOutput.word_worker", "Word-Ausgabe")
            };
            RenderEngineDocX.Config config = new RenderEngineDocX.Config
            {
                EBackgroundWorker = worker,
                OutputFileName = fileName,
                TemplateFileName = TemplateFileName(),
                TableOfContentDepth = 2,
                PrintHeaderAndFooter = printFlags.GetBool("general.bWithHeaderAndFooter"),
                GenerateHeaderAndFooter = !reportingSettings.wordHeaderAndFooterFromTemplate,
                HeaderText = reportingSettings.wordHeaderText,
                HeaderFontName = reportingSettings.wordHeaderFontName,
                HeaderFontSizeInHalfPoints = reportingSettings.wordHeaderSizeInPt > 0 ? ((int)(reportingSettings.wordHeaderSizeInPt * 2)).ToString() : null,
                HeaderImage = reportingSettings.wordHeaderUseLogo && reportingSettings.headerLogo != null && reportingSettings.headerLogo.HasPicture
                    ? reportingSettings.headerLogo.MakeImage(ELoc.Get("DlgOutput.logo", "Logo für Kopfzeile")) : null,
                FooterText = reportingSettings.footerText
            };

            // DoWork stores any failure in error, which is read after RunWorkerAsyncAndShowDialog
            // returns; an IOException gets a message asking to close the file in Word.
            string error = null;
            worker.DoWork += (s, e) =>
            {
                try
                {
                    RenderEngineDocX.RenderReport(config, reporting);
                }
                catch (IOException ex)
                {
                    error = "Ein Ein-/Ausgabefehler ist aufgetreten: \"" + ex.Message + "\"\nWenn Sie die Datei noch in Word geöffnet haben, schließen Sie sie bitte.";
                }
                catch (Exception ex)
                {
                    error = "Es ist ein Fehler bei der Wordausgabe aufgetreten: " + ex.Message;
                }
            };
            worker.RunWorkerAsyncAndShowDialog();
            if (error != null)
            {
                reportingFunctions.ShowMessageBox(error);
            }
            else
            {
                // The new file is opened only when rendering reported no error.
                WordHelper.OpenWordDocument(Text, fileName);
            }
        }

        private void ExcelOutput()
        {
            // The Excel file name comes from the document name only, without variant or time, and
            // the report uses the print margins.
            string fileName = (string.IsNullOrEmpty(reportingSettings.documentName) ? "export" : reportingSettings.documentName).MakeCleanFileName() + ".xlsx";
            if (FileDialogTools.ChooseSaveFile(ELoc.Get("DlgOutput.excel_title", "Excel-Datei erzeugen"), "output_settings.excel_output_dir",
                reportingSettings.projectsDir, "Excel-Arbeitsmappe (*.xlsx)|*.xlsx", "xlsx", ref fileName))
            {
                Reporting reporting = MakeReport(reportingSettings.printPageMarginLeft, reportingSettings.printPageMarginRight,
                    reportingSettings.printPageMarginTop, reportingSettings.printPageMarginBottom);
                new RenderEngineExcel().RenderExcelReport(reporting, fileName, true, true);
            }
        }

        /// <summary>
        /// Vorlagendatei aus den Einstellungen, sonst DocXTemplate.docx neben dem Programm
        /// </summary>
        private string TemplateFileName()
        {
            // A configured template is made absolute and used if the file exists; otherwise
            // DocXTemplate.docx in the folder of the assembly defining Reporting is used, and null
            // if neither file exists.
            string template = string.IsNullOrEmpty(reportingSettings.wordTemplateFile) ? null : reportingFunctions.MakeAbsolutePath(reportingSettings.wordTemplateFile);
            if (template != null && File.Exists(template))
            {
                return template;
            }
            string defaultTemplate = Path.Combine(Path.GetDirectoryName(typeof(Reporting).Assembly.Location), "DocXTemplate.docx");
            return File.Exists(defaultTemplate) ? defaultTemplate : null;
        }
    }
}
