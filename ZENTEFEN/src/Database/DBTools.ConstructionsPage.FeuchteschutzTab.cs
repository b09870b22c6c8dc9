/*
 * Builds two sections of the constructions page: the humidity-protection section for the Glaser
 * method, and the component-assignment section. InitFeuchteschutz creates a subform with a
 * five-column table layout. Outside check mode it adds editable inputs for the calculation norm,
 * the x-axis display, the standard climate, the roof flag, the drying reserve and the climate
 * grid; check mode adds only the fraction label. Both modes then add the drawing panel and a
 * read-only evaluation box. The modified handlers copy a control's value into eConstr.GlaserData
 * and refresh bindings, while EnableControlsFeuchteschutz shows or hides the dependent controls.
 */
namespace ZENTEFEN.Database
{
    using System.Data.SQLite;
    using System.Windows.Forms;
    using System.Drawing.Printing;
    using System.Drawing;
    using ZENTEFEN.Reporting;
    using ZENTEFEN.UI;
    using Newtonsoft;
    using ZENTEFEN.Export.IFC;
    using System.ComponentModel;
	using System.Drawing.Drawing2D;

    public static partial class DBTools
    {
        public partial class ConstructionsPage : DetailsPage
        {
            void InitFeuchteschutz()
            {
                // The long caption naming DIN 4108-3 is used when the extended setting is on, or
                // when the ZH variant of that setting is on and ShowWTA is true; otherwise the
                // short caption is used.
                string caption = (DBModuleSettings.ExtendedFeuchteschutz || (DBModuleSettings.ExtendedFeuchteschutzForZH && ShowWTA))
                    ? ELoc.Get("ConstructionsPage.HumidityProtection2", "Feuchteschutz nach DIN 4108-3")
                    : ELoc.Get("ConstructionsPage.HumidityProtection", "Feuchteschutz");
                subFormFeuchteschutz = eform.AddSubForm(StandardImage.HumidityProtection, caption);
                layoutFeuchteschutz = subFormFeuchteschutz.AddTableLayout(new ETableLayoutHints(new EColHints[]
                {
                    new EColHints(SizeType.AutoSize, 150),
                    new EColHints(SizeType.Absolute, 150),
                    new EColHints(SizeType.Absolute, 150),
                    new EColHints(SizeType.Percent, 100),
                    new EColHints(SizeType.Absolute, 200)
                }));
                layoutFeuchteschutz.AddRow();
                layoutFeuchteschutz.AddLabel(new ERenderHints(-97, -98, -99, 1, Alignment.MiddleLeft, DBSettings.headlineFont),
                    ELoc.Get("ConstructionsPage.HumidityProtectionHeadline", "Feuchteschutz nach DIN 4108-3 (Glaser-Verfahren)"), false);

                // An externally mapped help page wins; without a mapping for the key, the default
                // page name is used.
                subFormFeuchteschutz.helpTopic = externalHelpTopics.ContainsKey("HumidityProtection")
                    ? externalHelpTopics["HumidityProtection"]
                    : "HumidityProtection.htm";

                // Layout optimization is switched off before the climate grid is initialized; the
                // non-check branch sets it to false again after its rows are added.
                layoutFeuchteschutz.OptimizeLayoutPerformance = false;
                InitializeDGVClimate();
                // The input controls and their handlers are only created here outside check mode,
                // so in check mode this method leaves those control fields unset.
                if (ShowMode != ShowModes.Check)
                {
                    layoutFeuchteschutz.AddRow();
                    lblFeuchteschutzCheckHint = layoutFeuchteschutz.AddLabel(ERenderHints.RestOfRowHints, "Bitte prüfen Sie die Voraussetzungen und Randbedingungen zur Anwendbarkeit des Feuchteschutznachweises nach DIN 4108-3:2018-10", true);
                    layoutFeuchteschutz.AddRow();
                    layoutFeuchteschutz.AddLabel(null, "Berechnungsnorm", false);
                    rbgGlaserNorm = layoutFeuchteschutz.AddRadioButtonGroup(ERenderHints.RestOfRowHints, null, null, new ESelectChoice[]
                    {
                        new ESelectChoice(GlaserNorm.DIN_4108_3_2001, "DIN 4108-3:2001-07"),
                        new ESelectChoice(GlaserNorm.DIN_4108_3_2014, "DIN 4108-3:2014-11"),
                        new ESelectChoice(GlaserNorm.DIN_4108_3_2018, "DIN 4108-3:2018-10")
                    }, true, false);
                    // Delegates run in subscription order, so the norm is stored in GlaserData
                    // before EnableControlsFeuchteschutz reads GlaserData.GlaserNorm to decide
                    // visibility.
                    rbgGlaserNorm.ModifiedHandler += rbgGlaserNorm_ModifiedHandler;
                    rbgGlaserNorm.ModifiedHandler += EnableControlsFeuchteschutz;
                    layoutFeuchteschutz.AddRow();
                    layoutFeuchteschutz.AddLabel(null, "Darstellung", false);
                    var rendh3 = new ERenderHints(-97, -98, -99, 1, Alignment.BottomLeft);
                    cbGlaserXAxis = layoutFeuchteschutz.AddCheckBox(rendh3, null, "sd-Wert auf x-Achse auftragen");
                    cbGlaserXAxis.ModifiedHandler += cbGlaserXAxis_ModifiedHandler;
                    layoutFeuchteschutz.AddRow();
                    layoutFeuchteschutz.AddLabel(null, "Randbedingungen", false);
                    cbUseStandardClimate = layoutFeuchteschutz.AddCheckBox(new ERenderHints(-97, -98, 2, 1, Alignment.BottomLeft), null, "Standardwerte gemäß DIN 4108-3");
                    // Stores the flag, reloads the climate values from the construction, and, when
                    // the flag was cleared, copies the grid values back into GlaserData before
                    // redrawing. With no construction loaded, it does nothing and still reports
                    // success.
                    cbUseStandardClimate.ModifiedHandler += (a) =>
                    {
                        var cntr = eConstr;
                        if (cntr != null)
                        {
                            cntr.GlaserData.UseStandardClimate = cbUseStandardClimate.Checked;
                            InitClimateValuesFromConstruction();
                            if (! cntr.GlaserData.UseStandardClimate)
                            {
                                FillGlaserInputFromDGVClimate(eConstr.GlaserData);
                            }
                            CallDrawFeuchteschutz();
                        }
                        return true;
                    };
                    cbRoof = layoutFeuchteschutz.AddCheckBox(rendh3, null, "Dachbauteil");
                    // The roof checkbox is wired to the underlying WinForms CheckedChanged event,
                    // not to ModifiedHandler like the other inputs.
                    cbRoof.CheckBox.CheckedChanged += cbRoof_CheckedChanged;

                    layoutFeuchteschutz.AddRow();
                    lblDryingReserve = layoutFeuchteschutz.AddLabel(null, "Trocknungsreserve", false);
                    cbDryingReserve = layoutFeuchteschutz.AddCheckBox(ERenderHints.RestOfRowHints, null, "für Holzschutz nach DIN 68800 berücksichtigen");
                    // As with the norm, WithDryingReserve is written first so that the following
                    // visibility handler sees the new value.
                    cbDryingReserve.ModifiedHandler += cbDryingReserve_ModifiedHandler;
                    cbDryingReserve.ModifiedHandler += EnableControlsFeuchteschutz;
                    layoutFeuchteschutz.AddRow();
                    layoutFeuchteschutz.AddEmptyCell();
                    rbgDryingReserve = layoutFeuchteschutz.AddRadioButtonGroup(ERenderHints.RestOfRowHints, null, null, new ESelectChoice[]
                    {
                        new ESelectChoice(DryingReserveType.Walls_100, "100 g/(m²a) (für Wände)"),
                        new ESelectChoice(DryingReserveType.Roofs_250, "250 g(m²a) (für Dächer)")
                    }, true, false);
                    rbgDryingReserve.ModifiedHandler += rbgDryingReserve_ModifiedHandler;

                    layoutFeuchteschutz.AddRow();
                    // dgvClimate is set up by the InitializeDGVClimate call above, which therefore
                    // has to run before this row is added.
                    layoutFeuchteschutz.AddControlToLayout(ERenderHints.RestOfRowHints, dgvClimate);

                    layoutFeuchteschutz.AddRow();
                    lblFraction = layoutFeuchteschutz.AddLabel(new ERenderHints(-97, -98, -99, 1, Alignment.MiddleLeft), "", false);
                    // The new font keeps the label's own font family and only changes the size to
                    // 11 pt and the style to bold.
                    lblFraction.Label.Font = new Font(lblFraction.Label.Font.FontFamily, 11f, FontStyle.Bold);

                    layoutFeuchteschutz.AddRow();
                    layoutFeuchteschutz.AddEmptyCell();
                    layoutFeuchteschutz.AddRow();

                   
                    GetLargestHomogeneousPartOfConstruction();
                    layoutFeuchteschutz.OptimizeLayoutPerformance = false;
                }
                else
                {
                    layoutFeuchteschutz.AddRow();
                    lblFraction = layoutFeuchteschutz.AddLabel(new ERenderHints(-97, -98, -99, 1, Alignment.MiddleLeft), "", false);
                    lblFraction.Label.Font = new Font(lblFraction.Label.Font.FontFamily, 11f, FontStyle.Bold);

                    layoutFeuchteschutz.AddRow();

                    GetLargestHomogeneousPartOfConstruction();
                }
                drawingPanel = new DrawingPanel();
                drawingPanel.BackColor = Color.White;
                drawingPanel.ForeColor = Color.Black;
                drawingPanel.BorderStyle = BorderStyle.Fixed3D;
                drawingPanel.Dock = DockStyle.Fill;
                Glaser.InitDrawingPanel(drawingPanel);
                // The chart row has a fixed height: 200 in check mode and 400 otherwise.
                layoutFeuchteschutz.AddRow(new ERowHints(SizeType.Absolute, ShowMode == ShowModes.Check ? 200 : 400));
                layoutFeuchteschutz.AddControlToLayout(ERenderHints.RestOfRowHints, drawingPanel);

                layoutFeuchteschutz.AddRow();
                var lblEvaluation = layoutFeuchteschutz.AddLabel(new ERenderHints(-97, -98, -99, 1, Alignment.MiddleLeft), ELoc.Get("ConstructionsPage.HumidityEvaluation", "Auswertung"), false);
                lblEvaluation.Label.Font = DBSettings.headlineFont;
                layoutFeuchteschutz.AddRow();
                // The evaluation box is read-only and skipped by tab navigation, so it only shows
                // results.
                tbxEvaluation = layoutFeuchteschutz.AddMultilineTextBox(ERenderHints.RestOfRowHints, null, 12, false).TextBox;
                tbxEvaluation.ReadOnly = true;
                tbxEvaluation.TabStop = false;
            }

