/*
 * Lets the user edit a consulting report's list of Word text modules and the parameter choices for
 * each module, then merges them into a .docx report or updates an existing one. When a binding
 * object arrives, OnAfterSetBindingObject reloads the variant choices, rescans any changed .docx
 * modules for tokens and fills the module grid. Selecting a module row loads its parameters into
 * the second grid, whose combo-box columns write the choices back into each Parameter. Generating
 * or updating first validates every module file and the template, then rescans the modules, builds
 * WordReportModule entries and hands them to ReportMergerDocX; the completion handler then shows a
 * message or opens the result in Word. The static settings and functions fields hold the values
 * passed to the most recent constructor call, and the static helpers read them from there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ZENTEFEN.PDM;
using ZENTEFEN.Tools;
using ZENTEFEN.UI;
using ZENTEFEN.UI.Frontend;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

namespace ZENTEFEN.Reporting
{
    public class FormConsultingReport2<ReportType, VariantType> : EForm 
        where ReportType : ReportTypeBase
        where VariantType : EObject
    {
        /// <summary>
        /// Panel holding the finished table layout; it is assigned as the last step of the
        /// constructor so the caller can place it.
        /// </summary>
        public readonly Panel PanelETableLayout;
        private readonly DlgConsultingReport2<ReportType, VariantType> _dlgConsultingReport2;
        private readonly ETextBox _textBoxTemplate;
        private readonly EButton _btnModuleUp;
        private readonly EButton _btnModuleDown;
        private readonly EButton _btnAddModule;
        private readonly EButton _btnRemoveModule;
        private readonly EButton _btnModuleFile;
        private readonly EButton _btnModuleOpenWord;
        private readonly EButton _btnGenerateReport;
        private readonly EButton _btnClose;
        private readonly ELabel _lblHeaderParameter;
        private readonly EDataGrid<EpassConsultingReport.Module> _datagridModules;
        private readonly EDataGrid<EpassConsultingReport.Parameter> _datagridParameter;
        /// <summary>
        /// Bound report, assigned in OnAfterSetBindingObject; the button and grid handlers read it
        /// and assume it has already been set.
        /// </summary>
        private EpassConsultingReport _epassConsultingReport;
        /// <summary>
        /// Module of the selected row, or null when no row is selected; the open-in-Word and
        /// choose-file buttons act on it.
        /// </summary>
        private EpassConsultingReport.Module _currentModule;
        /// <summary>
        /// Variant choices reloaded on every binding; each parameter row with a variant uses this
        /// same list for its column 1 combo box.
        /// </summary>
        private List<ESelectChoice> _variantList;
        private readonly EButton _btnRenameExtensions;
        /// <summary>
        /// When true, module and template paths are shown as stored, possibly tokenized, and newly
        /// chosen files are stored as tokenized paths; it starts true only when the settings are in
        /// debug mode.
        /// </summary>
        private bool _showTokensInFilenames;
        private bool createTokensInFilenames => _showTokensInFilenames;
        /// <summary>
        /// Static, so every constructor call overwrites it for all instances of the same generic
        /// type; the static helpers rely on it being set.
        /// </summary>
        private static ReportingSettings<VariantType> reportingSettings;
        internal static ReportingFunctions<ReportType, VariantType> reportingFunctions;
        /// <summary>
        /// Report instance passed to the constructor; the merge config takes its
        /// LockTokensForUpdate and noHeaderFooterOnFirstPage flags.
        /// </summary>
        private EpassConsultingReport consultingReport;

        /// <summary>
        /// Adds a label that fills the rest of the row and returns it, so the caller can keep it
        /// and change its text later, as is done for the parameter header.
        /// </summary>
        public static ELabel AddHeadline(ETableLayout layout, string text)
            => layout.AddLabel(ReportingSettingsDlgHelper<ReportType, VariantType>.headerRestOfRowHints,
                text);

        /// <summary>
        /// Builds the whole form top to bottom in four columns (auto, stretching, auto, fixed 50
        /// pixels); the order of the AddRow calls decides where each control ends up.
        /// </summary>
        public FormConsultingReport2(DlgConsultingReport2<ReportType, VariantType> dlgConsultingReport2, Panel mainPanel,
            ReportingSettings<VariantType> _reportingSettings,
            ReportingFunctions<ReportType, VariantType> _reportingFunctions, EpassConsultingReport _consultingReport) : base(mainPanel,
            "DlgConsultingReport2", typeof(EpassConsultingReport))
        {
            _dlgConsultingReport2 = dlgConsultingReport2;
            reportingSettings = _reportingSettings;
            reportingFunctions = _reportingFunctions;
            consultingReport = _consultingReport;

            if (reportingSettings.isDebug)
            {
                _showTokensInFilenames = true;
            }

            // Table Layout

            ETableLayout tableLayout = AddTableLayout(new ETableLayoutHints(
                new EColHints(SizeType.AutoSize),
                new EColHints(SizeType.Percent, 100),
                new EColHints(SizeType.AutoSize),
                new EColHints(SizeType.Absolute, 50)
            ));

            // Modules

            AddHeadline(tableLayout, "Textmodule");

            tableLayout.AddRow();
            // rowLayout keeps the index of the first of these three rows so the module grid and
            // the up and down buttons can be placed relative to it.
            int rowLayout = tableLayout.AddRow(new ERowHints(SizeType.Absolute, 50));
            tableLayout.AddRow(new ERowHints(SizeType.Absolute, 50));
            tableLayout.AddRow(new ERowHints(SizeType.Percent, 100));
            _datagridModules = tableLayout.AddDataGrid<EpassConsultingReport.Module>(new ERenderHints(0, rowLayout, 3, 3));
            _datagridModules.SetGridColumnHints(
                new EGridColHints("Dateiname", 100, 100, false),
                new EGridColHints("Vollständiger Pfad", 300, 300, false));

            _datagridModules.DisplayRowHandler += datagridModules_DisplayRowHandler;
            _datagridModules.SelectedRowChangedHandler += datagridModules_SelectedRowChangedHandler;
            _datagridModules.DoubleClickHandler += datagridModules_DoubleClickHandler;

            // The up and down buttons sit in the fixed 50-pixel column, one in each of the two
            // 50-pixel rows beside the grid.
            _btnModuleUp = tableLayout.AddButton(new ERenderHints(3, rowLayout), "");
            _btnModuleUp.Button.TextImageRelation = TextImageRelation.Overlay;
            _btnModuleUp.Button.Image = _dlgConsultingReport2.ImgUp;
            _btnModuleUp.Click += BtnModuleUpClick;
            _btnModuleDown = tableLayout.AddButton(new ERenderHints(3, rowLayout+1), "");
            _btnModuleDown.Button.TextImageRelation = TextImageRelation.Overlay;
            _btnModuleDown.Button.Image = _dlgConsultingReport2.ImgDown;
            _btnModuleDown.Click += BtnModuleDownClick;

            tableLayout.AddRow();

            EFlowLayoutPanel flCtrlModules = tableLayout.AddFlowLayoutPanel();
            _btnAddModule = flCtrlModules.AddButton("Hinzufügen ...");
            _btnAddModule.Click += BtnAddModuleClick;
            _btnRemoveModule = flCtrlModules.AddButton("Löschen");
            _btnRemoveModule.Click += BtnRemoveModuleClick;
            _datagridModules.DeleteButton = _btnRemoveModule.Button;
            _btnModuleFile = flCtrlModules.AddButton("Datei wählen ...");
            _btnModuleFile.Click += BtnModuleFileClick;
            _btnModuleOpenWord = flCtrlModules.AddButton("Mit Word bearbeiten ...");
            _btnModuleOpenWord.Click += BtnModuleOpenWordClick;
            _btnRenameExtensions = flCtrlModules.AddButton("Dateierweiterungen auf docx umstellen");
            _btnRenameExtensions.Click += BtnRenameExtensionsClick;
            EButton btnRenameModulesFiles = flCtrlModules.AddButton("Dateinamen ändern...");
            btnRenameModulesFiles.Click += ButtonChangeFilenamesClick;

            // Parameter

            tableLayout.AddRow(new ERowHints(SizeType.Absolute, 20));

            // The header starts with no module name; the selection handler adds the selected
            // module's name.
            _lblHeaderParameter = AddHeadline(tableLayout, GetHeaderNameTextModul(null));

            // The combo columns start with no choices; each row gets its own choices in
            // datagridParameter_DisplayRowHandler and SetParameterColumn2.
            ESelectChoice[] emptyVariantList = new ESelectChoice[0];
            rowLayout = tableLayout.AddRow(new ERowHints(SizeType.Absolute, 70));
            tableLayout.AddRow(new ERowHints(SizeType.Percent, 25));
            _datagridParameter = tableLayout.AddDataGrid<EpassConsultingReport.Parameter>(
                new ERenderHints(-97, rowLayout, -99, 2), true);
            _datagridParameter.SetGridColumnHints(
                new EGridColHints("Bezeichnung", 300, 300, false),
                new EGridColHintsComboBox("Variante", 200, 200, true, false, emptyVariantList),
                new EGridColHintsComboBox("Parameter", 200, 200, true, false, emptyVariantList));

            _datagridParameter.DisplayRowHandler += datagridParameter_DisplayRowHandler;
            _datagridParameter.ModifiedRowHandler += datagridParameter_ModifiedRowHandler;

            // Others

            tableLayout.AddRow(new ERowHints(SizeType.Absolute, 20));

            AddHeadline(tableLayout, "Sonstiges");

            tableLayout.AddRow();
            tableLayout.AddLabel(null, "Vorlagendatei (für Kopf-/Fußzeile und Formatvorlagen)");
            _textBoxTemplate = tableLayout.AddTextBox(ERenderHints.RestOfRowHints, null);
            _textBoxTemplate.ReadOnly = true;
            tableLayout.AddRow();
            tableLayout.AddLabel(null, "");
            tableLayout.AddFlowLayoutPanel().AddButton("Wählen ...").Click += BtnOpenTemplateClick;

            tableLayout.AddRow();
            tableLayout.AddLabel(null, "");
            // These checkboxes are bound by property name to fields of the bound report, which
            // DoConsultingReport later reads.
            tableLayout.AddCheckBox(ReportingSettingsDlgHelper<ReportType, VariantType>.checkBoxRestOfRowHints,
                nameof(EpassConsultingReport.noHeaderFooterOnFirstPage), "Kopf-/und Fußzeile auf erster Seite unterdrücken");

            tableLayout.AddRow();
            tableLayout.AddLabel(null, "");
            tableLayout.AddCheckBox(ReportingSettingsDlgHelper<ReportType, VariantType>.checkBoxRestOfRowHints,
                nameof(EpassConsultingReport.suppressInvalidTokenErrors), "Keine Warnung anzeigen bei Platzhaltern, die im gewählten Berechnungsverfahren nicht unterstützt werden.");

            tableLayout.AddRow();
            tableLayout.AddLabel(null, "");
            tableLayout.AddCheckBox(ReportingSettingsDlgHelper<ReportType, VariantType>.checkBoxRestOfRowHints,
                nameof(EpassConsultingReport.LockTokensForUpdate), "Platzhalter bei Ausgabe sperren, so dass Aktualisierung möglich.");

            // The token display toggle is offered only in debug mode, which is also the only case
            // where the flag starts true.
            if (reportingSettings.isDebug)
            {
                tableLayout.AddRow();
                tableLayout.AddLabel(null, "");
                ECheckBox cb = tableLayout.AddCheckBox(ReportingSettingsDlgHelper<ReportType, VariantType>.checkBoxRestOfRowHints,null,
                    "Tokens im Dateinamen anzeigen");
                cb.Checked = _showTokensInFilenames;
                cb.ModifiedHandler += CheckBoxShowTokensModified;
            }

            tableLayout.AddRow(new ERowHints(SizeType.Absolute, 30));
            tableLayout.AddRow();
            EFlowLayoutPanel flBtns = tableLayout.AddFlowLayoutPanel();
            _btnGenerateReport = flBtns.AddButton("&Beratungsbericht erstellen", BtnGenerateReportClick);
            flBtns.AddButton("Beratungsbericht aktualisieren", BtnUpdateReportClick);
            _btnClose = flBtns.AddButton("          Schließen          ");
            _btnClose.Click += BtnCloseClick;

            // Opens a non-modal list of report tokens built from a supplier created with the
            // arguments false and true.
            flBtns.AddButton("Beratungsberichts-Platzhalter", (a, b) =>
            {
                DlgWordTokens dlgWordTokens = new DlgWordTokens(reportingFunctions.MakeWordReportSupplier(false, true));
                dlgWordTokens.Show();
            });

            tableLayout.EndTableLayout();
            PanelETableLayout = tableLayout.Panel;
        }

        /// <summary>
        /// Stores the new flag, which the module display handler and the file-choosing handlers
        /// read, and then calls RefreshBindingData so the display can pick up the change.
        /// </summary>
        private bool CheckBoxShowTokensModified(EBaseCtrl ctrl)
        {
            _showTokensInFilenames = ((ECheckBox)ctrl).Checked;
            RefreshBindingData();
            return true;
        }

        /// <summary>
        /// Rewrites the stored module paths: each path is first made absolute, then every
        /// occurrence of the old prefix text is replaced. For example, old "C:\Alt" and new
        /// "D:\Neu" turn "C:\Alt\m1.docx" into "D:\Neu\m1.docx". The result is stored in absolute
        /// form.
        /// </summary>
        private void ButtonChangeFilenamesClick(object sender, EventArgs args)
        {
            DlgSearchAndReplace searchAndReplace = new DlgSearchAndReplace();
            if (searchAndReplace.ShowDialog() == DialogResult.OK)
            {
                _epassConsultingReport.modules.ForEach(module =>
                {
                    module.fileBuffer.origFilePath =
                        reportingFunctions.MakeAbsolutePath(module.fileBuffer.origFilePath).Replace(searchAndReplace.textBoxOldPrefix.Text,
                        searchAndReplace.textBoxNewPrefix.Text);
                });
                // The template path is rewritten only when a template file and its path are
                // present.
                if (_epassConsultingReport.templateFile != null && _epassConsultingReport.templateFile.origFilePath != null)
                {
                    _epassConsultingReport.templateFile.origFilePath = reportingFunctions.MakeAbsolutePath(
                            _epassConsultingReport.templateFile.origFilePath)
                        .Replace(searchAndReplace.textBoxOldPrefix.Text, searchAndReplace.textBoxNewPrefix.Text);
                }
            }

            // Runs whether or not the dialog was confirmed.
            RefreshBindingData();
        }

        /// <summary>
        /// Path.ChangeExtension only renames the stored path, for example "x\brief.doc" becomes
        /// "x\brief.docx". The files on disk are not converted, which is why the prompt asks for
        /// confirmation first.
        /// </summary>
        private void BtnRenameExtensionsClick(object sender, EventArgs e)
        {
            if (MessageBox.Show(
                    "Die Erweiterungen alles Textmodule wird auf '.docx' geändert. Führen Sie diese Funktion erst aus, nachdem Sie Ihre Textmodule konvertiert haben.\nWollen Sie fortfahren?",
                    "WELSALIN Helena", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                _epassConsultingReport.modules.ForEach(module => { module.fileBuffer.origFilePath = Path.ChangeExtension(module.fileBuffer.origFilePath, ".docx");});
                // The grid is rebound so the new extensions are shown.
                _datagridModules.SetEList(_epassConsultingReport.modules);
            }
        }

        /// <summary>
        /// Column 0 shows the module name. Column 1 shows either the stored path or its absolute
        /// form, depending on the token display flag.
        /// </summary>
        private void datagridModules_DisplayRowHandler(EDataGrid<EpassConsultingReport.Module> dataGrid, EDataGridEventArgs<EpassConsultingReport.Module> eargs)
        {
            int col = 0;
            dataGrid[eargs.row, col++] = eargs.eobj.Name;
            if (_showTokensInFilenames)
            {
                dataGrid[eargs.row, col] = eargs.eobj.fileBuffer.origFilePath;
            }
            else
            {
                dataGrid[eargs.row, col] = reportingFunctions.MakeAbsolutePath(eargs.eobj.fileBuffer.origFilePath);
            }
        }

        /// <summary>
        /// A double click behaves like the "Mit Word bearbeiten" button and opens the selected
        /// module.
        /// </summary>
        private void datagridModules_DoubleClickHandler(EDataGrid<EpassConsultingReport.Module> dataGrid, EDataGridEventArgs<EpassConsultingReport.Module> eargs)
        {
            BtnModuleOpenWordClick(null, null);
        }

        /// <summary>
        /// The row is -1 when nothing is selected. In that case the current module becomes null,
        /// the parameter grid gets an empty list and the header drops the module name.
        /// </summary>
        private void datagridModules_SelectedRowChangedHandler(EDataGrid<EpassConsultingReport.Module> dataGrid, EDataGridEventArgs<EpassConsultingReport.Module> eargs)
        {
            EnableBtns(eargs.row);
            _currentModule = eargs.row > -1 && eargs.eobj != null ? eargs.eobj : null; // Sicher ist sicher
            _datagridParameter.SetEList(eargs.row > -1 && eargs.eobj != null ? eargs.eobj.parameters : new EList<EpassConsultingReport.Parameter>());
            _lblHeaderParameter.Text = GetHeaderNameTextModul(eargs.row > -1 && eargs.eobj != null ? eargs.eobj.Name : null);
        }

        /// <summary>
        /// Copies an edited combo value into the parameter. Column 1 updates value1 and its text
        /// and then reruns SetParameterColumn2, so column 2's choices and value are set again from
        /// the updated parameter. Column 2 only updates value2 and its text.
        /// </summary>
        private void datagridParameter_ModifiedRowHandler(EDataGrid<EpassConsultingReport.Parameter> dataGrid,
            EDataGridEventArgs<EpassConsultingReport.Parameter> eargs)
        {
            if (eargs.col == 1)
            {
                eargs.eobj.value1 = dataGrid[eargs.row, eargs.col];
                eargs.eobj.value1Name = GetParameterValueName(dataGrid, eargs.row, eargs.col);
                SetParameterColumn2(eargs);
            } else if (eargs.col == 2)
            {
                eargs.eobj.value2 = dataGrid[eargs.row, eargs.col];
                eargs.eobj.value2Name = GetParameterValueName(dataGrid, eargs.row, eargs.col);
            }
        }

        private void datagridParameter_DisplayRowHandler(EDataGrid<EpassConsultingReport.Parameter> dataGrid,
            EDataGridEventArgs<EpassConsultingReport.Parameter> eargs)
        {
            EpassConsultingReport.Parameter parameter = eargs.eobj;
            // The first column shows the type name, with the name in parentheses when one is
            // present; for example, type "Typ" and name "A" give "Typ (A)".
            _datagridParameter[eargs.row, 0] = string.IsNullOrEmpty(parameter.name)
                ? parameter.typeName
                : parameter.typeName + " (" + parameter.name + ")";

            // The variant combo box is shown only for parameters that have a variant; otherwise
            // the cell is hidden.
            if (reportingFunctions.ParameterHasVariant(parameter))
            {
                List<ESelectChoice> variantList = _variantList;
                _datagridParameter.SetCellComboBoxVisible(eargs.row, 1, true);
                _datagridParameter.SetCellChoices(eargs.row, 1, variantList);
                // SetParameterInComboBox may default value1 to the first choice through the ref
                // argument. When it puts a value into the cell, the stored display text is read
                // back from that cell.
                if (SetParameterInComboBox(eargs.row, 1, ref parameter.value1, variantList))
                {
                    parameter.value1Name = GetParameterValueName(_datagridParameter, eargs.row, 1);
                }
            }
            else
            {
                _datagridParameter.SetCellComboBoxVisible(eargs.row, 1, false);
            }

            // Column 2 is set up for every row, whether or not the row has a variant.
            SetParameterColumn2(eargs);
        }

        /// <summary>
        /// Does nothing without a selected module that has a file buffer. If the absolute path does
        /// not exist, it shows a message instead of starting Word.
        /// </summary>
        private void BtnModuleOpenWordClick(object sender, EventArgs e)
        {
            if (_currentModule != null
                && _currentModule.fileBuffer != null)
            {
                string moduleFileName = reportingFunctions.MakeAbsolutePath(_currentModule.fileBuffer.origFilePath);
                if (!File.Exists(moduleFileName))
                {
                    reportingFunctions.ShowMessageBox($"Die Datei: {moduleFileName} kann nicht gefunden werden");
                    return;
                }

                WordHelper.OpenWordDocument(ZENTEFENApplicationBase.ApplicationDisplayName, moduleFileName);
            }
        }

        /// <summary>
        /// For example, "Modul1" gives "Parameter für Textmodul: Modul1", while null or "" gives
        /// the heading without a suffix.
        /// </summary>
        private static string GetHeaderNameTextModul(string p)
        {
            return !string.IsNullOrEmpty(p) ? "Parameter für Textmodul: " + p : "Parameter für Textmodul";
        }

        /// <summary>
        /// Reads the cell straight from the DataGridView, which is indexed column first and then
        /// row, and casts the cell's Value to string. A cell that is not a combo cell, a null value
        /// or any exception, including a failed cast, gives "".
        /// </summary>
        private static string GetParameterValueName(EDataGrid<EpassConsultingReport.Parameter> dataGrid, 
            int row, int col)
        {
            // ReSharper disable once EmptyGeneralCatchClause
            try
            {
                object cellValue = dataGrid.DataGridView[col, row];
                if (cellValue is DataGridViewComboBoxCell cell)
                {
                    return cell.Value != null ? (string)cell.Value : "";
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Column 2 choices come from GetParameterColumn2 for this parameter. A null list hides the
        /// combo box; otherwise the list is shown and value2 is placed in it the same way as
        /// value1.
        /// </summary>
        private void SetParameterColumn2(EDataGridEventArgs<EpassConsultingReport.Parameter> eargs)
        {
            EpassConsultingReport.Parameter parameter = eargs.eobj;
            List<ESelectChoice> variantList = reportingFunctions.GetParameterColumn2(parameter);
            if (variantList != null)
            {
                _datagridParameter.SetCellComboBoxVisible(eargs.row, 2, true);
                _datagridParameter.SetCellChoices(eargs.row, 2, variantList);
                if (SetParameterInComboBox(eargs.row, 2, ref parameter.value2, variantList))
                {
                    parameter.value2Name = GetParameterValueName(_datagridParameter, eargs.row, 2);
                }
            }
            else
            {
                _datagridParameter.SetCellComboBoxVisible(eargs.row, 2, false);
            }
        }

        /// <summary>
        /// Puts value into the cell and reports whether a value ended up there. A null value first
        /// becomes the id of the first choice, if there is one. If writing the cell throws, the
        /// value falls back to the first choice's id, and that id is written back through ref into
        /// the parameter field. For example, value null with choices [a, b] stores a.id and returns
        /// true. It returns false when the value is null and the list is empty, or when the write
        /// fails and the list is empty.
        /// </summary>
        private bool SetParameterInComboBox(int row, int col, ref object value, List<ESelectChoice> list)
        {
            bool result = false;
            if (value == null)
            {
                if (list.Count > 0)
                {
                    value = list[0].id;
                }
            }
            if (value != null)
            {
                try
                {
                    _datagridParameter[row, col] = value;
                    result = true;
                }
                catch
                {
                    if (list.Count > 0)
                    {
                        _datagridParameter[row, col] = value = list[0].id;
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Setting DialogResult on a modal dialog closes it; Cancel is used for closing.
        /// </summary>
        private void BtnCloseClick(object sender, EventArgs e)
        {
            _dlgConsultingReport2.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Checks the module files before the template and stops at the first failure, which has
        /// already shown its own message.
        /// </summary>
        private void BtnGenerateReportClick(object sender, EventArgs e)
        {
            if (!AllModuleFilenamesOk())
            {
                return;
            }

            if (!TemplateFileNameOk())
            {
                return;
            }

            reportingFunctions.CheckDate();
            // Default file name: "export.docx" when the settings have no name, otherwise
            // "Bericht_" plus the cleaned name plus ".docx".
            string fileName = string.IsNullOrEmpty(reportingSettings.name)
                ? "export.docx"
                : "Bericht_" + reportingSettings.name.MakeCleanFileName() + ".docx";
            if (FileDialogTools.ChooseSaveFile("Beratungsbericht erzeugen",
                "output_settings.consulting_report_output_dir", 
                reportingSettings.projectsDir, "Word-Dokumnent (*.docx)|*.docx", "docx", ref fileName))
            {
                // Exceptions thrown by DoConsultingReport are shown as a message instead of
                // reaching the form.
                try
                {
                    DoConsultingReport(fileName);
                }
                catch (Exception ex)
                {
                    reportingFunctions.ShowMessageBox($"Beim Erstellen des Beratungsberichts ist ein Fehler aufgetreten: '{ex.Message}'");
                }
            }
        }

        /// <summary>
        /// Runs the same checks as generating, but uses an open-file dialog, because an existing
        /// report is chosen and updated in place.
        /// </summary>
        private void BtnUpdateReportClick(object sender, EventArgs e)
        {
            if (!AllModuleFilenamesOk())
            {
                return;
            }

            if (!TemplateFileNameOk())
            {
                return;
            }

            reportingFunctions.CheckDate();
            string fileName = string.IsNullOrEmpty(reportingSettings.name) ? "export.docx" : "Bericht_" + reportingSettings.name.MakeCleanFileName() + ".docx";
            if (FileDialogTools.ChooseOpenFile("Beratungsbericht aktualisieren", "output_settings.consulting_report_output_dir",
                reportingSettings.projectsDir, "Word-Dokumnent (*.docx)|*.docx", "docx", ref fileName))
            {
                UpdateConsultingReport(fileName);
            }
        }

        /// <summary>
        /// Resolves the template to an absolute path, rescans and collects the modules, and passes
        /// everything to ReportMergerDocX.Merge. The output file name is passed both in the config
        /// and as the last argument; RunWorkerCompletedEventHandler handles completion.
        /// </summary>
        private void DoConsultingReport(string fileName)
        {
            string templateFileName = reportingFunctions.MakeAbsolutePath(_epassConsultingReport.templateFile.origFilePath);
            List<WordReportModule> wordModules = UpdateWordModules();
            new Reporting().PrintHeaderFooterOnFirstPage = !_epassConsultingReport.noHeaderFooterOnFirstPage;

            IWordReportSupplier wordReportSupplier = reportingFunctions.MakeWordReportSupplier(_epassConsultingReport.suppressInvalidTokenErrors, false);

            // Lock tokens and the first-page header flag are read from consultingReport, while
            // suppressInvalidTokenErrors comes from _epassConsultingReport.
            ReportMergerDocX<ReportType, VariantType>.Merge(new ReportMergerDocX<ReportType, VariantType>.MergeConfig()
            {
                WordReportSupplier = wordReportSupplier,
                WordReportModules = wordModules,
                OutputFilename = fileName,
                TemplateFilename = templateFileName,
                UpdateFieldsOnOpen = true,
                LockTokensForUpdate = consultingReport.LockTokensForUpdate,
                UseSpecialHeaderAndFooterForFirstPage = consultingReport.noHeaderFooterOnFirstPage
            }, RunWorkerCompletedEventHandler, fileName);
        }

        /// <summary>
        /// Like DoConsultingReport, but the update config takes no template; only the supplier, the
        /// modules and the file to update are passed.
        /// </summary>
        private void UpdateConsultingReport(string fileName)
        {
            List<WordReportModule> wordModules = UpdateWordModules();
            new Reporting().PrintHeaderFooterOnFirstPage = !_epassConsultingReport.noHeaderFooterOnFirstPage;

            IWordReportSupplier wordReportSupplier = reportingFunctions.MakeWordReportSupplier(_epassConsultingReport.suppressInvalidTokenErrors, false);

            ReportMergerDocX<ReportType, VariantType>.Update(new ReportMergerDocX<ReportType, VariantType>.UpdateConfig()
            {
                WordReportSupplier = wordReportSupplier,
                WordReportModules = wordModules,
                OutputFilename = fileName
            }, RunWorkerCompletedEventHandler, fileName);
        }

        /// <summary>
        /// Shows the result's message if it has one; otherwise it opens the produced file in Word.
        /// </summary>
        private static void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            ReportMergerDocX<ReportType, VariantType>.MergeAndUpdateResult result = runWorkerCompletedEventArgs.Result as ReportMergerDocX<ReportType, VariantType>.MergeAndUpdateResult;

            if (result.MessageToShow != null)
            {
                reportingFunctions.ShowMessageBox(result.MessageToShow);
            }
            else
            {
                WordHelper.OpenWordDocument(ZENTEFENApplicationBase.ApplicationDisplayName, result.Filename);
            }
        }

        /// <summary>
        /// Rescans only modules whose path ends in ".docx" (in any case) and whose file exists and
        /// was written at or after the last check, merging the new tokens into the old list. For
        /// example, with a last check at 10:00, a file saved at 10:05 is rescanned and one saved at
        /// 09:00 is skipped. errors is set if any rescan fails; modified is set for every rescan
        /// attempted, including failed ones.
        /// </summary>
        private void UpdateModules(out bool errors, out bool modified)
        {
            errors = false;
            modified = false;
            foreach (EpassConsultingReport.Module module in _epassConsultingReport.modules)
            {
                string moduleFileName = reportingFunctions.MakeAbsolutePath(module.fileBuffer.origFilePath);
                if (Path.GetExtension(moduleFileName)?.ToLower() == ".docx"
                    && ParameterListHasToBeUpdated(moduleFileName, module))
                {
                    if (!MakeModuleParameterListSuccessful(moduleFileName, module, true))
                    {
                        errors = true;
                    }

                    modified = true;
                }
            }
        }

        /// <summary>
        /// Rescans changed modules first and rebinds the grid if anything was rescanned, so the
        /// updated parameters are shown. It then converts the modules in order and stops at the
        /// first one whose file is missing, returning the modules collected up to that point.
        /// </summary>
        private List<WordReportModule> UpdateWordModules()
        {
            List<WordReportModule> wordModules = new List<WordReportModule>();
            UpdateModules(out var _, out var modified);
            if (modified)
            {
                _datagridModules.SetEList(_epassConsultingReport.modules);
            }
            foreach (EpassConsultingReport.Module module in _epassConsultingReport.modules)
            {
                WordReportModule wordModule = MakeWordReportModule(module);
                if (wordModule == null)
                {
                    return wordModules;
                }
                wordModules.Add(wordModule);
            }

            return wordModules;
        }

        /// <summary>
        /// Resolves a possibly tokenized path and turns each WordHelper error code into its own
        /// message, using description (for example "Textmodul Nummer 2") in the not-found case. An
        /// error code with no case throws. It returns true only for Ok.
        /// </summary>
        private static bool FilenameOk(string tokenizedFileName, string description)
        {
            string fileName = reportingFunctions.MakeAbsolutePath(tokenizedFileName);
            WordHelper.Result result = WordHelper.FileDoesExistAndIsValidDocxFileAndCanBeOpened(fileName);
            switch (result.ErrorCode)
            {
                case WordHelper.ErrorCode.FilenameIsEmpty:
                case WordHelper.ErrorCode.DoesNotExist:
                    reportingFunctions.ShowMessageBox($"Die Datei '{fileName}' ({description}) wurde nicht gefunden. Der Beratungsbericht kann daher nicht erstellt werden.");
                    break;
                case WordHelper.ErrorCode.IsNotDocx:
                    reportingFunctions.ShowMessageBox("WELSALIN Helena erzeugt nur nohc Word-Dateien im neuen docx-Format");
                    break;
                case WordHelper.ErrorCode.NoAccess:
                    reportingFunctions.ShowMessageBox($"Die Datei '{fileName}' konnte nicht geöffnet werden, es ist ein Ein-/Ausgabefehler aufgetreten: '{result.Exception.Message}'\nWenn Sie die Datei noch in Word geöffnet haben, schließen Sie sie bitte und wiederholen den Vorgang.");
                    break;
                case WordHelper.ErrorCode.WrongFormat:
                    reportingFunctions.ShowMessageBox($"Die Datei '{fileName}' konnte nicht geöffnet werden.\nDas Dateiformat ist ungültig.\n({result.Exception.Message})");
                    break;
                case WordHelper.ErrorCode.UnknownError:
                    reportingFunctions.ShowMessageBox($"Die Datei '{fileName}' konnte nicht geöffnet werden.\nFehlermeldung: '{result.Exception.Message}'");
                    break;
                case WordHelper.ErrorCode.Ok:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result.ErrorCode == WordHelper.ErrorCode.Ok;
        }

        /// <summary>
        /// Like FilenameOk, but for the template file, with separate messages for a missing file
        /// name and a file that is not .docx.
        /// </summary>
        private bool TemplateFileNameOk()
        {
            string fileName = reportingFunctions.MakeAbsolutePath(_epassConsultingReport.templateFile.origFilePath);
            WordHelper.Result result = WordHelper.FileDoesExistAndIsValidDocxFileAndCanBeOpened(fileName);
            switch (result.ErrorCode)
            {
                case WordHelper.ErrorCode.FilenameIsEmpty:
                    reportingFunctions.ShowMessageBox(
                        "Bitte wählen Sie eine Vorlagendatei. Ohne Vorlagendatei funktioniert die Erzeugung des Beratungsbericht nicht mehr.");
                    break;
                case WordHelper.ErrorCode.DoesNotExist:
                    reportingFunctions.ShowMessageBox($"Word-Vorlagendatei:{fileName} kann nicht gefunden werden.");
                    break;
                case WordHelper.ErrorCode.IsNotDocx:
                    reportingFunctions.ShowMessageBox(
                        $"Die Word-Vorlagendatei '{fileName}' muss auch in das docx-Format umgewandelt werden.");
                    break;
                case WordHelper.ErrorCode.NoAccess:
                    reportingFunctions.ShowMessageBox($"Die Datei '{fileName}' konnte nicht geöffnet werden, es ist ein Ein-/Ausgabefehler aufgetreten: '{result.Exception.Message}'\nWenn Sie die Datei noch in Word geöffnet haben, schließen Sie sie bitte und wiederholen den Vorgang.");
                    break;
                case WordHelper.ErrorCode.WrongFormat:
                    reportingFunctions.ShowMessageBox($"Die Datei '{fileName}' konnte nicht geöffnet werden.\nDas Dateiformat ist ungültig.\n({result.Exception.Message})");
                    break;
                case WordHelper.ErrorCode.UnknownError:
                    reportingFunctions.ShowMessageBox($"Die Datei '{fileName}' konnte nicht geöffnet werden.\nFehlermeldung: '{result.Exception.Message}'");
                    break;
                case WordHelper.ErrorCode.Ok:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result.ErrorCode == WordHelper.ErrorCode.Ok;
        }

        /// <summary>
        /// Numbers the modules from 1 for the message and stops at the first bad file. An empty
        /// module list passes.
        /// </summary>
        private bool AllModuleFilenamesOk()
        {
            int row = 0;
            foreach (EpassConsultingReport.Module module in _epassConsultingReport.modules)
            {
                row++;
                if (!FilenameOk(module.fileBuffer.origFilePath, "Textmodul Nummer " + row))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null after showing a message if the resolved file does not exist. Tag keeps the
        /// source module on the word module, and the token count is copied from the last scan.
        /// </summary>
        private static WordReportModule MakeWordReportModule(EpassConsultingReport.Module module)
        {
            WordReportModule wordModule = new WordReportModule();
            wordModule.DocPath = reportingFunctions.MakeAbsolutePath(module.fileBuffer.origFilePath);
            if (!File.Exists(wordModule.DocPath))
            {
             reportingFunctions.ShowMessageBox("Word-Textmodul kann nicht gefunden werden:\n" + Path.GetFileName(wordModule.DocPath));
             return null;
            }

            wordModule.Tag = module;
            wordModule.NumTokens = module.numTokens;
            return wordModule;
        }

        public override void OnAfterSetBindingObject(EObject eobj, object tag)
        {
            // The variant list is loaded first because the parameter display handler uses it.
            _variantList = reportingFunctions.GetVariantList();
            EObject bo = GetBindingObject();
            if (bo is EpassConsultingReport)
            {
                _epassConsultingReport = bo as EpassConsultingReport;
                // Rescans changed modules before binding the grid so it shows fresh parameter
                // data.
                UpdateModules(out var _, out var _);
                _datagridModules.SetEList(_epassConsultingReport.modules);
                if (_showTokensInFilenames)
                {
                    _textBoxTemplate.Text = _epassConsultingReport.templateFile.origFilePath;
                }
                else
                {
                    _textBoxTemplate.Text = reportingFunctions.MakeAbsolutePath(_epassConsultingReport.templateFile.origFilePath);
                }
            }
            // The rename button is shown only if some module's extension is ".doc" (case is
            // ignored).
            _btnRenameExtensions.Visible = _epassConsultingReport.modules.Exists(module =>
                Path.GetExtension(module.fileBuffer.origFilePath)?.ToLower() == ".doc");
            // The base implementation runs only after all of this form's own state has been
            // prepared.
            base.OnAfterSetBindingObject(eobj, tag);
        }

        /// <summary>
        /// Sets the button states from the selected row. With three modules: row 0 enables Down but
        /// not Up, row 2 enables Up but not Down, and row -1 disables all of them. This also keeps
        /// MoveUpDown inside the list.
        /// </summary>
        private void EnableBtns(int row)
        {
            _btnModuleUp.Enabled = row > 0;
            _btnModuleDown.Enabled = row >= 0 && row < _epassConsultingReport.modules.Count - 1;
            _btnRemoveModule.Enabled = _btnModuleOpenWord.Enabled =
                _btnModuleFile.Enabled = row >= 0;
        }

        /// <summary>
        /// Assigns a newly chosen file to the selected module. The path changes only if the new
        /// file scans successfully, and the scan replaces the module's parameters instead of
        /// merging them. The grid is rebound whenever a file was chosen.
        /// </summary>
        private void BtnModuleFileClick(object sender, EventArgs e)
        {
            string fileName = SelectWordFile();
            if (!string.IsNullOrEmpty(fileName))
            {
                if (_currentModule != null &&
                    MakeModuleParameterListSuccessful(fileName, _currentModule, false))
                {
                    if (createTokensInFilenames)
                    {
                        fileName = reportingFunctions.MakeTokenizedPath(fileName);
                    }
                    _currentModule.fileBuffer.origFilePath = fileName;
                }
                _datagridModules.SetEList(_epassConsultingReport.modules);
            }
        }

        /// <summary>
        /// Returns false for a missing file. The &gt;= also rescans a file whose write time equals
        /// the last check time.
        /// </summary>
        private static bool ParameterListHasToBeUpdated(string fileName, EpassConsultingReport.Module module)
        {
            return File.Exists(fileName) &&
                   File.GetLastWriteTime(fileName) >= module.lastParameterCheckTime;
        }

        /// <summary>
        /// Opens the document read-only and walks its body with FindTokens, which calls the
        /// delegate for each token found. The delegate uses only the token text: MatchToken splits
        /// it into prefix, first parameter and second parameter, and each match becomes one array.
        /// numTokens is the number of these arrays, so one token with two matches counts as two.
        /// </summary>
        private static List<string[]> FetchConsultingReportTokens(string docxFileName, out int numTokens)
        {
            string body2;
            List<string[]> result = new List<string[]>();
            using (WordprocessingDocument doc = WordprocessingDocument.Open(docxFileName, false))
            {
                ReportMergerDocX<ReportType, VariantType>.TokenFoundDelegate tokenFound =
                    (string token, Text textToChange, ReportMergerDocX<ReportType, VariantType>.TextInfo textInfo,
                        int wordmodulIdx, UintIdSupplier imageIdSupplier, StringIdSupplier partIdSupplier,
                        ref string conditional, IWordReportSupplier wordReportSupplier, bool lockTokensForUpdate,
                        WordprocessingDocument outputDocument, List<WordReportModule> wordReportModules,
                        double printWidth, EBackgroundWorker eBackgroundWorker) =>
                {
                    foreach (ReportMergerDocX<ReportType, VariantType>.TokenInfo tokenInfo in ReportMergerDocX<ReportType, VariantType>.MatchToken(token))
                    {
                        result.Add(new string[] {tokenInfo.Prefix, tokenInfo.Parameter1, tokenInfo.Parameter2});
                    }
                };

                // FindTokens takes this string by ref, so it must be initialised before the call.
                body2 = "";
                ReportMergerDocX<ReportType, VariantType>.FindTokens(doc.MainDocumentPart.Document.Body, tokenFound, -1, null, null, ref body2, null, false, null, null, 0, null);
            }

            numTokens = result.Count;
            return result;
        }

        /// <summary>
        /// Shows a wait cursor during the scan, and the finally block restores it even when a
        /// failure returns early. The token count is written straight into the module through the
        /// out argument. A failed scan only shows a message and returns false. A successful scan
        /// merges the parameters and stamps the check time, so ParameterListHasToBeUpdated skips
        /// this file until it is written again.
        /// </summary>
        private bool MakeModuleParameterListSuccessful(string fileName,
            EpassConsultingReport.Module module,
            bool mergeWithOld)
        {
            _dlgConsultingReport2.Cursor = Cursors.WaitCursor;
            try
            {
                // Fetch info
                List<string[]> resultParameterTokens;
                try
                {
                    resultParameterTokens = FetchConsultingReportTokens(fileName, out module.numTokens);
                }
                catch (IOException e)
                {
                    reportingFunctions.ShowMessageBox($"Beim Analysieren der Datei '{fileName}' ist ein Ein-/Ausgabefehler aufgetreten: '{e.Message}'\nWenn Sie die Datei noch in Word geöffnet haben, schließen Sie sie bitte und wiederholen den Vorgang.");
                    return false;
                }
                catch (Exception e)
                {
                    reportingFunctions.ShowMessageBox($"Beim Analysieren der Datei '{fileName}' ist ein Fehler aufgetreten: '{e.Message}'");
                    return false;
                }

                // Merge info
                reportingFunctions.MergeModuleParameterList(module, resultParameterTokens, mergeWithOld);
                module.lastParameterCheckTime = DateTime.Now;
                return true;
            }
            finally
            {
                _dlgConsultingReport2.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled; callers test the result with IsNullOrEmpty.
        /// </summary>
        private static string SelectWordFile()
        {
            string fileName = "";
            if (!FileDialogTools.ChooseOpenFile("Word-Datei wählen",
                reportingSettings.reportGeneratorDir, "Word-Dateien (*.docx)|*.docx", "docx", ref fileName))
            {
                return null;
            }

            return fileName;
        }

        private static IEnumerable<string> SelectWordFiles()
        {
            return FileDialogTools.ChooseOpenFileMultiSelect("Word-Datei wählen",
                reportingSettings.reportGeneratorDir, "Word-Dateien (*.docx)|*.docx", "docx");
        }

        /// <summary>
        /// Removes the selected row from the module grid.
        /// </summary>
        private void BtnRemoveModuleClick(object sender, EventArgs e)
        {
            _datagridModules.RemoveRow(_datagridModules.SelectedRowIndex);
        }

        /// <summary>
        /// Scans each chosen file and adds only those that scan successfully, selecting each new
        /// row, which refreshes the parameter grid. Files are added in sorted name order. DoEvents
        /// lets the form repaint between files.
        /// </summary>
        private void BtnAddModuleClick(object sender, EventArgs e)
        {
            List<string> fileNames = new List<string>(SelectWordFiles());
            fileNames.Sort(); // das hilft bei Modulen wie "anhang_1_1.docx" "anhang_1_2.docx"

            foreach (string fileName in fileNames)
            {
                EpassConsultingReport.Module module = new EpassConsultingReport.Module();
                if (MakeModuleParameterListSuccessful(fileName, module, false))
                {
                    module.fileBuffer.origFilePath = createTokensInFilenames ? reportingFunctions.MakeTokenizedPath(fileName) :  fileName;
                    _datagridModules.AddRow(module);
                    _datagridModules.SelectedRowIndex = _datagridModules.RowCount - 1;
                }
                Application.DoEvents();
            }
        }

        private void BtnModuleDownClick(object sender, EventArgs e)
        {
            MoveUpDown(1);
        }

        /// <summary>
        /// Moves the selected module by delta by removing it and inserting it again, then rebinds
        /// the grid and keeps the moved row selected. For example, [A, B, C] with row 1 and delta
        /// -1 becomes [B, A, C] with row 0 selected. The index is kept in range only by EnableBtns.
        /// </summary>
        private void MoveUpDown(int delta)
        {
            int selectedRowIdx = _datagridModules.SelectedRowIndex;
            EpassConsultingReport.Module eobj = _epassConsultingReport.modules[selectedRowIdx];
            _epassConsultingReport.modules.Remove(eobj);
            _epassConsultingReport.modules.Insert(selectedRowIdx + delta, eobj);
            _datagridModules.SetEList(_epassConsultingReport.modules);
            _datagridModules.SelectedRowIndex = selectedRowIdx + delta;
        }

        private void BtnModuleUpClick(object sender, EventArgs e)
        {
            MoveUpDown(-1);

        }

        /// <summary>
        /// Also accepts .dotx templates. The chosen path is stored tokenized when the flag is set,
        /// and the text box and the model receive the same string.
        /// </summary>
        private void BtnOpenTemplateClick(object sender, EventArgs e)
        {
            string fileName = "";
            if (FileDialogTools.ChooseOpenFile("Vorlagendatei wählen",
                reportingSettings.WordvorlagenDir, "Word-Dateien (*.docx;*.dotx)|*.docx;*.dotx", "docx", ref fileName))
            {
                if (createTokensInFilenames)
                {
                    fileName = reportingFunctions.MakeTokenizedPath(fileName);
                }
                _textBoxTemplate.Text = fileName;
                _epassConsultingReport.templateFile.origFilePath = fileName;
            }
        }
    }
}
