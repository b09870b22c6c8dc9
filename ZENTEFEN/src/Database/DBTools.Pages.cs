using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.Tools;
using ZENTEFEN.UI;

namespace ZENTEFEN.Database
{
  /// <summary>
  /// Kennungen der Registerkarten der Details-Seiten (die Id einer ESubForm).
  /// </summary>
  public enum StandardImage
  {
    GeneralData,
    Catalogs,
    AdditionalData,
    Admin,
    HumidityProtection,
    HumidityProtectionChecks,
    ComponentsTree,
    Thickness,
    LcaCategories,
    EstherFunctions,
    Layers
  }

  /// <summary>
  /// Die Registerkarte der Konstruktionsseite hat gewechselt.
  /// </summary>
  public class ConstructionsTabPageChangedEventArgs : EventArgs
  {
    public readonly ConstructionsPageTabPages tabPage;

    public ConstructionsTabPageChangedEventArgs(ConstructionsPageTabPages tabPage)
    {
      this.tabPage = tabPage;
    }
  }

  public static partial class DBTools
  {
    /// <summary>
    /// Hilfethemen, die ein Programm statt der mitgelieferten vorgibt (Schlüssel: z.B. "ConstructionCatalogs").
    /// </summary>
    public static Dictionary<string, string> externalHelpTopics = new Dictionary<string, string>();

    /// <summary>
    /// Der Titel einer Details-Seite (der Name des Eintrags) hat sich geändert.
    /// </summary>
    public class DetailsPageChangeTitleEventArgs : EventArgs
    {
      public readonly string newTitle;

      public DetailsPageChangeTitleEventArgs(string newTitle)
      {
        this.newTitle = newTitle;
      }
    }

    public delegate void DetailsPageChangeTitleEventHandler(object sender, DetailsPageChangeTitleEventArgs e);

    #region Fenster und Schaltflächen

    /// <summary>
    /// Beschriftet und zeigt die Schaltflächen eines Details-Dialogs: mit SaveOkCancel "In Datenbank speichern",
    /// "Übernehmen" und "Abbrechen", mit OkCancel nur "OK" (speichert und schließt) und "Abbrechen".
    /// </summary>
    public static void InitButtonsDetailsPage(EditPageButtons buttons, Button btnWriteToDB, Button btnSelect, Button btnCancel)
    {
      if (btnWriteToDB != null)
      {
        btnWriteToDB.Text = ELoc.Get("DBModule.DBTools.SaveDBButton", "In Datenbank speichern");
        // The write-to-database button exists only in SaveOkCancel mode; with OkCancel, the OK
        // button saves.
        btnWriteToDB.Visible = buttons == EditPageButtons.SaveOkCancel;
      }
      if (btnSelect != null)
      {
        btnSelect.Text = buttons == EditPageButtons.SaveOkCancel
          ? ELoc.Get("DBModule.DBTools.ApplyButton", "Übernehmen")
          : ELoc.Get("DBModule.DBTools.OkButton", "OK");
        btnSelect.Visible = true;
      }
      if (btnCancel != null)
      {
        btnCancel.Text = ELoc.Get("DBModule.DBTools.CancelButton", "Abbrechen");
        btnCancel.Visible = true;
      }
    }

    /// <summary>
    /// Passt Größe und Lage eines Fensters an den Arbeitsbereich des Bildschirms an, auf dem es erscheint
    /// (Fenster, die mit einer gespeicherten Größe oder Lage geöffnet werden, sollen ganz sichtbar sein).
    /// </summary>
    public static void AdjustWindowPosition(Form form)
    {
      if (form == null)
        return;
      // The owner's screen is used when there is one, so a dialog opened from a window on a second
      // monitor is fitted to that monitor.
      Control reference = form.Owner ?? (Control)form;
      Rectangle workingArea = Screen.FromControl(reference).WorkingArea;
      // An empty or negative working area gives no usable bounds, so the window is left unchanged.
      if (workingArea.Width <= 0 || workingArea.Height <= 0)
        return;

      Size size = form.Size;
      // The size is clamped before the location so that Right - Width and Bottom - Height below
      // can never fall left of or above the working area. Example: a working area of 1920x1040 and
      // a form of 2000x900 give a form of 1920x900.
      size.Width = Math.Min(size.Width, workingArea.Width);
      size.Height = Math.Min(size.Height, workingArea.Height);
      if (size != form.Size)
        form.Size = size;

      // With other start positions WinForms places the form itself when it is shown, so only a
      // manual or already shown location is moved.
      if (form.StartPosition == FormStartPosition.Manual || form.Visible)
      {
        Point location = form.Location;
        // The inner Min keeps the right edge inside and the outer Max keeps the left edge inside;
        // Max wins. Example: Left 0, Right 1920, width 800, X 1500 gives 1120; X -50 gives 0.
        location.X = Math.Max(workingArea.Left, Math.Min(location.X, workingArea.Right - size.Width));
        location.Y = Math.Max(workingArea.Top, Math.Min(location.Y, workingArea.Bottom - size.Height));
        if (location != form.Location)
          form.Location = location;
      }
    }