            /// <summary>
            /// While the form is initializing, the handler writes nothing, so loading stored values
            /// into the radio group neither alters GlaserData nor triggers a binding refresh. The
            /// cast works because the choices were built from DryingReserveType values.
            /// </summary>
            bool rbgDryingReserve_ModifiedHandler(EBaseCtrl ctrl)
            {
                if (!eform.IsInitializingForm)
                {
                    eConstr.GlaserData.dryingReserveType = (DryingReserveType)rbgDryingReserve.GetSelectedChoice();
                    eform.RefreshBindingData();
                }
                return true;
            }

            /// <summary>
            /// Recomputes visibility only for the controls that depend on the sender, or for all of
            /// them during initialization. Using |= instead of || keeps every SetVisible call
            /// running. For example, switching the norm from 2018 to 2014 hides the drying-reserve
            /// label and checkbox and sets modified to true.
            /// </summary>
            bool EnableControlsFeuchteschutz(EBaseCtrl sender)
            {
                var modified = false;

                if (sender == rbgGlaserNorm || eform.IsInitializingForm)
                {
                    modified |= EForm.SetVisible(eConstr.GlaserData.GlaserNorm == GlaserNorm.DIN_4108_3_2018, lblDryingReserve, cbDryingReserve);
                    // The applicability hint appears only when no glaserConditions object is
                    // present and the module setting to show Glaser conditions is on.
                    modified |= EForm.SetVisible(glaserConditions == null && DBModuleSettings.ShowGlaserConditions, lblFeuchteschutzCheckHint);
                }
                if ((sender == rbgGlaserNorm || sender == cbDryingReserve) || eform.IsInitializingForm)
                {
                    // The radio group's visibility depends only on the WithDryingReserve flag, not
                    // on the selected norm.
                    modified |= EForm.SetVisible(eConstr.GlaserData.WithDryingReserve, rbgDryingReserve);
                }
                // A relayout happens only if at least one visibility actually changed, which
                // avoids redundant layout passes when the state stays the same.
                if (modified)
                {
                    eform.PerformLayout(layoutFeuchteschutz);
                }

                // Always returns true, whether or not anything changed.
                return true;
            }