    /// <summary>
    /// Öffnet die Eigenschaften (den Details-Dialog) des Eintrags dataId zum Bearbeiten; mit "OK" wird er in die
    /// Datenbank geschrieben. Für das Rückgängigmachen bleiben der vorherige Stand (eDBObjectClone) und seine
    /// Kataloge (oldListCatalogIDs, catalogNodes) stehen.
    /// </summary>
    /// <returns>true, wenn der Eintrag geändert wurde</returns>
    public static bool OpenEntryProperties(int dataId, Entities entity)
    {
      EDBObject eDBObject = GetEDBObjectFromDB(entity, dataId, true);
      if (eDBObject == null)
        return false;

      // This overwrites the static catalog state on every call, so only the most recently opened
      // entry can be undone.
      GetTreeNodesCatalogs(out catalogNodes, out oldListCatalogIDs, dataId, entity);
      // The clone is taken before the dialog runs, so it holds the state from before the edit.
      eDBObjectClone = eDBObject.DeepCopy() as EDBObject;

      // Only OK counts as a change; Cancel or closing the dialog returns false.
      return ModifyEDBObject(eDBObject, EditPageButtons.OkCancel) == DialogResult.OK;
    }

    /// <summary>
    /// Zeigt den Eintrag in einem Details-Dialog (Baustoffe: FormMat, sonst ein DetailsFormBase mit der Seite der
    /// Entität) und übernimmt die Änderungen nach "OK"/"Übernehmen" in eDBObject.
    /// </summary>
    /// <param name="buttons">OkCancel: OK speichert in die Datenbank; SaveOkCancel: zusätzlich "In Datenbank speichern",
    /// "Übernehmen" übernimmt nur</param>
    /// <param name="owner">Besitzer des Dialogs (null: das aktive Fenster)</param>
    /// <param name="writeToDB">false: der Dialog schreibt nichts in die Datenbank (z.B. eine Konstruktion aus XML)</param>
    public static DialogResult ModifyEDBObject(EDBObject eDBObject, EditPageButtons buttons, IWin32Window owner = null, bool writeToDB = true)
    {
      if (eDBObject == null)
        return DialogResult.Cancel;

      using (DetailsFormBase form = CreateDetailsForm(eDBObject, buttons))
      {
        form.EDBObject = eDBObject;
        if (!writeToDB)
        {
          form.noSaveOnExit = true;
          // The button is hidden at Shown, after load has built the page and set up the buttons,
          // so that setup cannot make it visible again.
          form.Shown += (s, e) => form.Page.btnWriteToDB.Visible = false;
        }

        // Each dialog gets its own catalog nodes and ids, separate from the static ones set by
        // OpenEntryProperties.
        GetTreeNodesCatalogs(out List<TreeNode> nodes, out List<int> catalogIds, eDBObject.dbId, eDBObject.GetEntity());
        form.nodesCatalogs = nodes;
        form.listCatalogs = catalogIds;

        DialogResult result = owner != null ? form.ShowDialog(owner) : form.ShowDialog();
        // Data is copied back only on OK and only if the form holds a different instance. When the
        // form edited eDBObject itself, the changes are already in place.
        if (result == DialogResult.OK && form.EDBObject != null && !ReferenceEquals(form.EDBObject, eDBObject))
        {
          eDBObject.CopyEDBObjectData(form.EDBObject, true);
        }
        return result;
      }
    }

    /// <summary>
    /// Der Details-Dialog zu einem Eintrag.
    /// </summary>
    internal static DetailsFormBase CreateDetailsForm(EDBObject eDBObject, EditPageButtons buttons)
    {
      // Admin objects get AdminEditInPanel, which adds the languages tab.
      DetailsPageShowMode mode = (eDBObject is EMaterialAdmin || eDBObject is EConstructionAdmin || eDBObject is EClimateDataAdmin
                                  || eDBObject is EWindowAdmin || eDBObject is EGlazingAdmin)
        ? DetailsPageShowMode.AdminEditInPanel
        : DetailsPageShowMode.EditInPanel;
      if (eDBObject is EMaterial)
        return new FormMat(mode, buttons);
      return new DetailsForm(eDBObject.GetEntity(), mode, buttons);
    }

    /// <summary>
    /// Details-Dialog für Konstruktionen, Fenster, Klimadaten, Energieträger, Anlagenkomponenten und Verglasungen:
    /// die Details-Seite der Entität über den Schaltflächen von DetailsFormBase.
    /// </summary>
    internal class DetailsForm : DetailsFormBase
    {
      readonly Panel panelPage = new Panel { Dock = DockStyle.Fill };

      public DetailsForm(Entities entity, DetailsPageShowMode editMode, EditPageButtons buttonMode)
        : base(entity, editMode, buttonMode)
      {
        // A factor that is not above zero falls back to 1. Example: 1.25 gives a client area of
        // 1125x812 and a button row of 43.75.
        float scale = DBModule.SavedAutoScaleFactor > 0 ? DBModule.SavedAutoScaleFactor : 1f;
        TableLayoutPanel tlp = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2 };
        tlp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        tlp.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F * scale));
        tlp.Controls.Add(panelPage, 0, 0);
        tlp.Controls.Add(tableLayoutPanelButtons, 0, 1);
        Controls.Add(tlp);
        // The sizes are already multiplied by the saved factor, and automatic scaling would scale
        // them a second time.
        AutoScaleMode = AutoScaleMode.None;
        ClientSize = new Size((int)(900 * scale), (int)(650 * scale));
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;