            /// <summary>
            /// The same initialization guard as for the drying-reserve type keeps the stored flag
            /// from being rewritten while controls are filled.
            /// </summary>
            bool cbDryingReserve_ModifiedHandler(EBaseCtrl ctrl)
            {
                if (!eform.IsInitializingForm)
                {
                    eConstr.GlaserData.WithDryingReserve = cbDryingReserve.Checked;
                    eform.RefreshBindingData();
                }
                return true;
            }

            /// <summary>
            /// Unlike the drying-reserve handlers, this handler and the norm handler write to
            /// GlaserData even while the form is initializing.
            /// </summary>
            bool cbGlaserXAxis_ModifiedHandler(EBaseCtrl ctrl)
            {
                eConstr.GlaserData.ShowSDOnGlaserAbscissa = cbGlaserXAxis.Checked;
                eform.RefreshBindingData();
                return true;
            }

            bool rbgGlaserNorm_ModifiedHandler(EBaseCtrl ctrl)
            {
                // The cast relies on the radio choices having been built from GlaserNorm values.
                eConstr.GlaserData.GlaserNorm = (GlaserNorm)rbgGlaserNorm.GetSelectedChoice();
                eform.RefreshBindingData();
                return true;
            }

            /// <summary>
            /// Adds the component-assignment subform with two equal percentage columns and fills it
            /// with the components tree.
            /// </summary>
            void InitCraftComponent()
            {
                subFormCraftComponent = eform.AddSubForm(StandardImage.ComponentsTree, ELoc.Get("ConstructionsPage.ComponentsTree", "Bauteilzuweisung"));
                layoutCraftComponent = subFormCraftComponent.AddTableLayout(new ETableLayoutHints(new EColHints[]
                {
                    new EColHints(SizeType.Percent, 100),
                    new EColHints(SizeType.Percent, 100)
                }));
                subFormCraftComponent.helpTopic = externalHelpTopics.ContainsKey("ConstructionCrafts")
                    ? externalHelpTopics["ConstructionCrafts"]
                    : "ConstructionCrafts.htm";
                AddComponentsTree(layoutCraftComponent);
                // The catalog edit button exists only in admin mode; the empty cell in front of it
                // puts the button in the second column.
                if (DBSettings.AdminMode)
                {
                    layoutCraftComponent.AddRow();
                    layoutCraftComponent.AddEmptyCell();
                    btnEdit = layoutCraftComponent.AddButton(null, ELoc.Get("ConstructionsPage.EditCraftsComponentsTree", "Gewerk-Bauteil-Katalog bearbeiten"));
                    btnEdit.Click += btnEdit_Click;
                }
            }
        }
    }
}