        // The page is only created here. It is built in OnLoad because EDBObject is assigned after
        // the constructor has run.
        page = CreateDetailsPage(entity, editMode);
        switch (entity)
        {
          case Entities.Constructions:
            DefaultTitle = ELoc.Get("FormEConstruction.edit", "Konstruktion bearbeiten");
            savedText = ELoc.Get("FormEConstruction.objectSaved", "Die Konstruktion wurde gespeichert.");
            break;
          case Entities.Windows:
            DefaultTitle = ELoc.Get("FormEWindow.edit", "Fenster bearbeiten");
            savedText = ELoc.Get("FormEWindow.objectSaved", "Das Fenster wurde gespeichert.");
            break;
          case Entities.Climates:
            DefaultTitle = ELoc.Get("FormEClimate.edit", "Klimadaten bearbeiten");
            savedText = ELoc.Get("FormEClimate.objectSaved", "Die Klimadaten wurden gespeichert.");
            break;
          case Entities.EnergySources:
            DefaultTitle = ELoc.Get("FormEEnergySource.edit", "Energieträger bearbeiten");
            savedText = ELoc.Get("FormEEnergySource.objectSaved", "Der Energieträger wurde gespeichert.");
            break;
          case Entities.InstallationComponents:
            DefaultTitle = ELoc.Get("FormEInstComponent.edit", "Anlagenkomponente bearbeiten");
            savedText = ELoc.Get("FormEInstComponent.objectSaved", "Die Anlagenkomponente wurde gespeichert.");
            break;
          case Entities.Glazings:
            DefaultTitle = ELoc.Get("FormEGlazing.edit", "Verglasung bearbeiten");
            savedText = ELoc.Get("FormEGlazing.objectSaved", "Die Verglasung wurde gespeichert.");
            break;
          default:
            DefaultTitle = ELoc.Get("FormEDBObject.edit", "Eintrag bearbeiten");
            savedText = ELoc.Get("FormEDBObject.objectSaved", "Der Eintrag wurde gespeichert.");
            break;
        }
        AssignToCatalogText = ELoc.Get("DBModule.DetailsForm.AssignEntry", "Bitte ordnen Sie den Eintrag einem oder mehreren Katalogen zu.");
        AssignToCatalogTextButton = ELoc.Get("DBModule.DetailsForm.AssignEntryAndSave", "Bitte ordnen Sie den Eintrag einem oder mehreren Katalogen zu und drücken Sie dann erneut auf \"{0}\".");
      }

      protected override void OnLoad(EventArgs e)
      {
        base.OnLoad(e);
        // The page shows the working object, not EDBObject, so Cancel leaves the original
        // untouched.
        page.MakeDetailsPage(panelPage, EDBObject.IsReadOnlyEDBObject);
        page.SetEDBObject(eDBObjectWork);
      }

      /// <summary>
      /// Die Werte der Seite sind im Arbeitsobjekt; Konstruktionen bekommen vor dem Speichern U- und R-Wert.
      /// </summary>
      protected override bool BeforeSave()
      {
        // U and R values are recalculated so that the stored values match the current layers;
        // returning true lets the save go ahead.
        if (eDBObjectWork is EConstruction construction)
          construction.CalculateUValue(DBModule.Rsi, DBModule.Rse, DBModule.HeatFluxDirection, true);
        return true;
      }

      protected override void AfterSave()
      {
        // The component assignments are written after the base save and use the working object's
        // dbId as it stands at that point.
        base.AfterSave();
        (page as ConstructionsPage)?.WriteComponentsAssignmentsToDB(eDBObjectWork.dbId);
      }
    }

    /// <summary>
    /// Die Details-Seite einer Entität.
    /// </summary>
    internal static DetailsPage CreateDetailsPage(Entities entity, DetailsPageShowMode mode)
    {
      switch (entity)
      {
        case Entities.Materials: return new MaterialsPage(mode);
        case Entities.Constructions: return new ConstructionsPage(mode);
        case Entities.Windows: return new WindowsPage(mode);
        case Entities.Climates: return new ClimatesPage(mode);
        case Entities.EnergySources: return new EnergySourcesPage(mode);
        case Entities.InstallationComponents: return new InstComponentsPage(mode);
        case Entities.Glazings: return new GlazingsPage(mode);
        // Only the seven entities above have a page; any other value throws.
        default: throw new ArgumentOutOfRangeException(nameof(entity), entity, null);
      }
    }

    #endregion

    #region Details-Seite (Basisklasse)

    /// <summary>
    /// Die Details-Seite eines Datenbankeintrags: ein EForm, das an den Eintrag gebunden ist, mit den Registerkarten
    /// Kenndaten (eform selbst), Kataloge, weitere Angaben und (Administration) Sprachen. Im DBModul
    /// (ShowInDBModule) zeigt sie den gewählten Eintrag nur an; im Dialog (EditInPanel, AdminEditInPanel)
    /// bearbeitet sie den Arbeitsstand des Dialogs.
    /// </summary>
    public abstract class DetailsPage
    {
      /// <summary>wo und wozu die Seite gezeigt wird</summary>
      public DetailsPageShowMode ShowMode;
      /// <summary>das Formular der Seite (gebunden an den Eintrag)</summary>
      public EForm eform;
      /// <summary>das Panel, in dem die Seite liegt</summary>
      public Panel panelBackground;

      /// <summary>die erste Registerkarte (Kenndaten): das eform selbst</summary>
      public EForm subFormGeneralData;
      public ESubForm subFormCatalogs;
      public ESubForm subFormAdditionalData;
      public ESubForm subFormAdmin;

      protected internal ETableLayout layoutGeneralData;
      protected ETableLayout layoutCatalogs;
      protected ETableLayout layoutAdditionalData;
      protected ETableLayout layoutAdmin;

      /// <summary>Katalogbaum mit den Katalogen, denen der Eintrag zugeordnet ist (angehakt)</summary>
      public TreeView tvwCat;
      /// <summary>die Wurzelknoten der Kataloge (DBTools.GetTreeNodesCatalogs)</summary>
      public List<TreeNode> nodesCatalogs = new List<TreeNode>();
      /// <summary>die Ids der Kataloge, denen der Eintrag zugeordnet ist</summary>
      public List<int> listCatalogs = new List<int>();

      /// <summary>die Schaltflächen des Dialogs (DetailsFormBase), sonst null</summary>
      public Button btnWriteToDB;
      public Button btnSelect;
      public Button btnCancel;

      public bool initialized;
      public bool initializing;

      /// <summary>der Name des Eintrags hat sich geändert</summary>
      public event DetailsPageChangeTitleEventHandler TitleChanged;

      EDBObject eDBObject;
      bool readOnlyEntry;
      /// <summary>readOnly beim Aufbau der Seite</summary>
      protected bool readOnlyBuffered;
      DataGridView dgvAdminLang;
      bool fillingTreeView;

      /// <summary>
      /// Seite nur zum Ansehen: im DBModul, beim Drucken und für Einträge, die der Benutzer nicht ändern darf.
      /// </summary>
      internal virtual bool readOnly
      {
        get
        {
          // Print and the DBModule view are always read-only, whatever the entry allows.
          return readOnlyEntry || ShowMode == DetailsPageShowMode.ShowInDBModule || ShowMode == DetailsPageShowMode.Print;
        }
      }

      /// <summary>die Seite bearbeitet ein Admin-Objekt (Texte aller Sprachen)</summary>
      protected bool adminEdit
      {
        get { return ShowMode == DetailsPageShowMode.AdminEditInPanel; }
      }

      /// <summary>für Seiten, deren Aufbau nur eine Prüfung zeigt (Druck)</summary>
      protected static class ShowModes
      {
        /// <summary>
        /// Check is another name for Print.
        /// </summary>
        public const DetailsPageShowMode Check = DetailsPageShowMode.Print;
      }

      /// <summary>der angezeigte Eintrag</summary>
      public EDBObject EDBObject
      {
        get { return eDBObject; }
      }

      /// <summary>
      /// Baut die Seite in panelBackground auf (einmal; danach zeigt SetEDBObject andere Einträge).
      /// </summary>
      /// <param name="readOnly">der Eintrag darf nicht geändert werden</param>
      public void MakeDetailsPage(Panel panelBackground, bool readOnly)
      {
        // initializing is reset even if the build throws; initialized is set only after a
        // successful build.
        initializing = true;
        try
        {
          this.panelBackground = panelBackground;
          readOnlyEntry = readOnly;
          // readOnly is read once, before the build, so the row helpers and tabs all use the same
          // value. Later changes to ShowMode do not reach controls that already exist.
          readOnlyBuffered = this.readOnly;
          MakeDetailsPage(panelBackground);
          // The first tab is the eform itself, not a sub form.
          subFormGeneralData = eform;
          // The handler is attached after the build, so the bindings set up while building do not
          // raise title changes.
          eform.EObjectModified += eform_EObjectModified;
          initialized = true;
        }
        finally
        {
          initializing = false;
        }
      }

      /// <summary>
      /// Baut das eform der Seite: im DBModul ohne Panel (DBModule.AddEForm), sonst in panelBackground.
      /// </summary>
      protected abstract void MakeDetailsPage(Panel panelBackground);

      /// <summary>
      /// Erzeugt das eform der Seite für den Bindungstyp.
      /// </summary>
      protected void CreateEForm(Panel panelBackground, Type bindingType)
      {
        string title = ELoc.Get("DetailsPage.Parameters", "Kenndaten");
        if (ShowMode == DetailsPageShowMode.ShowInDBModule)
        {
          eform = new EForm(title, bindingType);
          DBModule.AddEForm(eform);
          // AddEForm may already have placed the panel, so it is added to panelBackground only if
          // it still has no parent.
          if (eform.Panel.Parent == null && panelBackground != null)
          {
            eform.Panel.Dock = DockStyle.Fill;
            panelBackground.Controls.Add(eform.Panel);
          }
        }
        else
        {
          eform = new EForm(panelBackground, title, bindingType);
        }
      }

      /// <summary>
      /// Zeigt den Eintrag auf der Seite an.
      /// </summary>
      public virtual void SetEDBObject(EDBObject eDBObject)
      {
        this.eDBObject = eDBObject;
        // Before the page is built the entry is only stored; the next call after the build binds
        // it.
        if (eform == null)
          return;
        // Passing null keeps the previous binding on screen; Clear hides it.
        if (eDBObject != null)
        {
          eform.SetBindingObject(eDBObject, null, null, true);
          FillAdminLanguages();
          RefreshTreeView();
          eform.Visible = true;
          // The title event is raised after binding, so handlers see the new entry.
          OnTitleChanged(new DetailsPageChangeTitleEventArgs(eDBObject.name));
        }
      }

      /// <summary>
      /// Verbirgt die Seite und vergisst den Eintrag.
      /// </summary>
      public virtual void Clear()
      {
        eDBObject = null;
        if (eform != null)
          eform.Visible = false;
      }

      protected void OnTitleChanged(DetailsPageChangeTitleEventArgs e)
      {
        TitleChanged?.Invoke(this, e);
      }

      void eform_EObjectModified(object sender, EForm.EObjectModifiedEventArgs e)
      {
        // Only edits of the name field change the title.
        if (e.bindingName == "name" && eDBObject != null)
          OnTitleChanged(new DetailsPageChangeTitleEventArgs(eDBObject.name));
      }

      #region Kenndaten: Hilfen für die Zeilen

      /// <summary>
      /// Eine Zeile "Bezeichnung" mit Textfeld für name.
      /// </summary>
      protected ETextBox AddNameRow(ETableLayout layout)
      {
        layout.AddRow();
        layout.AddLabel(null, ELoc.Get("DetailsPage.Name", "Bezeichnung"), false);
        ETextBox tb = layout.AddTextBox(ERenderHints.RestOfRowHints, "name");
        tb.ReadOnly = readOnlyBuffered;
        tb.Control.Name = "name";
        return tb;
      }

      /// <summary>
      /// Eine Zeile mit Beschriftung, Zahlenfeld und Einheit.
      /// </summary>
      protected EDecimalBox AddDecimalRow(ETableLayout layout, string label, string bindingName, EDecimalFormat format, string unit)
      {
        layout.AddRow();
        layout.AddLabel(null, label, false);
        EDecimalBox db = layout.AddDecimalBox(null, bindingName, format);
        db.ReadOnly = readOnlyBuffered;
        db.Control.Name = bindingName;
        // A null unit still adds an empty label, so the unit column stays filled and rows line up.
        layout.AddLabel(null, unit ?? "", false);
        return db;
      }

      /// <summary>
      /// Eine Zeile mit Beschriftung und Textfeld.
      /// </summary>
      protected ETextBox AddTextRow(ETableLayout layout, string label, string bindingName)
      {
        layout.AddRow();
        layout.AddLabel(null, label, false);
        ETextBox tb = layout.AddTextBox(ERenderHints.RestOfRowHints, bindingName);
        tb.ReadOnly = readOnlyBuffered;
        tb.Control.Name = bindingName;
        return tb;
      }

      /// <summary>
      /// Eine Zeile mit einem Kontrollkästchen (in der zweiten Spalte).
      /// </summary>
      protected ECheckBox AddCheckBoxRow(ETableLayout layout, string label, string bindingName, string text)
      {
        layout.AddRow();
        layout.AddLabel(null, label ?? "", false);
        ECheckBox cb = layout.AddCheckBox(ERenderHints.RestOfRowHints, bindingName, text);
        cb.ReadOnly = readOnlyBuffered;
        cb.Control.Name = bindingName;
        return cb;
      }

      /// <summary>
      /// Spalten der Kenndaten: Beschriftung, Wert, Einheit, Rest.
      /// </summary>
      protected static ETableLayoutHints GeneralDataHints()
      {
        return new ETableLayoutHints(new EColHints[]
        {
          new EColHints(SizeType.AutoSize, 200),
          new EColHints(SizeType.Absolute, 150),
          new EColHints(SizeType.AutoSize, 80),
          new EColHints(SizeType.Percent, 100)
        });
      }

      #endregion

      #region Registerkarte 'Kataloge'

      /// <summary>
      /// Registerkarte mit dem Katalogbaum; angehakt sind die Kataloge des Eintrags (listCatalogs).
      /// </summary>
      protected virtual void InitCatalogs()
      {
        subFormCatalogs = eform.AddSubForm(StandardImage.Catalogs, ELoc.Get("DetailsPage.Catalogs", "Kataloge"));
        layoutCatalogs = subFormCatalogs.AddTableLayout(new ETableLayoutHints(new EColHints[] { new EColHints(SizeType.Percent, 100) }));
        layoutCatalogs.AddRow();
        layoutCatalogs.AddLabel(ERenderHints.RestOfRowHints,
          ELoc.Get("DetailsPage.CatalogsHint", "Der Eintrag ist den angehakten Katalogen zugeordnet."), false);
        layoutCatalogs.AddRow(new ERowHints(SizeType.Absolute, 350));
        tvwCat = new TreeView { CheckBoxes = true, Dock = DockStyle.Fill, HideSelection = false };
        tvwCat.BeforeCheck += tvwCat_BeforeCheck;
        tvwCat.AfterCheck += tvwCat_AfterCheck;
        layoutCatalogs.AddControlToLayout(ERenderHints.RestOfRowHints, tvwCat);
        subFormCatalogs.helpTopic = "Catalogs.htm";
      }

      /// <summary>
      /// Zeigt die Kataloge (nodesCatalogs) im Katalogbaum an; die angehakten Kataloge werden aufgeklappt.
      /// </summary>
      public void RefreshTreeView()
      {
        if (tvwCat == null)
          return;
        // While this flag is set, the check handlers do nothing. Without it, BeforeCheck would
        // cancel the checks made here on a read-only page, and AfterCheck would rewrite
        // listCatalogs.
        fillingTreeView = true;
        try
        {
          tvwCat.BeginUpdate();
          tvwCat.Nodes.Clear();
          if (nodesCatalogs != null)
          {
            foreach (TreeNode node in nodesCatalogs)
            {
              // A TreeNode can belong to only one TreeView, so a node left over from an earlier
              // fill is detached first; otherwise Add throws.
              if (node.TreeView != null)
                node.Remove();
              tvwCat.Nodes.Add(node);
            }
          }
          foreach (TreeNode node in GetAllTreeNodes(tvwCat.Nodes))
          {
            // Nodes whose Tag is not a Catalog keep their Checked state.
            if (node.Tag is Catalog catalog && listCatalogs != null)
              node.Checked = listCatalogs.Contains(catalog.catalogsId);
            if (node.Checked)
            {
              // All ancestors of a checked node are expanded, so every assigned catalog is visible
              // without scrolling through the tree.
              for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
                parent.Expand();
            }
          }
          tvwCat.EndUpdate();
        }
        finally
        {
          fillingTreeView = false;
        }
      }

      void tvwCat_BeforeCheck(object sender, TreeViewCancelEventArgs e)
      {
        if (fillingTreeView)
          return;
        Catalog catalog = e.Node.Tag as Catalog;
        // nur eigene (nicht schreibgeschützte) Kataloge, außer für den Administrator
        e.Cancel = readOnlyBuffered || catalog == null || (catalog.writeProtected && !DBSettings.AdminMode);
      }

      void tvwCat_AfterCheck(object sender, TreeViewEventArgs e)
      {
        if (fillingTreeView || !(e.Node.Tag is Catalog catalog))
          return;
        if (listCatalogs == null)
          listCatalogs = new List<int>();
        // The check prevents duplicate ids; unchecking removes the id.
        if (e.Node.Checked && !listCatalogs.Contains(catalog.catalogsId))
          listCatalogs.Add(catalog.catalogsId);
        else if (!e.Node.Checked)
          listCatalogs.Remove(catalog.catalogsId);
      }

      #endregion

      #region Registerkarte 'Weitere Angaben'

      /// <summary>
      /// Registerkarte mit Beschreibung, Datenbank-Id und externer Id.
      /// </summary>
      protected virtual void InitAdditionalData()
      {
        subFormAdditionalData = eform.AddSubForm(StandardImage.AdditionalData, ELoc.Get("DetailsPage.AdditionalData", "Weitere Angaben"));
        layoutAdditionalData = subFormAdditionalData.AddTableLayout(new ETableLayoutHints(new EColHints[]
        {
          new EColHints(SizeType.AutoSize, 150),
          new EColHints(SizeType.Percent, 100)
        }));
        layoutAdditionalData.AddRow();
        layoutAdditionalData.AddLabel(new ERenderHints(ERenderHints.flags.NextColumn, ERenderHints.flags.CurrentRow, 1, 1, Alignment.TopLeft),
          ELoc.Get("DetailsPage.Description", "Beschreibung"), false);
        ETextBox tbDescription = layoutAdditionalData.AddMultilineTextBox(null, "description", 6);
        tbDescription.ReadOnly = readOnlyBuffered;

        layoutAdditionalData.AddRow();
        layoutAdditionalData.AddLabel(null, ELoc.Get("DetailsPage.DataId", "Datenbank-Nr."), false);
        ETextBox tbId = layoutAdditionalData.AddTextBox(null, "dbId");
        // The database number is always read-only, even in admin mode.
        tbId.ReadOnly = true;

        if (DBSettings.CanExternalId)
        {
          layoutAdditionalData.AddRow();
          layoutAdditionalData.AddLabel(null, ELoc.Get("DetailsPage.ExternalId", "Externe Kennung"), false);
          ETextBox tbExternalId = layoutAdditionalData.AddTextBox(null, "externalId");
          // The external id can be edited only in admin mode, and never on a read-only page.
          tbExternalId.ReadOnly = readOnlyBuffered || !DBSettings.AdminMode;
        }
      }

      #endregion

      #region Registerkarte 'Sprachen' (Administration)

      /// <summary>
      /// Registerkarte mit Name und Beschreibung in allen Sprachen (dctName, dctInfoText der Admin-Objekte).
      /// </summary>
      protected virtual void InitAdminTab()
      {
        subFormAdmin = eform.AddSubForm(StandardImage.Admin, ELoc.Get("DetailsPage.Admin", "Sprachen"));
        layoutAdmin = subFormAdmin.AddTableLayout(new ETableLayoutHints(new EColHints[] { new EColHints(SizeType.Percent, 100) }));
        layoutAdmin.AddRow(new ERowHints(SizeType.Absolute, 300));
        dgvAdminLang = new DataGridView
        {
          Dock = DockStyle.Fill,
          AllowUserToAddRows = false,
          AllowUserToDeleteRows = false,
          RowHeadersVisible = false,
          AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        dgvAdminLang.Columns.Add("LangId", ELoc.Get("DetailsPage.Admin.Language", "Sprache"));
        dgvAdminLang.Columns.Add("Name", ELoc.Get("DetailsPage.Name", "Bezeichnung"));
        dgvAdminLang.Columns.Add("InfoText", ELoc.Get("DetailsPage.Description", "Beschreibung"));
        dgvAdminLang.Columns["LangId"].ReadOnly = true;
        dgvAdminLang.Columns["LangId"].FillWeight = 20;
        dgvAdminLang.ReadOnly = readOnlyBuffered;
        dgvAdminLang.CellEndEdit += dgvAdminLang_CellEndEdit;
        layoutAdmin.AddControlToLayout(ERenderHints.RestOfRowHints, dgvAdminLang);
      }

      static Dictionary<string, string> GetAdminTexts(EDBObject eDBObject, string fieldName)
      {
        // The texts are looked up by field name through reflection. Types without a public dctName
        // or dctInfoText field return null, so the tab stays empty.
        FieldInfo fi = eDBObject?.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
        return fi?.GetValue(eDBObject) as Dictionary<string, string>;
      }

      void FillAdminLanguages()
      {
        if (dgvAdminLang == null)
          return;
        dgvAdminLang.Rows.Clear();
        Dictionary<string, string> names = GetAdminTexts(eDBObject, "dctName");
        Dictionary<string, string> infoTexts = GetAdminTexts(eDBObject, "dctInfoText");
        // Without a name dictionary no rows are shown, even if info texts exist.
        if (names == null)
          return;
        // The rows cover the configured admin languages plus any language already present in the
        // texts. Example: admin languages de and en, with names also holding fr, give rows de, en
        // and fr.
        IEnumerable<string> langIds = DBSettings.adminLang.Select(l => l.Id).Union(names.Keys).Union(infoTexts?.Keys ?? Enumerable.Empty<string>());
        foreach (string langId in langIds.Distinct())
        {
          // A language missing from a dictionary shows an empty cell.
          names.TryGetValue(langId, out string name);
          string infoText = null;
          infoTexts?.TryGetValue(langId, out infoText);
          dgvAdminLang.Rows.Add(langId, name, infoText);
        }
      }

      void dgvAdminLang_CellEndEdit(object sender, DataGridViewCellEventArgs e)
      {
        // A negative row index is the header row.
        if (e.RowIndex < 0 || eDBObject == null)
          return;
        string langId = Convert.ToString(dgvAdminLang["LangId", e.RowIndex].Value);
        string column = dgvAdminLang.Columns[e.ColumnIndex].Name;
        string value = Convert.ToString(dgvAdminLang[e.ColumnIndex, e.RowIndex].Value);
        // Every column other than Name is written to dctInfoText; the LangId column is read-only,
        // so it never reaches this point.
        Dictionary<string, string> texts = GetAdminTexts(eDBObject, column == "Name" ? "dctName" : "dctInfoText");
        if (texts == null)
          return;
        // An emptied cell is stored as an empty string, because Convert.ToString of null gives an
        // empty string.
        texts[langId] = value;
        // Only the object's own language is mirrored into name and description. The refresh makes
        // the general data tab show the new text.
        if (langId == eDBObject.LangId)
        {
          if (column == "Name")
            eDBObject.name = value;
          else
            Helpers.SetValue(eDBObject, "description", value);
          eform.RefreshBindingData();
        }
      }

      #endregion
    }

    #endregion
  }
}

namespace ZENTEFEN.Export.IFC
{
}
